/*
 * Builds every window and 3D model once, then runs a per-frame state machine on m_iState that
 * routes keys to the title, login, map, timetable and score screens. start has to run before run:
 * it sizes the window system from the font, creates the windows whose handles the key code uses,
 * builds the meshes and enters state 2 with the title menu open. Each run call scans keys, gives
 * them to text just typed or to checkKey, advances the clock, ends the game when the clock value
 * is reached, and paints. On the map, checkMapKey gives the keys to the topmost open element. The
 * m_b menu flags, kept in step with TUWnd2 by openMenu and endMenu, record which windows are open,
 * and m_iCmdNow holds the pending map action that answerYesNo carries out.
 */
using CSBridge;
using J2ME.Classes.com.nttdocomo.ui;

/// <summary>
/// The start, the frame loop, the windows and the keys of every screen.
/// </summary>
internal partial class MainCanvas
{
    /// <summary>
    /// Created by init3D, together with the Transform in m_trans.
    /// </summary>
    public GLContext m_gl;

    public void start()
    {
        this.initKey();
        this.initFont();
        // Runs before initWnd, whose sizes are mostly in font units; the same call is repeated
        // with getFontSize after a font pick and on return to the title.
        TUWnd2._wm_size(this.getHeight(), this.getWidth(), this.m_fontM.getHeight());
        this.initWnd();
        this.init3D();
        this.m_sNickName = new J_String();
        // State 2 is the title menu; checkKey reads its keys from the next frame on.
        this.m_iState = 2;
        TUWnd2.startCmd(this.m_iWndTitleMenu);
        this.m_bRepaint = 1;
    }

    /// <summary>
    /// One frame: keys (or the text just typed), the clock, the end of the game, then paint.
    /// </summary>
    public void run()
    {
        this.m_scanKey();
        // A nonzero m_b2IME is a countdown after text entry: on the frame it equals 3 the typed
        // text is taken, and keys are not checked again until it has counted down to 0.
        if (MainCanvas.m_b2IME != 0)
        {
            if (MainCanvas.m_b2IME == 3)
            {
                if (this.m_iState == 4)
                {
                    // Row -2 of the login form is the ID; any other row is taken as the password,
                    // matching the choice imeOn was opened with in state 4.
                    this.setSByteA(this.m_iYesNoY == -2 ? this.LoginID : this.LoginPass, MainCanvas.m_sIME);
                }
                if (this.m_iState == 12)
                {
                    // The nickname is rebuilt from the typed text, and putEntry refreshes the
                    // entry window before state 12 takes keys again.
                    this.m_sNickName = new J_String(MainCanvas.m_sIME);
                    this.putEntry();
                }
            }
            MainCanvas.m_b2IME--;
            if (MainCanvas.m_b2IME == 0)
            {
                // The last frame of the countdown forces a full repaint once the text entry is
                // over.
                this.m_bRepaint = 1;
            }
        }
        else
        {
            this.checkKey();
        }
        // The clock only advances on the map (state 10) while m_la[0] is below the end value; the
        // step is m_sba[4] * 5000, so m_sba[4] = 2 gives 10000 per frame, and 0 stops it.
        this.nextFrame(this.m_iState == 10 && this.m_la[0] < 323395200000L ? this.m_sba[4] * 5000 : 0);
        // Reaching the end value exactly ends the game, but only while m_sba[2] is 0. Menus are
        // closed first so none stays open over the rank screen, the game is saved with saveGame(1,
        // 0), the rank is drawn, and state 11 takes over.
        if (this.m_iState == 10 && this.m_la[0] == 323395200000L && this.m_sba[2] == 0)
        {
            this.closeMenus();
            this.saveGame(1, 0);
            this.drawRank();
            this.m_iState = 11;
        }
        if (this.m_bTrainLock != 0)
        {
            // While a train is locked, the view centre follows the centre of its tile, tile * 64 +
            // 32: a train on row 5 puts m_swa[2] at 352. The same formula centres the view on the
            // cursor in checkFunctionKey.
            this.m_swa[2] = (short)(this.TrainY[this.m_iTrainNo] * 64 + 32);
            this.m_swa[3] = (short)(this.TrainX[this.m_iTrainNo] * 64 + 32);
        }
        this.paint(this.getGraphics());
    }

    /// <summary>
    /// Adds a window with one white text a row on bc; its height follows the row count. A text's
    /// limits come from the window's, so v is in font units (0x2000) as the text x is.
    /// </summary>
    public int addWnd(int y, int x, int v, int c, int bc, string[] texts)
    {
        // Height is 12 font units a row plus 4, so three texts give 40, with rows at 2, 14 and 26.
        // The returned handle is what every later TUWnd2 call on this window takes.
        int n = TUWnd2.add(y, x, 0x2000 | (texts.Length * 12 + 4), v, c);
        for (int i = 0; i < texts.Length; ++i)
        {
            // Text index i is row i, so callers that later set a row's string address it by this
            // index.
            TUWnd2.addText(n, 0x2000 | (i * 12 + 2), 0x2000 | 6, 16777215, bc, new J_String(texts[i]));
        }
        return n;
    }

    public int addMenu(int y, int x, int v, string[] items)
    {
        // A menu is a window whose background and text background share one colour, so the
        // highlight made by swapping a row's colours shows as a bar.
        return this.addWnd(y, x, v, 2109536, 2109536, items);
    }

