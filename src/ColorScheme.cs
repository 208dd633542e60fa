/*
 * A plain container of colours and flags that one of ClientSettingsManager's builders fills in
 * through an object initialiser. Most members are public fields. The News properties and the Cell
 * properties compute their values from those fields on every read, so they reflect any later
 * change to the fields. Each Cell getter returns a new GridEXFormatStyle, so a caller may change
 * the returned style without affecting other cells or the scheme.
 */
using System.Drawing;
using Janus.Windows.GridEX;

namespace CALLANIX
{
    class ColorScheme
    {
        public ColorSchemeType Type;

        public Color PriceUp, PriceDown;

        public Color HighlightUpForeground, HighlightUpBackground;
        public Color HighlightDownForeground, HighlightDownBackground;
        public Color HighlightAlertForeground, HighlightAlertBackground;
        public Color HighlightTertiaryForeground, HighlightTertiaryBackground;
        public Color HighlightDisabledForeground, HighlightDisabledBackground;
        public Color HighlightSelectionForeground, HighlightSelectionBackground;
        public Color HighlightDangerBackground, HighlightDangerForeground;

        public Color ProgressBarForeground, ProgressBarBackground, ProgressBarText;

        public Color ControlBackground;
        public Color ControlForeground;
        public Color ButtonBackground;
        /// <summary>
        /// Derived from IsDarkMode rather than stored, so no builder has to set it; when the flag
        /// is false the result is white.
        /// </summary>
        public Color NewsBackground
        {
            get
            {
                return IsDarkMode ? Color.Black : Color.White;
            }
        }

        public Color NewsForeground
        {
            get
            {
                return IsDarkMode ? Color.White : Color.Black;
            }
        }

        /// <summary>
        /// Alias for LinkForeground, which stays Color.Blue unless a builder overrides it.
        /// </summary>
        public Color NewsLinkForeground
        {
            get
            {
                return LinkForeground;
            }
        }

        public OfficeColorScheme GridExOfficeColorScheme;
        public Color GridExOfficeCustomColor;
        public Color GridExHeaderForeground;
        public Color GridExHeaderBackground;
        public Color GridExRowForeground;
        public Color GridExRowBackground;
        public Color GridExAlternatingRowBackground;
        public Color GridExParentRowForeground;
        public Color GridExParentRowBackground;

        /// <summary>
        /// Set by the high-contrast and protanopia builders. It switches PriceUpCell and
        /// PriceDownCell to filled styles.
        /// </summary>
        public bool IsHighContrast = false;
        public bool IsDarkMode = false;

        /// <summary>
        /// With IsHighContrast false, only ForeColor is set, so the grid's row background shows
        /// through. With it true, the result is HighlightUpCell, for example white text on upColor
        /// in the protanopia scheme.
        /// </summary>
        public GridEXFormatStyle PriceUpCell
        {
            get
            {
                return IsHighContrast ? HighlightUpCell : new GridEXFormatStyle() { ForeColor = PriceUp };
            }
        }

        public GridEXFormatStyle PriceDownCell
        {
            get
            {
                return IsHighContrast ? HighlightDownCell : new GridEXFormatStyle() { ForeColor = PriceDown };
            }
        }

        public GridEXFormatStyle HighlightUpCell
        {
            get { return new GridEXFormatStyle() { ForeColor = HighlightUpForeground, BackColor = HighlightUpBackground }; }
        }

        public GridEXFormatStyle HighlightAlertCell
        {
            get { return new GridEXFormatStyle() { ForeColor = HighlightAlertForeground, BackColor = HighlightAlertBackground }; }
        }

        public GridEXFormatStyle HighlightDownCell
        {
            get { return new GridEXFormatStyle() { ForeColor = HighlightDownForeground, BackColor = HighlightDownBackground }; }
        }

        public GridEXFormatStyle HighlightTertiaryCell
        {
            get { return new GridEXFormatStyle() { ForeColor = HighlightTertiaryForeground, BackColor = HighlightTertiaryBackground }; }
        }

        public GridEXFormatStyle HighlightDisabledCell
        {
            get { return new GridEXFormatStyle() { ForeColor = HighlightDisabledForeground, BackColor = HighlightDisabledBackground }; }
        }

        public GridEXFormatStyle HighlightSelectionCell
        {
            get { return new GridEXFormatStyle() { ForeColor = HighlightSelectionForeground, BackColor = HighlightSelectionBackground }; }
        }

        public GridEXFormatStyle HighlightDangerCell
        {
            get { return new GridEXFormatStyle() { ForeColor = HighlightDangerForeground, BackColor = HighlightDangerBackground }; }
        }

        /// <summary>
        /// This initialiser runs at construction, before the builder's object initialiser, so a
        /// builder that assigns LinkForeground overrides the Blue default.
        /// </summary>
        public Color LinkForeground = Color.Blue;
    }
}
