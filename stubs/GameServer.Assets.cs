// Part of the game-server stand-in (see GameServer.cs): the case's assets, their leases and
// conversions, and each trader's asset log.
//
// An asset with TicksPerLease 0 (ETF-style) is used without a lease: a use converts at once
// (and costs its LeasePrice, if any, per use). An asset with TicksPerLease above 0 is leased:
// the LeasePrice is charged at the lease and again at each next lease tick while the asset is
// active, and conversions on the lease finish TicksPerConversion ticks later. A conversion moves
// positions at the last prices (as a transfer: the from positions realize their P&L against
// their VWAP, the to positions are bought in at the last price); lease costs are realized
// losses on the asset's cost ticker (see AssetDefinition.CostTicker), so the portfolio's
// realized P&L and NLV carry them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CALLANIX.Common;

namespace Stubs
{
    public partial class GameServer
    {
        readonly List<AssetLease> AssetLeases = new List<AssetLease>();
        readonly Dictionary<string, List<AssetLogMessage>> AssetLogs = new Dictionary<string, List<AssetLogMessage>>();
        int NextLeaseID = 1;
        int NextAssetLogID = 1;
        bool AssetsPrepared;

        class AssetLease
        {
            public int ID;
            public string TraderID;
            public AssetDefinition Asset;
            public int StartPeriod;
            public int StartTick;
            public int NextPeriod;
            public int NextTick;
            // The conversion under way, if any, and the prices its from positions left at.
            public TickerWeight[] ConvertFrom;
            public TickerWeight[] ConvertTo;
            public TickerWeight[] ConvertFromPrice;
            public int? FinishPeriod;
            public int? FinishTick;
            public int? ContainmentUsage;
        }

        /// <summary>
        /// What one change pushes: assets to every session; leases, ended leases, log entries
        /// and the portfolio to their owner's sessions only.
        /// </summary>
        class AssetChanges
        {
            public readonly List<AssetDefinition> Assets = new List<AssetDefinition>();
            public readonly Dictionary<string, AssetOwnerChanges> Owners = new Dictionary<string, AssetOwnerChanges>();

            public AssetOwnerChanges Of(string traderId)
            {
                if (!Owners.TryGetValue(traderId, out AssetOwnerChanges owner))
                    Owners[traderId] = owner = new AssetOwnerChanges();
                return owner;
            }

            public void Lease(AssetLease lease)
            {
                Of(lease.TraderID).Leases[lease.ID] = lease;
            }
        }

        class AssetOwnerChanges
        {
            public readonly Dictionary<int, AssetLease> Leases = new Dictionary<int, AssetLease>();
            public readonly List<int> Unleased = new List<int>();
            public readonly List<AssetLogMessage> Log = new List<AssetLogMessage>();
            public bool Portfolio;
        }

        /// <summary>
        /// Once: lease counts start at zero, periods take their defaults, weights are never null.
        /// </summary>
        void PrepareAssets()
        {
            if (AssetsPrepared)
                return;
            AssetsPrepared = true;
            foreach (AssetDefinition asset in Case.Assets)
            {
                asset.LeaseCount = 0;
                if (asset.StartPeriod <= 0)
                    asset.StartPeriod = 1;
                if (asset.StopPeriod <= 0)
                    asset.StopPeriod = Case.Periods;
                asset.ConvertFrom = asset.ConvertFrom ?? new TickerWeight[0];
                asset.ConvertTo = asset.ConvertTo ?? new TickerWeight[0];
            }
        }

        partial void OnLoginAssets(GameServerSession session, LoginMessage login)
        {
            PrepareAssets();
            string traderId = session.Trader.TraderID;
            login.Assets = Case.Assets.Select(CopyAsset).ToList();
            login.Leases = AssetLeases.Where(l => l.TraderID == traderId).Select(LeaseMessage).ToList();
            login.AssetLog = AssetLogOf(traderId).ToList();
        }

