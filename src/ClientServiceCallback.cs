/*
 * Receives the server's pushes on the channel's thread and queues each one to the main thread,
 * where it updates Game.State or a manager and, for some, raises the matching event. Since every
 * push runs on the UI thread, none overlaps UI code reading the same state.
 */
namespace CALLANIX
{
    using System;
    using CALLANIX.Common;
    using CALLANIX.Protocol;

    /// <summary>
    /// Applies what the server pushes, on the UI thread.
    /// </summary>
    class ClientServiceCallback : IClientServiceCallback
    {
        /// <summary>
        /// Queued even when pushed on the UI thread (during a request of the client's), so that
        /// pushes apply in the order the server sent them.
        /// </summary>
        static void Apply(Action action)
        {
            ThreadHelper.MainThread.BeginInvoke(action);
        }

        public void UpdateStatus(CurrentMessage current)
        {
            Apply(() =>
            {
                // Current is replaced whole before StatusUpdated, so handlers read the new period,
                // tick and status.
                Game.State.Current = current;
                GameManager.RaiseStatusUpdated();
            });
        }

        public void AddAdHocCaseFile(string name)
        {
            Apply(() =>
            {
                // The name is stored before the event, so handlers find it in AdHocCaseFiles.
                Game.State.AdHocCaseFiles.Add(name);
                Game.RaiseAdHocCaseFileAdded(name);
            });
        }

        public void UpdateOrders(OrderMessage[] orders)
        {
            // Game.State raises no event of its own here; windows see changes through their
            // DataTables' row events.
            Apply(() => Game.State.UpdateOrders(orders));
        }

        public void AddPrints(PrintMessage[] prints)
        {
            Apply(() => Game.State.AddPrints(prints));
        }

        public void UpdatePortfolio(PositionMessage[] positions, LimitMessage[] limits, decimal nlv)
        {
            Apply(() => Game.State.UpdatePortfolio(positions, limits, nlv));
        }

        public void AddNews(NewsMessage news)
        {
            Apply(() => Game.State.AddNews(news));
        }

        public void AddTender(TenderMessage tender)
        {
            // Takes the same fields as the login path in Client.OnLoad, so tenders from either
            // source look alike.
            Apply(() =>
                TenderManager.AddTender(tender.ID, tender.ExpireTick, tender.Ticker, tender.Caption, tender.Price, tender.Volume));
        }

        public void CloseTender(int id)
        {
            Apply(() => TenderManager.CloseTender(id));
        }
    
        public void UpdateAssets(AssetMessage[] assets, AssetUpdateMessage[] leases, int[] unleased, AssetLogMessage[] log)
        {
            Apply(() => Game.State.UpdateAssets(assets, leases, unleased, log));
        }

        public void UpdateAssessor(AssessorTrader[] traders, AssessorTraderGroup[] groups)
        {
            Apply(() =>
            {
                Game.State.UpdateAssessor(traders, groups);
                // The figures are stored before the event, so assessor windows read the new ones.
                Game.RaiseAssessorUpdated();
            });
        }

        public void UpdateConnectedTraders(string[] traderIds)
        {
            Apply(() => ConnectedTradersManager.Update(traderIds));
        }

        public void UpdateVoiceChatState(VoiceChatState state)
        {
            Apply(() => VoiceManager.UpdateState(state));
        }

        public void UpdateAssessorVoiceChatState(AssessorVoiceChatState state)
        {
            Apply(() => VoiceManager.UpdateAssessorState(state));
        }

        public void CallRequestRejected(string traderId)
        {
            Apply(() => VoiceManager.CallRequestRejected(traderId));
        }
    }
}
