namespace CALLANIX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A security's price history, one point per tick; a tick without trades keeps the price
    /// before it.
    /// </summary>
    class HistoryChart
    {
        readonly decimal StartPrice;
        readonly Dictionary<int, Dictionary<int, HistoryPoint>> Periods = new Dictionary<int, Dictionary<int, HistoryPoint>>();

        public HistoryChart(decimal startprice)
        {
            StartPrice = startprice;
        }

        public void AddTrade(int period, int tick, decimal price)
        {
            if (!Periods.TryGetValue(period, out var ticks))
                Periods[period] = ticks = new Dictionary<int, HistoryPoint>();

            if (ticks.TryGetValue(tick, out var point))
            {
                point.High = Math.Max(point.High, price);
                point.Low = Math.Min(point.Low, price);
                point.Close = price;
            }
            else
            {
                ticks[tick] = new HistoryPoint { Open = price, High = price, Low = price, Close = price };
            }
        }

        /// <summary>
        /// The last limit ticks of period up to the current tick (the whole period once it is
        /// over), oldest first; firsttick is the tick of the first point.
        /// </summary>
        public List<HistoryPoint> GetDataTrailing(int period, int limit, out int firsttick)
        {
            int lasttick = period < Game.State.Current.Period ? Game.State.General.TicksPerPeriod : period == Game.State.Current.Period ? Game.State.Current.Tick : 0;
            firsttick = Math.Max(1, lasttick - limit + 1);

            decimal close = Periods.Where(p => p.Key < period && p.Value.Count > 0).OrderBy(p => p.Key)
                .Select(p => p.Value[p.Value.Keys.Max()].Close).DefaultIfEmpty(StartPrice).Last();
            Periods.TryGetValue(period, out var ticks);

            var points = new List<HistoryPoint>();
            for (int tick = 1; tick <= lasttick; tick++)
            {
                if (ticks == null || !ticks.TryGetValue(tick, out var point))
                    point = new HistoryPoint { Open = close, High = close, Low = close, Close = close };
                close = point.Close;

                if (tick >= firsttick)
                    points.Add(point);
            }
            return points;
        }
    }
}