        /// <summary>
        /// Conversions whose finish tick has come put their to positions in; leases whose next
        /// lease tick has come are charged for the next lease period.
        /// </summary>
        partial void OnTickAssets()
        {
            PrepareAssets();
            AssetChanges changes = new AssetChanges();
            foreach (AssetLease lease in AssetLeases.ToList())
            {
                if (lease.FinishPeriod.HasValue && Reached(lease.FinishPeriod.Value, lease.FinishTick.Value))
                    FinishConversion(lease, changes);
                while (AssetActive(lease.Asset) && Reached(lease.NextPeriod, lease.NextTick))
                {
                    (lease.NextPeriod, lease.NextTick) = AssetTicksLater(lease.NextPeriod, lease.NextTick, lease.Asset.TicksPerLease);
                    ChargeAsset(lease.TraderID, lease.Asset, changes);
                    changes.Lease(lease);
                }
            }
            PushAssetChanges(changes);
        }

        internal AssetUpdateMessage LeaseAsset(GameServerSession session, string ticker)
        {
            lock (SyncRoot)
            {
                PrepareAssets();
                string traderId = TradingTrader(session);
                AssetDefinition asset = ActiveAsset(ticker);
                if (asset.TicksPerLease <= 0)
                    throw new FaultException($"{ticker} is not leased: use it without a lease.");
                if (asset.LeaseCount >= asset.TotalQuantity)
                    throw new FaultException($"No {ticker} left to lease: all {asset.TotalQuantity} are leased.");

                int tick = CurrentMessage().SafeTick;
                AssetLease lease = new AssetLease
                {
                    ID = NextLeaseID++, TraderID = traderId, Asset = asset, StartPeriod = Period, StartTick = tick,
                    ContainmentUsage = asset.Containment != null ? 0 : (int?)null
                };
                (lease.NextPeriod, lease.NextTick) = AssetTicksLater(Period, tick, asset.TicksPerLease);
                AssetLeases.Add(lease);
                asset.LeaseCount++;

                AssetChanges changes = new AssetChanges();
                changes.Assets.Add(asset);
                ChargeAsset(traderId, asset, changes);
                changes.Lease(lease);
                PushAssetChanges(changes);
                return LeaseMessage(lease);
            }
        }

        /// <summary>
        /// A conversion without a lease, at once. No from: one unit of the asset's weights.
        /// </summary>
        internal AssetUpdateMessage UseAsset(GameServerSession session, string ticker, TickerWeight[] from)
        {
            lock (SyncRoot)
            {
                PrepareAssets();
                string traderId = TradingTrader(session);
                AssetDefinition asset = ActiveAsset(ticker);
                if (asset.TicksPerLease > 0)
                    throw new FaultException($"{ticker} is used on a lease: lease it, then convert on the lease.");

                decimal units = ConversionUnits(asset, from);
                TickerWeight[] convertFrom = ScaledWeights(asset.ConvertFrom, units);
                TickerWeight[] convertTo = ScaledWeights(asset.ConvertTo, units);
                CheckConversion(traderId, convertFrom, convertTo);

                AssetChanges changes = new AssetChanges();
                TickerWeight[] fromPrices = MoveAssetPositions(traderId, convertFrom, -1);
                TickerWeight[] toPrices = MoveAssetPositions(traderId, convertTo, 1);
                changes.Of(traderId).Portfolio = true;
                decimal? price = null;
                if (asset.LeasePrice != 0)
                {
                    ChargeRealized(traderId, asset);
                    price = asset.LeasePrice;
                }
                AddAssetLog(traderId, asset, AssetActionType.USE, price, convertFrom, convertTo, fromPrices, toPrices, changes);
                PushAssetChanges(changes);
                return new AssetUpdateMessage { ID = 0, Ticker = asset.Ticker, ConvertFrom = convertFrom, ConvertTo = convertTo };
            }
        }

