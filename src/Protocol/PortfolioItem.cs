/*
 * A ticker paired with the size of its position, held as a decimal.
 */
namespace CALLANIX.Protocol
{
    public class PortfolioItem
    {
        public string Ticker;
        public decimal Position;
    }
}
