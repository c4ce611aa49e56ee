/*
 * Cdecl subscribe type; the passed callback delegate must stay referenced while native code may
 * still call it.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr PSPropertyChangedSubscribe_Type(
  IntPtr inSession,
  PSPropertyChangedCallback inCallback,
  IntPtr inContext);
