namespace CALLANIX
{
    using System;

    /// <summary>
    /// A case or help file: Name is its URL.
    /// </summary>
    public class CaseFileParameter
    {
        public string Name;
        public DateTime? Modified;
        public int? Order;
        public string Section;
    }
}
