/*
 * Checks that a colour scheme reaches the controls of a running client and of a BaseForm,
 * including nested grids, combo boxes and tool strips. It also checks that the chosen scheme is
 * saved to the user settings and that ThemedNumericUpDown clamps values. Scheme and settings are
 * shared static state, so the assembly turns off parallel test runs and each scheme test restores
 * the light scheme in a finally block.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALLANIX.Tests
{
    public class ColorSchemeTests
    {
        [Fact]
        public void ChoosingDarkFromTheMenuRecoloursTheWindowAndIsSaved()
        {
            try
            {
                using (var client = new Client("TRADER1", null))
                {
                    // The label is added after the client is built, so the recolouring must reach
                    // controls that are present when the scheme changes.
                    var label = new ThemedLabel();
                    client.Controls.Add(label);
                    var menu = client.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Color Scheme");
                    var dark = menu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Dark");

                    dark.PerformClick();

                    Assert.Equal(Color.Black, client.BackColor);
                    Assert.Equal(Color.White, label.ForeColor);
                    Assert.IsType<DarkProfessionalColorTable>(((ToolStripProfessionalRenderer)client.MainMenuStrip.Renderer).ColorTable);
                    Assert.True(dark.Checked);
                    // The scheme items act as a single choice: clicking Dark leaves it the only
                    // checked item.
                    Assert.Equal(1, menu.DropDownItems.OfType<ToolStripMenuItem>().Count(i => i.Checked));

                    // Reload rereads the stored settings, so this checks that the choice was saved
                    // and not only held in memory.
                    Properties.Settings.Default.Reload();
                    Assert.Equal((int)ColorSchemeType.DEFAULT_DARK, Properties.Settings.Default.ColorScheme);
                }
            }
            finally
            {
                // Both the live scheme and the stored setting go back to light, so later tests
                // start from the default.
                ClientSettingsManager.SetColorScheme(ColorSchemeType.DEFAULT_LIGHT);
                Properties.Settings.Default.ColorScheme = (int)ColorSchemeType.DEFAULT_LIGHT;
                Properties.Settings.Default.Save();
            }
        }

        [Theory]
        [InlineData(ColorSchemeType.DEFAULT_LIGHT)]
        [InlineData(ColorSchemeType.HIGH_CONTRAST_LIGHT)]
        [InlineData(ColorSchemeType.DEFAULT_DARK)]
        public void BaseFormStylesGridsCombosAndToolStripsForEachScheme(ColorSchemeType type)
        {
            try
            {
                using (var form = new BaseForm())
                {
                    // The grid and combo box sit inside a panel, so the scheme must reach
                    // grandchildren of the form.
                    var panel = new Panel();
                    var grid = new GridEX();
                    var combo = new ComboBox();
                    var strip = new ToolStrip();
                    panel.Controls.Add(grid);
                    panel.Controls.Add(combo);
                    form.Controls.Add(panel);
                    form.Controls.Add(strip);

                    // From dark, so that a light scheme must undo the dark colours.
                    ClientSettingsManager.SetColorScheme(ColorSchemeType.DEFAULT_DARK);
                    ClientSettingsManager.SetColorScheme(type);
                    var scheme = ClientSettingsManager.CurrentColorScheme;

                    // Only the default light scheme leaves grid headers to the system theme; the
                    // other schemes drop Headers from ThemedAreas so that the scheme's header
                    // colour shows.
                    if (type == ColorSchemeType.DEFAULT_LIGHT)
                    {
                        Assert.Equal(ThemedArea.All, grid.ThemedAreas);
                        Assert.Equal(Color.Empty, grid.HeaderFormatStyle.BackColor);
                    }
                    else
                    {
                        Assert.Equal(ThemedArea.All & ~ThemedArea.Headers, grid.ThemedAreas);
                        Assert.Equal(scheme.GridExHeaderBackground, grid.HeaderFormatStyle.BackColor);
                    }
                    Assert.Equal(scheme.GridExRowBackground, grid.RowFormatStyle.BackColor);

                    // Only the dark scheme paints combo boxes black and gives tool strips the dark
                    // colour table.
                    if (type == ColorSchemeType.DEFAULT_DARK)
                    {
                        Assert.Equal(Color.Black, combo.BackColor);
                        Assert.IsType<DarkProfessionalColorTable>(((ToolStripProfessionalRenderer)strip.Renderer).ColorTable);
                    }
                    else
                    {
                        // Reset: the combo box takes its parent's colour again.
                        Assert.Equal(form.BackColor, combo.BackColor);
                        Assert.IsNotType<DarkProfessionalColorTable>(((ToolStripProfessionalRenderer)strip.Renderer).ColorTable);
                    }
                }
            }
            finally
            {
                ClientSettingsManager.SetColorScheme(ColorSchemeType.DEFAULT_LIGHT);
            }
        }

        [Fact]
        public void NumericUpDownClampsToItsRange()
        {
            // The setter is expected to clamp rather than refuse: 150 becomes the Maximum of 100,
            // and -5 becomes the Minimum of 0.
            var box = new ThemedNumericUpDown { Minimum = 0, Maximum = 100 };

            box.Value = 150;
            Assert.Equal(100, box.Value);
            box.Value = -5;
            Assert.Equal(0, box.Value);
        }
    }
}
