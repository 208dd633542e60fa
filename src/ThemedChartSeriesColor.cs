namespace CALLANIX
{
    /// <summary>
    /// NONE leaves a series on the chart's palette; PRIMARY gives it the scheme's foreground.
    /// </summary>
    public enum ThemedChartSeriesColor
    {
        NONE,
        PRIMARY
    }
}
