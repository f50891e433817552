/*
 * Checks the title screen, the Others menu, cursor movement and zoom, the 3D view and the clock,
 * through key presses and direct changes to the game's fields. The clock tests set m_la[0] just
 * before a day or month boundary; since run() advances it by 60000 each frame, a known run crosses
 * that boundary.
 */
using Xunit;

public class StartTests : Play
{
    [Fact]
    public void TitleStartsANewGameWithItsMapAndClock()
    {
        Assert.True(Lit(c.m_iWndTitleMenu, 0));
        Press(Select);
        Assert.Equal(10, c.m_iState);
        Assert.Equal("1970/4", Text(c.m_iWndDate, 0));
        Assert.Equal(100000, c.m_la[1]);
        int houses = 0;
        // The map holds 16384 tiles, and types from 7 up count as houses.
        for (int i = 0; i < 16384; i++) if (c.m_sbaMapTyp[i] >= 7) houses++;
        Assert.True(houses >= 60);
        long t = c.m_la[0];
        c.run();
        // One run moves the clock one minute, 60000 ms.
        Assert.Equal(t + 60000, c.m_la[0]);
        Assert.Equal("Day 1 00:02", Text(c.m_iWndTime, 0));
    }

    [Fact]
    public void OthersAndHowToPlayReturnToTheTitle()
    {
        Choose(c.m_iWndTitleMenu, 3);
        Assert.Equal(3, c.m_iState);
        Choose(c.m_iWndTitleSonotaA, 2);
        Assert.Equal(6, c.m_iState);
        Assert.Equal("*: 2D / 3D", Text(c.m_iWndTitleSonotaB, 3));
        Press(Cancel);
        Assert.Equal(3, c.m_iState);
        // Returning from How to play keeps its item lit. Leaving Others lights Others on the title
        // and drops the submenu's highlight.
        Assert.True(Lit(c.m_iWndTitleSonotaA, 1));
        Choose(c.m_iWndTitleSonotaA, 3);
        Assert.Equal(2, c.m_iState);
        Assert.True(Lit(c.m_iWndTitleMenu, 2));
        Assert.False(Lit(c.m_iWndTitleSonotaA, 2));
    }

    [Fact]
    public void CursorMovesScrollsAndZooms()
    {
        NewGame();
        Press(Up);
        Assert.Equal(9, c.m_swa[6]);
        // From column 8, eight Rights reach 16 with no scroll yet.
        Press(Right, 8);
        Assert.Equal(16, c.m_swa[5]);
        Assert.Equal(0, c.m_swa[9]);
        Assert.Equal(16, c.m_swa[7]);
        // on a screen wider than high the cursor goes on to the right before it scrolls
        c.m_bitmap = new System.Drawing.Bitmap(640, 480);
        Press(Right);
        Assert.Equal(17, c.m_swa[5]);
        Assert.Equal(0, c.m_swa[9]);
        // With a 640 by 480 bitmap the block size is 27.
        Assert.Equal(27, c.m_iBlockSize);
        // One zooms in from 27 to 32, and two presses of Three go down to 24.
        Press(One);
        Assert.Equal(32, c.m_iBlockSize);
        Press(Three, 2);
        Assert.Equal(24, c.m_iBlockSize);
    }

    [Fact]
    public void StarSwitchesTo3DAndBack()
    {
        NewGame();
        Press(Up);
        Press(Star);
        Assert.Equal(1, c.m_sba[6]);
        // In 3D the cursor position uses 64 units a tile, centred in the tile, so row 9 gives 608.
        Assert.Equal(9 * 64 + 32, c.m_swa[2]);
        Press(Up);
        // Up moves 14 units in 3D instead of a whole tile.
        Assert.Equal(9 * 64 + 32 + 14, c.m_swa[2]);
        // paint drew the 3D cursor through putMap3D
        Assert.Equal(c.m_swa[3], c.m_prCursorP.getVertexArray()[0]);
        Assert.Equal(c.getMapColor(c.getMapTyp(40, 40)), c.m_praGround[5 * 16 + 5].getColorArray()[0]);
        Press(Star);
        Assert.Equal(0, c.m_sba[6]);
        // Back in 2D, 622 / 64 = 9.7 is cut to row 9.
        Assert.Equal(9, c.m_swa[4] + c.m_swa[8]);
    }

    [Fact]
    public void ClockCrossingADayAndAMonthRestartsTheirCounters()
    {
        Press(Select);
        // The clock is set two minutes before a day boundary. The first run leaves one minute, and
        // the counters are set after it, so the crossing run alone acts on them.
        c.m_la[0] = 7776000000L + 86400000L - 120000;
        c.run();
        c.TrainIncomeD[0] = 7;
        c.TrainIncomeM[0] = 8;
        c.StationPTM[0] = 5;
        c.run();
        Assert.Equal("Day 2 00:00", Text(c.m_iWndTime, 0));
        // Crossing a day clears only the daily income; the monthly income and the station's
        // this-month count stay.
        Assert.Equal(0, c.TrainIncomeD[0]);
        Assert.Equal(8, c.TrainIncomeM[0]);
        Assert.Equal(5, c.StationPTM[0]);
        c.m_la[0] = 10368000000L - 120000;
        c.run();
        c.m_sdwa[1] = 9;
        c.run();
        Assert.Equal("1970/5", Text(c.m_iWndDate, 0));
        Assert.Equal(0, c.TrainIncomeM[0]);
        // Crossing the month moves StationPTM's 5 into StationPLM and clears the monthly counters
        // and m_sdwa[1].
        Assert.Equal(5, c.StationPLM[0]);
        Assert.Equal(0, c.StationPTM[0]);
        Assert.Equal(0, c.m_sdwa[1]);
    }
}
