namespace CALLANIX
{
    using CALLANIX.Common;

    /// <summary>
    /// Applies what the server pushes, on the UI thread.
    /// </summary>
    class ClientServiceCallback : IClientServiceCallback
    {
        public void UpdateStatus(CurrentMessage current)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                Game.State.Current = current;
                GameManager.RaiseStatusUpdated();
            });
        }

        public void AddAdHocCaseFile(string name)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                Game.State.AdHocCaseFiles.Add(name);
                Game.RaiseAdHocCaseFileAdded(name);
            });
        }
    }
}
