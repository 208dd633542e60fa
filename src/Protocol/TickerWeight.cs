namespace CALLANIX.Common
{
    /// <summary>
    /// A ticker and a quantity, multiplier or price that goes with it.
    /// </summary>
    public class TickerWeight
    {
        public string Ticker;
        public decimal Weight;

        public TickerWeight(string ticker, decimal weight)
        {
            Ticker = ticker;
            Weight = weight;
        }
    }
}
