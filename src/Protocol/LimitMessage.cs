namespace CALLANIX.Common
{
    /// <summary>
    /// The trader's gross and net exposure under one risk type.
    /// </summary>
    public class LimitMessage
    {
        public string Name;
        public decimal Gross;
        public decimal Net;
    }
}
