namespace CALLANIX.Protocol
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One point per tick of the case, from its first; null where there is none.
    /// </summary>
    public class TimeSeries<T> where T : class
    {
        public List<T> Data = new List<T>();

        public T GetLastPoint()
        {
            return Data.LastOrDefault(point => point != null);
        }
    }
}
