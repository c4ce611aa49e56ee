using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// The callback delegate must stay referenced while subscribed.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr PSCameraListChangedSubscribe_Type(
  IntPtr inCameraManager,
  PSCameraListChangedCallback inCallback,
  IntPtr inContext);
