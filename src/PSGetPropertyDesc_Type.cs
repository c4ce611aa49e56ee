using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outDesc points to a PSProp_Desc and is freed with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetPropertyDesc_Type(IntPtr inSession, int inProp, ref IntPtr outDesc);
