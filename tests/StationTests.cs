/*
 * Tests station building, refusal, removal and the timetable by starting a new game, setting map
 * cells or station slots directly where a case needs them, then driving menus and presses and
 * reading back window text, map cells and station arrays.
 */
using Xunit;

public class StationTests : Play
{
    [Fact]
    public void BuildingAStationChargesItAndTellsTheRailBeside()
    {
        NewGame();
        c.setMapTyp(9, 9, 4, 17);
        MoveTo(9, 10);
        Menu(3, c.m_iWndCStation, 1);
        Press(Select);
        Assert.Equal("Build? cost 20064", Text(c.m_iWndMsg, 0));
        Press(Select);
        Assert.Equal(6, c.getMapTyp(9, 10));
        Assert.Equal(0, c.getMapPrm(9, 10));
        // Funds start at 100000 and drop by exactly the quoted 20064.
        Assert.Equal(100000 - 20064, c.m_la[1]);
        Assert.Equal(64 + 16000, c.m_la[3]);
        Assert.Equal(0, c.getMapPr2(9, 9));
        Assert.Equal(2, c.StationDD[47]);
    }

    [Fact]
    public void AStationIsRefusedOnAHouseAndWhenAllAreUsed()
    {
        NewGame();
        c.setMapTyp(8, 9, 7);
        MoveTo(8, 9);
        Menu(3, c.m_iWndCStation, 1);
        Press(Select);
        Assert.Equal("Cannot build here", Text(c.m_iWndMsg, 0));
        Assert.Equal(0, c.m_bYesNo);
        // With all 80 StationY entries at 100, no slot holds -1, the value a removed station gets,
        // so building is refused.
        for (int i = 0; i < 80; i++) c.StationY[i] = 100;
        MoveTo(8, 10);
        Press(Select);
        Press(Select);
        Assert.Equal("No more stations", Text(c.m_iWndMsg, 0));
        Assert.Equal(2, c.getMapTyp(8, 10));
        Assert.Equal(100000, c.m_la[1]);
    }

    [Fact]
    public void RemovingAStationFreesItsSlot()
    {
        NewGame();
        BuildStation(8, 9);
        long funds = c.m_la[1];
        Menu(3, c.m_iWndCStation, 2);
        Press(Select);
        Assert.Equal(1, c.m_bYesNo);
        Press(Select);
        Assert.Equal(0, c.getMapTyp(8, 9));
        Assert.Equal(-1, c.StationY[0]);
        Assert.Equal(funds - 1000, c.m_la[1]);
    }

    [Fact]
    public void StationTimetableWritesStopsOverARange()
    {
        NewGame();
        BuildStation(8, 9);
        c.StationPLM[0] = 12;
        Menu(3, c.m_iWndCStation, 3);
        Assert.Equal(1, c.m_bStationDia);
        Assert.Equal("Last month 12", Text(c.m_iWndStationState, 0));
        Choose(c.m_iWndStationCmd, 7);
        Press(Right, 3);
        Choose(c.m_iWndStationCmd, 4);
        // Command 7 marks entry 0, three Right presses extend the range to entry 3, and command 4
        // writes 3 over entries 0 to 3; entry 4 keeps 2.
        Assert.Equal(new sbyte[] { 3, 3, 3, 3, 2 }, new[] { c.StationDD[0], c.StationDD[1], c.StationDD[2], c.StationDD[3], c.StationDD[4] });
        Press(Left);
        Choose(c.m_iWndStationCmd, 1);
        Assert.Equal(0, c.StationDD[2]);
        Choose(c.m_iWndStationCmd, 7);
        // The first Cancel only drops the pending range mark; the second closes the window.
        Press(Cancel);
        Assert.Equal(-1, c.m_iDiaPF);
        Assert.Equal(1, c.m_bStationDia);
        Press(Cancel);
        Assert.Equal(0, c.m_bStationDia);
    }
}
