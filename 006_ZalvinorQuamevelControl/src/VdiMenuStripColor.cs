/*
 * Colour table for a menu strip: a selected item gets a pale blue fill and a white gradient, and
 * item and menu borders are white.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Zalvinor.Quamevel.Control
{
    class VdiMenuStripColor : ProfessionalColorTable
    {
        public override Color MenuItemSelected => Color.FromArgb(230, 243, 255);
        public override Color MenuItemSelectedGradientBegin => Color.White;
        public override Color MenuItemSelectedGradientEnd => Color.White;
        public override Color MenuItemBorder => Color.White;
        public override Color MenuBorder => Color.White;
    }
}
