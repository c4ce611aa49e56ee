using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// camSystemId is a UTF-16 string that the receiver frees with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void PSCameraInitializationErrorCallback(IntPtr context, int code, IntPtr camSystemId);
