using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outInfo is filled in by the native side.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetCameraInfo_Type(IntPtr inSession, ref PSCameraInfo outInfo);
