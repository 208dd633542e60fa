/*
 * Holds the client's single active colour scheme and tells listeners when it changes. On first
 * use, the static constructor reads the saved scheme number from the application settings, casts
 * it to ColorSchemeType and passes it to SetColorScheme, which dispatches to one of four builder
 * methods. Each builder replaces CurrentColorScheme with a freshly built ColorScheme and then
 * raises SettingsUpdated. Subscribers should therefore read CurrentColorScheme inside their
 * handler rather than keep an earlier instance. The field and the event are static state shared by
 * the whole program.
 */
using System;
using System.Drawing;
using Janus.Windows.GridEX;
using CALLANIX.Properties;

namespace CALLANIX
{
    static class ClientSettingsManager
    {
        /// <summary>
        /// The builders replace this object as a whole rather than editing it. It stays null if the
        /// saved setting matches none of the four values that SetColorScheme handles.
        /// </summary>
        public static ColorScheme CurrentColorScheme;
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check even with no
        /// subscribers. Static field initialisers run before the static constructor body, so this
        /// handler is already in place when the constructor's SetColorScheme call raises the event.
        /// </summary>
        public static event Action SettingsUpdated = delegate { };
        /// <summary>
        /// Runs once, on first access to any member, and that includes subscribing to
        /// SettingsUpdated. A handler added by that first access is attached only after this
        /// constructor has already raised the event, so it misses the first notification.
        /// </summary>
        static ClientSettingsManager()
        {
            // The cast does not check the saved number against the enum, so an out-of-range value
            // falls through to the default branch of SetColorScheme.
            SetColorScheme((ColorSchemeType)Settings.Default.ColorScheme);
        }
        /// <summary>
        /// Invokes every handler synchronously on the caller's thread, in subscription order, and
        /// an exception from a handler propagates out to the builder that raised it. The method is
        /// public, so code outside the builders can also signal a settings change.
        /// </summary>
        public static void RaiseSettingsUpdatedEvent()
        {
            SettingsUpdated();
        }
        /// <summary>
        /// Maps each of the four enum values to its builder. Any other value takes the default
        /// branch, which leaves CurrentColorScheme as it was and raises no event.
        /// </summary>
        public static void SetColorScheme(ColorSchemeType type)
        {
            switch (type)
            {
                case ColorSchemeType.DEFAULT_LIGHT:
                    SetDefaultColorScheme();
                    break;
                case ColorSchemeType.HIGH_CONTRAST_LIGHT:
                    SetHighContrastColorScheme();
                    break;
                case ColorSchemeType.PROTANOPIA_LIGHT:
                    SetProtanopiaColorScheme();
                    break;
                case ColorSchemeType.DEFAULT_DARK:
                    SetDefaultDarkScheme();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Selection, progress-bar background and control colours come from SystemColors, so they
        /// follow the Windows theme. IsDarkMode and IsHighContrast keep their false defaults and
        /// LinkForeground keeps ColorScheme's own default, so price cells show coloured text only.
        /// </summary>
        public static void SetDefaultColorScheme()
        {
            CurrentColorScheme = new ColorScheme()
                {
                    Type = ColorSchemeType.DEFAULT_LIGHT,

                    PriceUp = Color.DarkGreen,
                    PriceDown = Color.DarkRed,

                    HighlightUpForeground = Color.Black,
                    HighlightUpBackground = Color.FromArgb(0x92, 0xE7, 0x92),
                    HighlightDownForeground = Color.Black,
                    HighlightDownBackground = Color.FromArgb(0xFF, 0xA1, 0xA1),
                    HighlightAlertForeground = Color.Black,
                    HighlightAlertBackground = Color.FromArgb(0xFF, 0xEF, 0xA1),
                    HighlightTertiaryForeground = Color.Black,
                    HighlightTertiaryBackground = Color.FromArgb(0xB5, 0xE9, 0xE9),
                    HighlightDisabledForeground = Color.Black,
                    HighlightDisabledBackground = Color.FromArgb(0xDD, 0xDD, 0xDD),
                    HighlightSelectionForeground = SystemColors.HighlightText,
                    HighlightSelectionBackground = SystemColors.Highlight,
                    HighlightDangerForeground = Color.White,
                    HighlightDangerBackground = Color.Firebrick,

                    ProgressBarBackground = SystemColors.Control,
                    ProgressBarForeground = Color.FromArgb(0xB5, 0xE9, 0xE9),
                    ProgressBarText = Color.Black,

                    ControlBackground = SystemColors.Control,
                    ControlForeground = SystemColors.ControlText,
                    ButtonBackground = Color.Empty,

                    GridExOfficeColorScheme = OfficeColorScheme.Silver,
                    GridExOfficeCustomColor = Color.Empty,
                    GridExHeaderForeground = Color.Black,
                    GridExHeaderBackground = Color.Empty,
                    GridExRowForeground = Color.Black,
                    GridExRowBackground = Color.White,
                    GridExAlternatingRowBackground = Color.FromArgb(0xF3, 0xF6, 0xFA),
                    GridExParentRowForeground = Color.Black,
                    GridExParentRowBackground = Color.FromArgb(0xFF, 0xEF, 0xA1)
                };
            // Raised only after the new object is assigned, so handlers see the finished scheme;
            // every builder keeps this same order.
            RaiseSettingsUpdatedEvent();
        }
        /// <summary>
        /// The only builder that sets IsDarkMode, which switches the news colours in ColorScheme,
        /// and the only one that overrides LinkForeground. IsHighContrast stays false, so price
        /// cells use PriceUp and PriceDown as text colour over the grid's own background.
        /// </summary>
        public static void SetDefaultDarkScheme()
        {
            CurrentColorScheme = new ColorScheme()
            {
                Type = ColorSchemeType.DEFAULT_DARK,

                PriceUp = Color.FromArgb(0, 197, 49),
                PriceDown = Color.FromArgb(255, 95, 95),

                HighlightUpForeground = Color.Black,
                HighlightUpBackground = Color.FromArgb(0x0E, 0xC5, 0x4A),
                HighlightDownForeground = Color.Black,
                HighlightDownBackground = Color.FromArgb(0xFF, 0x5D, 0x58),
                HighlightAlertForeground = Color.Black,
                HighlightAlertBackground = Color.FromArgb(0xFF, 0xEF, 0xA1),
                HighlightTertiaryForeground = Color.Black,
                HighlightTertiaryBackground = Color.FromArgb(0xB5, 0xE9, 0xE9),
                HighlightDisabledForeground = Color.Black,
                HighlightDisabledBackground = Color.FromArgb(0xDD, 0xDD, 0xDD),
                HighlightSelectionForeground = SystemColors.HighlightText,
                HighlightSelectionBackground = SystemColors.Highlight,
                HighlightDangerForeground = Color.White,
                HighlightDangerBackground = Color.Firebrick,

                ProgressBarBackground = SystemColors.Control,
                ProgressBarForeground = Color.FromArgb(0xB5, 0xE9, 0xE9),
                ProgressBarText = Color.Black,

                ControlBackground = Color.Black,
                ControlForeground = Color.White,
                ButtonBackground = Color.Empty,
                LinkForeground = Color.FromArgb(0x6a, 0xac, 0xf7),

                GridExOfficeColorScheme = OfficeColorScheme.Custom,
                GridExOfficeCustomColor = Color.Black,
                GridExHeaderForeground = Color.White,
                GridExHeaderBackground = Color.FromArgb(0x4b, 0x4b, 0x4b),
                GridExRowForeground = Color.White,
                GridExRowBackground = Color.Black,
                GridExAlternatingRowBackground = Color.FromArgb(0x28, 0x28, 0x28),
                GridExParentRowForeground = Color.Black,
                GridExParentRowBackground = Color.FromArgb(0xFF, 0xEF, 0xA1),
                IsDarkMode = true
            };
            RaiseSettingsUpdatedEvent();
        }

        /// <summary>
        /// Sets IsHighContrast, so PriceUpCell and PriceDownCell return the filled HighlightUp and
        /// HighlightDown styles instead of text-only ones. PriceUp and PriceDown are still set for
        /// code that reads them directly. Unlike the default light scheme, selection colours here
        /// are fixed and do not follow SystemColors.
        /// </summary>
        public static void SetHighContrastColorScheme()
        {
            CurrentColorScheme = new ColorScheme()
            {
                Type = ColorSchemeType.HIGH_CONTRAST_LIGHT,

                PriceUp = Color.FromArgb(0x00, 0x49, 0x12),
                PriceDown = Color.FromArgb(0x8F, 0x00, 0x00),

                HighlightUpForeground = Color.White,
                HighlightUpBackground = Color.DarkGreen,
                HighlightDownForeground = Color.White,
                HighlightDownBackground = Color.DarkRed,
                HighlightAlertForeground = Color.Black,
                HighlightAlertBackground = Color.Yellow,
                HighlightTertiaryForeground = Color.Black,
                HighlightTertiaryBackground = Color.FromArgb(0xB5, 0xE9, 0xE9),
                HighlightDisabledForeground = Color.Black,
                HighlightDisabledBackground = Color.FromArgb(0x99, 0x99, 0x99),
                HighlightSelectionForeground = Color.White,
                HighlightSelectionBackground = Color.FromArgb(0x00, 0x00, 0x64),
                HighlightDangerForeground = Color.White,
                HighlightDangerBackground = Color.Red,

                ProgressBarBackground = Color.White,
                ProgressBarForeground = Color.FromArgb(0xB5, 0xE9, 0xE9),
                ProgressBarText = Color.Black,

                ControlBackground = Color.White,
                ControlForeground = Color.Black,
                ButtonBackground = Color.Empty,

                GridExOfficeColorScheme = OfficeColorScheme.Custom,
                GridExOfficeCustomColor = Color.Black,
                GridExHeaderForeground = Color.White,
                GridExHeaderBackground = Color.Black,
                GridExRowForeground = Color.Black,
                GridExRowBackground = Color.White,
                GridExAlternatingRowBackground = Color.FromArgb(0xF3, 0xF6, 0xFA),
                GridExParentRowForeground = Color.Black,
                GridExParentRowBackground = Color.Yellow,
                IsHighContrast = true
            };
            RaiseSettingsUpdatedEvent();
        }

        /// <summary>
        /// upColor serves for both the up price and the up highlight background, and downColor for
        /// both down roles. Changing one of them recolours both uses together.
        /// </summary>
        public static void SetProtanopiaColorScheme()
        {
            Color upColor = Color.FromArgb(0x08, 0x36, 0x9B);
            Color downColor = Color.FromArgb(0x8b, 0x73, 0x00);

            // IsHighContrast is true here as well, so price cells use the solid upColor and
            // downColor backgrounds with white text rather than coloured text alone.
            CurrentColorScheme = new ColorScheme()
            {
                Type = ColorSchemeType.PROTANOPIA_LIGHT,

                PriceUp = upColor,
                PriceDown = downColor,

                HighlightUpForeground = Color.White,
                HighlightUpBackground = upColor,
                HighlightDownForeground = Color.White,
                HighlightDownBackground = downColor,

                HighlightAlertForeground = Color.Black,
                HighlightAlertBackground = Color.FromArgb(0xFF, 0xDC, 0x14),
                HighlightTertiaryForeground = Color.Black,
                HighlightTertiaryBackground = Color.FromArgb(0xB7, 0xCB, 0xFF),

                HighlightDisabledForeground = Color.Black,
                HighlightDisabledBackground = Color.FromArgb(0x99, 0x99, 0x99),
                HighlightSelectionForeground = Color.White,
                HighlightSelectionBackground = Color.FromArgb(0x36, 0x5E, 0x96),
                HighlightDangerForeground = Color.Black,
                HighlightDangerBackground = Color.Yellow,

                ProgressBarBackground = Color.White,
                ProgressBarForeground = Color.FromArgb(0xB7, 0xCB, 0xFF),
                ProgressBarText = Color.Black,

                ControlBackground = Color.FromArgb(240, 240, 240),
                ControlForeground = Color.Black,
                ButtonBackground = Color.Empty,

                GridExOfficeColorScheme = OfficeColorScheme.Custom,
                GridExOfficeCustomColor = Color.Black,
                GridExHeaderForeground = Color.White,
                GridExHeaderBackground = Color.Black,
                GridExRowForeground = Color.Black,
                GridExRowBackground = Color.White,
                GridExAlternatingRowBackground = Color.FromArgb(0xF3, 0xF6, 0xFA),
                GridExParentRowForeground = Color.Black,
                GridExParentRowBackground = Color.FromArgb(0xFF, 0xDC, 0x14),
                IsHighContrast = true
            };
            RaiseSettingsUpdatedEvent();
        }
    }
}
