/*
 * Calls the client's REST API through TestCase.Call while a short case runs, covering case,
 * trader, limit and news reads, market data, orders and bulk cancels, tenders, refusals and rate
 * limits. Start writes the case, logs in trader T1 and waits for tick 2 so that the tick-1 news
 * and tenders exist; each test disposes the TestCase it gets. Get and Post assert a 200 answer and
 * return the JSON body. The last test runs the client as a child process and talks to its port
 * over a raw socket.
 */
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALLANIX.Tests
{
    public class RestApiTests
    {
        // A short case: it ends, and with it the server's clock, soon after the test.
        public const string Case = @"{
            'Name': 'API Case', 'TicksPerPeriod': 60, 'Periods': 1, 'TickLength': 100,
            'IsAPIEnabled': true, 'APIOrdersPerSecond': 100, 'IsEnforceTradingLimits': true,
            'Traders': [ { 'TraderID': 'T1', 'FirstName': 'Ann', 'LastName': 'Lee', 'ClientType': 'Trader' } ],
            'Securities': [
                { 'Ticker': 'CRZY', 'StartPrice': 25, 'RiskTypes': [ { 'Ticker': 'EQUITY', 'Weight': 1 } ],
                  'Book': [ { 'TraderID': 'MM', 'Volume': 100, 'Price': 24.9 }, { 'TraderID': 'MM', 'Volume': -100, 'Price': 25.1 }, { 'TraderID': 'MM', 'Volume': -200, 'Price': 25.2 } ] },
                { 'Ticker': 'TAME', 'StartPrice': 10, 'IsShortAllowed': false, 'RiskTypes': [ { 'Ticker': 'EQUITY', 'Weight': 1 } ],
                  'Book': [ { 'TraderID': 'MM', 'Volume': -100, 'Price': 10.1 } ] },
                { 'Ticker': 'SLOW', 'StartPrice': 5, 'APIOrdersPerSecond': 2 } ],
            'RiskTypes': [ { 'Name': 'EQUITY', 'GrossRiskLimit': 1000, 'NetRiskLimit': 500, 'GrossRiskFine': 0.1, 'NetRiskFine': 0.2 } ],
            'News': [ { 'Tick': 1, 'Headline': 'First' }, { 'Tick': 1, 'Headline': 'Second' }, { 'Tick': 1, 'Headline': 'Third' } ],
            'Tenders': [
                { 'Tick': 1, 'ExpireTick': 60, 'Ticker': 'CRZY', 'Caption': 'Fixed', 'Price': 24, 'Volume': 100 },
                { 'Tick': 1, 'ExpireTick': 60, 'Ticker': 'CRZY', 'Caption': 'Bid', 'Price': 0, 'Volume': -50 },
                { 'Tick': 1, 'ExpireTick': 60, 'Ticker': 'TAME', 'Caption': 'Declined', 'Price': 0, 'Volume': 10 },
                { 'Tick': 1, 'ExpireTick': 2, 'Ticker': 'TAME', 'Caption': 'Expires', 'Price': 10, 'Volume': 10 } ]
        }";

        static JToken Get(string path)
        {
            var answer = TestCase.Call("GET", path);
            Assert.Equal(200, answer.Status);
            return answer.Body;
        }

        /// <summary>
        /// The body is used as the failure message, so a refused request shows the server's reason;
        /// the method parameter lets the same helper send DELETE.
        /// </summary>
        static JToken Post(string path, string method = "POST")
        {
            var answer = TestCase.Call(method, path);
            Assert.True(answer.Status == 200, answer.Body.ToString());
            return answer.Body;
        }

        static TestCase Start()
        {
            var test = new TestCase(TestCase.Write(Case), "T1");
            // The news and tenders of tick 1.
            Assert.True(TestCase.WaitFor(() => Game.State.Current.Tick >= 2));
            // Processes pending window messages so that the tick-1 updates reach the client's
            // windows.
            Application.DoEvents();
            return test;
        }

        [Fact]
        public void CaseTraderLimitsAndNews()
        {
            using (Start())
            {
                Assert.Equal("API Case", (string)Get("case")["name"]);
                Assert.Equal("RUN", (string)Get("case")["status"]);
                Assert.Equal("Lee", (string)Get("trader")["last_name"]);
                // The net limit comes from the EQUITY risk type's NetRiskLimit of 500.
                Assert.Equal(500m, (decimal)Get("limits")[0]["net_limit"]);

                // News comes back newest first: limit=2 keeps Third and Second, and since=2 keeps
                // only what follows the second item, which is Third.
                Assert.Equal(new[] { "Third", "Second" }, Get("news?limit=2").Select(n => (string)n["headline"]));
                Assert.Equal(new[] { "Third" }, Get("news?since=2").Select(n => (string)n["headline"]));
            }
        }

        [Fact]
        public void SecuritiesBookTapeAndHistoryFollowATrade()
        {
            using (Start())
            {
                // Buying 150 at market takes all 100 asked at 25.1 and 50 of the 200 at 25.2,
                // leaving 150 at 25.2 as the best ask.
                Post("orders?ticker=CRZY&type=MARKET&quantity=150&action=BUY");

                Assert.Equal(new[] { "CRZY", "TAME", "SLOW" }, Get("securities").Select(s => (string)s["ticker"]));
                var crzy = Get("securities?ticker=CRZY")[0];
                Assert.Equal(150m, (decimal)crzy["position"]);
                Assert.Equal(25.2m, (decimal)crzy["last"]);
                Assert.Equal(25.2m, (decimal)crzy["ask"]);
                Assert.Equal(150m, (decimal)crzy["ask_size"]);

                var book = Get("securities/book?ticker=CRZY&limit=1");
                Assert.Equal(24.9m, (decimal)book["bids"].Single()["price"]);
                // The remaining ask is its quantity less what was filled: 200 - 50 = 150.
                Assert.Equal(150m, (decimal)book["asks"].Single()["quantity"] - (decimal)book["asks"].Single()["quantity_filled"]);

                var tape = Get("securities/tas?ticker=CRZY");
                // The tape is newest first: 50 at 25.2, then 100 at 25.1; after the older trade's
                // id, only the 25.2 trade remains.
                Assert.Equal(new[] { 50m, 100m }, tape.Select(p => (decimal)p["volume"]));
                long first = (long)tape.Last()["id"];
                Assert.Equal(new[] { 25.2m }, Get("securities/tas?ticker=CRZY&after=" + first).Select(p => (decimal)p["price"]));

                // Newest first: the tick of the trade, then ticks without trades at its close.
                var history = Get("securities/history?ticker=CRZY");
                var traded = history.Single(p => (decimal)p["high"] != (decimal)p["low"]);
                // The trade's tick opened at 25.1, reached 25.2, went no lower than 25.1 and
                // closed at 25.2. The oldest entry, tick 1, closes at the start price of 25.
                Assert.Equal(new[] { 25.1m, 25.2m, 25.1m, 25.2m }, new[] { "open", "high", "low", "close" }.Select(k => (decimal)traded[k]));
                Assert.Equal(25.2m, (decimal)history[0]["close"]);
                Assert.Equal(25m, (decimal)history.Last()["close"]);
                Assert.Equal(1, (int)history.Last()["tick"]);
            }
        }

        [Fact]
        public void OrdersAreAddedFoundAndCancelled()
        {
            using (Start())
            {
                // On a machine whose regional format groups thousands with a point.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
                JToken order;
                try
                {
                    order = Post("orders?ticker=CRZY&type=LIMIT&quantity=10&action=BUY&price=20.5");
                }
                finally
                {
                    // Null restores the default culture for new threads even if the post fails.
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
                }
                Assert.Equal(20.5m, (decimal)order["price"]);
                int resting = (int)order["order_id"];
                Assert.Equal("OPEN", (string)Get("orders/" + resting)["status"]);
                Assert.Equal(new[] { resting }, Get("orders").Select(o => (int)o["order_id"]));

                // Priced from the book without trading.
                var dry = Post("orders?ticker=CRZY&type=MARKET&quantity=150&action=BUY&dry_run=1");
                Assert.Equal(25.1333m, decimal.Round((decimal)dry["vwap"], 4));
                Assert.Null((int?)dry["order_id"]);

                // The price matches the dry run's, which shows that the dry run left the book
                // untouched.
                var market = Post("orders?ticker=CRZY&type=MARKET&quantity=150&action=BUY");
                Assert.Equal("TRANSACTED", (string)market["status"]);
                Assert.Equal(25.1333m, decimal.Round((decimal)market["vwap"], 4));

                Assert.True((bool)Post("orders/" + resting, "DELETE")["success"]);
                // A second cancel of the same order answers 404, as does a lookup of an unknown ID
                // below.
                Assert.Equal(404, TestCase.Call("DELETE", "orders/" + resting).Status);
                Assert.Equal(new[] { resting }, Get("orders?status=CANCELLED").Select(o => (int)o["order_id"]));
                Assert.Equal(new[] { (int)market["order_id"] }, Get("orders?status=TRANSACTED").Select(o => (int)o["order_id"]));
                Assert.Equal(404, TestCase.Call("GET", "orders/999").Status);
            }
        }

        [Fact]
        public void BulkCancelByIdsTickerQueryAndAll()
        {
            using (Start())
            {
                // Places four CRZY bids at 20, 21, 22 and 23 and one TAME bid at 9, one share
                // each.
                int[] ids = Enumerable.Range(0, 5).Select(i => (int)Post($"orders?ticker={(i < 4 ? "CRZY" : "TAME")}&type=LIMIT&quantity=1&action=BUY&price={(i < 4 ? 20 + i : 9)}")["order_id"]).ToArray();
                // Of the IDs listed, only ids[0] is reported as cancelled.
                Assert.Equal(new[] { ids[0] }, Post($"commands/cancel?ids={ids[0]},1").Value<JArray>("cancelled").Select(i => (int)i));
                Assert.Equal(new[] { ids[4] }, Post("commands/cancel?ticker=TAME").Value<JArray>("cancelled").Select(i => (int)i));
                // The query is Price < 21.5, URL-encoded; of the CRZY bids left, only the one at
                // 21 qualifies.
                Assert.Equal(new[] { ids[1] }, Post("commands/cancel?query=Price%20%3C%2021.5").Value<JArray>("cancelled").Select(i => (int)i));
                // all=1 cancels the last two; the IDs are sorted before comparing.
                Assert.Equal(new[] { ids[2], ids[3] }, Post("commands/cancel?all=1").Value<JArray>("cancelled").Select(i => (int)i).OrderBy(i => i));
                // With no selector at all, the request is refused with 400.
                Assert.Equal(400, TestCase.Call("POST", "commands/cancel").Status);
            }
        }

        [Fact]
        public void TendersAreAcceptedDeclinedAndExpire()
        {
            using (var test = Start())
            {
                // The fourth tender expires at tick 2, leaving three, each with its own
                // TenderOrder window.
                Assert.True(TestCase.WaitFor(() => Get("tenders").Count() == 3));
                Assert.Equal(3, test.Client.MdiChildren.OfType<TenderOrder>().Count());

                // A fixed tender takes its own price, whatever the request says.
                Post("tenders/1?price=1");
                // Tender 2 is sold at the bid named here, 25.5, and tender 3 is declined.
                Post("tenders/2?price=25.5");
                Post("tenders/3", "DELETE");
                // Waits until the list is empty and every tender window has closed.
                Assert.True(TestCase.WaitFor(() => Get("tenders").Count() == 0 && test.Client.MdiChildren.Length == 0));

                // Bought 100 at 24, then sold 50 at the bid named.
                var crzy = Get("securities?ticker=CRZY")[0];
                // The position is 100 - 50 = 50 and keeps the average of 24, while the 50 sold
                // realize 50 × (25.5 - 24) = 75.
                Assert.Equal(50m, (decimal)crzy["position"]);
                Assert.Equal(24m, (decimal)crzy["average_price"]);
                Assert.Equal(75m, (decimal)crzy["realized"]);
                // The expired tender can no longer be accepted, so the request gets 400.
                Assert.Equal(400, TestCase.Call("POST", "tenders/4").Status);
            }
        }

        [Fact]
        public void RefusalsAnswerWithTheirCodes()
        {
            using (Start())
            {
                // A call with an empty or wrong third argument is refused with 401.
                Assert.Equal(401, TestCase.Call("GET", "case", "").Status);
                Assert.Equal(401, TestCase.Call("GET", "case", "WRONG").Status);
                Assert.Equal(404, TestCase.Call("GET", "nowhere").Status);
                // An unknown ticker, an unsupported order type and an unknown action are each
                // answered with 400.
                Assert.Equal(400, TestCase.Call("GET", "securities?ticker=NOPE").Status);
                Assert.Equal(400, TestCase.Call("POST", "orders?ticker=CRZY&type=STOP&quantity=1&action=BUY").Status);
                Assert.Equal(400, TestCase.Call("POST", "orders?ticker=CRZY&type=MARKET&quantity=1&action=HOLD").Status);

                // A refusal of the server's comes back with its message.
                var shortsale = TestCase.Call("POST", "orders?ticker=TAME&type=MARKET&quantity=1&action=SELL");
                // TAME disallows shorts and the trader holds none, so the server refuses the sale
                // with 500.
                Assert.Equal(500, shortsale.Status);
                Assert.Equal("Short selling is not allowed for TAME.", (string)shortsale.Body["message"]);

                // SLOW allows 2 orders a second.
                var answers = Enumerable.Range(0, 3).Select(i => TestCase.Call("POST", "orders?ticker=SLOW&type=LIMIT&quantity=1&action=BUY&price=1")).ToArray();
                // The third order within the second gets 429, with a Retry-After header and a
                // positive retry_in in the body.
                Assert.Equal(429, answers[2].Status);
                Assert.Contains("Retry-After", answers[2].Response.Headers.ToString());
                Assert.True((decimal)answers[2].Body["retry_in"] > 0);

                // After the 60-tick case stops, orders are refused with 401, while case reads
                // still answer 200.
                Assert.True(TestCase.WaitFor(() => Game.State.Current.Status == GameStatus.STOPPED, 10));
                Assert.Equal(401, TestCase.Call("POST", "orders?ticker=TAME&type=MARKET&quantity=1&action=BUY").Status);
                Assert.Equal(200, TestCase.Call("GET", "case").Status);
            }
        }

        [Fact]
        public void AnAnswerThatCannotBeWrittenLeavesTheClientRunning()
        {
            // The client runs as a process of its own, since the test host outlives an exception
            // on a pool thread. The port is freed for it.
            Managers.RestServer.Instance?.Stop();
            Managers.RestServer.Instance = null;
            // The child runs CALLANIX.exe under mono, with the trader ID and the written case path
            // as arguments.
            var client = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "CALLANIX.exe T1 \"" + TestCase.Write(Case) + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory
            });
            try
            {
                // A POST without a length: Mono's listener answers it (411) and closes the
                // response before handing the request on.
                string answer = null;
                // Retries while the child is not yet listening, when connecting throws
                // SocketException; 60 is WaitFor's limit for the whole wait.
                Assert.True(TestCase.WaitFor(() =>
                {
                    try
                    {
                        using (var socket = new System.Net.Sockets.TcpClient("127.0.0.1", Properties.Settings.Default.APIPort))
                        {
                            // Sends a bare request line and Host header, with no Content-Length
                            // and no body.
                            var request = System.Text.Encoding.ASCII.GetBytes("POST /v1/commands/cancel?all=1 HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                            socket.GetStream().Write(request, 0, request.Length);
                            // Only the status line is read.
                            answer = new System.IO.StreamReader(socket.GetStream()).ReadLine();
                            return true;
                        }
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        return false;
                    }
                }, 60));
                Assert.Contains("411", answer);
                // The child must still be running after 3 seconds for the test to pass.
                Assert.False(client.WaitForExit(3000));
            }
            finally
            {
                // The child is killed whether or not the assertions passed.
                if (!client.HasExited)
                    client.Kill();
            }
        }
    }
}
