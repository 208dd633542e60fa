namespace CALLANIX
{
    using System;
    using System.Windows.Forms;

    static class ThreadHelper
    {
        /// <summary>
        /// The main window; its thread is the UI thread.
        /// </summary>
        public static Form MainThread;

        public static void BeginInvokeIfRequired(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
