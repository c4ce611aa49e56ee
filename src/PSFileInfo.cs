using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// A file on the camera's card; size is in bytes. Layout must match the native struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct PSFileInfo
{
  public int id;
  public int size;
  [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
  public string name;
}
