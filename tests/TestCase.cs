using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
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

        static TestCase()
        {
            // Each client started keeps a pool thread for good (RateLimitManager's processor),
            // and a test run starts many.
            System.Threading.ThreadPool.SetMinThreads(100, 100);
        }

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
            WaitFor(() => Server.Status != CALLANIX.GameStatus.RUN, 10);
            // The last pushes are applied to this case's state, not the next one's.
            Application.DoEvents();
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
        /// Pumps the UI thread's messages until done holds, for at most seconds.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int seconds = 5)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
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

        static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Calls the client's REST API with its API key (or key), pumping the UI thread, which
        /// runs the route, until the answer comes.
        /// </summary>
        public static (int Status, JToken Body, HttpResponseMessage Response) Call(string method, string path, string key = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), "http://127.0.0.1:" + Properties.Settings.Default.APIPort + "/v1/" + path);
            if (method != "GET")
                request.Content = new StringContent("");
            request.Headers.Add("X-API-Key", key ?? Properties.Settings.Default.APIKey);
            var answer = Http.SendAsync(request);
            WaitFor(() => answer.IsCompleted);
            return ((int)answer.Result.StatusCode, JToken.Parse(answer.Result.Content.ReadAsStringAsync().Result), answer.Result);
        }

        public static string[] Texts(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => c is Label ? new[] { c.Text } : Texts(c)).ToArray();
        }
    }
}
