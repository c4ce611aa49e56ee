using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outKey is allocated by the SDK and freed with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetActivationKey_Type(IntPtr inSerial, ref IntPtr outKey);
