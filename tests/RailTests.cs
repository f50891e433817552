/*
 * Lays, branches and removes rail through the Rail submenu and edits a point's timetable, checking
 * costs, messages and each tile's link bits. Build wraps a whole plan answered Yes and then leaves
 * the mode, so tests can chain lines. The link bits in getMapPrm come in opposite pairs four bits
 * apart. 4 and 64 join a tile to the next and the previous column, and 2 and 32 join it diagonally
 * to (y+1, x+1) and back.
 */
using Xunit;

public class RailTests : Play
{
    /// <summary>Rail, Build; a line from (y1, x1) to (y2, x2) answered Yes. Leaves the mode.</summary>
    void Build(int y1, int x1, int y2, int x2)
    {
        MoveTo(y1, x1);
        Menu(1, c.m_iWndCRail, 1);
        Press(Select);
        MoveTo(y2, x2);
        Press(Select);
        Press(Select);
        Press(Cancel);
    }

    [Fact]
    public void BuildingLaysTilesAndChargesTheirCost()
    {
        NewGame();
        MoveTo(8, 8);
        Menu(1, c.m_iWndCRail, 1);
        Assert.Equal(1, c.m_iCmdNow);
        Assert.Equal(0, c.m_bCmd);
        Press(Select);
        MoveTo(8, 11);
        Press(Select);
        Assert.Equal("Build? cost 656", Text(c.m_iWndMsg, 0));
        // The question comes before any tile changes, so (8,9) is still grass until Yes.
        Assert.Equal(2, c.m_sbaMapTyp[8 * 128 + 9]);
        Press(Select);
        // Of the 656, 256 goes to assets: 64 for each of the four tiles, as with bought land.
        Assert.Equal(100000 - 656, c.m_la[1]);
        Assert.Equal(256, c.m_la[3]);
        // End tiles carry one link and inner tiles carry both: (8,8) has only 4, toward (8,9), and
        // (8,11) has only 64.
        Assert.Equal(new sbyte[] { 4, 68, 68, 64 }, new[] { c.m_sbaMapPrm[8 * 128 + 8], c.m_sbaMapPrm[8 * 128 + 9], c.m_sbaMapPrm[8 * 128 + 10], c.m_sbaMapPrm[8 * 128 + 11] });
        Assert.Equal(4, c.getMapTyp(8, 11));
        // the plan goes on from the end
        Assert.Equal(11, c.m_iFX);
        Press(Cancel);
        Assert.Equal(0, c.m_iCmdNow);
        Assert.Equal(-1, c.m_iFY);
    }

    [Fact]
    public void ABranchWithinFortyFiveDegreesGetsAPoint()
    {
        NewGame();
        Build(8, 8, 8, 12);
        Build(8, 10, 10, 12);
        // (8,10) keeps its straight links 4 and 64 and gains 2 toward (9,11), which makes it point
        // 0. (9,11) has only two links, 32 back and 2 on, so it is no point.
        Assert.Equal(68 | 2, c.getMapPrm(8, 10));
        Assert.Equal(0, c.searchPointIndex(8, 10));
        Assert.Equal(2 | 32, c.getMapPrm(9, 11));
        Assert.Equal(-1, c.searchPointIndex(9, 11));
    }

    [Fact]
    public void APlanThroughAHouseOrARightAngleJunctionIsRefused()
    {
        NewGame();
        Build(8, 8, 8, 12);
        // Type 7 counts as a house, the same threshold StartTests uses.
        c.setMapTyp(12, 10, 7);
        long funds = c.m_la[1];
        MoveTo(8, 10);
        Menu(1, c.m_iWndCRail, 1);
        Press(Select);
        MoveTo(14, 10);
        Assert.Equal(0, c.extendRail(0, 0));
        Press(Select);
        Assert.Equal("Cannot build", Text(c.m_iWndMsg, 0));
        Assert.Equal(0, c.m_bYesNo);
        // A plan that stops short of the house still meets (8,10) at a right angle, and it is
        // refused too.
        MoveTo(11, 10);
        Press(Select);
        Assert.Equal("Cannot build", Text(c.m_iWndMsg, 0));
        Assert.Equal(funds, c.m_la[1]);
        // Neither refusal touched the map or the funds.
        Assert.Equal(68, c.getMapPrm(8, 10));
        Assert.Equal(2, c.getMapTyp(9, 10));
    }

    [Fact]
    public void RemovingRailClearsTheTileAndItsNeighboursBits()
    {
        NewGame();
        Build(8, 8, 8, 11);
        long funds = c.m_la[1];
        MoveTo(8, 9);
        Menu(1, c.m_iWndCRail, 2);
        Press(Select);
        Assert.Equal("Remove? cost 100", Text(c.m_iWndMsg, 0));
        Press(Select);
        // (8,8) has lost its only link and goes back to type 0 along with (8,9), while (8,10)
        // keeps just 4, its link toward (8,11).
        Assert.Equal(0, c.getMapTyp(8, 9));
        Assert.Equal(0, c.getMapTyp(8, 8));
        Assert.Equal(4, c.getMapPrm(8, 10));
        Assert.Equal(funds - 100, c.m_la[1]);
        // Selecting the same tile again finds no rail, so no yes/no opens.
        Press(Select);
        Assert.Equal("No rail here", Text(c.m_iWndMsg, 0));
        Assert.Equal(0, c.m_bYesNo);
    }

    [Fact]
    public void PointTimetableSetsSlotsAndRepeatRanges()
    {
        NewGame();
        Build(8, 8, 8, 12);
        Menu(1, c.m_iWndCRail, 3);
        // The cursor is still at (8,12), where Build left it, and that tile is no point.
        Assert.Equal("No point here", Text(c.m_iWndMsg, 0));
        Press(Cancel, 2);
        Build(8, 10, 10, 12);
        MoveTo(8, 10);
        Menu(1, c.m_iWndCRail, 3);
        Assert.Equal(1, c.m_bPointDia);
        Assert.Equal(0, c.m_iDiaPos);
        Choose(c.m_iWndPointCmd, 3);
        Choose(c.m_iWndPointCmd, 3);
        // Two picks of item 3 leave m_iDiaPS at 2, and the cursor then moves by that amount: two
        // Rights take m_iDiaPos from 0 to 4.
        Assert.Equal(2, c.m_iDiaPS);
        Press(Right, 2);
        Assert.Equal(4, c.m_iDiaPos);
        Choose(c.m_iWndPointCmd, 2);
        Press(Right, 2);
        Choose(c.m_iWndPointCmd, 2);
        // Each point owns 48 bits of PointDD starting at p * 48. Slots 0, 2, 4 and 6 end up set,
        // two apart.
        int p = c.searchPointIndex(8, 10);
        int[] bits = new int[8];
        for (int i = 0; i < 8; i++) bits[i] = c.toBitFromASB(c.PointDD, p * 48 + i);
        Assert.Equal(new[] { 1, 0, 1, 0, 1, 0, 1, 0 }, bits);
        Press(Left, 2);
        Choose(c.m_iWndPointCmd, 1);
        // Item 1 at slot 4 clears just that bit.
        Assert.Equal(0, c.toBitFromASB(c.PointDD, p * 48 + 4));
        Press(Cancel);
        Assert.Equal(0, c.m_bPointDia);
        Assert.False(Lit(c.m_iWndPointCmd, 0));
    }
}
