// Part of the game-server stand-in (see GameServer.cs): what the case file says about assets.
using System.Collections.Generic;
using CALLANIX.Common;

namespace Stubs
{
    public partial class CaseDefinition
    {
        /// <summary>
        /// The case's assets: ETF-style ones are used without a lease (TicksPerLease 0), the
        /// others are leased (TicksPerLease above 0) and converted on the lease.
        /// </summary>
        public List<AssetDefinition> Assets = new List<AssetDefinition>();
    }

    /// <summary>
    /// An asset as the case sets it. LeaseCount is the server's to keep (the file's is ignored).
    /// StartPeriod defaults to 1 and StopPeriod (0 or left out) to the case's last period.
    /// </summary>
    public class AssetDefinition : AssetMessage
    {
        /// <summary>
        /// The security whose realized P&amp;L carries the asset's lease costs; left out: the first
        /// ticker of ConvertFrom, else the case's first security.
        /// </summary>
        public string CostTicker;
    }
}
