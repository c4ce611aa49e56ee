/*
 * Camera connection states, matching the raw ints the SDK reports.
 */
namespace PS_SDK_Net;

public enum PSCameraConnectionState
{
  PS_CAMERA_DISCONNECTED = 0,
  PS_CAMERA_CONNECTED = 1,
}
