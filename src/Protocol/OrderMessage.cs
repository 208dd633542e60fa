namespace CALLANIX.Common
{
    /// <summary>
    /// An order as it stands: Volume is signed (buy above zero, sell below), VolumeTransacted is
    /// the part filled, at VWAP.
    /// </summary>
    public class OrderMessage
    {
        public int ID;
        public int Period;
        public int Tick;
        public string TraderID;
        public string Ticker;
        public OrderType Type;
        public decimal Volume;
        public decimal VolumeTransacted;
        public decimal? Price;
        public decimal VWAP;
        public OrderStatus Status;
    }
}