    public void initWnd()
    {
        // The title background uses plain numbers, without the 0x2000 flag, so it is not sized in
        // font units.
        this.m_iWndTitleBG = TUWnd2.add(0, 0, 480, 480, 1056832);
        this.m_iWndTitleMenu = this.addMenu(0x2000 | 120, 0x2000 | 84, 0x2000 | 72, new string[] { "New game", "Continue", "Others" });
        this.m_iWndTitleSonotaA = this.addMenu(0x2000 | 120, 0x2000 | 84, 0x2000 | 78, new string[] { "Login", "How to play", "Back" });
        this.m_iWndTitleSonotaB = this.addWnd(0x2000 | 48, 0x2000 | 12, 0x2000 | 216, 2109536, -1, new string[] { "Arrows: move", "Enter: command / OK", "0 or Esc: cancel", "*: 2D / 3D", "1 / 3: zoom in / out" });
        // Built by hand so that texts 0 and 1 are the labels, 2 the title, 3 the hint, and 4 and 5
        // the empty slots for the ID and password values, beside their labels at x 72.
        this.m_iWndTitleLogin = TUWnd2.add(0x2000 | 72, 0x2000 | 24, 0x2000 | 52, 0x2000 | 192, 2109536);
        TUWnd2.addText(this.m_iWndTitleLogin, 0x2000 | 14, 0x2000 | 6, 16777215, 2109536, new J_String("ID"));
        TUWnd2.addText(this.m_iWndTitleLogin, 0x2000 | 26, 0x2000 | 6, 16777215, 2109536, new J_String("Password"));
        TUWnd2.addText(this.m_iWndTitleLogin, 0x2000 | 2, 0x2000 | 6, 16777215, -1, new J_String("Login"));
        TUWnd2.addText(this.m_iWndTitleLogin, 0x2000 | 38, 0x2000 | 6, 11184810, -1, new J_String("Up: pick a row, Enter: type"));
        TUWnd2.addText(this.m_iWndTitleLogin, 0x2000 | 14, 0x2000 | 72, 16777215, -1, new J_String());
        TUWnd2.addText(this.m_iWndTitleLogin, 0x2000 | 26, 0x2000 | 72, 16777215, -1, new J_String());
        this.m_iWndCmd = this.addMenu(0x2000 | 24, 0x2000 | 6, 0x2000 | 60, new string[] { "Rail", "Train", "Station", "Land", "Function" });
        this.m_iWndCRail = this.addMenu(0x2000 | 24, 0x2000 | 72, 0x2000 | 102, new string[] { "Build", "Remove", "Point timetable" });
        this.m_iWndCTrain = this.addMenu(0x2000 | 36, 0x2000 | 72, 0x2000 | 72, new string[] { "Train list", "Train info" });
        this.m_iWndCStation = this.addMenu(0x2000 | 48, 0x2000 | 72, 0x2000 | 66, new string[] { "Build", "Remove", "Timetable" });
        this.m_iWndCTochi = this.addMenu(0x2000 | 60, 0x2000 | 72, 0x2000 | 36, new string[] { "Buy", "Sell" });
        this.m_iWndCFunc = this.addMenu(0x2000 | 72, 0x2000 | 72, 0x2000 | 54, new string[] { "Balance", "Font", "Save", "Title" });
        this.m_iWndCFCBalance = this.addMenu(0x2000 | 72, 0x2000 | 132, 0x2000 | 132, new string[] { "Hide", "Funds", "Funds, assets", "Funds, assets, total", "This month" });
        this.m_iWndCFCFont = this.addMenu(0x2000 | 84, 0x2000 | 132, 0x2000 | 48, new string[] { "Medium", "Small", "Tiny" });
        // The date and time windows each hold one empty text, filled in elsewhere; the time window
        // sits at x 240 in plain units.
        this.m_iWndDate = TUWnd2.add(0, 0, 0x2000 | 12, 0x2000 | 120, 0);
        TUWnd2.addText(this.m_iWndDate, 0, 0x2000 | 6, 16777215, -1, new J_String());
        this.m_iWndTime = TUWnd2.add(0, 240, 0x2000 | 12, 0x2000 | 120, 0);
        TUWnd2.addText(this.m_iWndTime, 0, 0x2000 | 6, 16777215, -1, new J_String());
        // Three lines of 13/6 font heights: a label, and its value under it.
        this.m_iWndFund = TUWnd2.add(0, 0, 0x2000 | 78, 0x2000 | 120, 0);
        // For i = 0..5 the y is i / 2 * 26 + i % 2 * 12, giving 0, 12, 26, 38, 52, 64, and the x
        // is 6 for even i and 18 for odd, so each value is indented under its label.
        for (int i = 0; i < 6; ++i)
        {
            TUWnd2.addText(this.m_iWndFund, 0x2000 | (i / 2 * 26 + i % 2 * 12), 0x2000 | (6 + i % 2 * 12), 16777215, -1, new J_String());
        }
        // One empty row, so the message window is 16 font units high; its y, 216, is in plain
        // units.
        this.m_iWndMsg = this.addWnd(216, 0, 0x2000 | 240, 0, -1, new string[] { "" });
        this.m_iWndCoordinate = this.addWnd(0x2000 | 12, 300, 0x2000 | 90, 0, -1, new string[] { "", "", "" });
        // The timetable window and its time window use plain units throughout; openDia sets text 0
        // to the timetable's title.
        this.m_iWndDia = TUWnd2.add(24, 0, 112, 480, 64);
        TUWnd2.addText(this.m_iWndDia, 4, 12, 16777215, -1, new J_String());
        this.m_iWndDiaTime = TUWnd2.add(24, 330, 24, 150, -1);
        TUWnd2.addText(this.m_iWndDiaTime, 4, 0, 16776960, -1, new J_String());
        // The last item of both timetable menus is Repeat: checkDiaCmdKey treats an item number
        // equal to getTextCount as Repeat and the others as values, so items must be added before
        // Repeat, not after it.
        this.m_iWndPointCmd = this.addMenu(136, 0x2000 | 6, 0x2000 | 72, new string[] { "Straight", "Branch", "Repeat" });
        this.m_iWndStationCmd = this.addMenu(136, 0x2000 | 6, 0x2000 | 72, new string[] { "Pass", "Stop 1 min", "Stop 2 min", "Stop 3 min", "Stop 4 min", "Stop 5 min", "Repeat" });
        this.m_iWndStationState = this.addWnd(136, 0x2000 | 84, 0x2000 | 120, 2109536, -1, new string[] { "", "", "", "" });
        // Eight empty rows, which hold the train list; the highlighted row index is m_iTrainC.
        this.m_iWndTrainList = this.addMenu(0x2000 | 60, 0x2000 | 6, 0x2000 | 168, new string[] { "", "", "", "", "", "", "", "" });
        this.m_iWndTrainCmd = this.addMenu(0x2000 | 72, 0x2000 | 180, 0x2000 | 48, new string[] { "Place", "Info", "Sell" });
        this.m_iWndTrainState = this.addWnd(0x2000 | 24, 0x2000 | 108, 0x2000 | 120, 2109536, -1, new string[] { "", "", "", "", "", "" });
        // Yes and No sit on one row, texts 0 and 1; startYesNo highlights text 0.
        this.m_iWndYesNo = TUWnd2.add(0, 0x2000 | 84, 0x2000 | 16, 0x2000 | 72, 2109536);
        TUWnd2.addText(this.m_iWndYesNo, 0x2000 | 2, 0x2000 | 6, 16777215, 2109536, new J_String("Yes"));
        TUWnd2.addText(this.m_iWndYesNo, 0x2000 | 2, 0x2000 | 42, 16777215, 2109536, new J_String("No"));
        // The first two rows are empty; when a train is bought, this window is handed to
        // checkYesNoKey instead of the plain yes/no.
        this.m_iWndBuyTrain = this.addMenu(0x2000 | 96, 0x2000 | 36, 0x2000 | 168, new string[] { "", "", "Buy a train" });
        this.m_iWndRank = this.addWnd(0x2000 | 48, 0x2000 | 36, 0x2000 | 168, 2109536, -1, new string[] { "", "", "", "", "", "" });
        this.m_iWndEntryMain = this.addWnd(0x2000 | 24, 0x2000 | 12, 0x2000 | 216, 2109536, -1, new string[] { "Register your score", "", "" });
        this.m_iWndEntryCmd = this.addMenu(0x2000 | 72, 0x2000 | 12, 0x2000 | 60, new string[] { "Nickname", "Send", "Cancel" });
        this.m_iWndRankResultMain = this.addWnd(0x2000 | 24, 0x2000 | 12, 0x2000 | 216, 2109536, -1, new string[] { "Your rank", "", "", "" });
        this.m_iWndRankResultCmd = this.addMenu(0x2000 | 84, 0x2000 | 12, 0x2000 | 36, new string[] { "OK" });
    }

