using System;
using System.Reflection;

namespace IXTERIX.Util
{
    /// <summary>
    /// アセンブリの名前・タイトル・バージョン・場所
    /// </summary>
    [Serializable]
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly assembly)
        {
            var name = assembly.GetName();
            Name = name.Name;
            Version = name.Version;
            var title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
            Title = (title != null && !string.IsNullOrEmpty(title.Title)) ? title.Title : Name;
            Path = assembly.Location;
            FileName = System.IO.Path.GetFileName(Path);
        }

        /// <summary>アセンブリ名</summary>
        public string Name { get; private set; }
        /// <summary>タイトル（AssemblyTitle、無ければ名前）</summary>
        public string Title { get; private set; }
        /// <summary>バージョン</summary>
        public Version Version { get; private set; }
        /// <summary>ファイルのフルパス</summary>
        public string Path { get; private set; }
        /// <summary>ファイル名</summary>
        public string FileName { get; private set; }
    }
}
