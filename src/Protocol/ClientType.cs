/*
 * The two roles a client can have: trader or assessor.
 */
namespace CALLANIX
{
    public enum ClientType
    {
        Trader,
        Assessor
    }
}
