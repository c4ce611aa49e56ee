using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outState carries a PSCameraConnectionState value.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetCameraConnectionState_Type(IntPtr inSession, ref int outState);
