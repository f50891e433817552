// Replacement for the bridge library's phone screen (Canvas) and its window (Display): a 480 x 480
// offscreen bitmap that the game draws into, shown in a Windows Forms window that turns held keys
// into the phone's key bits and opens a text box for the phone's text input (imeOn).
using System.Drawing;
using System.Windows.Forms;
using CSBridge;

namespace J2ME.Classes.com.nttdocomo.ui
{
    public class Canvas
    {
        public Bitmap m_bitmap = new Bitmap(480, 480);
        /// <summary>Bits of the keys held now; the window and tests set it.</summary>
        public int m_iKeypadState;
        /// <summary>Bits of the keys pressed since the last read, so a short tap is not lost.</summary>
        public int m_iKeypadPressed;
        private Graphics m_g;

        public int getWidth() { return m_bitmap.Width; }

        public int getHeight() { return m_bitmap.Height; }

        public Graphics getGraphics()
        {
            if (m_g == null) m_g = new Graphics(m_bitmap);
            return m_g;
        }

        public int getKeypadState()
        {
            int s = m_iKeypadState | m_iKeypadPressed;
            m_iKeypadPressed = 0;
            return s;
        }

        public unsafe void imeOn(J_String text)
        {
            if (Display.m_form == null) return;
            // The box takes the keys from here on, so the window would never see them released.
            m_iKeypadState = 0;
            Form box = new Form { Text = "Input", FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(300, 60) };
            TextBox input = new TextBox { Text = text.ToString(), Dock = DockStyle.Top };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            box.Controls.Add(input);
            box.Controls.Add(ok);
            box.AcceptButton = ok;
            DialogResult answer = box.ShowDialog(Display.m_form);
            box.Dispose();
            // Under Mono the window does not take the keys back by itself.
            Display.m_form.Focus();
            if (answer != DialogResult.OK) return;
            sbyte[] bytes = new J_String(input.Text + "\0").getBytes();
            fixed (sbyte* p = bytes) processIMEEvent(p);
        }

        public virtual unsafe void processIMEEvent(sbyte* s) { }
    }

    public class Display
    {
        /// <summary>The window showing the current canvas; null while nothing is on screen.</summary>
        public static Form m_form;

        public static void setCurrent(Canvas c)
        {
            m_form = new Window(c);
            Application.Run(m_form);
            m_form = null;
        }

        private class Window : Form
        {
            private Canvas m_canvas;

            public Window(Canvas c)
            {
                m_canvas = c;
                Text = "Railway";
                ClientSize = new Size(c.getWidth(), c.getHeight());
                DoubleBuffered = true;
                KeyPreview = true;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.DrawImage(m_canvas.m_bitmap, 0, 0);
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                int bit = keyBit(e);
                if (bit < 0) return;
                m_canvas.m_iKeypadState |= 1 << bit;
                m_canvas.m_iKeypadPressed |= 1 << bit;
                e.Handled = true;
            }

            protected override void OnKeyUp(KeyEventArgs e)
            {
                int bit = keyBit(e);
                if (bit >= 0) m_canvas.m_iKeypadState &= ~(1 << bit);
                // '*' is Shift+8 on the main keyboard: its release clears both bits.
                if (e.KeyCode == Keys.D8) m_canvas.m_iKeypadState &= ~(1 << 10);
            }

            protected override bool IsInputKey(Keys k) { return true; }

            /// <summary>Up 17, Down 19, Left 16, Right 18, select 20, soft 1 21, soft 2 22, digits 0-9, '*' 10.</summary>
            private static int keyBit(KeyEventArgs e)
            {
                Keys k = e.KeyCode;
                if (k == Keys.Multiply || (k == Keys.D8 && e.Shift)) return 10;
                if (k >= Keys.D0 && k <= Keys.D9) return k - Keys.D0;
                if (k >= Keys.NumPad0 && k <= Keys.NumPad9) return k - Keys.NumPad0;
                switch (k)
                {
                    case Keys.Up: return 17;
                    case Keys.Down: return 19;
                    case Keys.Left: return 16;
                    case Keys.Right: return 18;
                    case Keys.Enter: case Keys.Space: return 20;
                    case Keys.Escape: case Keys.Back: return 21;
                    case Keys.F2: return 22;
                }
                return -1;
            }
        }
    }
}
