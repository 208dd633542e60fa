namespace CALLANIX
{
    /// <summary>
    /// A security's prices over one tick.
    /// </summary>
    class HistoryPoint
    {
        public decimal Open;
        public decimal High;
        public decimal Low;
        public decimal Close;
    }
}
