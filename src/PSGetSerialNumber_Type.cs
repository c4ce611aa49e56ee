using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// The SDK keeps the serial string; the caller does not free it.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetSerialNumber_Type(ref IntPtr outSerial);
