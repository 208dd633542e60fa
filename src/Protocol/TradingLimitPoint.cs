/*
 * One reading of gross and net trading limits, held as doubles.
 */
namespace CALLANIX.Protocol
{
    public class TradingLimitPoint
    {
        public double Gross;
        public double Net;
    }
}
