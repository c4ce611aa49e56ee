using System;

namespace PS_SDK_Net
{
    /// <summary>
    /// An open session with one camera. Dispose closes it, so the camera can be opened again.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private SDKObject session;

        internal Session(SDKObject session_)
        {
            session = session_;
        }

        public void Dispose()
        {
            session.Dispose();
        }
    }
}
