using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// inPath is a UTF-16 path that the SDK copies.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSDownloadFileTo_Type(IntPtr inSession, ref PSFileInfo inFileInfo, IntPtr inPath);
