// Part of the game-server stand-in (see GameServer.cs, GameServer.Voice.cs): a session's
// voice-chat requests.
using CALLANIX.Common;

namespace Stubs
{
    public partial class GameServerSession
    {
        public void InitiateCallRequest(string callee)
        {
            LoggedIn();
            Server.InitiateCallRequest(this, callee);
        }

        public void CancelCallRequest(string callee)
        {
            LoggedIn();
            Server.CancelCallRequest(this, callee);
        }

        public void AcceptCallRequest(string caller)
        {
            LoggedIn();
            Server.AcceptCallRequest(this, caller, false);
        }

        public void AcceptCallRequest2(string caller, bool holdExistingCallsAndRequests)
        {
            LoggedIn();
            Server.AcceptCallRequest(this, caller, holdExistingCallsAndRequests);
        }

        public void RejectCallRequest(string caller)
        {
            LoggedIn();
            Server.RejectCallRequest(this, caller);
        }

        public void DisconnectCall()
        {
            LoggedIn();
            Server.DisconnectCall(this);
        }

        public void SetEavesdropping(bool iseavesdropping, string traderid)
        {
            LoggedIn();
            Server.SetEavesdropping(this, iseavesdropping, traderid);
        }
    }
}
