/*
 * Cdecl subscribe type taking a session, generic event callback and context, returning a native
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate IntPtr PSPropertyListChangedSubscribe_Type(
  IntPtr inSession,
  PSGenericEventCallback inCallback,
  IntPtr inContext);
