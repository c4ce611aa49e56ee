/*
 * Process-wide singleton that loads the native SDK library matching the process bitness, resolves
 * its exported functions into delegate fields and initialises the SDK. Other wrappers in the
 * document reach native code through GetInstance. Creation is lazy and double-checked under
 * syncRoot, and it uses Config.ConfigFilePath as it stands at the first call. If construction
 * throws, the exception leaves GetInstance and instance stays null, so the next call tries again.
 * Termination runs through Dispose or, if that never happens, through the finalizer, which is
 * armed only after initialisation has succeeded.
 */
using System;
using System.Runtime.InteropServices;

namespace PS_SDK_Net
{
    internal sealed class Lib : IDisposable
    {
        /// <summary>
        /// Lock object used only while the first instance is being created.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Volatile so that the unlocked first check in GetInstance reads the latest published
        /// reference rather than a value cached by another thread.
        /// </summary>
        private static volatile Lib instance;

        /// <summary>
        /// Kept for the life of the instance, and every delegate below is resolved from it.
        /// </summary>
        UnmanagedLibrary dll;

        /// <summary>
        /// These two are private, so no other class can initialise or terminate the SDK. They are
        /// called only from the constructor, the finalizer and Dispose.
        /// </summary>
        PSInitializeSDK_Type PSInitializeSDK;
        PSTerminateSDK_Type PSTerminateSDK;

        #region commonFunction
        /// <summary>
        /// Public delegate fields are called directly by the wrappers as
        /// Lib.GetInstance().Name(...), and each is assigned once in the constructor.
        /// </summary>
        public PSGetSDKVersion_Type PSGetSDKVersion;
        public PSFree_Type PSFree;
        #endregion

        #region cameraManagerAPI
        public PSGetCameraManager_Type PSGetCameraManager;
        public PSCameraListChangedSubscribe_Type PSCameraListChangedSubscribe;
        public PSCameraInitializationErrorSubscribe_Type PSCameraInitializationErrorSubscribe;
        public PSGetCameraList_Type PSGetCameraList;
        public PSOpenSession_Type PSOpenSession;
        #endregion
        #region camera_base_function
        public PSGetCameraInfo_Type PSGetCameraInfo;
        public PSGetCameraConnectionState_Type PSGetCameraConnectionState;
        public PSCameraErrorSubscribe_Type PSCameraErrorSubscribe;
        #endregion
        #region OLV
        public PSSetPreviewState_Type PSSetPreviewState;
        public PSGetPreviewState_Type PSGetPreviewState;
        public PSNewPreviewFrameSubscribe_Type PSNewPreviewFrameSubscribe;
        public PSGetPreviewFrame_Type PSGetPreviewFrame;
        #endregion
        #region shooting
        public PSShoot_Type PSShoot;
        public PSShootAsync_Type PSShootAsync;
        #endregion
        #region file
        public PSGetFileList_Type PSGetFileList;
        public PSDownloadFileToAsync_Type PSDownloadFileToAsync;
        public PSDownloadFileTo_Type PSDownloadFileTo;
        public PSDeleteFile_Type PSDeleteFile;
        #endregion
        #region AEAF
        public PSUpdateAEAF_Type PSUpdateAEAF;
        #endregion
        #region PowerDown
        public PSPowerDown_Type PSPowerDown;
        #endregion
        #region Zoom
        public PSGetMaximumZoom_Type PSGetMaximumZoom;
        public PSGetZoom_Type PSGetZoom;
        public PSSetZoom_Type PSSetZoom;
        public PSZoomChangedSubscribe_Type PSZoomChangedSubscribe;
        #endregion
        #region Properties
        public PSGetPropertyName_Type PSGetPropertyName;
        public PSGetPropertyValName_Type PSGetPropertyValName;
        public PSGetPropertyList_Type PSGetPropertyList;
        public PSGetPropertyDesc_Type PSGetPropertyDesc;
        public PSGetPropertyData_Type PSGetPropertyData;
        public PSSetPropertyData_Type PSSetPropertyData;
        public PSPropertyListChangedSubscribe_Type PSPropertyListChangedSubscribe;
        public PSPropertyChangedSubscribe_Type PSPropertyChangedSubscribe;
        #endregion
        #region Focus
        public PSFocusChangedSubscribe_Type PSFocusChangedSubscribe;
        public PSGetFocus_Type PSGetFocus;
        public PSSetFocus_Type PSSetFocus;
        public PSFocusShift_Type PSFocusShift;
        #endregion
        #region Video
        public PSIsVideoSupported_Type PSIsVideoSupported;
        public PSStartVideo_Type PSStartVideo;
        public PSStopVideo_Type PSStopVideo;
        public PSStopVideoAsync_Type PSStopVideoAsync;
        #endregion
        #region Activation
        public PSSetApplicationID_Type PSSetApplicationID;
        public PSGetApplicationID_Type PSGetApplicationID;
        public PSIsActivationServerAvailable_Type PSIsActivationServerAvailable;
        public PSPerformOnlineActivation_Type PSPerformOnlineActivation;
        public PSGetActivationKey_Type PSGetActivationKey;
        public PSGetOfflineActivationServerURL_Type PSGetOfflineActivationServerURL;
        public PSPerformOfflineActivation_Type PSPerformOfflineActivation;
        public PSIsSDKActivated_Type PSIsSDKActivated;
        public PSGetSerialNumber_Type PSGetSerialNumber;
        public PSResetActivation_Type PSResetActivation;
        #endregion

