/*
 * Lists camera settings with explicit values 0 through 24, each stable when members are added; the
 * native delegates here carry a property as a plain int, never as this enum.
 */
namespace PS_SDK_Net;

public enum PSProp
{
  PS_ShootingMode = 0,
  PS_ImageSize = 1,
  PS_JpegQuality = 2,
  PS_MeteringMode = 3,
  PS_WBmode = 4,
  PS_FlashMode = 5,
  PS_RedEyeMode = 6,
  PS_ISOSpeed = 7,
  PS_Av = 8,
  PS_Tv = 9,
  PS_ExposureComp = 10,
  PS_FlashComp = 11,
  PS_AFMode = 12,
  PS_BatteryLevel = 13,
  PS_FocusingZone = 14,
  PS_MyColors = 15,
  PS_Contrast = 16,
  PS_Sharpness = 17,
  PS_Saturation = 18,
  PS_Red = 19,
  PS_Green = 20,
  PS_Blue = 21,
  PS_SkinTone = 22,
  PS_FlashPower = 23,
  PS_ManualFocusMode = 24,
}
