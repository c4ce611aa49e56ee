/*
 * Native getter that writes one property's int value to outVal.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetPropertyData_Type(IntPtr inSession, int inProp, ref int outVal);
