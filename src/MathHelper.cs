namespace CALLANIX.Common
{
    static class MathHelper
    {
        /// <summary>
        /// The average price after fillvolume more at price, where filled was done at vwap.
        /// </summary>
        public static decimal CalculateVWAP(decimal vwap, decimal filled, decimal fillvolume, decimal price)
        {
            decimal total = filled + fillvolume;
            return total == decimal.Zero ? decimal.Zero : (vwap * filled + price * fillvolume) / total;
        }
    }
}
