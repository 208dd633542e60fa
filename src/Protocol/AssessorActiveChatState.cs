/*
 * One call under way, with the traders taking part in it.
 */
namespace CALLANIX
{
    public class AssessorActiveChatState
    {
        public string[] Participants;
    }
}
