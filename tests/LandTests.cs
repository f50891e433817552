/*
 * Buys and sells rectangles of land through the Land submenu and checks tile types, funds and
 * assets. Region sets the two corners, and each test presses the yes/no answer itself.
 */
using Xunit;

public class LandTests : Play
{
    void Region(int mode, int y1, int x1, int y2, int x2)
    {
        MoveTo(y1, x1);
        Menu(4, c.m_iWndCTochi, mode);
        Press(Select);
        MoveTo(y2, x2);
        Press(Select);
    }

    [Fact]
    public void BuyingARegionOwnsItsTiles()
    {
        NewGame();
        Region(1, 8, 8, 9, 10);
        // Six tiles at 64 each, 2 rows by 3 columns, give 384.
        Assert.Equal("Buy? cost 384", Text(c.m_iWndMsg, 0));
        Press(Select);
        for (int y = 8; y <= 9; y++)
            for (int x = 8; x <= 10; x++) Assert.Equal(0, c.getMapTyp(y, x));
        Assert.Equal(2, c.getMapTyp(10, 10));
        Assert.Equal(100000 - 384, c.m_la[1]);
        Assert.Equal(384, c.m_la[3]);
        Assert.Equal(-1, c.m_iFY);
    }

    [Fact]
    public void SellingOwnedLandReturnsNinetyFivePercent()
    {
        NewGame();
        Region(1, 8, 8, 9, 10);
        Press(Select);
        Press(Cancel);
        Region(2, 9, 10, 7, 10);
        // Only (9,10) and (8,10) are owned in rows 7 to 9. Their 2 x 64 = 128 at 95% is 121.6, cut
        // to 121, and assets fall from 384 to 256.
        Assert.Equal("Sell? 121", Text(c.m_iWndMsg, 0));
        Press(Select);
        // Sold land becomes type 1, not the grass type 2 it started as.
        Assert.Equal(1, c.getMapTyp(9, 10));
        Assert.Equal(1, c.getMapTyp(8, 10));
        Assert.Equal(0, c.getMapTyp(8, 9));
        Assert.Equal(2, c.getMapTyp(7, 10));
        Assert.Equal(100000 - 384 + 121, c.m_la[1]);
        Assert.Equal(256, c.m_la[3]);
    }

    [Fact]
    public void NoAndCancelLeaveTheLand()
    {
        NewGame();
        Region(1, 8, 8, 9, 10);
        // Right moves the yes/no highlight to No.
        Press(Right);
        Press(Select);
        Assert.Equal(0, c.m_bYesNo);
        Assert.Equal(0, c.m_iMsgWait);
        Assert.Equal(2, c.getMapTyp(8, 8));
        Assert.Equal(100000, c.m_la[1]);
        Assert.Equal(-1, c.m_iFY);
        Press(Select);
        // With a first corner set, Cancel both drops the corner and leaves the land mode.
        Press(Cancel);
        Assert.Equal(0, c.m_iCmdNow);
        Assert.Equal(-1, c.m_iFY);
    }
}
