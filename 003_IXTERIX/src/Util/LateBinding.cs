using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace IXTERIX.Util
{
    /// <summary>
    /// ネイティブDLLの遅延バインディング（LoadLibrary / GetProcAddress）
    /// </summary>
    public class LateBinding : IDisposable
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        private IntPtr _module;
        private readonly string _dllPath;

        public LateBinding(string dllPath)
        {
            _dllPath = dllPath;
            _module = LoadLibrary(dllPath);
            if (_module == IntPtr.Zero)
            {
                throw new DllNotFoundException(dllPath);
            }
        }

        /// <summary>
        /// DLLのバージョン情報
        /// </summary>
        public FileVersionInfo Version
        {
            get { return FileVersionInfo.GetVersionInfo(_dllPath); }
        }

        /// <summary>
        /// エクスポート関数をデリゲートとして取得します。
        /// </summary>
        public Delegate GetDelegate(string procName, Type delegateType)
        {
            IntPtr proc = GetProcAddress(_module, procName);
            if (proc == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException(procName);
            }
            return Marshal.GetDelegateForFunctionPointer(proc, delegateType);
        }

        public void Dispose()
        {
            if (_module != IntPtr.Zero)
            {
                FreeLibrary(_module);
                _module = IntPtr.Zero;
            }
        }
    }
}
