namespace CALLANIX.Common
{
    /// <summary>
    /// A lease of an asset as it stands after a lease or use.
    /// </summary>
    public class AssetUpdateMessage
    {
        public int ID;
        public string Ticker;
        public int? StartLeasePeriod;
        public int? StartLeaseTick;
        public int? NextLeasePeriod;
        public int? NextLeaseTick;
        public TickerWeight[] ConvertFrom;
        public TickerWeight[] ConvertTo;
        public int? ConvertFinishPeriod;
        public int? ConvertFinishTick;
        public int? ContainmentUsage;
    }
}
