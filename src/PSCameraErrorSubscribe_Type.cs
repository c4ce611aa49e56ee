using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// The callback delegate must stay referenced while subscribed.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr PSCameraErrorSubscribe_Type(
  IntPtr inSession,
  PSCameraErrorCallback inCallback,
  IntPtr inContext);
