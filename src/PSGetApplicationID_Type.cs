using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outAppId is allocated by the SDK and freed with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetApplicationID_Type(ref IntPtr outAppId);
