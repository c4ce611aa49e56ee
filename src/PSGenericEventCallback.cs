/*
 * Argument-less native event callback; Session uses it for preview, zoom, focus and property-list
 * events.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void PSGenericEventCallback(IntPtr context);
