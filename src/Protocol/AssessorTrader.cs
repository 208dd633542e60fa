namespace CALLANIX.Protocol
{
    using System.Collections.Generic;

    /// <summary>
    /// A trader as assessors see it: positions, P&L and the
    /// fines for exceeding trading limits.
    /// </summary>
    public class AssessorTrader
    {
        public string TraderID;
        public string TraderGroupID;
        public string FirstName;
        public string LastName;
        public double PNL;
        public List<PortfolioItem> Portfolio = new List<PortfolioItem>();
        public decimal TotalGrossFines;
        public decimal TotalNetFines;
        public decimal TotalRiskFines;
        public int TotalGrossFinesCount;
        public int TotalNetFinesCount;
        public int TotalRiskFineVolume;
    }
}
