/*
 * Styles a ThemedButton takes through ThemeType: default, price up, price down, danger.
 */
namespace CALLANIX
{
    public enum ThemedButtonType
    {
        DEFAULT,
        PRICE_UP,
        PRICE_DOWN,
        DANGER
    }
}
