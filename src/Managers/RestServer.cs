/*
 * Serves the running simulation's game state over a local HTTP JSON API. A singleton server binds
 * an HttpListener under the v1/ prefix and accepts each request on a thread-pool thread.
 * HandleRequest checks the login, the API key, the simulation's API switch and the run state, then
 * matches the method and path against the route table built in the constructor. Matched handlers
 * run on the main client thread, read Game.State tables and views, or submit orders, asset leases
 * and tender bids through ServiceManager, RateLimitManager and TenderManager. Handlers report
 * client errors by throwing RestException, which HandleRequest turns into a status code and a JSON
 * error body. StartServer creates the instance and, on first use, generates and saves an API key;
 * RestartIfPortChanged rebuilds the instance when the configured port differs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using CALLANIX.Common;

namespace CALLANIX.Managers
{
    /// <summary>
    /// One instance serves all requests; route handlers share the listener, the route list and
    /// Game.State, and the static members let settings code start, restart and observe it.
    /// </summary>
    class RestServer
    {
        /// <summary>
        /// Port the listener binds; RestartIfPortChanged compares it against the saved setting to
        /// decide whether to rebuild.
        /// </summary>
        public int Port;
        /// <summary>
        /// True when Run bound the wildcard host rather than localhost; reset to false when the
        /// accept loop ends on an exception, and reported through StateChanged.
        /// </summary>
        public bool IsPublic;
        /// <summary>
        /// The single server created by StartServer; RestartIfPortChanged sets it to null before a
        /// new one is made.
        /// </summary>
        public static RestServer Instance;

        /// <summary>
        /// Raised with (listening, public); starting from an empty delegate means raising it needs
        /// no null check even when nothing has subscribed.
        /// </summary>
        public static event Action<bool, bool> StateChanged = delegate (bool l, bool p) { };

        /// <summary>
        /// HandleRequest checks these in insertion order and the first route whose method and
        /// pattern match wins, so order matters if patterns overlap.
        /// </summary>
        private List<Route> Routes = new List<Route>();
        /// <summary>
        /// Created once per instance; Stop also closes it, and RestartIfPortChanged builds a new
        /// instance afterwards.
        /// </summary>
        private readonly HttpListener Listener = new HttpListener();

        /// <summary>
        /// Message of the last exception from StartServer, cleared at the start of each attempt so
        /// callers can show why the server is not running.
        /// </summary>
        public static string LastError = null;

    #region structs
        /// <summary>
        /// JSON shape for one order, used for book entries, order queries and AddOrder results.
        /// Field names are the JSON property names, and the nullable fields serialize as null for
        /// market prices, dry-run ids and zero VWAP.
        /// </summary>
        struct IAddOrderResult
        {
            public int? order_id;
            public int period;
            public int tick;
            public string trader_id;
            public string ticker;
            public decimal quantity;
            public decimal? price;
            public string type;
            public string action;
            public decimal quantity_filled;
            public decimal? vwap;
            public string status;
        }
    #endregion structs

    #region rest_helpers
        /// <summary>
        /// Converts an order row from either the live table or the history table into the API
        /// shape. Volume is signed, positive for buys; quantity is its absolute value and
        /// quantity_filled is that value minus VolumeRemaining. Example: Volume -500 with
        /// VolumeRemaining 200 gives quantity 500, action SELL and quantity_filled 300.
        /// </summary>
        private IAddOrderResult FromOrderDataTableRow(DataRow row)
        {
            var type = row.Field<OrderType>("Type");
            var volume = row.Field<decimal>("Volume");
            var volumeremaining = row.Field<decimal>("VolumeRemaining");
            var vwap = row.Field<decimal>("VWAP");
            var status = default(string);
            var traderid = default(string);

            // The table name decides status and trader. Live rows are always OPEN and carry their
            // own trader; history rows carry their stored status and are attributed to the
            // logged-in trader. A row from any other table leaves both null.
            if (row.Table.TableName == "OrderTable") {
                status = "OPEN";
                traderid = row.Field<string>("TraderID");
            } else if (row.Table.TableName == "OrderHistoryTable") {
                var orderstatus = row.Field<OrderStatus>("Status");
                status = orderstatus.ToString();
                traderid = Game.State.Trader.TraderID;
            }

            // Price is left out for market orders, and a VWAP of zero is sent as null rather than
            // 0.
            return new IAddOrderResult
            {
                order_id = row.Field<int>("ID"),
                period = row.Field<int>("Period"),
                tick = row.Field<int>("Tick"),
                trader_id = traderid,
                ticker = row.Field<string>("Ticker"),
                quantity = Math.Abs(volume),
                price = type != OrderType.MARKET ? row.Field<decimal?>("Price") : default(decimal?),
                type = type.ToString(),
                action = volume > decimal.Zero ? "BUY" : "SELL",
                quantity_filled = Math.Abs(volume) - volumeremaining,
                vwap = vwap != decimal.Zero ? vwap : default(decimal?),
                status = status
            };
        }

        /// <summary>
        /// Throws a 400 unless the ticker is a key of Game.State.Securities; later code indexes
        /// Securities[ticker] directly and relies on this check having passed.
        /// </summary>
        private void ValidateTicker(string ticker)
        {
            if (string.IsNullOrEmpty(ticker) || !Game.State.Securities.ContainsKey(ticker))
                throw new RestException("BAD_REQUEST", $"Invalid ticker {ticker}.", 400);
        }

        /// <summary>
        /// An asset must exist in AssetInfoTable and must not be flagged IsHiddenAndExcluded, so
        /// hidden assets are rejected exactly as unknown ones are. A null or empty ticker skips
        /// Find and fails the check.
        /// </summary>
        private void ValidateAsset(string ticker)
        {
            var row = string.IsNullOrEmpty(ticker) ? null : Game.State.AssetInfoTable.Rows.Find(ticker);

            if (row == null || row.Field<bool>("IsHiddenAndExcluded"))
                throw new RestException("BAD_REQUEST", $"Invalid asset {ticker}.", 400);
        }

        /// <summary>
        /// Only ids present in LiveTendersTable pass; any other id gets a 400.
        /// </summary>
        private void ValidateTender(int id)
        {
            if (Game.State.LiveTendersTable.Rows.Find(id) == null)
                throw new RestException("BAD_REQUEST", $"Invalid tender id {id}.", 400);
        }

        /// <summary>
        /// Simulates a market order walking the given book view from index 0. It fills each row's
        /// VolumeRemaining until the requested volume is used up or the view ends, and returns the
        /// running VWAP from MathHelper.CalculateVWAP together with the volume left unfilled.
        /// Example: 150 against rows of 100 and 100 fills 100, then 50, and leaves 0; 300 against
        /// the same rows leaves 100.
        /// </summary>
        private Tuple<decimal, decimal> MarketOrderVWAP(UpdateableDataView view, decimal volume)
        {
            var vwap = default(decimal);
            var volumeremaining = volume;

            for (int i = 0; i < view.Count && volumeremaining > decimal.Zero; i++)
            {
                var fillvolume = Math.Min(Convert.ToDecimal(view[i]["VolumeRemaining"]), volumeremaining);

                // Passes the VWAP so far, the volume already filled (volume minus remaining), this
                // fill's size and its price, so each step folds one more fill into the average.
                vwap = MathHelper.CalculateVWAP(vwap, (volume - volumeremaining), fillvolume, Convert.ToDecimal(view[i]["Price"]));
                volumeremaining -= fillvolume;
            }

            return Tuple.Create(vwap, volumeremaining);
        }
    #endregion rest_helpers

    #region rest_routes
        /// <summary>
        /// Builds the route table. Patterns are anchored regular expressions on the absolute path,
        /// and handlers of the id routes read the numeric segment as pathparams[0]. One path can
        /// map to different handlers by method, as with GET, POST and DELETE on a lease id.
        /// </summary>
        public RestServer(int port)
        {
            Port = port;
            Routes.Add(new Route("GET", "^/v1/case$", GetCaseInfo));
            Routes.Add(new Route("GET", "^/v1/trader$", GetTraderInfo));
            Routes.Add(new Route("GET", "^/v1/limits$", GetTradingLimits));
            Routes.Add(new Route("GET", "^/v1/news$", GetNews));
            Routes.Add(new Route("GET", "^/v1/securities$", GetSecurities));
            Routes.Add(new Route("GET", "^/v1/securities/book$", GetSecurityBook));
            Routes.Add(new Route("GET", "^/v1/securities/tas$", GetSecurityTimeAndSales));
            Routes.Add(new Route("GET", "^/v1/securities/history$", GetSecurityHistory));
            Routes.Add(new Route("GET", "^/v1/assets$", GetAssets));
            Routes.Add(new Route("GET", "^/v1/assets/history$", GetAssetLog));
            Routes.Add(new Route("GET", "^/v1/leases$", GetLeases));
            Routes.Add(new Route("POST", "^/v1/leases$", LeaseOrUseAsset));
            Routes.Add(new Route("GET", "^/v1/leases/([0-9]+)$", GetLease));
            Routes.Add(new Route("DELETE", "^/v1/leases/([0-9]+)$", UnleaseAsset));
            Routes.Add(new Route("POST", "^/v1/leases/([0-9]+)$", UseLeasedAsset));
            Routes.Add(new Route("GET", "^/v1/orders$", GetOrders));
            Routes.Add(new Route("GET", "^/v1/orders/([0-9]+)$", GetOrder));
            Routes.Add(new Route("POST", "^/v1/orders$", AddOrder));
            Routes.Add(new Route("DELETE", "^/v1/orders/([0-9]+)$", CancelOrder));
            Routes.Add(new Route("GET", "^/v1/tenders$", GetTenders));
            Routes.Add(new Route("POST", "^/v1/tenders/([0-9]+)$", AcceptTender));
            Routes.Add(new Route("DELETE", "^/v1/tenders/([0-9]+)$", DeclineTender));
            Routes.Add(new Route("POST", "^/v1/commands/cancel$", BulkCancelOrders));
        }

        /// <summary>
        /// Snapshot of simulation settings and of the current period, tick and status; being a GET,
        /// it also answers while the simulation is not running.
        /// </summary>
        private object GetCaseInfo(HttpListenerContext context, string[] pathparams)
        {
            return new
            {
                name = Game.State.General.SimulationName,
                period = Game.State.Current.Period,
                tick = Game.State.Current.Tick,
                ticks_per_period = Game.State.General.TicksPerPeriod,
                total_periods = Game.State.General.Periods,
                status = Game.State.Current.Status.ToString(),
                is_trading_limits_enabled = Game.State.General.IsEnforceTradingLimits
            };
        }

        /// <summary>
        /// Identity of the logged-in trader together with the net liquidation value from
        /// Game.State.
        /// </summary>
        private object GetTraderInfo(HttpListenerContext context, string[] pathparams)
        {
            return new
            {
                trader_id = Game.State.Trader.TraderID,
                first_name = Game.State.Trader.FirstName,
                last_name = Game.State.Trader.LastName,
                nlv = Game.State.NLV
            };
        }

        /// <summary>
        /// Lists one entry per risk type that also has a row in TradingLimitTable, and risk types
        /// without a row are left out. Current gross and net come from the table; limits and fines
        /// come from the risk type settings.
        /// </summary>
        private object GetTradingLimits(HttpListenerContext context, string[] pathparams)
        {
            var rows = new List<object>();

            foreach (var kv in Game.State.RiskTypes)
            {
                var row = Game.State.TradingLimitTable.Rows.Find(kv.Key);
                if (row != null)
                    rows.Add(new
                    {
                        ticker = row["Name"],
                        gross = row["Gross"],
                        net = row["Net"],
                        gross_limit = kv.Value.GrossRiskLimit,
                        net_limit = kv.Value.NetRiskLimit,
                        gross_fine = kv.Value.GrossRiskFine,
                        net_fine = kv.Value.NetRiskFine
                    });
            }

            return rows;
        }

        /// <summary>
        /// Lists visible assets, optionally narrowed to one ticker; an unknown or hidden ticker
        /// filter gives a 400 rather than an empty list.
        /// </summary>
        private object GetAssets(HttpListenerContext context, string[] pathparams)
        {
            var queryticker = context.Request.QueryString["ticker"];
            if (!string.IsNullOrEmpty(queryticker))
                ValidateAsset(queryticker);

            var rows = new List<object>();

            foreach (DataRow row in Game.State.AssetInfoTable.Rows)
            {
                var ticker = row.Field<string>("Ticker");

                if (!string.IsNullOrEmpty(queryticker) && ticker != queryticker)
                    continue;

                if (row.Field<bool>("IsHiddenAndExcluded"))
                    continue;

                var fromlist = new List<object>();

                // ConvertFrom and ConvertTo may be DBNull, and in that case an empty list is sent
                // instead of null.
                if (row["ConvertFrom"] != DBNull.Value)
                    foreach (var tickerweight in row.Field<TickerWeight[]>("ConvertFrom"))
                        fromlist.Add(new
                        {
                            ticker = tickerweight.Ticker,
                            quantity = tickerweight.Weight
                        });

                var tolist = new List<object>();

                if (row["ConvertTo"] != DBNull.Value)
                    foreach (var tickerweight in row.Field<TickerWeight[]>("ConvertTo"))
                        tolist.Add(new
                        {
                            ticker = tickerweight.Ticker,
                            quantity = tickerweight.Weight
                        });

                // leasable is total minus leased, so 5 total with 2 leases gives 3. is_active
                // holds when the current period lies within StartPeriod..StopPeriod inclusive, and
                // containment is null when its column is DBNull.
                rows.Add(new
                {
                    ticker = ticker,
                    type = row.Field<AssetType>("Type").ToString(),
                    description = row["Description"],
                    available = row["TotalQuantity"],
                    leasable = row.Field<int>("TotalQuantity") - row.Field<int>("LeaseCount"),
                    lease_cost = row["LeasePrice"],
                    convert_from = fromlist,
                    convert_to = tolist,
                    containment = row["Containment"] != DBNull.Value ? new { ticker = row.Field<TickerWeight>("Containment").Ticker, quantity = row.Field<TickerWeight>("Containment").Weight } : null,
                    ticks_per_conversion = row["TicksPerConversion"],
                    ticks_per_lease = row["TicksPerLease"],
                    is_active = (row.Field<int>("StartPeriod") <= Game.State.Current.Period && row.Field<int>("StopPeriod") >= Game.State.Current.Period),
                    start_period = row["StartPeriod"],
                    stop_period = row["StopPeriod"]
                });
            }

            return rows;
        }

        /// <summary>
        /// Lists every row of AssetTable, each joined to AssetInfoTable for its type. Null
        /// conversion arrays become empty lists, and lease and conversion period and tick fields
        /// stay null when unset.
        /// </summary>
        private object GetLeases(HttpListenerContext context, string[] pathparams)
        {
            var rows = new List<object>();

            foreach (DataRow row in Game.State.AssetTable.Rows)
            {
                var info = Game.State.AssetInfoTable.Rows.Find(row.Field<string>("Ticker"));

                rows.Add(new
                {
                    id = row.Field<int>("ID"),
                    ticker = row.Field<string>("Ticker"),
                    type = info.Field<AssetType>("Type").ToString(),
                    start_lease_period = row.Field<int?>("StartLeasePeriod"),
                    start_lease_tick = row.Field<int?>("StartLeaseTick"),
                    next_lease_period = row.Field<int?>("NextLeasePeriod"),
                    next_lease_tick = row.Field<int?>("NextLeaseTick"),
                    convert_from = (row.Field<TickerWeight[]>("ConvertFrom") ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                    convert_to = (row.Field<TickerWeight[]>("ConvertTo") ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                    convert_finish_period = row.Field<int?>("ConvertFinishPeriod"),
                    convert_finish_tick = row.Field<int?>("ConvertFinishTick"),
                    containment_usage = row.Field<int?>("ContainmentUsage")
                });
            }
            return rows;
        }

        /// <summary>
        /// Same shape as one GetLeases entry, for the id in the path; an unknown id gives a 400.
        /// </summary>
        private object GetLease(HttpListenerContext context, string[] pathparams)
        {
            var id = Convert.ToInt32(pathparams[0]);
            var row = Game.State.AssetTable.Rows.Find(id);

            if (row == null)
                throw new RestException("BAD_REQUEST", $"Invalid lease id {id}.", 400);

            var info = Game.State.AssetInfoTable.Rows.Find(row.Field<string>("Ticker"));

            return new
            {
                id = row.Field<int>("ID"),
                ticker = row.Field<string>("Ticker"),
                type = info.Field<AssetType>("Type").ToString(),
                start_lease_period = row.Field<int?>("StartLeasePeriod"),
                start_lease_tick = row.Field<int?>("StartLeaseTick"),
                next_lease_period = row.Field<int?>("NextLeasePeriod"),
                next_lease_tick = row.Field<int?>("NextLeaseTick"),
                convert_from = (row.Field<TickerWeight[]>("ConvertFrom") ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                convert_to = (row.Field<TickerWeight[]>("ConvertTo") ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                convert_finish_period = row.Field<int?>("ConvertFinishPeriod"),
                convert_finish_tick = row.Field<int?>("ConvertFinishTick"),
                containment_usage = row.Field<int?>("ContainmentUsage")
            };
        }

        /// <summary>
        /// Leases an asset, or uses it to convert inputs, depending on the query. Input legs come
        /// as numbered pairs from1/quantity1, from2/quantity2 and so on. Each leg's ticker must be
        /// a security, and its quantity must be positive and within that security's volume
        /// decimals.
        /// </summary>
        private object LeaseOrUseAsset(HttpListenerContext context, string[] pathparams)
        {
            if (Game.State.General.APIOrdersPerSecond <= 0)
                throw new RestException("FORBIDDEN", "API order submission has been disabled for this simulation.", 403);

            var queryticker = context.Request.QueryString["ticker"];
            ValidateAsset(queryticker);

            var assettype = Game.State.AssetInfoTable.Rows.Find(queryticker).Field<AssetType>("Type");

            var from = new List<TickerWeight>();

            // Reading stops at the first index where either from{i} or quantity{i} is missing, so
            // from1 and from3 without from2 ends the list after leg 1.
            for (int i = 1; context.Request.QueryString["from" + i] != null && context.Request.QueryString["quantity" + i] != null; i++) {
                var ticker =  context.Request.QueryString["from" + i];
                var quantity = Convert.ToDecimal(context.Request.QueryString["quantity" + i], CultureInfo.InvariantCulture);

                ValidateTicker(ticker);

                if (quantity <= decimal.Zero)
                    throw new RestException("BAD_REQUEST", $"Quantity of {ticker} must be non-zero.", 400);

                var digits = Game.State.Securities[ticker].Parameters.VolumeDecimals;
                // Rounding serves as a precision check. With VolumeDecimals 2, 1.234 rounds to
                // 1.23, differs from the input and is rejected, while 1.23 passes unchanged.
                var rounded = Math.Round(quantity, digits);

                if (rounded != quantity)
                    throw new RestException("BAD_REQUEST", $"Quantity for {ticker} has too many decimal places (maximum {digits}).", 400);

                from.Add(new TickerWeight(ticker, rounded));
            }

            var result = default(AssetUpdateMessage);

            // Any input legs, or an ETF asset even without legs, go to UseAsset2; otherwise the
            // request is a plain lease through LeaseAsset2.
            if (from.Count > 0 || assettype == AssetType.ETF) {
                result = ServiceManager.Execute(p => p.UseAsset2(queryticker, from.ToArray()));
            } else {
                result = ServiceManager.Execute(p => p.LeaseAsset2(queryticker));
            }

            // The reply is built from the AssetUpdateMessage the service returned, with only the
            // type looked up in AssetInfoTable.
            return new
            {
                id = result.ID,
                ticker = result.Ticker,
                type = Game.State.AssetInfoTable.Rows.Find(result.Ticker).Field<AssetType>("Type").ToString(),
                start_lease_period = result.StartLeasePeriod,
                start_lease_tick = result.StartLeaseTick,
                next_lease_period = result.NextLeasePeriod,
                next_lease_tick = result.NextLeaseTick,
                convert_from = (result.ConvertFrom ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                convert_to = (result.ConvertTo ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                convert_finish_period = result.ConvertFinishPeriod,
                convert_finish_tick = result.ConvertFinishTick,
                containment_usage = result.ContainmentUsage
            };
        }

        /// <summary>
        /// Ends the lease with the given id once it is found in AssetTable; the reply carries only
        /// a success flag.
        /// </summary>
        private object UnleaseAsset(HttpListenerContext context, string[] pathparams)
        {
            if (Game.State.General.APIOrdersPerSecond <= 0)
                throw new RestException("FORBIDDEN", "API order submission has been disabled for this simulation.", 403);

            var id = Convert.ToInt32(pathparams[0]);
            var row = Game.State.AssetTable.Rows.Find(id);

            if (row == null)
                throw new RestException("BAD_REQUEST", $"Invalid lease id {id}.", 400);

            ServiceManager.Execute(p => p.UnleaseAsset(id));

            return new { success = true };
        }

        /// <summary>
        /// Runs a conversion on an already leased asset, reading input legs under the same numbered
        /// from/quantity rules as LeaseOrUseAsset; with no legs, UseLeasedAsset2 receives an empty
        /// array.
        /// </summary>
        private object UseLeasedAsset(HttpListenerContext context, string[] pathparams)
        {
            if (Game.State.General.APIOrdersPerSecond <= 0)
                throw new RestException("FORBIDDEN", "API order submission has been disabled for this simulation.", 403);
            
            var id = Convert.ToInt32(pathparams[0]);
            var row = Game.State.AssetTable.Rows.Find(id);

            if (row == null)
                throw new RestException("BAD_REQUEST", $"Invalid lease id {id}.", 400);

            var from = new List<TickerWeight>();

            for (int i = 1; context.Request.QueryString["from" + i] != null && context.Request.QueryString["quantity" + i] != null; i++) {
                var ticker =  context.Request.QueryString["from" + i];
                var quantity = Convert.ToDecimal(context.Request.QueryString["quantity" + i], CultureInfo.InvariantCulture);

                ValidateTicker(ticker);

                if (quantity <= decimal.Zero)
                    throw new RestException("BAD_REQUEST", $"Quantity of {ticker} must be non-zero.", 400);

                var digits = Game.State.Securities[ticker].Parameters.VolumeDecimals;
                var rounded = Math.Round(quantity, digits);

                if (rounded != quantity)
                    throw new RestException("BAD_REQUEST", $"Quantity for {ticker} has too many decimal places (maximum {digits}).", 400);

                from.Add(new TickerWeight(ticker, rounded));
            }

            var result = ServiceManager.Execute(p => p.UseLeasedAsset2(id, from.ToArray()));

            return new
            {
                id = result.ID,
                ticker = result.Ticker,
                type = Game.State.AssetInfoTable.Rows.Find(result.Ticker).Field<AssetType>("Type").ToString(),
                start_lease_period = result.StartLeasePeriod,
                start_lease_tick = result.StartLeaseTick,
                next_lease_period = result.NextLeasePeriod,
                next_lease_tick = result.NextLeaseTick,
                convert_from = (result.ConvertFrom ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                convert_to = (result.ConvertTo ?? new TickerWeight[] {}).Select(tw => new { ticker = tw.Ticker, quantity = tw.Weight }),
                convert_finish_period = result.ConvertFinishPeriod,
                convert_finish_tick = result.ConvertFinishTick,
                containment_usage = result.ContainmentUsage
            };
        }

        /// <summary>
        /// Lists securities, optionally one ticker, that have a row in PortfolioTable, and skips
        /// any security without one. Position, average price, NLV and P&amp;L come from that row;
        /// quotes and settings come from the security object.
        /// </summary>
        private object GetSecurities(HttpListenerContext context, string[] pathparams)
        {
            var ticker = context.Request.QueryString["ticker"];

            if (!string.IsNullOrEmpty(ticker))
                ValidateTicker(ticker);

            var rows = new List<object>();

            foreach (string key in Game.State.Securities.Keys)
            {
                if (!string.IsNullOrEmpty(ticker) && key != ticker)
                    continue;

                var security = Game.State.Securities[key];
                var row = Game.State.PortfolioTable.Rows.Find(key);
                
                if (row != null)
                    rows.Add(new
                    {
                        ticker = security.Parameters.Ticker,
                        type = security.Parameters.Type.ToString(),
                        size = security.Parameters.UnitMultiplier,
                        position = row["Position"],
                        average_price = row["VWAP"],
                        nlv = row["NLV"],
                        last = security.Last,
                        bid = security.Bid,
                        bid_size = security.BidSize,
                        ask = security.Ask,
                        ask_size = security.AskSize,
                        volume = security.Volume,
                        unrealized = row["Unrealized"],
                        realized = row["Realized"],
                        currency = security.Parameters.Currency,
                        vlm = security.Volume,
                        risk_types = security.Parameters.RiskTypes.Select(risk => new { ticker = risk.Ticker, multiplier = risk.Weight }),
                        interest_rate = security.Parameters.InterestRate,
                        is_active = security.Parameters.IsTradeable && security.Parameters.StartPeriod <= Game.State.Current.Period && security.Parameters.StopPeriod >= Game.State.Current.Period,
                        is_short_selling_allowed = security.Parameters.IsShortAllowed,
                        start_period = security.Parameters.StartPeriod,
                        stop_period = security.Parameters.StopPeriod,
                        description = security.Parameters.Description,
                        unit_multiplier = security.Parameters.UnitMultiplier,
                        display_unit = security.Parameters.DisplayUnit,
                        start_price = security.Parameters.StartPrice,
                        min_price = security.Parameters.MinPrice,
                        max_price = security.Parameters.MaxPrice,
                        quoted_decimals = security.Parameters.QuotedDecimals,
                        trading_fee = security.Parameters.TradingFee,
                        limit_order_rebate = security.Parameters.LimitOrderRebate,
                        min_trade_size = security.Parameters.MinTradeSize,
                        max_trade_size = security.Parameters.MaxTradeSize,
                        required_tickers = security.Parameters.RequiredTicker,
                        underlying_tickers = security.Parameters.UnderlyingTickers,
                        bond_coupon = security.Parameters.BondCoupon,
                        interest_payments_per_period = security.Parameters.InterestPaymentsPerPeriod,
                        base_security = security.Parameters.BaseSecurity,
                        fixing_ticker = security.Parameters.FixingTicker,
                        orders_per_second = RateLimitManager.GetOrdersPerSecond(security.Parameters.Ticker),
                        execution_delay_milliseconds = security.Parameters.ExecutionDelayMilliseconds,
                        interest_rate_ticker = security.Parameters.InterestRateTicker,
                        otc_price_range = security.Parameters.OTCPriceRange
                    });
            }

            return rows;
        }

        /// <summary>
        /// Returns up to limit rows (default 20) from the start of each side's view, converted with
        /// FromOrderDataTableRow, so rows from OrderTable report status OPEN.
        /// </summary>
        private object GetSecurityBook(HttpListenerContext context, string[] pathparams)
        {
            var ticker = context.Request.QueryString["ticker"];
            var limit = Convert.ToInt32(context.Request.QueryString["limit"] ?? "20");

            ValidateTicker(ticker);

            var security = Game.State.Securities[ticker];
            var bids = new List<object>();
            var asks = new List<object>();

            for (int i = 0; i < security.BidView.Count && i < limit; i++)
            {
                bids.Add(FromOrderDataTableRow(security.BidView[i].Row));
            }
            for (int i = 0; i < security.AskView.Count && i < limit; i++)
            {
                asks.Add(FromOrderDataTableRow(security.AskView[i].Row));
            }

            return new { bids = bids, asks = asks };
        }

        /// <summary>
        /// Returns trade prints for one ticker in one of two modes. With after, it returns prints
        /// from the end of the view back to the first one whose ID is at or below that value;
        /// otherwise it returns prints of the chosen period within a trailing tick window.
        /// </summary>
        private object GetSecurityTimeAndSales(HttpListenerContext context, string[] pathparams)
        {
            var ticker = context.Request.QueryString["ticker"];
            var period = Convert.ToInt32(context.Request.QueryString["period"] ?? Game.State.Current.Period.ToString());
            var limit = Convert.ToInt32(context.Request.QueryString["limit"] ?? Game.State.General.TicksPerPeriod.ToString());

            ValidateTicker(ticker);

            var prints = new List<object>();
            
            // Loaded before the view is counted and read, so the view reflects the loaded table.
            Game.State.LoadTimeSalesTable();

            var count = Game.State.Securities[ticker].TimeAndSalesView.Count;

            if (context.Request.QueryString["after"] != null)
            {
                var start = Convert.ToInt32(context.Request.QueryString["after"]);

                for (int i = count - 1; i >= 0; i--)
                {
                    var row = Game.State.Securities[ticker].TimeAndSalesView[i].Row;
                    // Results come in reverse view order, and the scan ends at the first such row
                    // rather than skipping it.
                    if (row.Field<long>("ID") <= start)
                        break;

                    prints.Add(new
                    {
                        id = row.Field<long>("ID"),
                        period = row.Field<int>("Period"),
                        tick = row.Field<int>("Tick"),
                        price = row.Field<decimal>("Price"),
                        volume = row.Field<decimal>("Volume")
                    });
                }
            }
            else
            {
                // The window ends at the period's last tick for a past period, otherwise at the
                // current tick. Example: with TicksPerPeriod 300, current period 2 at tick 150 and
                // limit 50, period 2 keeps ticks 100 and up, and period 1 keeps 250 and up.
                var start = ((period < Game.State.Current.Period) ? Game.State.General.TicksPerPeriod : Game.State.Current.Tick) - limit;

                for (int i = count - 1; i >= 0; i--)
                {
                    var row = Game.State.Securities[ticker].TimeAndSalesView[i].Row;
                    // Unlike the after mode, this walks the whole view and skips rows outside the
                    // period or the window.
                    if (row.Field<int>("Period") != period || row.Field<int>("Tick") < start)
                        continue;

                    prints.Add(new
                    {
                        id = row.Field<long>("ID"),
                        period = row.Field<int>("Period"),
                        tick = row.Field<int>("Tick"),
                        price = row.Field<decimal>("Price"),
                        volume = row.Field<decimal>("Volume")
                    });
                }
            }

            return prints;
        }

        /// <summary>
        /// Returns OHLC points from the history chart for a period, trailing limit ticks. Ticks are
        /// numbered from firsttick by position and the list is then reversed, so firsttick 101 with
        /// three points yields ticks 103, 102, 101 in that order.
        /// </summary>
        private object GetSecurityHistory(HttpListenerContext context, string[] pathparams)
        {
            var ticker = context.Request.QueryString["ticker"];
            var period = Convert.ToInt32(context.Request.QueryString["period"] ?? Game.State.Current.Period.ToString());
            var limit = Convert.ToInt32(context.Request.QueryString["limit"] ?? Game.State.General.TicksPerPeriod.ToString());

            ValidateTicker(ticker);

            return Game.State.Securities[ticker].HistoryChart.GetDataTrailing(period, limit, out int firsttick).Select((point, i) => new
            {
                tick = firsttick + i,
                open = point.Open,
                high = point.High,
                low = point.Low,
                close = point.Close
            }).Reverse();
        }

        /// <summary>
        /// Returns asset log entries of one period, optionally for one ticker, in DefaultView
        /// order; limit (default 20) counts matching entries, not scanned rows.
        /// </summary>
        private object GetAssetLog(HttpListenerContext context, string[] pathparams)
        {
            var ticker = context.Request.QueryString["ticker"];
            var period = Convert.ToInt32(context.Request.QueryString["period"] ?? Game.State.Current.Period.ToString());
            var limit = Convert.ToInt32(context.Request.QueryString["limit"] ?? "20");

            if (!string.IsNullOrEmpty(ticker))
                ValidateAsset(ticker);

            var rows = new List<object>();

            for (int i = 0, count = Game.State.AssetLogTable.DefaultView.Count; rows.Count < limit && i < count; i++)
            {
                var row = Game.State.AssetLogTable.DefaultView[i].Row;

                if (!string.IsNullOrEmpty(ticker) && row.Field<string>("Ticker") != ticker)
                    continue;

                if (row.Field<int>("Period") != period)
                    continue;

                // Each TickerWeight array goes through the Json helpers only when the column holds
                // one; an empty column gives null.
                rows.Add(new
                {
                    tick = row.Field<int>("Tick"),
                    ticker = row.Field<string>("Ticker"),
                    type = row.Field<AssetActionType>("Type").ToString(),
                    price = row.Field<decimal?>("Price"),
                    convert_from = row.Field<TickerWeight[]>("ConvertFrom") is TickerWeight[] convertfrom ? Json.SerializeToTickerWeightArrayWithQuantity(convertfrom) : null,
                    convert_to = row.Field<TickerWeight[]>("ConvertTo") is TickerWeight[] convertto ? Json.SerializeToTickerWeightArrayWithQuantity(convertto) : null,
                    convert_from_price = row.Field<TickerWeight[]>("ConvertFromPrice") is TickerWeight[] convertfrompx ? Json.SerializeToTickerWeightArrayWithPrice(convertfrompx) : null,
                    convert_to_price = row.Field<TickerWeight[]>("ConvertToPrice") is TickerWeight[] converttopx ? Json.SerializeToTickerWeightArrayWithPrice(converttopx) : null
                });
            }

            return rows;
        }

        /// <summary>
        /// status selects OPEN (the default), CANCELLED or TRANSACTED, and the comparison is exact,
        /// so lower case gives a 400. Both archived choices scan ArchivedOrderView and keep the
        /// rows whose Status matches.
        /// </summary>
        private object GetOrders(HttpListenerContext context, string[] pathparams)
        {
            var status = context.Request.QueryString["status"] ?? "OPEN";
            var rows = new List<object>();

            if (status == "OPEN")
            {
                foreach (DataRowView row in Game.State.OpenOrderView)
                {
                    rows.Add(FromOrderDataTableRow(row.Row));
                }
            }
            else if (status == "CANCELLED")
            {
                foreach (DataRowView row in Game.State.ArchivedOrderView)
                {
                    if (row.Row.Field<OrderStatus>("Status") == OrderStatus.CANCELLED)
                        rows.Add(FromOrderDataTableRow(row.Row));
                }
            }
            else if (status == "TRANSACTED")
            {
                foreach (DataRowView row in Game.State.ArchivedOrderView)
                {
                    if (row.Row.Field<OrderStatus>("Status") == OrderStatus.TRANSACTED)
                        rows.Add(FromOrderDataTableRow(row.Row));
                }
            }
            else
            {
                throw new RestException("BAD_REQUEST", $"Invalid status {status}.", 400);
            }

            return rows;
        }

        /// <summary>
        /// Looks the id up first among live orders, then in history; only when both miss does it
        /// give a 404 with ORDER_NOT_FOUND.
        /// </summary>
        private object GetOrder(HttpListenerContext context, string[] pathparams)
        {
            var id = Convert.ToInt32(pathparams[0]);
            var row = Game.State.OrderTable.Rows.Find(id);

            if (row != null)
            {
                var order = FromOrderDataTableRow(row);
                order.status = "OPEN";
                return order;
            }

            row = Game.State.OrderHistoryTable.Rows.Find(id);

            if (row != null)
            {
                return FromOrderDataTableRow(row);
            }

            throw new RestException("ORDER_NOT_FOUND", $"Could not find order with id {id}.", 404);
        }

        /// <summary>
        /// Checks run in this order: the API order switch, ticker, quantity, type and action, then
        /// either a dry run or the rate limit and the real submission. A dry run returns before the
        /// rate limiter, so it uses up no order capacity.
        /// </summary>
        private object AddOrder(HttpListenerContext context, string[] pathparams)
        {
            if (Game.State.General.APIOrdersPerSecond <= 0)
                throw new RestException("FORBIDDEN", "API order submission has been disabled for this simulation.", 403);

            var queryticker = context.Request.QueryString.Get("ticker");
            var type = context.Request.QueryString.Get("type");
            var action = context.Request.QueryString.Get("action");
            var queryquantity = context.Request.QueryString.Get("quantity");
            var queryprice = context.Request.QueryString.Get("price");

            var dryrun = context.Request.QueryString.Get("dry_run") == "1";

            ValidateTicker(queryticker);

            // Query numbers are read alike whatever the machine's regional format.
            var quantity = decimal.Parse(queryquantity, CultureInfo.InvariantCulture);
            var ordertype = default(OrderType);
            var price = default(decimal?);

            // Only LIMIT reads price; a MARKET order ignores any price given and is submitted with
            // zero.
            switch (type)
            {
            case "MARKET":
                ordertype = OrderType.MARKET;
                break;
            case "LIMIT":
                ordertype = OrderType.LIMIT;
                price = decimal.Parse(queryprice, CultureInfo.InvariantCulture);
                break;
            default:
                throw new RestException("BAD_REQUEST", $"Invalid order type {type}.", 400);
            }

            switch (action)
            {
            case "BUY":
                break;
            case "SELL":
                // Direction is carried by sign from here on: a SELL of 100 becomes -100, the
                // signed volume AddOrder2 receives.
                quantity *= decimal.MinusOne;
                break;
            default:
                throw new RestException("BAD_REQUEST", $"Invalid order action {action}.", 400);
            }

            if (dryrun)
            {
                if (ordertype != OrderType.MARKET)
                    throw new RestException("BAD_REQUEST", "Only MARKET type orders can be submitted with the dry_run parameter.", 400);

                // A buy is simulated against the ask side and a sell against the bid side, using
                // the absolute size. The reply shows what would fill now, with a null order_id and
                // TRANSACTED status even when part is left unfilled.
                var vwap = MarketOrderVWAP((quantity > decimal.Zero) ? Game.State.Securities[queryticker].AskView : Game.State.Securities[queryticker].BidView, Math.Abs(quantity));

                return new IAddOrderResult
                {
                    order_id = default(int?),
                    period = Game.State.Current.Period,
                    tick = Game.State.Current.SafeTick,
                    trader_id = Game.State.Trader.TraderID,
                    ticker = queryticker,
                    quantity = Math.Abs(quantity),
                    price = default(decimal?),
                    type = OrderType.MARKET.ToString(),
                    action = quantity > decimal.Zero ? "BUY" : "SELL",
                    quantity_filled = Math.Abs(quantity) - vwap.Item2,
                    vwap = vwap.Item1 != decimal.Zero ? vwap.Item1 : default(decimal?),
                    status = OrderStatus.TRANSACTED.ToString()
                };
            }

            // When TryConsume refuses, it reports how long to wait, and a backlog gets its own
            // message. In both cases the wait is rounded up to whole milliseconds and carried in
            // the exception for the Retry-After handling in HandleRequest.
            if (!RateLimitManager.TryConsume(queryticker, out var wait, out var hasbacklog)) {
                if (hasbacklog) {
                    throw new RestThrottledException("There are queued items. This means that the Excel API is running concurrently and requests must wait until the queue is cleared.", Convert.ToInt32(Math.Ceiling(wait.TotalMilliseconds)));
                } else {
                    throw new RestThrottledException($"Rate limit of {RateLimitManager.GetOrdersPerSecond(queryticker)} commands/second exceeded for {queryticker}.", Convert.ToInt32(Math.Ceiling(wait.TotalMilliseconds)));
                }
            }

            // On success the wait from TryConsume is sent in seconds with three decimals, so 1.2
            // ms rounds up to 2 and is sent as 0.002.
            context.Response.Headers.Add("X-Wait-Until", $"{((Decimal)Convert.ToInt32(Math.Ceiling(wait.TotalMilliseconds)) / 1000):0.000}");

            var result = ServiceManager.Execute(p => p.AddOrder2(queryticker, quantity, ordertype, price ?? decimal.Zero));

            // Built from the service result; limit orders report OPEN and market orders
            // TRANSACTED, whatever amount has filled.
            return new IAddOrderResult
            {
                order_id = result.ID,
                period = result.Period,
                tick = result.Tick,
                trader_id = result.TraderID,
                ticker = result.Ticker,
                quantity = Math.Abs(result.Volume),
                price = (result.Type != OrderType.MARKET) ? result.Price : default(decimal?),
                type = result.Type.ToString(),
                action = result.Volume > decimal.Zero ? "BUY" : "SELL",
                quantity_filled = result.VolumeTransacted,
                vwap = result.VWAP != decimal.Zero ? result.VWAP : default(decimal?),
                status = (result.Type != OrderType.MARKET) ? "OPEN" : OrderStatus.TRANSACTED.ToString()
            };
        }

        /// <summary>
        /// Cancels one live order only when it belongs to the logged-in trader and the service
        /// reports at least one cancelled id. An unknown id, another trader's order and a refused
        /// cancel all give the same 404, and the &amp;&amp; chain skips the service call in the
        /// first two cases.
        /// </summary>
        private object CancelOrder(HttpListenerContext context, string[] pathparams)
        {
            var id = Convert.ToInt32(pathparams[0]);
            var row = Game.State.OrderTable.Rows.Find(id);

            if (row != null && row.Field<string>("TraderID") == Game.State.Trader.TraderID && ServiceManager.Execute(p => p.CancelOrder2(new[] { Tuple.Create((string)row["Ticker"], new[] { id }) })).Length > 0)
                return new { success = true };

            throw new RestException("ORDER_NOT_FOUND", $"Could not find order with id {id}.", 404);
        }

        /// <summary>
        /// One selector is used, checked in the order all=1, ids, ticker, query; later parameters
        /// are ignored when an earlier one is present. The reply lists the ids the service reports
        /// as cancelled.
        /// </summary>
        private object BulkCancelOrders(HttpListenerContext context, string[] pathparams)
        {
            var cancelled = default(int[]);

            if (context.Request.QueryString["all"] == "1")
            {
                cancelled = ServiceManager.Execute(p => p.CancelAllLimitOrders2());
            }
            else if (!string.IsNullOrEmpty(context.Request.QueryString["ids"]))
            {
                var tickerids = new Dictionary<string, List<int>>();

                // ids is a comma-separated list. Ids not found among live orders are dropped
                // without error, and the rest are grouped by ticker because CancelOrder2 takes one
                // id array per ticker.
                foreach (var id in context.Request.QueryString["ids"].Split(new char[] { ',' }))
                {
                    var row = Game.State.OrderTable.Rows.Find(int.Parse(id));

                    if (row != null)
                    {
                        var ticker = (string)row["Ticker"];

                        if (!tickerids.ContainsKey(ticker))
                            tickerids.Add(ticker, new List<int>());

                        tickerids[ticker].Add((int)row["ID"]);
                    }
                }

                cancelled = ServiceManager.Execute(p => p.CancelOrder2(tickerids.Select(kv => Tuple.Create(kv.Key, kv.Value.ToArray())).ToArray()));
            }
            else if (!string.IsNullOrEmpty(context.Request.QueryString["ticker"]))
            {
                var ticker = context.Request.QueryString["ticker"];

                ValidateTicker(ticker);

                var cancelids = new List<int>();

                // Collects the ids of every OrderTable row with this ticker.
                foreach (DataRow row in Game.State.OrderTable.Rows)
                {
                    if (row.Field<string>("Ticker") != ticker)
                        continue;

                    cancelids.Add(row.Field<int>("ID"));
                }

                cancelled = ServiceManager.Execute(p => p.CancelOrder2(new[] { Tuple.Create(ticker, cancelids.ToArray()) }));
            }
            else if (!string.IsNullOrEmpty(context.Request.QueryString["query"]))
            {
                var tickerids = new Dictionary<string, List<int>>();
                var query = context.Request.QueryString["query"];

                // A fresh DataView copies the open-order view's row filter and row state filter,
                // so the shared view stays unchanged while the query is applied.
                var basefilter = Game.State.OpenOrderView.RowFilter;
                var view = new DataView(Game.State.OpenOrderView.Table, basefilter, "", Game.State.OpenOrderView.RowStateFilter);

                // The query must be a complete expression on its own, so that it stays within its own group when combined.
                view.RowFilter = query;
                // Example: the query Price > 10 becomes (base filter) AND (Price > 10), so the
                // query can only narrow the open-order set.
                view.RowFilter = $"({basefilter}) AND ({query})";

                foreach (DataRowView row in view)
                {
                    var ticker = (string)row["Ticker"];

                    if (!tickerids.ContainsKey(ticker))
                        tickerids.Add(ticker, new List<int>());

                    tickerids[ticker].Add((int)row["ID"]);
                }

                cancelled = ServiceManager.Execute(p => p.CancelOrder2(tickerids.Select(kv => Tuple.Create(kv.Key, kv.Value.ToArray())).ToArray()));
            }
            else
            {
                throw new RestException("BAD_REQUEST", "Specify a query parameter.", 400);
            }

            return new { cancelled = cancelled };
        }

        /// <summary>
        /// Returns news in NewsView order, up to limit items (default 20). When since names an
        /// existing news id, the limit is dropped and items are returned until that id is reached,
        /// excluding it; an unknown since id falls back to the plain limit.
        /// </summary>
        private object GetNews(HttpListenerContext context, string[] pathparams)
        {
            var limit = Convert.ToInt32(context.Request.QueryString.Get("limit") ?? "20");
            var since = context.Request.QueryString.Get("since");

            var sinceid = 0;

            if (since != null) {
                var row = Game.State.NewsTable.Rows.Find(Convert.ToInt32(since));

                if (row != null) {
                    limit = 0;
                    sinceid = row.Field<int>("ID");
                }
            }

            var rows = new List<object>();

            foreach (DataRowView row in Game.State.NewsView)
            {
                if (sinceid > 0 && row.Row.Field<int>("ID") == sinceid)
                    break;

                rows.Add(new
                {
                    id = row["ID"],
                    period = row["Period"],
                    tick = row["Tick"],
                    ticker = row["Ticker"],
                    headline = row["Headline"],
                    body = row["Body"]
                });

                // A limit of 0 or less means no cap, which is how the since mode turns it off.
                if (limit > 0 && rows.Count >= limit)
                    break;
            }

            return rows;
        }

        /// <summary>
        /// Lists live tenders. Signed Volume becomes an absolute quantity plus BUY or SELL, and
        /// initial_bid is sent only for fixed-bid tenders, null otherwise.
        /// </summary>
        private object GetTenders(HttpListenerContext context, string[] pathparams)
        {
            var rows = new List<object>();

            foreach (DataRowView row in Game.State.LiveTendersTable.DefaultView)
            {
                var quantity = row.Row.Field<decimal>("Volume");
                var isbidfixed = row.Row.Field<bool>("IsBidFixed");

                rows.Add(new
                {
                    id = row["ID"],
                    period = row["Period"],
                    tick = row["Tick"],
                    expire_tick = row["ExpireTick"],
                    caption = row["Caption"],
                    ticker = row["Ticker"],
                    quantity = Math.Abs(quantity),
                    action = (quantity > decimal.Zero) ? "BUY" : "SELL",
                    is_bid_fixed = isbidfixed,
                    initial_bid = isbidfixed ? row["InitialBid"] : null
                });
            }

            return rows;
        }

        /// <summary>
        /// A tender with a fixed bid is accepted with price 0; otherwise the price query parameter,
        /// parsed with invariant culture, becomes the bid.
        /// </summary>
        private object AcceptTender(HttpListenerContext context, string[] pathparams)
        {
            var id = Convert.ToInt32(pathparams[0]);
            ValidateTender(id);
            var isbidfixed= Game.State.LiveTendersTable.Rows.Find(id).Field<bool>("IsBidFixed");

            if (!isbidfixed)
            {
                var price = decimal.Parse(context.Request.QueryString.Get("price"), CultureInfo.InvariantCulture);
                TenderManager.BidOnTender(id, true, price);
            }
            else
            {
                TenderManager.BidOnTender(id, true, 0.0M);
            }

            return new { success = true };
        }

        /// <summary>
        /// Declines by passing false and price 0 to BidOnTender once the id is checked.
        /// </summary>
        private object DeclineTender(HttpListenerContext context, string[] pathparams)
        {
            var id = Convert.ToInt32(pathparams[0]);
            ValidateTender(id);
            TenderManager.BidOnTender(id, false, 0.0M);

            return new { success = true };
        }

        /// <summary>
        /// Reads the whole request body in its declared encoding and deserializes it; a missing
        /// body and any read or JSON error both become a 400 that carries the exception message.
        /// </summary>
        private T GetJsonBody<T>(HttpListenerContext context)
        {
            if (!context.Request.HasEntityBody)
                throw new RestException("BAD_REQUEST", "Missing request body.", 400);

            try
            {
                using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                throw new RestException("BAD_REQUEST", ex.Message, 400);
            }
        }
    #endregion rest_routes

        /// <summary>
        /// Runs on a pool thread for each request. OPTIONS preflights skip all checks and get an
        /// empty body with CORS headers. Other requests must pass, in order, the login check, the
        /// API key, the simulation's API switch and, for POST and DELETE, a running simulation,
        /// before a route is matched.
        /// </summary>
        private void HandleRequest(HttpListenerContext context)
        {
            var cors = (context.Request.HttpMethod == "OPTIONS");
            var result = default(object);

            try
            {
                if (!cors)
                {
                    // Game.State is checked first so the later checks can read it.
                    if (Game.State == null || ((Client)ThreadHelper.MainThread).CurrentUIState != Client.UIState.ACTIVE)
                        throw new RestException("UNAUTHORIZED", "Must be logged in.", 401);

                    // The header takes precedence over the key query parameter, and the request
                    // fails when no key is configured or the two values differ.
                    var key = context.Request.Headers.Get("X-API-Key") ?? context.Request.QueryString.Get("key");

                    if (string.IsNullOrEmpty(Properties.Settings.Default.APIKey) || key != Properties.Settings.Default.APIKey)
                        throw new RestException("UNAUTHORIZED", "Request must contain a valid `X-API-Key` header or `key` query parameter.", 401);

                    if (!Game.State.General.IsAPIEnabled)
                        throw new RestException("FORBIDDEN", "API access has been disabled for this simulation.", 403);

                    // While the simulation is not running, reads still work; only POST and DELETE
                    // are refused.
                    if (Game.State.Current.Status != GameStatus.RUN)
                    {
                        if (context.Request.HttpMethod == "POST" || context.Request.HttpMethod == "DELETE")
                            throw new RestException("UNAUTHORIZED", "Simulation must be running.", 401);
                    }

                    var found = false;
                    foreach (var route in Routes)
                    {
                        string[] pathparams;

                        if (route.IsMatch(context.Request.HttpMethod, context.Request.Url.AbsolutePath, out pathparams))
                        {
                            found = true;

                            // Off the main thread, the handler runs on that thread through Invoke,
                            // so handlers read and change game state there; either way the result
                            // comes back as object.
                            result = (((Client)ThreadHelper.MainThread).InvokeRequired) ?
                                ((Client)ThreadHelper.MainThread).Invoke(route.Handler, new object[] { context, pathparams })
                                : route.Handler.Invoke(context, pathparams);

                            break;
                        }
                    }

                    if (!found)
                    {
                        throw new RestException("NOT_FOUND", $"Requested route {context.Request.HttpMethod}:{context.Request.Url.AbsolutePath} was not found.", 404);
                    }
                }
            }
            catch (RestThrottledException ex)
            {
                // RestThrottledException is caught ahead of RestException. Besides the status it
                // sends Retry-After and retry_in in seconds, so 2500 ms is sent as 2.500.
                context.Response.StatusCode = ex.HttpErrorCode;
                context.Response.Headers.Add("Retry-After", $"{((Decimal)ex.WaitMilliseconds / 1000):0.000}");
                result = new { code = ex.Code, message = ex.Message, retry_in = (Decimal)ex.WaitMilliseconds / 1000 };
            }
            catch (RestException ex)
            {
                context.Response.StatusCode = ex.HttpErrorCode;
                result = new { code = ex.Code, message = ex.Message };
            }
            catch (Exception ex)
            {
                // Any other exception becomes a 500 carrying its message.
                context.Response.StatusCode = 500;
                result = new { code = "INTERNAL_SERVER_ERROR", message = ex.Message };
            }
            finally
            {
                // Starts as an empty body, which is what OPTIONS requests keep.
                var buffer = new byte[] { };

                try
                {
                    if (!cors)
                        buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, Formatting.None));
                }
                catch
                {
                    // If the result cannot be turned into JSON, the status becomes 500 and a fixed
                    // error body is sent instead.
                    context.Response.StatusCode = 500;
                    buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { code = "SERIALIZATION_ERROR", message = "Output from route could not be serialized." }, Formatting.None));
                }
                finally
                {
                    // CORS headers are added only for an Origin that starts with one of the two
                    // listed prefixes, the http and https forms of one host; other origins get
                    // none.
                    var origin = context.Request.Headers.Get("Origin");

                    if (origin != null)
                    {
                        if (origin.StartsWith("http://portal.example") || origin.StartsWith("https://portal.example")) {
                            context.Response.AddHeader("Access-Control-Allow-Origin", origin);
                            context.Response.AddHeader("Access-Control-Allow-Headers", context.Request.Headers.Get("Access-Control-Request-Headers") ?? "*");
                            context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS, DELETE");
                            // A Max-Age of 1 second means browsers send the preflight again almost
                            // every time.
                            context.Response.AddHeader("Access-Control-Max-Age", "1");
                        }
                    }
                        
                    // Sits in the finally so that every path, errors included, writes the JSON
                    // with its length and closes the output stream.
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = buffer.Length;
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    context.Response.OutputStream.Close();
                }
            }
        }

        /// <summary>
        /// Runs netsh http show urlacl and reports whether its text output contains the given URL,
        /// that is, whether a URL reservation for it is listed.
        /// </summary>
        private bool HasUrlAcl(string baseurl)
        {
            var netsh = new Process() {
                StartInfo = new ProcessStartInfo() {
                    FileName = "netsh",
                    Arguments = "http show urlacl",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            netsh.Start();
            {
                var output = netsh.StandardOutput.ReadToEnd();
                // Output is read to the end before WaitForExit, so the child process cannot block
                // on a full output pipe.
                netsh.WaitForExit();
                return output.Contains(baseurl);
            }
        }

        /// <summary>
        /// Binds localhost by default, or every host name when the process is administrator or a
        /// reservation exists for the wildcard URL; only the v1/ prefix is registered. One pool
        /// thread accepts requests, and each request is handled on another.
        /// </summary>
        public void Run()
        {
            var baseurl = $"http://localhost:{Port}/";
            var basepublicurl = $"http://*:{Port}/";

            if (Client.IsAdministrator() || HasUrlAcl(basepublicurl))
            {
                IsPublic = true;
                baseurl = basepublicurl;
            }

            var restbase = baseurl + "v1/";

            // Clearing first leaves exactly the one prefix registered.
            Listener.Prefixes.Clear();
            Listener.Prefixes.Add(restbase);
            Listener.Start();

            ThreadPool.QueueUserWorkItem( o =>
            {
                try
                {
                    // GetContext blocks until a request arrives and is evaluated before the work
                    // item is queued, so each context is handed over as the item's state.
                    while (Listener.IsListening)
                    {
                        ThreadPool.QueueUserWorkItem( context =>
                        {
                            try
                            {
                                HandleRequest(context as HttpListenerContext);
                            }
                            catch
                            {
                                // The answer could not be written: the client has gone, or the
                                // listener has already answered and closed the response.
                                (context as HttpListenerContext).Response.Abort();
                            }
                        }, Listener.GetContext());
                    }
                }
                catch 
                {
                    // Reached when GetContext throws, for example after Stop; the loop ends and
                    // the public flag is cleared.
                    IsPublic = false;
                }
            });
        }

        /// <summary>
        /// Stops and closes the listener; a closed HttpListener cannot be started again, so serving
        /// again needs a new instance.
        /// </summary>
        public void Stop()
        {
            Listener.Stop();
            Listener.Close();
        }

        /// <summary>
        /// False when no instance exists.
        /// </summary>
        public static bool IsListening => Instance?.Listener.IsListening ?? false;

        /// <summary>
        /// Startup entry point; does the same as StartServer.
        /// </summary>
        public static void Initialize()
        {
            StartServer();
        }

        /// <summary>
        /// Creates the singleton on the first call, starts it if it is not listening, then raises
        /// StateChanged with the public flag. Failures are recorded in LastError and rethrown.
        /// </summary>
        public static void StartServer()
        {
            try
            {
                LastError = null;

                if (Instance == null) {
                    if (string.IsNullOrEmpty(Properties.Settings.Default.APIKey)) {
                        // A missing key is replaced with 8 random characters from this
                        // 36-character set, each byte taken modulo 36 (byte 40 maps to index 4),
                        // and saved so later runs reuse it.
                        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                        var bytes = new byte[8];

                        using (var random = RandomNumberGenerator.Create())
                            random.GetBytes(bytes);

                        Properties.Settings.Default.APIKey = new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
                        Properties.Settings.Default.Save();
                    }

                    // The port setting goes through Convert.ToInt32, so a non-numeric value fails
                    // here and ends up in LastError.
                    Instance = new RestServer(Convert.ToInt32(Properties.Settings.Default.APIPort));
                }

                if (!Instance.Listener.IsListening)
                {
                    Instance.Run();
                    StateChanged(true, Instance.IsPublic);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the server when there is none or the saved port differs from the running one,
        /// raising StateChanged(false, false) before the new start.
        /// </summary>
        public static void RestartIfPortChanged()
        {
            var newPort = Convert.ToInt32(Properties.Settings.Default.APIPort);

            if (Instance == null || Instance.Port != newPort)
            {
                // Errors from stopping, including the case with no instance, are ignored so the
                // rebuild always goes ahead.
                try { Instance.Stop(); } catch { }
                Instance = null;

                StateChanged(false, false);
                StartServer();
            }
        }
    }
}
