namespace CALLANIX.Common
{
    /// <summary>
    /// A trade on the tape (time and sales).
    /// </summary>
    public class PrintMessage
    {
        public long ID;
        public int Period;
        public int Tick;
        public string Ticker;
        public decimal Price;
        public decimal Volume;
    }
}
