/*
 * Lists the three states an order can be in: open, transacted or cancelled.
 */
namespace CALLANIX.Common
{
    public enum OrderStatus
    {
        OPEN,
        TRANSACTED,
        CANCELLED
    }
}
