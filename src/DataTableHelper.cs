namespace CALLANIX
{
    using System.Data;

    static class DataTableHelper
    {
        /// <summary>
        /// Replaces every row of table with the rows of source.
        /// </summary>
        public static void ClearAndMerge(this DataTable table, DataTable source)
        {
            table.BeginLoadData();
            table.Clear();
            table.Merge(source);
            table.EndLoadData();
        }
    }
}
