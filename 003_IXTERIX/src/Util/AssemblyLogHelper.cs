using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IXTERIX.Util
{
    /// <summary>
    /// ロードされているアセンブリをログ用に列挙します。最初の Refresh で起動時の一覧を取り、
    /// 以後の Refresh でそれ以後にロードされたアセンブリを求めます。
    /// </summary>
    public class AssemblyLogHelper
    {
        private readonly AssemblyInfo _info;
        private HashSet<string> _startup;
        private List<Assembly> _added = new List<Assembly>();

        public AssemblyLogHelper(AssemblyInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// アプリケーションと、GAC以外からロードされたアセンブリ
        /// </summary>
        public Dictionary<string, string> Logdata { get; private set; }

        /// <summary>
        /// GACからロードされたアセンブリ
        /// </summary>
        public Dictionary<string, string> LogdataGac { get; private set; }

        /// <summary>
        /// 起動時より後にロードされたアセンブリの数
        /// </summary>
        public int CountAll
        {
            get { return _added.Count; }
        }

        public void Refresh()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (_startup == null)
            {
                _startup = new HashSet<string>(loaded.Select(a => a.FullName));
                Logdata = new Dictionary<string, string>();
                if (_info != null)
                {
                    Logdata["name"] = _info.Name;
                    Logdata["title"] = _info.Title;
                    Logdata["version"] = Convert.ToString(_info.Version);
                    Logdata["path"] = _info.Path;
                }
                LogdataGac = new Dictionary<string, string>();
                foreach (var a in loaded)
                {
                    (a.GlobalAssemblyCache ? LogdataGac : Logdata)[a.GetName().Name] = Describe(a);
                }
            }
            else
            {
                _added = loaded.Where(a => !_startup.Contains(a.FullName)).ToList();
            }
        }

        /// <summary>
        /// 起動時より後にロードされたアセンブリ
        /// </summary>
        public Dictionary<string, string> GetLogdataAll()
        {
            var ret = new Dictionary<string, string>();
            foreach (var a in _added)
            {
                ret[a.GetName().Name] = Describe(a);
            }
            return ret;
        }

        private static string Describe(Assembly a)
        {
            string location = a.IsDynamic ? "" : a.Location;
            return a.GetName().Version + " " + location;
        }
    }
}
