namespace CALLANIX.Protocol
{
    using System.Collections.Generic;

    /// <summary>
    /// Time series by name; a name without one gives null.
    /// </summary>
    public class TimeSeriesDictionary<T> : Dictionary<string, TimeSeries<T>> where T : class
    {
        public new TimeSeries<T> this[string key]
        {
            get { return TryGetValue(key, out var series) ? series : null; }
            set { base[key] = value; }
        }
    }
}
