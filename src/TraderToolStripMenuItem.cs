/*
 * A ToolStripMenuItem subclass that adds no members, fields or behaviour of its own. Each
 * constructor passes its arguments unchanged to the matching ToolStripMenuItem constructor, so it
 * can be created in every way the base item can and be told apart by its type.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CALLANIX
{
    class TraderToolStripMenuItem : ToolStripMenuItem
    {
        #region Constructors
        public TraderToolStripMenuItem()
        {
        }

        public TraderToolStripMenuItem(string text)
            : base(text)
        {
        }

        public TraderToolStripMenuItem(Image image)
            : base(image)
        {
        }

        public TraderToolStripMenuItem(string text, Image image)
            : base(text, image)
        {
        }

        public TraderToolStripMenuItem(string text, Image image, EventHandler onClick)
            : base(text, image, onClick)
        {
        }

        public TraderToolStripMenuItem(string text, Image image, EventHandler onClick, string name)
            : base(text, image, onClick, name)
        {
        }

        /// <summary>
        /// The params array lets callers list any number of submenu items directly, and the base
        /// class adds them to the drop-down.
        /// </summary>
        public TraderToolStripMenuItem(string text, Image image, params ToolStripItem[] dropDownItems)
            : base(text, image, dropDownItems)
        {
        }

        public TraderToolStripMenuItem(string text, Image image, EventHandler onClick, Keys shortcutKeys)
            : base(text, image, onClick, shortcutKeys)
        {
        }

        #endregion
    }
}
