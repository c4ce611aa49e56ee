using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outInfos is one contiguous PSCameraInfo array, freed with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetCameraList_Type(IntPtr inCameraManager, ref IntPtr outInfos, ref int outCount);
