namespace CALLANIX
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms.DataVisualization.Charting;

    static class ChartHelper
    {
        static readonly Color[] BrightPastelColors =
        {
            Color.FromArgb(0x41, 0x8C, 0xF0), Color.FromArgb(0xFC, 0xB4, 0x41), Color.FromArgb(0xDF, 0x3A, 0x02),
            Color.FromArgb(0x05, 0x64, 0x92), Color.FromArgb(0xBF, 0xBF, 0xBF), Color.FromArgb(0x1A, 0x3B, 0x69),
            Color.FromArgb(0xFF, 0xE3, 0x82), Color.FromArgb(0x12, 0x9C, 0xDD), Color.FromArgb(0xCA, 0x6B, 0x4B),
            Color.FromArgb(0x00, 0x5C, 0xDB), Color.FromArgb(0xF3, 0xD2, 0x88), Color.FromArgb(0x50, 0x63, 0x81)
        };

        static readonly Color[] PastelColors =
        {
            Color.SkyBlue, Color.LimeGreen, Color.MediumOrchid, Color.LightCoral, Color.SteelBlue,
            Color.YellowGreen, Color.Turquoise, Color.HotPink, Color.Khaki, Color.Tan
        };

        /// <summary>
        /// The colours of a palette; None has none.
        /// </summary>
        public static Color[] GetColorPalette(this ChartColorPalette palette)
        {
            switch (palette)
            {
                case ChartColorPalette.BrightPastel:
                    return (Color[])BrightPastelColors.Clone();
                case ChartColorPalette.Pastel:
                    return (Color[])PastelColors.Clone();
                default:
                    return new Color[0];
            }
        }

        /// <summary>
        /// The palette colour at index, wrapping round past the end.
        /// </summary>
        public static Color GetColorPaletteColor(this Color[] palette, int index)
        {
            return palette.Length == 0 ? Color.Empty : palette[index % palette.Length];
        }

        /// <summary>
        /// The first palette colour that is not in use; when all are, the one used least.
        /// </summary>
        public static Color GetNextPaletteColor(this Color[] palette, Color[] used)
        {
            if (palette.Length == 0)
            {
                return Color.Empty;
            }

            return palette.OrderBy(c => used.Count(u => u.ToArgb() == c.ToArgb())).First();
        }

        public static ChartArea AddChartArea(this Chart chart, string areaname, bool zoomable)
        {
            ChartArea area = chart.ChartAreas.Add(areaname);
            area.CursorX.IsUserSelectionEnabled = zoomable;
            area.AxisX.ScaleView.Zoomable = zoomable;
            area.AxisX.ScrollBar.Enabled = zoomable;
            return area;
        }

        /// <summary>
        /// The look every chart of the client shares; showlegends shows or hides its legends.
        /// </summary>
        public static void Format(this Chart chart, bool showlegends)
        {
            chart.Font = new Font("Tahoma", 8.25F);
            foreach (Legend legend in chart.Legends)
            {
                legend.Enabled = showlegends;
            }
        }

        /// <summary>
        /// Labels the X axis of a chart of the whole case (one point per tick): with showticks a
        /// label every tenth of a period, with showperiods one per period across its ticks.
        /// </summary>
        public static void AddTickLabels(this ChartArea area, int ticksPerPeriod, int periods, bool showticks, bool showperiods)
        {
            area.AxisX.CustomLabels.Clear();
            int step = Math.Max(1, ticksPerPeriod / 10);
            for (int period = 0; period < periods; period++)
            {
                int start = period * ticksPerPeriod;
                if (showperiods)
                {
                    area.AxisX.CustomLabels.Add(start, start + ticksPerPeriod, "Period " + (period + 1));
                }
                if (showticks)
                {
                    for (int tick = step; tick <= ticksPerPeriod; tick += step)
                    {
                        area.AxisX.CustomLabels.Add(start + tick - step / 2.0, start + tick + step / 2.0, tick.ToString());
                    }
                }
            }
        }

        public static Series AddSeries(this Chart chart, string seriesname, string chartarea, SeriesChartType seriestype)
        {
            Series series = chart.Series.Add(seriesname);
            series.ChartArea = chartarea;
            series.ChartType = seriestype;
            return series;
        }
    }
}
