/*
 * Holds an image width and height as two sequential native ints.
 */
using System.Runtime.InteropServices;

namespace PS_SDK_Net;

[StructLayout(LayoutKind.Sequential)]
internal struct PSProp_ValExtendedInfo_ImageSize
{
  public int width;
  public int height;
}
