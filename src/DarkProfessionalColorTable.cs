/*
 * Gives the tool strip and menu colour properties four shades: black for bars, a raised dark grey
 * for drop-downs, pressed items and image margins, a lighter grey for selected and checked items,
 * and a mid grey for borders and separators. A renderer built on this table reads these properties
 * whenever it paints.
 */
namespace CALLANIX
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Tool strip and menu colours for the dark scheme.
    /// </summary>
    class DarkProfessionalColorTable : ProfessionalColorTable
    {
        static readonly Color Background = Color.Black;
        /// <summary>
        /// Raised sits just above the black ground, so drop-downs stand out from the bar.
        /// </summary>
        static readonly Color Raised = Color.FromArgb(0x28, 0x28, 0x28);
        /// <summary>
        /// Selected is lighter than Raised, so the hovered item shows against an open drop-down.
        /// </summary>
        static readonly Color Selected = Color.FromArgb(0x4b, 0x4b, 0x4b);
        static readonly Color Border = Color.FromArgb(0x60, 0x60, 0x60);

        public override Color ToolStripGradientBegin => Background;
        public override Color ToolStripGradientMiddle => Background;
        public override Color ToolStripGradientEnd => Background;
        public override Color ToolStripBorder => Border;
        public override Color ToolStripDropDownBackground => Raised;
        public override Color MenuStripGradientBegin => Background;
        public override Color MenuStripGradientEnd => Background;
        public override Color MenuBorder => Border;
        public override Color MenuItemBorder => Border;
        public override Color MenuItemSelected => Selected;
        public override Color MenuItemSelectedGradientBegin => Selected;
        public override Color MenuItemSelectedGradientEnd => Selected;
        /// <summary>
        /// Pressed items take Raised, so an opened menu header matches its drop-down below.
        /// </summary>
        public override Color MenuItemPressedGradientBegin => Raised;
        public override Color MenuItemPressedGradientMiddle => Raised;
        public override Color MenuItemPressedGradientEnd => Raised;
        public override Color ImageMarginGradientBegin => Raised;
        public override Color ImageMarginGradientMiddle => Raised;
        public override Color ImageMarginGradientEnd => Raised;
        public override Color StatusStripGradientBegin => Background;
        public override Color StatusStripGradientEnd => Background;
        public override Color ButtonSelectedHighlight => Selected;
        public override Color ButtonSelectedGradientBegin => Selected;
        public override Color ButtonSelectedGradientEnd => Selected;
        public override Color ButtonPressedGradientBegin => Raised;
        public override Color ButtonPressedGradientEnd => Raised;
        public override Color CheckBackground => Selected;
        public override Color CheckSelectedBackground => Selected;
        /// <summary>
        /// The dark and light pair gives separators a two-tone line in border and raised grey.
        /// </summary>
        public override Color SeparatorDark => Border;
        public override Color SeparatorLight => Raised;
    }
}
