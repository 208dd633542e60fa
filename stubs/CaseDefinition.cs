// Part of the game-server stand-in (see GameServer.cs): the JSON case file that it loads.
using System.Collections.Generic;
using CALLANIX;
using CALLANIX.Common;

namespace Stubs
{
    public partial class CaseDefinition
    {
        public string Name;
        public int TicksPerPeriod;
        public int Periods;
        /// <summary>
        /// Milliseconds a tick lasts.
        /// </summary>
        public int TickLength = 1000;
        public bool IsAPIEnabled;
        public int APIOrdersPerSecond;
        public bool IsEnforceTradingLimits;
        public List<TraderMessage> Traders = new List<TraderMessage>();
        public List<CaseFileParameter> CaseFiles = new List<CaseFileParameter>();
        public List<CaseFileDefinition> CustomCaseFiles = new List<CaseFileDefinition>();
        public List<CaseFileDefinition> AdHocCaseFiles = new List<CaseFileDefinition>();
        public List<CaseFileParameter> HelpFiles = new List<CaseFileParameter>();
        public List<SecurityDefinition> Securities = new List<SecurityDefinition>();
        public List<RiskType> RiskTypes = new List<RiskType>();
        /// <summary>
        /// Released at their Period and Tick; the server numbers them in file order.
        /// </summary>
        public List<NewsMessage> News = new List<NewsMessage>();
        public List<TenderDefinition> Tenders = new List<TenderDefinition>();
    }

    /// <summary>
    /// A file the server hands out: File is its path, relative to the case file. An ad-hoc file
    /// is released at its Period and Tick.
    /// </summary>
    public class CaseFileDefinition
    {
        public string Name;
        public string File;
        public int Period = 1;
        public int Tick;
    }

    /// <summary>
    /// A security with the limit orders that other traders have resting in its book at the start.
    /// </summary>
    public class SecurityDefinition : SecurityParameters
    {
        public List<BookOrderDefinition> Book = new List<BookOrderDefinition>();
    }

    /// <summary>
    /// Volume is signed as for orders.
    /// </summary>
    public class BookOrderDefinition
    {
        public string TraderID;
        public decimal Volume;
        public decimal Price;
    }

    /// <summary>
    /// A tender offered to every trader at its Period and Tick, open until ExpireTick of that
    /// period; the server numbers them in file order.
    /// </summary>
    public class TenderDefinition : TenderMessage
    {
        public int Period = 1;
        public int Tick;
    }
}