        /// <summary>
        /// A conversion on the caller's lease: the from positions go now, the to positions come
        /// at the finish tick (at once if the asset's TicksPerConversion is 0).
        /// </summary>
        internal AssetUpdateMessage UseLeasedAsset(GameServerSession session, int id, TickerWeight[] from)
        {
            lock (SyncRoot)
            {
                PrepareAssets();
                string traderId = TradingTrader(session);
                AssetLease lease = LeaseOf(traderId, id);
                AssetDefinition asset = lease.Asset;
                if (!AssetActive(asset))
                    throw NotActive(asset);
                if (lease.FinishPeriod.HasValue)
                    throw new FaultException($"Lease {id} is converting until period {lease.FinishPeriod}, tick {lease.FinishTick}.");

                decimal units = ConversionUnits(asset, from);
                TickerWeight[] convertFrom = ScaledWeights(asset.ConvertFrom, units);
                TickerWeight[] convertTo = ScaledWeights(asset.ConvertTo, units);
                CheckConversion(traderId, convertFrom, convertTo);
                int tick = CurrentMessage().SafeTick;
                (int finishPeriod, int finishTick) = AssetTicksLater(Period, tick, Math.Max(asset.TicksPerConversion, 0));
                if (finishPeriod > Case.Periods)
                    throw new FaultException($"A conversion on lease {id} would finish after the case ends.");

                AssetChanges changes = new AssetChanges();
                lease.ConvertFrom = convertFrom;
                lease.ConvertTo = convertTo;
                lease.ConvertFromPrice = MoveAssetPositions(traderId, convertFrom, -1);
                changes.Of(traderId).Portfolio = true;
                AddAssetLog(traderId, asset, AssetActionType.USE, null, convertFrom, convertTo, lease.ConvertFromPrice, LastPricesOf(convertTo), changes);

                AssetUpdateMessage answer;
                if (asset.TicksPerConversion > 0)
                {
                    lease.FinishPeriod = finishPeriod;
                    lease.FinishTick = finishTick;
                    changes.Lease(lease);
                    answer = LeaseMessage(lease);
                }
                else
                {
                    answer = LeaseMessage(lease);
                    FinishConversion(lease, changes);
                }
                PushAssetChanges(changes);
                return answer;
            }
        }

        internal void UnleaseAsset(GameServerSession session, int id)
        {
            lock (SyncRoot)
            {
                PrepareAssets();
                string traderId = TradingTrader(session);
                AssetLease lease = LeaseOf(traderId, id);
                if (lease.FinishPeriod.HasValue)
                    throw new FaultException($"Lease {id} is converting until period {lease.FinishPeriod}, tick {lease.FinishTick}; it can be ended after that.");

                AssetLeases.Remove(lease);
                lease.Asset.LeaseCount--;

                AssetChanges changes = new AssetChanges();
                changes.Assets.Add(lease.Asset);
                changes.Of(traderId).Unleased.Add(id);
                AddAssetLog(traderId, lease.Asset, AssetActionType.UNLEASE, null, null, null, null, null, changes);
                PushAssetChanges(changes);
            }
        }

        void FinishConversion(AssetLease lease, AssetChanges changes)
        {
            TickerWeight[] toPrices = MoveAssetPositions(lease.TraderID, lease.ConvertTo, 1);
            AddAssetLog(lease.TraderID, lease.Asset, AssetActionType.CONVERSION_FINISHED, null, lease.ConvertFrom, lease.ConvertTo, lease.ConvertFromPrice, toPrices, changes);
            lease.ConvertFrom = null;
            lease.ConvertTo = null;
            lease.ConvertFromPrice = null;
            lease.FinishPeriod = null;
            lease.FinishTick = null;
            changes.Lease(lease);
            changes.Of(lease.TraderID).Portfolio = true;
        }

        /// <summary>
        /// A lease period's cost: a realized loss and a LEASE entry with the price.
        /// </summary>
        void ChargeAsset(string traderId, AssetDefinition asset, AssetChanges changes)
        {
            ChargeRealized(traderId, asset);
            if (asset.LeasePrice != 0)
                changes.Of(traderId).Portfolio = true;
            AddAssetLog(traderId, asset, AssetActionType.LEASE, asset.LeasePrice, null, null, null, null, changes);
        }

        void ChargeRealized(string traderId, AssetDefinition asset)
        {
            string costTicker = CostTickerOf(asset);
            if (costTicker != null && asset.LeasePrice != 0)
                HoldingOf(traderId, costTicker).Realized -= asset.LeasePrice;
        }

        string CostTickerOf(AssetDefinition asset)
        {
            foreach (string ticker in new[] { asset.CostTicker }.Concat(asset.ConvertFrom.Select(w => w.Ticker)))
            {
                if (!string.IsNullOrEmpty(ticker) && Case.Securities.Any(s => s.Ticker == ticker))
                    return ticker;
            }
            return Case.Securities.FirstOrDefault()?.Ticker;
        }

        /// <summary>
        /// An asset the caller may lease or use now; the hidden-and-excluded ones are unknown.
        /// </summary>
        AssetDefinition ActiveAsset(string ticker)
        {
            AssetDefinition asset = Case.Assets.FirstOrDefault(a => a.Ticker == ticker && !a.IsHiddenAndExcluded);
            if (asset == null)
                throw new FaultException($"Unknown asset {ticker}.");
            if (!AssetActive(asset))
                throw NotActive(asset);
            return asset;
        }

