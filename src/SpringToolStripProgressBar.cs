/*
 * Sizes a progress bar to fill the width its horizontal ToolStrip leaves over. It starts from the
 * strip's display width, takes off the overflow button and every other item not on the overflow,
 * and splits what remains among all such bars. The result never falls below the bar's default
 * width.
 */
namespace CALLANIX
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A progress bar that takes the width its strip leaves free, shared with any other such bar.
    /// </summary>
    public class SpringToolStripProgressBar : ToolStripProgressBar
    {
        public override Size GetPreferredSize(Size constrainingSize)
        {
            // On the overflow menu, without a strip, or on a vertical strip there is no row width
            // to fill.
            if (this.IsOnOverflow || this.Owner == null || this.Owner.Orientation == Orientation.Vertical)
            {
                return this.DefaultSize;
            }

            int width = this.Owner.DisplayRectangle.Width;
            if (this.Owner.OverflowButton.Visible)
            {
                width = width - this.Owner.OverflowButton.Width - this.Owner.OverflowButton.Margin.Horizontal;
            }

            int springCount = 0;
            foreach (ToolStripItem item in this.Owner.Items)
            {
                if (item.IsOnOverflow) continue;
                if (!(item is SpringToolStripProgressBar))
                {
                    width -= item.Width + item.Margin.Horizontal;
                }
                else
                {
                    springCount++;
                    // A bar's own width is what is being worked out, so only its margin is taken
                    // off.
                    width -= item.Margin.Horizontal;
                }
            }
            if (springCount > 1)
            {
                // For example, 600 px left and two bars give each 300; integer division drops an
                // odd pixel.
                width = width / springCount;
            }

            if (width < this.DefaultSize.Width)
                width = this.DefaultSize.Width;

            Size size = base.GetPreferredSize(constrainingSize);
            size.Width = width;
            return size;
        }
    }
}
