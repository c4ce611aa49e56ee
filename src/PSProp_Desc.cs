/*
 * Mirrors a native property description, so sequential field order and sizes must match the native
 * struct exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[StructLayout(LayoutKind.Sequential)]
internal struct PSProp_Desc
{
  public IntPtr availableValues;
  public IntPtr extendedValueInfo;
  public int availableValuesLength;
  public int isReadOnly;
}
