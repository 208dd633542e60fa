namespace CALLANIX.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// The case's state for one trader, as answered at login and pushed on a reset.
    /// </summary>
    public class LoginMessage
    {
        public GeneralMessage General;
        public CurrentMessage Current;
        public TraderMessage Trader;
        public List<CaseFileParameter> CaseFiles = new List<CaseFileParameter>();
        public List<string> CustomCaseFiles = new List<string>();
        public List<string> AdHocCaseFiles = new List<string>();
        public List<CaseFileParameter> HelpFiles = new List<CaseFileParameter>();
    }
}
