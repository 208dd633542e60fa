/*
 * A family of WinForms controls that recolour themselves from
 * ClientSettingsManager.CurrentColorScheme, plus a progress bar with overlay text and tool strip
 * items that stretch to fill spare width. Each themed control subscribes to the static
 * ClientSettingsManager.SettingsUpdated event in its constructor and calls its handler once
 * straight away, so it starts out in the current scheme. Later scheme changes raise the event and
 * re-apply colours, and each control unsubscribes in Dispose. Several controls branch on
 * IsDarkMode: in dark mode they copy scheme colours, and in light mode they mostly reset to the
 * WinForms defaults. The spring tool strip items compute their width from their owner's layout
 * each time preferred size is asked for.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.Design;


namespace CALLANIX
{
    /// <summary>
    /// Link label whose link colour and text colour track the scheme's LinkForeground and
    /// ControlForeground.
    /// </summary>
    class ThemedLinkLabel : LinkLabel
    {
        /// <summary>
        /// Guards Dispose so the static event is unsubscribed at most once, even if Dispose runs
        /// repeatedly.
        /// </summary>
        bool _IsDisposed;

        /// <summary>
        /// Subscribes first, then applies the colours immediately so a newly created label already
        /// matches the scheme.
        /// </summary>
        public ThemedLinkLabel()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        void ClientSettingsManager_SettingsUpdated()
        {
            this.LinkColor = ClientSettingsManager.CurrentColorScheme.LinkForeground;
            this.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
        }

        /// <summary>
        /// Unsubscribing matters because the static event holds a delegate to this instance, which
        /// would keep a disposed control reachable and still receiving updates. The unsubscribe is
        /// done only on the disposing path; the finalizer path just marks the flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }

    }


    /// <summary>
    /// Label whose colours follow the current colour scheme according to its ThemeType
    /// </summary>
    class ThemedLabel : Label
    {
        /// <summary>
        /// Chosen theme role; it starts as the enum's default value, which the handler treats
        /// through its switch like any explicitly set value.
        /// </summary>
        private ThemedLabelType _ThemeType;
        bool _IsDisposed;

        public ThemedLabel()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        /// <summary>
        /// Changing the role re-runs the colour handler at once, so no scheme change is needed to
        /// see the new colours.
        /// </summary>
        public ThemedLabelType ThemeType
        {
            get { return _ThemeType; }
            set 
            {
                _ThemeType = value;
                ClientSettingsManager_SettingsUpdated();
            }
        }

        /// <summary>
        /// Maps the role to a colour pair. The plain price roles keep the normal control background
        /// and change only the text colour, while the highlight roles take both colours from the
        /// scheme's up or down cell style. An unlisted enum value leaves the colours as they were.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            switch (_ThemeType)
            {
                case ThemedLabelType.DEFAULT:
                    this.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                    this.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                    
                    break;
                case ThemedLabelType.PRICE_UP:
                    this.ForeColor = ClientSettingsManager.CurrentColorScheme.PriceUp;
                    this.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                    break;
                case ThemedLabelType.PRICE_DOWN:
                    this.ForeColor = ClientSettingsManager.CurrentColorScheme.PriceDown;
                    this.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                    break;
                case ThemedLabelType.HIGHLIGHT_UP:
                    var upCell = ClientSettingsManager.CurrentColorScheme.PriceUpCell;
                    this.ForeColor = upCell.ForeColor;
                    this.BackColor = upCell.BackColor;
                    break;
                case ThemedLabelType.HIGHLIGHT_DOWN:
                    var downCell = ClientSettingsManager.CurrentColorScheme.PriceDownCell;
                    this.ForeColor = downCell.ForeColor;
                    this.BackColor = downCell.BackColor;
                    break;
                default:
                    break;
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }

    }

    class ThemedWebBrowser : WebBrowser
    {
        /// <summary>
        /// Raw HTML fragment last assigned through BodyText; it is kept so the page can be rebuilt
        /// when the scheme changes.
        /// </summary>
        private string _BodyText;
        bool _IsDisposed;

        public ThemedWebBrowser()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        public string BodyText
        {
            get { return _BodyText; }
            // Every assignment regenerates the whole document, wrapping the fragment in the themed
            // style sheet.
            set { _BodyText = value; DocumentText = ToNewsHtml(_BodyText); }
        }

        /// <summary>
        /// Rebuilds DocumentText from the stored body. Before any BodyText is set, the body is
        /// null, and string.Format inserts an empty string for it.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            DocumentText = ToNewsHtml(_BodyText);
        }

        /// <summary>
        /// Builds a style block plus body element. Doubled braces in the format string escape
        /// literal CSS braces, so only {0} to {6} are substituted. Font size comes in pixels, and
        /// the line height setting has 30 added before use as a percentage, so a setting of 100
        /// yields 130%. Colours go through ColorTranslator.ToHtml to become CSS colour strings. The
        /// body is inserted verbatim as HTML, without encoding.
        /// </summary>
        private static string ToNewsHtml(string body)
        {
            return string.Format("<style type='text/css'>body,table{{font-size:{0}px;line-height:{1}%;font-family:Tahoma,Helvetica,Arial,sans-serif;background-color:{2};color:{3};}}h1{{font-size:2em}}h2{{font-size:1.5em}}h3{{font-size:1.17em}}h4{{font-size:1em}}h5{{font-size:0.83em}}h6{{font-size:0.67em}}table{{border-collapse:collapse;}}td{{border:1px solid {4};}}a{{color:{5};}}</style><body>{6}</body>",
                CALLANIX.Properties.Settings.Default.NewsFontSize,
                CALLANIX.Properties.Settings.Default.NewsLineHeight + 30,
                ColorTranslator.ToHtml(ClientSettingsManager.CurrentColorScheme.NewsBackground),
                ColorTranslator.ToHtml(ClientSettingsManager.CurrentColorScheme.NewsForeground),
                ColorTranslator.ToHtml(ClientSettingsManager.CurrentColorScheme.NewsForeground), 
                ColorTranslator.ToHtml(ClientSettingsManager.CurrentColorScheme.NewsLinkForeground), 
                body);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }
    }

    class ThemedButton: Button
    {
        /// <summary>
        /// Button role, re-applied through the ThemeType setter the same way as ThemedLabel.
        /// </summary>
        private ThemedButtonType _ThemeType;
        bool _IsDisposed;

        public ThemedButton()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        public ThemedButtonType ThemeType
        {
            get { return _ThemeType; }
            set 
            {
                _ThemeType = value;
                ClientSettingsManager_SettingsUpdated();
            }
        }

        /// <summary>
        /// Dark mode switches to a flat style and turns off the visual-style back colour for every
        /// role, so the scheme's BackColor actually paints. Light mode uses the standard style;
        /// only the default role keeps the visual-style back colour, while the coloured roles
        /// disable it so their highlight backgrounds show. An unlisted role changes only FlatStyle.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            if (ClientSettingsManager.CurrentColorScheme.IsDarkMode)
            {
                FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                switch (_ThemeType)
                {
                    case ThemedButtonType.DEFAULT:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground; 
                        this.UseVisualStyleBackColor = false;
                        break;
                    case ThemedButtonType.PRICE_UP:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.HighlightUpForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.HighlightUpBackground;
                        this.UseVisualStyleBackColor = false;
                        break;
                    case ThemedButtonType.PRICE_DOWN:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.HighlightDownForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.HighlightDownBackground;
                        this.UseVisualStyleBackColor = false;
                        break;
                    case ThemedButtonType.DANGER:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.HighlightDangerForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.HighlightDangerBackground;
                        this.UseVisualStyleBackColor = false;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                FlatStyle = System.Windows.Forms.FlatStyle.Standard;
                switch (_ThemeType)
                {
                    case ThemedButtonType.DEFAULT:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground; 
                        this.UseVisualStyleBackColor = true;
                        break;
                    case ThemedButtonType.PRICE_UP:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.HighlightUpForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.HighlightUpBackground;
                        this.UseVisualStyleBackColor = false;
                        break;
                    case ThemedButtonType.PRICE_DOWN:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.HighlightDownForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.HighlightDownBackground;
                        this.UseVisualStyleBackColor = false;
                        break;
                    case ThemedButtonType.DANGER:
                        this.ForeColor = ClientSettingsManager.CurrentColorScheme.HighlightDangerForeground;
                        this.BackColor = ClientSettingsManager.CurrentColorScheme.HighlightDangerBackground;
                        this.UseVisualStyleBackColor = false;
                        break;
                    default:
                        break;
                }
            }
        }
      
        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }
    }

    class ThemedNumericUpDown : NumericUpDown
    {
        bool _IsDisposed;

        public ThemedNumericUpDown()
        {
            // EnabledChanged is hooked so the disabled tint is recomputed whenever the control is
            // enabled or disabled, not only on a scheme change.
            this.EnabledChanged += ThemedNumericUpDown_EnabledChanged;
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        void ThemedNumericUpDown_EnabledChanged(object sender, EventArgs e)
        {
            ClientSettingsManager_SettingsUpdated();
        }

        /// <summary>
        /// In dark mode a disabled control gets a lightened background from ControlPaint.Light, so
        /// it looks distinct from an enabled one. Light mode resets both colours, so the normal
        /// WinForms disabled look applies.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            if (ClientSettingsManager.CurrentColorScheme.IsDarkMode)
            {
                BackColor = this.Enabled ? ClientSettingsManager.CurrentColorScheme.ControlBackground : ControlPaint.Light(ClientSettingsManager.CurrentColorScheme.ControlBackground);
                ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
            }
            else
            {
                ResetBackColor();
                ResetForeColor();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }

        // the base setter throws if the value is out of range,
        // this setter clamps the value to the range instead
        public new decimal Value
        {
            get { return base.Value; }
            set { base.Value = Math.Max(Math.Min(value, Maximum), Minimum); }
        }
    }

    class ThemedGroupBox : GroupBox
    {
        bool _IsDisposed;

        public ThemedGroupBox()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        /// <summary>
        /// Dark mode copies the scheme's control colours; light mode clears any earlier override,
        /// so the group box inherits from its parent again.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            if (ClientSettingsManager.CurrentColorScheme.IsDarkMode)
            {
                BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
            }
            else
            {
                ResetBackColor();
                ResetForeColor();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }
    }

    class ThemedChart : Chart
    {
        /// <summary>
        /// Stored in Series.Tag to mark series created through AddThemedSeries with a fixed themed
        /// colour; untagged series are treated as ordinary palette-coloured ones.
        /// </summary>
        private class ThemedSeriesSettings
        {
            public ThemedChartSeriesColor ThemedColor;
        }

        bool _IsDisposed;

        public ThemedChart()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        /// <summary>
        /// Recolours the whole chart: background, then every chart area and axis, then legends,
        /// then each series. It is public and re-run after adding an area, so areas added later
        /// also get themed. Only areas, legends and series present at call time are touched.
        /// </summary>
        public void ClientSettingsManager_SettingsUpdated()
        {
            if (ClientSettingsManager.CurrentColorScheme.IsDarkMode)
            {
                BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;

                foreach (ChartArea ca in this.ChartAreas)
                {
                    Color axisColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                    Color lineColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                    // Grid and area border use a darkened foreground, so grid lines stay dimmer
                    // than axis lines and labels.
                    Color gridColor = ControlPaint.Dark(ClientSettingsManager.CurrentColorScheme.ControlForeground);

                    foreach (Axis axis in ca.Axes)
                    {
                        axis.TitleForeColor = axisColor;
                        axis.LabelStyle.ForeColor = axisColor;
                        axis.LineColor = lineColor;
                        axis.MajorGrid.LineColor = gridColor;
                        axis.MajorTickMark.LineColor = axisColor;
                        axis.MinorGrid.LineColor = gridColor;
                        axis.MinorTickMark.LineColor = axisColor;
                        axis.ScrollBar.LineColor = axisColor;
                    }

                    ca.BorderColor = gridColor;
                    ca.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                }

                // Both branches assign the same custom palette, so series colouring below draws
                // from the same colour list in either mode.
                PaletteCustomColors = ChartColorPalette.BrightPastel.GetColorPalette();
            }
            else
            {
                ResetBackColor();
                ResetForeColor();

                foreach (ChartArea ca in this.ChartAreas)
                {
                    Color axisColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                    // Light mode uses fixed greys, a dark one for axis lines and a light one for
                    // grid and border, instead of scheme colours.
                    Color lineColor = Color.FromArgb(0x42, 0x42, 0x42);
                    Color gridColor = Color.FromArgb(0xde, 0xde, 0xde);

                    foreach (Axis axis in ca.Axes)
                    {
                        axis.TitleForeColor = axisColor;
                        axis.LabelStyle.ForeColor = axisColor;
                        axis.LineColor = lineColor;
                        axis.MajorGrid.LineColor = gridColor;
                        axis.MajorTickMark.LineColor = axisColor;
                        axis.MinorGrid.LineColor = gridColor;
                        axis.MinorTickMark.LineColor = axisColor;
                        axis.ScrollBar.LineColor = axisColor;
                    }

                    ca.BorderColor = gridColor;
                    ca.BackColor = Color.White;
                }

                PaletteCustomColors = ChartColorPalette.BrightPastel.GetColorPalette();
            }
            
            foreach (Legend l in this.Legends)
            {
                l.BackColor = Color.Transparent;
                l.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                l.TitleForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
            }

            // Advanced only for palette-coloured series, so those series take consecutive palette
            // entries in collection order regardless of how many stock or tagged series sit
            // between them.
            int paletteColorPickerIndex = 0;

            foreach (Series s in this.Series)
            {
                SeriesChartType type = s.ChartType;

                ThemedSeriesSettings settings = (s.Tag as ThemedSeriesSettings);
                // A tagged series with a themed colour gets ControlForeground only for PRIMARY;
                // any other non-NONE value leaves its colour as it is. Such series never consume a
                // palette slot.
                if (settings != null && settings.ThemedColor != ThemedChartSeriesColor.NONE)
                {
                    if (settings.ThemedColor == ThemedChartSeriesColor.PRIMARY)
                    {
                        s.Color = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                    }
                }
                else if (type == SeriesChartType.Stock || type == SeriesChartType.Candlestick)
                {
                    // Stock and candlestick series colour rising and falling bars through these
                    // custom properties, which take the colour as an ARGB integer string; the
                    // series' own Color is set to the foreground.
                    s["PriceUpColor"] = ClientSettingsManager.CurrentColorScheme.PriceUp.ToArgb().ToString();
                    s["PriceDownColor"] = ClientSettingsManager.CurrentColorScheme.PriceDown.ToArgb().ToString();

                    s.Color = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                }
                else
                {
                    //ColorableSeries
                    s.Color = PaletteColors.GetColorPaletteColor(paletteColorPickerIndex++);
                }

                // Empty points are made fully transparent so gaps in the data draw as blanks
                // rather than as default-coloured segments or markers.
                s.EmptyPointStyle.Color = Color.Transparent;
                s.EmptyPointStyle.BorderColor = Color.Transparent;
                s.EmptyPointStyle.MarkerBorderColor = Color.Transparent;
                s.EmptyPointStyle.MarkerColor = Color.Transparent;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// After the area is added, the full handler re-runs so the new area's axes and background
        /// match the scheme. The return value assumes the new area is the last one in the
        /// collection.
        /// </summary>
        public ChartArea AddThemedChartArea(string areaname, bool zoomable)
        {
            this.AddChartArea(areaname, zoomable);
            ClientSettingsManager_SettingsUpdated();
            return this.ChartAreas.Last();
        }

        public Series AddThemedSeries(string seriesname, string chartarea, SeriesChartType seriestype, ThemedChartSeriesColor color = ThemedChartSeriesColor.NONE)
        {
            // The colour is chosen before the series is added, so the list of colours already in
            // use covers only the existing colourable series and excludes the new one.
            Color seriesColor = PaletteColors.GetNextPaletteColor(ColorableSeries.Select(s => s.Color).ToArray());
            this.AddSeries(seriesname, chartarea, seriestype);

            Series series = this.Series.Last();
            // The tag is attached even for NONE, and ColorableSeries counts NONE-tagged series as
            // palette-coloured, so these series are recoloured by index on the next scheme change.
            series.Tag = new ThemedSeriesSettings { ThemedColor = color };

            // The branches mirror the per-series logic in ClientSettingsManager_SettingsUpdated,
            // so a newly added series looks as it will after the next scheme refresh.
            if (color != ThemedChartSeriesColor.NONE)
            {
                if (color == ThemedChartSeriesColor.PRIMARY)
                {
                    series.Color = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                }
            }
            else if (seriestype == SeriesChartType.Stock || seriestype == SeriesChartType.Candlestick)
            {
                series["PriceUpColor"] = ClientSettingsManager.CurrentColorScheme.PriceUp.ToArgb().ToString();
                series["PriceDownColor"] = ClientSettingsManager.CurrentColorScheme.PriceDown.ToArgb().ToString();
                series.Color = ClientSettingsManager.CurrentColorScheme.ControlForeground;
            }
            else
            {
                series.Color = seriesColor;
            }

            series.EmptyPointStyle.Color = Color.Transparent;
            series.EmptyPointStyle.BorderColor = Color.Transparent;
            series.EmptyPointStyle.MarkerBorderColor = Color.Transparent;
            series.EmptyPointStyle.MarkerColor = Color.Transparent;

            return series;
        }
        
        //Helpers for managing ColorableSeries
        private Series[] ColorableSeries
        {
            get
            {
                return this.Series.Where(delegate(Series s)
                {
                    if (s.ChartType != SeriesChartType.Candlestick && s.ChartType != SeriesChartType.Stock)
                    {
                        ThemedSeriesSettings settings = (s.Tag as ThemedSeriesSettings);
                        return settings == null || settings.ThemedColor == ThemedChartSeriesColor.NONE;
                    }

                    return false;

                }).ToArray();
            }
        }

        /// <summary>
        /// Uses the custom palette when one has been set and is non-empty, and otherwise falls back
        /// to the colours of the chart's built-in Palette.
        /// </summary>
        private Color[] PaletteColors
        {
            get
            {
                if (this.PaletteCustomColors == null || this.PaletteCustomColors.Length == 0)
                {
                    return this.Palette.GetColorPalette();
                }


                return this.PaletteCustomColors;
            }
        }
    }

    class ThemedListBox : ListBox
    {
        bool _IsDisposed;

        public ThemedListBox()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }
        
        /// <summary>
        /// Refresh forces an immediate repaint so items that are already drawn pick up the new
        /// colours.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            if (ClientSettingsManager.CurrentColorScheme.IsDarkMode)
            {
                BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
            }
            else
            {
                ResetBackColor();
                ResetForeColor();
            }

            Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }
    }

    class ThemedChatTextBox : RichTextBox
    {
        bool _IsDisposed;

        public ThemedChatTextBox()
        {
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        /// <summary>
        /// Light mode uses explicit white and black rather than resetting, so the chat text colours
        /// stay fixed whatever the parent's colours are.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            if (ClientSettingsManager.CurrentColorScheme.IsDarkMode)
            {
                BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
            }
            else
            {
                BackColor = Color.White;
                ForeColor = Color.Black;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }
    }

    class ThemedTextBox : TextBox
    {
        bool _IsDisposed;

        public ThemedTextBox()
        {
            this.EnabledChanged += ThemedTextBox_EnabledChanged;
            ClientSettingsManager.SettingsUpdated += ClientSettingsManager_SettingsUpdated;
            ClientSettingsManager_SettingsUpdated();
        }

        void ThemedTextBox_EnabledChanged(object sender, EventArgs e)
        {
            ClientSettingsManager_SettingsUpdated();
        }

        /// <summary>
        /// Same enabled-aware scheme logic as ThemedNumericUpDown: a lightened background when
        /// disabled in dark mode, and default colours in light mode.
        /// </summary>
        void ClientSettingsManager_SettingsUpdated()
        {
            if (ClientSettingsManager.CurrentColorScheme.IsDarkMode)
            {
                BackColor = this.Enabled ? ClientSettingsManager.CurrentColorScheme.ControlBackground : ControlPaint.Light(ClientSettingsManager.CurrentColorScheme.ControlBackground);
                ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
            }
            else
            {
                ResetBackColor();
                ResetForeColor();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ClientSettingsManager.SettingsUpdated -= ClientSettingsManager_SettingsUpdated;
                }

                _IsDisposed = true;
            }

            base.Dispose(disposing);
        }
    }

    public class ProgressBarWithOverlayText : System.Windows.Forms.ProgressBar
    {
        /// <summary>
        /// Text drawn centred over the bar; changing it or its visibility repaints immediately
        /// through Refresh.
        /// </summary>
        string _OverlayText;
        bool _OverlayVisible;
        
        public string OverlayText
        {
            get { return _OverlayText; }
            set { _OverlayText = value; this.Refresh(); }
        }

        public Font OverlayFont
        {
            get;
            set;
        }

        public Color OverlayColor
        {
            get;
            set;
        }

        public bool OverlayVisible
        {
            get { return _OverlayVisible; }
            set { _OverlayVisible = value; this.Refresh(); }
        }

        /// <summary>
        /// UserPaint hands all drawing to OnPaint. AllPaintingInWmPaint together with
        /// OptimizedDoubleBuffer reduces flicker when the bar is refreshed often.
        /// </summary>
        public ProgressBarWithOverlayText()
            : base()
        {
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint | 
                System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | 
                System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
        }
        
        private void SetProgressNoAnimation(int value)
        {
            if (value == Maximum)
            {
                Maximum = value + 1; // Special case as value can't be set greater than Maximum
                Value = value + 1; // Move past
                Maximum = value; // Move back
            }
            else
            {
                Value = value + 1; // Move past
            }

            Value = value; // Move to correct value
        }
        
        /// <summary>
        /// Draws the themed frame, fills the inside with BackColor, then draws the filled part in
        /// ForeColor. The filled part leaves a one-pixel inset on each side, so it spans rect.Width
        /// - 2 at most. For example, with Value 25, Maximum 100 and a width of 202, the filled part
        /// is round(0.25 × 200) = 50 px. The Value &gt; 0 check skips the fill entirely when
        /// nothing is done.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = ClientRectangle;
            Graphics g = e.Graphics;

            ProgressBarRenderer.DrawHorizontalBar(g, rect);

            using (SolidBrush background = new SolidBrush(BackColor))
            {
                g.FillRectangle(background, 1, 1, rect.Width - 2, rect.Height - 2);

                if (this.Value > 0)
                {
                    using (SolidBrush foreground = new SolidBrush(ForeColor))
                    {
                        g.FillRectangle(foreground, 1, 1, (int)Math.Round((float)Value / Maximum * (rect.Width - 2)), rect.Height - 2);
                    }
                }
            }

            if (OverlayVisible)
            {
                using (SolidBrush text = new SolidBrush(OverlayColor))
                {
                    // The text is measured with OverlayFont, and the point is offset by half the
                    // text size from the control's centre, so the string is centred both ways.
                    // Both OverlayText and OverlayFont must be set before OverlayVisible is turned
                    // on.
                    var size = g.MeasureString(OverlayText, OverlayFont);
                    var pt = new Point(System.Convert.ToInt32(this.Width / 2 - size.Width / 2), System.Convert.ToInt32(this.Height / 2 - size.Height / 2));
                    g.DrawString(OverlayText, OverlayFont, text, pt);
                }
            }
        }
    }

    //
    // These classes are adapted from MSDN http://msdn.microsoft.com/en-us/library/ms229644(v=vs.90).aspx
    // to allow the fields controlled by springs to grow when the text is larger than the field
    //
    // Note that .GetPreferredSize must be overriden so the springs and data are checked
    //
    // Only ToolStripComboBox, ToolStripLabel and ToolStripTextBox have been adjusted to work with springs
    //
    
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripSpringComboBox : ToolStripComboBox
    {
        /// <summary>
        /// Lower bound for the stretched width; 0 means the item's DefaultSize width is used as the
        /// floor instead.
        /// </summary>
        public int MinimumWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Gives the combo box all horizontal space the other items leave free. Items on the
        /// overflow menu and vertical strips get DefaultSize instead. Only the width is replaced;
        /// the height comes from the base preferred size.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            // Behave normal in overflow, vertical and non-ToolStripSpring items
            if (this.IsOnOverflow || this.Owner.Orientation == System.Windows.Forms.Orientation.Vertical)
            {
                return this.DefaultSize;
            }

            // Width available to this item
            int width = this.Owner.DisplayRectangle.Width;
            if (this.Owner.OverflowButton.Visible)
            {
                // A visible overflow button takes space too, including its margins.
                width = width - this.Owner.OverflowButton.Width - this.Owner.OverflowButton.Margin.Horizontal;
            }

            // Subtract fixed width items
            int iSpringCount = 0;
            foreach (ToolStripItem item in this.Owner.Items)
            {
                // Items already on the overflow menu take no room on the strip, so they are
                // skipped.
                if (item.IsOnOverflow) continue;
                if (!(item is ToolStripSpringComboBox))
                {
                    // Fixed items subtract their current width plus margins, while spring items
                    // subtract only their margins. For example, a 500 px strip with two 100 px
                    // items of 2 px margin each and one spring with 2 px margin leaves 500 - 102 -
                    // 102 - 2 = 294 px.
                    width -= item.Width + item.Margin.Horizontal;
                }
                else
                {
                    iSpringCount++;
                    width -= item.Margin.Horizontal;
                }
            }
            // Divide remaining width between springs
            if (iSpringCount > 1)
            {
                // The remainder is split evenly with integer division: two springs sharing 292 px
                // get 146 px each.
                width = width / iSpringCount;
            }

            // The result never drops below the minimum, so the strip may push items to overflow
            // rather than shrink the box further.
            width = Math.Max(this.MinimumWidth != 0 ? this.MinimumWidth : this.DefaultSize.Width, width);

            System.Drawing.Size newSize = base.GetPreferredSize(constrainingSize);
            newSize.Width = width;
            return newSize;
        }
    }
    
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripSpringLabel : ToolStripLabel
    {
        /// <summary>
        /// Same width calculation as ToolStripSpringComboBox, but springs are only other
        /// ToolStripSpringLabel items, and the floor is always DefaultSize width.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            // Behave normal in overflow, vertical and non-ToolStripSpring items
            if (this.IsOnOverflow || this.Owner.Orientation == System.Windows.Forms.Orientation.Vertical)
            {
                return this.DefaultSize;
            }

            // Width available to this item
            int width = this.Owner.DisplayRectangle.Width;
            if (this.Owner.OverflowButton.Visible)
            {
                width = width - this.Owner.OverflowButton.Width - this.Owner.OverflowButton.Margin.Horizontal;
            }

            // Subtract fixed width items
            int iSpringCount = 0;
            foreach (ToolStripItem item in this.Owner.Items)
            {
                if (item.IsOnOverflow) continue;
                // Only items of this exact spring type share the leftover space; other spring
                // types in the same strip are subtracted at their current width like fixed items.
                if (!(item is ToolStripSpringLabel))
                {
                    width -= item.Width + item.Margin.Horizontal;
                }
                else
                {
                    iSpringCount++;
                    width -= item.Margin.Horizontal;
                }
            }
            // Divide remaining width between springs
            if (iSpringCount > 1)
            {
                width = width / iSpringCount;
            }

            // Keeps the label at least its default width when the strip is too crowded, which can
            // make the computed width even negative before this check.
            if (width < this.DefaultSize.Width)
                width = this.DefaultSize.Width;

            System.Drawing.Size newSize = base.GetPreferredSize(constrainingSize);
            newSize.Width = width;
            return newSize;
        }
    }
    
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripSpringTextBox : ToolStripTextBox
    {
        /// <summary>
        /// Same calculation again, counting only ToolStripSpringTextBox items as springs, with
        /// DefaultSize width as the floor.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            // Behave normal in overflow, vertical and non-ToolStripSpring items
            if (this.IsOnOverflow || this.Owner.Orientation == System.Windows.Forms.Orientation.Vertical)
            {
                return this.DefaultSize;
            }

            // Width available to this item
            int width = this.Owner.DisplayRectangle.Width;
            if (this.Owner.OverflowButton.Visible)
            {
                width = width - this.Owner.OverflowButton.Width - this.Owner.OverflowButton.Margin.Horizontal;
            }

            // Subtract fixed width items
            int iSpringCount = 0;
            foreach (ToolStripItem item in this.Owner.Items)
            {
                if (item.IsOnOverflow) continue;
                // Spring text boxes share the leftover width; every other item, including other
                // spring types, counts at its current width.
                if (!(item is ToolStripSpringTextBox))
                {
                    width -= item.Width + item.Margin.Horizontal;
                }
                else
                {
                    iSpringCount++;
                    width -= item.Margin.Horizontal;
                }
            }
            // Divide remaining width between springs
            if (iSpringCount > 1)
            {
                width = width / iSpringCount;
            }

            // A crowded strip could leave a zero or negative remainder; the default width is used
            // as the floor.
            if (width < this.DefaultSize.Width)
                width = this.DefaultSize.Width;

            System.Drawing.Size newSize = base.GetPreferredSize(constrainingSize);
            newSize.Width = width;
            return newSize;
        }
    }
}
