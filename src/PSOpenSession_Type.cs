using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outSession is freed with PSFree, which closes the session.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSOpenSession_Type(IntPtr inCameraManager, int inCameraId, ref IntPtr outSession);
