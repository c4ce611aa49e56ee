using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// Releases anything the SDK handed out. A zero pointer does nothing.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void PSFree_Type(IntPtr inPtr);
