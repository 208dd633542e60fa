namespace CALLANIX
{
    /// <summary>
    /// The calls under way in the case, and whom this assessor is listening to.
    /// </summary>
    public class AssessorVoiceChatState
    {
        public AssessorActiveChatState[] ActiveChats;
        public string[] EavesdroppingOn;
    }
}
