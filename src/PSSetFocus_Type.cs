/*
 * Cdecl function type taking a session pointer and an int, returning an int.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSSetFocus_Type(IntPtr inSession, int inFocus);
