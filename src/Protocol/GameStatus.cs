/*
 * The status in CurrentMessage; None, being zero, is the unset default.
 */
namespace CALLANIX
{
    public enum GameStatus
    {
        None,
        RUN,
        STOPPED
    }
}
