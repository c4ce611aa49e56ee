/*
 * Native maximum-zoom getter; Session returns outZoom only after a PS_OK result.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetMaximumZoom_Type(IntPtr inSession, ref int outZoom);
