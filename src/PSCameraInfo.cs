using System.Runtime.InteropServices;

namespace PS_SDK_Net;

/// <summary>
/// Layout must match the native struct: UTF-16 strings of 64 chars each. id is what
/// CameraManager.OpenSession takes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct PSCameraInfo
{
  public int id;
  [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
  public string name;
  [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
  public string systemId;

  public static PSCameraInfo Default => new PSCameraInfo { name = "", systemId = "" };
}
