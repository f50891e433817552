using System.IO;
using Xunit;

public class ServerTests : Play
{
    /// <summary>Others, Login: the ID and password typed, then Yes. Stays on the login screen.</summary>
    void Login(string id, string pass)
    {
        Choose(c.m_iWndTitleMenu, 3);
        Choose(c.m_iWndTitleSonotaA, 1);
        Press(Up, 2);
        Press(Select);
        Type(id);
        Press(Down);
        Press(Select);
        Type(pass);
        Press(Down);
        Press(Select);
    }

    void Back()
    {
        Press(Select);
        Choose(c.m_iWndTitleSonotaA, 3);
    }

    /// <summary>A game at its last minute, with these funds, run to the end.</summary>
    void End(long funds)
    {
        NewGame();
        // NewGame stops the clock with m_sba[3] = 1; setting 0 lets the run below advance it by
        // its minute.
        c.m_sba[3] = 0;
        c.m_la[1] = funds;
        c.m_la[0] = 323395200000L - 60000;
        c.run();
    }

    /// <summary>Whether the screen has a white pixel in x1..x2, y1..y2.</summary>
    bool White(int x1, int x2, int y1, int y2)
    {
        for (int y = y1; y <= y2; y++)
            for (int x = x1; x <= x2; x++)
                if ((c.m_bitmap.GetPixel(x, y).ToArgb() & 0xffffff) == 0xffffff) return true;
        return false;
    }

    [Fact]
    public void LoginTakesTheTypedIdAndRefusesAnEmptyOneOrAWrongPassword()
    {
        Choose(c.m_iWndTitleMenu, 3);
        Choose(c.m_iWndTitleSonotaA, 1);
        // An empty ID is refused: state 4 shows a message, and its yes/no window opens with the
        // first item lit.
        Press(Select);
        Assert.Equal(4, c.m_iState);
        Assert.Equal("Enter an ID", Text(c.m_iWndMsg, 0));
        Assert.True(Lit(c.m_iWndYesNo, 0));
        Press(Cancel);
        Login("alice", "pw");
        Assert.Equal("alice", Text(c.m_iWndTitleLogin, 4));
        // The password shows one star per character, so pw gives two.
        Assert.Equal("**", Text(c.m_iWndTitleLogin, 5));
        Assert.Equal(5, c.m_iState);
        Assert.Equal("Logged in", Text(c.m_iWndMsg, 0));
        Assert.Equal(1, c.m_bLogin);
        Back();
        // The first login in the fresh server folder was accepted with pw. The same ID with
        // another password is refused and clears m_bLogin.
        Login("alice", "xx");
        Assert.Equal("Login failed", Text(c.m_iWndMsg, 0));
        Assert.Equal(0, c.m_bLogin);
    }

    [Fact]
    public void LoggedInSaveAndContinueUseTheServer()
    {
        Login("alice", "pw");
        Back();
        NewGame();
        BuildStation(8, 9);
        Menu(5, c.m_iWndCFunc, 3);
        Assert.Equal("Saved", Text(c.m_iWndMsg, 0));
        // When logged in, the save goes to the server, not to save1.dat.
        Assert.False(File.Exists("save1.dat"));
        // Writing -1 here means only a load from the server can bring back 8.
        c.StationY[0] = -1;
        Menu(5, c.m_iWndCFunc, 4);
        Choose(c.m_iWndTitleMenu, 2);
        Assert.Equal(10, c.m_iState);
        Assert.Equal(8, c.StationY[0]);
    }

    [Fact]
    public void TheEndSavesAndShowsTheResult()
    {
        End(100000);
        Assert.Equal(11, c.m_iState);
        // The clock is held at the end time, not left past it.
        Assert.Equal(323395200000L, c.m_la[0]);
        Assert.True(File.Exists("save1.dat"));
        Assert.Equal("Total 100000", Text(c.m_iWndRank, 3));
        Assert.Equal("New record: register?", Text(c.m_iWndRank, 5));
        // Right then Select answers No to registering, which leads to state 13 and then to the
        // title.
        Press(Right);
        Press(Select);
        Assert.Equal(13, c.m_iState);
        Press(Select);
        Assert.Equal(2, c.m_iState);
        // a saved game at the end goes straight to the result
        Choose(c.m_iWndTitleMenu, 2);
        Assert.Equal(11, c.m_iState);
    }

    [Fact]
    public void RegisteringAScoreGivesItsRankAndKeepsTheBest()
    {
        Login("bob", "b");
        Back();
        End(500000);
        Press(Select);
        Assert.Equal(12, c.m_iState);
        // Sending with no nickname yet keeps state 12.
        Choose(c.m_iWndEntryCmd, 2);
        Assert.Equal(12, c.m_iState);
        Type("Bob");
        Assert.Equal("Nickname: Bob", Text(c.m_iWndEntryMain, 1));
        Choose(c.m_iWndEntryCmd, 2);
        Assert.Equal(14, c.m_iState);
        Assert.Equal("1 of 1", Text(c.m_iWndRankResultMain, 1));
        // The registered score is kept in m_la[4] and its rank in m_sba[2].
        Assert.Equal(500000, c.m_la[4]);
        Assert.Equal(1, c.m_sba[2]);
        Press(Select, 2);
        Assert.Equal(2, c.m_iState);
        // Restart keeps the test's server folder, so bob's 500000 is still on the server for
        // carol's entry.
        Restart();
        Login("carol", "c");
        Back();
        End(200000);
        Press(Select);
        Press(Select);
        // Carol plus 55 x's makes 60 characters, long enough to need a second line.
        Type("Carol" + new string('x', 55));
        // the long nickname wraps inside its window: a second line, nothing past the right edge
        Assert.True(White(250, 400, 100, 124));
        Assert.False(White(457, 479, 76, 124));
        Choose(c.m_iWndEntryCmd, 2);
        // 200000 ranks below bob's 500000, second of two.
        Assert.Equal("2 of 2", Text(c.m_iWndRankResultMain, 1));
    }

    [Fact]
    public void SendingWithoutALoginFails()
    {
        End(100000);
        Press(Select);
        Press(Select);
        Type("Nobody");
        Choose(c.m_iWndEntryCmd, 2);
        // Without a login the send fails with state 8, and m_la[4] stays 0.
        Assert.Equal(8, c.m_iState);
        Assert.Equal("Sending failed", Text(c.m_iWndMsg, 0));
        Assert.Equal(0, c.m_la[4]);
        Press(Select);
        Assert.Equal(13, c.m_iState);
    }
}
