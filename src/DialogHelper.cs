namespace CALLANIX
{
    using System.Windows.Forms;

    static class DialogHelper
    {
        /// <summary>
        /// Shows an error over the main window; callable from any thread.
        /// </summary>
        public static void ShowError(string message, string title)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                MessageBox.Show(ThreadHelper.MainThread, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
        }
    }
}
