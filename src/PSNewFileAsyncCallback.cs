using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// fileInfo points to a PSFileInfo that the receiver frees with PSFree; zero when result fails.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void PSNewFileAsyncCallback(IntPtr context, int result, IntPtr fileInfo);
