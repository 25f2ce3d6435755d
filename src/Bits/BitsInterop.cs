/*
 * Declares the COM types needed to run Background Intelligent Transfer Service jobs: a creatable
 * class for the manager, the manager, job and error interfaces, and the enums and structs their
 * methods pass. With ComImport, new BackgroundCopyManager() creates the COM object, which is then
 * cast to IBackgroundCopyManager. CreateJob on that interface yields an IBackgroundCopyJob, whose
 * GetState and GetProgress report on the transfer. When a job reports an error state, GetError
 * hands back an IBackgroundCopyError that gives the failing context and HRESULT.
 */
using System;
using System.Runtime.InteropServices;

namespace SolutionsFrameworkService.ELRITRA.Bits
{
    // COM interop for the Background Intelligent Transfer Service, as Windows' bits.h declares it.
    // Each interface keeps its methods in vtable order up to the last one the downloader calls.

    [ComImport, Guid("4991D34B-80A1-4291-83B6-3328366B9097")]
    internal class BackgroundCopyManager
    {
    }

    /// <summary>
    /// These numbers cross into native code as they are, so they must stay equal to the native enum
    /// values, or CreateJob builds the wrong kind of job.
    /// </summary>
    internal enum BG_JOB_TYPE
    {
        BG_JOB_TYPE_DOWNLOAD = 0,
        BG_JOB_TYPE_UPLOAD = 1,
        BG_JOB_TYPE_UPLOAD_REPLY = 2
    }

    /// <summary>
    /// A lower number means a more urgent job: FOREGROUND (0) is the most urgent and LOW (3) the
    /// least.
    /// </summary>
    internal enum BG_JOB_PRIORITY
    {
        BG_JOB_PRIORITY_FOREGROUND = 0,
        BG_JOB_PRIORITY_HIGH = 1,
        BG_JOB_PRIORITY_NORMAL = 2,
        BG_JOB_PRIORITY_LOW = 3
    }

    /// <summary>
    /// GetState returns these raw values. A job in TRANSFERRED (6) still needs Complete before its
    /// files appear under their local names, after which it reads ACKNOWLEDGED (7). TRANSIENT_ERROR
    /// (5) is retried by the service, while ERROR (4) waits for the caller.
    /// </summary>
    internal enum BG_JOB_STATE
    {
        BG_JOB_STATE_QUEUED = 0,
        BG_JOB_STATE_CONNECTING = 1,
        BG_JOB_STATE_TRANSFERRING = 2,
        BG_JOB_STATE_SUSPENDED = 3,
        BG_JOB_STATE_ERROR = 4,
        BG_JOB_STATE_TRANSIENT_ERROR = 5,
        BG_JOB_STATE_TRANSFERRED = 6,
        BG_JOB_STATE_ACKNOWLEDGED = 7,
        BG_JOB_STATE_CANCELLED = 8
    }

    /// <summary>
    /// Names the side that failed, returned together with the HRESULT. LOCAL_FILE (4) points at the
    /// disk side and REMOTE_FILE (5) at the server side.
    /// </summary>
    internal enum BG_ERROR_CONTEXT
    {
        BG_ERROR_CONTEXT_NONE = 0,
        BG_ERROR_CONTEXT_UNKNOWN = 1,
        BG_ERROR_CONTEXT_GENERAL_QUEUE_MANAGER = 2,
        BG_ERROR_CONTEXT_QUEUE_MANAGER_NOTIFICATION = 3,
        BG_ERROR_CONTEXT_LOCAL_FILE = 4,
        BG_ERROR_CONTEXT_REMOTE_FILE = 5,
        BG_ERROR_CONTEXT_GENERAL_TRANSPORT = 6,
        BG_ERROR_CONTEXT_REMOTE_APPLICATION = 7
    }

