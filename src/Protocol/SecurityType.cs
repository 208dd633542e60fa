/*
 * Five classes of security, from stock to currency, as plain enum values.
 */
namespace CALLANIX.Common
{
    public enum SecurityType
    {
        STOCK,
        INDEX,
        BOND,
        FUTURE,
        CURRENCY
    }
}
