/*
 * Stand-in for the CCWin (CSkin) skin library's SkinLabel, which can't be had here: a plain Label
 * that keeps the border colour the skin would draw around its text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinControl
{
    public class SkinLabel : Label
    {
        public Color BorderColor { get; set; }
    }
}
