namespace CALLANIX.Common
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// What the client asks of the game server. A refused request throws FaultException.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IClientServiceCallback))]
    public interface IClientService
    {
        /// <summary>
        /// Logs in as traderId and answers the case's state.
        /// </summary>
        [OperationContract]
        LoginMessage Login(string traderId);

        [OperationContract]
        byte[] GetCustomCaseFile(int index);

        [OperationContract]
        byte[] GetAdHocCaseFile(int index);

        /// <summary>
        /// volume is signed: above zero buys, below zero sells. A market order fills at the
        /// book's best prices and drops what is left; a limit order rests at price.
        /// </summary>
        [OperationContract]
        OrderMessage AddOrder2(string ticker, decimal volume, OrderType type, decimal price);

        /// <summary>
        /// Cancels the caller's open orders among the ids given per ticker; answers the ids
        /// cancelled.
        /// </summary>
        [OperationContract]
        int[] CancelOrder2(Tuple<string, int[]>[] tickerids);

        [OperationContract]
        int[] CancelAllLimitOrders2();

        [OperationContract]
        void BidOnTender(int id, bool isaccept, decimal bid);

        [OperationContract]
        AssetUpdateMessage LeaseAsset2(string ticker);

        [OperationContract]
        AssetUpdateMessage UseAsset2(string ticker, TickerWeight[] from);

        [OperationContract]
        AssetUpdateMessage UseLeasedAsset2(int id, TickerWeight[] from);

        [OperationContract]
        void UnleaseAsset(int id);

        [OperationContract]
        void InitiateCallRequest(string callee);

        [OperationContract]
        void CancelCallRequest(string callee);

        [OperationContract]
        void AcceptCallRequest(string caller);

        /// <summary>
        /// Accepts the call; with holdExistingCallsAndRequests the caller joins, and the calls
        /// and requests already there are held.
        /// </summary>
        [OperationContract]
        void AcceptCallRequest2(string caller, bool holdExistingCallsAndRequests);

        [OperationContract]
        void RejectCallRequest(string caller);

        [OperationContract]
        void DisconnectCall();

        /// <summary>
        /// An assessor listens to traderid's calls, or stops listening.
        /// </summary>
        [OperationContract]
        void SetEavesdropping(bool iseavesdropping, string traderid);
    }
}
