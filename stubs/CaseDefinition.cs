// Part of the game-server stand-in (see GameServer.cs): the JSON case file that it loads.
using System.Collections.Generic;
using CALLANIX;
using CALLANIX.Common;

namespace Stubs
{
    public class CaseDefinition
    {
        public string Name;
        public int TicksPerPeriod;
        public int Periods;
        /// <summary>
        /// Milliseconds a tick lasts.
        /// </summary>
        public int TickLength = 1000;
        public List<TraderMessage> Traders = new List<TraderMessage>();
        public List<CaseFileParameter> CaseFiles = new List<CaseFileParameter>();
        public List<CaseFileDefinition> CustomCaseFiles = new List<CaseFileDefinition>();
        public List<CaseFileDefinition> AdHocCaseFiles = new List<CaseFileDefinition>();
        public List<CaseFileParameter> HelpFiles = new List<CaseFileParameter>();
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
}