        /// <summary>
        /// Private, so GetInstance is the only way to create the instance. All exports are resolved
        /// before PSInitializeSDK is called, so the SDK is initialised only after every delegate
        /// field holds its lookup result.
        /// </summary>
        private Lib(string configPath)
        {
            // No finalizer runs for an instance whose load or initialisation throws; it is
            // registered again once PSInitializeSDK has succeeded.
            GC.SuppressFinalize(this);

            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one. A process can load
            // native code only of its own bitness, so the library name follows that size.
            bool is64bits = IntPtr.Size == 8;
            dll = new UnmanagedLibrary(is64bits ? "PSSDK_64.dll" : "PSSDK_32.dll");

            // Each lookup uses the export name, so the string must match the native export
            // exactly.
            PSInitializeSDK = dll.GetUnmanagedFunction<PSInitializeSDK_Type>("PSInitializeSDK");
            PSTerminateSDK = dll.GetUnmanagedFunction<PSTerminateSDK_Type>("PSTerminateSDK");

            PSGetSDKVersion = dll.GetUnmanagedFunction<PSGetSDKVersion_Type>("PSGetSDKVersion");
            PSFree = dll.GetUnmanagedFunction<PSFree_Type>("PSFree");

            PSGetCameraManager = dll.GetUnmanagedFunction<PSGetCameraManager_Type>("PSGetCameraManager");
            PSCameraListChangedSubscribe = dll.GetUnmanagedFunction<PSCameraListChangedSubscribe_Type>("PSCameraListChangedSubscribe");
            PSCameraInitializationErrorSubscribe = dll.GetUnmanagedFunction<PSCameraInitializationErrorSubscribe_Type>("PSCameraInitializationErrorSubscribe");
            PSGetCameraList = dll.GetUnmanagedFunction<PSGetCameraList_Type>("PSGetCameraList");
            PSOpenSession = dll.GetUnmanagedFunction<PSOpenSession_Type>("PSOpenSession");

            PSGetCameraInfo = dll.GetUnmanagedFunction<PSGetCameraInfo_Type>("PSGetCameraInfo");
            PSGetCameraConnectionState = dll.GetUnmanagedFunction<PSGetCameraConnectionState_Type>("PSGetCameraConnectionState");
            PSCameraErrorSubscribe = dll.GetUnmanagedFunction<PSCameraErrorSubscribe_Type>("PSCameraErrorSubscribe");

            PSSetPreviewState = dll.GetUnmanagedFunction<PSSetPreviewState_Type>("PSSetPreviewState");
            PSGetPreviewState = dll.GetUnmanagedFunction<PSGetPreviewState_Type>("PSGetPreviewState");
            PSNewPreviewFrameSubscribe = dll.GetUnmanagedFunction<PSNewPreviewFrameSubscribe_Type>("PSNewPreviewFrameSubscribe");
            PSGetPreviewFrame = dll.GetUnmanagedFunction<PSGetPreviewFrame_Type>("PSGetPreviewFrame");

            PSShoot = dll.GetUnmanagedFunction<PSShoot_Type>("PSShoot");
            PSShootAsync = dll.GetUnmanagedFunction<PSShootAsync_Type>("PSShootAsync");

            PSGetFileList = dll.GetUnmanagedFunction<PSGetFileList_Type>("PSGetFileList");
            PSDownloadFileToAsync = dll.GetUnmanagedFunction<PSDownloadFileToAsync_Type>("PSDownloadFileToAsync");
            PSDownloadFileTo = dll.GetUnmanagedFunction<PSDownloadFileTo_Type>("PSDownloadFileTo");
            PSDeleteFile = dll.GetUnmanagedFunction<PSDeleteFile_Type>("PSDeleteFile");

            PSUpdateAEAF = dll.GetUnmanagedFunction<PSUpdateAEAF_Type>("PSUpdateAEAF");

            PSPowerDown = dll.GetUnmanagedFunction<PSPowerDown_Type>("PSPowerDown");

            PSGetMaximumZoom = dll.GetUnmanagedFunction<PSGetMaximumZoom_Type>("PSGetMaximumZoom");
            PSGetZoom = dll.GetUnmanagedFunction<PSGetZoom_Type>("PSGetZoom");
            PSSetZoom = dll.GetUnmanagedFunction<PSSetZoom_Type>("PSSetZoom");
            PSZoomChangedSubscribe = dll.GetUnmanagedFunction<PSZoomChangedSubscribe_Type>("PSZoomChangedSubscribe");

            PSGetPropertyName = dll.GetUnmanagedFunction<PSGetPropertyName_Type>("PSGetPropertyName");
            PSGetPropertyValName = dll.GetUnmanagedFunction<PSGetPropertyValName_Type>("PSGetPropertyValName");
            PSGetPropertyList = dll.GetUnmanagedFunction<PSGetPropertyList_Type>("PSGetPropertyList");
            PSGetPropertyDesc = dll.GetUnmanagedFunction<PSGetPropertyDesc_Type>("PSGetPropertyDesc");
            PSGetPropertyData = dll.GetUnmanagedFunction<PSGetPropertyData_Type>("PSGetPropertyData");
            PSSetPropertyData = dll.GetUnmanagedFunction<PSSetPropertyData_Type>("PSSetPropertyData");
            PSPropertyListChangedSubscribe = dll.GetUnmanagedFunction<PSPropertyListChangedSubscribe_Type>("PSPropertyListChangedSubscribe");
            PSPropertyChangedSubscribe = dll.GetUnmanagedFunction<PSPropertyChangedSubscribe_Type>("PSPropertyChangedSubscribe");

            PSFocusChangedSubscribe = dll.GetUnmanagedFunction<PSFocusChangedSubscribe_Type>("PSFocusChangedSubscribe");
            PSGetFocus = dll.GetUnmanagedFunction<PSGetFocus_Type>("PSGetFocus");
            PSSetFocus = dll.GetUnmanagedFunction<PSSetFocus_Type>("PSSetFocus");
            PSFocusShift = dll.GetUnmanagedFunction<PSFocusShift_Type>("PSFocusShift");

            PSIsVideoSupported = dll.GetUnmanagedFunction<PSIsVideoSupported_Type>("PSIsVideoSupported");
            PSStartVideo = dll.GetUnmanagedFunction<PSStartVideo_Type>("PSStartVideo");
            PSStopVideo = dll.GetUnmanagedFunction<PSStopVideo_Type>("PSStopVideo");
            PSStopVideoAsync = dll.GetUnmanagedFunction<PSStopVideoAsync_Type>("PSStopVideoAsync");

            PSSetApplicationID = dll.GetUnmanagedFunction<PSSetApplicationID_Type>("PSSetApplicationID");
            PSGetApplicationID = dll.GetUnmanagedFunction<PSGetApplicationID_Type>("PSGetApplicationID");
            PSIsActivationServerAvailable = dll.GetUnmanagedFunction<PSIsActivationServerAvailable_Type>("PSIsActivationServerAvailable");
            PSPerformOnlineActivation = dll.GetUnmanagedFunction<PSPerformOnlineActivation_Type>("PSPerformOnlineActivation");
            PSGetActivationKey = dll.GetUnmanagedFunction<PSGetActivationKey_Type>("PSGetActivationKey");
            PSGetOfflineActivationServerURL = dll.GetUnmanagedFunction<PSGetOfflineActivationServerURL_Type>("PSGetOfflineActivationServerURL");
            PSPerformOfflineActivation = dll.GetUnmanagedFunction<PSPerformOfflineActivation_Type>("PSPerformOfflineActivation");
            PSIsSDKActivated = dll.GetUnmanagedFunction<PSIsSDKActivated_Type>("PSIsSDKActivated");
            PSGetSerialNumber = dll.GetUnmanagedFunction<PSGetSerialNumber_Type>("PSGetSerialNumber");
            PSResetActivation = dll.GetUnmanagedFunction<PSResetActivation_Type>("PSResetActivation");

            // A null path passes a null pointer to the native initialiser, while a non-null path
            // is copied to unmanaged UTF-16.
            if (configPath == null)
            {
                PSResultException.GuardPSResult(PSInitializeSDK(IntPtr.Zero));
            }
            else
            {
                IntPtr mem = Marshal.StringToHGlobalUni(configPath);
                try
                {
                    // The copy is freed in finally after the call, whether or not GuardPSResult
                    // throws.
                    PSResultException.GuardPSResult(PSInitializeSDK(mem));
                }
                finally
                {
                    Marshal.FreeHGlobal(mem);
                }
            }
            // From here on, the finalizer will call PSTerminateSDK unless Dispose has already
            // suppressed it, so it only ever terminates a successfully initialised SDK.
            GC.ReRegisterForFinalize(this);
        }

        ~Lib()
        {
            // Runs on the finalizer thread, and only when Dispose was never called.
            PSTerminateSDK();
        }

        public static Lib GetInstance()
        {
            // The first check avoids taking the lock on every call once the instance exists. The
            // second check inside the lock is needed because another thread may have created the
            // instance while this one waited.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new Lib(Config.ConfigFilePath);
                }
            }
            return instance;
        }

        public void Dispose()
        {
            // Terminates the SDK and then suppresses the finalizer so PSTerminateSDK is not called
            // a second time for this instance.
            PSTerminateSDK();
            GC.SuppressFinalize(this);
        }
    }
}
