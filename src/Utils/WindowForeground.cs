using System;
using System.Windows.Forms;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    /// <summary>
    /// Brings a window to the front with managed Windows Forms calls (restore, show, activate).
    /// </summary>
    internal static class WindowForeground
    {
        public static void BringToFront(Form form)
        {
            if (form == null || form.IsDisposed)
            {
                return;
            }
            // Restore first, because Show, BringToFront and Activate don't change a minimized
            // WindowState.
            if (form.WindowState == FormWindowState.Minimized)
            {
                form.WindowState = FormWindowState.Normal;
            }
            form.Show();
            form.BringToFront();
            form.Activate();
        }

        public static void SetForegroundWindow(IntPtr handle)
        {
            // Only forms of this process have a managed control for the handle. Any other handle
            // gives null, and nothing happens.
            BringToFront(Control.FromHandle(handle) as Form);
        }
    }
}
