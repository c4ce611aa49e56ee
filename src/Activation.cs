/*
 * Static wrappers over the native activation functions, reached through the Lib singleton, so the
 * first call loads and initialises the native SDK. Strings sent to native code are copied into
 * unmanaged UTF-16 memory with StringToHGlobalUni and freed in finally blocks. Strings returned by
 * native code arrive as pointers read with PtrToStringUni, and some are then released with PSFree.
 * Most activation calls hand back the native code as a PSResult for the caller to inspect, while
 * GetActivationKey routes it through GuardPSResult instead.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net
{
    public sealed class Activation
    {
        public static string ApplicationID
        {
            get
            {
                // The native call writes a pointer to a UTF-16 string into appid. The text is
                // copied into a managed string before PSFree releases the buffer, since reading
                // after the free would touch released memory.
                IntPtr appid = IntPtr.Zero;
                Lib.GetInstance().PSGetApplicationID(ref appid);
                string res = Marshal.PtrToStringUni(appid);
                Lib.GetInstance().PSFree(appid);
                return res;
            }

            set
            {
                // The value is copied into unmanaged memory, and the finally block frees it
                // whether or not the native call throws.
                IntPtr mem = Marshal.StringToHGlobalUni(value);
                try
                {
                    Lib.GetInstance().PSSetApplicationID(mem);
                }
                finally
                {
                    Marshal.FreeHGlobal(mem);
                }
            }
        }

        public static bool IsActivationServerAvailable()
        {
            // Only a native return of exactly 1 counts as true, so 0, 2 or -1 all give false.
            return Lib.GetInstance().PSIsActivationServerAvailable() == 1;
        }

        public static PSResult PerformOnlineActivation(string serialNumber)
        {
            IntPtr mem = Marshal.StringToHGlobalUni(serialNumber);
            try
            {
                // The native int is cast to PSResult without any check, so a failed activation
                // returns a code rather than throwing.
                return (PSResult) Lib.GetInstance().PSPerformOnlineActivation(mem);
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }

        public static string GetActivationKey(string serialNumber)
        {
            IntPtr mem = Marshal.StringToHGlobalUni(serialNumber);
            // serviceInfo starts at zero, so if the native call never writes it, the finally block
            // passes IntPtr.Zero to PSFree.
            IntPtr serviceInfo = IntPtr.Zero;
            try
            {
                // The native result passes through GuardPSResult before the returned pointer is
                // read into a string.
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetActivationKey(mem, ref serviceInfo));
                return Marshal.PtrToStringUni(serviceInfo);
            }
            finally
            {
                // Both buffers are released even when GuardPSResult throws. The managed copy has
                // already been taken on the success path.
                Marshal.FreeHGlobal(mem);
                Lib.GetInstance().PSFree(serviceInfo);
            }
        }

        public static string GetOfflineActivationServerURL()
        {
            // If the native call leaves url at zero, PtrToStringUni returns null.
            IntPtr url = IntPtr.Zero;
            Lib.GetInstance().PSGetOfflineActivationServerURL(ref url);
            string res = Marshal.PtrToStringUni(url);
            return res;
        }

        public static PSResult PerformOfflineActivation(string serialNumber, string authKey)
        {
            // Each argument gets its own unmanaged UTF-16 copy, and both are released together
            // after the native call.
            IntPtr mem1 = Marshal.StringToHGlobalUni(serialNumber);
            IntPtr mem2 = Marshal.StringToHGlobalUni(authKey);
            try
            {
                return (PSResult)Lib.GetInstance().PSPerformOfflineActivation(mem1, mem2);
            }
            finally
            {
                Marshal.FreeHGlobal(mem1);
                Marshal.FreeHGlobal(mem2);
            }
        }

        public static bool IsSDKActivated
        {
            get
            {
                return Lib.GetInstance().PSIsSDKActivated() == 1;
            }
        }

        public static string GetSerialNumber()
        {
            IntPtr serial = IntPtr.Zero;
            Lib.GetInstance().PSGetSerialNumber(ref serial);
            string res = Marshal.PtrToStringUni(serial);
            return res;
        }

        public static void ResetActivation()
        {
            Lib.GetInstance().PSResetActivation();
        }
    }
}
