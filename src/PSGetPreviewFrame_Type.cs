using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// outData holds outSize bytes of the frame, freed with PSFree.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSGetPreviewFrame_Type(IntPtr inSession, ref IntPtr outData, ref int outSize);
