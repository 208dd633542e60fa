namespace CALLANIX
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The main window: an MDI container for the client's windows.
    /// </summary>
    public class Client : BaseForm
    {
        private MenuStrip mainMenu;
        private ToolStripMenuItem colorSchemeMenu;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;

        public Client()
        {
            InitializeComponent();

            AddColorSchemeItem("Default", ColorSchemeType.DEFAULT_LIGHT);
            AddColorSchemeItem("High Contrast", ColorSchemeType.HIGH_CONTRAST_LIGHT);
            AddColorSchemeItem("Protanopia", ColorSchemeType.PROTANOPIA_LIGHT);
            AddColorSchemeItem("Dark", ColorSchemeType.DEFAULT_DARK);

            ApplyMenuColorScheme();
            AddClientSettingsUpdateHandler(ApplyMenuColorScheme);
        }

        private void AddColorSchemeItem(string text, ColorSchemeType type)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text) { Tag = type };
            item.Click += (sender, e) =>
            {
                ClientSettingsManager.SetColorScheme(type);
                Properties.Settings.Default.ColorScheme = (int)type;
                Properties.Settings.Default.Save();
            };
            colorSchemeMenu.DropDownItems.Add(item);
        }

        /// <summary>
        /// Checks the current scheme and gives the menus its text colour and the menu bar's
        /// renderer, which drop-downs do not take by themselves.
        /// </summary>
        private void ApplyMenuColorScheme()
        {
            foreach (ToolStripMenuItem item in colorSchemeMenu.DropDownItems)
            {
                item.Checked = (ColorSchemeType)item.Tag == ClientSettingsManager.CurrentColorScheme.Type;
            }

            foreach (ToolStripMenuItem menu in mainMenu.Items)
            {
                menu.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                menu.DropDown.Renderer = mainMenu.Renderer;
                menu.DropDown.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                foreach (ToolStripItem item in menu.DropDownItems)
                {
                    item.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                }
            }
        }

        private void InitializeComponent()
        {
            mainMenu = new MenuStrip();
            colorSchemeMenu = new ToolStripMenuItem("Color Scheme");
            statusStrip = new StatusStrip();
            statusLabel = new ToolStripStatusLabel();

            SuspendLayout();

            mainMenu.Items.Add(colorSchemeMenu);
            statusStrip.Items.Add(statusLabel);

            IsMdiContainer = true;
            MainMenuStrip = mainMenu;
            Controls.Add(statusStrip);
            Controls.Add(mainMenu);
            ClientSize = new Size(1024, 700);
            Name = "Client";
            Text = "CALLANIX";

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
