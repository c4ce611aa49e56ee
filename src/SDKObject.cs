using System;

namespace PS_SDK_Net
{
    /// <summary>
    /// Owns one native handle (camera manager, session, event subscription or property
    /// descriptor). Dispose releases it with PSFree, which for a subscription unsubscribes and
    /// for a session closes it.
    /// </summary>
    internal sealed class SDKObject : IDisposable
    {
        public IntPtr Handle {get; private set;}

        public SDKObject(IntPtr handle)
        {
            Handle = handle;
        }

        public void Dispose()
        {
            // PSFree ignores a zero handle, so a second Dispose does nothing.
            Lib.GetInstance().PSFree(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
