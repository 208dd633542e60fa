namespace CALLANIX.Common
{
    /// <summary>
    /// The trader's holding of one security; VWAP is the average price of the position.
    /// </summary>
    public class PositionMessage
    {
        public string Ticker;
        public decimal Position;
        public decimal VWAP;
        public decimal Realized;
        public decimal Unrealized;
        public decimal NLV;
    }
}
