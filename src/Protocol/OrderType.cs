/*
 * Names two kinds of order, market and limit, as plain enum values.
 */
namespace CALLANIX.Common
{
    public enum OrderType
    {
        MARKET,
        LIMIT
    }
}
