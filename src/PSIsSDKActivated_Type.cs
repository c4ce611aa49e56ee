using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// Returns 1 when the SDK is activated.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSIsSDKActivated_Type();
