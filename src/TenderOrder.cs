/*
 * Shows one tender offer in a fixed tool window and sends the answer through
 * TenderManager.BidOnTender with the tender's ID, accept or decline, and the bid box's value. A
 * fixed price disables the box, but its initial value is still sent. Any exception from the call
 * appears in an error box titled Tender.
 */
namespace CALLANIX
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A tender offer: accept it at its price (or at a bid the trader names, when the price is
    /// not fixed) or decline it. It closes when the tender ends.
    /// </summary>
    public class TenderOrder : BaseForm
    {
        private readonly int TenderId;
        private ThemedLabel captionLabel;
        private ThemedLabel volumeLabel;
        private ThemedLabel expiryLabel;
        private ThemedNumericUpDown bidBox;
        private ThemedButton acceptButton;
        private ThemedButton declineButton;

        public TenderOrder(int id, int expiretick, string caption, decimal initialbid, int quoteddecimals, bool isbidfixed, decimal volume)
        {
            TenderId = id;
            InitializeComponent();

            captionLabel.Text = caption;
            // Zero volume reads as SELL; -500 shows SELL 500.
            volumeLabel.Text = string.Format("{0} {1:N0}", volume > 0 ? "BUY" : "SELL", Math.Abs(volume));
            expiryLabel.Text = string.Format("Expires after tick {0}", expiretick);
            bidBox.DecimalPlaces = quoteddecimals;
            // Set before Value because NumericUpDown throws when Value lies outside Minimum and
            // Maximum (0 to 100 by default); a negative initialbid still throws.
            bidBox.Maximum = decimal.MaxValue;
            bidBox.Value = initialbid;
            bidBox.Enabled = !isbidfixed;
        }

        private void Bid(bool isaccept)
        {
            try
            {
                TenderManager.BidOnTender(TenderId, isaccept, bidBox.Value);
            }
            catch (Exception ex)
            {
                DialogHelper.ShowError(ex.Message, "Tender");
            }
        }

        private void InitializeComponent()
        {
            captionLabel = new ThemedLabel { AutoSize = true, Location = new Point(12, 12), MaximumSize = new Size(396, 0), Font = new Font("Tahoma", 8.25F, FontStyle.Bold) };
            volumeLabel = new ThemedLabel { AutoSize = true, Location = new Point(12, 40) };
            expiryLabel = new ThemedLabel { AutoSize = true, Location = new Point(12, 62) };
            bidBox = new ThemedNumericUpDown { Location = new Point(12, 88), Size = new Size(120, 21) };
            acceptButton = new ThemedButton { Text = "Accept", ThemeType = ThemedButtonType.PRICE_UP, Location = new Point(140, 86), Size = new Size(75, 25) };
            declineButton = new ThemedButton { Text = "Decline", ThemeType = ThemedButtonType.DANGER, Location = new Point(221, 86), Size = new Size(75, 25) };
            acceptButton.Click += (sender, e) => Bid(true);
            declineButton.Click += (sender, e) => Bid(false);

            SuspendLayout();
            Controls.AddRange(new Control[] { captionLabel, volumeLabel, expiryLabel, bidBox, acceptButton, declineButton });
            ClientSize = new Size(420, 124);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "TenderOrder";
            Text = "Tender Offer";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
