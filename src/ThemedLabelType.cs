/*
 * Five label styles: default, price up or down, highlight up or down.
 */
namespace CALLANIX
{
    public enum ThemedLabelType
    {
        DEFAULT,
        PRICE_UP,
        PRICE_DOWN,
        HIGHLIGHT_UP,
        HIGHLIGHT_DOWN
    }
}
