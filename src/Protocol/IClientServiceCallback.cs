namespace CALLANIX.Common
{
    using System.ServiceModel;
    using CALLANIX.Protocol;

    /// <summary>
    /// What the game server pushes to a logged-in client.
    /// </summary>
    public interface IClientServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void UpdateStatus(CurrentMessage current);

        [OperationContract(IsOneWay = true)]
        void AddAdHocCaseFile(string name);

        /// <summary>
        /// Orders that were added, filled or cancelled: an OPEN one stands in the book, the others
        /// have left it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateOrders(OrderMessage[] orders);

        [OperationContract(IsOneWay = true)]
        void AddPrints(PrintMessage[] prints);

        [OperationContract(IsOneWay = true)]
        void UpdatePortfolio(PositionMessage[] positions, LimitMessage[] limits, decimal nlv);

        [OperationContract(IsOneWay = true)]
        void AddNews(NewsMessage news);

        [OperationContract(IsOneWay = true)]
        void AddTender(TenderMessage tender);

        /// <summary>
        /// The tender was answered or expired.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CloseTender(int id);

        /// <summary>
        /// Assets whose lease count changed, leases made or changed, the ids of leases ended,
        /// and new asset log entries.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateAssets(AssetMessage[] assets, AssetUpdateMessage[] leases, int[] unleased, AssetLogMessage[] log);

        /// <summary>
        /// To assessors: every trader of the case and every trader group, as they stand.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateAssessor(AssessorTrader[] traders, AssessorTraderGroup[] groups);

        /// <summary>
        /// The traders whose clients are connected now.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateConnectedTraders(string[] traderIds);

        [OperationContract(IsOneWay = true)]
        void UpdateVoiceChatState(VoiceChatState state);

        [OperationContract(IsOneWay = true)]
        void UpdateAssessorVoiceChatState(AssessorVoiceChatState state);

        /// <summary>
        /// The callee rejected this trader's call request.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CallRequestRejected(string traderId);
    }
}
