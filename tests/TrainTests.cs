/*
 * Tests buying, placing, inspecting and selling trains through the menus, and train movement over
 * rail laid directly on the map. Line, Put and Run let the movement tests skip the menus by
 * writing rail cells and slot 0, then stepping frames. An empty train slot reads -2 in TrainY, and
 * a bought but unplaced train reads -1.
 */
using Xunit;

public class TrainTests : Play
{
    /// <summary>Train, Train list; a Yes in the buy window of the first row.</summary>
    void Buy()
    {
        Menu(2, c.m_iWndCTrain, 1);
        Press(Select, 2);
    }

    /// <summary>A straight rail up column x from y1 to y2.</summary>
    void Line(int x, int y1, int y2)
    {
        // Each cell gets type 4, with bit 1 unless it is the last row and bit 16 unless it is the
        // first, so Line(20, 10, 13) gives row 10 value 1, rows 11 and 12 value 17, and row 13
        // value 16.
        for (int y = y1; y <= y2; y++) c.setMapTyp(y, x, 4, (y < y2 ? 1 : 0) | (y > y1 ? 16 : 0));
    }

    void Put(int y, int x, int v)
    {
        c.TrainY[0] = (sbyte)y;
        c.TrainX[0] = (sbyte)x;
        c.TrainV[0] = (sbyte)v;
        c.TrainTyp[0] = 0;
        c.TrainC[0] = 0;
    }

    void Run(int minutes)
    {
        for (int i = 0; i < minutes; i++) c.nextFrame(60000);
    }

    [Fact]
    public void BuyingFromTheListTakesTheSlotAndChecksMoney()
    {
        NewGame();
        Menu(2, c.m_iWndCTrain, 1);
        Assert.Equal(1, c.m_bCTrain);
        Assert.Equal(0, c.m_bCmd);
        Press(Down, 9);
        // After nine Down presses, the list has scrolled so that its first row shows slot 3.
        Assert.Equal("3: ----", Text(c.m_iWndTrainList, 0));
        Press(Up, 9);
        Press(Select);
        Assert.Equal(1, c.m_bBuyTrain);
        Press(Up, 2);
        Press(Right);
        Assert.Equal("Model 2 price 30000", Text(c.m_iWndBuyTrain, 0));
        Press(Down);
        Press(Right);
        Press(Down);
        Press(Left);
        Press(Down);
        Press(Select);
        Assert.Equal(-1, c.TrainY[0]);
        Assert.Equal(1, c.TrainTyp[0]);
        Assert.Equal(0xDCDDFF, c.TrainClr[0]);
        // Model 2 costs 30000, which takes funds from 100000 to 70000.
        Assert.Equal(70000, c.m_la[1]);
        Assert.Equal(24000, c.m_la[3]);
        Assert.Equal("1: model 2 depot", Text(c.m_iWndTrainList, 0));
        c.m_la[1] = -20000;
        Press(Down);
        Press(Select, 2);
        Assert.Equal("Not enough money", Text(c.m_iWndMsg, 0));
        Assert.Equal(-2, c.TrainY[1]);
        Assert.Equal(0, c.m_bBuyTrain);
    }

    [Fact]
    public void PlacingTurnsTheArrowAmongTheRailsDirections()
    {
        NewGame();
        c.setMapTyp(9, 10, 4, 68);
        Buy();
        Press(Select);
        Choose(c.m_iWndTrainCmd, 1);
        Assert.Equal(9, c.m_iCmdNow);
        Assert.Equal(0, c.m_bTrain);
        MoveTo(9, 11);
        Press(Select);
        Assert.Equal("No free rail here", Text(c.m_iWndMsg, 0));
        MoveTo(9, 10);
        Press(Select);
        // Select on the rail shows arrow 2, and Up turns it to 6, which placing then writes into
        // TrainV.
        Assert.Equal(2, c.m_iArrow);
        Press(Up);
        Assert.Equal(6, c.m_iArrow);
        Press(Select);
        Assert.Equal(new sbyte[] { 9, 10, 6 }, new[] { c.TrainY[0], c.TrainX[0], c.TrainV[0] });
        Assert.Equal(-1, c.m_iArrow);
        Assert.Equal(0, c.m_iCmdNow);
        Menu(2, c.m_iWndCTrain, 1);
        Press(Select);
        Choose(c.m_iWndTrainCmd, 1);
        Assert.Equal("Already on the map", Text(c.m_iWndMsg, 0));
    }

    [Fact]
    public void InfoShowsTheTrainsStateAndFollowsItIn3D()
    {
        NewGame();
        c.setMapTyp(9, 10, 4, 68);
        MoveTo(9, 9);
        Buy();
        Put(9, 10, 2);
        c.TrainIncomeD[0] = 300000;
        Press(Select);
        Choose(c.m_iWndTrainCmd, 2);
        // TrainIncomeD is shown divided by 100000, so 300000 reads as Today 3; the fare test
        // checks the same factor.
        Assert.Equal("Today 3", Text(c.m_iWndTrainState, 3));
        Assert.Equal(9 * 64 + 32, c.m_swa[2]);
        Press(Select);
        Assert.Equal(-1, c.m_iTrainNo);
        Assert.Equal(0, c.m_bTrainLock);
        Press(Cancel);
        Menu(2, c.m_iWndCTrain, 2);
        Assert.Equal("No train here", Text(c.m_iWndMsg, 0));
        Press(Cancel, 2);
        MoveTo(9, 10);
        Menu(2, c.m_iWndCTrain, 2);
        Assert.Equal(0, c.m_iTrainNo);
        Assert.Equal("Train 1", Text(c.m_iWndTrainState, 0));
    }

