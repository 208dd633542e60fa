/*
 * Turns ticker-weight pairs into arrays of anonymous objects, so a JSON serializer names each
 * Weight either quantity or price.
 */
namespace CALLANIX.Common
{
    using System.Linq;

    /// <summary>
    /// Shapes for the REST API's JSON.
    /// </summary>
    static class Json
    {
        public static object SerializeToTickerWeightArrayWithQuantity(TickerWeight[] tickerweights)
        {
            // ToArray evaluates the query at once, not on each serialization.
            return tickerweights.Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }).ToArray();
        }

        public static object SerializeToTickerWeightArrayWithPrice(TickerWeight[] tickerweights)
        {
            return tickerweights.Select(tw => new { ticker = tw.Ticker, price = tw.Weight }).ToArray();
        }
    }
}
