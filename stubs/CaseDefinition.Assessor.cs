// Part of the game-server stand-in (see GameServer.cs): what the case file says for assessors.
using System.Collections.Generic;
using CALLANIX.Protocol;

namespace Stubs
{
    public partial class CaseDefinition
    {
        /// <summary>
        /// P&L the case follows besides the overall one, each over its tickers.
        /// </summary>
        public List<PNLExpression> PNLExpressions = new List<PNLExpression>();

        /// <summary>
        /// Per trader of Traders: group, whether its client counts as connected without logging
        /// in, and the positions it holds at the start. A trader without an entry is a group of
        /// its own, not connected until it logs in, and starts flat.
        /// </summary>
        public List<TraderDetailDefinition> TraderDetails = new List<TraderDetailDefinition>();
    }

    public class TraderDetailDefinition
    {
        public string TraderID;
        public string TraderGroupID;
        public bool Connected;
        /// <summary>
        /// Signed positions given at the start, as bought (or sold) at the security's StartPrice.
        /// </summary>
        public List<StartingPositionDefinition> Positions = new List<StartingPositionDefinition>();
    }

    public class StartingPositionDefinition
    {
        public string Ticker;
        public decimal Position;
    }
}
