/*
 * Builds a fixed dialog that stacks an optional line of text, a labelled row for each input, then
 * OK and Cancel, and sizes itself to fit. After OK, the caller reads each input by index with
 * GetValue. GetValue converts a NumericUpDown's decimal Value, or any other control's Text, to T.
 */
namespace CALLANIX
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Asks for values: a line of text, then each input control beside its label, with OK and
    /// Cancel.
    /// </summary>
    class ThemedPromptDialog : BaseForm
    {
        private readonly Control[] Inputs;

        public ThemedPromptDialog(string title, string text, Control[] inputs, params string[] labels)
        {
            Inputs = inputs;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            int y = 12;
            if (!string.IsNullOrEmpty(text))
            {
                Controls.Add(new ThemedLabel { Text = text, AutoSize = true, Location = new Point(12, y) });
                // Rows step down 24 px for the text and 28 for each input: text with two inputs
                // ends at y = 92, which puts the buttons at 98 and the client height at 132.
                y += 24;
            }
            for (int i = 0; i < inputs.Length; i++)
            {
                // An input without a label gets a blank one; labels beyond the last input are
                // ignored.
                Controls.Add(new ThemedLabel { Text = i < labels.Length ? labels[i] : "", AutoSize = true, Location = new Point(12, y + 3) });
                inputs[i].Location = new Point(90, y);
                inputs[i].Width = 150;
                Controls.Add(inputs[i]);
                y += 28;
            }

            var ok = new ThemedButton { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(84, y + 6) };
            var cancel = new ThemedButton { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(165, y + 6) };
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter and Esc press OK and Cancel, and their DialogResult closes a modal dialog.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(252, y + 40);
        }

        /// <summary>
        /// The value of input index: a NumericUpDown's Value, otherwise its Text.
        /// </summary>
        public T GetValue<T>(int index)
        {
            object value = Inputs[index] is NumericUpDown box ? (object)box.Value : Inputs[index].Text;
            // ChangeType throws when the value cannot become T; for example, Text "abc" asked for
            // as int gives a FormatException.
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
