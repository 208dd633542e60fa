// Part of the game-server stand-in (see GameServer.cs): voice chat. Each trader of the case has a
// call state (requests in and out, the inbound ones held back from ringing, the call it is in);
// call requests, answers and eavesdropping change it, and each change is pushed to the traders
// concerned and to every assessor. A trader without a session answers requests at the next
// tick: it accepts if the case marks it connected and rejects otherwise. The case's own call
// requests are made at their tick.
//
// Accepting with holdExistingCallsAndRequests: the caller joins the call the trader is in (its
// partners stay), and the trader's call is held: its inbound requests, those waiting and those
// that come later, are suppressed (kept, without notice) until the trader leaves that call.
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CALLANIX;
using CALLANIX.Common;

namespace Stubs
{
    public partial class GameServer
    {
        /// <summary>
        /// Suppressed is the part of Inbound that does not notify. Call is the list of its
        /// participants, shared by all of them; null when not in a call.
        /// </summary>
        class VoiceTrader
        {
            public readonly List<string> Inbound = new List<string>();
            public readonly HashSet<string> Suppressed = new HashSet<string>();
            public readonly List<string> Outbound = new List<string>();
            public List<string> Call;
            public bool Holding;
        }

        readonly Dictionary<string, VoiceTrader> VoiceTraders = new Dictionary<string, VoiceTrader>();
        readonly List<List<string>> VoiceCalls = new List<List<string>>();
        // Assessor ID -> the trader it listens to.
        readonly Dictionary<string, string> Eavesdropping = new Dictionary<string, string>();
        // Sessions that have logged in since the last tick.
        readonly List<GameServerSession> NewVoiceSessions = new List<GameServerSession>();

        partial void OnLoginVoice(GameServerSession session, LoginMessage login)
        {
            login.General.IsVoiceChatEnabled = Case.IsVoiceChatEnabled;
            // Its voice state is pushed at the next tick: a push now would arrive before its
            // login has been applied.
            if (Case.IsVoiceChatEnabled)
                NewVoiceSessions.Add(session);
        }

        partial void OnTickVoice()
        {
            if (!Case.IsVoiceChatEnabled)
                return;

            HashSet<string> changed = new HashSet<string>(NewVoiceSessions.Select(s => s.Trader.TraderID));
            bool push = NewVoiceSessions.Count > 0;
            NewVoiceSessions.Clear();

            foreach (string callee in VoiceTraders.Keys.Where(id => !HasSession(id)).ToList())
            {
                foreach (string caller in VoiceTraders[callee].Inbound.ToList())
                {
                    // An earlier answer may have taken this request away.
                    if (!VoiceTraders[callee].Inbound.Contains(caller))
                        continue;
                    if (Case.TraderDetails.Any(d => d.TraderID == callee && d.Connected))
                        Accept(callee, caller, true, changed);
                    else
                        Reject(callee, caller, changed);
                }
            }
            foreach (CallRequestDefinition request in Case.CallRequests.Where(r => r.Period == Period && r.Tick == Tick))
            {
                try
                {
                    Request(request.Caller, request.Callee, changed);
                }
                catch (FaultException)
                {
                    // A request the case gets wrong (unknown trader, calling oneself) is left out.
                }
            }
            if (push || changed.Count > 0)
                PushVoice(changed);
        }

        internal void InitiateCallRequest(GameServerSession session, string callee)
        {
            lock (SyncRoot)
            {
                HashSet<string> changed = new HashSet<string>();
                Request(CallingTrader(session), callee, changed);
                PushVoice(changed);
            }
        }

        internal void CancelCallRequest(GameServerSession session, string callee)
        {
            lock (SyncRoot)
            {
                string caller = CallingTrader(session);
                if (!VoiceOf(caller).Outbound.Contains(callee))
                    throw new FaultException($"There is no call request to {callee}.");
                HashSet<string> changed = new HashSet<string>();
                RemoveRequest(caller, callee, changed);
                PushVoice(changed);
            }
        }

