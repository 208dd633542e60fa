namespace CALLANIX
{
    using System.Drawing;
    using Janus.Windows.GridEX;

    static class GridEXHelper
    {
        /// <summary>
        /// The look every grid of the client shares.
        /// </summary>
        public static void Format(this GridEX grid)
        {
            grid.Font = new Font("Tahoma", 8.25F);
            grid.SelectionMode = SelectionMode.SingleSelection;
        }

        /// <summary>
        /// Captions the named columns with their names.
        /// </summary>
        public static void FormatColumns(this GridEXTable table, string[] columns)
        {
            foreach (string column in columns)
            {
                table.Columns[column].Caption = column;
            }
        }
    }
}
