// Stand-in for the case's game server, which cannot be had here. It runs in the client's
// process: it loads a JSON case file, runs the case's tick clock and pushes updates to each
// connected client through the callback contract. A refused request throws FaultException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using CALLANIX;
using CALLANIX.Common;
using Newtonsoft.Json;

namespace Stubs
{
    public partial class GameServer
    {
        public readonly CaseDefinition Case;
        readonly string CaseFolder;
        readonly List<GameServerSession> Sessions = new List<GameServerSession>();
        readonly object SyncRoot = new object();
        Timer Clock;

        public int Period = 1;
        public int Tick;
        public GameStatus Status = GameStatus.None;

        // Every order ever placed (the book is the OPEN ones), the tape, each security's last
        // price, each trader's holdings by ticker, and the tenders each trader has answered.
        readonly List<OrderMessage> Orders = new List<OrderMessage>();
        readonly List<PrintMessage> Prints = new List<PrintMessage>();
        readonly Dictionary<string, decimal> LastPrices = new Dictionary<string, decimal>();
        readonly Dictionary<string, Dictionary<string, Holding>> Holdings = new Dictionary<string, Dictionary<string, Holding>>();
        readonly Dictionary<string, HashSet<int>> AnsweredTenders = new Dictionary<string, HashSet<int>>();
        readonly HashSet<int> ExpiredTenders = new HashSet<int>();
        int NextOrderID = 1;
        long NextPrintID = 1;

        class Holding
        {
            public decimal Position;
            public decimal VWAP;
            public decimal Realized;
        }

        public GameServer(string caseFile)
        {
            Case = JsonConvert.DeserializeObject<CaseDefinition>(File.ReadAllText(caseFile));
            CaseFolder = Path.GetDirectoryName(Path.GetFullPath(caseFile));

            for (int i = 0; i < Case.News.Count; i++)
            {
                Case.News[i].ID = i + 1;
            }
            for (int i = 0; i < Case.Tenders.Count; i++)
            {
                Case.Tenders[i].ID = i + 1;
            }
            foreach (SecurityDefinition security in Case.Securities)
            {
                LastPrices[security.Ticker] = security.StartPrice;
                foreach (BookOrderDefinition book in security.Book)
                {
                    Orders.Add(new OrderMessage
                    {
                        ID = NextOrderID++, Period = Period, Tick = 1, TraderID = book.TraderID, Ticker = security.Ticker,
                        Type = OrderType.LIMIT, Volume = book.Volume, Price = book.Price, Status = OrderStatus.OPEN
                    });
                }
            }
        }

        /// <summary>
        /// Opens a channel for one client; its pushes go to callback.
        /// </summary>
        public IClientService Connect(IClientServiceCallback callback)
        {
            return new GameServerSession(this, callback);
        }

        /// <summary>
        /// The case starts with the first login.
        /// </summary>
        internal LoginMessage Login(GameServerSession session, string traderId)
        {
            lock (SyncRoot)
            {
                TraderMessage trader = Case.Traders.FirstOrDefault(t => t.TraderID == traderId);
                if (trader == null)
                    throw new FaultException($"Unknown trader ID {traderId}.");

                session.Trader = trader;
                Sessions.Add(session);
                if (Status == GameStatus.None)
                {
                    Status = GameStatus.RUN;
                    Clock = new Timer(state => NextTick(), null, Case.TickLength, Case.TickLength);
                }

                PositionMessage[] positions = PositionsOf(traderId);
                LoginMessage login = new LoginMessage
                {
                    General = new GeneralMessage
                    {
                        SimulationName = Case.Name, TicksPerPeriod = Case.TicksPerPeriod, Periods = Case.Periods,
                        IsAPIEnabled = Case.IsAPIEnabled, APIOrdersPerSecond = Case.APIOrdersPerSecond,
                        IsEnforceTradingLimits = Case.IsEnforceTradingLimits
                    },
                    Current = CurrentMessage(),
                    Trader = trader,
                    CaseFiles = Case.CaseFiles,
                    CustomCaseFiles = Case.CustomCaseFiles.Select(f => f.Name).ToList(),
                    AdHocCaseFiles = ReleasedAdHocCaseFiles().Select(f => f.Name).ToList(),
                    HelpFiles = Case.HelpFiles,
                    Securities = Case.Securities.ToList<SecurityParameters>(),
                    RiskTypes = Case.RiskTypes,
                    Orders = Orders.Where(o => o.Status == OrderStatus.OPEN || o.TraderID == traderId).Select(Copy).ToList(),
                    Prints = Prints.ToList(),
                    Positions = positions.ToList(),
                    Limits = LimitsOf(positions).ToList(),
                    NLV = positions.Sum(p => p.Realized + p.Unrealized),
                    News = Case.News.Where(n => Reached(n.Period, n.Tick)).ToList(),
                    Tenders = trader.ClientType == ClientType.Trader ? LiveTenders(traderId).ToList<TenderMessage>() : new List<TenderMessage>()
                };
                OnLoginAssets(session, login);
                OnLoginAssessor(session, login);
                OnLoginVoice(session, login);
                return login;
            }
        }

