/*
 * Tracks live tender offers in Game.State.LiveTendersTable, one row per tender looked up by its
 * ID, together with the form that displays it. AddTender opens the form and records the row.
 * BidOnTender checks that row before passing the bid to ServiceManager, and CloseTender closes the
 * stored form and removes the row. Rows.Find needs the table to have a primary key, so that key
 * must be set before these methods run.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CALLANIX
{
    static class TenderManager
    {
        public static void AddTender(int id, int expiretick, string ticker, string caption, decimal bid, decimal volume)
        {
            // A bid of 0 marks a tender whose price the user may choose, and the starting price
            // then comes from the security's last price. For example, bid 0 with Last 24.50 gives
            // initialBid 24.50 and isBidFixed false.
            bool isBidFixed = bid != 0;
            decimal initialBid = bid == 0 ? Game.State.Securities[ticker].Last : bid;
            var tenderform = new TenderOrder(id, expiretick, caption, initialBid, Game.State.Securities[ticker].Parameters.QuotedDecimals, isBidFixed, volume)
            {
                MdiParent = ThreadHelper.MainThread
            };
            tenderform.Show();
            Client.SetParent((int)tenderform.Handle, (int)ThreadHelper.MainThread.Handle);

            var row = Game.State.LiveTendersTable.NewRow();
            row["ID"] = id;
            row["Period"] = Game.State.Current.Period;
            row["Tick"] = Game.State.Current.SafeTick;
            row["ExpireTick"] = expiretick;
            row["Ticker"] = ticker;
            row["Caption"] = caption;
            row["InitialBid"] = initialBid;
            row["IsBidFixed"] = isBidFixed;
            row["Volume"] = volume;
            // The form is kept in the row so that CloseTender can close it by ID.
            row["Form"] = tenderform;
            Game.State.LiveTendersTable.Rows.Add(row);
        }

        public static void CloseTender(int id)
        {
            var row = Game.State.LiveTendersTable.Rows.Find(id);
            if (row != null)
            {
                row.Field<Form>("Form").Close();
                Game.State.LiveTendersTable.Rows.Remove(row);
            }
        }

        public static int[] GetActiveTenderIds()
        {
            // Copies the IDs into a new array, so later additions or removals do not change the
            // result.
            return Game.State.LiveTendersTable.Select().Select(x => x.Field<int>("ID")).ToArray();
        }

        public static bool IsBidValid(int id, decimal bid, out string error)
        {
            var row = Game.State.LiveTendersTable.Rows.Find(id);
            if (row != null)
            {
                // A tender is still open on its expiry tick: with ExpireTick 50, a bid at tick 50
                // passes and one at tick 51 is rejected.
                if (Game.State.Current.Tick > row.Field<int>("ExpireTick"))
                {
                    error = "Tender has already expired.";
                    return false;
                }
            }
            else
            {
                error = "Invalid tender ID.";
                return false;
            }
            error = null;
            return true;
        }

        public static void BidOnTender(int id, bool isaccept, decimal bid = 0)
        {
            var row = Game.State.LiveTendersTable.Rows.Find(id);
            if (row != null)
            {
                if (isaccept)
                {
                    decimal initialBid = row.Field<decimal>("InitialBid");
                    bool isBidFixed = row.Field<bool>("IsBidFixed");
                    string error;
                    if (!IsBidValid(id, bid, out error))
                        throw new Exception(error);
                    // For a fixed-price tender the caller's bid is replaced, so accepting it
                    // always sends the offered price.
                    if (isBidFixed)
                        bid = initialBid;
                }
                // A decline skips validation and sends whatever bid was passed, which is 0 by
                // default.
                ServiceManager.Execute(p => p.BidOnTender(id, isaccept, bid));   
            }
            else
            {
                throw new Exception("Invalid tender ID.");
            }
        }
    }
}
