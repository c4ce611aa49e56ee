/*
 * Cdecl type passing a session, file callback and context; keep that delegate referenced
 * meanwhile.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSStopVideoAsync_Type(
  IntPtr inSession,
  PSNewFileAsyncCallback inCallback,
  IntPtr inContext);
