/*
 * Starts the game canvas, then calls its run method every 100 ms from a Windows Forms timer while
 * the canvas's window is shown.
 */
using System;
using System.Windows.Forms;
using J2ME.Classes.com.nttdocomo.ui;

static class Program
{
    [STAThread]
    static void Main()
    {
        MainCanvas canvas = new MainCanvas();
        canvas.start();
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += delegate { canvas.run(); };
        timer.Start();
        Display.setCurrent(canvas);
    }
}