        internal void AcceptCallRequest(GameServerSession session, string caller, bool hold)
        {
            lock (SyncRoot)
            {
                string callee = AnsweringTrader(session, caller);
                HashSet<string> changed = new HashSet<string>();
                Accept(callee, caller, hold, changed);
                if (hold)
                {
                    VoiceTrader trader = VoiceOf(callee);
                    trader.Holding = true;
                    trader.Suppressed.UnionWith(trader.Inbound);
                }
                PushVoice(changed);
            }
        }

        internal void RejectCallRequest(GameServerSession session, string caller)
        {
            lock (SyncRoot)
            {
                string callee = AnsweringTrader(session, caller);
                HashSet<string> changed = new HashSet<string>();
                Reject(callee, caller, changed);
                PushVoice(changed);
            }
        }

        /// <summary>
        /// Leaves the call; outside a call nothing happens.
        /// </summary>
        internal void DisconnectCall(GameServerSession session)
        {
            lock (SyncRoot)
            {
                HashSet<string> changed = new HashSet<string>();
                Leave(CallingTrader(session), changed);
                if (changed.Count > 0)
                    PushVoice(changed);
            }
        }

        /// <summary>
        /// An assessor listens to one trader at a time; false stops it (traderid is not needed).
        /// </summary>
        internal void SetEavesdropping(GameServerSession session, bool iseavesdropping, string traderid)
        {
            lock (SyncRoot)
            {
                VoiceEnabled();
                if (session.Trader.ClientType != ClientType.Assessor)
                    throw new FaultException("Only assessors can eavesdrop.");
                if (iseavesdropping)
                {
                    CaseTrader(traderid);
                    Eavesdropping[session.Trader.TraderID] = traderid;
                }
                else
                {
                    Eavesdropping.Remove(session.Trader.TraderID);
                }
                PushVoice(new string[0]);
            }
        }

        string CallingTrader(GameServerSession session)
        {
            VoiceEnabled();
            if (session.Trader.ClientType != ClientType.Trader)
                throw new FaultException("Only traders can make calls.");
            return session.Trader.TraderID;
        }

        string AnsweringTrader(GameServerSession session, string caller)
        {
            string callee = CallingTrader(session);
            if (!VoiceOf(callee).Inbound.Contains(caller))
                throw new FaultException($"There is no call request from {caller}.");
            return callee;
        }

        void VoiceEnabled()
        {
            if (!Case.IsVoiceChatEnabled)
                throw new FaultException("Voice chat is not enabled in this case.");
        }

        /// <summary>
        /// A trader of the case (not an assessor).
        /// </summary>
        void CaseTrader(string traderId)
        {
            TraderMessage trader = Case.Traders.FirstOrDefault(t => t.TraderID == traderId);
            if (trader == null)
                throw new FaultException($"Unknown trader ID {traderId}.");
            if (trader.ClientType != ClientType.Trader)
                throw new FaultException($"{traderId} is not a trader.");
        }

        bool HasSession(string traderId)
        {
            return Sessions.Any(s => s.Trader.TraderID == traderId);
        }

        VoiceTrader VoiceOf(string traderId)
        {
            if (!VoiceTraders.TryGetValue(traderId, out VoiceTrader trader))
                VoiceTraders[traderId] = trader = new VoiceTrader();
            return trader;
        }

        void Request(string caller, string callee, HashSet<string> changed)
        {
            CaseTrader(caller);
            CaseTrader(callee);
            if (caller == callee)
                throw new FaultException("You cannot call yourself.");
            VoiceTrader from = VoiceOf(caller);
            VoiceTrader to = VoiceOf(callee);
            if (from.Call != null && from.Call == to.Call)
                throw new FaultException($"You are already in a call with {callee}.");
            if (from.Outbound.Contains(callee))
                throw new FaultException($"You have already called {callee}.");

            from.Outbound.Add(callee);
            to.Inbound.Add(caller);
            if (to.Holding)
                to.Suppressed.Add(caller);
            changed.Add(caller);
            changed.Add(callee);
        }

        void RemoveRequest(string caller, string callee, HashSet<string> changed)
        {
            VoiceTrader from = VoiceOf(caller);
            VoiceTrader to = VoiceOf(callee);
            bool removed = from.Outbound.Remove(callee);
            removed = to.Inbound.Remove(caller) || removed;
            if (removed)
            {
                to.Suppressed.Remove(caller);
                changed.Add(caller);
                changed.Add(callee);
            }
        }

