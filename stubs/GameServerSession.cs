// Part of the game-server stand-in (see GameServer.cs): one client's channel.
using System.ServiceModel;
using CALLANIX.Common;

namespace Stubs
{
    public class GameServerSession : IClientService
    {
        readonly GameServer Server;
        public readonly IClientServiceCallback Callback;
        public TraderMessage Trader;

        public GameServerSession(GameServer server, IClientServiceCallback callback)
        {
            Server = server;
            Callback = callback;
        }

        public LoginMessage Login(string traderId)
        {
            return Server.Login(this, traderId);
        }

        public byte[] GetCustomCaseFile(int index)
        {
            LoggedIn();
            return Server.GetCustomCaseFile(index);
        }

        public byte[] GetAdHocCaseFile(int index)
        {
            LoggedIn();
            return Server.GetAdHocCaseFile(index);
        }

        void LoggedIn()
        {
            if (Trader == null)
                throw new FaultException("Not logged in.");
        }
    }
}
