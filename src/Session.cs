/*
 * Wraps one open camera session around the Lib function table. The constructor subscribes six
 * native events, keeping each callback delegate in savedDelegates and each subscription handle in
 * sdkEvents. It also builds the three Async completion callbacks that later calls reuse. The other
 * members pass session.Handle to native calls and turn a result other than PS_OK into a
 * PSResultException through GuardPSResult. Arrays, frames and file infos the SDK allocates are
 * copied into managed memory and then released with PSFree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PS_SDK_Net
{
    /// <summary>
    /// An open session with one camera and its event subscriptions. Dispose releases the
    /// subscriptions before the session, which closes it, so the camera can be opened again.
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// Owned session handle; native calls below pass session.Handle, and Property objects built
        /// here share this same SDKObject.
        /// </summary>
        private SDKObject session;

        /// <summary>
        /// Raised with the int code from the native error callback, cast to PSResult without any
        /// range check.
        /// </summary>
        public delegate void CameraErrorHandle(PSResult res);
        public event CameraErrorHandle CameraError;

        public delegate void SessionEventHandle();
        public event SessionEventHandle NewPreviewFrame;
        public event SessionEventHandle ZoomChanged;
        public event SessionEventHandle FocusChanged;
        public event SessionEventHandle PropertyListChanged;

        /// <summary>
        /// The handler gets a new Property for the PSProp code the SDK reported, bound to the
        /// shared session handle.
        /// </summary>
        public delegate void PropertyChangedHandle(Property property);
        public event PropertyChangedHandle PropertyChanged;

        /// <summary>
        /// Raised on the SDK's thread when an Async call ends; fileInfo is empty when res fails.
        /// </summary>
        public delegate void NewFileHandle(PSResult res, PSFileInfo fileInfo);
        public event NewFileHandle ShootAsyncCompleted;
        public event NewFileHandle StopVideoAsyncCompleted;
        public event NewFileHandle DownloadFileToAsyncCompleted;

        /// <summary>
        /// Holds the callback delegates so the garbage collector cannot collect them while native
        /// code still holds function pointers to them. The Async callbacks are kept for the life
        /// of the session, since the SDK calls them after the call returns.
        /// </summary>
        private List<Delegate> savedDelegates = new List<Delegate>();
        /// <summary>
        /// One SDKObject per successful subscription, in the order made in the constructor; Dispose
        /// frees them in that order.
        /// </summary>
        private List<SDKObject> sdkEvents = new List<SDKObject>();
        /// <summary>
        /// Built once in the constructor and handed to every Async call of their kind, so the SDK
        /// gets the same delegate instance each time.
        /// </summary>
        private PSNewFileAsyncCallback shootCallback;
        private PSNewFileAsyncCallback stopVideoCallback;
        private PSNewFileAsyncCallback downloadCallback;

        /// <summary>
        /// Takes ownership of session_; if a subscription returns a zero handle, PSHandleException
        /// propagates out of the constructor.
        /// </summary>
        internal Session(SDKObject session_)
        {
            // Assigned first because every subscribe call below reads session.Handle.
            session = session_;
            Lib lib = Lib.GetInstance();
            // The lambda reads the CameraError field when the SDK calls back, so handlers added
            // after construction still run, and with none attached nothing happens.
            PSCameraErrorCallback cb = new PSCameraErrorCallback((context, code) => CameraError?.Invoke((PSResult)code));
            // Context is zero because each lambda reaches this Session through its closure and
            // ignores the context argument.
            Subscribe(cb, lib.PSCameraErrorSubscribe(session.Handle, cb, IntPtr.Zero));
            PSGenericEventCallback frame = new PSGenericEventCallback(context => NewPreviewFrame?.Invoke());
            Subscribe(frame, lib.PSNewPreviewFrameSubscribe(session.Handle, frame, IntPtr.Zero));
            PSGenericEventCallback zoom = new PSGenericEventCallback(context => ZoomChanged?.Invoke());
            Subscribe(zoom, lib.PSZoomChangedSubscribe(session.Handle, zoom, IntPtr.Zero));
            PSGenericEventCallback focus = new PSGenericEventCallback(context => FocusChanged?.Invoke());
            Subscribe(focus, lib.PSFocusChangedSubscribe(session.Handle, focus, IntPtr.Zero));
            PSGenericEventCallback list = new PSGenericEventCallback(context => PropertyListChanged?.Invoke());
            Subscribe(list, lib.PSPropertyListChangedSubscribe(session.Handle, list, IntPtr.Zero));
            PSPropertyChangedCallback prop = new PSPropertyChangedCallback((context, p) => PropertyChanged?.Invoke(new Property(session, (PSProp)p)));
            Subscribe(prop, lib.PSPropertyChangedSubscribe(session.Handle, prop, IntPtr.Zero));

            // Each completion casts res to PSResult and takes ownership of the native file info
            // through TakeFileInfo, so handlers receive a managed copy.
            shootCallback = (context, res, fileInfo) => ShootAsyncCompleted?.Invoke((PSResult)res, TakeFileInfo(fileInfo));
            stopVideoCallback = (context, res, fileInfo) => StopVideoAsyncCompleted?.Invoke((PSResult)res, TakeFileInfo(fileInfo));
            downloadCallback = (context, res, fileInfo) => DownloadFileToAsyncCompleted?.Invoke((PSResult)res, TakeFileInfo(fileInfo));
        }

        private void Subscribe(Delegate cb, IntPtr subscription)
        {
            // GuardHandle throws on a failed subscription.
            savedDelegates.Add(cb);
            sdkEvents.Add(new SDKObject(PSHandleException.GuardHandle(subscription)));
        }

        /// <summary>
        /// Copies the file info handed to an Async callback and frees the native one.
        /// </summary>
        private static PSFileInfo TakeFileInfo(IntPtr fileInfo)
        {
            // Default value: id 0, size 0 and a null name, which is what handlers get when the SDK
            // passes zero.
            PSFileInfo res = new PSFileInfo();
            if (fileInfo != IntPtr.Zero)
                res = (PSFileInfo)Marshal.PtrToStructure(fileInfo, typeof(PSFileInfo));
            // Called even for a zero pointer, which PSFree ignores.
            Lib.GetInstance().PSFree(fileInfo);
            return res;
        }

        #region Camera

        /// <summary>
        /// Queries the SDK on each read; starts from Default so both strings are empty rather than
        /// null before the native side fills the struct.
        /// </summary>
        public PSCameraInfo CameraInfo
        {
            get
            {
                PSCameraInfo info = PSCameraInfo.Default;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetCameraInfo(session.Handle, ref info));
                return info;
            }
        }

        /// <summary>
        /// 0 maps to PS_CAMERA_DISCONNECTED; other codes are cast unchecked, so an unknown value
        /// passes through as an undefined enum value.
        /// </summary>
        public PSCameraConnectionState ConnectionState
        {
            get
            {
                int state = 0;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetCameraConnectionState(session.Handle, ref state));
                return (PSCameraConnectionState)state;
            }
        }

        public void PowerDown()
        {
            PSResultException.GuardPSResult(Lib.GetInstance().PSPowerDown(session.Handle));
        }

        #endregion

        #region Live view

        /// <summary>
        /// Reads true only for 1; the setter sends 1 for true and 0 for false.
        /// </summary>
        public bool PreviewState
        {
            get
            {
                int state = 0;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetPreviewState(session.Handle, ref state));
                return state == 1;
            }

            set
            {
                PSResultException.GuardPSResult(Lib.GetInstance().PSSetPreviewState(session.Handle, value ? 1 : 0));
            }
        }

        /// <summary>
        /// data starts at zero so the finally block's PSFree does nothing if no frame pointer was
        /// written; a returned size of 4 yields a new 4-byte array copied from data.
        /// </summary>
        public byte[] GetPreviewFrame()
        {
            IntPtr data = IntPtr.Zero;
            int size = 0;
            try
            {
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetPreviewFrame(session.Handle, ref data, ref size));
                byte[] res = new byte[size];
                Marshal.Copy(data, res, 0, size);
                return res;
            }
            finally
            {
                Lib.GetInstance().PSFree(data);
            }
        }

        #endregion

        #region Shooting

        /// <summary>
        /// Blocks until the SDK fills fileInfo; on a failing result the struct is discarded and
        /// PSResultException is thrown.
        /// </summary>
        public PSFileInfo Shoot()
        {
            PSFileInfo fileInfo = new PSFileInfo();
            PSResultException.GuardPSResult(Lib.GetInstance().PSShoot(session.Handle, ref fileInfo));
            return fileInfo;
        }

        /// <summary>
        /// Completes through ShootAsyncCompleted.
        /// </summary>
        public void ShootAsync()
        {
            // A failure to start throws here; a failure after the start arrives as res in
            // ShootAsyncCompleted.
            PSResultException.GuardPSResult(Lib.GetInstance().PSShootAsync(session.Handle, shootCallback, IntPtr.Zero));
        }

        public void UpdateAEAF()
        {
            PSResultException.GuardPSResult(Lib.GetInstance().PSUpdateAEAF(session.Handle));
        }

        #endregion

        #region Files

        public List<PSFileInfo> FileList
        {
            get
            {
                List<PSFileInfo> res = new List<PSFileInfo>();
                int count = 0;
                IntPtr files = IntPtr.Zero;
                // One contiguous array of count structs, walked by struct size and freed once.
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetFileList(session.Handle, ref files, ref count));
                // Each step moves Marshal.SizeOf(PSFileInfo) bytes, 136 here: two 4-byte ints and
                // 64 UTF-16 chars. With count 3 the structs start at files, files + 136 and files
                // + 272.
                IntPtr currentPtr = files;
                for (int i = 0; i < count; i++)
                {
                    res.Add((PSFileInfo)Marshal.PtrToStructure(currentPtr, typeof(PSFileInfo)));
                    currentPtr += Marshal.SizeOf(typeof(PSFileInfo));
                }
                Lib.GetInstance().PSFree(files);
                return res;
            }
        }

        /// <summary>
        /// fileInfo is a copy, so anything the native side writes through ref does not reach the
        /// caller's struct.
        /// </summary>
        public void DownloadFileTo(PSFileInfo fileInfo, string path)
        {
            // The SDK copies the path, so it is freed right after the call.
            IntPtr mem = Marshal.StringToHGlobalUni(path);
            try
            {
                PSResultException.GuardPSResult(Lib.GetInstance().PSDownloadFileTo(session.Handle, ref fileInfo, mem));
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }

        /// <summary>
        /// Completes through DownloadFileToAsyncCompleted.
        /// </summary>
        public void DownloadFileToAsync(PSFileInfo fileInfo, string path)
        {
            // The path buffer is freed as soon as the start call returns; the download finishes
            // later and reports through DownloadFileToAsyncCompleted.
            IntPtr mem = Marshal.StringToHGlobalUni(path);
            try
            {
                PSResultException.GuardPSResult(Lib.GetInstance().PSDownloadFileToAsync(session.Handle, ref fileInfo, mem, downloadCallback, IntPtr.Zero));
            }
            finally
            {
                Marshal.FreeHGlobal(mem);
            }
        }

        public void DeleteFile(PSFileInfo fileInfo)
        {
            PSResultException.GuardPSResult(Lib.GetInstance().PSDeleteFile(session.Handle, ref fileInfo));
        }

        #endregion

        #region Zoom

        public int MaximumZoom
        {
            get
            {
                int zoom = 0;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetMaximumZoom(session.Handle, ref zoom));
                return zoom;
            }
        }

        /// <summary>
        /// No range check is done here, not even against MaximumZoom; a value for which the SDK
        /// returns a non-PS_OK code surfaces as PSResultException.
        /// </summary>
        public int Zoom
        {
            get
            {
                int zoom = 0;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetZoom(session.Handle, ref zoom));
                return zoom;
            }

            set
            {
                PSResultException.GuardPSResult(Lib.GetInstance().PSSetZoom(session.Handle, value));
            }
        }

        #endregion

        #region Focus

        public int Focus
        {
            get
            {
                int focus = 0;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetFocus(session.Handle, ref focus));
                return focus;
            }

            set
            {
                PSResultException.GuardPSResult(Lib.GetInstance().PSSetFocus(session.Handle, value));
            }
        }

        public void FocusShift(int shift)
        {
            PSResultException.GuardPSResult(Lib.GetInstance().PSFocusShift(session.Handle, shift));
        }

        #endregion

        #region Video

        /// <summary>
        /// The return value is compared with 1 rather than passed to GuardPSResult, so this getter
        /// raises no PSResultException.
        /// </summary>
        public bool IsVideoSupported
        {
            get
            {
                // Only 1 counts as supported.
                return Lib.GetInstance().PSIsVideoSupported(session.Handle) == 1;
            }
        }

        public void StartVideo()
        {
            PSResultException.GuardPSResult(Lib.GetInstance().PSStartVideo(session.Handle));
        }

        public PSFileInfo StopVideo()
        {
            PSFileInfo fileInfo = new PSFileInfo();
            PSResultException.GuardPSResult(Lib.GetInstance().PSStopVideo(session.Handle, ref fileInfo));
            return fileInfo;
        }

        /// <summary>
        /// Completes through StopVideoAsyncCompleted.
        /// </summary>
        public void StopVideoAsync()
        {
            PSResultException.GuardPSResult(Lib.GetInstance().PSStopVideoAsync(session.Handle, stopVideoCallback, IntPtr.Zero));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Copies count PSProp codes into a managed array and frees the native one before building
        /// Property objects; with count 2 the list has two entries, both sharing the session
        /// handle.
        /// </summary>
        public List<Property> Properties
        {
            get
            {
                int count = 0;
                IntPtr props = IntPtr.Zero;
                PSResultException.GuardPSResult(Lib.GetInstance().PSGetPropertyList(session.Handle, ref props, ref count));
                int[] values = new int[count];
                Marshal.Copy(props, values, 0, count);
                Lib.GetInstance().PSFree(props);
                List<Property> res = new List<Property>();
                foreach (int prop in values)
                    res.Add(new Property(session, (PSProp)prop));
                return res;
            }
        }

        #endregion

        /// <summary>
        /// A second Dispose does nothing further, since each SDKObject zeroes its handle and PSFree
        /// ignores zero.
        /// </summary>
        public void Dispose()
        {
            foreach (SDKObject obj in sdkEvents)
                obj.Dispose();
            session.Dispose();
        }
    }
}
