/*
 * Discovers classes implementing interface T in DLLs under plugin folders and creates instances of
 * them later. FindPlugins takes root folders, or falls back to a Plugins folder beside the
 * executing assembly, and passes each immediate subfolder to FindPluginsCore. That helper loads
 * every DLL in the subfolder and records the DLL path and class name of each public, non-abstract
 * class that implements T. CreateInstance loads the recorded assembly again, creates the named
 * class, and assigns a default icon when the instance has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXTERIX.Plugin;

namespace IXTERIX.Plugin.HostTool {
    public class PluginInfo<T> {
        string _location;
        string _className;

        private PluginInfo(string path, string cls) {
            _location = path;
            _className = cls;
        }

        public string Location {
            get { return (_location); }
        }

        public string ClassName {
            get { return (_className); }
        }

        public static PluginInfo<T>[] FindPlugins(params string[] values) {
            var plugs = new List<PluginInfo<T>>();
            var exeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // With no arguments and no Plugins folder, values stays empty and the result is an
            // empty array; root folders that don't exist are skipped without error.
            if (values.Length == 0) {
                var defValue = System.IO.Path.Combine(exeDir, "Plugins");
                if (System.IO.Directory.Exists(defValue)) {
                    values = new string[] { defValue };
                }
            }
            foreach (var path in values) {
                if (System.IO.Directory.Exists(path)) {
                    // Only immediate subfolders are scanned, and FindPluginsCore does not recurse,
                    // so DLLs placed directly in a root folder or nested deeper are not found.
                    foreach (var dirPath in System.IO.Directory.GetDirectories(path)) {
                        plugs.AddRange(FindPluginsCore(dirPath));
                    }
                }
            }
            return (plugs.ToArray());
        }

        private static PluginInfo<T>[] FindPluginsCore(string path) {
            var plugs = new List<PluginInfo<T>>();
            // GetInterface below matches each candidate type against this full name.
            var intfName = typeof(T).FullName;

            if (!System.IO.Directory.Exists(path)) {
                throw new ApplicationException(
                    "プラグインフォルダ「" + path + "」が見つかりませんでした。"
                );
            }

            //dllファイルを探す
            var dllFiles = System.IO.Directory.GetFiles(path, "*.dll");
            string dll = null;

            //アセンブリを逐次処理
            foreach (var srcDLL in dllFiles) {
                dll = srcDLL;
                try {
                    var a = Assembly.LoadFrom(dll);

                    foreach (Type t in a.GetTypes()) {
                        if (t.IsClass && t.IsPublic && !t.IsAbstract) {
                            if (t.GetInterface(intfName) != null) {
                                plugs.Add(new PluginInfo<T>(dll, t.FullName));
                            }
                        }
                    }
                } catch { }
            }
            return (plugs.ToArray());
        }

        public T CreateInstance() {
            var asm = System.Reflection.Assembly.LoadFrom(this.Location);
            T t = (T)asm.CreateInstance(this.ClassName);
            // Casting through object lets the generic T be treated as IPluginCore; an instance
            // that isn't one throws InvalidCastException here.
            var ip = ((IPluginCore)(object)t);
            // The default is applied on each new instance, so every instance created here ends up
            // with a non-null Icon.
            if (ip.Icon == null) ip.Icon = Properties.Resources.DefaultIcon;

            return t;
        }
    }
}
