// Part of the game-server stand-in (see GameServer.cs): what assessors see. The case's traders
// get their starting positions, every tick each group's P&L and trading-limit history grows by a
// point and fines accrue for limits exceeded, and assessors receive all of it; everyone learns
// who is connected.
using System;
using System.Collections.Generic;
using System.Linq;
using CALLANIX;
using CALLANIX.Common;
using CALLANIX.Protocol;

namespace Stubs
{
    public partial class GameServer
    {
        bool StartingPositionsGiven;
        // By trader group: P&L series by key ("" overall, expression labels, tickers) and
        // trading-limit series by risk type name.
        readonly Dictionary<string, Dictionary<string, PNLSeries>> GroupPNL = new Dictionary<string, Dictionary<string, PNLSeries>>();
        readonly Dictionary<string, Dictionary<string, List<TradingLimitPoint>>> GroupLimits = new Dictionary<string, Dictionary<string, List<TradingLimitPoint>>>();
        readonly Dictionary<string, Fines> TraderFines = new Dictionary<string, Fines>();

        /// <summary>
        /// One P&L series: a point per tick (null where there is none) and the running mean and
        /// spread of its per-tick changes for the Sharpe ratio. Points are never changed once
        /// added, so copies of the list can share them.
        /// </summary>
        class PNLSeries
        {
            public readonly List<PNLPoint> Data = new List<PNLPoint>();
            double Last;
            int Count;
            double Mean;
            double M2;

            public PNLPoint Add(double pnl)
            {
                // Welford's running variance over the changes; P&L is 0 before the first tick.
                double change = pnl - Last;
                Last = pnl;
                Count++;
                double delta = change - Mean;
                Mean += delta / Count;
                M2 += delta * (change - Mean);
                double sd = Count > 1 ? Math.Sqrt(M2 / (Count - 1)) : 0;
                return new PNLPoint { PNL = pnl, SharpeRatio = sd > 1e-9 ? Mean / sd : 0 };
            }
        }

        class Fines
        {
            public decimal Gross;
            public decimal Net;
            public int GrossCount;
            public int NetCount;
            public decimal Volume;
        }

        partial void OnLoginAssessor(GameServerSession session, LoginMessage login)
        {
            if (!StartingPositionsGiven)
            {
                GiveStartingPositions();
                // The login was answered with the holdings from before.
                PositionMessage[] positions = PositionsOf(session.Trader.TraderID);
                login.Positions = positions.ToList();
                login.Limits = LimitsOf(positions).ToList();
                login.NLV = positions.Sum(p => p.Realized + p.Unrealized);
            }

            login.PNLExpressions = Case.PNLExpressions
                .Select(e => new PNLExpression { Label = e.Label, Tickers = (e.Tickers ?? new string[0]).ToArray() })
                .ToList();
            string[] connected = ConnectedTraders();
            login.ConnectedTraders = connected.ToList();
            // The one logging in has the list in its answer; a push to it now would arrive
            // before its login has been applied.
            foreach (GameServerSession other in Sessions.Where(s => s != session))
            {
                other.Callback.UpdateConnectedTraders(connected.ToArray());
            }
        }

        /// <summary>
        /// Each trader of the case holds its starting positions as bought (or sold) at the
        /// security's StartPrice; entries for an unknown trader or ticker are left out.
        /// </summary>
        void GiveStartingPositions()
        {
            StartingPositionsGiven = true;
            foreach (TraderDetailDefinition detail in Case.TraderDetails)
            {
                if (!Case.Traders.Any(t => t.TraderID == detail.TraderID))
                    continue;
                foreach (StartingPositionDefinition start in detail.Positions ?? new List<StartingPositionDefinition>())
                {
                    SecurityDefinition security = Case.Securities.FirstOrDefault(s => s.Ticker == start.Ticker);
                    if (security != null && start.Position != 0)
                        Trade(detail.TraderID, security, start.Position, security.StartPrice);
                }
            }
        }