        bool AssetActive(AssetDefinition asset)
        {
            return asset.StartPeriod <= Period && Period <= asset.StopPeriod;
        }

        static FaultException NotActive(AssetDefinition asset)
        {
            return new FaultException($"{asset.Ticker} is not active: it is active in periods {asset.StartPeriod} to {asset.StopPeriod}.");
        }

        AssetLease LeaseOf(string traderId, int id)
        {
            AssetLease lease = AssetLeases.FirstOrDefault(l => l.ID == id && l.TraderID == traderId);
            if (lease == null)
                throw new FaultException($"Invalid lease id {id}.");
            return lease;
        }

        /// <summary>
        /// The number of units that from asks for: each quantity over its ticker's weight in the
        /// asset's ConvertFrom, whole and the same for every ticker given; nothing given: one.
        /// Tickers of ConvertFrom that are not given go by that number too.
        /// </summary>
        static decimal ConversionUnits(AssetDefinition asset, TickerWeight[] from)
        {
            if (asset.ConvertFrom.Length == 0 || asset.ConvertTo.Length == 0)
                throw new FaultException($"{asset.Ticker} does not convert.");
            if (from == null || from.Length == 0)
                return 1;

            decimal? units = null;
            HashSet<string> seen = new HashSet<string>();
            foreach (TickerWeight given in from)
            {
                if (given == null || string.IsNullOrEmpty(given.Ticker))
                    throw new FaultException("A ticker to convert from is missing.");
                if (!seen.Add(given.Ticker))
                    throw new FaultException($"{given.Ticker} is given more than once.");
                TickerWeight weight = asset.ConvertFrom.FirstOrDefault(w => w.Ticker == given.Ticker);
                if (weight == null || weight.Weight <= 0)
                    throw new FaultException($"{asset.Ticker} does not convert from {given.Ticker}; it converts from {DescribeWeights(asset.ConvertFrom)}.");
                if (given.Weight <= 0)
                    throw new FaultException($"The quantity of {given.Ticker} must be above zero.");

                decimal each = given.Weight / weight.Weight;
                if (each != decimal.Truncate(each))
                    throw new FaultException($"The quantity of {given.Ticker} ({given.Weight}) is not a whole multiple of {weight.Weight}, its weight in {asset.Ticker}.");
                if (units.HasValue && units.Value != each)
                    throw new FaultException($"The quantities ask for different numbers of {asset.Ticker} conversions ({units.Value} and {each}); one converts {DescribeWeights(asset.ConvertFrom)}.");
                units = each;
            }
            return units.Value;
        }

        static TickerWeight[] ScaledWeights(TickerWeight[] weights, decimal units)
        {
            // Dividing by 1.0…0 drops the trailing zeros that the product may carry.
            return weights.Select(w => new TickerWeight(w.Ticker, w.Weight * units / 1.000000000000000000000000000000000m)).ToArray();
        }

        static string DescribeWeights(TickerWeight[] weights)
        {
            return string.Join(" + ", weights.Select(w => $"{w.Weight} {w.Ticker}"));
        }

        /// <summary>
        /// Every ticker is a security of the case, and the trader holds what it converts from.
        /// </summary>
        void CheckConversion(string traderId, TickerWeight[] convertFrom, TickerWeight[] convertTo)
        {
            foreach (TickerWeight w in convertFrom.Concat(convertTo))
            {
                if (!Case.Securities.Any(s => s.Ticker == w.Ticker))
                    throw new FaultException($"Unknown ticker {w.Ticker}.");
            }
            foreach (TickerWeight w in convertFrom)
            {
                decimal held = HoldingOf(traderId, w.Ticker).Position;
                if (held < w.Weight)
                    throw new FaultException($"Not enough {w.Ticker} to convert: {w.Weight} needed, {held} held.");
            }
        }

        /// <summary>
        /// Moves the positions by the quantities (sign -1: out, 1: in) at the last prices, as
        /// trades; answers those prices.
        /// </summary>
        TickerWeight[] MoveAssetPositions(string traderId, TickerWeight[] quantities, int sign)
        {
            TickerWeight[] prices = LastPricesOf(quantities);
            foreach (TickerWeight w in quantities)
            {
                Trade(traderId, Case.Securities.First(s => s.Ticker == w.Ticker), sign * w.Weight, LastPrices[w.Ticker]);
            }
            return prices;
        }

