// Replacement for the bridge library's 2D Graphics: the phone's drawing calls done with
// System.Drawing on the canvas bitmap. unlock shows the bitmap by repainting the window.
using System.Drawing;
using CSBridge;

namespace J2ME.Classes.com.nttdocomo.ui
{
    public class Graphics
    {
        private System.Drawing.Graphics m_g;
        private Color m_color = Color.Black;
        private Font m_font;

        public Graphics(Bitmap b) { m_g = System.Drawing.Graphics.FromImage(b); }

        /// <summary>
        /// lock does nothing and unlock ignores its flag, unlike DoJa, whose pair holds and then
        /// flushes drawing.
        /// </summary>
        public void @lock() { }

        public void unlock(int b)
        {
            if (Display.m_form != null) Display.m_form.Invalidate();
        }

        public static int getColorOfRGB(int r, int g, int b) { return (r << 16) | (g << 8) | b; }

        public void setColor(int rgb) { m_color = Color.FromArgb(255, Color.FromArgb(rgb)); }

        public void setFont(DJFont f) { m_font = f.m_font; }

        public void fillRect(int x, int y, int w, int h)
        {
            using (SolidBrush b = new SolidBrush(m_color)) m_g.FillRectangle(b, x, y, w, h);
        }

        public void drawRect(int x, int y, int w, int h)
        {
            using (Pen p = new Pen(m_color)) m_g.DrawRectangle(p, x, y, w, h);
        }

        public void drawLine(int x1, int y1, int x2, int y2)
        {
            using (Pen p = new Pen(m_color)) m_g.DrawLine(p, x1, y1, x2, y2);
        }

        public void fillPolygon(int[] xs, int[] ys, int n)
        {
            Point[] pts = new Point[n];
            for (int i = 0; i < n; i++) pts[i] = new Point(xs[i], ys[i]);
            using (SolidBrush b = new SolidBrush(m_color)) m_g.FillPolygon(b, pts);
        }

        /// <summary>y is the top of the text.</summary>
        public void drawString(J_String s, int x, int y)
        {
            using (SolidBrush b = new SolidBrush(m_color)) m_g.DrawString(s.ToString(), m_font, b, x, y);
        }
    }
}
