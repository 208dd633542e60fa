namespace CALLANIX
{
    /// <summary>
    /// One trader's calls: who they talk with and the call requests in and out. A suppressed
    /// inbound request is one that rings without notice (it came while the call was held).
    /// </summary>
    public class VoiceChatState
    {
        public string[] ConnectedWith;
        public string[] InboundRequests;
        public string[] OutboundRequests;
        public string[] SupressedInboundRequests;
    }
}
