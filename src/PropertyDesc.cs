/*
 * ProperyValue pairs a property id with one raw int value and looks up its display name natively.
 * ProperyValue_ImageSize adds the width and height reported for image-size values. PropertyDesc
 * owns a native descriptor handle fetched for one property of a session and reads it by
 * marshalling the PSProp_Desc structure from that handle, so it must be disposed to release it.
 * The available values are produced lazily from a native array of raw values and, for image size
 * only, a parallel array of extended info.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PS_SDK_Net
{
    public class ProperyValue
    {
        PSProp prop;

        public int PSValue
        {
            get; private set;
        }

        public ProperyValue(PSProp prop_, int psvalue_)
        {
            prop = prop_;
            PSValue = psvalue_;
        }

        public string Name
        {
            get
            {
                IntPtr name = IntPtr.Zero;
                // The name comes from the property id and raw value alone, with no session
                // involved.
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetPropertyValName((int)prop, PSValue, ref name));
                return Marshal.PtrToStringAnsi(name);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            ProperyValue a = (ProperyValue)obj;
            // Width and height take no part in equality, and the GetType check keeps an image-size
            // value from equalling a plain value with the same raw int.
            return this.prop == a.prop && this.PSValue == a.PSValue;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(prop, PSValue);
        }
    }

    public class ProperyValue_ImageSize : ProperyValue
    {
        public int Width
        {
            get; private set;
        }

        public int Height
        {
            get; private set;
        }

        public ProperyValue_ImageSize(PSProp prop_, int psvalue_, int w, int h) : base(prop_, psvalue_) {
            Width = w;
            Height = h;
        }

        public override string ToString()
        {
            // A value named L of 4000 by 3000 is shown as "L (4000x3000)".
            return String.Format("{0} ({1}x{2})", Name, Width, Height);
        }
    }

    class PropertyDesc : IDisposable
    {
        SDKObject propDesc;
        PSProp prop;

        public PropertyDesc(SDKObject session, PSProp prop_)
        {
            prop = prop_;
            IntPtr _desc = IntPtr.Zero;
            // The result is guarded before wrapping, so a failed fetch throws without creating an
            // SDKObject.
            PSResultException.GuardPSResult(Lib.GetInstance().PSGetPropertyDesc(session.Handle, (int)prop, ref _desc));
            propDesc = new SDKObject(_desc);
        }

        public bool isRW
        {
            get
            {
                // The structure is re-marshalled on each access, and only an isReadOnly of exactly
                // 1 makes this false.
                PSProp_Desc desc = (PSProp_Desc)Marshal.PtrToStructure(propDesc.Handle, typeof(PSProp_Desc));
                return desc.isReadOnly != 1;
            }
        }

        public IEnumerable<ProperyValue> AvailableValues
        {
            get
            {
                PSProp_Desc desc = (PSProp_Desc)Marshal.PtrToStructure(propDesc.Handle, typeof(PSProp_Desc));
                // There are two cursors. current advances by the size of SysIntWrapper for every
                // value, while extendedinfo advances only for PS_ImageSize. For 3 image sizes,
                // reads land at a, a+s, a+2s and e, e+t, e+2t.
                IntPtr current = desc.availableValues;
                IntPtr extendedinfo = desc.extendedValueInfo;
                // The loop runs only while the caller enumerates, so the descriptor handle must
                // still be alive during enumeration. Property.AvailableValues keeps its using
                // block around the loop for this reason.
                for (int i = 0; i < desc.availableValuesLength; i++)
                {
                    int val = ((SysIntWrapper)Marshal.PtrToStructure(current, typeof(SysIntWrapper))).val;
                    if (prop == PSProp.PS_ImageSize)
                    {
                        PSProp_ValExtendedInfo_ImageSize imageSize = (PSProp_ValExtendedInfo_ImageSize)Marshal.PtrToStructure(extendedinfo, typeof(PSProp_ValExtendedInfo_ImageSize));
                        yield return new ProperyValue_ImageSize(prop, val, imageSize.width, imageSize.height);
                        extendedinfo += Marshal.SizeOf(typeof(PSProp_ValExtendedInfo_ImageSize));
                    }
                    else
                    {
                        yield return new ProperyValue(prop, val);
                    }
                    current += Marshal.SizeOf(typeof(SysIntWrapper));
                }
            }
        }

        public void Dispose()
        {
            // Releases the native descriptor, after which neither isRW nor AvailableValues may be
            // read.
            propDesc.Dispose();
        }
    }
}
