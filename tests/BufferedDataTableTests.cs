/*
 * Checks how BufferedDataTable brings its Table's changes into GridTable. With a primary key, rows
 * are merged by key and kept rows are updated in place. Without one, the whole table is merged
 * again. MakeTable builds the two-row start that each test edits before calling UpdateGridTable.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CALLANIX.Tests
{
    public class BufferedDataTableTests
    {
        public BufferedDataTableTests()
        {
            // xunit builds a new instance for each test, so this runs before every test.
            ThreadHelper.MainThread = new Form();
        }

        static BufferedDataTable MakeTable(bool keyed)
        {
            var buffered = new BufferedDataTable();
            buffered.Table.Columns.Add("ID", typeof(int));
            buffered.Table.Columns.Add("Name", typeof(string));
            if (keyed)
            {
                buffered.Table.PrimaryKey = new[] { buffered.Table.Columns["ID"] };
            }
            buffered.Table.Rows.Add(1, "one");
            buffered.Table.Rows.Add(2, "two");
            // Both calls run so that the grid holds rows 1 and 2 before any edit.
            buffered.InitializeGridTable();
            buffered.UpdateGridTable();
            return buffered;
        }

        static string[] GridRows(BufferedDataTable buffered)
        {
            // The sort keeps the check independent of grid row order.
            return buffered.GridTable.Rows.Cast<DataRow>().Select(r => r["ID"] + ":" + r["Name"]).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void KeyedMergeUpdatesAddsAndRemovesRows()
        {
            var buffered = MakeTable(true);
            // Find on GridTable needs a primary key, so the grid carries the table's key.
            DataRow first = buffered.GridTable.Rows.Find(1);

            buffered.Table.Rows.Find(1)["Name"] = "uno";
            buffered.Table.Rows.Find(2).Delete();
            // AcceptChanges removes the deleted row 2 from Table, which leaves rows 1 and 3.
            buffered.Table.AcceptChanges();
            buffered.Table.Rows.Add(3, "three");
            buffered.UpdateGridTable();

            Assert.Equal(new[] { "1:uno", "3:three" }, GridRows(buffered));
            // The kept row is updated in place, not replaced.
            Assert.Same(first, buffered.GridTable.Rows.Find(1));
        }

        [Fact]
        public void KeylessTableIsReMergedWhole()
        {
            var buffered = MakeTable(false);

            buffered.Table.Rows[0]["Name"] = "uno";
            buffered.Table.Rows.Add(3, "three");
            buffered.UpdateGridTable();

            Assert.Equal(new[] { "1:uno", "2:two", "3:three" }, GridRows(buffered));
        }
    }
}
