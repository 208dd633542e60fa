/*
 * A single window kind, DefaultWindow, is its only value.
 */
namespace CALLANIX
{
    public enum WindowType
    {
        DefaultWindow
    }
}
