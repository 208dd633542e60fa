/*
 * Exercises the assessor's Traders & Positions Monitor. Open sets Game.State as a login message
 * would, shows the window, marks one trader connected and pushes traders with P&L histories
 * through ClientServiceCallback.UpdateAssessor. Field and Call reach the window's private grid,
 * charts, menu items and methods by reflection, and Column reads a grid column back as its
 * clipboard text. xUnit builds a new instance for each test and disposes it afterwards, so Dispose
 * closes every monitor a test left open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CALLANIX.Common;
using CALLANIX.Protocol;
using Janus.Windows.GridEX;
using Xunit;

namespace CALLANIX.Tests
{
    /// <summary>
    /// The Traders & Positions Monitor, fed as the server feeds it: through the client's
    /// callback.
    /// </summary>
    public class MonitorTests : System.IDisposable
    {
        // Closing, unlike disposing, unsubscribes the window from the case's events.
        public void Dispose()
        {
            // ToArray takes a copy first, since closing a form removes it from OpenForms while the
            // loop runs.
            foreach (Form monitor in Application.OpenForms.OfType<MonitorTradersAndPositions>().ToArray())
            {
                monitor.Close();
            }
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelled field surfaces here as a
        /// NullReferenceException rather than as a failed assertion.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static void Call(object owner, string name, params object[] args)
        {
            // Exceptions thrown by the invoked method arrive wrapped in a
            // TargetInvocationException.
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        /// <summary>
        /// Builds one series under the empty key; each Sharpe ratio is the P&amp;L divided by 1000,
        /// so 900 gives 0.9.
        /// </summary>
        static TimeSeriesDictionary<PNLPoint> Pnl(params double[] values)
        {
            return new TimeSeriesDictionary<PNLPoint>
            {
                [""] = new TimeSeries<PNLPoint> { Data = values.Select(v => new PNLPoint { PNL = v, SharpeRatio = v / 1000 }).ToList() }
            };
        }

        static AssessorTrader Trader(string id, string group, decimal crzy, decimal fines = 0, int count = 0)
        {
            return new AssessorTrader
            {
                TraderID = id, TraderGroupID = group, FirstName = id, LastName = "",
                Portfolio = new List<PortfolioItem> { new PortfolioItem { Ticker = "CRZY", Position = crzy } },
                TotalGrossFines = fines, TotalGrossFinesCount = count
            };
        }

        /// <summary>
        /// An assessor's monitor after one push (none without values): three traders, each in a
        /// group of its own.
        /// </summary>
        static MonitorTradersAndPositions Open(params double[] pnls)
        {
            // Sets up a running assessor session at tick 3 of a 10-tick period, with one security,
            // one risk type and one P&L expression; the reset test finds that expression as the
            // Equities P&L column.
            Game.State = new GameState(new LoginMessage
            {
                General = new GeneralMessage { TicksPerPeriod = 10, Periods = 1 },
                Current = new CurrentMessage { Period = 1, Tick = 3, Status = GameStatus.RUN },
                Trader = new TraderMessage { TraderID = "ASSESSOR1", ClientType = ClientType.Assessor },
                Securities = new List<SecurityParameters> { new SecurityParameters { Ticker = "CRZY" } },
                RiskTypes = new List<RiskType> { new RiskType { Name = "EQUITY" } },
                PNLExpressions = new List<PNLExpression> { new PNLExpression { Label = "Equities" } }
            });
            var monitor = new MonitorTradersAndPositions(new CALLANIXFormState(WindowType.DefaultWindow));
            ThreadHelper.MainThread = monitor;
            monitor.Show();
            // Only O'Neil counts as connected, and the apostrophe checks that the connected filter
            // quotes IDs.
            ConnectedTradersManager.Reset(new[] { "O'Neil" });
            if (pnls.Length == 0)
                return monitor;

            // Trader i gets a CRZY position of 100·i, fines of 1500·i counted i times, a group
            // named G plus its ID, and a P&L series of 0, half of pnls[i] and pnls[i]. For
            // example, BOB (i = 2, P&L 900) gets 200, $3,000 / 2 and 0, 450, 900.
            string[] ids = { "ANN", "O'Neil", "BOB" };
            new ClientServiceCallback().UpdateAssessor(
                ids.Select((id, i) => Trader(id, "G" + id, 100 * i, 1500 * i, i)).ToArray(),
                ids.Select((id, i) => new AssessorTraderGroup { TraderGroupID = "G" + id, PNLCharts = Pnl(0, pnls[i] / 2, pnls[i]) }).ToArray());
            // Processes pending window messages so that the pushed data reaches the grid before
            // the test reads it.
            Application.DoEvents();
            return monitor;
        }

        /// <summary>
        /// The shown values of a column, as Copy Table takes them.
        /// </summary>
        static string[] Column(GridEX grid, string column)
        {
            // Selecting all rows in multiple-selection mode makes GetClipString yield a header
            // line and every row. A column missing from the header gives index -1, and the lookup
            // then throws, which is why hidden columns are made visible first.
            grid.SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection;
            grid.SelectAll();
            var lines = grid.GetClipString().Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            int index = lines[0].Split('\t').ToList().IndexOf(column);
            return lines.Skip(1).Select(l => l.Split('\t')[index]).ToArray();
        }

        [Fact]
        public void GridListsTradersByPnLAndCopiesTheTable()
        {
            var monitor = Open(500, -200, 900);
            {
                var grid = Field<GridEX>(monitor, "TradersGrid");
                // The menu is shown over the grid before Copy Table is clicked, as a user would
                // open it.
                Field<ContextMenuStrip>(monitor, "TradersContextMenu").Show(grid, 0, 0);
                Field<ToolStripMenuItem>(monitor, "copyTableToolStripMenuItem").PerformClick();

                string table = Clipboard.GetText();
                Assert.StartsWith("Trader ID\tP&L", table);
                // Rows run by P&L from highest to lowest: BOB 900, ANN 500, O'Neil -200.
                Assert.Equal(new[] { "BOB", "ANN", "O'Neil" }, table.Split('\n').Skip(1).Where(l => l != "").Select(l => l.Split('\t')[0]));
                Assert.Contains("\t900", table);

                grid.RootTable.Columns["Gross Fines"].Visible = true;
                // Follows the same row order: BOB with 1500·2 over two fines, ANN with none,
                // O'Neil with one.
                Assert.Equal(new[] { "$3,000 / 2", "$0 / 0", "$1,500 / 1" }, Column(grid, "Gross Fines"));
            }
        }

        [Fact]
        public void ConnectedOnlyFilterTakesQuotedIds()
        {
            var monitor = Open(500, -200, 900);
            {
                var grid = Field<GridEX>(monitor, "TradersGrid");

                Field<ToolStripMenuItem>(monitor, "showConnectedToolStripMenuItem").PerformClick();
                Assert.Equal(new[] { "O'Neil" }, Column(grid, "Trader ID"));

                Field<ToolStripMenuItem>(monitor, "showAllToolStripMenuItem").PerformClick();
                Assert.Equal(3, Column(grid, "Trader ID").Length);
            }
        }

        [Fact]
        public void RankingChartKeepsTopNThenSortsAndBoundsTheAxis()
        {
            // The P&L values are ANN -1200, O'Neil 3500 and BOB 700.
            var monitor = Open(-1200, 3500, 700);
            {
                var grid = Field<GridEX>(monitor, "TradersGrid");
                var chart = Field<ThemedChart>(monitor, "MainChart");

                Call(monitor, "SetChartColumn", grid, "P&L");
                // Rounded to a step near the range: -1200 to 3500 is a range of 4700.
                Assert.Equal(-4700, chart.ChartAreas[0].AxisY.Minimum);
                Assert.Equal(4700, chart.ChartAreas[0].AxisY.Maximum);

                // With ChartLimit 2, only the two largest values, 3500 and 700, are drawn, in
                // ascending order; with no value below zero the axis starts at 0.
                monitor.GetType().GetField("ChartLimit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(monitor, 2);
                Call(monitor, "SetChartColumn", grid, "P&L");
                Assert.Equal(new[] { 700.0, 3500.0 }, chart.Series["Default"].Points.Select(p => p.YValues[0]));
                Assert.Equal(0, chart.ChartAreas[0].AxisY.Minimum);
            }
        }

        [Fact]
        public void EqualValuesWidenTheAxisByOne()
        {
            // All three P&L values are 0, so the axis is widened to -1 and 1.
            var monitor = Open(0, 0, 0);
            {
                var chart = Field<ThemedChart>(monitor, "MainChart");
                Call(monitor, "SetChartColumn", Field<GridEX>(monitor, "TradersGrid"), "P&L");

                Assert.Equal(-1, chart.ChartAreas[0].AxisY.Minimum);
                Assert.Equal(1, chart.ChartAreas[0].AxisY.Maximum);
            }
        }

        [Fact]
        public void TimeSeriesTabIsForPnLNotPositions()
        {
            var monitor = Open(500, -200, 900);
            {
                var grid = Field<GridEX>(monitor, "TradersGrid");
                var tabs = Field<TabControl>(monitor, "GraphTabControl");
                var timeseries = Field<TabPage>(monitor, "TimeSeriesChartTab");

                // A position column removes the time-series tab. The P&L column brings it back
                // with one line per trader group, named by group ID, so GBOB holds BOB's pushed 0,
                // 450, 900.
                Call(monitor, "SetChartColumn", grid, "CRZY");
                Assert.DoesNotContain(timeseries, tabs.TabPages.Cast<TabPage>());

                Call(monitor, "SetChartColumn", grid, "P&L");
                Assert.Contains(timeseries, tabs.TabPages.Cast<TabPage>());
                var series = Field<ThemedChart>(monitor, "TimeSeriesChart").Series;
                Assert.Equal(3, series.Count);
                Assert.Equal(new[] { 0.0, 450.0, 900.0 }, series["GBOB"].Points.Select(p => p.YValues[0]));
            }
        }

        [Fact]
        public void ChartingBeforeTheFirstPushDrawsNoLines()
        {
            // No push has happened, so there are no groups to draw.
            var monitor = Open();
            {
                Call(monitor, "SetChartColumn", Field<GridEX>(monitor, "TradersGrid"), "P&L");
                Assert.Empty(Field<ThemedChart>(monitor, "TimeSeriesChart").Series);
            }
        }

        [Fact]
        public void ResetRebuildsTheGridAndKeepsTheChosenColumns()
        {
            var monitor = Open(500, -200, 900);
            {
                var grid = Field<GridEX>(monitor, "TradersGrid");
                // Moves the visible columns away from their starting set, so the reset must carry
                // the choice over.
                grid.RootTable.Columns["Equities P&L"].Visible = false;
                grid.RootTable.Columns["CRZY"].Visible = true;

                Game.RaiseReset();
                Application.DoEvents();

                // The field is read again because the reset can leave a different grid object in
                // it.
                grid = Field<GridEX>(monitor, "TradersGrid");
                Assert.False(grid.RootTable.Columns["Equities P&L"].Visible);
                Assert.True(grid.RootTable.Columns["CRZY"].Visible);
                Assert.Equal(3, Column(grid, "Trader ID").Length);
            }
        }
    }
}
