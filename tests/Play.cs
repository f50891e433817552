using System;
using System.IO;
using CSBridge;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as the program runs it: key bits through the canvas key state, one run() a
/// frame. Each test gets its own working folder and server folder.
/// </summary>
public class Play
{
    public const int Up = 17, Down = 19, Left = 16, Right = 18, Select = 20, Cancel = 21, Star = 10, One = 1, Three = 3;
    internal MainCanvas c;
    public string dir;

    public Play()
    {
        dir = Path.Combine(Path.GetTempPath(), "railway-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_SERVER_DIR", Path.Combine(dir, "server"));
        Restart();
    }

    /// <summary>A new start of the program, as after closing it.</summary>
    public void Restart()
    {
        DJFont.m_iScr = 0;
        MainCanvas.m_b2IME = 0;
        c = new MainCanvas();
        c.start();
        c.run();
    }

    public void Press(int key, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            c.m_iKeypadState = 1 << key;
            c.run();
            c.m_iKeypadState = 0;
            c.run();
        }
    }

    /// <summary>Moves the highlight of a menu to item (from 1) and selects it.</summary>
    public void Choose(int wnd, int item)
    {
        while (TUWnd2.m_ia2Pos[wnd] != item - 1) Press(Down);
        Press(Select);
    }

    /// <summary>Opens the command menu on the map, then item sub of it and item of that submenu.</summary>
    public void Menu(int sub, int wnd, int item)
    {
        Press(Select);
        Choose(c.m_iWndCmd, sub);
        Choose(wnd, item);
    }

    /// <summary>A new game with the clock stopped, and the tiles around (8, 8) made grass.</summary>
    public void NewGame()
    {
        Choose(c.m_iWndTitleMenu, 1);
        c.m_sba[3] = 1;
        for (int y = 0; y < 30; y++)
            for (int x = 0; x < 30; x++) c.setMapTyp(y, x, 2);
    }

    public void MoveTo(int y, int x)
    {
        while (c.m_swa[4] + c.m_swa[8] < y) Press(Up);
        while (c.m_swa[4] + c.m_swa[8] > y) Press(Down);
        while (c.m_swa[5] + c.m_swa[9] < x) Press(Right);
        while (c.m_swa[5] + c.m_swa[9] > x) Press(Left);
    }

    /// <summary>Station, Build at (y, x), answered Yes; leaves the mode.</summary>
    public void BuildStation(int y, int x)
    {
        MoveTo(y, x);
        Menu(3, c.m_iWndCStation, 1);
        Press(Select, 2);
        Press(Cancel);
    }

    /// <summary>What the text input gives back to the game, as the window does after OK.</summary>
    public unsafe void Type(string s)
    {
        fixed (sbyte* p = new J_String(s + "\0").getBytes()) c.processIMEEvent(p);
        for (int i = 0; i < 3; i++) c.run();
    }

    public static string Text(int wnd, int i)
    {
        return TUW_Text.m_sa[TUWnd.getText(wnd, i)].ToString();
    }

    /// <summary>Whether text i of the window is highlighted (its colours swapped).</summary>
    public static bool Lit(int wnd, int i)
    {
        return TUW_Text.m_iaBC[TUWnd.getText(wnd, i)] == 16777215;
    }
}
