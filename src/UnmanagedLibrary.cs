using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PS_SDK_Net
{
    /// <summary>
    /// A native library loaded from the application's folder, whose exports are bound to
    /// delegates one by one.
    /// </summary>
    internal sealed class UnmanagedLibrary
    {
        private IntPtr handle;

        public UnmanagedLibrary(string fileName)
        {
            handle = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, fileName));
        }

        /// <summary>
        /// Throws EntryPointNotFoundException when the library has no export of that name.
        /// </summary>
        public T GetUnmanagedFunction<T>(string functionName) where T : Delegate
        {
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(handle, functionName));
        }
    }
}
