namespace CALLANIX
{
    using System;
    using System.Windows.Forms;

    public partial class BaseForm
    {
        /// <summary>
        /// Calls action on every control of type T below parent, at any depth.
        /// </summary>
        protected static void RecursiveSearchForControl<T>(Control parent, Action<T> action) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T match)
                {
                    action(match);
                }

                RecursiveSearchForControl(control, action);
            }
        }
    }
}
