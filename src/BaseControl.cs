/*
 * Gives user controls the current color scheme's background and foreground colors. The scheme is
 * applied on Load and again whenever the client settings change, and that settings subscription is
 * dropped when the control is disposed.
 */
namespace CALLANIX
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class BaseControl : UserControl {
        #region Private Members (1) 


        private IContainer components = null;

        #endregion Private Members 


        public BaseControl() {
            InitializeComponent();

            // Colors are applied on Load, which comes after any derived constructor has finished
            // its own setup.
            this.Load += (sender, e) =>
            {
                SetColorSchemeFromSettings();
            };

            AddClientSettingsUpdateHandler(SetColorSchemeFromSettings);
        }

        #region Private Methods (1) 

        private void SetColorSchemeFromSettings() {
            BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
            ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
        }


        #endregion Private Methods 


        /// <summary>
        /// Subscribes the action to the shared settings event and removes it on Disposed, so the
        /// event stops calling into a control that no longer exists.
        /// </summary>
        protected void AddClientSettingsUpdateHandler(Action action) {
            ClientSettingsManager.SettingsUpdated += action;

            this.Disposed += (sender, e) =>
            {
                ClientSettingsManager.SettingsUpdated -= action;
            };
        }


        /// <summary>
        /// The container is disposed only on an explicit dispose (disposing true), not from a
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
