namespace CALLANIX.Common
{
    using System.Collections.Generic;
    using CALLANIX.Protocol;

    /// <summary>
    /// The case's state for one trader, as answered at login.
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
        public List<SecurityParameters> Securities = new List<SecurityParameters>();
        public List<RiskType> RiskTypes = new List<RiskType>();
        /// <summary>
        /// Every open order of the book, and the trader's own orders that have ended.
        /// </summary>
        public List<OrderMessage> Orders = new List<OrderMessage>();
        public List<PrintMessage> Prints = new List<PrintMessage>();
        public List<PositionMessage> Positions = new List<PositionMessage>();
        public List<LimitMessage> Limits = new List<LimitMessage>();
        public decimal NLV;
        public List<NewsMessage> News = new List<NewsMessage>();
        public List<TenderMessage> Tenders = new List<TenderMessage>();
        public List<AssetMessage> Assets = new List<AssetMessage>();
        public List<AssetUpdateMessage> Leases = new List<AssetUpdateMessage>();
        public List<AssetLogMessage> AssetLog = new List<AssetLogMessage>();
        public List<PNLExpression> PNLExpressions = new List<PNLExpression>();
        /// <summary>
        /// The traders whose clients are connected.
        /// </summary>
        public List<string> ConnectedTraders = new List<string>();
    }
}
