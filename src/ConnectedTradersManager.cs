/*
 * Keeps the set of connected trader IDs and raises an event for each change. Reset empties the
 * set, raises Cleared and applies a full list; Update compares a full list with the set, removing
 * the absent IDs and then adding the new ones.
 */
namespace CALLANIX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The traders whose clients are connected, as the server last told.
    /// </summary>
    static class ConnectedTradersManager
    {
        public static HashSet<string> ConnectedTradingClients = new HashSet<string>();

        public static event Action Cleared = delegate { };
        public static event Action<string> TradingClientAdded = delegate { };
        public static event Action<string> TradingClientRemoved = delegate { };

        /// <summary>
        /// Starts the list afresh, as at login.
        /// </summary>
        public static void Reset(IEnumerable<string> traderIds)
        {
            ConnectedTradingClients.Clear();
            Cleared();
            Update(traderIds);
        }

        public static void Update(IEnumerable<string> traderIds)
        {
            // Duplicate IDs in the list collapse into one entry.
            var connected = new HashSet<string>(traderIds);
            // ToArray takes a snapshot, since the set changes inside the loop; removals are raised
            // before additions.
            foreach (string traderId in ConnectedTradingClients.Except(connected).ToArray())
            {
                ConnectedTradingClients.Remove(traderId);
                TradingClientRemoved(traderId);
            }
            foreach (string traderId in connected.Except(ConnectedTradingClients).ToArray())
            {
                ConnectedTradingClients.Add(traderId);
                TradingClientAdded(traderId);
            }
        }
    }
}
