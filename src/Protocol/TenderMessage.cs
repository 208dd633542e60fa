namespace CALLANIX.Common
{
    /// <summary>
    /// A tender offer: Price is the fixed bid, or 0 where the trader names the price; Volume is
    /// signed as for orders.
    /// </summary>
    public class TenderMessage
    {
        public int ID;
        public int ExpireTick;
        public string Ticker;
        public string Caption;
        public decimal Price;
        public decimal Volume;
    }
}