        void Reject(string callee, string caller, HashSet<string> changed)
        {
            RemoveRequest(caller, callee, changed);
            foreach (GameServerSession session in Sessions.Where(s => s.Trader.TraderID == caller))
            {
                session.Callback.CallRequestRejected(callee);
            }
        }

        /// <summary>
        /// Callee takes caller's request. With join and callee in a call, the caller comes into
        /// that call (leaving its own); otherwise the callee leaves its call and joins the
        /// caller's, or the two start one.
        /// </summary>
        void Accept(string callee, string caller, bool join, HashSet<string> changed)
        {
            RemoveRequest(caller, callee, changed);
            VoiceTrader to = VoiceOf(callee);
            VoiceTrader from = VoiceOf(caller);
            if (join && to.Call != null)
            {
                if (from.Call != to.Call)
                {
                    Leave(caller, changed);
                    Enter(caller, to.Call, changed);
                }
            }
            else if (from.Call == null || from.Call != to.Call)
            {
                Leave(callee, changed);
                if (from.Call != null)
                {
                    Enter(callee, from.Call, changed);
                }
                else
                {
                    List<string> call = new List<string>();
                    VoiceCalls.Add(call);
                    Enter(caller, call, changed);
                    Enter(callee, call, changed);
                }
            }
            // Requests between people in one call have nothing left to ask.
            foreach (string other in to.Call)
            {
                RemoveRequest(other, callee, changed);
                RemoveRequest(callee, other, changed);
            }
        }

        void Enter(string traderId, List<string> call, HashSet<string> changed)
        {
            changed.UnionWith(call);
            changed.Add(traderId);
            call.Add(traderId);
            VoiceOf(traderId).Call = call;
        }

        /// <summary>
        /// The trader leaves its call; a call with one left ends. Whoever is out of a call stops
        /// holding: its requests are no longer suppressed.
        /// </summary>
        void Leave(string traderId, HashSet<string> changed)
        {
            VoiceTrader trader = VoiceOf(traderId);
            List<string> call = trader.Call;
            if (call == null)
                return;

            changed.UnionWith(call);
            call.Remove(traderId);
            Out(trader);
            if (call.Count == 1)
            {
                Out(VoiceOf(call[0]));
                call.Clear();
            }
            if (call.Count == 0)
                VoiceCalls.Remove(call);
        }

        static void Out(VoiceTrader trader)
        {
            trader.Call = null;
            trader.Holding = false;
            trader.Suppressed.Clear();
        }

        /// <summary>
        /// Pushes the call state of each trader in traderIds to its sessions, and the calls and
        /// eavesdropping to every assessor's session.
        /// </summary>
        void PushVoice(IEnumerable<string> traderIds)
        {
            foreach (string traderId in traderIds.Distinct().ToList())
            {
                VoiceChatState state = null;
                foreach (GameServerSession session in TraderSessions().Where(s => s.Trader.TraderID == traderId))
                {
                    state = state ?? VoiceStateOf(traderId);
                    session.Callback.UpdateVoiceChatState(state);
                }
            }
            AssessorActiveChatState[] chats = VoiceCalls.Select(c => new AssessorActiveChatState { Participants = c.ToArray() }).ToArray();
            foreach (GameServerSession session in Sessions.Where(s => s.Trader.ClientType == ClientType.Assessor))
            {
                string[] on = Eavesdropping.TryGetValue(session.Trader.TraderID, out string traderId) ? new[] { traderId } : new string[0];
                session.Callback.UpdateAssessorVoiceChatState(new AssessorVoiceChatState { ActiveChats = chats, EavesdroppingOn = on });
            }
        }

        VoiceChatState VoiceStateOf(string traderId)
        {
            VoiceTrader trader = VoiceOf(traderId);
            return new VoiceChatState
            {
                ConnectedWith = (trader.Call ?? new List<string>()).Where(t => t != traderId).ToArray(),
                InboundRequests = trader.Inbound.ToArray(),
                OutboundRequests = trader.Outbound.ToArray(),
                SupressedInboundRequests = trader.Inbound.Where(trader.Suppressed.Contains).ToArray()
            };
        }
    }
}