    /// <summary>
    /// Sequential layout mirrors the native struct: two 64-bit byte counts followed by two 32-bit
    /// file counts. BytesTotal reads as ulong.MaxValue while the size is still unknown, so a
    /// percentage must check for that value first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct _BG_JOB_PROGRESS
    {
        public ulong BytesTotal;
        public ulong BytesTransferred;
        public uint FilesTotal;
        public uint FilesTransferred;
    }

    /// <summary>
    /// Both strings marshal as wide-character pointers to match the native LPWSTR fields that
    /// AddFileSet reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct _BG_FILE_INFO
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string RemoteName;
        [MarshalAs(UnmanagedType.LPWStr)] public string LocalName;
    }

    /// <summary>
    /// The three FILETIME values come in native order, filled by GetTimes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct _BG_JOB_TIMES
    {
        public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ModificationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME TransferCompletionTime;
    }

    /// <summary>
    /// With InterfaceIsIUnknown, the first declared method takes the first slot after IUnknown's
    /// three. Only two slots are declared here, so no manager method after GetJob can be reached
    /// through this type.
    /// </summary>
    [ComImport, Guid("5CE34C0D-0DC9-4C1F-897C-DAA1B78CEE7C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyManager
    {
        /// <summary>
        /// The job id comes back through pJobId, and that id is what GetJob needs to reopen the job
        /// later.
        /// </summary>
        void CreateJob([MarshalAs(UnmanagedType.LPWStr)] string DisplayName, BG_JOB_TYPE Type, out Guid pJobId, [MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
        void GetJob(ref Guid jobID, [MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
    }

    /// <summary>
    /// Method order here is the native vtable order. Inserting, removing or reordering any method
    /// up to GetErrorCount shifts every later slot and calls the wrong native function, so each one
    /// must stay whether or not it is used.
    /// </summary>
    [ComImport, Guid("37668D37-507E-4160-9316-26306D150B12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyJob
    {
        void AddFileSet(uint cFileCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] _BG_FILE_INFO[] pFileSet);
        void AddFile([MarshalAs(UnmanagedType.LPWStr)] string RemoteUrl, [MarshalAs(UnmanagedType.LPWStr)] string LocalName);
        void EnumFiles([MarshalAs(UnmanagedType.Interface)] out object pEnum);
        void Suspend();
        void Resume();
        void Cancel();
        void Complete();
        void GetId(out Guid pVal);
        void GetType(out BG_JOB_TYPE pVal);
        void GetProgress(out _BG_JOB_PROGRESS pVal);
        void GetTimes(out _BG_JOB_TIMES pVal);
        void GetState(out BG_JOB_STATE pVal);
        /// <summary>
        /// This only has data while GetState reports an error state. Otherwise the service returns
        /// a failing HRESULT, which surfaces as a COMException.
        /// </summary>
        void GetError([MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyError ppError);
        void GetOwner([MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        void SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string Val);
        void GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string Val);
        void GetDescription([MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        void SetPriority(BG_JOB_PRIORITY Val);
        void GetPriority(out BG_JOB_PRIORITY pVal);
        void SetNotifyFlags(uint Val);
        void GetNotifyFlags(out uint pVal);
        void SetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] object Val);
        void GetNotifyInterface([MarshalAs(UnmanagedType.IUnknown)] out object pVal);
        void SetMinimumRetryDelay(uint Seconds);
        void GetMinimumRetryDelay(out uint Seconds);
        void SetNoProgressTimeout(uint Seconds);
        void GetNoProgressTimeout(out uint Seconds);
        void GetErrorCount(out uint Errors);
    }

    [ComImport, Guid("19C613A0-FCB8-4F28-81AE-897C3D078F81"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBackgroundCopyError
    {
        /// <summary>
        /// UnmanagedType.Error marshals pCode as an HRESULT held in an int.
        /// </summary>
        void GetError(out BG_ERROR_CONTEXT pContext, [MarshalAs(UnmanagedType.Error)] out int pCode);
    }
}
