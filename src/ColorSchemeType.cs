namespace CALLANIX
{
    /// <summary>
    /// The colour schemes, in the order of their saved setting values.
    /// </summary>
    public enum ColorSchemeType
    {
        DEFAULT_LIGHT,
        HIGH_CONTRAST_LIGHT,
        PROTANOPIA_LIGHT,
        DEFAULT_DARK
    }
}
