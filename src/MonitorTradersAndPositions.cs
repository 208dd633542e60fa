/*
 * Shows a live grid of traders with P&L, Sharpe, risk-limit, position and fine columns, plus a bar
 * chart and a per-group time-series chart of whichever grid column the user double-clicks.
 * ResetGameAction rebuilds the table schema and grid layout from the game's P&L expressions, risk
 * types and securities, then runs UpdateAction, which upserts one row per trader from the assessor
 * state, applies the connected-traders filter and re-runs FillChart. SetChartColumn builds
 * FillChart as a closure over the chosen column, so every later update, top-N change or filter
 * change redraws that same chart, and ChartKey carries the column across resets. The header
 * context menu is rebuilt on every right-click from the current columns, and its toggle items flip
 * whole groups of columns by caption suffix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CALLANIX.Protocol;

namespace CALLANIX
{
    public partial class MonitorTradersAndPositions : CALLANIXForm
    {
        public static WindowType CALLANIXWindowType = WindowType.DefaultWindow;
        public static ClientType CALLANIXClientType = ClientType.Trader;

        /// <summary>
        /// Order matters here: the designer controls must exist before the actions touch them,
        /// UpdateAction must be assigned before ResetGameAction calls it, and the reset runs once
        /// immediately so the table and grid have their columns before being registered for later
        /// resets.
        /// </summary>
        public MonitorTradersAndPositions(CALLANIXFormState state) : base(state)
        {
            InitializeComponent();

            // Upserts one row per trader; traders whose group is not in AssessorTraderGroups are
            // skipped entirely, so they never appear in the grid or the charts.
            UpdateAction = () =>
            {
                if (Game.State.AssessorTraders != null)
                {
                    foreach (var trader in Game.State.AssessorTraders)
                    {
                        if (Game.State.AssessorTraderGroups.ContainsKey(trader.TraderGroupID))
                        {
                            var group = Game.State.AssessorTraderGroups[trader.TraderGroupID];
                            // Find works because "Trader ID" is made the primary key in
                            // ResetGameAction; a trader seen before gets its existing row updated
                            // in place instead of a duplicate.
                            var row = TradersTable.Table.Rows.Find(trader.TraderID);

                            if (row == null)
                            {
                                // A new row stays detached until the RowState check below adds it,
                                // so all fields are filled before the row joins the table.
                                row = TradersTable.Table.NewRow();
                            }

                            row["Trader ID"] = trader.TraderID;
                            row["Trader Group"] = trader.TraderGroupID;
                            row["Trader Name"] = String.Format("{0} {1}", trader.FirstName, trader.LastName).Trim();
                            // The chart keyed by the empty label holds the whole group's totals;
                            // P&L falls back to 0 when there is no last point, while Sharpe is
                            // left null so the cell shows blank.
                            row.SetField("P&L", group.PNLCharts[""]?.GetLastPoint()?.PNL ?? 0);
                            row.SetField("Sharpe", group.PNLCharts[""]?.GetLastPoint()?.SharpeRatio);
                            // Column names here must match the ones ResetGameAction builds, e.g.
                            // an expression labelled "Alpha" writes "Alpha P&L" and "Alpha
                            // Sharpe".
                            foreach (var expression in Game.State.PNLExpressions)
                            {
                                row.SetField(expression.Label + " P&L", group.PNLCharts[expression.Label]?.GetLastPoint()?.PNL);
                                row.SetField(expression.Label + " Sharpe", group.PNLCharts[expression.Label]?.GetLastPoint()?.SharpeRatio);
                            }
                            // Each limit chart key becomes the prefix of two columns, e.g. key
                            // "Equity" fills "Equity Gross Limit" and "Equity Net Limit", matching
                            // the names made from RiskTypes on reset.
                            foreach (var limitchart in group.TradingLimitCharts)
                            {
                                row.SetField(String.Format("{0} Gross Limit", limitchart.Key), limitchart.Value.GetLastPoint()?.Gross);
                                row.SetField(String.Format("{0} Net Limit", limitchart.Key), limitchart.Value.GetLastPoint()?.Net);
                            }

                            foreach (var portfolioitem in trader.Portfolio)
                            {
                                // The position goes in the column named by the bare ticker; only
                                // its grid caption gets the " Position" suffix.
                                row[portfolioitem.Ticker] = portfolioitem.Position;
                                row.SetField(portfolioitem.Ticker + " P&L", group.PNLCharts[portfolioitem.Ticker]?.GetLastPoint()?.PNL ?? 0);
                            }

                            row["Gross Fines"] = trader.TotalGrossFines;
                            row["Net Fines"] = trader.TotalNetFines;
                            row["Risk Fines"] = trader.TotalRiskFines;

                            row["# Gross Fines"] = trader.TotalGrossFinesCount;
                            row["# Net Fines"] = trader.TotalNetFinesCount;
                            row["Risk Fine Volume"] = trader.TotalRiskFineVolume;

                            // Only rows created above are still Detached; rows found by key
                            // already belong to the table.
                            if (row.RowState == DataRowState.Detached)
                            {
                                TradersTable.Table.Rows.Add(row);
                            }
                        }
                    }

                    // The filter goes on GridTable's view, which is also the view FillChart reads,
                    // so the charts respect it too; e.g. connected IDs T1 and T2 give "[Trader ID]
                    // IN ('T1','T2')", with each ID escaped first so a quote cannot break the
                    // expression.
                    TradersTable.GridTable.DefaultView.RowFilter = IsShowConnectedTradersOnly ? "[Trader ID] IN ('" + String.Join("','", ConnectedTradersManager.ConnectedTradingClients.Select(x => x.DataTableStringEscape())) + "')" : "";

                    // The grid is bound to GridTable rather than Table, so this call is what
                    // carries the edits above to the display.
                    TradersTable.UpdateGridTable(false);

                    // FillChart is null until a chartable column has been chosen; otherwise the
                    // chart is redrawn with the fresh values.
                    if (FillChart != null) { FillChart.Invoke(); }
                }
            };

            AddAssessorUpdateHandler(UpdateAction);

            // Rebuilds everything that depends on the game's configuration, since expressions,
            // risk types and securities can differ after a reset.
            ResetGameAction = () =>
            {
                // TraderGroupMetrics is refilled alongside the columns; it lists captions whose
                // values belong to a trader group, which decides how FillChart builds its bars.
                TraderGroupMetrics.Clear();

                // A fresh table is needed because the column set is rebuilt; old rows would carry
                // columns of the previous configuration.
                TradersTable = new BufferedDataTable();
                TradersTable.Table.Columns.Add("Trader ID", typeof(string));
                // The primary key must be set for Rows.Find in UpdateAction to locate existing
                // traders.
                TradersTable.Table.PrimaryKey = new DataColumn[] { TradersTable.Table.Columns["Trader ID"] };
                TradersTable.Table.Columns.Add("Trader Group", typeof(string));
                TradersTable.Table.Columns.Add("Trader Name", typeof(string));
                TradersTable.Table.Columns.Add("P&L", typeof(decimal));
                TraderGroupMetrics.Add("P&L");
                foreach (var expression in Game.State.PNLExpressions)
                {
                    TradersTable.Table.Columns.Add(expression.Label + " P&L", typeof(decimal));
                    TraderGroupMetrics.Add(expression.Label + " P&L");
                }
                TradersTable.Table.Columns.Add("Sharpe", typeof(double));
                TraderGroupMetrics.Add("Sharpe");
                foreach (var expression in Game.State.PNLExpressions)
                {
                    TradersTable.Table.Columns.Add(expression.Label + " Sharpe", typeof(double));
                    TraderGroupMetrics.Add(expression.Label + " Sharpe");
                }
                foreach (var riskType in Game.State.RiskTypes.Keys)
                {
                    var grosscol = String.Format("{0} Gross Limit", riskType);
                    var netcol = String.Format("{0} Net Limit", riskType);
                    TradersTable.Table.Columns.Add(grosscol, typeof(decimal));
                    TradersTable.Table.Columns.Add(netcol, typeof(decimal));
                    TraderGroupMetrics.Add(grosscol);
                    TraderGroupMetrics.Add(netcol);
                }
                foreach (var ticker in Game.State.Securities.Keys)
                {
                    TradersTable.Table.Columns.Add(ticker, typeof(decimal));
                    TradersTable.Table.Columns.Add(String.Format("{0} P&L", ticker), typeof(decimal));
                    // The metric name uses the " Position" caption given to the ticker column
                    // below, because SetChartColumn compares captions against this set, not keys.
                    TraderGroupMetrics.Add(ticker + " Position");
                    TraderGroupMetrics.Add(ticker + " P&L");
                }

                TradersTable.Table.Columns.Add("Gross Fines", typeof(decimal));
                TradersTable.Table.Columns.Add("Net Fines", typeof(decimal));
                TradersTable.Table.Columns.Add("Risk Fines", typeof(decimal));

                TradersTable.Table.Columns.Add("# Gross Fines", typeof(int));
                TradersTable.Table.Columns.Add("# Net Fines", typeof(int));
                TradersTable.Table.Columns.Add("Risk Fine Volume", typeof(int));

                TradersTable.InitializeGridTable();

                // save visible columns
                HashSet<string> visiblecols = new HashSet<string>();
                // Column visibility is captured before Reset wipes the grid so the user's choices
                // survive a game reset; on the very first run RootTable is null and nothing is
                // saved.
                if (TradersGrid.RootTable != null)
                {
                    visiblecols.UnionWith(TradersGrid.RootTable.Columns.OfType<Janus.Windows.GridEX.GridEXColumn>().Where(c => c.Visible).Select(c => c.Key));
                }

                TradersGrid.Reset();
                TradersGrid.ClearStructure();
                TradersGrid.Format();
                // The grid is bound to GridTable, not to Table, which is where UpdateAction's
                // filter and UpdateGridTable take effect.
                TradersGrid.SetDataBinding(TradersTable.GridTable, "");
                TradersGrid.RetrieveStructure();
                TradersGrid.RootTable.FormatColumns(TradersTable.GridTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray());
                TradersGrid.AutomaticSort = true;
                TradersGrid.ColumnAutoResize = true;
                // These columns start hidden; the fine amounts are still shown through the
                // LoadingRow text below when made visible.
                TradersGrid.RootTable.Columns["Trader Group"].Visible = false;
                TradersGrid.RootTable.Columns["Trader Name"].Visible = false;
                TradersGrid.RootTable.Columns["Gross Fines"].Visible = false;
                TradersGrid.RootTable.Columns["Net Fines"].Visible = false;
                TradersGrid.RootTable.Columns["Risk Fines"].Visible = false;
                TradersGrid.RootTable.Columns["# Gross Fines"].Visible = false;
                TradersGrid.RootTable.Columns["# Net Fines"].Visible = false;
                TradersGrid.RootTable.Columns["Risk Fine Volume"].Visible = false;
                TradersGrid.RootTable.SortKeys.Clear();
                // Default order puts the highest total P&L first.
                TradersGrid.RootTable.SortKeys.Add("P&L", Janus.Windows.GridEX.SortOrder.Descending);
                foreach (var sec in Game.State.Securities.Keys)
                {
                    // Position and per-ticker P&L columns start hidden and get captions so the
                    // toggle menus, which match caption suffixes, can find them.
                    TradersGrid.RootTable.Columns[sec].Visible = false;
                    TradersGrid.RootTable.Columns[sec].Caption = sec + " Position";
                    TradersGrid.RootTable.Columns[sec + " P&L"].Visible = false;
                    TradersGrid.RootTable.Columns[sec + " P&L"].Caption = sec + " P&L";
                }
                foreach (var expression in Game.State.PNLExpressions)
                {
                    TradersGrid.RootTable.Columns[expression.Label + " P&L"].Visible = true;
                    TradersGrid.RootTable.Columns[expression.Label + " P&L"].Caption = expression.Label + " P&L";
                    TradersGrid.RootTable.Columns[expression.Label + " Sharpe"].Visible = false;
                    TradersGrid.RootTable.Columns[expression.Label + " Sharpe"].Caption = expression.Label + " Sharpe";
                }
                // Any column whose key ends in "Sharpe" gets three decimals and is hidden, which
                // also covers the plain "Sharpe" column; everything else is shown as whole
                // numbers.
                foreach (Janus.Windows.GridEX.GridEXColumn col in TradersGrid.RootTable.Columns)
                {
                    if (col.Key.EndsWith("Sharpe"))
                    {
                        col.FormatString = "F3";
                        col.Visible = false;
                    }
                    else
                    {
                        col.FormatString = "N0";
                    }
                }

                // restore visible columns
                if (visiblecols.Count > 0)
                {
                    // When a saved set exists it wins over the defaults above; a column absent
                    // from the saved set, such as one for a newly added security, ends up hidden.
                    foreach (var col in TradersGrid.RootTable.Columns.OfType<Janus.Windows.GridEX.GridEXColumn>())
                    {
                        col.Visible = visiblecols.Contains(col.Key);
                    }
                }

                ResizeColumns();

                // The time-series chart is rebuilt from scratch with one area and one docked
                // legend, both named "Default", which FillTimeSeriesChart relies on.
                TimeSeriesChart.Format(false);
                TimeSeriesChart.ChartAreas.Clear();
                TimeSeriesChart.Legends.Clear();
                TimeSeriesChart.AddThemedChartArea("Default", true);
                TimeSeriesChart.ChartAreas["Default"].AxisY.Title = "P&L";
                TimeSeriesChart.ChartAreas["Default"].AxisY.TitleFont = new Font("Tahoma", 8.25f, FontStyle.Bold);
                TimeSeriesChart.Legends.Add(new Legend("Default") { IsDockedInsideChartArea = true });

                // Reapplies current client settings to both charts after their areas and legends
                // were replaced.
                MainChart.ClientSettingsManager_SettingsUpdated();
                TimeSeriesChart.ClientSettingsManager_SettingsUpdated();

                // Re-charts the column that was charted before the reset; if that key is not a
                // column of the rebuilt grid, SetChartColumn clears FillChart and collapses the
                // chart panel.
                SetChartColumn(TradersGrid, ChartKey);

                // Fills the new table right away rather than waiting for the next assessor update.
                UpdateAction.Invoke();
            };

            // The grid stays across resets, so its handlers are added once.
            TradersGrid.MouseClick += TradersGrid_RightClick;
            TradersGrid.MouseDown += Grid_ColumnDoubleClick;

            // Runs per record row as it is drawn, replacing the cell text of each fines column
            // with amount and count, e.g. 1200 and 3 become "$1,200 / 3" in en-US currency format.
            TradersGrid.LoadingRow += (sender, e) =>
            {
                if (e.Row.RowType == Janus.Windows.GridEX.RowType.Record)
                {
                    e.Row.Cells["Gross Fines"].Text = String.Format(new System.Globalization.CultureInfo("en-US"), "{0:C0} / {1}", e.Row.Cells["Gross Fines"].Value, e.Row.Cells["# Gross Fines"].Value);
                    e.Row.Cells["Net Fines"].Text = String.Format(new System.Globalization.CultureInfo("en-US"), "{0:C0} / {1}", e.Row.Cells["Net Fines"].Value, e.Row.Cells["# Net Fines"].Value);
                    e.Row.Cells["Risk Fines"].Text = String.Format(new System.Globalization.CultureInfo("en-US"), "{0:C0} / {1:0}", e.Row.Cells["Risk Fines"].Value, e.Row.Cells["Risk Fine Volume"].Value);
                }
            };

            ResetGameAction.Invoke();
            AddResetHandler(ResetGameAction);
        }

        /// <summary>
        /// Replaced on every reset; UpdateAction writes into its Table and the grid shows its
        /// GridTable.
        /// </summary>
        private BufferedDataTable TradersTable = new BufferedDataTable();

        private Action UpdateAction;

        private Action ResetGameAction;

        /// <summary>
        /// Gives every visible column the same fixed width of 100; hidden columns are left as they
        /// are.
        /// </summary>
        private void ResizeColumns()
        {
            foreach (Janus.Windows.GridEX.GridEXColumn col in TradersGrid.RootTable.Columns)
            {
                if (col.Visible) { col.Width = 100; }
            }
        }

        /// <summary>
        /// A right-click on a header opens the column chooser, anywhere else the traders menu; the
        /// column entries are rebuilt on each header right-click so they match the current columns.
        /// </summary>
        private void TradersGrid_RightClick(object sender, MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Right) && (e.Clicks == 1))
            {
                Janus.Windows.GridEX.GridEX grid = (Janus.Windows.GridEX.GridEX)sender;
                if (grid.HitTest() == Janus.Windows.GridEX.GridArea.ColumnHeader)
                {
                    // Only the TraderToolStripMenuItem entries from the previous opening are
                    // removed; the fixed show-all and toggle items stay at the top.
                    foreach (var item in ColumnShowHideContextMenu.Items.OfType<TraderToolStripMenuItem>().ToArray()) { ColumnShowHideContextMenu.Items.Remove(item); }
                    foreach (Janus.Windows.GridEX.GridEXColumn col in grid.RootTable.Columns)
                    {
                        // Ampersands are doubled so a caption like "P&L" is shown literally
                        // instead of as a mnemonic underline.
                        var item = new TraderToolStripMenuItem(col.Caption.Replace("&", "&&"));
                        item.CheckOnClick = true;
                        // Checked is set before the CheckedChanged handler is attached, so this
                        // initial state does not itself change the column.
                        item.Checked = col.Visible;
                        item.CheckedChanged += (i, ee) =>
                        {
                            col.Visible = item.Checked;
                            ResizeColumns();
                        };
                        ColumnShowHideContextMenu.Items.Add(item);
                    }
                    ColumnShowHideContextMenu.Show(grid, e.X, e.Y);
                }
                else
                {
                    TradersContextMenu.Show(grid, e.X, e.Y);
                }
            }
        }

        private void togglePLColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Matches the plain "P&L" column as well as every expression and ticker P&L column.
            toggleColumns(c => c.Caption.EndsWith("P&L"));
        }

        private void showAllColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Setting Checked fires each item's CheckedChanged handler, which is what actually
            // makes the columns visible.
            foreach (var item in ColumnShowHideContextMenu.Items.OfType<TraderToolStripMenuItem>()) { item.Checked = true; }
            ResizeColumns();
        }

        private void togglePositionColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toggleColumns(c => c.Caption.EndsWith("Position"));
        }

        /// <summary>
        /// Keeps the chooser open after an item click so several columns can be toggled in one
        /// visit; it still closes on clicks outside.
        /// </summary>
        private void ColumnShowHideContextMenu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
            }
        }

        private void toggleSharpeColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toggleColumns(c => c.Caption.EndsWith("Sharpe"));
        }

        private void toggleRiskColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Matches both the Gross Limit and Net Limit columns of every risk type.
            toggleColumns(c => c.Caption.EndsWith("Limit"));
        }

        /// <summary>
        /// Treats the matching columns as one group: if any of them is visible all are hidden,
        /// otherwise all are shown, e.g. two of five Sharpe columns visible means all five become
        /// hidden.
        /// </summary>
        private void toggleColumns(Func<Janus.Windows.GridEX.GridEXColumn,bool> filter)
        {
            Janus.Windows.GridEX.GridEX grid = TradersGrid;
            bool areshown = grid.RootTable.Columns.OfType<Janus.Windows.GridEX.GridEXColumn>().Where(filter).Any(c => c.Visible);
            foreach (Janus.Windows.GridEX.GridEXColumn col in grid.RootTable.Columns)
            {
                if (filter(col))
                {
                    col.Visible = !areshown;
                }
            }
            ResizeColumns();
        }

        /// <summary>
        /// Left double-click on a column charts it; ID, name and group are excluded because they
        /// are text, not values to plot.
        /// </summary>
        private void Grid_ColumnDoubleClick(object sender, MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && (e.Clicks == 2))
            {
                var col = ((Janus.Windows.GridEX.GridEX)sender).ColumnFromPoint(e.X, e.Y);
                if ((col != null) && (col.Caption != "Trader ID") && (col.Caption != "Trader Name") && (col.Caption != "Trader Group"))
                {
                    SetChartColumn((Janus.Windows.GridEX.GridEX)sender,col.Key);
                }
            }
        }

        /// <summary>
        /// Charts the column with the given key; if the grid has no such column the chart panel is
        /// collapsed and FillChart cleared so updates stop drawing.
        /// </summary>
        private void SetChartColumn(Janus.Windows.GridEX.GridEX grid, string key)
        {
            if (grid.RootTable.Columns.Contains(key))
            {
                var col = grid.RootTable.Columns[key];
                // Only P&L, limit and Sharpe columns have history charts behind them; position and
                // fines columns get the bar chart only.
                bool istimeseries = col.Caption.EndsWith("P&L") || col.Caption.EndsWith("Net Limit") || col.Caption.EndsWith("Gross Limit") || col.Caption.EndsWith("Sharpe");
                // Compared by caption, which is why ticker columns were registered with their "
                // Position" caption.
                bool istradergroupcol = TraderGroupMetrics.Contains(col.Caption);

                MainChart.ChartAreas[0].AxisY.Title = col.Caption;

                // Built as a closure so UpdateAction and the top-N menu can redraw the same column
                // later without knowing which one it is.
                FillChart = () =>
                {
                    // Reading the grid's DataView means the chart shows the same filtered rows as
                    // the grid.
                    var dataview = ((DataTable)grid.DataSource).DefaultView;
                    if (istradergroupcol)
                    {
                        // fill from unique traders groups
                        var data = new Dictionary<string, object>();
                        // One bar per group: traders of the same group share a value, and a later
                        // row simply overwrites an earlier one for that group.
                        foreach (DataRowView row in dataview)
                        {
                            data[row.Row.Field<string>("Trader Group")] = row[key];
                        }
                        MainChart.Series[0].Points.DataBindXY(data.Keys, data.Values);
                    }
                    else
                    {
                        // fill from dataview
                        MainChart.Series[0].Points.DataBind(dataview, "Trader ID", col.Key, "");
                    }

                    // ChartLimit of 0 means no limit; otherwise only the N points with the largest
                    // values are kept, and the sort then orders the survivors from smallest to
                    // largest.
                    if (ChartLimit > 0)
                    {
                        MainChart.DataManipulator.FilterTopN(ChartLimit, "Default");
                    }
                    MainChart.DataManipulator.Sort(PointSortOrder.Ascending, "Default");

                    // Both bounds start at 0, so the axis always includes zero; ymin equals ymax
                    // only when every value is 0 or there are no points, which gives an axis from
                    // -1 to 1.
                    double ymin = 0;
                    double ymax = 0;
                    foreach (var pt in MainChart.Series["Default"].Points)
                    {
                        ymin = Math.Min(pt.YValues[0], ymin);
                        ymax = Math.Max(pt.YValues[0], ymax);
                    }
                    if (ymin == ymax)
                    {
                        MainChart.ChartAreas[0].AxisY.Minimum = Math.Floor(ymin) - 1;
                        MainChart.ChartAreas[0].AxisY.Maximum = Math.Ceiling(ymax) + 1;
                    }
                    else
                    {
                        double range = ymax - ymin;
                        // Rounds the axis out to a multiple of a step derived from the range, e.g.
                        // values -50 to 1230: range 1280, inc = 10^ceil(log10(128) - 1) = 100,
                        // round = 13 * 100 = 1300, so the axis spans -1300 to 1300.
                        double inc = Math.Pow(10, Math.Ceiling(Math.Log10(range / 10) - 1));
                        double round = Math.Ceiling(range / inc) * inc;
                        MainChart.ChartAreas[0].AxisY.Minimum = Math.Floor(ymin / round) * round;
                        MainChart.ChartAreas[0].AxisY.Maximum = Math.Ceiling(ymax / round) * round;
                    }

                    // The time-series chart is only rebuilt for columns that have history; for
                    // others its tab is removed by UpdateChartTabs.
                    if (istimeseries)
                    {
                        FillTimeSeriesChart(key);
                    }
                };
                FillChart.Invoke();

                // Order here: highlight the column, show or hide the time-series tab, remember the
                // key for the next reset, then make sure the chart panel is visible.
                SelectColumn(grid, col.Key);
                UpdateChartTabs(istimeseries);
                ChartKey = key;

                splitContainer1.Panel2Collapsed = false;
            }
            else
            {
                FillChart = null;
                ChartKey = null;

                splitContainer1.Panel2Collapsed = true;
            }
        }

        /// <summary>
        /// Builds one line per trader group of the shown traders, reading history charts under a
        /// lock on the game state, then swaps the finished series into the chart outside the lock.
        /// </summary>
        private void FillTimeSeriesChart(string key)
        {
            var series = new List<Series>();
            lock (Game.State)
            {
                var visibletraders = new HashSet<string>(ConnectedTradersManager.ConnectedTradingClients);
                // There are no traders before the first assessor update.
                var all = Game.State.AssessorTraders ?? new List<AssessorTrader>();
                var traders = IsShowConnectedTradersOnly ? all.Where(trader => visibletraders.Contains(trader.TraderID)) : all;
                // Groups come from the top N traders by P&L when a limit is set; the HashSet
                // removes repeated groups, so fewer than N lines can appear.
                foreach (var id in new HashSet<string>((ChartLimit > 0 ? traders.OrderByDescending(trader => trader.PNL).Take(ChartLimit) : traders).Select(trader => trader.TraderGroupID)))
                {
                    if (Game.State.AssessorTraderGroups.ContainsKey(id))
                    {
                        var ser = new Series(id) { IsVisibleInLegend = true, ChartType = SeriesChartType.FastLine, Legend = "Default" };
                        ser.BorderWidth = 3;
                        // The column key is split into chart name and metric, e.g. "P&L" gives the
                        // group total chart with the empty label, and "ABC P&L" gives chart "ABC".
                        if (key.EndsWith("P&L"))
                        {
                            var chart = Game.State.AssessorTraderGroups[id].PNLCharts[key.Substring(0, key.Length - "P&L".Length).Trim()];
                            // A missing chart yields an empty line rather than skipping the group,
                            // so the group still shows in the legend.
                            ser.Points.DataBindY((chart != null) ? chart.Data.Select(x => x?.PNL).ToArray() : new double?[] {});
                        }
                        else if (key.EndsWith("Sharpe"))
                        {
                            var chart = Game.State.AssessorTraderGroups[id].PNLCharts[key.Substring(0, key.Length - "Sharpe".Length).Trim()];
                            ser.Points.DataBindY((chart != null) ? chart.Data.Select(x => x?.SharpeRatio).ToArray() : new double?[] {});
                        }
                        else if (key.EndsWith("Gross Limit"))
                        {
                            var chart = Game.State.AssessorTraderGroups[id].TradingLimitCharts[key.Substring(0, key.Length - "Gross Limit".Length).Trim()];
                            ser.Points.DataBindY((chart != null) ? chart.Data.Select(x => x?.Gross).ToArray() : new double?[] {});
                        }
                        else if (key.EndsWith("Net Limit"))
                        {
                            var chart = Game.State.AssessorTraderGroups[id].TradingLimitCharts[key.Substring(0, key.Length - "Net Limit".Length).Trim()];
                            ser.Points.DataBindY((chart != null) ? chart.Data.Select(x => x?.Net).ToArray() : new double?[] {});
                        }
                        series.Add(ser);
                    }
                }
            }

            // Suspending updates lets the old series be cleared and the new ones added with a
            // single redraw.
            TimeSeriesChart.Series.SuspendUpdates();
            TimeSeriesChart.Series.Clear();
            foreach (var ser in series)
            {
                TimeSeriesChart.Series.Add(ser);
            }
            TimeSeriesChart.Series.ResumeUpdates();

            TimeSeriesChart.ChartAreas["Default"].RecalculateAxesScale();
            TimeSeriesChart.ChartAreas["Default"].AxisY.Title = key;
            TimeSeriesChart.ChartAreas["Default"].AxisX.Minimum = 0;
            // The X axis ends at the end of the current period, or of the previous one when the
            // current tick is 0, and never spans less than one period, e.g. period 3, tick 0, 300
            // ticks per period gives 600.
            TimeSeriesChart.ChartAreas["Default"].AxisX.Maximum = Math.Max(1, (Game.State.Current.Tick > 0) ? Game.State.Current.Period : (Game.State.Current.Period - 1)) * Game.State.General.TicksPerPeriod;
            TimeSeriesChart.ChartAreas["Default"].AddTickLabels(Game.State.General.TicksPerPeriod, Game.State.General.Periods, false, true);
        }

        /// <summary>
        /// Clears any earlier highlight from every column before highlighting the chosen one, so
        /// only one column is marked at a time.
        /// </summary>
        private void SelectColumn(Janus.Windows.GridEX.GridEX grid, string column)
        {
            foreach (Janus.Windows.GridEX.GridEXColumn col in grid.RootTable.Columns)
            {
                col.CellStyle = null;
            }
            grid.RootTable.Columns[column].CellStyle = ClientSettingsManager.CurrentColorScheme.HighlightAlertCell;

        }

        /// <summary>
        /// Adds or removes the time-series tab only when its visibility actually changes, so the
        /// tab is never added twice.
        /// </summary>
        private void UpdateChartTabs(bool isshowpnl)
        {
            if (isshowpnl != IsTimeSeriesChartVisible)
            {
                if (isshowpnl)
                {
                    GraphTabControl.TabPages.Add(TimeSeriesChartTab);
                }
                else
                {
                    GraphTabControl.TabPages.Remove(TimeSeriesChartTab);
                }
                IsTimeSeriesChartVisible = isshowpnl;
            }
        }

        /// <summary>
        /// Starts true because the designer places the time-series tab in the tab control.
        /// </summary>
        private bool IsTimeSeriesChartVisible = true;

        /// <summary>
        /// Null means no column is charted; every caller checks for null before invoking it.
        /// </summary>
        private Action FillChart;

        /// <summary>
        /// Key of the charted column, reused by ResetGameAction to restore the chart after a reset.
        /// </summary>
        private string ChartKey;

        /// <summary>
        /// Number of points kept by the top-N filter; 0 means all points are shown.
        /// </summary>
        private int ChartLimit = 0;

        private HashSet<string> TraderGroupMetrics = new HashSet<string>();

        private void showAllToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ChartLimit = 0;
            if (FillChart != null) { FillChart.Invoke(); }
        }

        private void showOnlyTopNToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The prompt defaults to 20 when no limit is active, otherwise to the current limit.
            var prompt = new ThemedPromptDialog("Filter Top N", "", new[] { new ThemedNumericUpDown() { Maximum = int.MaxValue, Minimum = 0, Value = (ChartLimit == 0 ? 20 :ChartLimit), DecimalPlaces = 0 } }, "N");
            if (prompt.ShowDialog(ThreadHelper.MainThread) == DialogResult.OK)
            {
                // Entering 0 is the same as choosing Show All.
                ChartLimit = Convert.ToInt32(prompt.GetValue<decimal>(0));
                if (FillChart != null) { FillChart.Invoke(); }
            }
        }

        private bool IsShowConnectedTradersOnly = false;

        /// <summary>
        /// Temporarily switches to multiple selection so every row can be selected and copied, then
        /// clears the selection and restores the previous mode.
        /// </summary>
        private void copyTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var origselectionmode = TradersGrid.SelectionMode;
            TradersGrid.SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection;
            TradersGrid.SelectAll();
            Clipboard.SetDataObject(TradersGrid.GetClipString(), true);
            TradersGrid.SelectedItems.Clear();
            TradersGrid.SelectionMode = origselectionmode;
            ((ContextMenuStrip)((ToolStripMenuItem)sender).GetCurrentParent()).Close();
        }

        /// <summary>
        /// Both menu items check themselves on click, so each is set explicitly to keep exactly one
        /// checked; UpdateAction then reapplies the row filter and redraws the chart.
        /// </summary>
        private void SetIsShowConnectedTradersOnly(bool showConnectedTradersOnly)
        {
            IsShowConnectedTradersOnly = showConnectedTradersOnly;
            showAllToolStripMenuItem.Checked = !IsShowConnectedTradersOnly;
            showConnectedToolStripMenuItem.Checked = IsShowConnectedTradersOnly;
            UpdateAction.Invoke();
        }

        private void showAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetIsShowConnectedTradersOnly(false);
        }

        private void showConnectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetIsShowConnectedTradersOnly(true);
        }
    }
}
