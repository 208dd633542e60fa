namespace CALLANIX.Protocol
{
    /// <summary>
    /// A P&L the case follows besides the overall one: that of the tickers listed.
    /// </summary>
    public class PNLExpression
    {
        public string Label;
        public string[] Tickers;
    }
}
