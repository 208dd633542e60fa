/*
 * A named risk type with separate gross and net limits and fines, all decimal.
 */
namespace CALLANIX.Common
{
    public class RiskType
    {
        public string Name;
        public decimal GrossRiskLimit;
        public decimal NetRiskLimit;
        public decimal GrossRiskFine;
        public decimal NetRiskFine;
    }
}
