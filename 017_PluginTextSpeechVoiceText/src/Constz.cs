/*
 * Builds the plugin's file locations once, as static fields: the folder holding the plugin's DLL,
 * its Data subfolder, and the settings XML file inside Data.
 */
using System.IO;
using IXTERIX.Common;

namespace Plugin.TextSpeech.VoiceText
{
    internal class Constz : IXTERIX.Common.Constz
    {
        internal class Folder : IXTERIX.Common.Constz.Folder
        {
            public static string PluginRoot = System.IO.Path.GetDirectoryName(SharedFunction.GetDllPath(System.Reflection.Assembly.GetExecutingAssembly() ));
            public static string Data = Path.Combine(PluginRoot, "Data");
        }

        internal class File
        {
            public static string VoiceTextSetting = Path.Combine(Folder.Data, "VoiceTextSetting.xml");
        }
    }
}