    /// <summary>
    /// Face lists pack a vertex count, then that many x, y, z triples. Tiles are 64 units; x runs
    /// along the map columns and y along the rows.
    /// </summary>
    public void init3D()
    {
        this.m_trans = new Transform();
        this.m_gl = new GLContext();
        // A single quad at z -1, just under the ground at z 0. It spans -4096 to 12288 on both
        // axes, which is the 8192-unit ground plus 4096 on each side.
        this.m_prSea = this.createPrimitive(new int[] { 4, -4096, -4096, -1, 12288, -4096, -1, 12288, 12288, -1, -4096, 12288, -1 }, this.getMapColor(-1), 4);
        this.m_praGround = new Primitive[256];
        // The ground is 16 x 16 blocks of 8 x 8 tiles, so 128 tiles a side. Each block is one
        // Primitive of 64 quads of 13 ints: a count of 4, then four corners.
        for (int i = 0; i < 256; ++i)
        {
            int[] ia = new int[64 * 13];
            for (int j = 0; j < 64; ++j)
            {
                // Block i sits at block row i / 16 and column i % 16, and tile j at row j / 8 and
                // column j % 8 inside it. For i = 17 and j = 9, y and x are both (8 + 1) * 64 =
                // 576.
                int y = (i / 16 * 8 + j / 8) * 64;
                int x = (i % 16 * 8 + j % 8) * 64;
                new int[] { 4, x, y, 0, x + 64, y, 0, x + 64, y + 64, 0, x, y + 64, 0 }.CopyTo(ia, j * 13);
            }
            this.m_praGround[i] = this.createPrimitive(ia, 0, 4);
        }
        // Building models are blank boxes that grow taller with the level.
        this.m_praBuilding = new Primitive[48];
        this.m_graBuilding = new Group[24];
        for (int k = 0; k < 24; ++k)
        {
            // Height is 16 + k % 12 * 12, so k 0 to 11 gives 16 to 148 and k 12 to 23 repeats
            // those heights with the colours getMapColor(19..30).
            this.m_graBuilding[k] = this.createGroup_main(k, this.createBox(20, 20, 16 + k % 12 * 12), this.getMapColor(k + 7));
        }
        this.m_prPlatform = this.createPrimitive(this.createBox(30, 30, 6), 16777215, 4);
        // The train box reaches 28 each way along y and 12 along x, so it is 56 long and 24 wide
        // before any rotation.
        this.m_prTrain = this.createPrimitive(this.createBox(28, 12, 20), 0, 4);
        this.m_prCursorP = new Primitive(3, 2560, 1);
        this.m_prCursorW = new Primitive(2, 2560, 12);
    }

    /// <summary>
    /// A box of five faces (top and four sides) standing on z 0, hy and hx from its centre.
    /// </summary>
    public int[] createBox(int hy, int hx, int h)
    {
        // Five faces of 13 ints each, 65 in all. The bottom is left open because the box stands on
        // the ground.
        return new int[] {
            4, -hx, -hy, h, hx, -hy, h, hx, hy, h, -hx, hy, h,
            4, -hx, -hy, 0, hx, -hy, 0, hx, -hy, h, -hx, -hy, h,
            4, hx, hy, 0, -hx, hy, 0, -hx, hy, h, hx, hy, h,
            4, -hx, hy, 0, -hx, -hy, 0, -hx, -hy, h, -hx, hy, h,
            4, hx, -hy, 0, hx, hy, 0, hx, hy, h, hx, -hy, h };
    }

