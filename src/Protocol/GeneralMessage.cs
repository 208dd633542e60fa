namespace CALLANIX.Common
{
    /// <summary>
    /// The case's fixed parameters.
    /// </summary>
    public class GeneralMessage
    {
        public string SimulationName;
        public int TicksPerPeriod;
        public int Periods;
        public bool IsAPIEnabled;
        /// <summary>
        /// API orders a second over all securities; zero or less disables API orders.
        /// </summary>
        public int APIOrdersPerSecond;
        public bool IsEnforceTradingLimits;
        public bool IsVoiceChatEnabled;
    }
}
