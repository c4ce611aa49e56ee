using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outState is 1 while the preview is on.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetPreviewState_Type(IntPtr inSession, ref int outState);
