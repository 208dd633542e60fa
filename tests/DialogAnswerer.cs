using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CALLANIX.Tests
{
    /// <summary>
    /// Answers the modal dialogs that open while it runs, as a person would: a message box is
    /// noted and closed, a save dialog is given SavePath and saved.
    /// </summary>
    sealed class DialogAnswerer : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        public string SavePath;
        readonly Timer Timer = new Timer { Interval = 50 };

        public DialogAnswerer()
        {
            Timer.Tick += (sender, e) => Answer();
            Timer.Start();
        }

        void Answer()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add(form.Text + ": " + text.GetValue(form));
                    form.Close();
                }
                else if (form.Text == "Save As" && SavePath != null)
                {
                    // The file name box is the plain combo box that the caller filled in; the
                    // dialog's form is reused, so one already given SavePath is waiting to close.
                    ComboBox name = All(form).OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.Text != "");
                    if (name != null && name.Text != SavePath)
                    {
                        name.Text = SavePath;
                        // Clicked after this tick returns, so that a box it opens is answered too.
                        Button save = All(form).OfType<Button>().First(b => b.Text == "Save");
                        form.BeginInvoke((Action)save.PerformClick);
                    }
                }
            }
        }

        static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public void Dispose()
        {
            Timer.Dispose();
        }
    }
}
