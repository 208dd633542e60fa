// Part of the game-server stand-in (see GameServer.cs): what the case file says about voice chat.
using System.Collections.Generic;

namespace Stubs
{
    public partial class CaseDefinition
    {
        public bool IsVoiceChatEnabled;
        /// <summary>
        /// Call requests the case makes between its traders at their Period and Tick.
        /// </summary>
        public List<CallRequestDefinition> CallRequests = new List<CallRequestDefinition>();
    }

    public class CallRequestDefinition
    {
        public int Period = 1;
        public int Tick;
        public string Caller;
        public string Callee;
    }
}