        // Each part of the server (GameServer.Assets.cs, .Assessor.cs, .Voice.cs) fills in its
        // share of a login and of each tick, under SyncRoot.
        partial void OnLoginAssets(GameServerSession session, LoginMessage login);
        partial void OnLoginAssessor(GameServerSession session, LoginMessage login);
        partial void OnLoginVoice(GameServerSession session, LoginMessage login);
        partial void OnTickAssets();
        partial void OnTickAssessor();
        partial void OnTickVoice();

        bool Reached(int period, int tick)
        {
            return period < Period || (period == Period && tick <= Tick);
        }

        CurrentMessage CurrentMessage()
        {
            return new CurrentMessage { Period = Period, Tick = Tick, Status = Status };
        }

        IEnumerable<CaseFileDefinition> ReleasedAdHocCaseFiles()
        {
            return Case.AdHocCaseFiles
                .Where(f => f.Period < Period || (f.Period == Period && f.Tick <= Tick))
                .OrderBy(f => f.Period).ThenBy(f => f.Tick);
        }

        void NextTick()
        {
            lock (SyncRoot)
            {
                if (Status != GameStatus.RUN)
                    return;

                if (Tick < Case.TicksPerPeriod)
                {
                    Tick++;
                }
                else if (Period < Case.Periods)
                {
                    Period++;
                    Tick = 1;
                }
                else
                {
                    Status = GameStatus.STOPPED;
                    Clock.Dispose();
                }

                CurrentMessage current = CurrentMessage();
                foreach (GameServerSession session in Sessions)
                {
                    session.Callback.UpdateStatus(current);
                }

                if (Status != GameStatus.RUN)
                    return;

                foreach (CaseFileDefinition file in Case.AdHocCaseFiles.Where(f => f.Period == Period && f.Tick == Tick))
                {
                    foreach (GameServerSession session in Sessions)
                    {
                        session.Callback.AddAdHocCaseFile(file.Name);
                    }
                }
                foreach (NewsMessage news in Case.News.Where(n => n.Period == Period && n.Tick == Tick))
                {
                    foreach (GameServerSession session in Sessions)
                    {
                        session.Callback.AddNews(news);
                    }
                }
                foreach (TenderDefinition tender in Case.Tenders)
                {
                    if (tender.Period == Period && tender.Tick == Tick)
                    {
                        foreach (GameServerSession session in TraderSessions())
                        {
                            session.Callback.AddTender(tender);
                        }
                    }
                    else if (Expired(tender) && ExpiredTenders.Add(tender.ID))
                    {
                        foreach (GameServerSession session in TraderSessions().Where(s => !Answered(s.Trader.TraderID).Contains(tender.ID)))
                        {
                            session.Callback.CloseTender(tender.ID);
                        }
                    }
                }
                // Last prices may have moved.
                PushPortfolio(TraderSessions().Select(s => s.Trader.TraderID));
                OnTickAssets();
                OnTickAssessor();
                OnTickVoice();
            }
        }