        TickerWeight[] LastPricesOf(TickerWeight[] quantities)
        {
            return quantities.Select(w => new TickerWeight(w.Ticker, LastPrices[w.Ticker])).ToArray();
        }

        /// <summary>
        /// The period and tick a number of ticks after the given one, rolling into the next
        /// periods.
        /// </summary>
        (int Period, int Tick) AssetTicksLater(int period, int tick, int ticks)
        {
            int total = (period - 1) * Case.TicksPerPeriod + tick + ticks;
            return ((total - 1) / Case.TicksPerPeriod + 1, (total - 1) % Case.TicksPerPeriod + 1);
        }

        List<AssetLogMessage> AssetLogOf(string traderId)
        {
            if (!AssetLogs.TryGetValue(traderId, out List<AssetLogMessage> log))
                AssetLogs[traderId] = log = new List<AssetLogMessage>();
            return log;
        }

        void AddAssetLog(string traderId, AssetDefinition asset, AssetActionType type, decimal? price,
            TickerWeight[] convertFrom, TickerWeight[] convertTo, TickerWeight[] convertFromPrice, TickerWeight[] convertToPrice, AssetChanges changes)
        {
            AssetLogMessage entry = new AssetLogMessage
            {
                ID = NextAssetLogID++, Period = Period, Tick = CurrentMessage().SafeTick, Ticker = asset.Ticker, Type = type, Price = price,
                ConvertFrom = convertFrom, ConvertTo = convertTo, ConvertFromPrice = convertFromPrice, ConvertToPrice = convertToPrice
            };
            AssetLogOf(traderId).Add(entry);
            changes.Of(traderId).Log.Add(entry);
        }

        void PushAssetChanges(AssetChanges changes)
        {
            // An ended lease is pushed as ended only.
            foreach (AssetOwnerChanges owner in changes.Owners.Values)
            {
                foreach (int id in owner.Unleased)
                {
                    owner.Leases.Remove(id);
                }
            }

            AssetMessage[] assets = changes.Assets.Distinct().Select(CopyAsset).ToArray();
            foreach (GameServerSession session in Sessions)
            {
                changes.Owners.TryGetValue(session.Trader.TraderID, out AssetOwnerChanges owner);
                if (assets.Length == 0 && (owner == null || (owner.Leases.Count == 0 && owner.Unleased.Count == 0 && owner.Log.Count == 0)))
                    continue;
                session.Callback.UpdateAssets(
                    assets,
                    owner?.Leases.Values.OrderBy(l => l.ID).Select(LeaseMessage).ToArray() ?? new AssetUpdateMessage[0],
                    owner?.Unleased.ToArray() ?? new int[0],
                    owner?.Log.ToArray() ?? new AssetLogMessage[0]);
            }
            PushPortfolio(changes.Owners.Where(o => o.Value.Portfolio).Select(o => o.Key));
        }

        static AssetMessage CopyAsset(AssetDefinition a)
        {
            return new AssetMessage
            {
                Ticker = a.Ticker, Type = a.Type, Description = a.Description, TotalQuantity = a.TotalQuantity, LeaseCount = a.LeaseCount,
                LeasePrice = a.LeasePrice, ConvertFrom = a.ConvertFrom.ToArray(), ConvertTo = a.ConvertTo.ToArray(), Containment = a.Containment,
                TicksPerConversion = a.TicksPerConversion, TicksPerLease = a.TicksPerLease, StartPeriod = a.StartPeriod, StopPeriod = a.StopPeriod,
                IsHiddenAndExcluded = a.IsHiddenAndExcluded
            };
        }

        static AssetUpdateMessage LeaseMessage(AssetLease l)
        {
            return new AssetUpdateMessage
            {
                ID = l.ID, Ticker = l.Asset.Ticker, StartLeasePeriod = l.StartPeriod, StartLeaseTick = l.StartTick,
                NextLeasePeriod = l.NextPeriod, NextLeaseTick = l.NextTick, ConvertFrom = l.ConvertFrom, ConvertTo = l.ConvertTo,
                ConvertFinishPeriod = l.FinishPeriod, ConvertFinishTick = l.FinishTick, ContainmentUsage = l.ContainmentUsage
            };
        }
    }
}
