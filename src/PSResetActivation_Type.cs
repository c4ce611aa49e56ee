/*
 * Cdecl function type taking no arguments and returning nothing.
 */
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void PSResetActivation_Type();