        IEnumerable<GameServerSession> TraderSessions()
        {
            return Sessions.Where(s => s.Trader.ClientType == ClientType.Trader);
        }

        internal byte[] GetCustomCaseFile(int index)
        {
            return ReadCaseFile(Case.CustomCaseFiles, index);
        }

        internal byte[] GetAdHocCaseFile(int index)
        {
            lock (SyncRoot)
            {
                return ReadCaseFile(ReleasedAdHocCaseFiles().ToList(), index);
            }
        }

        byte[] ReadCaseFile(List<CaseFileDefinition> files, int index)
        {
            if (index < 0 || index >= files.Count)
                throw new FaultException($"Invalid case file index {index}.");

            try
            {
                return File.ReadAllBytes(Path.Combine(CaseFolder, files[index].File));
            }
            catch (IOException e)
            {
                throw new FaultException($"Case file {files[index].Name} cannot be read: {e.Message}");
            }
        }

        internal OrderMessage AddOrder(GameServerSession session, string ticker, decimal volume, OrderType type, decimal price)
        {
            lock (SyncRoot)
            {
                string traderId = TradingTrader(session);
                SecurityDefinition security = TradingSecurity(ticker);
                if (volume == 0)
                    throw new FaultException("The order volume must not be zero.");
                if (security.MaxTradeSize > 0 && Math.Abs(volume) > security.MaxTradeSize)
                    throw new FaultException($"The order volume exceeds the maximum trade size of {security.MaxTradeSize} for {ticker}.");
                if (type == OrderType.LIMIT && price <= 0)
                    throw new FaultException("The limit price must be above zero.");
                CheckShortSale(security, traderId, volume);

                OrderMessage order = new OrderMessage
                {
                    ID = NextOrderID++, Period = Period, Tick = CurrentMessage().SafeTick, TraderID = traderId, Ticker = ticker,
                    Type = type, Volume = volume, Price = type == OrderType.LIMIT ? price : (decimal?)null, Status = OrderStatus.OPEN
                };
                int side = Math.Sign(volume);
                List<OrderMessage> opposite = Orders
                    .Where(o => o.Status == OrderStatus.OPEN && o.Ticker == ticker && Math.Sign(o.Volume) == -side)
                    .Where(o => type == OrderType.MARKET || (side > 0 ? o.Price <= price : o.Price >= price))
                    .OrderBy(o => o.Price * side).ThenBy(o => o.ID).ToList();
                Orders.Add(order);

                List<OrderMessage> changed = new List<OrderMessage> { order };
                List<PrintMessage> prints = new List<PrintMessage>();
                HashSet<string> traders = new HashSet<string> { traderId };
                foreach (OrderMessage resting in opposite)
                {
                    decimal fill = Math.Min(Math.Abs(order.Volume) - order.VolumeTransacted, Math.Abs(resting.Volume) - resting.VolumeTransacted);
                    if (fill <= 0)
                        break;

                    decimal fillPrice = resting.Price.Value;
                    Fill(order, fill, fillPrice);
                    Fill(resting, fill, fillPrice);
                    Trade(traderId, security, fill * side, fillPrice);
                    Trade(resting.TraderID, security, -fill * side, fillPrice);
                    LastPrices[ticker] = fillPrice;
                    prints.Add(new PrintMessage { ID = NextPrintID++, Period = Period, Tick = order.Tick, Ticker = ticker, Price = fillPrice, Volume = fill });
                    changed.Add(resting);
                    traders.Add(resting.TraderID);
                }
                // A market order's unfilled rest is dropped.
                if (type == OrderType.MARKET)
                    order.Status = OrderStatus.TRANSACTED;
                Prints.AddRange(prints);

                OrderMessage[] update = changed.Select(Copy).ToArray();
                foreach (GameServerSession each in Sessions)
                {
                    each.Callback.UpdateOrders(update);
                    if (prints.Count > 0)
                        each.Callback.AddPrints(prints.ToArray());
                }
                if (prints.Count > 0)
                    PushPortfolio(traders);
                return Copy(order);
            }
        }

