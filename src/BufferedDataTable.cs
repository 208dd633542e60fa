/*
 * Mirrors a working DataTable into a second table meant for display, applying each update on the
 * main thread. InitializeGridTable clones the schema and key, so it must run before a keyed
 * update, because GridTable.Rows.Find needs that key. An update either runs ClearAndMerge or syncs
 * rows one at a time by primary key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace CALLANIX
{
    class BufferedDataTable
    {
        public DataTable Table = new DataTable();
        public DataTable GridTable = new DataTable();

        public void InitializeGridTable()
        {
            GridTable = Table.Clone();
        }

        public void UpdateGridTable(bool isclearandmerge = false)
        {
            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () =>
            {
                // A keyless Table cannot be matched row by row, so it falls back to ClearAndMerge.
                if (isclearandmerge || Table.PrimaryKey.Length == 0)
                {
                    GridTable.ClearAndMerge(Table);
                }
                else
                {
                    string[] pk_cols = Table.PrimaryKey.Select(x => x.ColumnName).ToArray();

                    foreach (DataRow row in Table.Rows)
                    {
                        // Key values go in PrimaryKey order, e.g. key (Id, Ext) gives {row["Id"],
                        // row["Ext"]}.
                        DataRow gt_row = GridTable.Rows.Find(pk_cols.Select(x => row[x]).ToArray());
                        
                        if (gt_row == null)
                        {
                            // Key columns are set before Add so the new row passes the unique key
                            // constraint.
                            gt_row = GridTable.NewRow();
                            foreach (DataColumn pk_column in Table.PrimaryKey)
                                gt_row[pk_column.ColumnName] = row[pk_column.ColumnName];
                            GridTable.Rows.Add(gt_row);
                        }
                        
                        foreach (DataColumn column in Table.Columns)
                            gt_row[column.ColumnName] = row[column.ColumnName];
                    }
                    // Walking backward means removing row i never shifts a row still waiting to be
                    // checked.
                    for (int i = GridTable.Rows.Count - 1; i >= 0; i--)
                    {
                        DataRow row = GridTable.Rows[i];
                        if (Table.Rows.Find(pk_cols.Select(x => row[x]).ToArray()) == null)
                            GridTable.Rows.Remove(row);
                    }
                }
            });
        }
    }
}
