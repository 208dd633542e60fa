namespace CALLANIX
{
    using System.Collections.Generic;
    using System.Linq;
    using CALLANIX.Common;

    class GameState
    {
        public GeneralMessage General;
        public CurrentMessage Current;
        public TraderMessage Trader;
        public List<CaseFileParameter> CaseFiles;
        public List<string> CustomCaseFiles;
        public List<string> AdHocCaseFiles;
        public List<CaseFileParameter> HelpFiles;

        public GameState(LoginMessage login)
        {
            General = login.General;
            Current = login.Current;
            Trader = login.Trader;
            CaseFiles = login.CaseFiles;
            CustomCaseFiles = login.CustomCaseFiles;
            AdHocCaseFiles = login.AdHocCaseFiles;
            HelpFiles = login.HelpFiles;
        }

        public bool HasCaseFiles
        {
            get { return CaseFiles.Count > 0 || CustomCaseFiles.Count > 0 || AdHocCaseFiles.Any(f => !string.IsNullOrEmpty(f)); }
        }
    }
}