    public void checkKey()
    {
        int r;
        // States: 2 title, 3 the Others menu, 4 login form, 5 connecting, 6 how to play, 7 sending
        // the score, 8 and 13 wait for a key and then go on, 9 start game, 10 map, 11 game over,
        // 12 score entry, 14 rank result.
        switch (this.m_iState)
        {
        case 2:
            r = this.checkWndKey(this.m_iWndTitleMenu);
            // New game and Continue both go to state 9, whose next frame calls startGame; cancel
            // on the title menu does nothing.
            if (r == 1 || r == 2)
            {
                TUWnd2.endCmd(this.m_iWndTitleMenu);
                this.m_iState = 9;
            }
            else if (r == 3)
            {
                TUWnd2.endCmd(this.m_iWndTitleMenu);
                this.toState(3, this.m_iWndTitleSonotaA);
            }
            break;
        case 3:
            r = this.checkWndKey(this.m_iWndTitleSonotaA);
            // Any answer closes the Others menu; Back and cancel both return to the title.
            if (r != 0)
            {
                TUWnd2.endCmd(this.m_iWndTitleSonotaA);
            }
            if (r == 1)
            {
                this.m_iState = 4;
                // The login form is driven by the yes/no key handler, starting on its first row.
                this.startYesNo();
            }
            else if (r == 2)
            {
                this.m_iState = 6;
            }
            else if (r != 0)
            {
                this.toState(2, this.m_iWndTitleMenu);
            }
            break;
        case 4:
            r = this.checkYesNoKey(this.m_iWndTitleLogin, 0);
            // On the ID or password row, any select opens text entry preloaded with that field;
            // the text comes back through the countdown in run.
            if (r > 0 && this.m_iYesNoY != 0)
            {
                this.imeOn(this.toString(this.m_iYesNoY == -2 ? this.LoginID : this.LoginPass));
            }
            else if (r == 1 && this.LoginID[0] == 0)
            {
                this.putMsg(new J_String("Enter an ID"), 30);
                this.startYesNo();
            }
            else if (r == 1)
            {
                this.putMsg(new J_String("Connecting"), 30);
                // The send is left to state 5 on the next frame, so this frame paints the
                // Connecting message before sendServer is called.
                this.m_bSend = 1;
                this.m_iState = 5;
            }
            else if (r != 0)
            {
                this.toState(3, this.m_iWndTitleSonotaA);
            }
            break;
        case 5:
            if (this.m_bSend != 0)
            {
                this.m_bSend = 0;
                // Any non-null reply counts as logged in; the empty payload is the login request.
                this.m_bLogin = this.sendServer(1, new sbyte[0]) != null ? 1 : 0;
                this.putMsg(new J_String(this.m_bLogin != 0 ? "Logged in" : "Login failed"), 30);
                this.m_bRepaint = 1;
            }
            else if (MainCanvas.m_sbaKey[4] == 1 || MainCanvas.m_sbaKey[5] == 1)
            {
                this.toState(3, this.m_iWndTitleSonotaA);
            }
            break;
        case 6:
            if (MainCanvas.m_sbaKey[4] == 1 || MainCanvas.m_sbaKey[5] == 1)
            {
                this.toState(3, this.m_iWndTitleSonotaA);
            }
            break;
        case 7:
            this.sendScore();
            break;
        case 8:
            if (MainCanvas.m_sbaKey[4] == 1 || MainCanvas.m_sbaKey[5] == 1)
            {
                this.m_iState = 13;
                this.m_bRepaint = 1;
            }
            break;
        case 13:
            if (MainCanvas.m_sbaKey[4] == 1 || MainCanvas.m_sbaKey[5] == 1)
            {
                this.toState(2, this.m_iWndTitleMenu);
            }
            break;
        case 9:
            this.startGame(this.m_bLogin);
            break;
        case 10:
            this.checkMapKey();
            break;
        case 11:
            r = 0;
            // A score can be registered only while m_la[4] is below m_la[1] + m_la[3]; otherwise
            // key 4 or 5 counts as a No (r = 2) and leads to state 13.
            if (this.m_la[4] < this.m_la[1] + this.m_la[3])
            {
                r = this.checkYesNoKey(0, 0);
            }
            else if (MainCanvas.m_sbaKey[4] == 1 || MainCanvas.m_sbaKey[5] == 1)
            {
                r = 2;
            }
            if (r == 1)
            {
                this.putEntry();
                this.toState(12, this.m_iWndEntryCmd);
            }
            else if (r != 0)
            {
                this.m_iState = 13;
            }
            break;
        case 12:
            r = this.checkWndKey(this.m_iWndEntryCmd);
            // Send with no nickname opens text entry instead of sending.
            if (r == 1 || (r == 2 && this.m_sNickName.length() == 0))
            {
                this.imeOn(this.m_sNickName);
            }
            else if (r != 0)
            {
                TUWnd2.endCmd(this.m_iWndEntryCmd);
                // Only Send leads to state 7, where sendScore runs; Cancel and cancel both go to
                // state 13.
                this.m_iState = r == 2 ? 7 : 13;
                if (r == 2)
                {
                    this.putMsg(new J_String("Sending"), 30);
                }
            }
            break;
        case 14:
            if (this.checkWndKey(this.m_iWndRankResultCmd) == 1)
            {
                TUWnd2.endCmd(this.m_iWndRankResultCmd);
                this.m_iState = 13;
            }
            break;
        }
    }

