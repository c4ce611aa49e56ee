using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outProps is an int array of PSProp values, freed with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetPropertyList_Type(IntPtr inSession, ref IntPtr outProps, ref int outCount);
