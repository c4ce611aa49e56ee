using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// The SDK keeps the URL string; the caller does not free it.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetOfflineActivationServerURL_Type(ref IntPtr outUrl);
