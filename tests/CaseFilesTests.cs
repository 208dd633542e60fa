/*
 * Drives the Case Files and Help Files windows of a client logged into a case that TestCase.Write
 * puts on disk, and checks which links they list and what clicking them does. ClickLink raises a
 * link's click through reflection, and DialogAnswerer stands in for the user at the save dialog
 * and at message boxes. The last test logs in with an unknown trader ID and checks that the client
 * stays inactive.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CALLANIX.Tests
{
    public class CaseFilesTests
    {
        /// <summary>
        /// The case lists one base case file, two custom files and one ad hoc file due at tick 10.
        /// Only Brief.txt is written beside the case by these tests, so Lost.txt cannot be fetched.
        /// The help files are given out of Order, Rules.txt (2) before Guide.txt (1), so that
        /// sorting shows.
        /// </summary>
        const string Case = @"{
            'Name': 'Test Case', 'TicksPerPeriod': 20, 'Periods': 1, 'TickLength': 100,
            'Traders': [ { 'TraderID': 'T1', 'FirstName': 'Ann', 'LastName': 'Lee', 'ClientType': 'Trader' } ],
            'CaseFiles': [ { 'Name': 'http://127.0.0.1:1/Case%20Overview.txt' } ],
            'CustomCaseFiles': [ { 'Name': 'Brief.txt', 'File': 'Brief.txt' }, { 'Name': 'Lost.txt', 'File': 'Lost.txt' } ],
            'AdHocCaseFiles': [ { 'Name': 'Update.txt', 'File': 'Update.txt', 'Tick': 10 } ],
            'HelpFiles': [
                { 'Name': 'http://127.0.0.1:1/Rules.txt', 'Section': 'Client', 'Order': 2 },
                { 'Name': 'http://127.0.0.1:1/Guide.txt', 'Section': 'Client', 'Order': 1 },
                { 'Name': 'http://127.0.0.1:1/API.txt', 'Section': 'API', 'Order': 3 } ]
        }";

        /// <summary>
        /// Searches one level below the window's own controls, where the links sit; Single throws
        /// if no link or more than one has the text. The protected OnClick is invoked through
        /// reflection so that the link's Click handlers run without mouse input.
        /// </summary>
        static void ClickLink(Form window, string text)
        {
            Control link = window.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Single(c => c.Text == text);
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void CaseFilesListsEachKindAndAnAdHocFileAtItsTick()
        {
            using (var test = new TestCase(TestCase.Write(Case), "T1"))
            {
                Assert.Equal(Client.UIState.ACTIVE, test.Client.CurrentUIState);
                var window = test.Open<CaseFiles>("Case Files");

                // Base files come first, named by the part after the last slash with %20 shown as
                // a space, then custom files in case order; Update.txt is absent until its tick.
                Assert.Equal(new[] { "Case Overview.txt", "Brief.txt", "Lost.txt" }, TestCase.Texts(window));
                Assert.True(TestCase.WaitFor(() => TestCase.Texts(window).Contains("Update.txt")));
            }
        }

        [Fact]
        public void CustomFileIsSavedAndARefusedFetchShowsItsError()
        {
            // Write's second argument puts Brief.txt in the same folder as case.json, and the
            // saved copies go there too.
            string folder = Path.GetDirectoryName(TestCase.Write(Case, "Brief.txt"));
            using (var test = new TestCase(Path.Combine(folder, "case.json"), "T1"))
            using (var dialogs = new DialogAnswerer { SavePath = Path.Combine(folder, "saved.txt") })
            {
                var window = test.Open<CaseFiles>("Case Files");

                // Clicking a custom file opens Save As; the answerer fills in SavePath and saves,
                // and the file must then hold Brief.txt's contents.
                ClickLink(window, "Brief.txt");
                Assert.True(TestCase.WaitFor(() => File.Exists(dialogs.SavePath)));
                Assert.Equal("contents of Brief.txt", File.ReadAllText(dialogs.SavePath));

                // A new SavePath, so that the answerer does not take the reused dialog as already
                // answered.
                dialogs.SavePath = Path.Combine(folder, "lost.txt");
                ClickLink(window, "Lost.txt");
                // Message boxes are recorded as caption, colon and text, so Error is the box's
                // caption here.
                Assert.True(TestCase.WaitFor(() => dialogs.Messages.Any(m => m.StartsWith("Error: Case file Lost.txt cannot be read"))));
            }
        }

        [Fact]
        public void CaseWithoutFilesSaysSo()
        {
            // Renaming the three keys leaves a case without case files of any kind, while its help
            // files remain.
            string json = Case.Replace("'CaseFiles'", "'x1'").Replace("'CustomCaseFiles'", "'x2'").Replace("'AdHocCaseFiles'", "'x3'");
            using (var test = new TestCase(TestCase.Write(json), "T1"))
            {
                Assert.Equal(new[] { "No supporting case files." }, TestCase.Texts(test.Open<CaseFiles>("Case Files")));
            }
        }

        [Fact]
        public void HelpFilesGroupsLinksBySectionInOrderAndCopiesTheAddress()
        {
            using (var test = new TestCase(TestCase.Write(Case), "T1"))
            {
                var window = test.Open<HelpFiles>("Help Files");

                // Skip(1) drops the window's first text; within a section, links follow Order, so
                // Guide.txt (1) comes before Rules.txt (2).
                Assert.Equal(new[] { "Client:", "Guide.txt", "Rules.txt", "API:", "API.txt" }, TestCase.Texts(window).Skip(1));

                // The first link's context menu item is expected to put a fixed address on the
                // clipboard.
                var copy = window.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).First().ContextMenuStrip.Items[0];
                copy.PerformClick();
                Assert.Equal("help@tradedesk.example", Clipboard.GetText());
            }
        }

        [Fact]
        public void UnknownTraderShowsTheErrorAndStaysInactive()
        {
            // The answerer is created before the client, because the login raises the error box
            // while TestCase is being built.
            using (var dialogs = new DialogAnswerer())
            using (var test = new TestCase(TestCase.Write(Case), "NOBODY"))
            {
                Assert.Contains("Login Failed: Unknown trader ID NOBODY.", dialogs.Messages);
                Assert.Equal(Client.UIState.INACTIVE, test.Client.CurrentUIState);
                // The parent menu of the Case Files item stays disabled while the client is
                // inactive.
                Assert.False(test.MenuItem("Windows", "Case Files").OwnerItem.Enabled);
            }
        }
    }
}
