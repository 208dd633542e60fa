namespace CALLANIX
{
    using CALLANIX.Common;
    using CALLANIX.Protocol;

    /// <summary>
    /// Applies what the server pushes, on the UI thread.
    /// </summary>
    class ClientServiceCallback : IClientServiceCallback
    {
        public void UpdateStatus(CurrentMessage current)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                Game.State.Current = current;
                GameManager.RaiseStatusUpdated();
            });
        }

        public void AddAdHocCaseFile(string name)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                Game.State.AdHocCaseFiles.Add(name);
                Game.RaiseAdHocCaseFileAdded(name);
            });
        }

        public void UpdateOrders(OrderMessage[] orders)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => Game.State.UpdateOrders(orders));
        }

        public void AddPrints(PrintMessage[] prints)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => Game.State.AddPrints(prints));
        }

        public void UpdatePortfolio(PositionMessage[] positions, LimitMessage[] limits, decimal nlv)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => Game.State.UpdatePortfolio(positions, limits, nlv));
        }

        public void AddNews(NewsMessage news)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => Game.State.AddNews(news));
        }

        public void AddTender(TenderMessage tender)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
                TenderManager.AddTender(tender.ID, tender.ExpireTick, tender.Ticker, tender.Caption, tender.Price, tender.Volume));
        }

        public void CloseTender(int id)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => TenderManager.CloseTender(id));
        }
    
        public void UpdateAssets(AssetMessage[] assets, AssetUpdateMessage[] leases, int[] unleased, AssetLogMessage[] log)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => Game.State.UpdateAssets(assets, leases, unleased, log));
        }

        public void UpdateAssessor(AssessorTrader[] traders, AssessorTraderGroup[] groups)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                Game.State.UpdateAssessor(traders, groups);
                Game.RaiseAssessorUpdated();
            });
        }

        public void UpdateConnectedTraders(string[] traderIds)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => ConnectedTradersManager.Update(traderIds));
        }

        public void UpdateVoiceChatState(VoiceChatState state)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => VoiceManager.UpdateState(state));
        }

        public void UpdateAssessorVoiceChatState(AssessorVoiceChatState state)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => VoiceManager.UpdateAssessorState(state));
        }

        public void CallRequestRejected(string traderId)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => VoiceManager.CallRequestRejected(traderId));
        }
    }
}