    /// <summary>
    /// Goes to state s with the menu iWnd highlighted.
    /// </summary>
    public void toState(int s, int iWnd)
    {
        // openMenu's return value is dropped here because title menus have no m_b flag.
        this.m_iState = s;
        this.openMenu(iWnd);
    }

    /// <summary>
    /// Opens a yes/no choice on its first row with Yes highlighted.
    /// </summary>
    public void startYesNo()
    {
        this.m_bYesNo = 1;
        this.m_iYesNoY = 0;
        this.m_iYesNoPos = 0;
        // The swap highlights Yes, text 0 of the yes/no window.
        TUWnd.swapTextColor(this.m_iWndYesNo, 0);
        this.m_bRepaint = 1;
    }

    public void ask(J_String q)
    {
        // The question's message gets -1 rather than the 30 used for notices; answerYesNo sets
        // m_iMsgWait to 0 once it is answered.
        this.putMsg(q, -1);
        this.startYesNo();
    }

    public int openMenu(int iWnd)
    {
        TUWnd2.startCmd(iWnd);
        this.m_bRepaint = 1;
        // Returns 1 so callers write m_bX = openMenu(w), keeping the flag and the window in step.
        return 1;
    }

    public int endMenu(int b, int iWnd)
    {
        if (b != 0)
        {
            TUWnd2.endCmd(iWnd);
        }
        this.m_bRepaint = 1;
        // Returns 0 for m_bX = endMenu(m_bX, w); a flag of 0 skips endCmd, so closing an already
        // closed menu has no effect on the window.
        return 0;
    }

    public void closeMenus()
    {
        // Leaves first and m_iWndCmd last, so every submenu is closed before its parent.
        this.m_bCFCBalance = this.endMenu(this.m_bCFCBalance, this.m_iWndCFCBalance);
        this.m_bCFCFont = this.endMenu(this.m_bCFCFont, this.m_iWndCFCFont);
        this.m_bCRail = this.endMenu(this.m_bCRail, this.m_iWndCRail);
        this.m_bCTrain = this.endMenu(this.m_bCTrain, this.m_iWndCTrain);
        this.m_bCStation = this.endMenu(this.m_bCStation, this.m_iWndCStation);
        this.m_bCTochi = this.endMenu(this.m_bCTochi, this.m_iWndCTochi);
        this.m_bCFunc = this.endMenu(this.m_bCFunc, this.m_iWndCFunc);
        this.m_bCmd = this.endMenu(this.m_bCmd, this.m_iWndCmd);
    }

    /// <summary>
    /// The map screen: the topmost open thing takes the keys.
    /// </summary>
    public void checkMapKey()
    {
        int r;
        // n, the sum m_iTrainS + m_iTrainC, indexes the Train arrays for the train chosen in the
        // list.
        int n = this.m_iTrainS + this.m_iTrainC;
        if (this.m_bYesNo != 0)
        {
            // The buy-train window, when flagged, replaces the plain yes/no window.
            r = this.checkYesNoKey(this.m_bBuyTrain != 0 ? this.m_iWndBuyTrain : 0, this.m_bBuyTrain);
            if (r != 0)
            {
                this.answerYesNo(r);
            }
        }
        else if (this.m_bTrainCmd != 0)
        {
            r = this.checkWndKey(this.m_iWndTrainCmd);
            if (r != 0)
            {
                this.m_bTrainCmd = this.endMenu(this.m_bTrainCmd, this.m_iWndTrainCmd);
            }
            // A TrainY of -1 marks a train that is not on the map; only such a train can be
            // placed.
            if (r == 1 && this.TrainY[n] != -1)
            {
                this.putMsg(new J_String("Already on the map"), 30);
            }
            else if (r == 1)
            {
                this.closeTrainList();
                // Mode 9 waits for a rail tile in checkPlaceKey. The list is closed but m_iTrainS
                // and m_iTrainC keep their values, so n still names this train when checkArrowKey
                // finishes.
                this.m_iCmdNow = 9;
            }
            else if (r == 2)
            {
                this.m_iTrainNo = n;
                // The lock makes run keep the view on this train until key 4 or 5 clears it below.
                this.m_bTrainLock = 1;
            }
            else if (r == 3)
            {
                this.m_iCmdNow = 8;
                // The price is (TrainTyp + 2) * 7000, so type 1 sells for 21000; answerYesNo sells
                // train n on Yes.
                this.ask(new J_String("Sell? " + (this.TrainTyp[n] + 2) * 7000));
            }
        }
        else if (this.m_iTrainNo != -1)
        {
            if (MainCanvas.m_sbaKey[4] == 1 || MainCanvas.m_sbaKey[5] == 1)
            {
                this.m_iTrainNo = -1;
                this.m_bTrainLock = 0;
                this.m_bRepaint = 1;
            }
        }
        else if (this.m_bTrain != 0)
        {
            r = this.checkTrainListKey();
            // Recomputed because the list keys may have moved the cursor or the list start.
            n = this.m_iTrainS + this.m_iTrainC;
            // A TrainY of -2 marks the buy row rather than a train.
            if (r == 1 && this.TrainY[n] == -2)
            {
                this.m_iCmdNow = 7;
                this.m_bBuyTrain = 1;
                this.startYesNo();
            }
            else if (r == 1)
            {
                this.m_bTrainCmd = this.openMenu(this.m_iWndTrainCmd);
            }
            else if (r == -1)
            {
                this.closeTrainList();
            }
        }
        else if (this.m_bPointDia != 0 || this.m_bStationDia != 0)
        {
            this.checkDiaCmdKey();
        }
        else if (this.m_bCmd != 0)
        {
            this.checkMenuKey();
        }
        else if (this.m_iArrow != -1)
        {
            // Reached after mode 9 has set m_iArrow from the rail piece under the cursor.
            r = this.checkArrowKey();
            if (r == 1)
            {
                // The cursor tile is stored in sbyte fields; the map is 128 tiles a side, so
                // 0..127 fits.
                this.TrainY[n] = (sbyte)this.m_swa[6];
                this.TrainX[n] = (sbyte)this.m_swa[7];
                this.TrainV[n] = (sbyte)this.m_iArrow;
                this.TrainC[n] = 0;
                this.TrainSP[n] = 0;
                // The new train's 16 entries in each of the two tables at n * 16 are cleared.
                for (int i = 0; i < 16; ++i)
                {
                    this.TrainaPaH[n * 16 + i] = 0;
                    this.TrainaPaO[n * 16 + i] = 0;
                }
                this.m_iCmdNow = 0;
            }
            if (r != 0)
            {
                this.m_iArrow = -1;
            }
        }
        else
        {
            this.checkPlaceKey();
        }
    }

