/*
 * Single int in sequential layout; the Ansi CharSet has no effect without string fields.
 */
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
internal struct SysIntWrapper
{
  public int val;
}
