// Replacement for the bridge library's CSBridge.DJFont: the phone's three font sizes, mapped onto a
// System.Drawing font whose pixel height follows the shorter screen side (DJFont.m_iScr).
using System.Drawing;

namespace CSBridge
{
    public class DJFont
    {
        public static int m_iScr;
        public Font m_font;
        private int m_iHeight;

        /// <summary>n 3 is medium (m_iScr / 20 pixels high), 2 small (/ 24), 1 tiny (/ 30).</summary>
        public static DJFont getFont(int n)
        {
            DJFont f = new DJFont();
            f.m_iHeight = m_iScr / (n == 3 ? 20 : n == 2 ? 24 : 30);
            // The game reckons a character as half the height wide; a monospace face at three
            // quarters of the height stays within that.
            f.m_font = new Font(FontFamily.GenericMonospace, f.m_iHeight * 3 / 4, GraphicsUnit.Pixel);
            return f;
        }

        public int getHeight() { return m_iHeight; }
    }
}
