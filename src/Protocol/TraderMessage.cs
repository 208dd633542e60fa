/*
 * A trader's ID, first and last name and kind of client.
 */
namespace CALLANIX.Common
{
    public class TraderMessage
    {
        public string TraderID;
        public string FirstName;
        public string LastName;
        public ClientType ClientType;
    }
}
