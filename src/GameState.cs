/*
 * Holds the case as this client sees it: the login answer's fixed parts, securities keyed by
 * ticker, and DataTables that windows read. The constructor copies the login fields, builds each
 * security over the shared OrderTable and TimeSalesTable, sets up newest-first views, then feeds
 * the login's orders, prints, portfolio, news and assets through the same update methods the
 * server's pushes use later, so both paths fill the tables alike. Most updates go through Upsert,
 * which finds a row by primary key and overwrites only the named columns, or adds the row. Prints
 * wait in PendingPrints until LoadTimeSalesTable copies them into the tape.
 */
namespace CALLANIX
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;
    using CALLANIX.Common;
    using CALLANIX.Protocol;

    /// <summary>
    /// The case as this client sees it: built from the login answer and kept up by the server's
    /// pushes, on the UI thread.
    /// </summary>
    class GameState
    {
        public GeneralMessage General;
        public CurrentMessage Current;
        public TraderMessage Trader;
        public List<CaseFileParameter> CaseFiles;
        public List<string> CustomCaseFiles;
        public List<string> AdHocCaseFiles;
        public List<CaseFileParameter> HelpFiles;

        /// <summary>
        /// Keyed by ticker; prints for a ticker missing here still reach the tape.
        /// </summary>
        public Dictionary<string, Security> Securities = new Dictionary<string, Security>();
        public Dictionary<string, RiskType> RiskTypes;
        public decimal NLV;
        public List<PNLExpression> PNLExpressions;
        /// <summary>
        /// For assessors: every trader of the case and every trader group, from the last push.
        /// </summary>
        public List<AssessorTrader> AssessorTraders;
        /// <summary>
        /// Replaced whole by each assessor push, not merged.
        /// </summary>
        public Dictionary<string, AssessorTraderGroup> AssessorTraderGroups = new Dictionary<string, AssessorTraderGroup>();

        /// <summary>
        /// Every trader's open orders.
        /// </summary>
        public DataTable OrderTable = OrderTableNamed("OrderTable");
        /// <summary>
        /// This trader's orders that have ended.
        /// </summary>
        public DataTable OrderHistoryTable = OrderTableNamed("OrderHistoryTable", ("Status", typeof(OrderStatus)));
        /// <summary>
        /// Only this trader's open orders, newest first; the filter is set in the constructor.
        /// </summary>
        public DataView OpenOrderView;
        public DataView ArchivedOrderView;
        /// <summary>
        /// Keyed by ticker; UpdatePortfolio overwrites rows but never removes them.
        /// </summary>
        public DataTable PortfolioTable = Table("Ticker", ("Ticker", typeof(string)), ("Position", typeof(decimal)), ("VWAP", typeof(decimal)), ("NLV", typeof(decimal)), ("Unrealized", typeof(decimal)), ("Realized", typeof(decimal)));
        public DataTable TradingLimitTable = Table("Name", ("Name", typeof(string)), ("Gross", typeof(decimal)), ("Net", typeof(decimal)));
        public DataTable NewsTable = Table("ID", ("ID", typeof(int)), ("Period", typeof(int)), ("Tick", typeof(int)), ("Ticker", typeof(string)), ("Headline", typeof(string)), ("Body", typeof(string)));
        public DataView NewsView;
        /// <summary>
        /// Nothing in this class adds rows to it; its Form column holds a Form object, not a plain
        /// value.
        /// </summary>
        public DataTable LiveTendersTable = Table("ID", ("ID", typeof(int)), ("Period", typeof(int)), ("Tick", typeof(int)), ("ExpireTick", typeof(int)), ("Ticker", typeof(string)), ("Caption", typeof(string)), ("InitialBid", typeof(decimal)), ("IsBidFixed", typeof(bool)), ("Volume", typeof(decimal)), ("Form", typeof(Form)));
        public DataTable AssetInfoTable = Table("Ticker", ("Ticker", typeof(string)), ("Type", typeof(AssetType)), ("Description", typeof(string)), ("TotalQuantity", typeof(int)), ("LeaseCount", typeof(int)), ("LeasePrice", typeof(decimal)), ("ConvertFrom", typeof(TickerWeight[])), ("ConvertTo", typeof(TickerWeight[])), ("Containment", typeof(TickerWeight)), ("TicksPerConversion", typeof(int)), ("TicksPerLease", typeof(int)), ("StartPeriod", typeof(int)), ("StopPeriod", typeof(int)), ("IsHiddenAndExcluded", typeof(bool)));
        public DataTable AssetTable = Table("ID", ("ID", typeof(int)), ("Ticker", typeof(string)), ("StartLeasePeriod", typeof(int)), ("StartLeaseTick", typeof(int)), ("NextLeasePeriod", typeof(int)), ("NextLeaseTick", typeof(int)), ("ConvertFrom", typeof(TickerWeight[])), ("ConvertTo", typeof(TickerWeight[])), ("ConvertFinishPeriod", typeof(int)), ("ConvertFinishTick", typeof(int)), ("ContainmentUsage", typeof(int)));
        /// <summary>
        /// Lease and use actions; its default view is newest first.
        /// </summary>
        public DataTable AssetLogTable = Table("ID", ("ID", typeof(int)), ("Period", typeof(int)), ("Tick", typeof(int)), ("Ticker", typeof(string)), ("Type", typeof(AssetActionType)), ("Price", typeof(decimal)), ("ConvertFrom", typeof(TickerWeight[])), ("ConvertTo", typeof(TickerWeight[])), ("ConvertFromPrice", typeof(TickerWeight[])), ("ConvertToPrice", typeof(TickerWeight[])));
        /// <summary>
        /// Trades, filled from the ones received by LoadTimeSalesTable.
        /// </summary>
        DataTable TimeSalesTable = Table("ID", ("ID", typeof(long)), ("Period", typeof(int)), ("Tick", typeof(int)), ("Ticker", typeof(string)), ("Price", typeof(decimal)), ("Volume", typeof(decimal)));
        /// <summary>
        /// Prints received but not yet copied into TimeSalesTable.
        /// </summary>
        readonly List<PrintMessage> PendingPrints = new List<PrintMessage>();

        public GameState(LoginMessage login)
        {
            General = login.General;
            Current = login.Current;
            Trader = login.Trader;
            CaseFiles = login.CaseFiles;
            CustomCaseFiles = login.CustomCaseFiles;
            AdHocCaseFiles = login.AdHocCaseFiles;
            HelpFiles = login.HelpFiles;

            // ToDictionary throws on two risk types with one name, and Securities.Add throws on a
            // repeated ticker.
            RiskTypes = login.RiskTypes.ToDictionary(r => r.Name);
            foreach (SecurityParameters parameters in login.Securities)
            {
                Securities.Add(parameters.Ticker, new Security(parameters, OrderTable, TimeSalesTable));
            }
            // The ID is escaped for the filter's quotes: an ID a'b becomes 'a''b', which the
            // filter reads back as a'b.
            OpenOrderView = new DataView(OrderTable, "TraderID = '" + Trader.TraderID.DataTableStringEscape() + "'", "ID DESC", DataViewRowState.CurrentRows);
            ArchivedOrderView = new DataView(OrderHistoryTable, "", "ID DESC", DataViewRowState.CurrentRows);
            NewsView = new DataView(NewsTable, "", "ID DESC", DataViewRowState.CurrentRows);
            // The asset log sorts its own default view instead of keeping a separate view field.
            AssetLogTable.DefaultView.Sort = "ID DESC";

            // Securities exist by now, which AddPrints needs to move prices; the login carries
            // only live leases, so UpdateAssets gets no IDs to remove.
            UpdateOrders(login.Orders);
            AddPrints(login.Prints);
            UpdatePortfolio(login.Positions, login.Limits, login.NLV);
            foreach (NewsMessage news in login.News)
            {
                AddNews(news);
            }
            UpdateAssets(login.Assets, login.Leases, new int[0], login.AssetLog);
            PNLExpressions = login.PNLExpressions;
        }

        public bool HasCaseFiles
        {
            // An ad hoc file counts only with a non-empty name.
            get { return CaseFiles.Count > 0 || CustomCaseFiles.Count > 0 || AdHocCaseFiles.Any(f => !string.IsNullOrEmpty(f)); }
        }

        static DataTable Table(string key, params (string Name, Type Type)[] columns)
        {
            var table = new DataTable();
            foreach (var column in columns)
            {
                table.Columns.Add(column.Name, column.Type);
            }
            // The key column lets Rows.Find look rows up, and adding a row whose key is already
            // present throws.
            table.PrimaryKey = new[] { table.Columns[key] };
            return table;
        }

        /// <summary>
        /// RestServer tells the two order tables apart by name.
        /// </summary>
        static DataTable OrderTableNamed(string name, params (string Name, Type Type)[] more)
        {
            // The ten shared columns come first and any extra ones follow, so OrderHistoryTable
            // gets Status as its eleventh.
            DataTable table = Table("ID", new[] { ("ID", typeof(int)), ("Period", typeof(int)), ("Tick", typeof(int)), ("TraderID", typeof(string)), ("Ticker", typeof(string)), ("Type", typeof(OrderType)), ("Volume", typeof(decimal)), ("VolumeRemaining", typeof(decimal)), ("Price", typeof(decimal)), ("VWAP", typeof(decimal)) }.Concat(more).ToArray());
            table.TableName = name;
            return table;
        }

        static void Upsert(DataTable table, object key, params (string Name, object Value)[] values)
        {
            // A found row is edited in place; otherwise a new, still detached, row is filled.
            DataRow row = table.Rows.Find(key) ?? table.NewRow();
            foreach (var value in values)
            {
                // Null values are stored as DBNull, the table's null marker.
                row[value.Name] = value.Value ?? DBNull.Value;
            }
            // Only a new row is still Detached, so only it is added; columns not named keep their
            // old values, or their defaults on a new row.
            if (row.RowState == DataRowState.Detached)
                table.Rows.Add(row);
        }

        /// <summary>
        /// An open order stands in OrderTable; one that has ended leaves it, and this trader's
        /// own go to OrderHistoryTable.
        /// </summary>
        public void UpdateOrders(IEnumerable<OrderMessage> orders)
        {
            foreach (OrderMessage order in orders)
            {
                // VolumeRemaining is the order's size less what has traded: Volume -100 with 30
                // transacted gives 100 - 30 = 70.
                var values = new (string, object)[] { ("ID", order.ID), ("Period", order.Period), ("Tick", order.Tick), ("TraderID", order.TraderID), ("Ticker", order.Ticker), ("Type", order.Type), ("Volume", order.Volume), ("VolumeRemaining", Math.Abs(order.Volume) - order.VolumeTransacted), ("Price", order.Price), ("VWAP", order.VWAP) };
                if (order.Status == OrderStatus.OPEN)
                {
                    Upsert(OrderTable, order.ID, values);
                }
                else
                {
                    // The ?. skips an ended order that never stood open here; other traders' ended
                    // orders are not kept at all.
                    OrderTable.Rows.Find(order.ID)?.Delete();
                    if (order.TraderID == Trader.TraderID)
                        Upsert(OrderHistoryTable, order.ID, values.Concat(new (string, object)[] { ("Status", order.Status) }).ToArray());
                }
            }
            // AcceptChanges turns the Delete calls above into real removals, so deleted rows leave
            // the table and its views.
            OrderTable.AcceptChanges();
        }

        /// <summary>
        /// A trade moves its security's last price, volume and history at once; the tape itself
        /// is filled when it is read.
        /// </summary>
        public void AddPrints(IEnumerable<PrintMessage> prints)
        {
            foreach (PrintMessage print in prints)
            {
                // The security's figures move only for a known ticker; every print goes to
                // PendingPrints either way.
                if (Securities.TryGetValue(print.Ticker, out Security security))
                {
                    security.Last = print.Price;
                    // Volume adds up over every print, from the login's ones onward.
                    security.Volume += print.Volume;
                    security.HistoryChart.AddTrade(print.Period, print.Tick, print.Price);
                }
                PendingPrints.Add(print);
            }
        }

        public void LoadTimeSalesTable()
        {
            foreach (PrintMessage print in PendingPrints)
            {
                // Rows.Add, not Upsert: a print ID already in the table throws a
                // ConstraintException.
                TimeSalesTable.Rows.Add(print.ID, print.Period, print.Tick, print.Ticker, print.Price, print.Volume);
            }
            // Cleared so each print is copied only once.
            PendingPrints.Clear();
        }

        public void UpdatePortfolio(IEnumerable<PositionMessage> positions, IEnumerable<LimitMessage> limits, decimal nlv)
        {
            foreach (PositionMessage position in positions)
            {
                // A ticker missing from the push keeps its old row.
                Upsert(PortfolioTable, position.Ticker, ("Ticker", position.Ticker), ("Position", position.Position), ("VWAP", position.VWAP), ("NLV", position.NLV), ("Unrealized", position.Unrealized), ("Realized", position.Realized));
            }
            foreach (LimitMessage limit in limits)
            {
                Upsert(TradingLimitTable, limit.Name, ("Name", limit.Name), ("Gross", limit.Gross), ("Net", limit.Net));
            }
            // NLV is replaced by the pushed figure, not summed from the rows.
            NLV = nlv;
        }

        public void UpdateAssets(IEnumerable<AssetMessage> assets, IEnumerable<AssetUpdateMessage> leases, IEnumerable<int> unleased, IEnumerable<AssetLogMessage> log)
        {
            foreach (AssetMessage asset in assets)
            {
                Upsert(AssetInfoTable, asset.Ticker, ("Ticker", asset.Ticker), ("Type", asset.Type), ("Description", asset.Description), ("TotalQuantity", asset.TotalQuantity), ("LeaseCount", asset.LeaseCount), ("LeasePrice", asset.LeasePrice), ("ConvertFrom", asset.ConvertFrom), ("ConvertTo", asset.ConvertTo), ("Containment", asset.Containment), ("TicksPerConversion", asset.TicksPerConversion), ("TicksPerLease", asset.TicksPerLease), ("StartPeriod", asset.StartPeriod), ("StopPeriod", asset.StopPeriod), ("IsHiddenAndExcluded", asset.IsHiddenAndExcluded));
            }
            foreach (AssetUpdateMessage lease in leases)
            {
                Upsert(AssetTable, lease.ID, ("ID", lease.ID), ("Ticker", lease.Ticker), ("StartLeasePeriod", lease.StartLeasePeriod), ("StartLeaseTick", lease.StartLeaseTick), ("NextLeasePeriod", lease.NextLeasePeriod), ("NextLeaseTick", lease.NextLeaseTick), ("ConvertFrom", lease.ConvertFrom), ("ConvertTo", lease.ConvertTo), ("ConvertFinishPeriod", lease.ConvertFinishPeriod), ("ConvertFinishTick", lease.ConvertFinishTick), ("ContainmentUsage", lease.ContainmentUsage));
            }
            foreach (int id in unleased)
            {
                // IDs of ended leases are marked for deletion, and ones not present are skipped.
                AssetTable.Rows.Find(id)?.Delete();
            }
            // Makes the deletions final, as in UpdateOrders.
            AssetTable.AcceptChanges();
            foreach (AssetLogMessage entry in log)
            {
                // A log entry with an ID already present overwrites that row.
                Upsert(AssetLogTable, entry.ID, ("ID", entry.ID), ("Period", entry.Period), ("Tick", entry.Tick), ("Ticker", entry.Ticker), ("Type", entry.Type), ("Price", entry.Price), ("ConvertFrom", entry.ConvertFrom), ("ConvertTo", entry.ConvertTo), ("ConvertFromPrice", entry.ConvertFromPrice), ("ConvertToPrice", entry.ConvertToPrice));
            }
        }

        public void UpdateAssessor(AssessorTrader[] traders, AssessorTraderGroup[] groups)
        {
            AssessorTraders = traders.ToList();
            // ToDictionary throws if two groups share a TraderGroupID.
            AssessorTraderGroups = groups.ToDictionary(g => g.TraderGroupID);
        }

        public void AddNews(NewsMessage news)
        {
            // News with an ID already present overwrites that item.
            Upsert(NewsTable, news.ID, ("ID", news.ID), ("Period", news.Period), ("Tick", news.Tick), ("Ticker", news.Ticker), ("Headline", news.Headline), ("Body", news.Body));
        }
    }
}
