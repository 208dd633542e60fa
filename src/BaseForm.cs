/*
 * Themes a form and its child controls from the current color scheme. Grids get scheme colors for
 * office style, headers, rows, alternating rows and parent rows, while combo boxes and tool strips
 * switch between dark colors and their defaults. The form itself takes the control colors. The
 * scheme is applied on Load and on each settings update, and the update handler is removed when
 * the form closes. In dark mode a modal form also paints a thin white border.
 */
using Janus.Windows.GridEX;

namespace CALLANIX
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class BaseForm : Form {
        #region Public Constructors (1) 

        public BaseForm() {
            this.InitializeComponent();

            // Applied on Load because a derived form's InitializeComponent runs after this base
            // constructor, so the child controls to be themed only exist by then.
            this.Load += (sender, e) =>
            {
                SetColorSchemeFromSettings();
            };

            AddClientSettingsUpdateHandler(SetColorSchemeFromSettings);
        }

        #endregion Public Constructors 


        #region Protected Methods (2)


        /// <summary>
        /// Derived forms pass their own scheme handlers here: each is subscribed to the settings
        /// event and removed on FormClosed, so callers need not unsubscribe themselves.
        /// </summary>
        protected void AddClientSettingsUpdateHandler(Action action) {
            ClientSettingsManager.SettingsUpdated += action;

            this.FormClosed += (sender, e) =>
            {
                ClientSettingsManager.SettingsUpdated -= action;
            };
        }


        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Protected Methods 

        #region Private Methods (1) 

        private void SetColorSchemeFromSettings() {
            RecursiveSearchForControl<GridEX>(this, (control) => {
                control.OfficeColorScheme = ClientSettingsManager.CurrentColorScheme.GridExOfficeColorScheme;
                control.OfficeCustomColor = ClientSettingsManager.CurrentColorScheme.GridExOfficeCustomColor;

                // A non-empty header background turns off theming for headers only, so the
                // explicit header colors below take effect; Color.Empty restores full theming and
                // clears the header back color.
                if (ClientSettingsManager.CurrentColorScheme.GridExHeaderBackground != Color.Empty) {
                    control.ThemedAreas = ThemedArea.All & ~ThemedArea.Headers;
                    control.HeaderFormatStyle.BackColor = ClientSettingsManager.CurrentColorScheme.GridExHeaderBackground;
                    control.HeaderFormatStyle.BackColorGradient = ClientSettingsManager.CurrentColorScheme.GridExHeaderBackground;
                }
                else {
                    control.ThemedAreas = ThemedArea.All;
                    control.HeaderFormatStyle.BackColor = Color.Empty;
                }

                control.HeaderFormatStyle.ForeColor = ClientSettingsManager.CurrentColorScheme.GridExHeaderForeground;
                control.BackColor = ClientSettingsManager.CurrentColorScheme.GridExRowBackground;
                control.RowFormatStyle.BackColor = ClientSettingsManager.CurrentColorScheme.GridExRowBackground;
                control.RowFormatStyle.ForeColor = ClientSettingsManager.CurrentColorScheme.GridExRowForeground;
                
                control.AlternatingRowFormatStyle.BackColor = ClientSettingsManager.CurrentColorScheme.GridExAlternatingRowBackground;
                control.AlternatingRowFormatStyle.ForeColor = ClientSettingsManager.CurrentColorScheme.GridExRowForeground;


                // Only grids whose root table has child tables get the parent row colors, and
                // these go on the root table's own row style.
                if (control.RootTable.ChildTables.Count > 0) {
                    control.RootTable.RowFormatStyle.ForeColor = ClientSettingsManager.CurrentColorScheme.GridExParentRowForeground;
                    control.RootTable.RowFormatStyle.BackColor = ClientSettingsManager.CurrentColorScheme.GridExParentRowBackground;
                }

                // Repaints the grid so the new styles show immediately.
                control.Refresh();
            });


            RecursiveSearchForControl<ComboBox>(this, (control) => {
                // In dark mode combo boxes take the control colors; otherwise the Reset calls drop
                // any earlier override, so switching back from dark mode returns them to their
                // defaults.
                if (ClientSettingsManager.CurrentColorScheme.IsDarkMode) {
                    control.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                    control.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                }
                else {
                    control.ResetBackColor();
                    control.ResetForeColor();
                }
            });

            RecursiveSearchForControl<ToolStrip>(this, (control) => {
                if (ClientSettingsManager.CurrentColorScheme.IsDarkMode) {
                    // Dark mode installs a professional renderer built on
                    // DarkProfessionalColorTable; light mode sets RenderMode to Professional,
                    // which replaces that custom renderer with the standard one.
                    ToolStripProfessionalRenderer toolStripRenderer = new ToolStripProfessionalRenderer(new DarkProfessionalColorTable());
                    control.Renderer = toolStripRenderer;
                }
                else {
                    control.RenderMode = ToolStripRenderMode.Professional;
                }
            });

            BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
            ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
        }

        #endregion Private Methods 


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Draws a 1-pixel white border on the left, right and bottom of a modal dark-mode
            // form; the top edge has width 0 and style None, so nothing is drawn there.
            if (this.Modal && ClientSettingsManager.CurrentColorScheme.IsDarkMode) {
                Color color = Color.White;
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, color, 1, ButtonBorderStyle.Solid, Color.Empty, 0, ButtonBorderStyle.None, color, 1, ButtonBorderStyle.Solid, color, 1, ButtonBorderStyle.Solid);
            }
        }


        /// <summary>
        /// Created by InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        


        /// <summary>
        /// Sets Tahoma 8.25 pt as the form font, which derived forms pick up unless they set their
        /// own.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // BaseForm
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            ClientSize = new System.Drawing.Size(800, 450);
            Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Name = "BaseForm";
            Text = "BaseForm";
            ResumeLayout(false);
        }
    }
}
