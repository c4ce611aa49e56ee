using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// Returns 1 when the server is available.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSIsActivationServerAvailable_Type();
