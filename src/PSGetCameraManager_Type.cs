using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// Returns zero on failure.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr PSGetCameraManager_Type();
