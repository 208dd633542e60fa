namespace CALLANIX.Common
{
    using System;

    /// <summary>
    /// Where the case's clock stands.
    /// </summary>
    public class CurrentMessage
    {
        public int Period;
        public int Tick;
        public GameStatus Status;

        /// <summary>
        /// The tick to stamp new records with: never before the first tick.
        /// </summary>
        public int SafeTick
        {
            get { return Math.Max(Tick, 1); }
        }
    }
}
