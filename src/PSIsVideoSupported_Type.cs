using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// Returns 1 when the camera records video.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSIsVideoSupported_Type(IntPtr inSession);
