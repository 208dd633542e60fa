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
    }
}
