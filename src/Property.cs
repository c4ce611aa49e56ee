/*
 * Represents one camera property of an open session, identified by the session handle and a PSProp
 * id. It reads and writes the raw int value through native get and set calls on every access,
 * without caching. It maps raw values to ProperyValue objects through a PropertyDesc fetched anew
 * each time and disposed afterwards. The display name is looked up by property id alone, and
 * equality compares session handle and id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PS_SDK_Net
{
    public class Property
    {
        #region Properties

        public PSProp Prop {get; private set;}

        /// <summary>
        /// The session handle is not owned here, and Property never disposes it.
        /// </summary>
        private SDKObject session;

        #endregion

        #region Constructor

        internal Property(SDKObject session_, PSProp prop_)
        {
            session = session_;
            Prop = prop_;
        }

        #endregion

        #region Name

        public string Name
        {
            get
            {
                IntPtr name = IntPtr.Zero;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetPropertyName((int)Prop, ref name));
                // The name is read as ANSI, unlike the UTF-16 strings used for activation and
                // camera data.
                return Marshal.PtrToStringAnsi(name);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Value

        public int PSValue
        {
            get
            {
                int val = 0;
                // Every get and set is a separate native round trip, guarded by GuardPSResult.
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetPropertyData(session.Handle, (int)Prop, ref val));
                return val;
            }

            set
            {
                PSResultException.GuardPSResult(Lib.GetInstance().PSSetPropertyData(session.Handle, (int)Prop, value));
            }
        }

        public ProperyValue Value
        {
            get
            {
                // PSValue is re-read natively on each comparison. With five available values and a
                // match on the last, that is five reads plus the descriptor fetch.
                foreach (ProperyValue available in AvailableValues)
                    if (available.PSValue == PSValue)
                        return available;
                // If the current raw value is not among the available values, the getter throws
                // PS_FAILED.
                throw new PSResultException(PSResult.PS_FAILED);
            }
            set
            {
                // Only the raw int is written, and nothing checks that the value belongs to this
                // property.
                PSValue = value.PSValue;
            }
        }

        #endregion

        #region Desc

        private PropertyDesc MkDesc()
        {
            return new PropertyDesc(session, Prop);
        }

        public bool isRW
        {
            get
            {
                // A fresh descriptor is fetched for each read and disposed right after the flag is
                // taken.
                using (PropertyDesc desc = MkDesc())
                    return desc.isRW;
            }
        }

        public IEnumerable<ProperyValue> AvailableValues
        {
            get
            {
                // The iterator creates the descriptor when enumeration starts and disposes it when
                // enumeration ends or the enumerator is disposed. The yielded values hold only an
                // id and an int, so they outlive the descriptor.
                using (PropertyDesc desc = MkDesc())
                    foreach (ProperyValue value in desc.AvailableValues)
                        yield return value;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            Property p = (Property)obj;
            // The GetType check means an object of a derived type never equals a plain Property.
            return this.session.Handle == p.session.Handle && this.Prop == p.Prop;
        }

        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, keeping equal objects on equal
            // hash codes.
            return HashCode.Combine(session.Handle, Prop);
        }

        #endregion
    }
}
