namespace CALLANIX
{
    using System.Data;

    /// <summary>
    /// A live view of one side of a security's book.
    /// </summary>
    class UpdateableDataView : DataView
    {
        public UpdateableDataView(DataTable table, string rowfilter, string sort)
            : base(table, rowfilter, sort, DataViewRowState.CurrentRows)
        {
        }
    }
}
