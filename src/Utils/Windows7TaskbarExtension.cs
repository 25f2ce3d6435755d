/*
 * Drives the taskbar button's progress display for a form through the shell's ITaskbarList3 COM
 * object. The object is created and initialised on first use and cached in a static field. A
 * single failed creation sets isUnavailable, which stops every later attempt, so later calls
 * return at once. Both public methods pass the form's window handle and swallow every exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HP.SupportFramework.Common.Utilities;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// Taskbar progress states, with the values of Windows' TBPFLAG.
    /// </summary>
    internal enum Windows7TaskbarState
    {
        /// <summary>
        /// These values are passed as they are to the native SetProgressState, so they must keep
        /// the native flag numbers.
        /// </summary>
        NoProgress = 0,
        Indeterminate = 0x1,
        Normal = 0x2,
        Error = 0x4,
        Paused = 0x8
    }

    /// <summary>
    /// Shows download progress on the taskbar button through ITaskbarList3. Where that object can't be
    /// created (before Windows 7, or under Mono) nothing happens. Called from download threads: never throws.
    /// </summary>
    internal static class Windows7TaskbarExtension
    {
        #region Interop
        [ComImport, Guid("56FDF344-FD6D-11D0-958A-006097C9A090")]
        class TaskbarList
        {
        }

        /// <summary>
        /// ITaskbarList3 extends the earlier taskbar list interfaces, so their methods, HrInit
        /// through MarkFullscreenWindow, are declared first. That keeps SetProgressValue and
        /// SetProgressState in their right vtable slots.
        /// </summary>
        [ComImport, Guid("EA1AFB91-9E28-4B86-90E9-9E9F8A5EEE84"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface ITaskbarList3
        {
            void HrInit();
            void AddTab(IntPtr hwnd);
            void DeleteTab(IntPtr hwnd);
            void ActivateTab(IntPtr hwnd);
            void SetActiveAlt(IntPtr hwnd);
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);
            void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);
            void SetProgressState(IntPtr hwnd, Windows7TaskbarState tbpFlags);
        }

        static ITaskbarList3 taskbarList;
        static bool isUnavailable;
        #endregion

        static ITaskbarList3 GetTaskbarList()
        {
            if (taskbarList == null && !isUnavailable)
            {
                try
                {
                    ITaskbarList3 list = (ITaskbarList3)new TaskbarList();
                    // HrInit must succeed before any other method is used. The object is stored
                    // only after it does, so a failed initialisation is never cached as usable.
                    list.HrInit();
                    taskbarList = list;
                }
                catch (Exception ex)
                {
                    isUnavailable = true;
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ITaskbarList3 unavailable: " + ex.Message);
                }
            }
            return taskbarList;
        }

        public static void SetProgressState(Form form, Windows7TaskbarState state)
        {
            try
            {
                ITaskbarList3 list = GetTaskbarList();
                if (list != null)
                {
                    list.SetProgressState(form.Handle, state);
                }
            }
            catch
            {
            }
        }

        public static void SetProgressValue(Form form, double value, double max)
        {
            try
            {
                ITaskbarList3 list = GetTaskbarList();
                if (list != null)
                {
                    // The doubles are truncated to ulong, so 1536.7 of 4096.0 becomes 1536 of
                    // 4096. The taskbar shows only the ratio, so byte counts can be passed
                    // directly.
                    list.SetProgressValue(form.Handle, (ulong)value, (ulong)max);
                }
            }
            catch
            {
            }
        }
    }
}
