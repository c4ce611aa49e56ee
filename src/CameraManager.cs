/*
 * Wraps the native camera manager handle, turns its camera-list and initialisation-error
 * notifications into .NET events, lists cameras and opens sessions. The constructor obtains the
 * manager handle first, because both subscriptions take it. Each callback delegate is kept in
 * savedDelegates so the garbage collector cannot reclaim it while native code holds a function
 * pointer to it. Subscription handles collected in sdkEvents are disposed before the manager in
 * Dispose. Both callbacks copy native data into managed values and free the native memory before
 * raising their event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PS_SDK_Net
{
    public sealed class CameraManager : IDisposable
    {
        /// <summary>
        /// Wrapped handle of the native manager, passed to every native call in this class.
        /// </summary>
        private SDKObject cameraManager;

        public delegate void CameraListChangedHandle(PSCameraInfo cameraInfo, PSCameraConnectionState state);
        public event CameraListChangedHandle CameraListChanged;

        public delegate void CameraInitializationErrorHandle(PSResult res, string camSystemId);
        public event CameraInitializationErrorHandle CameraInitializationError;

        private List<Delegate> savedDelegates = new List<Delegate>();
        /// <summary>
        /// Handles returned by the two subscribe calls, kept only so Dispose can release them.
        /// </summary>
        private List<SDKObject> sdkEvents = new List<SDKObject>();

        public CameraManager()
        {
            // GuardHandle checks the returned handle before it is wrapped, so the subscriptions
            // below are made against a guarded handle.
            cameraManager = new SDKObject(PSHandleException.GuardHandle(Lib.GetInstance().PSGetCameraManager()));
            PSCameraListChangedCallback cb = new PSCameraListChangedCallback(CameraListChangedCallback);
            savedDelegates.Add(cb);
            // IntPtr.Zero is passed as context, so both callbacks ignore their context parameter.
            sdkEvents.Add(new SDKObject(PSHandleException.GuardHandle(Lib.GetInstance().PSCameraListChangedSubscribe(cameraManager.Handle, cb, IntPtr.Zero))));
            PSCameraInitializationErrorCallback cb2 = new PSCameraInitializationErrorCallback(CameraInitializationErrorCallback);
            savedDelegates.Add(cb2);
            sdkEvents.Add(new SDKObject(PSHandleException.GuardHandle(Lib.GetInstance().PSCameraInitializationErrorSubscribe(cameraManager.Handle, cb2, IntPtr.Zero))));
        }

        private void CameraListChangedCallback(IntPtr context, IntPtr devInfo, int connectionState)
        {
            // The structure is copied out before PSFree releases devInfo, so handlers only ever
            // see the managed copy. The memory is freed even when no handler is attached.
            PSCameraInfo cameraInfo = (PSCameraInfo)Marshal.PtrToStructure(devInfo, typeof(PSCameraInfo));
            Lib.GetInstance().PSFree(devInfo);
            if (CameraListChanged != null)
                CameraListChanged(cameraInfo, (PSCameraConnectionState) connectionState);
        }

        private void CameraInitializationErrorCallback(IntPtr context, int code, IntPtr camSystemId)
        {
            // The camera system id is copied into a managed string before its native buffer is
            // released.
            string camSystemIdString = Marshal.PtrToStringUni(camSystemId);
            Lib.GetInstance().PSFree(camSystemId);
            if (CameraInitializationError != null)
                CameraInitializationError((PSResult)code, camSystemIdString);
        }

        public List<PSCameraInfo> CameraList
        {
            get
            {
                List<PSCameraInfo> res = new List<PSCameraInfo>();
                int camCount = 0;
                IntPtr infos = IntPtr.Zero;
                // The native call writes a pointer to a contiguous array and its element count.
                // With a count of 0, the loop is skipped, an empty list is returned and infos is
                // still passed to PSFree.
                Lib.GetInstance().PSGetCameraList(cameraManager.Handle, ref infos, ref camCount);
                IntPtr currentPtr = infos;
                PSCameraInfo current = PSCameraInfo.Default;
                for (int i = 0; i < camCount; i++)
                {
                    current = (PSCameraInfo)Marshal.PtrToStructure(currentPtr, typeof(PSCameraInfo));
                    // The pointer steps by the marshalled size of PSCameraInfo. For 3 cameras of
                    // size S, entries are read at infos, infos+S and infos+2S.
                    currentPtr += Marshal.SizeOf(typeof(PSCameraInfo));
                    res.Add(current);
                }
                Lib.GetInstance().PSFree(infos);
                return res;
            }
        }

        public Session OpenSession(int cameraId)
        {
            IntPtr session = IntPtr.Zero;
            // The native result is guarded before the session handle is wrapped and handed to the
            // Session.
            PSResultException.GuardPSResult(Lib.GetInstance().PSOpenSession(cameraManager.Handle, cameraId, ref session));
            return new Session(new SDKObject(session));
        }

        public void Dispose()
        {
            // Subscriptions are released before the manager handle they were made against.
            foreach (SDKObject obj in sdkEvents)
                obj.Dispose();
            cameraManager.Dispose();
        }

        public string SDKVersion
        {
            get
            {
                IntPtr ver = IntPtr.Zero;
                Lib.GetInstance().PSGetSDKVersion(ref ver);
                // PtrToStringUni returns null if ver stays zero.
                return Marshal.PtrToStringUni(ver);
            }
        }

    }
}