    public void closeTrainList()
    {
        // Undoes the highlight made on the current row when the list was opened in checkMenuKey;
        // the two swaps have to stay paired.
        TUWnd.swapTextColor(this.m_iWndTrainList, this.m_iTrainC);
        this.m_bTrain = 0;
        this.m_bCTrain = this.endMenu(this.m_bCTrain, this.m_iWndCTrain);
    }

    /// <summary>
    /// Select on the map: opens the command menu, or acts for the current mode (m_iCmdNow).
    /// Cancel leaves the mode.
    /// </summary>
    public void checkPlaceKey()
    {
        int r = this.checkCursorKey();
        int y = this.m_swa[6];
        int x = this.m_swa[7];
        int t = this.getMapTyp(y, x);
        // Cancel leaves the current mode, drops a started corner and restores m_iCursor to 1; in
        // mode 0 it does nothing.
        if (r == -1 && this.m_iCmdNow != 0)
        {
            this.m_iCmdNow = 0;
            this.m_iFY = -1;
            this.m_iCursor = 1;
            this.m_bRepaint = 1;
        }
        // Only a select goes on, after the cancel above has been handled.
        if (r != 1)
        {
            return;
        }
        switch (this.m_iCmdNow)
        {
        case 0:
            this.m_bCmd = this.openMenu(this.m_iWndCmd);
            break;
        case 1:
            // Rail building is two-step: the first select sets the start tile, and each later
            // select tries to extend from it.
            if (this.m_iFY == -1)
            {
                this.m_iFY = y;
                this.m_iFX = x;
                this.m_iCursor = 0;
            }
            else if (this.extendRail(this.getDirection(y, x, this.m_iFY, this.m_iFX), 0) != 0)
            {
                // The cost shown is m_sqwCost as it stands after extendRail; on Yes, answerYesNo
                // builds and moves the start to the cursor, so rails chain.
                this.ask(new J_String("Build? cost " + this.m_sqwCost));
            }
            else
            {
                this.putMsg(new J_String("Cannot build"), 30);
            }
            break;
        case 2:
            // Tile type 4 is rail here, and 6 a station in mode 4.
            if (t == 4)
            {
                this.ask(new J_String("Remove? cost 100"));
            }
            else
            {
                this.putMsg(new J_String("No rail here"), 30);
            }
            break;
        case 3:
            if (t >= 0 && t <= 3)
            {
                // Types 0..3 can take a station. The cost is 20000, plus the land value unless the
                // type is 0: type 2 with a land value of 5000 costs 25000.
                this.ask(new J_String("Build? cost " + ((t != 0 ? this.getLandValue(y, x) : 0) + 20000)));
            }
            else
            {
                this.putMsg(new J_String("Cannot build here"), 30);
            }
            break;
        case 4:
            if (t == 6)
            {
                this.ask(new J_String("Remove? cost 1000"));
            }
            else
            {
                this.putMsg(new J_String("No station here"), 30);
            }
            break;
        case 5:
        case 6:
            if (this.m_iFY == -1)
            {
                this.m_iFY = y;
                this.m_iFX = x;
            }
            else
            {
                // The first corner is given relative to m_swa[8] and m_swa[9]; -1 selects for
                // buying and -2 for selling.
                this.selectRegion(this.m_iFY - this.m_swa[8], this.m_iFX - this.m_swa[9], this.m_swa[4], this.m_swa[5], this.m_iCmdNow == 5 ? -1 : -2);
                // A sale returns 95% with integer division: 10001 gives 9500.
                this.ask(new J_String(this.m_iCmdNow == 5 ? "Buy? cost " + this.m_sqwCost : "Sell? " + this.m_sqwCost * 95 / 100));
            }
            break;
        case 9:
            // A train can only be placed on rail with no train on it.
            if (t == 4 && this.getMapTrain(y, x) == -1)
            {
                this.m_iArrow = this.getVector(this.getMapPrm(y, x));
            }
            else
            {
                this.putMsg(new J_String("No free rail here"), 30);
            }
            break;
        }
        this.m_bRepaint = 1;
    }

    /// <summary>
    /// Yes (r 1) carries out the pending action of m_iCmdNow. Land modes drop their corner after
    /// any answer; train actions end with it.
    /// </summary>
    public void answerYesNo(int r)
    {
        // Same n as checkMapKey, so a sell acts on the train chosen in the list.
        int n = this.m_iTrainS + this.m_iTrainC;
        this.m_iMsgWait = 0;
        this.m_bBuyTrain = 0;
        this.m_bRepaint = 1;
        if (r == 1)
        {
            switch (this.m_iCmdNow)
            {
            case 1:
                this.constructRail();
                // After a rail is built its end becomes the new start; after No the old start
                // stays.
                this.m_iFY = this.m_swa[6];
                this.m_iFX = this.m_swa[7];
                break;
            case 2:
                this.removeRail();
                break;
            case 3:
                if (this.constructStation() == -1)
                {
                    this.putMsg(new J_String("No more stations"), 30);
                }
                break;
            case 4:
                this.removeStation();
                break;
            case 5:
                this.buyTochi();
                break;
            case 6:
                this.sellTochi();
                break;
            case 7:
                if (this.buyTrain() == 0)
                {
                    this.putMsg(new J_String("Not enough money"), 30);
                }
                break;
            case 8:
                this.sellTrain(n);
                break;
            }
        }
        // After any answer the land modes need a new first corner, while the modes themselves stay
        // active.
        if (this.m_iCmdNow == 5 || this.m_iCmdNow == 6)
        {
            this.m_iFY = -1;
        }
        // Modes 7 and 8 (buying and selling a train) end after one answer, and the list is
        // refreshed to show the change.
        if (this.m_iCmdNow >= 7)
        {
            this.m_iCmdNow = 0;
            this.putTrainList();
        }
    }

