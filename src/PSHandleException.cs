using System;

namespace PS_SDK_Net
{
    /// <summary>
    /// Thrown when a native call that returns a handle returns zero.
    /// </summary>
    public class PSHandleException : Exception
    {
        public PSHandleException() : base("The SDK returned no handle.")
        {
        }

        internal static IntPtr GuardHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                throw new PSHandleException();
            return handle;
        }
    }
}
