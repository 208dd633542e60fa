namespace CALLANIX
{
    using System;

    /// <summary>
    /// A window of the client: it follows the case's events on the UI thread until it closes.
    /// </summary>
    public class CALLANIXForm : BaseForm
    {
        protected CALLANIXFormState FormState;

        public CALLANIXForm(CALLANIXFormState state)
        {
            FormState = state;
        }

        protected void AddResetHandler(Action action)
        {
            Action handler = () => ThreadHelper.BeginInvokeIfRequired(this, action);
            Game.Reset += handler;

            this.FormClosed += (sender, e) =>
            {
                Game.Reset -= handler;
            };
        }

        protected void AddAssessorUpdateHandler(Action action)
        {
            Action handler = () => ThreadHelper.BeginInvokeIfRequired(this, action);
            Game.AssessorUpdated += handler;

            this.FormClosed += (sender, e) =>
            {
                Game.AssessorUpdated -= handler;
            };
        }
    }
}