    [Fact]
    public void SellingFreesTheSlot()
    {
        NewGame();
        Buy();
        Press(Select);
        Choose(c.m_iWndTrainCmd, 3);
        Assert.Equal("Sell? 14000", Text(c.m_iWndMsg, 0));
        Press(Select);
        Assert.Equal(-2, c.TrainY[0]);
        // 94000 is 100000, less the purchase price, plus the 14000 from the sale.
        Assert.Equal(94000, c.m_la[1]);
        Assert.Equal(0, c.m_la[3]);
        Assert.Equal("1: ----", Text(c.m_iWndTrainList, 0));
    }

    [Fact]
    public void ATrainCarriesRidersBetweenStationsForAFare()
    {
        NewGame();
        c.m_sba[3] = 0;
        Line(20, 10, 30);
        // m_swa[6] and m_swa[7] give the row and column for constructStation, so the stations
        // stand at (12, 21) and (28, 21) beside the rail, each with two houses.
        c.m_swa[6] = 12;
        c.m_swa[7] = 21;
        c.constructStation();
        c.m_swa[6] = 28;
        c.constructStation();
        c.setMapTyp(12, 22, 10);
        c.setMapTyp(13, 21, 10);
        c.setMapTyp(28, 22, 22);
        c.setMapTyp(29, 21, 22);
        Put(10, 20, 0);
        long funds = c.m_la[1];
        Run(12);
        // Twelve steps take the train from row 10 past the first station to row 13; sixty more
        // steps reach the second station.
        Assert.Equal(13, c.TrainY[0]);
        Assert.True(c.getTrainP(0) > 40);
        Assert.Equal(0, c.TrainaSS[0]);
        Run(60);
        Assert.Equal(1, c.TrainaSS[0]);
        Assert.True(c.m_la[1] > funds);
        Assert.Equal((c.m_la[1] - funds) * 100000, c.TrainIncomeD[0]);
        Assert.True(c.StationPTM[1] > 0);
        Assert.True(c.StationPDO[1] > 0);
    }

    [Fact]
    public void BoardingAmongManyHousesStopsAt250Riders()
    {
        NewGame();
        c.m_sba[3] = 0;
        for (int y = 0; y < 30; y++)
            for (int x = 21; x < 30; x++) c.setMapTyp(y, x, 8);
        Line(20, 10, 30);
        c.m_swa[6] = 12;
        c.m_swa[7] = 21;
        c.constructStation();
        Put(10, 20, 0);
        Run(12);
        // Boarding among the houses in columns 21 to 29 stops between 200 and 250 riders.
        Assert.InRange(c.getTrainP(0), 200, 250);
        // the houses of the outer rings are left as they were
        Assert.Equal(0, c.getMapPrm(2, 21));
    }

    [Fact]
    public void APointSendsTheTrainOntoTheBranchOnlyInABranchSlot()
    {
        NewGame();
        c.m_sba[3] = 0;
        Line(20, 10, 20);
        c.setMapTyp(15, 20, 4, 0x11 | 2);
        c.setMapTyp(16, 21, 4, 0x22);
        c.setMapTyp(17, 22, 4, 0x20);
        int p = c.addPoint(15, 20, 1);
        // PointDD holds 48 bits per point, and only the bit after the current getDiaTime slot is
        // set, so the train keeps straight to (16, 20).
        c.setABit(c.PointDD, p * 48 + c.getDiaTime(0) + 1, 1);
        Put(14, 20, 0);
        Run(7);
        Assert.Equal(new sbyte[] { 16, 20 }, new[] { c.TrainY[0], c.TrainX[0] });
        // Once the current slot's bit is also set, the train takes the branch.
        c.setABit(c.PointDD, p * 48 + c.getDiaTime(0), 1);
        Put(14, 20, 0);
        Run(8);
        Assert.Equal(new sbyte[] { 16, 21, 1 }, new[] { c.TrainY[0], c.TrainX[0], c.TrainV[0] });
    }

    [Fact]
    public void ATrainTurnsRoundWhereTheRailEnds()
    {
        NewGame();
        c.m_sba[3] = 0;
        Line(20, 10, 13);
        Put(12, 20, 0);
        // Row 13 ends the rail, so the train turns to TrainV 4 on arrival and three steps later is
        // back at row 12.
        Run(4);
        Assert.Equal(new sbyte[] { 13, 4 }, new[] { c.TrainY[0], c.TrainV[0] });
        Run(3);
        Assert.Equal(12, c.TrainY[0]);
        Put(13, 20, 0);
        Run(4);
        Assert.Equal(new sbyte[] { 13, 4 }, new[] { c.TrainY[0], c.TrainV[0] });
    }
}
