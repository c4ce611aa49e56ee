using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// devInfo points to a PSCameraInfo that the receiver frees with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void PSCameraListChangedCallback(IntPtr context, IntPtr devInfo, int connectionState);
