/*
 * Stand-in for the CCWin (CSkin) skin library's Skin_DevExpress form, which can't be had here.
 * A plain Form that keeps the three skin settings MainForm's designer code sets; it draws no skin.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CCWin
{
    public class Skin_DevExpress : Form
    {
        /// <summary>Colour of the skin's glow effect around the form.</summary>
        public Color EffectBack { get; set; }

        /// <summary>Whether the skin centres the title.</summary>
        public bool TitleCenter { get; set; }

        /// <summary>Colour of the skin's title text.</summary>
        public Color TitleColor { get; set; }
    }
}
