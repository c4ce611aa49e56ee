/*
 * Cdecl type where native code writes into a caller-owned PSFileInfo through ref.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSStopVideo_Type(IntPtr inSession, ref PSFileInfo outFileInfo);
