// Part of the game-server stand-in (see GameServer.cs): a session's asset and lease requests.
using CALLANIX.Common;

namespace Stubs
{
    public partial class GameServerSession
    {
        public AssetUpdateMessage LeaseAsset2(string ticker)
        {
            LoggedIn();
            return Server.LeaseAsset(this, ticker);
        }

        public AssetUpdateMessage UseAsset2(string ticker, TickerWeight[] from)
        {
            LoggedIn();
            return Server.UseAsset(this, ticker, from);
        }

        public AssetUpdateMessage UseLeasedAsset2(int id, TickerWeight[] from)
        {
            LoggedIn();
            return Server.UseLeasedAsset(this, id, from);
        }

        public void UnleaseAsset(int id)
        {
            LoggedIn();
            Server.UnleaseAsset(this, id);
        }
    }
}
