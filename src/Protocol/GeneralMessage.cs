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
    }
}
