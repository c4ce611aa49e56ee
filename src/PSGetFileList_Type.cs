using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outFiles is one contiguous PSFileInfo array, freed with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetFileList_Type(IntPtr inSession, ref IntPtr outFiles, ref int outCount);
