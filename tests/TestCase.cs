using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Stubs;

namespace CALLANIX.Tests
{
    /// <summary>
    /// Starts the client as Program does, against the game-server stand-in loading a case that
    /// the test writes. Disposing waits for the case to end, so that no tick reaches the next test.
    /// </summary>
    sealed class TestCase : IDisposable
    {
        public readonly GameServer Server;
        public readonly Client Client;

        public TestCase(string caseFile, string traderId)
        {
            Server = new GameServer(caseFile);
            Client = new Client(traderId, Server.Connect);
            ThreadHelper.MainThread = Client;
            Client.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            WaitFor(() => Server.Status != CALLANIX.GameStatus.RUN);
            Client.Close();
        }

        public static string Write(string json, params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "callanix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in files)
            {
                File.WriteAllText(Path.Combine(folder, file), "contents of " + file);
            }
            string path = Path.Combine(folder, "case.json");
            File.WriteAllText(path, json);
            return path;
        }

        /// <summary>
        /// Pumps the UI thread's messages until done holds, for at most five seconds.
        /// </summary>
        public static bool WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return done();
        }

        public ToolStripMenuItem MenuItem(string menu, string item)
        {
            return Client.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == menu)
                .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item);
        }

        public T Open<T>(string item) where T : Form
        {
            MenuItem("Windows", item).PerformClick();
            return Client.MdiChildren.OfType<T>().Single();
        }

        public static string[] Texts(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => c is Label ? new[] { c.Text } : Texts(c)).ToArray();
        }
    }
}
