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

        /// <summary>
        /// Escapes a value for a quoted string in a DataView filter.
        /// </summary>
        public static string DataTableStringEscape(this string value)
        {
            return value.Replace("'", "''");
        }
    }
}
