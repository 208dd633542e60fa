/*
 * One P&L reading paired with its Sharpe ratio, both held as doubles.
 */
namespace CALLANIX.Protocol
{
    public class PNLPoint
    {
        public double PNL;
        public double SharpeRatio;
    }
}
