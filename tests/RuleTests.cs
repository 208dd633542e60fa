/*
 * Checks the rules under the REST API without a running server: token-bucket refills, a throttled
 * queue that checks a per-security bucket against a global one, queued orders held while the game
 * is stopped, route matching, and tender expiry. The queue and tender tests read the static
 * Game.State, so each rebuilds it with LoginWithoutServer before use. State left by one test is
 * replaced by the next such call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALLANIX.Common;
using CALLANIX.Managers;
using Xunit;

namespace CALLANIX.Tests
{
    /// <summary>
    /// The rules under the REST API: rate limits, routes and tenders.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// A state as a login would give it, without a server: CRZY one order a second, TAME
        /// the general ten.
        /// </summary>
        static void LoginWithoutServer()
        {
            // Replaces the static state outright, dropping anything an earlier test left in it.
            // Tick 10 is the tick that the tender test's row expires on.
            Game.State = new GameState(new LoginMessage
            {
                General = new GeneralMessage { TicksPerPeriod = 100, Periods = 1, APIOrdersPerSecond = 10, IsAPIEnabled = true },
                Current = new CurrentMessage { Period = 1, Tick = 10, Status = GameStatus.RUN },
                Trader = new TraderMessage { TraderID = "T1" },
                Securities = new List<SecurityParameters>
                {
                    new SecurityParameters { Ticker = "CRZY", StartPrice = 25, APIOrdersPerSecond = 1 },
                    new SecurityParameters { Ticker = "TAME", StartPrice = 10 }
                }
            });
        }

        [Fact]
        public void BucketRefillsByWholeIntervalsOnly()
        {
            var bucket = new TokenBucket(5);
            var start = DateTime.Now;
            // Refilling at start fixes LastUpdate, so the drain and the later refill are measured
            // from one known instant.
            bucket.Refill(start);
            bucket.TakeTokens(5);

            // Only whole intervals are added: two fit in 450 ms, which leaves LastUpdate at 400 ms
            // rather than at 450.
            bucket.Refill(start.AddMilliseconds(450));

            Assert.Equal(2, bucket.Bucket);
            // The 50 ms left over count towards the next token.
            Assert.Equal(start.AddMilliseconds(400), bucket.LastUpdate);
        }

        [Fact]
        public void BlockedSecurityDoesNotDrainTheGlobalBucket()
        {
            var global = new TokenBucket(10);
            // The queue takes the shared ten-token global bucket plus a rate of one for this
            // security.
            var queue = new ThrottledQueue(global, 1);
            queue.Bucket.ResetAll(DateTime.Now);

            // The first order takes a token from each bucket. The second is refused by the
            // security's own bucket.
            Assert.True(queue.TryConsume(1, out _));
            Assert.False(queue.TryConsume(1, out var wait));

            // Global still holds 9, so the refusal took nothing from it.
            Assert.Equal(9, global.Bucket);
            Assert.True(wait > TimeSpan.Zero);
        }

        [Fact]
        public void QueuedOrdersRunOldestFirstAndOnlyWhileRunning()
        {
            LoginWithoutServer();
            RateLimitManager.Initialize();
            Game.RaiseReset();
            var ran = new ConcurrentQueue<string>();
            // With the game stopped, queued actions are held and none of them runs.
            Game.State.Current.Status = GameStatus.STOPPED;

            // The second CRZY order waits a second for CRZY's bucket, so TAME's goes before it.
            Assert.True(RateLimitManager.TryConsume("CRZY", out _, out _));
            RateLimitManager.Queue("CRZY", () => ran.Enqueue("CRZY 1"));
            RateLimitManager.Queue("TAME", () => ran.Enqueue("TAME"));
            RateLimitManager.Queue("CRZY", () => ran.Enqueue("CRZY 2"));
            // Waiting 300 ms and finding nothing run shows the hold comes from the status, not
            // from a delay.
            Thread.Sleep(300);
            Assert.Empty(ran);
            // TAME has a token to spare, yet the direct consume is refused and reports queued,
            // because an order for it is already waiting.
            Assert.False(RateLimitManager.TryConsume("TAME", out _, out bool queued));
            Assert.True(queued);

            Game.State.Current.Status = GameStatus.RUN;
            // Setting RUN alone does nothing here: raising the status update is what lets the
            // waiting orders run.
            GameManager.RaiseStatusUpdated();
            Assert.True(SpinWait.SpinUntil(() => ran.Count == 3, 5000));
            Assert.Equal(new[] { "TAME", "CRZY 1", "CRZY 2" }, ran);
        }

        [Fact]
        public void RoutesMatchTheVerbExactlyAndThePathInAnyCase()
        {
            var route = new Route("GET", "^/v1/orders/([0-9]+)$", (context, pathparams) => null);

            // The path matches in any case, and each capture group comes back as a path parameter,
            // here "12".
            Assert.True(route.IsMatch("GET", "/V1/Orders/12", out var pathparams));
            Assert.Equal(new[] { "12" }, pathparams);
            // A lower-case verb fails even though the path matches, and a failed match returns
            // empty parameters.
            Assert.False(route.IsMatch("get", "/v1/orders/12", out pathparams));
            Assert.Empty(pathparams);
            // The trailing $ rejects a path with an extra segment.
            Assert.False(route.IsMatch("GET", "/v1/orders/12/x", out _));
        }

        [Fact]
        public void TenderTakesBidsUpToItsExpiryTick()
        {
            LoginWithoutServer();
            var row = Game.State.LiveTendersTable.NewRow();
            row["ID"] = 7;
            row["ExpireTick"] = 10;
            Game.State.LiveTendersTable.Rows.Add(row);

            // The current tick is 10, equal to ExpireTick, so a bid on the expiry tick itself is
            // still taken.
            Assert.True(TenderManager.IsBidValid(7, 1, out _));
            Game.State.Current.Tick = 11;
            Assert.False(TenderManager.IsBidValid(7, 1, out string expired));
            Assert.Equal("Tender has already expired.", expired);
            Assert.False(TenderManager.IsBidValid(8, 1, out string unknown));
            Assert.Equal("Invalid tender ID.", unknown);
        }
    }
}
