/*
 * Cdecl function type taking one raw pointer argument and returning nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void PSSetApplicationID_Type(IntPtr inAppId);
