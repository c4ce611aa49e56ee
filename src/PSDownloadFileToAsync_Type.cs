/*
 * Async download signature; inCallback runs later, so Session passes its stored downloadCallback
 * field.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PSDownloadFileToAsync_Type(
  IntPtr inSession,
  ref PSFileInfo inFileInfo,
  IntPtr inPath,
  PSNewFileAsyncCallback inCallback,
  IntPtr inContext);
