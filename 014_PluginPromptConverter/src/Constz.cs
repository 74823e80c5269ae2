/*
 * Builds the plugin's fixed file paths once, as static fields: the folder holding the plugin
 * assembly, its DataShared subfolder, and the dictionary and variable XML files inside that
 * subfolder.
 */
using System.Collections.Generic;

using IXTERIX.Common;
using System.Reflection;
using System.IO;

namespace Plugin.PromptConverter
{
    class Constz : IXTERIX.Common.Constz
    {
        internal class Folder : IXTERIX.Common.Constz.Folder
        {
            public static string PluginRoot = Path.GetDirectoryName(SharedFunction.GetDllPath(Assembly.GetExecutingAssembly()));
            public static string DataShared = Path.Combine(PluginRoot, "DataShared");
        }

        internal class File
        {
            public static string DictionaryXml = Path.Combine(Constz.Folder.DataShared, "Dictionary.xml");
            public static string VariableXml = Path.Combine(Constz.Folder.DataShared, "Variable.xml");
        }
    }

}    
