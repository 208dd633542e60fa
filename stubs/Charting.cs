// Stand-in for System.Windows.Forms.DataVisualization.Charting: Mono's implementation is not
// there (adding a ChartArea throws NotImplementedException). Written from the project's calls
// only. It keeps the object model (areas, axes, series, points, legends, palettes), data
// binding and the data manipulator, and does not draw: the chart is a plain Control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Only five of the library's chart types, numbered from 0 here; in the library Column is not
    /// 0, so numeric values do not match.
    /// </summary>
    public enum SeriesChartType
    {
        Column,
        Bar,
        FastLine,
        Stock,
        Candlestick
    }

    /// <summary>
    /// Only three palettes; here BrightPastel is 1 and Pastel 2, unlike their numbers in the
    /// library.
    /// </summary>
    public enum ChartColorPalette
    {
        None,
        BrightPastel,
        Pastel
    }

    /// <summary>
    /// Only two of the library's value types; String is 1 here, not its library number.
    /// </summary>
    public enum ChartValueType
    {
        Auto,
        String
    }

    public enum DateTimeIntervalType
    {
        Auto,
        Number
    }

    /// <summary>
    /// Solid and Dot are 1 and 2 here, while the library lists the dash styles first, so their
    /// numbers differ.
    /// </summary>
    public enum ChartDashStyle
    {
        NotSet,
        Solid,
        Dot
    }

    public enum PointSortOrder
    {
        Ascending,
        Descending
    }

    [Flags]
    public enum GridTickTypes
    {
        None = 0,
        TickMark = 1,
        Gridline = 2,
        All = TickMark | Gridline
    }

    public class Chart : Control, ISupportInitialize
    {
        public Chart()
        {
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
            Legends = new LegendCollection(this);
            DataManipulator = new DataManipulator(this);
        }

        public ChartAreaCollection ChartAreas { get; }

        public SeriesCollection Series { get; }

        public LegendCollection Legends { get; }

        public DataManipulator DataManipulator { get; }

        public ChartColorPalette Palette { get; set; } = ChartColorPalette.BrightPastel;

        public Color[] PaletteCustomColors { get; set; } = new Color[0];

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>An element that its collection finds by name.</summary>
    public abstract class ChartNamedElement
    {
        public string Name { get; set; } = "";

        // The chart whose collection holds the element, or null.
        internal Chart Owner { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Elements indexable by int and by name. An element added without a name gets the first
    /// free "PrefixN"; names are unique within the collection.
    /// </summary>
    public abstract class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        private readonly Chart _owner;
        private readonly string _namePrefix;

        internal ChartNamedElementCollection(Chart owner, string namePrefix)
        {
            _owner = owner;
            _namePrefix = namePrefix;
        }

        public T this[string name]
        {
            get
            {
                T element = FindByName(name);
                if (element == null)
                {
                    throw new ArgumentException(String.Format("No element named '{0}' in the collection.", name), nameof(name));
                }

                return element;
            }
        }

        public T FindByName(string name)
        {
            return this.FirstOrDefault(e => e.Name == name);
        }

        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name)
                {
                    return i;
                }
            }

            return -1;
        }

        // Nothing is drawn, so there are no redraws to hold back.
        public void SuspendUpdates()
        {
        }

        public void ResumeUpdates()
        {
        }

        protected override void InsertItem(int index, T item)
        {
            Check(item, -1);
            item.Owner = _owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            Check(item, index);
            this[index].Owner = null;
            item.Owner = _owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.Owner = null;
            }

            base.ClearItems();
        }

        private void Check(T item, int replacedIndex)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (String.IsNullOrEmpty(item.Name))
            {
                int n = 1;
                while (IndexOf(_namePrefix + n) >= 0)
                {
                    n++;
                }

                item.Name = _namePrefix + n;
            }

            int existing = IndexOf(item.Name);
            if (existing >= 0 && existing != replacedIndex)
            {
                throw new ArgumentException(String.Format("An element named '{0}' is already in the collection.", item.Name), nameof(item));
            }
        }
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
    {
        internal ChartAreaCollection(Chart owner) : base(owner, "ChartArea")
        {
        }

        public ChartArea Add(string name)
        {
            var area = new ChartArea(name);
            Add(area);
            return area;
        }
    }

    public class SeriesCollection : ChartNamedElementCollection<Series>
    {
        internal SeriesCollection(Chart owner) : base(owner, "Series")
        {
        }

        public Series Add(string name)
        {
            var series = new Series(name);
            Add(series);
            return series;
        }
    }

    public class LegendCollection : ChartNamedElementCollection<Legend>
    {
        internal LegendCollection(Chart owner) : base(owner, "Legend")
        {
        }
    }

    public class ChartArea : ChartNamedElement
    {
        public ChartArea()
        {
        }

        public ChartArea(string name)
        {
            Name = name ?? "";
        }

        public Axis AxisX { get; set; } = new Axis();

        public Axis AxisY { get; set; } = new Axis();

        public Axis AxisX2 { get; set; } = new Axis();

        public Axis AxisY2 { get; set; } = new Axis();

        public Axis[] Axes
        {
            get { return new[] { AxisX, AxisY, AxisX2, AxisY2 }; }
        }

        public Cursor CursorX { get; set; } = new Cursor();

        public Cursor CursorY { get; set; } = new Cursor();

        public Color BackColor { get; set; } = Color.Empty;

        public Color BorderColor { get; set; } = Color.Black;

        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.NotSet;

        /// <summary>
        /// Works out the automatic range of AxisX and AxisY from the series drawn in this area
        /// (those naming it, or naming none when this is the first area). Bounds that were set
        /// stay as set; an axis without data keeps no automatic range (NaN).
        /// </summary>
        public void RecalculateAxesScale()
        {
            double xMin = Double.NaN, xMax = Double.NaN, yMin = Double.NaN, yMax = Double.NaN;

            if (Owner != null)
            {
                bool isFirst = Owner.ChartAreas.IndexOf(this) == 0;
                foreach (Series series in Owner.Series)
                {
                    if (series.ChartArea != Name && !(isFirst && String.IsNullOrEmpty(series.ChartArea)))
                    {
                        continue;
                    }

                    // Points bound without X values all have X 0 and are placed by index 1..n.
                    bool indexed = series.Points.All(p => p.XValue == 0);
                    for (int i = 0; i < series.Points.Count; i++)
                    {
                        DataPoint point = series.Points[i];
                        double x = indexed ? i + 1 : point.XValue;
                        xMin = Min(xMin, x);
                        xMax = Max(xMax, x);

                        if (!point.IsEmpty)
                        {
                            foreach (double y in point.YValues)
                            {
                                yMin = Min(yMin, y);
                                yMax = Max(yMax, y);
                            }
                        }
                    }
                }
            }

            if (AxisY.IsStartedFromZero && !Double.IsNaN(yMin))
            {
                yMin = Math.Min(yMin, 0);
                yMax = Math.Max(yMax, 0);
            }

            // Unlike the library, which pads the range and rounds it to whole intervals, each axis
            // gets the bare extremes of the data: Y values 3 and 7 give 0 to 7 with
            // IsStartedFromZero, and 3 to 7 without it.
            AxisX.SetAutoRange(xMin, xMax);
            AxisY.SetAutoRange(yMin, yMax);
        }

        private static double Min(double current, double value)
        {
            return Double.IsNaN(current) ? value : Math.Min(current, value);
        }

        private static double Max(double current, double value)
        {
            return Double.IsNaN(current) ? value : Math.Max(current, value);
        }
    }

    public class Axis
    {
        private double _minimum = Double.NaN;
        private double _maximum = Double.NaN;
        private double _autoMinimum = Double.NaN;
        private double _autoMaximum = Double.NaN;

        public string Title { get; set; } = "";

        public Font TitleFont { get; set; } = Control.DefaultFont;

        public Color TitleForeColor { get; set; } = Color.Black;

        public LabelStyle LabelStyle { get; set; } = new LabelStyle();

        public Color LineColor { get; set; } = Color.Black;

        public int LineWidth { get; set; } = 1;

        public Grid MajorGrid { get; set; } = new Grid(true);

        public Grid MinorGrid { get; set; } = new Grid(false);

        public TickMark MajorTickMark { get; set; } = new TickMark(true);

        public TickMark MinorTickMark { get; set; } = new TickMark(false);

        public AxisScrollBar ScrollBar { get; set; } = new AxisScrollBar();

        public AxisScaleView ScaleView { get; set; } = new AxisScaleView();

        public CustomLabelsCollection CustomLabels { get; } = new CustomLabelsCollection();

        /// <summary>Lower bound; NaN means automatic (the range RecalculateAxesScale found).</summary>
        public double Minimum
        {
            get { return Double.IsNaN(_minimum) ? _autoMinimum : _minimum; }
            set { _minimum = value; }
        }

        /// <summary>Upper bound; NaN means automatic.</summary>
        public double Maximum
        {
            get { return Double.IsNaN(_maximum) ? _autoMaximum : _maximum; }
            set { _maximum = value; }
        }

        /// <summary>Distance between labels and grid lines; 0 means automatic.</summary>
        public double Interval { get; set; }

        public DateTimeIntervalType IntervalType { get; set; } = DateTimeIntervalType.Auto;

        /// <summary>Where the other axis crosses this one; NaN means automatic.</summary>
        public double Crossing { get; set; } = Double.NaN;

        public bool IsLabelAutoFit { get; set; } = true;

        public bool IsStartedFromZero { get; set; } = true;

        internal void SetAutoRange(double minimum, double maximum)
        {
            _autoMinimum = minimum;
            _autoMaximum = maximum;
        }
    }

    public class LabelStyle
    {
        public bool Enabled { get; set; } = true;

        public Color ForeColor { get; set; } = Color.Black;

        public Font Font { get; set; } = Control.DefaultFont;

        public string Format { get; set; } = "";
    }

    public class Grid
    {
        internal Grid(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; set; }

        public Color LineColor { get; set; } = Color.Black;

        public int LineWidth { get; set; } = 1;

        public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;

        /// <summary>0 means the axis interval.</summary>
        public double Interval { get; set; }
    }

    public class TickMark : Grid
    {
        internal TickMark(bool enabled) : base(enabled)
        {
        }
    }

    public class AxisScrollBar
    {
        public bool Enabled { get; set; } = true;

        public bool IsPositionedInside { get; set; } = true;

        public Color LineColor { get; set; } = Color.Black;
    }

    public class AxisScaleView
    {
        public bool Zoomable { get; set; } = true;
    }

    public class Cursor
    {
        public bool IsUserEnabled { get; set; }

        public bool IsUserSelectionEnabled { get; set; }

        public bool AutoScroll { get; set; } = true;

        public double Interval { get; set; } = 1;

        /// <summary>NaN when the cursor is not placed.</summary>
        public double Position { get; set; } = Double.NaN;
    }

    public class CustomLabel
    {
        public CustomLabel()
        {
        }

        public CustomLabel(double fromPosition, double toPosition, string text)
        {
            FromPosition = fromPosition;
            ToPosition = toPosition;
            Text = text;
        }

        public double FromPosition { get; set; }

        public double ToPosition { get; set; }

        public string Text { get; set; } = "";

        /// <summary>Label row: 0 is next to the axis, 1 the row beyond it.</summary>
        public int RowIndex { get; set; }

        public GridTickTypes GridTicks { get; set; } = GridTickTypes.None;

        public Color ForeColor { get; set; } = Color.Empty;
    }

    public class CustomLabelsCollection : Collection<CustomLabel>
    {
        public CustomLabel Add(double fromPosition, double toPosition, string text)
        {
            var label = new CustomLabel(fromPosition, toPosition, text);
            Add(label);
            return label;
        }
    }

    /// <summary>
    /// Look shared by a series, its points and its empty-point style, and the custom properties
    /// (name/value strings such as "PriceUpColor") that some chart types read.
    /// </summary>
    public class DataPointCustomProperties
    {
        private readonly Dictionary<string, string> _customProperties = new Dictionary<string, string>();

        public Color Color { get; set; } = Color.Empty;

        public Color BorderColor { get; set; } = Color.Empty;

        public int BorderWidth { get; set; } = 1;

        public Color MarkerColor { get; set; } = Color.Empty;

        public Color MarkerBorderColor { get; set; } = Color.Empty;

        public Font Font { get; set; } = Control.DefaultFont;

        public string Label { get; set; } = "";

        public string AxisLabel { get; set; } = "";

        public string ToolTip { get; set; } = "";

        public bool IsVisibleInLegend { get; set; } = true;

        /// <summary>A custom property; "" when not set. Setting null or "" removes it.</summary>
        public string this[string name]
        {
            get
            {
                string value;
                return _customProperties.TryGetValue(name, out value) ? value : "";
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _customProperties.Remove(name);
                }
                else
                {
                    _customProperties[name] = value;
                }
            }
        }
    }

    public class Series : ChartNamedElement
    {
        private readonly DataPointCustomProperties _style = new DataPointCustomProperties();

        public Series()
        {
            Points = new DataPointCollection(this);
        }

        public Series(string name) : this()
        {
            Name = name ?? "";
        }

        /// <summary>Name of the chart area it is drawn in; "" means the first one.</summary>
        public string ChartArea { get; set; } = "";

        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;

        /// <summary>Name of the legend it is listed in; "" means the first one.</summary>
        public string Legend { get; set; } = "";

        public ChartValueType XValueType { get; set; } = ChartValueType.Auto;

        /// <summary>Y values each added point gets at least (Stock and Candlestick use 4).</summary>
        public int YValuesPerPoint { get; set; } = 1;

        public object Tag { get; set; }

        public DataPointCollection Points { get; }

        /// <summary>How points without a value are drawn.</summary>
        public DataPointCustomProperties EmptyPointStyle { get; set; } = new DataPointCustomProperties();

        public Color Color
        {
            get { return _style.Color; }
            set { _style.Color = value; }
        }

        public Color BorderColor
        {
            get { return _style.BorderColor; }
            set { _style.BorderColor = value; }
        }

        public int BorderWidth
        {
            get { return _style.BorderWidth; }
            set { _style.BorderWidth = value; }
        }

        public Font Font
        {
            get { return _style.Font; }
            set { _style.Font = value; }
        }

        public bool IsVisibleInLegend
        {
            get { return _style.IsVisibleInLegend; }
            set { _style.IsVisibleInLegend = value; }
        }

        public string this[string name]
        {
            get { return _style[name]; }
            set { _style[name] = value; }
        }
    }

    public class DataPoint : DataPointCustomProperties
    {
        public DataPoint()
        {
        }

        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public DataPoint(double xValue, double[] yValues)
        {
            XValue = xValue;
            YValues = yValues ?? throw new ArgumentNullException(nameof(yValues));
        }

        /// <summary>0 for points that have no X value of their own (placed by index).</summary>
        public double XValue { get; set; }

        public double[] YValues { get; set; } = new double[1];

        /// <summary>A point without a value: its Y values are 0 and it is left out of ranges.</summary>
        public bool IsEmpty { get; set; }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{{X={0}, Y={1}{2}}}", XValue, String.Join(", ", YValues.Select(y => y.ToString(CultureInfo.InvariantCulture))), IsEmpty ? ", Empty" : "");
        }
    }

    /// <summary>
    /// The points of a series. Binding replaces the points with one point per item of the data.
    /// Null, DBNull and NaN values give empty points; a string or a non-numeric X value becomes
    /// the point's AxisLabel and leaves XValue at 0; DateTime values are stored as OLE dates.
    /// </summary>
    public class DataPointCollection : Collection<DataPoint>
    {
        private readonly Series _series;

        internal DataPointCollection(Series series)
        {
            _series = series;
        }

        public int AddXY(object xValue, params object[] yValue)
        {
            Add(MakePoint(xValue, yValue ?? new object[] { null }));
            return Count - 1;
        }

        public int AddY(params object[] yValue)
        {
            Add(MakePoint(null, yValue ?? new object[] { null }));
            return Count - 1;
        }

        /// <summary>
        /// Binds to the items of a data source (a DataView, DataRow items, or objects with
        /// properties). xField may be "" (points placed by index); yFields is a comma-separated
        /// list of field names; otherFields is "" or a comma-separated list of Property=Field
        /// (Label, AxisLabel and ToolTip set those, any other name a custom property).
        /// </summary>
        public void DataBind(IEnumerable dataSource, string xField, string yFields, string otherFields)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            if (String.IsNullOrWhiteSpace(yFields))
            {
                throw new ArgumentException("At least one Y field is needed.", nameof(yFields));
            }

            string[] yNames = SplitList(yFields);
            var others = SplitList(otherFields).Select(pair =>
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                {
                    throw new ArgumentException(String.Format("'{0}' is not Property=Field.", pair), nameof(otherFields));
                }

                return new KeyValuePair<string, string>(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim());
            }).ToArray();

            var points = new List<DataPoint>();
            foreach (object item in dataSource)
            {
                object x = String.IsNullOrEmpty(xField) ? null : ReadField(item, xField);
                DataPoint point = MakePoint(x, yNames.Select(name => ReadField(item, name)).ToArray());

                foreach (var other in others)
                {
                    string text = Convert.ToString(ReadField(item, other.Value), CultureInfo.InvariantCulture);
                    switch (other.Key)
                    {
                        case "Label": point.Label = text; break;
                        case "AxisLabel": point.AxisLabel = text; break;
                        case "ToolTip": point.ToolTip = text; break;
                        default: point[other.Key] = text; break;
                    }
                }

                points.Add(point);
            }

            Replace(points);
        }

        /// <summary>Binds X values and one or more Y value lists, item by item; all must be as long.</summary>
        public void DataBindXY(IEnumerable xValue, params IEnumerable[] yValues)
        {
            if (xValue == null)
            {
                throw new ArgumentNullException(nameof(xValue));
            }

            Bind(xValue.Cast<object>().ToList(), yValues);
        }

        /// <summary>Binds one or more Y value lists; the points are placed by index.</summary>
        public void DataBindY(params IEnumerable[] yValue)
        {
            Bind(null, yValue);
        }

        private void Bind(List<object> xs, IEnumerable[] yValues)
        {
            if (yValues == null || yValues.Length == 0 || yValues.Any(y => y == null))
            {
                throw new ArgumentException("At least one Y value list is needed, and none may be null.", nameof(yValues));
            }

            List<object>[] ys = yValues.Select(y => y.Cast<object>().ToList()).ToArray();
            int count = ys[0].Count;
            if (ys.Any(y => y.Count != count) || (xs != null && xs.Count != count))
            {
                throw new ArgumentException("The X and Y value lists are not all as long.", nameof(yValues));
            }

            var points = new List<DataPoint>(count);
            for (int i = 0; i < count; i++)
            {
                points.Add(MakePoint(xs?[i], ys.Select(y => y[i]).ToArray()));
            }

            Replace(points);
        }

        private void Replace(List<DataPoint> points)
        {
            Clear();
            foreach (DataPoint point in points)
            {
                Add(point);
            }
        }

        private DataPoint MakePoint(object xValue, object[] yValues)
        {
            var point = new DataPoint();

            if (!IsNull(xValue))
            {
                if (xValue is string || _series.XValueType == ChartValueType.String || !IsNumeric(xValue))
                {
                    point.AxisLabel = Convert.ToString(xValue, CultureInfo.InvariantCulture);
                }
                else
                {
                    point.XValue = ToDouble(xValue);
                }
            }

            // Unlike the library, which throws when a point gets more Y values than
            // YValuesPerPoint, the array here grows to hold them all; when fewer values are given,
            // the rest stay 0.
            var ys = new double[Math.Max(yValues.Length, Math.Max(1, _series.YValuesPerPoint))];
            for (int i = 0; i < yValues.Length; i++)
            {
                if (IsNull(yValues[i]))
                {
                    point.IsEmpty = true;
                    continue;
                }

                double y = ToDouble(yValues[i]);
                if (Double.IsNaN(y))
                {
                    point.IsEmpty = true;
                    continue;
                }

                ys[i] = y;
            }

            point.YValues = ys;
            return point;
        }

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        private static bool IsNumeric(object value)
        {
            return value is DateTime || (value is IConvertible && !(value is char) && !(value is string));
        }

        private static double ToDouble(object value)
        {
            if (value is DateTime time)
            {
                return time.ToOADate();
            }

            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static string[] SplitList(string list)
        {
            if (String.IsNullOrWhiteSpace(list))
            {
                return new string[0];
            }

            return list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        private static object ReadField(object item, string field)
        {
            if (item is DataRow row)
            {
                return row[field];
            }

            // DataRowView and data records describe their columns as properties.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
            PropertyDescriptor property = properties.Find(field, false) ?? properties.Find(field, true);
            if (property == null)
            {
                throw new ArgumentException(String.Format("The data source has no field '{0}'.", field), nameof(field));
            }

            return property.GetValue(item);
        }
    }

    public class Legend : ChartNamedElement
    {
        public Legend()
        {
        }

        public Legend(string name)
        {
            Name = name ?? "";
        }

        public bool Enabled { get; set; } = true;

        public string Title { get; set; } = "";

        public Color BackColor { get; set; } = Color.Empty;

        public Color ForeColor { get; set; } = Color.Black;

        public Color TitleForeColor { get; set; } = Color.Black;

        public bool IsDockedInsideChartArea { get; set; } = true;
    }

    /// <summary>Works on the points of the chart's series, named in a comma-separated list.</summary>
    public class DataManipulator
    {
        private readonly Chart _chart;

        internal DataManipulator(Chart chart)
        {
            _chart = chart;
        }

        /// <summary>
        /// Keeps in each series the pointCount points with the largest first Y value, in their
        /// order; ties keep the earlier point, and points with a value rank above empty ones.
        /// </summary>
        public void FilterTopN(int pointCount, string inputSeriesNames)
        {
            if (pointCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pointCount));
            }

            foreach (Series series in FindSeries(inputSeriesNames))
            {
                var kept = new HashSet<DataPoint>(series.Points
                    .Select((point, index) => new { point, index })
                    .OrderBy(p => p.point.IsEmpty)
                    .ThenByDescending(p => p.point.YValues[0])
                    .ThenBy(p => p.index)
                    .Take(pointCount)
                    .Select(p => p.point));

                for (int i = series.Points.Count - 1; i >= 0; i--)
                {
                    if (!kept.Contains(series.Points[i]))
                    {
                        series.Points.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>Orders the points of each series by first Y value; equal values keep their order.</summary>
        public void Sort(PointSortOrder pointSortOrder, string seriesName)
        {
            foreach (Series series in FindSeries(seriesName))
            {
                var sorted = pointSortOrder == PointSortOrder.Ascending
                    ? series.Points.OrderBy(p => p.YValues[0]).ToList()
                    : series.Points.OrderByDescending(p => p.YValues[0]).ToList();

                series.Points.Clear();
                foreach (DataPoint point in sorted)
                {
                    series.Points.Add(point);
                }
            }
        }

        private IEnumerable<Series> FindSeries(string names)
        {
            if (String.IsNullOrWhiteSpace(names))
            {
                throw new ArgumentException("No series named.", nameof(names));
            }

            return names.Split(',').Select(n => _chart.Series[n.Trim()]).ToList();
        }
    }
}
