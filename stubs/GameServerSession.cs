// Part of the game-server stand-in (see GameServer.cs): one client's channel.
using System;
using System.Linq;
using System.ServiceModel;
using CALLANIX.Common;

namespace Stubs
{
    public partial class GameServerSession : IClientService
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

        public OrderMessage AddOrder2(string ticker, decimal volume, OrderType type, decimal price)
        {
            LoggedIn();
            return Server.AddOrder(this, ticker, volume, type, price);
        }

        public int[] CancelOrder2(Tuple<string, int[]>[] tickerids)
        {
            LoggedIn();
            tickerids = tickerids ?? new Tuple<string, int[]>[0];
            return Server.CancelOrders(this, o => tickerids.Any(t => t.Item1 == o.Ticker && t.Item2 != null && t.Item2.Contains(o.ID)));
        }

        public int[] CancelAllLimitOrders2()
        {
            LoggedIn();
            return Server.CancelOrders(this, o => o.Type == OrderType.LIMIT);
        }

        public void BidOnTender(int id, bool isaccept, decimal bid)
        {
            LoggedIn();
            Server.BidOnTender(this, id, isaccept, bid);
        }

        internal void LoggedIn()
        {
            if (Trader == null)
                throw new FaultException("Not logged in.");
        }
    }
}
