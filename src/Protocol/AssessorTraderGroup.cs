namespace CALLANIX.Protocol
{
    /// <summary>
    /// A group of traders that share their P&L, as assessors see it. PNLCharts holds the overall
    /// P&L under "", then one per P&L expression label and one per ticker; TradingLimitCharts one
    /// per risk type.
    /// </summary>
    public class AssessorTraderGroup
    {
        public string TraderGroupID;
        public TimeSeriesDictionary<PNLPoint> PNLCharts = new TimeSeriesDictionary<PNLPoint>();
        public TimeSeriesDictionary<TradingLimitPoint> TradingLimitCharts = new TimeSeriesDictionary<TradingLimitPoint>();
    }
}
