namespace CALLANIX
{
    using System.Data;
    using System.Linq;
    using CALLANIX.Common;

    /// <summary>
    /// A security as the client sees it: its parameters, its book and its trades.
    /// </summary>
    class Security
    {
        public SecurityParameters Parameters;
        public decimal Last;
        public decimal Volume;
        /// <summary>
        /// Open buy orders, best (highest) price first, then oldest first.
        /// </summary>
        public UpdateableDataView BidView;
        /// <summary>
        /// Open sell orders, best (lowest) price first, then oldest first.
        /// </summary>
        public UpdateableDataView AskView;
        /// <summary>
        /// Trades, oldest first.
        /// </summary>
        public DataView TimeAndSalesView;
        public HistoryChart HistoryChart;

        public Security(SecurityParameters parameters, DataTable ordertable, DataTable timesalestable)
        {
            Parameters = parameters;
            Last = parameters.StartPrice;
            string ticker = "Ticker = '" + parameters.Ticker.DataTableStringEscape() + "'";
            BidView = new UpdateableDataView(ordertable, ticker + " AND Volume > 0", "Price DESC, ID ASC");
            AskView = new UpdateableDataView(ordertable, ticker + " AND Volume < 0", "Price ASC, ID ASC");
            TimeAndSalesView = new DataView(timesalestable, ticker, "ID ASC", DataViewRowState.CurrentRows);
            HistoryChart = new HistoryChart(parameters.StartPrice);
        }

        public decimal Bid => BestPrice(BidView);
        public decimal BidSize => SizeAt(BidView);
        public decimal Ask => BestPrice(AskView);
        public decimal AskSize => SizeAt(AskView);

        static decimal BestPrice(DataView view)
        {
            return view.Count > 0 ? (decimal)view[0]["Price"] : decimal.Zero;
        }

        /// <summary>
        /// What stands at the view's best price.
        /// </summary>
        static decimal SizeAt(DataView view)
        {
            decimal best = BestPrice(view);
            return view.Cast<DataRowView>().TakeWhile(r => (decimal)r["Price"] == best).Sum(r => (decimal)r["VolumeRemaining"]);
        }
    }
}
