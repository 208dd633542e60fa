namespace CALLANIX.Common
{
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
    }
}
