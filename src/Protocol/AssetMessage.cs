namespace CALLANIX.Common
{
    /// <summary>
    /// An asset of the case: what it converts from and to (with weights), and how it is leased.
    /// </summary>
    public class AssetMessage
    {
        public string Ticker;
        public AssetType Type;
        public string Description;
        public int TotalQuantity;
        public int LeaseCount;
        public decimal LeasePrice;
        public TickerWeight[] ConvertFrom;
        public TickerWeight[] ConvertTo;
        public TickerWeight Containment;
        public int TicksPerConversion;
        public int TicksPerLease;
        public int StartPeriod;
        public int StopPeriod;
        public bool IsHiddenAndExcluded;
    }
}