        /// <summary>
        /// The traders the case marks connected and those of every logged-in session, in the
        /// case's order.
        /// </summary>
        string[] ConnectedTraders()
        {
            return Case.Traders
                .Where(t => DetailOf(t.TraderID)?.Connected == true || Sessions.Any(s => s.Trader.TraderID == t.TraderID))
                .Select(t => t.TraderID)
                .ToArray();
        }

        TraderDetailDefinition DetailOf(string traderId)
        {
            return Case.TraderDetails.FirstOrDefault(d => d.TraderID == traderId);
        }

        string GroupOf(string traderId)
        {
            string group = DetailOf(traderId)?.TraderGroupID;
            return string.IsNullOrEmpty(group) ? traderId : group;
        }

        partial void OnTickAssessor()
        {
            int index = (Period - 1) * Case.TicksPerPeriod + Tick - 1;
            List<TraderMessage> traders = Case.Traders.Where(t => t.ClientType == ClientType.Trader).ToList();
            List<AssessorTrader> assessorTraders = new List<AssessorTrader>();
            // Per group, in the order its first trader comes: P&L by key and limits by risk type.
            List<string> groupIds = new List<string>();
            Dictionary<string, Dictionary<string, double>> groupPNL = new Dictionary<string, Dictionary<string, double>>();
            Dictionary<string, Dictionary<string, TradingLimitPoint>> groupLimits = new Dictionary<string, Dictionary<string, TradingLimitPoint>>();

            foreach (TraderMessage trader in traders)
            {
                PositionMessage[] positions = PositionsOf(trader.TraderID);
                LimitMessage[] limits = LimitsOf(positions);
                Fines fines = AccrueFines(trader.TraderID, limits);
                string groupId = GroupOf(trader.TraderID);

                if (!groupPNL.TryGetValue(groupId, out Dictionary<string, double> pnl))
                {
                    groupIds.Add(groupId);
                    groupPNL[groupId] = pnl = new Dictionary<string, double> { [""] = 0 };
                    foreach (PNLExpression expression in Case.PNLExpressions)
                        pnl[expression.Label] = 0;
                    foreach (SecurityDefinition security in Case.Securities)
                        pnl[security.Ticker] = 0;
                    groupLimits[groupId] = Case.RiskTypes.ToDictionary(r => r.Name, r => new TradingLimitPoint());
                }

                Dictionary<string, double> tickerPNL = positions.ToDictionary(p => p.Ticker, p => (double)(p.Realized + p.Unrealized));
                double total = tickerPNL.Values.Sum();
                pnl[""] += total;
                foreach (PNLExpression expression in Case.PNLExpressions)
                    pnl[expression.Label] += (expression.Tickers ?? new string[0]).Distinct().Sum(t => tickerPNL.TryGetValue(t, out double v) ? v : 0);
                foreach (KeyValuePair<string, double> each in tickerPNL)
                    pnl[each.Key] += each.Value;
                foreach (LimitMessage limit in limits)
                {
                    groupLimits[groupId][limit.Name].Gross += (double)limit.Gross;
                    groupLimits[groupId][limit.Name].Net += (double)limit.Net;
                }

                assessorTraders.Add(new AssessorTrader
                {
                    TraderID = trader.TraderID, TraderGroupID = groupId, FirstName = trader.FirstName, LastName = trader.LastName,
                    PNL = total,
                    Portfolio = positions.Select(p => new PortfolioItem { Ticker = p.Ticker, Position = p.Position }).ToList(),
                    TotalGrossFines = fines.Gross, TotalNetFines = fines.Net, TotalRiskFines = fines.Gross + fines.Net,
                    TotalGrossFinesCount = fines.GrossCount, TotalNetFinesCount = fines.NetCount,
                    TotalRiskFineVolume = (int)Math.Round(fines.Volume)
                });
            }

            // Append this tick's point to every series of every group.
            foreach (string groupId in groupIds)
            {
                if (!GroupPNL.TryGetValue(groupId, out Dictionary<string, PNLSeries> pnlSeries))
                    GroupPNL[groupId] = pnlSeries = new Dictionary<string, PNLSeries>();
                foreach (KeyValuePair<string, double> each in groupPNL[groupId])
                {
                    if (!pnlSeries.TryGetValue(each.Key, out PNLSeries series))
                        pnlSeries[each.Key] = series = new PNLSeries();
                    SetPoint(series.Data, index, series.Add(each.Value));
                }

                if (!GroupLimits.TryGetValue(groupId, out Dictionary<string, List<TradingLimitPoint>> limitSeries))
                    GroupLimits[groupId] = limitSeries = new Dictionary<string, List<TradingLimitPoint>>();
                foreach (KeyValuePair<string, TradingLimitPoint> each in groupLimits[groupId])
                {
                    if (!limitSeries.TryGetValue(each.Key, out List<TradingLimitPoint> series))
                        limitSeries[each.Key] = series = new List<TradingLimitPoint>();
                    SetPoint(series, index, each.Value);
                }
            }

            List<GameServerSession> assessors = Sessions.Where(s => s.Trader.ClientType == ClientType.Assessor).ToList();
            if (assessors.Count == 0)
                return;

            // Each assessor gets its own copies: the server keeps adding to its lists.
            foreach (GameServerSession session in assessors)
            {
                AssessorTraderGroup[] groups = groupIds.Select(CopyGroup).ToArray();
                AssessorTrader[] copies = assessorTraders.Select(CopyTrader).ToArray();
                session.Callback.UpdateAssessor(copies, groups);
            }
        }

