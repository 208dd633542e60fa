/*
 * Runs one trading case through the REST API as trader T1 and checks an ETF conversion, a
 * converter lease with a timed conversion, the error statuses, unleasing and the asset history.
 * Every request goes through Call, which fails the test on any unexpected status. Each step builds
 * on the positions the step before left.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALLANIX.Tests
{
    /// <summary>
    /// Assets and leases through the REST API, as the client joins it.
    /// </summary>
    public class AssetTests
    {
        /// <summary>
        /// T1 starts with 10 CRZY and 20 TAME, CONV turns 2 TAME into 1 CRZY over 3 ticks, and
        /// VAULT is hidden and excluded.
        /// </summary>
        const string Case = @"{
            'Name': 'Asset Case', 'TicksPerPeriod': 60, 'Periods': 1, 'TickLength': 100,
            'IsAPIEnabled': true, 'APIOrdersPerSecond': 100,
            'Traders': [ { 'TraderID': 'T1', 'FirstName': 'Ann', 'LastName': 'Lee', 'ClientType': 'Trader' } ],
            'TraderDetails': [ { 'TraderID': 'T1', 'Positions': [ { 'Ticker': 'CRZY', 'Position': 10 }, { 'Ticker': 'TAME', 'Position': 20 } ] } ],
            'Securities': [
                { 'Ticker': 'CRZY', 'StartPrice': 25, 'VolumeDecimals': 0 },
                { 'Ticker': 'TAME', 'StartPrice': 10, 'VolumeDecimals': 0 },
                { 'Ticker': 'CT', 'StartPrice': 35, 'VolumeDecimals': 0 } ],
            'Assets': [
                { 'Ticker': 'ETF-CT', 'Type': 'ETF', 'TotalQuantity': 1, 'ConvertFrom': [ { 'Ticker': 'CRZY', 'Weight': 1 }, { 'Ticker': 'TAME', 'Weight': 1 } ], 'ConvertTo': [ { 'Ticker': 'CT', 'Weight': 1 } ] },
                { 'Ticker': 'CONV', 'Type': 'CONVERTER', 'TotalQuantity': 1, 'LeasePrice': 500, 'TicksPerLease': 30, 'TicksPerConversion': 3,
                  'ConvertFrom': [ { 'Ticker': 'TAME', 'Weight': 2 } ], 'ConvertTo': [ { 'Ticker': 'CRZY', 'Weight': 1 } ] },
                { 'Ticker': 'VAULT', 'Type': 'CONTAINER', 'TotalQuantity': 1, 'LeasePrice': 100, 'TicksPerLease': 60, 'IsHiddenAndExcluded': true } ]
        }";

        static JToken Call(string method, string path, int status = 200)
        {
            var answer = TestCase.Call(method, path);
            // The body is the failure message, so a wrong status shows the server's answer.
            Assert.True(answer.Status == status, answer.Body.ToString());
            return answer.Body;
        }

        static decimal Position(string ticker)
        {
            return (decimal)Call("GET", "securities?ticker=" + ticker)[0]["position"];
        }

        [Fact]
        public void AssetsConvertLeaseAndLog()
        {
            using (new TestCase(TestCase.Write(Case), "T1"))
            {
                Assert.True(TestCase.WaitFor(() => Game.State.Current.Tick >= 2));
                Assert.Equal(new[] { "ETF-CT", "CONV" }, Call("GET", "assets").Select(a => (string)a["ticker"]));
                // VAULT is hidden and excluded, so the list leaves it out and asking for it by
                // ticker gets 400.
                Call("GET", "assets?ticker=VAULT", 400);

                // An ETF conversion moves the positions by the weights at once.
                Call("POST", "leases?ticker=ETF-CT&from1=CRZY&quantity1=4&from2=TAME&quantity2=4");
                // 10 − 4 = 6 CRZY and 20 − 4 = 16 TAME, and the 4 + 4 in become 4 CT at weight 1.
                Assert.Equal(new[] { 6m, 16m, 4m }, new[] { "CRZY", "TAME", "CT" }.Select(Position));

                var lease = Call("POST", "leases?ticker=CONV");
                int id = (int)lease["id"];
                // 30 ticks on, rolling into the next period past tick 60.
                Assert.Equal(((int)lease["start_lease_tick"] + 29) % 60 + 1, (int)lease["next_lease_tick"]);
                // CONV has a total quantity of 1, so this lease takes the only one and a second
                // lease gets 500.
                Assert.Equal(0, (int)Call("GET", "assets?ticker=CONV")[0]["leasable"]);
                Call("POST", "leases?ticker=CONV", 500);
                Call("GET", "leases/999", 400);

                // On the lease the conversion finishes after the asset's ticks per conversion.
                var converting = Call("POST", $"leases/{id}?from1=TAME&quantity1=6");
                // 16 − 6 = 10 TAME leave at once, and the 6 at weight 2 come back as 3 CRZY (6 + 3
                // = 9) once the conversion finishes.
                Assert.Equal(10m, Position("TAME"));
                Assert.Equal((int)converting["convert_finish_tick"], (int)Call("GET", "leases/" + id)["convert_finish_tick"]);
                Assert.True(TestCase.WaitFor(() => Position("CRZY") == 9m));
                // Once the conversion has finished, the lease carries no finish tick.
                Assert.Null((int?)Call("GET", "leases/" + id)["convert_finish_tick"]);

                // 1.5 has decimals the zero-volume-decimal tickers don't allow, giving 400, and 50
                // is more than the 9 CRZY and 10 TAME held, giving 500.
                Call("POST", "leases?ticker=ETF-CT&from1=CRZY&quantity1=1.5&from2=TAME&quantity2=1.5", 400);
                Call("POST", "leases?ticker=ETF-CT&from1=CRZY&quantity1=50&from2=TAME&quantity2=50", 500);

                Call("DELETE", "leases/" + id);
                Assert.Empty(Call("GET", "leases"));
                // The history is newest first: the unlease, the finished conversion, the
                // conversion's use of the lease, the lease, then the ETF use.
                Assert.Equal(new[] { "UNLEASE", "CONVERSION_FINISHED", "USE", "LEASE", "USE" }, Call("GET", "assets/history").Select(e => (string)e["type"]));
                // Last is CONV's oldest entry, the lease, at its lease price of 500.
                Assert.Equal(500m, (decimal)Call("GET", "assets/history?ticker=CONV").Last()["price"]);
            }
        }
    }
}
