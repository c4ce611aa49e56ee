using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outName is an ANSI string that the SDK keeps.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetPropertyName_Type(int inProp, ref IntPtr outName);
