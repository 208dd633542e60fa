namespace CALLANIX.Common
{
    using System.ServiceModel;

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
    }
}