        /// <summary>
        /// Cancels the caller's open orders that match; others' orders are left alone.
        /// </summary>
        internal int[] CancelOrders(GameServerSession session, Func<OrderMessage, bool> match)
        {
            lock (SyncRoot)
            {
                string traderId = TradingTrader(session);
                List<OrderMessage> cancelled = Orders.Where(o => o.Status == OrderStatus.OPEN && o.TraderID == traderId && match(o)).ToList();
                foreach (OrderMessage order in cancelled)
                {
                    order.Status = OrderStatus.CANCELLED;
                }
                if (cancelled.Count > 0)
                {
                    OrderMessage[] update = cancelled.Select(Copy).ToArray();
                    foreach (GameServerSession each in Sessions)
                    {
                        each.Callback.UpdateOrders(update);
                    }
                }
                return cancelled.Select(o => o.ID).ToArray();
            }
        }

        internal void BidOnTender(GameServerSession session, int id, bool isaccept, decimal bid)
        {
            lock (SyncRoot)
            {
                string traderId = TradingTrader(session);
                TenderDefinition tender = Case.Tenders.FirstOrDefault(t => t.ID == id && Reached(t.Period, t.Tick) && !Answered(traderId).Contains(id));
                if (tender == null)
                    throw new FaultException("Invalid tender ID.");
                if (Expired(tender))
                    throw new FaultException("Tender has already expired.");

                if (isaccept)
                {
                    SecurityDefinition security = TradingSecurity(tender.Ticker);
                    decimal price = tender.Price != 0 ? tender.Price : bid;
                    if (price <= 0)
                        throw new FaultException("The bid must be above zero.");
                    CheckShortSale(security, traderId, tender.Volume);
                    // A trade with the tender's issuer, off the book: no print.
                    Trade(traderId, security, tender.Volume, price);
                }
                Answered(traderId).Add(id);
                foreach (GameServerSession each in TraderSessions().Where(s => s.Trader.TraderID == traderId))
                {
                    each.Callback.CloseTender(id);
                }
                if (isaccept)
                    PushPortfolio(new[] { traderId });
            }
        }

        string TradingTrader(GameServerSession session)
        {
            if (session.Trader.ClientType != ClientType.Trader)
                throw new FaultException("Only traders can trade.");
            if (Status != GameStatus.RUN)
                throw new FaultException("The case is not running.");
            return session.Trader.TraderID;
        }

        SecurityDefinition TradingSecurity(string ticker)
        {
            SecurityDefinition security = Case.Securities.FirstOrDefault(s => s.Ticker == ticker);
            if (security == null)
                throw new FaultException($"Unknown ticker {ticker}.");
            if (!security.IsTradeable || Period < security.StartPeriod || Period > security.StopPeriod)
                throw new FaultException($"{ticker} does not trade now.");
            return security;
        }

        void CheckShortSale(SecurityDefinition security, string traderId, decimal volume)
        {
            if (!security.IsShortAllowed && HoldingOf(traderId, security.Ticker).Position + volume < 0)
                throw new FaultException($"Short selling is not allowed for {security.Ticker}.");
        }

        bool Expired(TenderDefinition tender)
        {
            return Period > tender.Period || (Period == tender.Period && Tick > tender.ExpireTick);
        }

        HashSet<int> Answered(string traderId)
        {
            if (!AnsweredTenders.TryGetValue(traderId, out HashSet<int> answered))
                AnsweredTenders[traderId] = answered = new HashSet<int>();
            return answered;
        }

        IEnumerable<TenderDefinition> LiveTenders(string traderId)
        {
            return Case.Tenders.Where(t => Reached(t.Period, t.Tick) && !Expired(t) && !Answered(traderId).Contains(t.ID));
        }