    /// <summary>
    /// The deepest open menu takes the keys; cancel closes it back to its parent.
    /// </summary>
    public void checkMenuKey()
    {
        int r;
        if (this.m_bCFCBalance != 0 || this.m_bCFCFont != 0)
        {
            // At most one of the two is open; the balance menu is checked first.
            int iWnd = this.m_bCFCBalance != 0 ? this.m_iWndCFCBalance : this.m_iWndCFCFont;
            r = this.checkWndKey(iWnd);
            if (r > 0 && iWnd == this.m_iWndCFCBalance)
            {
                // Item r becomes the setting r - 1, 0..4 for the balance view and 0..2 for the
                // font.
                this.m_sba[5] = (sbyte)(r - 1);
                this.putBalanceName();
            }
            else if (r > 0)
            {
                this.m_sba[9] = (sbyte)(r - 1);
                // Re-sends the window size with the new font size so font-unit windows follow the
                // new font.
                TUWnd2._wm_size(this.getHeight(), this.getWidth(), this.getFontSize());
            }
            // A pick closes the whole menu chain; cancel closes only this leaf, and the closed one
            // of the two is skipped.
            if (r > 0)
            {
                this.closeMenus();
            }
            else if (r < 0)
            {
                this.m_bCFCBalance = this.endMenu(this.m_bCFCBalance, this.m_iWndCFCBalance);
                this.m_bCFCFont = this.endMenu(this.m_bCFCFont, this.m_iWndCFCFont);
            }
        }
        else if (this.m_bCRail != 0 || this.m_bCStation != 0 || this.m_bCTochi != 0)
        {
            // Each of these submenus lists its two modes first; the third item opens a timetable.
            int first = this.m_bCRail != 0 ? 1 : this.m_bCStation != 0 ? 3 : 5;
            r = this.checkWndKey(first == 1 ? this.m_iWndCRail : first == 3 ? this.m_iWndCStation : this.m_iWndCTochi);
            if (r == 1 || r == 2)
            {
                this.closeMenus();
                // first + r - 1 gives the mode: rail 1 build and 2 remove, station 3 and 4, land 5
                // buy and 6 sell, the cases of checkPlaceKey and answerYesNo.
                this.m_iCmdNow = first + r - 1;
            }
            else if (r == 3)
            {
                // The rail menu opens the point timetable and the station menu the station one.
                this.openDia(first == 1 ? 1 : 0);
            }
            else if (r < 0)
            {
                // Cancel ends all three; only the open one's window is closed.
                this.m_bCRail = this.endMenu(this.m_bCRail, this.m_iWndCRail);
                this.m_bCStation = this.endMenu(this.m_bCStation, this.m_iWndCStation);
                this.m_bCTochi = this.endMenu(this.m_bCTochi, this.m_iWndCTochi);
            }
        }
        else if (this.m_bCTrain != 0)
        {
            r = this.checkWndKey(this.m_iWndCTrain);
            if (r == 1)
            {
                // The list opens while the Train submenu stays open; closeTrainList closes that
                // submenu later, and only the top command menu is closed here.
                this.m_bTrain = 1;
                this.putTrainList();
                TUWnd.swapTextColor(this.m_iWndTrainList, this.m_iTrainC);
                this.m_bCmd = this.endMenu(this.m_bCmd, this.m_iWndCmd);
            }
            else if (r == 2)
            {
                // Train info looks up the train on the cursor tile, not the one in the list.
                int n = this.getMapTrain(this.m_swa[6], this.m_swa[7]);
                if (n == -1)
                {
                    this.putMsg(new J_String("No train here"), 30);
                }
                else
                {
                    this.closeMenus();
                    this.m_iTrainNo = n;
                    this.m_bTrainLock = 1;
                }
            }
            else if (r < 0)
            {
                this.m_bCTrain = this.endMenu(this.m_bCTrain, this.m_iWndCTrain);
            }
        }
        else if (this.m_bCFunc != 0)
        {
            r = this.checkWndKey(this.m_iWndCFunc);
            if (r == 1)
            {
                this.m_bCFCBalance = this.openMenu(this.m_iWndCFCBalance);
            }
            else if (r == 2)
            {
                this.m_bCFCFont = this.openMenu(this.m_iWndCFCFont);
            }
            else if (r == 3)
            {
                this.closeMenus();
                // The save passes m_bLogin, where the end-of-game save in run passes 0.
                this.putMsg(new J_String(this.saveGame(1, this.m_bLogin) != 0 ? "Saved" : "Save failed"), 30);
            }
            else if (r == 4)
            {
                this.closeMenus();
                // Going back to the title re-sizes the windows, just as start sized them for the
                // title menu.
                this.toState(2, this.m_iWndTitleMenu);
                TUWnd2._wm_size(this.getHeight(), this.getWidth(), this.getFontSize());
            }
            else if (r < 0)
            {
                this.m_bCFunc = this.endMenu(this.m_bCFunc, this.m_iWndCFunc);
            }
        }
        else
        {
            r = this.checkWndKey(this.m_iWndCmd);
            if (r == 1)
            {
                this.m_bCRail = this.openMenu(this.m_iWndCRail);
            }
            else if (r == 2)
            {
                this.m_bCTrain = this.openMenu(this.m_iWndCTrain);
            }
            else if (r == 3)
            {
                this.m_bCStation = this.openMenu(this.m_iWndCStation);
            }
            else if (r == 4)
            {
                this.m_bCTochi = this.openMenu(this.m_iWndCTochi);
            }
            else if (r == 5)
            {
                this.m_bCFunc = this.openMenu(this.m_iWndCFunc);
            }
            else if (r < 0)
            {
                this.m_bCmd = this.endMenu(this.m_bCmd, this.m_iWndCmd);
            }
        }
    }

