/*
 * A news item, as AddNews pushes it or login answers it.
 */
namespace CALLANIX.Common
{
    public class NewsMessage
    {
        public int ID;
        public int Period;
        public int Tick;
        public string Ticker;
        public string Headline;
        public string Body;
    }
}