        static void Fill(OrderMessage order, decimal volume, decimal price)
        {
            order.VWAP = (order.VWAP * order.VolumeTransacted + price * volume) / (order.VolumeTransacted + volume);
            order.VolumeTransacted += volume;
            if (order.VolumeTransacted == Math.Abs(order.Volume))
                order.Status = OrderStatus.TRANSACTED;
        }

        /// <summary>
        /// Moves the trader's position by volume (signed) at price: VWAP follows an increase,
        /// realized P&L a reduction; a flip starts a new position at price.
        /// </summary>
        void Trade(string traderId, SecurityDefinition security, decimal volume, decimal price)
        {
            Holding holding = HoldingOf(traderId, security.Ticker);
            if (holding.Position == 0 || Math.Sign(holding.Position) == Math.Sign(volume))
            {
                holding.VWAP = (holding.VWAP * holding.Position + price * volume) / (holding.Position + volume);
            }
            else
            {
                decimal closed = Math.Min(Math.Abs(volume), Math.Abs(holding.Position));
                holding.Realized += closed * (price - holding.VWAP) * Math.Sign(holding.Position) * security.UnitMultiplier;
                if (Math.Abs(volume) > Math.Abs(holding.Position))
                    holding.VWAP = price;
                else if (Math.Abs(volume) == Math.Abs(holding.Position))
                    holding.VWAP = 0;
            }
            holding.Position += volume;
        }

        Holding HoldingOf(string traderId, string ticker)
        {
            if (!Holdings.TryGetValue(traderId, out Dictionary<string, Holding> holdings))
                Holdings[traderId] = holdings = new Dictionary<string, Holding>();
            if (!holdings.TryGetValue(ticker, out Holding holding))
                holdings[ticker] = holding = new Holding();
            return holding;
        }

        PositionMessage[] PositionsOf(string traderId)
        {
            return Case.Securities.Select(s =>
            {
                Holding holding = HoldingOf(traderId, s.Ticker);
                decimal last = LastPrices[s.Ticker];
                // P&L in cents: an average price leaves digits far past them.
                return new PositionMessage
                {
                    Ticker = s.Ticker, Position = holding.Position, VWAP = holding.VWAP, Realized = Math.Round(holding.Realized, 2),
                    Unrealized = Math.Round((last - holding.VWAP) * holding.Position * s.UnitMultiplier, 2),
                    NLV = holding.Position * last * s.UnitMultiplier
                };
            }).ToArray();
        }

        /// <summary>
        /// Gross and net exposure per risk type: positions times their weight under that type.
        /// </summary>
        LimitMessage[] LimitsOf(PositionMessage[] positions)
        {
            return Case.RiskTypes.Select(r =>
            {
                decimal[] exposures = Case.Securities.Zip(positions, (s, p) => p.Position * s.RiskTypes.Where(w => w.Ticker == r.Name).Sum(w => w.Weight)).ToArray();
                return new LimitMessage { Name = r.Name, Gross = exposures.Sum(e => Math.Abs(e)), Net = exposures.Sum() };
            }).ToArray();
        }

        void PushPortfolio(IEnumerable<string> traderIds)
        {
            foreach (string traderId in traderIds.Distinct().ToList())
            {
                PositionMessage[] positions = null;
                foreach (GameServerSession session in TraderSessions().Where(s => s.Trader.TraderID == traderId))
                {
                    positions = positions ?? PositionsOf(traderId);
                    session.Callback.UpdatePortfolio(positions, LimitsOf(positions), positions.Sum(p => p.Realized + p.Unrealized));
                }
            }
        }

        static OrderMessage Copy(OrderMessage o)
        {
            return new OrderMessage
            {
                ID = o.ID, Period = o.Period, Tick = o.Tick, TraderID = o.TraderID, Ticker = o.Ticker, Type = o.Type,
                Volume = o.Volume, VolumeTransacted = o.VolumeTransacted, Price = o.Price, VWAP = o.VWAP, Status = o.Status
            };
        }
    }
}
