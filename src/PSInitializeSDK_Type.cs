using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// inConfigPath is a UTF-16 path, or zero for no config file.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSInitializeSDK_Type(IntPtr inConfigPath);
