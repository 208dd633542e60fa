/*
 * Holds a security's parameters as public fields with defaults; fields without an initializer
 * start at 0 or null, and Type starts as STOCK, the enum's first value.
 */
namespace CALLANIX.Common
{
    /// <summary>
    /// A security's fixed parameters, as the case sets them.
    /// </summary>
    public class SecurityParameters
    {
        public string Ticker;
        public SecurityType Type;
        public string Description;
        public string Currency;
        public decimal UnitMultiplier = 1;
        public string DisplayUnit;
        /// <summary>
        /// An empty array rather than null, so it can be looped over without a check when no risk
        /// types are set.
        /// </summary>
        public TickerWeight[] RiskTypes = new TickerWeight[0];
        public decimal InterestRate;
        public bool IsTradeable = true;
        public bool IsShortAllowed = true;
        public int StartPeriod = 1;
        /// <summary>
        /// Together with StartPeriod 1, a security left at its defaults has no period bounds set.
        /// </summary>
        public int StopPeriod = int.MaxValue;
        public decimal StartPrice;
        public decimal MinPrice;
        public decimal MaxPrice;
        /// <summary>
        /// Two unless set, while VolumeDecimals starts at 0.
        /// </summary>
        public int QuotedDecimals = 2;
        public int VolumeDecimals;
        public decimal TradingFee;
        public decimal LimitOrderRebate;
        public decimal MinTradeSize;
        public decimal MaxTradeSize;
        public string RequiredTicker;
        public string UnderlyingTickers;
        public decimal BondCoupon;
        public int InterestPaymentsPerPeriod;
        public string BaseSecurity;
        public string FixingTicker;
        public int ExecutionDelayMilliseconds;
        public string InterestRateTicker;
        public decimal OTCPriceRange;
        /// <summary>
        /// API orders a second for this security; zero or less takes the general limit.
        /// </summary>
        public int APIOrdersPerSecond;
    }
}