    /// <summary>
    /// Opens the timetable of the point (bPoint 1) or station on the cursor tile at the current
    /// half hour.
    /// </summary>
    public void openDia(int bPoint)
    {
        // The cursor tile must hold a point or station before anything is opened.
        if ((bPoint != 0 ? this.searchPointIndex() : this.searchStationIndex()) == -1)
        {
            this.putMsg(new J_String(bPoint != 0 ? "No point here" : "No station here"), 30);
            return;
        }
        this.closeMenus();
        // Exactly one of the point and station flag pairs is set, chosen by bPoint.
        this.m_bPointDia = this.m_bPointCmd = bPoint;
        this.m_bStationDia = this.m_bStationCmd = 1 - bPoint;
        TUWnd2.startCmd(bPoint != 0 ? this.m_iWndPointCmd : this.m_iWndStationCmd);
        TUWnd.setString(this.m_iWndDia, 0, new J_String(bPoint != 0 ? "Point timetable" : "Station timetable"));
        this.m_iDiaSize = TUWnd.m_iaV[this.m_iWndDia] / 56;
        // With no range open (m_iDiaPF -1), a value goes to the one slot at m_iDiaPos with step 1.
        this.m_iDiaPos = this.getDiaTime(0);
        this.m_iDiaPF = -1;
        this.m_iDiaPS = 1;
    }

    /// <summary>
    /// A value goes to the slot at m_iDiaPos, or to every step of an open range; the last item,
    /// Repeat, opens a range or doubles its step. Cancel closes the range, then the timetable.
    /// </summary>
    public void checkDiaCmdKey()
    {
        int iWnd = this.m_bPointDia != 0 ? this.m_iWndPointCmd : this.m_iWndStationCmd;
        int r = this.checkDiaKey(iWnd);
        // Items below the item count are values; the value stored is r - 1, a bit for points and
        // 0..5 for stations.
        if (r > 0 && r < TUWnd.getTextCount(iWnd))
        {
            // With a range open, slots from m_iDiaPF to m_iDiaPos are written every m_iDiaPS; p %
            // 48 wraps past the end. Range 44 to 50 with step 2 writes slots 44, 46, 0 and 2.
            int p = (this.m_iDiaPF == -1 || this.m_iDiaPos < this.m_iDiaPF) ? this.m_iDiaPos : this.m_iDiaPF;
            for (; p <= this.m_iDiaPos; p += this.m_iDiaPS)
            {
                if (this.m_bPointDia != 0)
                {
                    this.setABit(this.PointDD, this.searchPointIndex() * 48 + p % 48, r - 1);
                }
                else
                {
                    this.StationDD[this.searchStationIndex() * 48 + p % 48] = (sbyte)(r - 1);
                }
            }
            this.m_iDiaPF = -1;
            this.m_iDiaPS = 1;
            // After a write the range closes and the position is brought back into 0..47.
            this.m_iDiaPos %= 48;
        }
        else if (r > 0 && this.m_iDiaPF == -1)
        {
            // The first Repeat opens a range at the current slot with step 1.
            this.m_iDiaPF = this.m_iDiaPos;
            this.m_iDiaPS = 1;
        }
        else if (r > 0)
        {
            // Each further Repeat steps 1, 2, 4, 8 and back to 1, and returns the position to the
            // range start.
            this.m_iDiaPS = this.m_iDiaPS == 8 ? 1 : this.m_iDiaPS * 2;
            this.m_iDiaPos = this.m_iDiaPF;
        }
        else if (r < 0 && this.m_iDiaPF != -1)
        {
            // Cancel drops an open range first; a second cancel closes the timetable.
            this.m_iDiaPF = -1;
            this.m_iDiaPS = 1;
        }
        else if (r < 0)
        {
            TUWnd2.endCmd(iWnd);
            this.m_bPointDia = this.m_bPointCmd = this.m_bStationDia = this.m_bStationCmd = 0;
        }
        if (r != 0)
        {
            this.m_bRepaint = 1;
        }
    }

    public void checkFunctionKey()
    {
        if (MainCanvas.m_sbaKey[6] == 1)
        {
            // Entering 3D centres the view on the cursor tile's centre, tile * 64 + 32; the next
            // press returns to 2D.
            if (this.m_sba[6] == 0)
            {
                this.m_sba[6] = 1;
                this.m_swa[2] = (short)(this.m_swa[6] * 64 + 32);
                this.m_swa[3] = (short)(this.m_swa[7] * 64 + 32);
            }
            else
            {
                this.to2D();
            }
            this.m_bRepaint = 1;
        }
        // Zoom repaints only when renewBlockSize reports 1, so a press that changes nothing
        // redraws nothing.
        if (MainCanvas.m_sbaKey[10] == 1 && this.renewBlockSize(-1) == 1)
        {
            this.m_bRepaint = 1;
        }
        if (MainCanvas.m_sbaKey[12] == 1 && this.renewBlockSize(1) == 1)
        {
            this.m_bRepaint = 1;
        }
    }
}