        /// <summary>
        /// Adds this tick's fines for every risk type whose gross or net limit the trader's
        /// exposure is above: the risk type's fine times the excess. Only when the case
        /// enforces trading limits.
        /// </summary>
        Fines AccrueFines(string traderId, LimitMessage[] limits)
        {
            if (!TraderFines.TryGetValue(traderId, out Fines fines))
                TraderFines[traderId] = fines = new Fines();
            if (!Case.IsEnforceTradingLimits)
                return fines;

            foreach (LimitMessage limit in limits)
            {
                RiskType risk = Case.RiskTypes.First(r => r.Name == limit.Name);
                decimal grossExcess = limit.Gross - risk.GrossRiskLimit;
                if (grossExcess > 0)
                {
                    fines.Gross += Math.Round(risk.GrossRiskFine * grossExcess, 2);
                    fines.GrossCount++;
                    fines.Volume += grossExcess;
                }
                decimal netExcess = Math.Abs(limit.Net) - risk.NetRiskLimit;
                if (netExcess > 0)
                {
                    fines.Net += Math.Round(risk.NetRiskFine * netExcess, 2);
                    fines.NetCount++;
                    fines.Volume += netExcess;
                }
            }
            return fines;
        }

        static void SetPoint<T>(List<T> data, int index, T point) where T : class
        {
            while (data.Count <= index)
                data.Add(null);
            data[index] = point;
        }

        AssessorTraderGroup CopyGroup(string groupId)
        {
            AssessorTraderGroup group = new AssessorTraderGroup { TraderGroupID = groupId };
            foreach (KeyValuePair<string, PNLSeries> each in GroupPNL[groupId])
                group.PNLCharts[each.Key] = new TimeSeries<PNLPoint> { Data = new List<PNLPoint>(each.Value.Data) };
            foreach (KeyValuePair<string, List<TradingLimitPoint>> each in GroupLimits[groupId])
                group.TradingLimitCharts[each.Key] = new TimeSeries<TradingLimitPoint> { Data = new List<TradingLimitPoint>(each.Value) };
            return group;
        }

        static AssessorTrader CopyTrader(AssessorTrader t)
        {
            return new AssessorTrader
            {
                TraderID = t.TraderID, TraderGroupID = t.TraderGroupID, FirstName = t.FirstName, LastName = t.LastName, PNL = t.PNL,
                Portfolio = t.Portfolio.Select(p => new PortfolioItem { Ticker = p.Ticker, Position = p.Position }).ToList(),
                TotalGrossFines = t.TotalGrossFines, TotalNetFines = t.TotalNetFines, TotalRiskFines = t.TotalRiskFines,
                TotalGrossFinesCount = t.TotalGrossFinesCount, TotalNetFinesCount = t.TotalNetFinesCount,
                TotalRiskFineVolume = t.TotalRiskFineVolume
            };
        }
    }
}
