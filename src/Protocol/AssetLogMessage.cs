namespace CALLANIX.Common
{
    /// <summary>
    /// One lease or use of an asset; the prices are those of the tickers converted, where known.
    /// </summary>
    public class AssetLogMessage
    {
        public int ID;
        public int Period;
        public int Tick;
        public string Ticker;
        public AssetActionType Type;
        public decimal? Price;
        public TickerWeight[] ConvertFrom;
        public TickerWeight[] ConvertTo;
        public TickerWeight[] ConvertFromPrice;
        public TickerWeight[] ConvertToPrice;
    }
}
