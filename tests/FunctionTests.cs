/*
 * Drives the Functions submenu of the command menu through Play's key presses, then checks the
 * game's fields and window texts. It covers the balance modes of the funds window, the font
 * choice, and save and continue. Balance and Fund wrap the menu path and the six text lines of the
 * funds window that most checks read. Each test starts on the title of a fresh MainCanvas, and
 * only the save test calls Restart, to load into a new one.
 */
using System.IO;
using Xunit;

public class FunctionTests : Play
{
    /// <summary>
    /// Function item 1 opens the balance choice and item picks the mode: 4 shows the labelled
    /// lines, 2 shows the values alone.
    /// </summary>
    void Balance(int item)
    {
        Menu(5, c.m_iWndCFunc, 1);
        Choose(c.m_iWndCFCBalance, item);
    }

    string[] Fund()
    {
        string[] s = new string[6];
        for (int i = 0; i < 6; i++) s[i] = Text(c.m_iWndFund, i);
        return s;
    }

    [Fact]
    public void BalanceModesShowTheirLinesAndValues()
    {
        NewGame();
        c.m_la[3] = 25;
        Balance(4);
        Assert.Equal(3, c.m_sba[5]);
        Assert.Equal(0, c.m_bCmd);
        Assert.Equal(new[] { "Funds", "100000", "Assets", "25", "Total", "100025" }, Fund());
        Balance(2);
        Assert.Equal(new[] { "Funds", "100000", "", "25", "", "100025" }, Fund());
        c.m_sdwa[1] = 500;
        c.m_sdwa[7] = 200;
        // Money this month is m_sdwa[1] minus m_sdwa[7], so 500 - 200 gives 300.
        Balance(5);
        Assert.Equal(new[] { "This month", "300", "", "", "", "" }, Fund());
        Balance(1);
        Assert.Equal(0, c.m_sba[5]);
        Assert.Equal("", Text(c.m_iWndFund, 0));
        // with three lines shown the cursor scrolls down earlier
        Balance(4);
        Press(Down, 5);
        // From map row 8, five Downs reach row 3, held as screen row 5 plus a scroll of -2.
        Assert.Equal(5, c.m_swa[4]);
        Assert.Equal(-2, c.m_swa[8]);
    }

    [Fact]
    public void FontChoiceRescalesTheWindows()
    {
        NewGame();
        Assert.Equal(48, TUWnd.m_iaY[c.m_iWndCmd]);
        Menu(5, c.m_iWndCFunc, 2);
        Choose(c.m_iWndCFCFont, 2);
        // Item 2 is stored as 1, and the command window moves up from 48 to 40.
        Assert.Equal(1, c.m_sba[9]);
        Assert.Equal(40, TUWnd.m_iaY[c.m_iWndCmd]);
        Assert.Equal(0, c.m_bCFunc);
    }

    [Fact]
    public void SaveThenContinueGivesTheGameBack()
    {
        NewGame();
        BuildStation(8, 9);
        c.TrainY[3] = 9;
        c.RND_get(5);
        // These copies are taken before saving, so the checks after the reload compare against the
        // state at save time, including the random generator.
        long[] la = (long[])c.m_la.Clone();
        sbyte[] map = (sbyte[])c.m_sbaMapTyp.Clone();
        int rt = c.RND_type, rc = c.RND_count;
        Menu(5, c.m_iWndCFunc, 3);
        Assert.Equal("Saved", Text(c.m_iWndMsg, 0));
        Assert.True(File.Exists("save1.dat"));
        Menu(5, c.m_iWndCFunc, 4);
        Assert.Equal(2, c.m_iState);
        Assert.Equal(0, c.m_bCmd + c.m_bCFunc);
        // Restart builds a new MainCanvas, so everything asserted below came from save1.dat.
        Restart();
        Choose(c.m_iWndTitleMenu, 2);
        Assert.Equal(10, c.m_iState);
        Assert.Equal(la, c.m_la);
        Assert.Equal(map, c.m_sbaMapTyp);
        Assert.Equal(new[] { 8, 9, 9 }, new int[] { c.StationY[0], c.StationX[0], c.TrainY[3] });
        Assert.Equal(new[] { rt, rc }, new[] { c.RND_type, c.RND_count });
        // A new Primitive's colour array is all zero, so a non-zero value here shows that the
        // ground meshes were refilled from the loaded map.
        Assert.Equal(16777215, c.m_praGround[1 * 16 + 1].getColorArray()[0 * 8 + 1]);
        Assert.Equal(la[1].ToString(), Text(c.m_iWndFund, 1));
    }

    [Fact]
    public void ContinueWithoutASaveStaysOnTheTitle()
    {
        // The working folder is new for each test, so there is no save1.dat and the title keeps
        // Continue lit.
        Choose(c.m_iWndTitleMenu, 2);
        Assert.Equal(2, c.m_iState);
        Assert.True(Lit(c.m_iWndTitleMenu, 1));
    }
}
