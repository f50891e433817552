/*
 * Runs a rail-and-town simulation on a 128 by 128 tile grid kept in four parallel sbyte layers,
 * with fixed slot tables for 80 stations, 40 trains and 64 branch points, and draws it either as a
 * 2D tile view or as a 3D scene. The constructor only allocates. initKey and initFont must run
 * before key scanning and before renewBlockSize, which reads m_fontM; startGame then either loads
 * a save or builds a new map with createMap. Each frame m_scanKey turns the keypad bitmask into
 * per-key hold counters that the check…Key methods read, and nextFrame advances the clock in
 * m_la[0], calling renewPassenger and develop at every hour boundary. takeTrain boards riders into
 * 16 groups per train and trainGetOff unloads them; fares, land, stations and trains all move
 * money through addFund, with the fund in m_la[1] and the asset total in m_la[3]. The small slot
 * arrays m_sba, m_swa, m_sdwa and m_la carry the shared cursor, scroll, zoom and money state.
 */
using CSBridge;
using J2ME.Classes.com.nttdocomo.ui;

internal partial class MainCanvas : Canvas
{
    /// <summary>
    /// initFont fetches all three together as DJFont sizes 3, 2 and 1; getDJFont picks among them
    /// by m_sba[9], while layout code such as renewBlockSize and checkCursorKey always measures
    /// with m_fontM.
    /// </summary>
    public DJFont m_fontM;
    public DJFont m_fontS;
    public DJFont m_fontT;
    /// <summary>
    /// RND_type and RND_count are the whole state of RND_get. The count runs 1..2047 and each wrap
    /// steps the type, which stays in 1..1048575, so the same starting pair always yields the same
    /// sequence.
    /// </summary>
    public int RND_type;
    public int RND_count;
    /// <summary>
    /// m_iState selects what paint draws: below 2 nothing, 2 to 9 the title, login and message
    /// windows, 10 the running map, 11 and 13 the rank window over the map, 12 and 14 the entry and
    /// rank result windows. getDJFont also forces m_fontM below 10.
    /// </summary>
    public int m_iState;
    /// <summary>
    /// Window handles passed to TUWnd and TUWnd2. They only index windows; paint decides which to
    /// draw from m_iState and the flag fields below.
    /// </summary>
    public int m_iWndTitleBG;
    public int m_iWndTitleMenu;
    public int m_iWndTitleSonotaA;
    public int m_iWndTitleSonotaB;
    public int m_iWndTitleLogin;
    public int m_iWndCmd;
    public int m_iWndCRail;
    public int m_iWndCTrain;
    public int m_iWndCStation;
    public int m_iWndCTochi;
    public int m_iWndCFunc;
    public int m_iWndCFCBalance;
    public int m_iWndCFCFont;
    public int m_iWndDate;
    public int m_iWndFund;
    public int m_iWndTime;
    public int m_iWndMsg;
    public int m_iWndCoordinate;
    public int m_iWndPointCmd;
    public int m_iWndStationCmd;
    public int m_iWndStationState;
    public int m_iWndTrainCmd;
    public int m_iWndTrainState;
    public int m_iWndDia;
    public int m_iWndDiaTime;
    public int m_iWndTrainList;
    public int m_iWndRank;
    public int m_iWndYesNo;
    public int m_iWndBuyTrain;
    public int m_iWndEntryMain;
    public int m_iWndEntryCmd;
    public int m_iWndRankResultMain;
    public int m_iWndRankResultCmd;
    /// <summary>
    /// putMsg sets this frame count, nextFrame decrements it and requests a repaint when it reaches
    /// 0, and paint shows m_iWndMsg while it is nonzero. The cursor and key handlers set it to 0 to
    /// dismiss a message early.
    /// </summary>
    public int m_iMsgWait;
    /// <summary>
    /// Any handler that changes what is shown sets this to 1, and paint clears it at the end. In
    /// state 10 it also keeps the map from being redrawn while a command or dia window is open.
    /// </summary>
    public int m_bRepaint;
    /// <summary>
    /// Set to 1 only for the duration of paint.
    /// </summary>
    public int m_bPaint;
    public int m_bSend;
    public int m_bLogin;
    /// <summary>
    /// Static. processIMEEvent sets it to 3, and paint draws nothing while it is nonzero.
    /// </summary>
    public static int m_b2IME;
    public J_String m_sNickName;
    /// <summary>
    /// -1 when no arrow is drawn; otherwise a direction 0..7 in the order getVY and getVX use.
    /// checkArrowKey cycles it through the direction bits of the tile under the cursor.
    /// </summary>
    public int m_iArrow;
    /// <summary>
    /// m_bCmd and the m_bC… flags after it are 0/1 switches telling paint which command windows to
    /// stack over the map in state 10.
    /// </summary>
    public int m_bCmd;
    public int m_bCRail;
    public int m_bCStation;
    public int m_bCTrain;
    public int m_bCTochi;
    public int m_bCFunc;
    public int m_bCFCBalance;
    public int m_bCFCFont;
    public int m_iCmdNow;
    public int m_iCursor;
    /// <summary>
    /// The chosen item of the yes/no window, 0 or 1, flipped by 1 - pos. checkYesNoKey returns it
    /// plus one.
    /// </summary>
    public int m_iYesNoPos;
    /// <summary>
    /// Row in the yes/no dialog. 0 is the yes/no line; -1 and -2 are rows above it, shown as text
    /// items m_iYesNoY + 2 of the caller's window.
    /// </summary>
    public int m_iYesNoY;
    public int m_iSubCmdPos;
    /// <summary>
    /// Holds the last cost computed by selectRegion, which constructRail also reads. buyTochi and
    /// sellTochi call selectRegion first, so the amount they charge matches the region.
    /// </summary>
    public long m_sqwCost;
    /// <summary>
    /// A start tile in map coordinates; m_iFY == -1 means there is none. paint calls putPlan only
    /// when the cursor is hidden and a start tile is set.
    /// </summary>
    public int m_iFY;
    public int m_iFX;
    public int m_iFT;
    public int m_iSY;
    public int m_iDia;
    public int m_bPointDia;
    public int m_bPointCmd;
    public int m_bStationDia;
    public int m_bStationCmd;
    public int m_bTrainCmd;
    public int m_bBuyTrain;
    public int m_bYesNo;
    /// <summary>
    /// m_iDiaPos is a dia slot 0..47, moved by m_iDiaPS per key press. m_iDiaPF is a bound, -1 for
    /// none, and checkDiaKey keeps the position within it.
    /// </summary>
    public int m_iDiaPos;
    public int m_iDiaPF;
    public int m_iDiaPS;
    /// <summary>
    /// -1 when no train state window is shown; for any other value paint calls putTrainState.
    /// </summary>
    public int m_iTrainNo;
    public int m_bTrainLock;
    /// <summary>
    /// m_iTrainC is the highlighted row of the train list and m_iTrainS its scroll offset. Their
    /// sum is the train slot that buyTrain fills.
    /// </summary>
    public int m_iTrainC;
    public int m_iTrainS;
    public int m_bTrain;
    public uint m_dwCount;
    public int m_iBeforeHour;
    public int m_iBeforeDay;
    public int m_iBeforeMonth;
    public int m_iBeforeYear;
    /// <summary>
    /// The train type on offer, 0..27, which also indexes BuyTrainClr. Its price is (m_iBuyTrain +
    /// 2) * 10000.
    /// </summary>
    public int m_iBuyTrain;
    /// <summary>
    /// 0 when no color channel is being edited, otherwise 1..3. checkYesNoKey edits byte 3 -
    /// m_iBuyTrainClr of the color, so 1 changes bits 16–23 and 3 changes bits 0–7.
    /// </summary>
    public int m_iBuyTrainClr;
    public int m_iPYB;
    public int m_iPXB;
    public Transform m_trans;
    public Primitive m_prCursorW;
    public Primitive m_prCursorP;
    public Primitive m_prSea;
    public Primitive m_prPlatform;
    public Primitive m_prTrain;
    public Primitive[] m_praGround;
    public Primitive[] m_praBuilding;
    public Group[] m_graBuilding;
    /// <summary>
    /// Pixel size of one tile in the 2D view, set by renewBlockSize.
    /// </summary>
    public int m_iBlockSize;
    /// <summary>
    /// Pixel unit of the dia grid drawn by putDiaGraduation, which is 48 units wide and 5 high.
    /// </summary>
    public int m_iDiaSize;
    /// <summary>
    /// Flags by index: [2] must be 0 for the end-of-game save in startGame; [3] above 0 stops the
    /// clock in nextFrame; [5] gives the fund window's lines; [6] is nonzero in the 3D view; [9]
    /// chooses the font.
    /// </summary>
    public sbyte[] m_sba;
    /// <summary>
    /// Slots: [0] the next RndMap index for develop; [1] the zoom divisor; [2] and [3] the 3D
    /// point's y and x in 0..8191; [4] and [5] the cursor's screen row (counted from the bottom)
    /// and column; [6] and [7] the cursor's map tile; [8] and [9] the scroll offsets added to
    /// screen rows and columns.
    /// </summary>
    public short[] m_swa;
    /// <summary>
    /// Money flows: addFund adds income to [0], [1] and [2] and spending to [6], [7] and [8].
    /// startGame zeroes all twelve entries.
    /// </summary>
    public int[] m_sdwa;
    /// <summary>
    /// Slots: [0] the game clock in milliseconds; [1] the fund; [3] the asset total, kept in step
    /// by land, station and train trades; [4] a value compared with fund plus assets in state 11.
    /// </summary>
    public long[] m_la;
    /// <summary>
    /// Map layers are indexed y * 128 + x. Type values used in this class: 0 land set by buyTochi,
    /// 1 and 2 open land, 3 the type grown by createMap, 4 tiles carrying direction bits, 5 the
    /// type develop extends, 6 a station, and 7–18 and 19–30 two kinds of building at levels 0–11.
    /// </summary>
    public sbyte[] m_sbaMapTyp;
    /// <summary>
    /// For types 4 and 5 this is a mask of directions 0..7, where bit i points toward (getVY(i),
    /// getVX(i)). For type 6 it is the station index. For buildings it is a counter that
    /// renewPassenger decays and lowers.
    /// </summary>
    public sbyte[] m_sbaMapPrm;
    /// <summary>
    /// On buildings this is a load that trainGetOff_main_main raises and renewPassenger decays. On
    /// type 4 tiles it is the adjacent station index, or -1, from searchStationNeighbor.
    /// </summary>
    public sbyte[] m_sbaMapPr2;
    /// <summary>
    /// Land value exponent: getLandValue turns v into pow_2_8(v) / 4, so each +8 doubles a tile's
    /// price.
    /// </summary>
    public sbyte[] m_sbaMapVal;
    /// <summary>
    /// 6 bytes, 48 bits, per branch point; putPointDia expands them to one 0/1 entry per bit.
    /// </summary>
    public sbyte[] PointDD;
    /// <summary>
    /// PointY == -1 marks a free point slot, and addPoint takes the first such slot.
    /// </summary>
    public sbyte[] PointY;
    public sbyte[] PointX;
    /// <summary>
    /// A shuffled list of all 16384 tile indices built by createMap. develop walks it 16 tiles per
    /// call, so each tile is visited once every 1024 calls.
    /// </summary>
    public short[] RndMap;
    /// <summary>
    /// 48 entries per station, one per dia slot; each is set to 2 when the station is built.
    /// </summary>
    public sbyte[] StationDD;
    /// <summary>
    /// StationY == -1 marks a free station slot.
    /// </summary>
    public sbyte[] StationY;
    public sbyte[] StationX;
    /// <summary>
    /// Per-station counters. StationPDH and StationPDO are demand totals that develop spends and
    /// trainGetOff feeds. develop derives the station tile's value from StationPLM. StationPTM
    /// counts riders that got off trips to or from the station.
    /// </summary>
    public int[] StationPDH;
    public int[] StationPDO;
    public int[] StationPLM;
    public int[] StationPTM;
    /// <summary>
    /// -2 marks a free train slot, -1 a bought train not yet on the map, and 0..127 a map row. Only
    /// trains with TrainY &gt;= 0 are simulated, drawn or found by getMapTrain.
    /// </summary>
    public sbyte[] TrainY;
    public sbyte[] TrainX;
    /// <summary>
    /// Direction of travel 0..7. advanceTrain_timeRequired makes odd values, the diagonals, take
    /// about 1.414 times as long.
    /// </summary>
    public sbyte[] TrainV;
    /// <summary>
    /// Progress on the current tile; advanceTrain_nextCount subtracts it from the time the tile
    /// requires.
    /// </summary>
    public int[] TrainC;
    /// <summary>
    /// Passenger groups, indexed n * 16 + slot: TrainaSS is the boarding station, and TrainaPaH and
    /// TrainaPaO are the two rider counts. Groups are packed from slot 0, and the first slot whose
    /// counts sum to 0 ends the list.
    /// </summary>
    public sbyte[] TrainaSS;
    public short[] TrainaPaH;
    public short[] TrainaPaO;
    /// <summary>
    /// A negative value means the train is waiting, with -TrainSP the time left, as
    /// advanceTrain_nextCount reads it.
    /// </summary>
    public int[] TrainSP;
    public sbyte[] TrainTyp;
    public int[] TrainClr;
    /// <summary>
    /// Per-train income totals. trainGetOff adds each fare times 100000 to all three.
    /// </summary>
    public int[] TrainIncomeD;
    public int[] TrainIncomeM;
    public int[] TrainIncomeY;
    /// <summary>
    /// One 24-bit color per train type, seeded by startGame and edited byte by byte in
    /// checkYesNoKey.
    /// </summary>
    public int[] BuyTrainClr;
    /// <summary>
    /// Fixed 15-byte, zero-padded buffers; toString and m_strlen stop at the first 0.
    /// </summary>
    public sbyte[] LoginID;
    public sbyte[] LoginPass;

    /// <summary>
    /// These array sizes fix the limits the rest of the class loops over: 128 by 128 tiles, 64
    /// points, 80 stations, 40 trains with 16 groups each, and 28 train types.
    /// </summary>
    public MainCanvas()
    {
        TUWnd2.init();
        m_sba = new sbyte[10];
        m_swa = new short[10];
        m_sdwa = new int[12];
        m_la = new long[6];
        m_sbaMapTyp = new sbyte[128 * 128];
        m_sbaMapPrm = new sbyte[128 * 128];
        m_sbaMapPr2 = new sbyte[128 * 128];
        m_sbaMapVal = new sbyte[128 * 128];
        PointDD = new sbyte[64 * 6];
        PointY = new sbyte[64];
        PointX = new sbyte[64];
        RndMap = new short[128 * 128];
        StationDD = new sbyte[80 * 48];
        StationY = new sbyte[80];
        StationX = new sbyte[80];
        StationPDH = new int[80];
        StationPDO = new int[80];
        StationPLM = new int[80];
        StationPTM = new int[80];
        TrainY = new sbyte[40];
        TrainX = new sbyte[40];
        TrainV = new sbyte[40];
        TrainC = new int[40];
        TrainaSS = new sbyte[1280];
        TrainaPaH = new short[40 * 16];
        TrainaPaO = new short[40 * 16];
        TrainSP = new int[40];
        TrainTyp = new sbyte[40];
        TrainClr = new int[40];
        TrainIncomeD = new int[40];
        TrainIncomeM = new int[40];
        TrainIncomeY = new int[40];
        BuyTrainClr = new int[28];
        LoginID = new sbyte[15];
        LoginPass = new sbyte[15];
    }
    
    /// <summary>
    /// Copies the input text into the static m_sIME and sets m_b2IME to 3, which stops paint from
    /// drawing while it stays nonzero.
    /// </summary>
    public override unsafe void processIMEEvent(sbyte* s)
    {
        m_sIME.op_Assign(s);
        MainCanvas.m_b2IME = 3;
    }
    
    /// <summary>
    /// Fixes which keypad mask each of the 19 key slots tests; m_scanKey needs this to have run.
    /// Other methods rely on the slot order: 0 raises the screen row, 1 lowers it, 2 moves left, 3
    /// moves right, 4 confirms and 5 cancels.
    /// </summary>
    public void initKey()
    {
        MainCanvas.m_iaKA[0] = 131072;
        MainCanvas.m_iaKA[1] = 524288;
        MainCanvas.m_iaKA[2] = 65536;
        MainCanvas.m_iaKA[3] = 262144;
        MainCanvas.m_iaKA[4] = 1048576;
        MainCanvas.m_iaKA[5] = 2097153;
        MainCanvas.m_iaKA[6] = 1024;
        MainCanvas.m_iaKA[7] = 2097152;
        MainCanvas.m_iaKA[8] = 4194304;
        MainCanvas.m_iaKA[9] = 1;
        MainCanvas.m_iaKA[10] = 2;
        MainCanvas.m_iaKA[11] = 4;
        MainCanvas.m_iaKA[12] = 8;
        MainCanvas.m_iaKA[13] = 16;
        MainCanvas.m_iaKA[14] = 32;
        MainCanvas.m_iaKA[15] = 64;
        MainCanvas.m_iaKA[16] = 128;
        MainCanvas.m_iaKA[17] = 256;
        MainCanvas.m_iaKA[18] = 512;
    }
    
    public void initFont()
    {
        // The smaller screen side is the font scale. The three fonts are reloaded only when it
        // differs from the static DJFont.m_iScr.
        int n = (this.getHeight() < this.getWidth()) ? this.getHeight() : this.getWidth();
        if (DJFont.m_iScr != n)
        {
            DJFont.m_iScr = n;
            this.m_fontM = DJFont.getFont(3);
            this.m_fontS = DJFont.getFont(2);
            this.m_fontT = DJFont.getFont(1);
        }
    }
    
    public void m_scanKey()
    {
        // A held key counts up 1, 2, … to 127 and a released key counts down 0, -1, … to -128. So
        // 1 means pressed this frame, and values above 10 mean held.
        int keypadState = this.getKeypadState();
        for (int i = 0; i < 19; ++i)
        {
            if ((keypadState & MainCanvas.m_iaKA[i]) == 0x0)
            {
                if (MainCanvas.m_sbaKey[i] != -128)
                {
                    MainCanvas.m_sbaKey[i] -= 1;
                }
                // A key released after being held drops straight to 0; for example, 5 becomes 4
                // and is then clamped to 0.
                if (MainCanvas.m_sbaKey[i] > 0)
                {
                    MainCanvas.m_sbaKey[i] = 0;
                }
            }
            else
            {
                if (MainCanvas.m_sbaKey[i] != 127)
                {
                    MainCanvas.m_sbaKey[i] += 1;
                }
                // A newly pressed key, whose count was 0 or less, is lifted to 1.
                if (MainCanvas.m_sbaKey[i] < 1)
                {
                    MainCanvas.m_sbaKey[i] = 1;
                }
            }
        }
    }
    
    /// <summary>
    /// Returns the length up to the first 0 byte, or the whole array if there is none.
    /// </summary>
    public int m_strlen(sbyte[] a)
    {
        int i = 0;
        while (i < a.Length)
        {
            if (a[i] == 0)
            {
                return i;
            }
            ++i;
        }
        return i;
    }
    
    /// <summary>
    /// Returns (1561650090 - RND_type) / RND_count mod n and then advances the count. Successive
    /// calls divide the same numerator by 1, 2, 3, … until the count passes 2047 and the type steps
    /// on. The numerator stays positive, so the result lies in 0..n-1 for any n &gt; 0.
    /// </summary>
    public int RND_get(int n)
    {
        if (this.RND_count < 1 || this.RND_count > 2047u)
        {
            this.RND_count = 1;
            ++this.RND_type;
        }
        if (this.RND_type < 1 || this.RND_type > 1048575)
        {
            this.RND_type = 1;
        }
        int result = (int)(1561650090u - this.RND_type) / this.RND_count;
        ++this.RND_count;
        return result % n;
    }
    
    public int abs(int n)
    {
        if (n <= 0)
        {
            return -n;
        }
        return n;
    }
    
    /// <summary>
    /// Counts the decimal digits of |n|: 0..9 give 1, 99 gives 2, and anything from 10^11 up is
    /// capped at 12.
    /// </summary>
    public int getKeta(long n)
    {
        if (n < 0L)
        {
            n = -n;
        }
        if (n < 10L)
        {
            return 1;
        }
        if (n < 100L)
        {
            return 2;
        }
        if (n < 1000L)
        {
            return 3;
        }
        if (n < 10000L)
        {
            return 4;
        }
        if (n < 100000L)
        {
            return 5;
        }
        if (n < 1000000L)
        {
            return 6;
        }
        if (n < 10000000L)
        {
            return 7;
        }
        if (n < 100000000L)
        {
            return 8;
        }
        if (n < 1000000000L)
        {
            return 9;
        }
        if (n < 10000000000L)
        {
            return 10;
        }
        if (n < 100000000000L)
        {
            return 11;
        }
        return 12;
    }
    
    public int getKeta(int n)
    {
        return this.getKeta((long)n);
    }
    
    public int getSign(int n)
    {
        if (n > 0)
        {
            return 1;
        }
        if (n < 0)
        {
            return -1;
        }
        return 0;
    }
    
    /// <summary>
    /// Counts set bits among the low 8 only, which is all a direction mask uses.
    /// </summary>
    public int countBitByte(int a)
    {
        int n = 0;
        if ((a & 0x1) == 0x1)
        {
            ++n;
        }
        if ((a & 0x2) == 0x2)
        {
            ++n;
        }
        if ((a & 0x4) == 0x4)
        {
            ++n;
        }
        if ((a & 0x8) == 0x8)
        {
            ++n;
        }
        if ((a & 0x10) == 0x10)
        {
            ++n;
        }
        if ((a & 0x20) == 0x20)
        {
            ++n;
        }
        if ((a & 0x40) == 0x40)
        {
            ++n;
        }
        if ((a & 0x80) == 0x80)
        {
            ++n;
        }
        return n;
    }
    
    /// <summary>
    /// Counts the hex digits of |n|, capped at 8: 255 gives 2 and 256 gives 3.
    /// </summary>
    public int getKetaHex(long n)
    {
        if (n < 0L)
        {
            n = -n;
        }
        if (n < 16L)
        {
            return 1;
        }
        if (n < 256L)
        {
            return 2;
        }
        if (n < 4096L)
        {
            return 3;
        }
        if (n < 65536L)
        {
            return 4;
        }
        if (n < 1048576L)
        {
            return 5;
        }
        if (n < 16777216L)
        {
            return 6;
        }
        if (n < 268435456L)
        {
            return 7;
        }
        return 8;
    }
    
    /// <summary>
    /// Doubles n times, so n of 0 or less returns 1 and pow_2(3) = 8.
    /// </summary>
    public int pow_2(int n)
    {
        int result;
        for (result = 1; --n >= 0; result *= 2)
        {
        }
        return result;
    }
    
    /// <summary>
    /// Returns about 256 * 2^(n/8) in integers. The whole part comes from pow_2(n / 8), and the
    /// remainder picks a fraction close to 2^(r/8); for example, 239/169 is about 1.4142. For n =
    /// 12 the result is 512 * 239 / 169 = 724. A negative n has a non-positive remainder and falls
    /// to the default case, so n = -1 gives 256.
    /// </summary>
    public int pow_2_8(int n)
    {
        int baseValue = this.pow_2(n / 8) * 256;
        int result;
        switch (n % 8)
        {
            case 1:
            {
                result = (int)(baseValue * 253L / 232L);
                break;
            }
            case 2:
            {
                result = (int)(baseValue * 44L / 37L);
                break;
            }
            case 3:
            {
                result = (int)(baseValue * 83L / 64L);
                break;
            }
            case 4:
            {
                result = (int)(baseValue * 239L / 169L);
                break;
            }
            case 5:
            {
                result = (int)(baseValue * 128L / 83L);
                break;
            }
            case 6:
            {
                result = (int)(baseValue * 37L / 22L);
                break;
            }
            case 7:
            {
                result = (int)(baseValue * 255L / 139L);
                break;
            }
            default:
            {
                result = baseValue;
                break;
            }
        }
        return result;
    }

    public int getKetaHex(int n)
    {
        return this.getKetaHex((long)n);
    }
    
    /// <summary>
    /// n = 0 returns bits 0–7 and n = 1 bits 8–15. Any other n returns v &gt;&gt; 16 unmasked,
    /// which is bits 16–23 only while v fits in 24 bits, as the colors here do.
    /// </summary>
    public int getByteFromInt(int v, int n)
    {
        int value;
        if (n == 0)
        {
            value = (v & 0xFF);
        }
        else if (n == 1)
        {
            value = (v >> 8 & 0xFF);
        }
        else
        {
            value = (v >> 16);
        }
        return value;
    }
    
    /// <summary>
    /// Sets bit ib of the packed array to d by clearing it and then OR-ing mask * d, so d must be 0
    /// or 1. ib = 10 touches byte 1 with mask 4.
    /// </summary>
    public void setABit(sbyte[] asb, int ib, int d)
    {
        int index = ib / 8;
        int mask = 1 << ib % 8;
        asb[index] &= (sbyte) (255 - mask);
        asb[index] |= (sbyte) (mask * d);
    }
    
    /// <summary>
    /// Copies the string's bytes and zero-fills the rest. Bytes past the array length are dropped,
    /// so a full buffer has no closing 0.
    /// </summary>
    public void setSByteA(sbyte[] a, J_String s)
    {
        sbyte[] bytes = s.getBytes();
        for (int i = 0; i < a.Length; ++i)
        {
            if (i < bytes.Length)
            {
                a[i] = bytes[i];
            }
            else
            {
                a[i] = 0;
            }
        }
    }
    
    /// <summary>
    /// Expands n bytes from offset i into n * 8 entries of 0 or 1, lowest bit of each byte first.
    /// </summary>
    public sbyte[] toASBFromABit(sbyte[] asb, int i, int n)
    {
        sbyte[] bits = new sbyte[n * 8];
        for (int j = 0; j < n; ++j)
        {
            this.toASBFromBit(bits, j * 8, asb[j + i]);
        }
        return bits;
    }
    
    public void toASBFromBit(sbyte[] asb, int i, int bt)
    {
        for (int j = 0; j < 8; ++j)
        {
            asb[i + j] = (sbyte)this.toBitFromByte(bt, j);
        }
    }
    
    /// <summary>
    /// Dividing the masked value by the mask gives 0 or 1, even when bt is a negative sbyte widened
    /// to int.
    /// </summary>
    public int toBitFromByte(int bt, int i)
    {
        int mask = 1 << i;
        return (bt & mask) / mask;
    }
    
    /// <summary>
    /// Reads bit n % 8 of byte n / 8, the same layout setABit writes.
    /// </summary>
    public int toBitFromASB(sbyte[] asb, int n)
    {
        return this.toBitFromSBYTE(asb[n / 8], n % 8);
    }
    
    public int toBitFromSBYTE(sbyte sb, int n)
    {
        n = 1 << n;
        return (this.toUnsigned(sb) & n) / n;
    }
    
    /// <summary>
    /// Maps -128..-1 to 128..255; for example, -1 becomes 255.
    /// </summary>
    public int toUnsigned(sbyte sb)
    {
        int result = sb;
        if (sb < 0)
        {
            result += 256;
        }
        return result;
    }
    
    public J_String toString(sbyte[] a)
    {
        return new J_String(a, 0, this.m_strlen(a));
    }
    
    /// <summary>
    /// Finds the first free point slot, where PointY == -1. With s == 0 it only reports that index
    /// without claiming it; otherwise it stores the tile and clears the slot's 6 data bytes. It
    /// returns -1 when all 64 slots are in use.
    /// </summary>
    public int addPoint(int y, int x, int s)
    {
        int i;
        for (i = 0; i < 64; ++i)
        {
            if (this.PointY[i] == -1)
            {
                break;
            }
        }
        int result;
        if (i == 64)
        {
            result = -1;
        }
        else
        {
            if (s == 0)
            {
                result = i;
            }
            else
            {
                this.PointY[i] = (sbyte)y;
                this.PointX[i] = (sbyte)x;
                for (int j = 0; j < 6; ++j)
                {
                    this.PointDD[i * 6 + j] = 0;
                }
                result = i;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Unloads train n at station st one group at a time. A group that boarded at st is dropped,
    /// and its counts are taken back out of st's demand totals. A group from a station fewer than 6
    /// tiles away stays aboard. Otherwise trainGetOff_main places as many riders of each kind as
    /// nearby buildings absorb, and their fare is paid.
    /// </summary>
    public void trainGetOff(int n, int st)
    {
        for (int slot = 0; slot < 16; slot++)
        {
            int index = n * 16 + slot;
            int home = this.TrainaPaH[index];
            int office = this.TrainaPaO[index];
            // Groups are packed, so the first empty one ends the list.
            if (home + office == 0)
            {
                break;
            }
            int origin = this.TrainaSS[index];
            int dist = this.distance(origin, st);
            if (st == origin)
            {
                // Both totals are clamped so they never go below 0.
                this.StationPDH[origin] -= home;
                if (0 > this.StationPDH[origin])
                {
                    this.StationPDH[origin] = 0;
                }
                this.StationPDO[origin] -= office;
                if (0 > this.StationPDO[origin])
                {
                    this.StationPDO[origin] = 0;
                }
            }
            else
            {
                // Riders from a station fewer than 6 tiles away, by truncated distance, neither
                // get off nor pay here.
                if (dist < 6)
                {
                    continue;
                }
                // The H riders are placed as type 0 and the O riders as type 1; each call returns
                // how many found room.
                int offHome = this.trainGetOff_main(st, 0, home);
                int offOffice = this.trainGetOff_main(st, 1, office);
                this.TrainaPaH[index] -= (short) offHome;
                this.TrainaPaO[index] -= (short) offOffice;
                this.StationPTM[origin] += offHome + offOffice;
                this.StationPTM[st] += offHome + offOffice;
                // Counts are added crosswise: H riders add to the origin's PDH and the
                // destination's PDO, and O riders do the reverse.
                this.StationPDH[origin] += offHome;
                this.StationPDH[st] += offOffice;
                this.StationPDO[origin] += offOffice;
                this.StationPDO[st] += offHome;
                // The fare is distance times riders over 5; for example, 10 tiles and 30 riders
                // pay 60. The train's income totals store it times 100000.
                int fare = dist * (offHome + offOffice) / 5;
                this.addFund(fare);
                this.TrainIncomeD[n] += fare * 100000;
                this.TrainIncomeM[n] += fare * 100000;
                this.TrainIncomeY[n] += fare * 100000;
                // A group with riders left stays in its slot; an emptied group falls through to be
                // removed.
                if (this.TrainaPaH[index] + this.TrainaPaO[index] > 0)
                {
                    continue;
                }
            }
            // Shifting the later groups down one slot removes this one. The last slot is zeroed,
            // and slot-- makes the loop look at the same index again, which now holds the next
            // group.
            for (int i = slot; i < 15; ++i)
            {
                int from = n * 16 + i;
                this.TrainaSS[from] = this.TrainaSS[from + 1];
                this.TrainaPaO[from] = this.TrainaPaO[from + 1];
                this.TrainaPaH[from] = this.TrainaPaH[from + 1];
            }
            this.TrainaPaO[n * 16 + 15] = 0;
            this.TrainaPaH[n * 16 + 15] = 0;
            slot--;
        }
    }
    
    /// <summary>
    /// Offers p riders of type t to tiles in diamond rings of Manhattan radius 1 to 15 around
    /// station s, nearest ring first, and returns how many were placed. For each k, x2 = |k| - j,
    /// so (y + k, x ± x2) walks the ring. Radius 1 visits (y-1, x), (y, x-1), (y, x+1) and (y+1,
    /// x).
    /// </summary>
    public int trainGetOff_main(int s, int t, int p)
    {
        int remaining = p;
        int y = this.StationY[s];
        int x = this.StationX[s];
        for (int j = 1; j < 16; j++)
        {
            for (int k = -j; k <= j; k++)
            {
                int x2 = this.abs(k) - j;
                remaining -= this.trainGetOff_main_main(y + k, x + x2, j, t, remaining);
                // When x2 is 0 the two points coincide, so the second call is skipped.
                if (x2 != 0)
                {
                    remaining -= this.trainGetOff_main_main(y + k, x - x2, j, t, remaining);
                }
                // Stops as soon as every rider has been placed.
                if (remaining == 0)
                {
                    return p - remaining;
                }
            }
        }
        return p - remaining;
    }
    
    /// <summary>
    /// Returns how many of pe riders of type pt the tile at (y, x) absorbs. Buildings 7–18 are kind
    /// 0 and 19–30 are kind 1, each with a level of 0–11. Other tiles take none, except that a type
    /// 5 tile takes 1 rider of type 1.
    /// </summary>
    public int trainGetOff_main_main(int y, int x, int l, int pt, int pe)
    {
        int mapTyp = this.getMapTyp(y, x);
        int kind = -1;
        int level = 0;
        if (mapTyp >= 7 && mapTyp <= 18)
        {
            kind = 0;
            level = mapTyp - 7;
        }
        if (mapTyp >= 19 && mapTyp <= 30)
        {
            kind = 1;
            level = mapTyp - 19;
        }
        int result;
        if (kind == -1)
        {
            if (mapTyp == 5 && pt == 1)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        else
        {
            // Room is (100 - load) * 2^level, scaled by (16 - ring) / 16 and capped at pe, and a
            // building of the riders' own kind takes only a sixteenth. Example: level 2, load 20
            // and ring 4 give 80 * 4 = 320, then 240. With pe = 100 and the same kind, 100 / 16 =
            // 6 riders are taken, and the load rises by 6 / 4 = 1.
            int amount = (100 - this.getMapPr2(y, x)) * this.pow_2(level);
            amount = amount * (16 - l) / 16;
            if (amount > pe)
            {
                amount = pe;
            }
            if (kind == pt)
            {
                amount /= 16;
            }
            this.addMapPr2(y, x, amount / this.pow_2(level));
            result = amount;
        }
        return result;
    }
    
    /// <summary>
    /// Returns the shortest time until any train on the map reaches its next event: -TrainSP for a
    /// waiting train, or the time its current tile takes minus TrainC. With no train placed the
    /// result is int.MaxValue.
    /// </summary>
    public int advanceTrain_nextCount()
    {
        int nextCount = int.MaxValue;
        for (int j = 0; j < 40; ++j)
        {
            if (this.TrainY[j] >= 0)
            {
                if (this.TrainSP[j] < 0)
                {
                    if (nextCount > -this.TrainSP[j])
                    {
                        nextCount = -this.TrainSP[j];
                    }
                }
                else
                {
                    // The divisor is type + 3, so a type 0 train takes 576000 / 3 = 192000 on a
                    // straight tile.
                    int remaining = this.advanceTrain_timeRequired(this.TrainV[j], this.TrainTyp[j] + 3) - this.TrainC[j];
                    if (nextCount > remaining)
                    {
                        nextCount = remaining;
                    }
                }
            }
        }
        return nextCount;
    }
    
    /// <summary>
    /// Odd directions are diagonals and take 814587 / s instead of 576000 / s, a ratio of about
    /// 1.4142.
    /// </summary>
    public int advanceTrain_timeRequired(int v, int s)
    {
        int result;
        if ((v & 0x1) == 0x1)
        {
            result = 814587 / s;
        }
        else
        {
            result = 576000 / s;
        }
        return result;
    }
    
    /// <summary>
    /// Converts the start tile to screen rows and columns, then lets selectRegion set every buyable
    /// tile between it and the cursor to type 0 while summing m_sqwCost. Only after that is the
    /// cost moved from the fund into the asset total.
    /// </summary>
    public void buyTochi()
    {
        this.selectRegion(this.m_iFY - this.m_swa[8], this.m_iFX - this.m_swa[9], this.m_swa[4], this.m_swa[5], 0);
        this.m_la[3] += this.m_sqwCost;
        this.addFund(-this.m_sqwCost);
    }
    
    /// <summary>
    /// With s = -3, selectRegion counts only type 0 tiles and turns them into type 1. Their full
    /// value leaves the asset total, but only 95 percent returns to the fund; for example, 1000
    /// gives back 950.
    /// </summary>
    public void sellTochi()
    {
        this.selectRegion(this.m_iFY - this.m_swa[8], this.m_iFX - this.m_swa[9], this.m_swa[4], this.m_swa[5], -3);
        this.m_la[3] -= this.m_sqwCost;
        this.addFund(this.m_sqwCost * 95L / 100L);
    }
    
    /// <summary>
    /// Affordability counts fund plus assets, so a purchase can leave the fund negative. The price
    /// (type + 2) * 10000 leaves the fund and 80 percent of it enters the assets, so type 3 costs
    /// 50000 and adds 40000. When the train is unaffordable it returns 0 and changes nothing.
    /// </summary>
    public byte buyTrain()
    {
        int price = (this.m_iBuyTrain + 2) * 10000;
        byte result;
        if (this.m_la[1] + this.m_la[3] < price)
        {
            result = 0;
        }
        else
        {
            this.m_la[3] += price * 8L / 10L;
            this.addFund(-(long)price);
            // The new train takes the slot under the train list cursor and keeps TrainY -1 until
            // it is placed.
            int index = this.m_iTrainC + this.m_iTrainS;
            this.TrainY[index] = -1;
            this.TrainTyp[index] = (sbyte)this.m_iBuyTrain;
            this.TrainClr[index] = this.BuyTrainClr[this.m_iBuyTrain];
            this.TrainIncomeD[index] = 0;
            this.TrainIncomeM[index] = 0;
            this.TrainIncomeY[index] = 0;
            result = 1;
        }
        return result;
    }
    
    /// <summary>
    /// Takes back buyTrain's asset entry of 80 percent of the price but refunds only 70 percent,
    /// then frees the slot with TrainY -2. A type 3 train refunds 35000.
    /// </summary>
    public void sellTrain(int n)
    {
        int price = (this.TrainTyp[n] + 2) * 10000;
        this.m_la[3] -= price * 8L / 10L;
        this.addFund(price * 7L / 10L);
        this.TrainY[n] = -2;
    }
    
    /// <summary>
    /// Tests whether two direction masks can merge into a branch. They must share no bit, contain
    /// one straight pair (bits i and i + 4), and have exactly one other bit at most one axis step
    /// from that pair. It returns the merged mask or -1. Example: 0x11 with 0x02 gives 0x13, since
    /// getAngle of axes 0 and 1 is 1, while 0x11 with 0x04 is rejected with angle 2.
    /// </summary>
    public int checkAddPoint(int a, int b)
    {
        int combined = a | b;
        int result;
        // For non-negative masks, a | b equals a + b only when no bit is shared.
        if (combined != a + b)
        {
            result = -1;
        }
        else
        {
            int straight = 0;
            // When two straight pairs are present the last one found wins; the leftover then has
            // two bits and fails the single-bit test.
            if ((combined & 0x11) == 0x11)
            {
                straight = 0x11;
            }
            if ((combined & 0x22) == 0x22)
            {
                straight = 0x22;
            }
            if ((combined & 0x44) == 0x44)
            {
                straight = 0x44;
            }
            if ((combined & 0x88) == 0x88)
            {
                straight = 0x88;
            }
            if (straight == 0)
            {
                result = -1;
            }
            else
            {
                int branch = combined - straight;
                if (this.countBitByte(branch) != 1)
                {
                    result = -1;
                }
                else if (this.getAngle(straight, branch) > 1)
                {
                    result = -1;
                }
                else
                {
                    result = combined;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// A fresh arrow press moves m_iArrow to the next direction set in the cursor tile's mask, and
    /// confirm and cancel give 1 and -1. The mask must have a bit in 0..7 or nextVector never
    /// returns; an off-map tile reads as -1, which has all bits set.
    /// </summary>
    public int checkArrowKey()
    {
        if (MainCanvas.m_sbaKey[0] == 1 || MainCanvas.m_sbaKey[1] == 1 || MainCanvas.m_sbaKey[2] == 1 || MainCanvas.m_sbaKey[3] == 1)
        {
            this.m_iArrow = this.nextVector(this.getMapPrm(this.m_swa[4] + this.m_swa[8], this.m_swa[5] + this.m_swa[9]), this.m_iArrow);
            this.m_bRepaint = 1;
        }
        int result;
        if (MainCanvas.m_sbaKey[4] == 1)
        {
            result = 1;
        }
        else if (MainCanvas.m_sbaKey[5] == 1)
        {
            result = -1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    
    /// <summary>
    /// In the 2D view (m_sba[6] == 0) each arrow moves the cursor one tile on a fresh press, then
    /// every second frame once the key is held past 10. The cursor moves on screen until it nears
    /// an edge, and after that the view scrolls instead. In the 3D view the arrows move the 3D
    /// point. Confirm returns 1 and cancel -1; otherwise checkFunctionKey runs and 0 is returned.
    /// </summary>
    public int checkCursorKey()
    {
        int result;
        if (this.m_sba[6] == 0)
        {
            if (MainCanvas.m_sbaKey[0] == 1 || (MainCanvas.m_sbaKey[0] > 10 && (MainCanvas.m_sbaKey[0] & 0x1) == 0x1))
            {
                // Screen rows count up from the bottom. When the next row would reach the top line
                // kept for text, the view scrolls by raising m_swa[8] instead.
                if (this.m_swa[8] + this.m_swa[4] + 1 < 128)
                {
                    if ((this.m_swa[4] + 2) * this.m_iBlockSize >= this.getHeight() - this.m_fontM.getHeight())
                    {
                        this.m_swa[8] += 1;
                    }
                    else
                    {
                        this.m_swa[4] += 1;
                    }
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            if (MainCanvas.m_sbaKey[1] == 1 || (MainCanvas.m_sbaKey[1] > 10 && (MainCanvas.m_sbaKey[1] & 0x1) == 0x1))
            {
                if (this.m_swa[8] + this.m_swa[4] > 0)
                {
                    // The bottom margin keeps rows free for the fund window: (m_sba[5] & 3) lines
                    // of two font heights each, in tiles, plus 3. With two lines, a 12-pixel font
                    // and 10-pixel tiles, margin is 2 * (24 / 10) = 4, so the row must be at least
                    // 7 to move on screen; below that the view scrolls, down to an offset of -6.
                    int margin = this.m_sba[5] & 3;
                    margin *= this.m_fontM.getHeight() * 2 / this.m_iBlockSize;
                    if (this.m_swa[4] < margin + 3)
                    {
                        if (this.m_swa[8] >= -margin - 1)
                        {
                            this.m_swa[8] -= 1;
                        }
                    }
                    else
                    {
                        this.m_swa[4] -= 1;
                    }
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            if (MainCanvas.m_sbaKey[2] == 1 || (MainCanvas.m_sbaKey[2] > 10 && (MainCanvas.m_sbaKey[2] & 0x1) == 0x1))
            {
                // Near the left edge the view scrolls instead, down to an offset of -1.
                if (this.m_swa[5] < 2)
                {
                    if (this.m_swa[9] >= 0)
                    {
                        this.m_swa[9] -= 1;
                    }
                }
                else
                {
                    this.m_swa[5] -= 1;
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            if (MainCanvas.m_sbaKey[3] == 1 || (MainCanvas.m_sbaKey[3] > 10 && (MainCanvas.m_sbaKey[3] & 0x1) == 0x1))
            {
                if (this.m_swa[9] + this.m_swa[5] + 1 < 128)
                {
                    if ((this.m_swa[5] + 2) * this.m_iBlockSize >= this.getWidth())
                    {
                        this.m_swa[9] += 1;
                    }
                    else
                    {
                        this.m_swa[5] += 1;
                    }
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            // The map tile is always the screen position plus the scroll offset, recomputed after
            // every move.
            this.m_swa[6] = (short)(this.m_swa[4] + this.m_swa[8]);
            this.m_swa[7] = (short)(this.m_swa[5] + this.m_swa[9]);
        }
        else
        {
            // In 3D every key changes both coordinates, so each key moves along a diagonal of the
            // map. The step is m_swa[1] * 2, or * 4 once held past 10 (14 or 28 at divisor 7), and
            // it applies on every frame the key is down.
            if (MainCanvas.m_sbaKey[0] > 0)
            {
                if (MainCanvas.m_sbaKey[0] > 10)
                {
                    this.m_swa[2] = (short)(this.m_swa[2] + this.m_swa[1] * 4);
                    this.m_swa[3] = (short)(this.m_swa[3] + this.m_swa[1] * 4);
                }
                else
                {
                    this.m_swa[2] = (short)(this.m_swa[2] + this.m_swa[1] * 2);
                    this.m_swa[3] = (short)(this.m_swa[3] + this.m_swa[1] * 2);
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            if (MainCanvas.m_sbaKey[1] > 0)
            {
                if (MainCanvas.m_sbaKey[1] > 10)
                {
                    this.m_swa[2] = (short)(this.m_swa[2] - this.m_swa[1] * 4);
                    this.m_swa[3] = (short)(this.m_swa[3] - this.m_swa[1] * 4);
                }
                else
                {
                    this.m_swa[2] = (short)(this.m_swa[2] - this.m_swa[1] * 2);
                    this.m_swa[3] = (short)(this.m_swa[3] - this.m_swa[1] * 2);
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            if (MainCanvas.m_sbaKey[2] > 0)
            {
                if (MainCanvas.m_sbaKey[2] > 10)
                {
                    this.m_swa[2] = (short)(this.m_swa[2] + this.m_swa[1] * 4);
                    this.m_swa[3] = (short)(this.m_swa[3] - this.m_swa[1] * 4);
                }
                else
                {
                    this.m_swa[2] = (short)(this.m_swa[2] + this.m_swa[1] * 2);
                    this.m_swa[3] = (short)(this.m_swa[3] - this.m_swa[1] * 2);
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            if (MainCanvas.m_sbaKey[3] > 0)
            {
                if (MainCanvas.m_sbaKey[3] > 10)
                {
                    this.m_swa[2] = (short)(this.m_swa[2] - this.m_swa[1] * 4);
                    this.m_swa[3] = (short)(this.m_swa[3] + this.m_swa[1] * 4);
                }
                else
                {
                    this.m_swa[2] = (short)(this.m_swa[2] - this.m_swa[1] * 2);
                    this.m_swa[3] = (short)(this.m_swa[3] + this.m_swa[1] * 2);
                }
                this.m_iMsgWait = 0;
                this.m_bRepaint = 1;
            }
            // Clamped to 0..8191, which covers 128 tiles of 64 units each; the tile is then the
            // value / 64.
            if (0 > this.m_swa[2])
            {
                this.m_swa[2] = 0;
            }
            if (0 > this.m_swa[3])
            {
                this.m_swa[3] = 0;
            }
            if (8191 < this.m_swa[2])
            {
                this.m_swa[2] = 8191;
            }
            if (8191 < this.m_swa[3])
            {
                this.m_swa[3] = 8191;
            }
            this.m_swa[6] = (short)(this.m_swa[2] / 64);
            this.m_swa[7] = (short)(this.m_swa[3] / 64);
        }
        if (MainCanvas.m_sbaKey[4] == 1)
        {
            this.m_iMsgWait = 0;
            result = 1;
        }
        else if (MainCanvas.m_sbaKey[5] == 1)
        {
            this.m_iMsgWait = 0;
            result = -1;
        }
        else
        {
            this.checkFunctionKey();
            result = 0;
        }
        return result;
    }
    
    /// <summary>
    /// Moves the highlight through the train list. At either end it scrolls m_iTrainS and rebuilds
    /// the list with putTrainList, keeping row plus scroll within the 40 train slots.
    /// </summary>
    public int checkTrainListKey()
    {
        if (MainCanvas.m_sbaKey[0] == 1 || (MainCanvas.m_sbaKey[0] > 10 && (MainCanvas.m_sbaKey[0] & 0x1) == 0x1))
        {
            // The highlight is toggled off on the old row before the move and on again on the new
            // row.
            TUW_Text.swapColor(TUWnd.getText(this.m_iWndTrainList, this.m_iTrainC));
            int previous = this.m_iTrainC;
            this.m_iTrainC--;
            // At the top row the cursor stays at 0, and the list scrolls up if it can.
            if (previous == 0)
            {
                this.m_iTrainC = 0;
                if (this.m_iTrainS > 0)
                {
                    this.m_iTrainS--;
                    this.putTrainList();
                }
            }
            TUWnd.swapTextColor(this.m_iWndTrainList, this.m_iTrainC);
            this.m_bRepaint = 1;
        }
        if (MainCanvas.m_sbaKey[1] == 1 || (MainCanvas.m_sbaKey[1] > 10 && (MainCanvas.m_sbaKey[1] & 0x1) == 0x1))
        {
            TUW_Text.swapColor(TUWnd.getText(this.m_iWndTrainList, this.m_iTrainC));
            this.m_iTrainC += 1;
            // getText returns -1 past the last filled row. The cursor then steps back, and the
            // list scrolls down instead while row + scroll < 39.
            if (TUWnd.getText(this.m_iWndTrainList, this.m_iTrainC) == -1)
            {
                this.m_iTrainC--;
                if (this.m_iTrainS + this.m_iTrainC < 39)
                {
                    this.m_iTrainS += 1;
                    this.putTrainList();
                }
            }
            TUWnd.swapTextColor(this.m_iWndTrainList, this.m_iTrainC);
            this.m_bRepaint = 1;
        }
        // Left and right do nothing here except request a repaint.
        if (MainCanvas.m_sbaKey[2] == 1 || (MainCanvas.m_sbaKey[2] > 10 && (MainCanvas.m_sbaKey[2] & 0x1) == 0x1))
        {
            this.m_bRepaint = 1;
        }
        if (MainCanvas.m_sbaKey[3] == 1 || (MainCanvas.m_sbaKey[3] > 10 && (MainCanvas.m_sbaKey[3] & 0x1) == 0x1))
        {
            this.m_bRepaint = 1;
        }
        int result;
        if (MainCanvas.m_sbaKey[4] == 1)
        {
            result = 1;
        }
        else if (MainCanvas.m_sbaKey[5] == 1)
        {
            result = -1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    
    /// <summary>
    /// Moves the dia position left or right by m_iDiaPS slots, then passes up, down, confirm and
    /// cancel to checkWndKey. With a step of 1 the position wraps within 0..47. With a larger step,
    /// m_iDiaPF limits the left side and m_iDiaPF + 48 the right side.
    /// </summary>
    public int checkDiaKey(int iWnd)
    {
        if (MainCanvas.m_sbaKey[2] == 1 || (MainCanvas.m_sbaKey[2] > 10 && (MainCanvas.m_sbaKey[2] & 0x1) == 0x1))
        {
            this.m_iDiaPos -= this.m_iDiaPS;
            if (this.m_iDiaPS > 1 && this.m_iDiaPos < this.m_iDiaPF)
            {
                this.m_iDiaPos += this.m_iDiaPS;
            }
            if (this.m_iDiaPS == 1 && this.m_iDiaPos < 0)
            {
                this.m_iDiaPos = 47;
            }
            this.m_bRepaint = 1;
        }
        if (MainCanvas.m_sbaKey[3] == 1 || (MainCanvas.m_sbaKey[3] > 10 && (MainCanvas.m_sbaKey[3] & 0x1) == 0x1))
        {
            this.m_iDiaPos += this.m_iDiaPS;
            // With no bound (-1), a move right wraps 48 to 0.
            if (this.m_iDiaPF == -1 && this.m_iDiaPos == 48)
            {
                this.m_iDiaPos = 0;
            }
            if (this.m_iDiaPS > 1 && this.m_iDiaPF != -1 && this.m_iDiaPF <= this.m_iDiaPos - 48)
            {
                this.m_iDiaPos -= this.m_iDiaPS;
            }
            // Any move that would pass m_iDiaPF + 48 is undone; with no bound that limit is 47.
            if (this.m_iDiaPF + 48 < this.m_iDiaPos)
            {
                this.m_iDiaPos -= this.m_iDiaPS;
            }
            this.m_bRepaint = 1;
        }
        return this.checkWndKey(iWnd);
    }
    
    /// <summary>
    /// Up and down move the window's command cursor. Confirm returns position + 1 and cancel
    /// -(position + 1), so position 0 stays distinct from the 0 that means no key.
    /// </summary>
    public int checkWndKey(int iWnd)
    {
        if (MainCanvas.m_sbaKey[1] == 1)
        {
            TUWnd2.cmdDown(iWnd);
            this.m_bRepaint = 1;
        }
        if (MainCanvas.m_sbaKey[0] == 1)
        {
            TUWnd2.cmdUp(iWnd);
            this.m_bRepaint = 1;
        }
        int result;
        if (MainCanvas.m_sbaKey[4] == 1)
        {
            result = TUWnd2.m_ia2Pos[iWnd] + 1;
        }
        else if (MainCanvas.m_sbaKey[5] == 1)
        {
            result = -TUWnd2.m_ia2Pos[iWnd] - 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    
    /// <summary>
    /// Drives the yes/no dialog and, when m_bBuyTrain is set, the purchase rows above it. Up and
    /// down are read only when iWnd is nonzero, and they repeat after 15 frames; left and right act
    /// on the current row. It returns m_iYesNoPos + 1 on confirm, -(m_iYesNoPos + 1) on cancel, and
    /// 0 otherwise, including when confirm on a sub row with position 1 keeps the dialog open.
    /// </summary>
    public int checkYesNoKey(int iWnd, int bSub)
    {
        int result;
        if (iWnd != 0)
        {
            if (MainCanvas.m_sbaKey[0] == 1 || (MainCanvas.m_sbaKey[0] > 15 && (MainCanvas.m_sbaKey[0] & 0x1) == 0x1) || MainCanvas.m_sbaKey[1] == 1 || (MainCanvas.m_sbaKey[1] > 15 && (MainCanvas.m_sbaKey[1] & 0x1) == 0x1))
            {
                // With a color channel chosen, up raises and down lowers that byte of the offered
                // color, stopping at 255 and 0.
                if (this.m_bBuyTrain != 0 && this.m_iBuyTrainClr != 0)
                {
                    int channel = 3 - this.m_iBuyTrainClr;
                    int component = this.getByteFromInt(this.BuyTrainClr[this.m_iBuyTrain], channel);
                    if (MainCanvas.m_sbaKey[0] > 0)
                    {
                        if (component < 255)
                        {
                            // Adding 1 << channel * 8 changes only that byte, because the bound
                            // check keeps it from carrying; channel 2 adds 65536.
                            this.BuyTrainClr[this.m_iBuyTrain] += 1 << channel * 8;
                        }
                    }
                    else if (component > 0)
                    {
                        this.BuyTrainClr[this.m_iBuyTrain] -= 1 << channel * 8;
                    }
                }
                else
                {
                    // Leaving row 0 sets the unselected choice to color 6710886, and returning to
                    // row 0 sets it to 16777215. Other rows are highlighted as text item m_iYesNoY
                    // + 2 of iWnd.
                    if (this.m_iYesNoY == 0)
                    {
                        TUWnd.swapTextColor(this.m_iWndYesNo, this.m_iYesNoPos);
                        TUWnd.setTextFC(this.m_iWndYesNo, 1 - this.m_iYesNoPos, 6710886);
                    }
                    else
                    {
                        TUWnd.swapTextColor(iWnd, this.m_iYesNoY + 2);
                    }
                    if (MainCanvas.m_sbaKey[0] > 0)
                    {
                        // The row moves between -2 and 0, and up moves it toward -2.
                        if (this.m_iYesNoY > -2)
                        {
                            this.m_iYesNoY -= 1;
                        }
                    }
                    else if (this.m_iYesNoY < 0)
                    {
                        this.m_iYesNoY += 1;
                    }
                    if (this.m_iYesNoY == 0)
                    {
                        TUWnd.setTextFC(this.m_iWndYesNo, 1 - this.m_iYesNoPos, 16777215);
                        TUWnd.swapTextColor(this.m_iWndYesNo, this.m_iYesNoPos);
                    }
                    else
                    {
                        TUWnd.swapTextColor(iWnd, this.m_iYesNoY + 2);
                    }
                }
                this.m_bRepaint = 1;
            }
        }
        if (MainCanvas.m_sbaKey[2] == 1 || (MainCanvas.m_sbaKey[2] > 15 && (MainCanvas.m_sbaKey[2] & 0x1) == 0x1) || MainCanvas.m_sbaKey[3] == 1 || (MainCanvas.m_sbaKey[3] > 15 && (MainCanvas.m_sbaKey[3] & 0x1) == 0x1))
        {
            // On row 0, left or right flips between the two choices. During a purchase, row -1
            // picks the color channel 0..3 and row -2 picks the train type 0..27.
            if (this.m_iYesNoY == 0)
            {
                TUWnd.swapTextColor(this.m_iWndYesNo, this.m_iYesNoPos);
                this.m_iYesNoPos = 1 - this.m_iYesNoPos;
                TUWnd.swapTextColor(this.m_iWndYesNo, this.m_iYesNoPos);
            }
            else if (this.m_iYesNoY == -1)
            {
                if (this.m_bBuyTrain != 0)
                {
                    if (MainCanvas.m_sbaKey[2] > 0)
                    {
                        if (this.m_iBuyTrainClr > 0)
                        {
                            this.m_iBuyTrainClr -= 1;
                        }
                    }
                    else if (this.m_iBuyTrainClr < 3)
                    {
                        this.m_iBuyTrainClr += 1;
                    }
                }
            }
            else if (this.m_bBuyTrain != 0)
            {
                if (MainCanvas.m_sbaKey[2] > 0)
                {
                    if (this.m_iBuyTrain > 0)
                    {
                        this.m_iBuyTrain -= 1;
                    }
                }
                else if (this.m_iBuyTrain < 27)
                {
                    this.m_iBuyTrain += 1;
                }
            }
            this.m_bRepaint = 1;
        }
        if (MainCanvas.m_sbaKey[4] == 1)
        {
            this.m_iBuyTrainClr = 0;
            // Confirm always ends color editing. On row 0 it closes the dialog and returns the
            // choice.
            if (this.m_iYesNoY == 0)
            {
                TUWnd.swapTextColor(this.m_iWndYesNo, this.m_iYesNoPos);
            }
            else
            {
                // On a sub row with bSub 0, the choice is returned at once and the row is left as
                // it is. Otherwise position 1 keeps the dialog open by returning 0, and position 0
                // drops back to row 0 and closes it.
                if (bSub == 0)
                {
                    return this.m_iYesNoPos + 1;
                }
                TUWnd.swapTextColor(iWnd, this.m_iYesNoY + 2);
                if (this.m_iYesNoPos != 0)
                {
                    return 0;
                }
                TUWnd.setTextFC(this.m_iWndYesNo, 1 - this.m_iYesNoPos, 16777215);
                this.m_iYesNoY = 0;
            }
            this.m_bYesNo = 0;
            result = this.m_iYesNoPos + 1;
        }
        else if (MainCanvas.m_sbaKey[5] == 1)
        {
            // Cancel closes both the dialog and the purchase; with bSub set it also resets the row
            // to 0.
            if (this.m_iYesNoY == 0)
            {
                TUWnd.swapTextColor(this.m_iWndYesNo, this.m_iYesNoPos);
            }
            else
            {
                TUWnd.swapTextColor(iWnd, this.m_iYesNoY + 2);
                TUWnd.setTextFC(this.m_iWndYesNo, 1 - this.m_iYesNoPos, 16777215);
                if (bSub != 0)
                {
                    this.m_iYesNoY = 0;
                }
            }
            this.m_bBuyTrain = 0;
            this.m_bYesNo = 0;
            result = -this.m_iYesNoPos - 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    
    /// <summary>
    /// Extends the rail from the start tile in the direction getDirection gives toward the cursor
    /// tile, passing 1 where putPlan's preview passes 0. It then charges whatever m_sqwCost holds
    /// afterwards.
    /// </summary>
    public void constructRail()
    {
        this.extendRail(
                this.getDirection(
                this.m_swa[4] + this.m_swa[8], 
                this.m_swa[5] + this.m_swa[9], 
                this.m_iFY, 
                this.m_iFX), 
            1);
        this.addFund(
                -this.m_sqwCost);
    }
    
    /// <summary>
    /// Builds a station on the cursor tile in the first free slot, or returns -1 with nothing
    /// changed when all 80 slots are used. A tile not already type 0 is first bought at its land
    /// value. The station itself costs 20000, of which 16000 is counted as assets.
    /// </summary>
    public int constructStation()
    {
        int y = this.m_swa[6];
        int x = this.m_swa[7];
        int index;
        for (index = 0; index < 80; ++index)
        {
            if (this.StationY[index] == -1)
            {
                break;
            }
        }
        int result;
        if (index == 80)
        {
            result = -1;
        }
        else
        {
            this.StationY[index] = (sbyte)y;
            this.StationX[index] = (sbyte)x;
            // All 48 dia entries start at 2.
            for (int i = 0; i < 48; ++i)
            {
                this.StationDD[index * 48 + i] = 2;
            }
            this.StationPLM[index] = 0;
            this.StationPTM[index] = 0;
            if (this.getMapTyp(y, x) != 0)
            {
                int landValue = this.getLandValue(y, x);
                this.m_la[3] += landValue;
                this.addFund(-(long)landValue);
            }
            // The tile becomes type 6 with the slot index as its parameter, which develop and
            // getRoadExtends read back.
            this.setMapTyp(y, x, 6, index);
            this.m_la[3] += 16000L;
            this.addFund(-20000L);
            // Each adjacent type 4 tile stores searchStationNeighbor's result, a station index or
            // -1, as its second parameter; the new station can now be found.
            if (this.getMapTyp(y - 1, x) == 4)
            {
                this.setMapPr2(y - 1, x, this.searchStationNeighbor(y - 1, x));
            }
            if (this.getMapTyp(y + 1, x) == 4)
            {
                this.setMapPr2(y + 1, x, this.searchStationNeighbor(y + 1, x));
            }
            if (this.getMapTyp(y, x - 1) == 4)
            {
                this.setMapPr2(y, x - 1, this.searchStationNeighbor(y, x - 1));
            }
            if (this.getMapTyp(y, x + 1) == 4)
            {
                this.setMapPr2(y, x + 1, this.searchStationNeighbor(y, x + 1));
            }
            result = index;
        }
        return result;
    }
    
    /// <summary>
    /// Builds a new map from RND_get. All tiles start as type 2 with value 0; type 3 is grown from
    /// two seeds in the first 64 by 64 quarter, then 400 random type 3 tiles are grown further.
    /// After that come clusters of type 7 and 8 buildings, a dozen type 19 and 20 buildings beside
    /// them, and finally the shuffled RndMap.
    /// </summary>
    public void createMap()
    {
        for (int i = 0; i < 128; ++i)
        {
            for (int j = 0; j < 128; ++j)
            {
                this.setMapTyp(i, j, 2);
                this.m_sbaMapVal[i * 128 + j] = 0;
            }
        }
        this.m_sbaMapTyp[this.RND_get(64) * 128 + this.RND_get(64)] = 3;
        this.m_sbaMapTyp[this.RND_get(64) * 128 + this.RND_get(64)] = 3;
        int grown = 0;
        // Each sweep turns a type 2 tile next to a type 3 tile into type 3 with chance 1/8 per
        // neighbor checked, testing up, down, left and right in turn. The count is checked only
        // between full sweeps, so the total can pass 500, and tiles converted earlier in a sweep
        // can spread again within the same sweep.
        while (grown < 500)
        {
            for (int row = 0; row < 128; ++row)
            {
                for (int col = 0; col < 128; ++col)
                {
                    if (this.getMapTyp(row, col) == 2)
                    {
                        if (this.getMapTyp(row - 1, col) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            grown = grown + 1;
                        }
                        else if (this.getMapTyp(row + 1, col) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            grown = grown + 1;
                        }
                        else if (this.getMapTyp(row, col - 1) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            grown = grown + 1;
                        }
                        else if (this.getMapTyp(row, col + 1) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            grown = grown + 1;
                        }
                    }
                }
            }
        }
        int planted = 0;
        // Only type 2 picks count, so this keeps drawing until 400 tiles have changed.
        while (planted < 400)
        {
            int y = this.RND_get(128);
            int x = this.RND_get(128);
            if (this.getMapTyp(y, x) == 2)
            {
                this.setMapTyp(y, x, 3);
                planted = planted + 1;
            }
        }
        int spread = 0;
        while (spread < 1000)
        {
            for (int row = 0; row < 128; ++row)
            {
                for (int col = 0; col < 128; ++col)
                {
                    if (this.getMapTyp(row, col) == 2)
                    {
                        if (this.getMapTyp(row - 1, col) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            spread++;
                        }
                        else if (this.getMapTyp(row + 1, col) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            spread++;
                        }
                        else if (this.getMapTyp(row, col - 1) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            spread++;
                        }
                        else if (this.getMapTyp(row, col + 1) == 3 && this.RND_get(8) == 0)
                        {
                            this.setMapTyp(row, col, 3);
                            spread++;
                        }
                    }
                }
            }
        }
        int houses = 0;
        while (houses < 48)
        {
            // Each cluster picks a center in the first 64 by 64 quarter and tries 16 tiles within
            // 3 of it. The count is checked only per cluster, so up to 15 more than 48 can be
            // placed. Off-map picks read -1 and are skipped.
            int centerY = this.RND_get(64);
            int centerX = this.RND_get(64);
            for (int tries = 0; tries < 16; ++tries)
            {
                int y = centerY + this.RND_get(7) - 3;
                int x = centerX + this.RND_get(7) - 3;
                if (this.getMapTyp(y, x) == 2)
                {
                    // RND_get(5) / 4 is 0 for draws 0..3 and 1 for draw 4, so about 4 in 5 of
                    // these tiles become type 7 and the rest type 8.
                    this.setMapTyp(y, x, this.RND_get(5) / 4 + 7);
                    houses += 1;
                }
            }
        }
        int offices = 0;
        while (offices < 12)
        {
            int y = this.RND_get(48) + 8;
            int x = this.RND_get(48) + 8;
            // Picks lie in rows and columns 8..55. Every building type is 7 or higher, so a
            // neighboring building of either kind qualifies.
            if (this.getMapTyp(y, x) == 2 && (this.getMapTyp(y - 1, x) >= 7 || this.getMapTyp(y + 1, x) >= 7 || this.getMapTyp(y, x - 1) >= 7 || this.getMapTyp(y, x + 1) >= 7))
            {
                // RND_get(5) / 3 gives type 19 for draws 0..2 and type 20 for draws 3..4.
                this.setMapTyp(y, x, this.RND_get(5) / 3 + 19);
                offices++;
            }
        }
        // RndMap starts as the identity, and each entry is then swapped with a random one, which
        // leaves a permutation of all tile indices.
        for (short index = 0; index < 16384; index += 1)
        {
            this.RndMap[index] = index;
        }
        for (int i = 0; i < 16384; ++i)
        {
            short swap = this.RndMap[i];
            int j = this.RND_get(16384);
            this.RndMap[i] = this.RndMap[j];
            this.RndMap[j] = swap;
        }
    }

    /// <summary>
    /// Builds a triangle primitive and a quad primitive from the same face list and stores them at
    /// no * 2 and no * 2 + 1. A kind with no faces is stored as null and left out of the group.
    /// </summary>
    public Group createGroup_main(int no, int[] ia, int clr)
    {
        this.m_praBuilding[no * 2] = this.createPrimitive(ia, clr, 3);
        this.m_praBuilding[no * 2 + 1] = this.createPrimitive(ia, clr, 4);
        Group result = new Group();
        if (this.m_praBuilding[no * 2] != null)
        {
            result.addElement(this.m_praBuilding[no * 2]);
        }
        if (this.m_praBuilding[no * 2 + 1] != null)
        {
            result.addElement(this.m_praBuilding[no * 2 + 1]);
        }
        return result;
    }
    
    /// <summary>
    /// ia is a run of records, each a vertex count c followed by c * 3 coordinates. The first pass
    /// counts the records with the wanted count (3 for type 3, otherwise 4); the second copies the
    /// matching coordinates face by face and gives every face color clr. Returns null when no
    /// record matches.
    /// </summary>
    public Primitive createPrimitive(int[] ia, int clr, int type)
    {
        int faceCount = 0;
        int vertexCount;
        if (type == 3)
        {
            vertexCount = 3;
        }
        else
        {
            vertexCount = 4;
        }
        for (int i = 0; i < ia.Length; ++i)
        {
            if (ia[i] == vertexCount)
            {
                faceCount = faceCount + 1;
            }
            // Together with the loop's ++i, this moves to the next record's count; after a
            // triangle at 0 it lands on 10.
            i = i + ia[i] * 3;
        }
        Primitive created;
        if (faceCount == 0)
        {
            created = null;
        }
        else
        {
            Primitive primitive = new Primitive(type, 2560, faceCount);
            int[] vertices = primitive.getVertexArray();
            int[] colors = primitive.getColorArray();
            int face = 0;
            for (int j = 0; j < ia.Length; ++j)
            {
                if (ia[j] != vertexCount)
                {
                    j = j + ia[j] * 3;
                }
                else
                {
                    // The inner loop steps j through the record's coordinates and leaves it on the
                    // last one, so the outer ++j reaches the next count.
                    for (int k = face * vertexCount * 3; k < (face + 1) * vertexCount * 3; k++)
                    {
                        j += 1;
                        vertices[k] = ia[j];
                    }
                    colors[face] = clr;
                    face = face + 1;
                }
            }
            this.createNormalArray(primitive);
            created = primitive;
        }
        return created;
    }
    
    /// <summary>
    /// Cross product of the edges from the face's first vertex to its second and third vertices;
    /// quads use only these three.
    /// </summary>
    public Vector3D createNormalArray(int[] ia, int idx)
    {
        Vector3D v = new Vector3D(ia[idx + 3] - ia[idx], ia[idx + 4] - ia[idx + 1], ia[idx + 5] - ia[idx + 2]);
        Vector3D v2 = new Vector3D(ia[idx + 6] - ia[idx], ia[idx + 7] - ia[idx + 1], ia[idx + 8] - ia[idx + 2]);
        v.cross(v2);
        return v;
    }
    
    /// <summary>
    /// Face data spans 9 ints for triangles and 12 for quads. Each normal is scaled by 4096 to
    /// integers and then normalized in place.
    /// </summary>
    public void createNormalArray(Primitive pr)
    {
        int stride = 12;
        if (pr.getPrimitiveType() == 3)
        {
            stride = 9;
        }
        int[] normalArray = pr.getNormalArray();
        for (int i = 0; i < pr.size(); ++i)
        {
            Vector3D vector3D = this.createNormalArray(pr.getVertexArray(), i * stride);
            normalArray[i * 3] = (int)(vector3D.getX() * 4096.0);
            normalArray[i * 3 + 1] = (int)(vector3D.getY() * 4096.0);
            normalArray[i * 3 + 2] = (int)(vector3D.getZ() * 4096.0);
            Primitive.normalize(normalArray, i * 3);
        }
    }
    
    /// <summary>
    /// Runs once per game hour from nextFrame, in two phases. First, each station with enough
    /// demand may raise or build one building near it. Then 16 tiles from RndMap update their land
    /// values and may become type 5.
    /// </summary>
    public void develop()
    {
        for (int i = 0; i < 80; ++i)
        {
            if (this.StationY[i] != -1)
            {
                int isOffice = 0;
                int range = 256;
                int bonus = 0;
                int demand = this.StationPDH[i];
                // A station whose PDO exceeds PDH grows offices instead: demand becomes PDO / 2, a
                // penalty of -1 applies, and the search range drops from 256 to 128. Nothing is
                // built below a demand of 5.
                if (this.StationPDH[i] < this.StationPDO[i])
                {
                    isOffice = 1;
                    demand = this.StationPDO[i] / 2;
                    bonus = -1;
                    range = 128;
                }
                if (demand >= 5)
                {
                    // The offset is the product of two draws divided by 4096, with a random sign,
                    // so small offsets are the most likely. Range 256 reaches at most 15 tiles and
                    // range 128 at most 3.
                    int dy = this.RND_get(range) * this.RND_get(range) / 4096 * (this.RND_get(2) * 2 - 1);
                    int dx = this.RND_get(range) * this.RND_get(range) / 4096 * (this.RND_get(2) * 2 - 1);
                    int y = dy + this.StationY[i];
                    int x = dx + this.StationX[i];
                    int cost = this.eviction(y, x);
                    if (isOffice == 1)
                    {
                        // An office next to another office (type 19 or higher) loses the penalty,
                        // and each neighbor of type 20 or higher doubles demand, up to 16 times.
                        if (this.getMapTyp(y - 1, x) >= 19)
                        {
                            bonus = 0;
                        }
                        if (this.getMapTyp(y + 1, x) >= 19)
                        {
                            bonus = 0;
                        }
                        if (this.getMapTyp(y, x - 1) >= 19)
                        {
                            bonus = 0;
                        }
                        if (this.getMapTyp(y, x + 1) >= 19)
                        {
                            bonus = 0;
                        }
                        if (this.getMapTyp(y - 1, x) >= 20)
                        {
                            demand *= 2;
                        }
                        if (this.getMapTyp(y + 1, x) >= 20)
                        {
                            demand *= 2;
                        }
                        if (this.getMapTyp(y, x - 1) >= 20)
                        {
                            demand *= 2;
                        }
                        if (this.getMapTyp(y, x + 1) >= 20)
                        {
                            demand *= 2;
                        }
                    }
                    // Type 5 neighbors running alongside shrink the distance weight: 0 of them
                    // give 5, 1 gives 2, and 2 or more give 1.
                    int roadFactor = 5 / (this.getRoadNeighbor(y, x) + 1);
                    // Level is the fourth root of a draw in demand*250 .. demand*750, divided by
                    // the weighted distance plus 5, then minus the eviction cost and plus the
                    // bonus. At the station's own row and column with demand 10, that is about
                    // 7.1..9.3 / 5, which truncates to 1.
                    int level = (int)(Math.sqrt(Math.sqrt(this.RND_get(demand * 500) + demand * 250)) / (this.abs(dy) * roadFactor + 5 + this.abs(dx) * roadFactor)) - cost + bonus;
                    // Tiles whose eviction cost is int.MaxValue (types 0, 4, 5, 6 and off-map) end
                    // far below 1 and are never rebuilt. A type 3 tile skips the level >= cost
                    // test but still needs level 1.
                    if (level >= 1 && (level >= cost || this.getMapTyp(y, x) == 3))
                    {
                        if (level >= 12)
                        {
                            level = 12;
                        }
                        // Building spends the whole demand of the kind built.
                        if (isOffice == 0)
                        {
                            this.StationPDH[i] = 0;
                        }
                        else
                        {
                            this.StationPDO[i] = 0;
                        }
                        // Levels 1 to 12 map to types 7..18 for homes and 19..30 for offices, and
                        // the parameter restarts at 0.
                        this.setMapTyp(y, x, level - 1 + isOffice * 12 + 7);
                        this.setMapPrm(y, x, 0);
                    }
                }
            }
        }
        // Second phase: m_swa[0] walks RndMap and wraps at 16384, so successive calls cover the
        // whole map.
        for (int j = 0; j < 16; ++j)
        {
            int yx = this.RndMap[this.m_swa[0]];
            int tileY = yx / 128;
            int tileX = yx % 128;
            if (m_sbaMapTyp[yx] == 6)
            {
                int station = this.m_sbaMapPrm[yx];
                // A station tile's value steps up by 1 toward the square root of StationPLM,
                // capped at 127. Once it reaches or passes that target it steps down, so it
                // settles by alternating.
                if (this.m_sbaMapVal[yx] < Math.sqrt(this.StationPLM[station]) && this.m_sbaMapVal[yx] < 127)
                {
                    this.addMapVal(yx, 1);
                }
                else
                {
                    this.addMapVal(yx, -1);
                }
            }
            else
            {
                // Other tiles are raised to the best neighbor value minus 1, or minus 2 when the
                // tile is not type 5. Values thus fall off by 1 per tile along type 5 and by 2
                // elsewhere, and this step never lowers a value.
                int neighborVal = this.searchNeiLandVal(yx) - 1;
                if (this.m_sbaMapTyp[yx] != 5)
                {
                    neighborVal--;
                }
                if (this.m_sbaMapVal[yx] < neighborVal)
                {
                    this.setMapVal(yx, neighborVal);
                }
                // A tile with a value above 1 that its neighbors extend toward becomes type 5,
                // with those direction bits.
                int roadExtends = this.getRoadExtends(yx);
                if (roadExtends != 0 && this.m_sbaMapVal[yx] > 1)
                {
                    this.setMapTyp(tileY, tileX, 5, roadExtends);
                }
            }
            this.m_swa[0] += 1;
            if (this.m_swa[0] == 16384)
            {
                this.m_swa[0] = 0;
            }
        }
    }
    
    /// <summary>
    /// Highest value among the four neighbors. Off-map neighbors read -1, which is also the result
    /// when all four are off the map.
    /// </summary>
    public int searchNeiLandVal(int yx)
    {
        int y = yx / 128;
        int x = yx % 128;
        int best = -1;
        int value = this.getMapVal(y - 1, x);
        if (best < value)
        {
            best = value;
        }
        value = this.getMapVal(y + 1, x);
        if (best < value)
        {
            best = value;
        }
        value = this.getMapVal(y, x - 1);
        if (best < value)
        {
            best = value;
        }
        value = this.getMapVal(y, x + 1);
        if (best < value)
        {
            best = value;
        }
        return best;
    }
    
    /// <summary>
    /// Circular distance between two of 8 directions, 0..4; for example, 1 and 7 are 2 apart.
    /// </summary>
    public int diffVector(int a, int b)
    {
        int diff = this.abs(a - b);
        int result;
        if (diff < 4)
        {
            result = diff;
        }
        else
        {
            result = 8 - diff;
        }
        return result;
    }
    
    /// <summary>
    /// Euclidean tile distance between two stations, truncated; offsets of 3 and 4 give 5.
    /// </summary>
    public int distance(int a, int b)
    {
        int dy = this.StationY[a] - this.StationY[b];
        int dx = this.StationX[a] - this.StationX[b];
        return (int)Math.sqrt(dy * dy + dx * dx);
    }
    
    /// <summary>
    /// Draws a filled triangle on the cursor tile pointing in direction m_iArrow. Screen y grows
    /// downward while rows count up from the bottom, hence the minus signs on vy. Diagonals use 2/3
    /// of the half-tile size.
    /// </summary>
    public void drawArrow()
    {
        int size = this.m_iBlockSize / 2;
        int vy = this.getVY(this.m_iArrow);
        int vx = this.getVX(this.m_iArrow);
        int centerY = this.getHeight() - this.m_swa[4] * this.m_iBlockSize - size;
        int centerX = this.m_swa[5] * this.m_iBlockSize + size;
        int[] ys = new int[3];
        int[] xs = new int[3];
        if (this.abs(vy) + this.abs(vx) == 2)
        {
            size = size * 2 / 3;
        }
        // The tip lies size from the center along the direction; the two base corners sit size - 1
        // back from the center and size / 2 to either side.
        ys[0] = centerY - vy * size;
        xs[0] = centerX + vx * size;
        centerY += vy * (size - 1);
        centerX -= vx * (size - 1);
        xs[1] = centerX + vy * size / 2;
        ys[1] = centerY + vx * size / 2;
        xs[2] = centerX - vy * size / 2;
        ys[2] = centerY - vx * size / 2;
        this.m_tug.setColor(16711680);
        this.m_tug.m_g.fillPolygon(xs, ys, 3);
    }
    
    /// <summary>
    /// Cost of clearing a tile for develop: int.MaxValue for off-map tiles and types 0, 4, 5 and 6;
    /// 0 for types 1 and 2; 2 for type 3; and 2^(level + 1) for buildings, so type 9 costs 8.
    /// </summary>
    public int eviction(int y, int x)
    {
        int mapTyp = this.getMapTyp(y, x);
        int result;
        if (mapTyp == -1)
        {
            result = int.MaxValue;
        }
        else
        {
            switch (mapTyp)
            {
                case 4:
                case 5:
                case 6:
                case 0:
                {
                    result = int.MaxValue;
                    break;
                }
                default:
                {
                    if (mapTyp == 2 || mapTyp == 1)
                    {
                        result = 0;
                    }
                    else if (mapTyp == 3)
                    {
                        result = 2;
                    }
                    else if (mapTyp < 19)
                    {
                        result = this.pow_2(mapTyp - 7) * 2;
                    }
                    else
                    {
                        result = this.pow_2(mapTyp - 19) * 2;
                    }
                    break;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Angle between the axes of two masks, 0..2 in 45-degree steps; axes 0 and 3 are 1 apart.
    /// </summary>
    public int getAngle(int pa, int pb)
    {
        int dirA = this.getDirection(pa);
        int dirB = this.getDirection(pb);
        int diff = this.abs(dirA - dirB);
        int result;
        if (diff < 2)
        {
            result = diff;
        }
        else
        {
            result = 4 - diff;
        }
        return result;
    }
    
    public int getClrR(int c)
    {
        return this.getByteFromInt(c, 2);
    }
    
    public int getClrG(int c)
    {
        return this.getByteFromInt(c, 1);
    }
    
    public int getClrB(int c)
    {
        return this.getByteFromInt(c, 0);
    }
    
    /// <summary>
    /// Half-hour slot of the day, 0..47, at clock + ms; 9:45 is minute 585, which is slot 19.
    /// </summary>
    public int getDiaTime(int ms)
    {
        return (int)((this.m_la[0] + ms) / 1000L / 60L / 30L % 48L);
    }
    
    /// <summary>
    /// Rounds the Math.atan2 value of the offset (x - v, y - w) to the nearest multiple of 512 and
    /// folds 8 back to 0, giving a direction 0..7. Callers pass either tile or pixel coordinates;
    /// only the difference matters.
    /// </summary>
    public int getDirection(int y, int x, int w, int v)
    {
        int octant = (Math.atan2(x - v, y - w) + 256) / 512;
        int result;
        if (octant == 8)
        {
            result = 0;
        }
        else
        {
            result = octant;
        }
        return result;
    }
    
    /// <summary>
    /// Axis 0..3 of the first straight pair present, checked in this order; a mask with none gives
    /// 0.
    /// </summary>
    public int getDirection(int p)
    {
        int result;
        if ((p & 0x11) != 0)
        {
            result = 0;
        }
        else if ((p & 0x22) != 0)
        {
            result = 1;
        }
        else if ((p & 0x44) != 0)
        {
            result = 2;
        }
        else if ((p & 0x88) != 0)
        {
            result = 3;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    
    /// <summary>
    /// States below 10 always use m_fontM. Otherwise m_sba[9] = 0 gives m_fontM, 1 gives m_fontS,
    /// and anything else gives m_fontT.
    /// </summary>
    public DJFont getDJFont()
    {
        DJFont result;
        if (this.m_sba[9] == 0 || this.m_iState < 10)
        {
            result = this.m_fontM;
        }
        else if (this.m_sba[9] == 1)
        {
            result = this.m_fontS;
        }
        else
        {
            result = this.m_fontT;
        }
        return result;
    }
    
    public int getFontSize()
    {
        return this.getDJFont().getHeight();
    }
    
    /// <summary>
    /// Whole hours since clock 0 at clock + ams, not wrapped to a day; nextFrame applies % 24
    /// itself.
    /// </summary>
    public int getHour(int ams)
    {
        return (int)((this.m_la[0] + ams) / 1000L / 60L / 60L);
    }
    
    public int getHour()
    {
        return this.getHour(0);
    }
    
    public int getLandValue(int y, int x)
    {
        return this.getLandValue(this.getMapVal(y, x));
    }
    
    /// <summary>
    /// Value 0 gives 64, 8 gives 128 and 16 gives 256. The off-map value -1 also gives 64.
    /// </summary>
    public int getLandValue(int v)
    {
        return this.pow_2_8(v) / 4;
    }
    
    /// <summary>
    /// Sums all 16 group slots, empty ones included.
    /// </summary>
    public int getTrainP(int n)
    {
        int total = 0;
        for (int i = 0; i < 16; ++i)
        {
            total += this.TrainaPaH[n * 16 + i];
            total += this.TrainaPaO[n * 16 + i];
        }
        return total;
    }
    
    /// <summary>
    /// Index of the lowest set bit among the low 8, or -1 when none is set.
    /// </summary>
    public int getVector(int d)
    {
        int result;
        if ((d & 0x1) != 0)
        {
            result = 0;
        }
        else if ((d & 0x2) != 0)
        {
            result = 1;
        }
        else if ((d & 0x4) != 0)
        {
            result = 2;
        }
        else if ((d & 0x8) != 0)
        {
            result = 3;
        }
        else if ((d & 0x10) != 0)
        {
            result = 4;
        }
        else if ((d & 0x20) != 0)
        {
            result = 5;
        }
        else if ((d & 0x40) != 0)
        {
            result = 6;
        }
        else if ((d & 0x80) != 0)
        {
            result = 7;
        }
        else
        {
            result = -1;
        }
        return result;
    }
    
    public int getVectorDiff(int v, int w)
    {
        int diff = this.abs(v - w);
        if (diff > 4)
        {
            diff = 8 - diff;
        }
        return diff;
    }
    
    public int getVectorDiffFromD(int a, int b)
    {
        return this.getVectorDiff(this.getVector(a), this.getVector(b));
    }
    
    /// <summary>
    /// Off-map reads return -1, a value these layers can also store, so a caller cannot tell the
    /// two cases apart.
    /// </summary>
    public int getMapPrm(int y, int x)
    {
        int result;
        if (y >= 0 && y < 128 && x >= 0)
        {
            if (x < 128)
            {
                result = this.m_sbaMapPrm[y * 128 + x];
                return result;
            }
        }
        result = -1;
        return result;
    }
    
    public int getMapPr2(int y, int x)
    {
        int result;
        if (y >= 0 && y < 128 && x >= 0)
        {
            if (x < 128)
            {
                result = this.m_sbaMapPr2[y * 128 + x];
                return result;
            }
        }
        result = -1;
        return result;
    }
    
    public int getMapVal(int y, int x)
    {
        int result;
        if (y >= 0 && y < 128 && x >= 0)
        {
            if (x < 128)
            {
                result = this.m_sbaMapVal[y * 128 + x];
                return result;
            }
        }
        result = -1;
        return result;
    }
    
    /// <summary>
    /// Returns the first train on the tile. Unplaced trains have a negative TrainY and never match
    /// an on-map row.
    /// </summary>
    public int getMapTrain(int y, int x)
    {
        for (int i = 0; i < 40; ++i)
        {
            if (this.TrainY[i] == y && this.TrainX[i] == x)
            {
                return i;
            }
        }
        return -1;
    }
    
    public int getMapTyp(int y, int x)
    {
        int result;
        if (y >= 0 && y < 128 && x >= 0)
        {
            if (x < 128)
            {
                result = this.m_sbaMapTyp[y * 128 + x];
                return result;
            }
        }
        result = -1;
        return result;
    }
    
    /// <summary>
    /// Returns the direction bits that neighbors would extend into tile a. Types 4 and 6 get none,
    /// as does a type 5 tile already carrying 85 (0x11 | 0x44, both axes); every other tile ORs the
    /// contributions of its four neighbors.
    /// </summary>
    public int getRoadExtends(int a)
    {
        int mapTyp = this.m_sbaMapTyp[a];
        int result;
        int mapPrm = this.m_sbaMapPrm[a];
        switch (mapTyp)
        {
            case 4:
            case 6:
            {
                result = 0;
                break;
            }
            case 5:
            {
                if (mapPrm != 85)
                {
                    result = this.getRoadExtends_main(a, -1, 0) | this.getRoadExtends_main(a, 1, 0) | this.getRoadExtends_main(a, 0, -1) | this.getRoadExtends_main(a, 0, 1);
                }
                else
                {
                    result = 0;
                }
                break;
            }
            default:
            {
                result = this.getRoadExtends_main(a, -1, 0) | this.getRoadExtends_main(a, 1, 0) | this.getRoadExtends_main(a, 0, -1) | this.getRoadExtends_main(a, 0, 1);
                break;
            }
        }
        return result;
    }
    
    /// <summary>
    /// The neighbor at offset (w, v) contributes 17 (the y axis, 0x11) or 68 (the x axis, 0x44),
    /// matching the offset's axis. It counts when it is a type 5 tile running along that axis, a
    /// type 4 tile with a station recorded, or a station whose next tile in the same direction is
    /// such a type 4 tile.
    /// </summary>
    public int getRoadExtends_main(int a, int w, int v)
    {
        int y = a / 128 + w;
        int x = a % 128 + v;
        int mapTyp = this.getMapTyp(y, x);
        int mapPrm = this.getMapPrm(y, x);
        int result;
        if (mapTyp == 5)
        {
            if ((mapPrm & 0x11) != 0 && v == 0)
            {
                result = 17;
            }
            else if ((mapPrm & 0x44) != 0 && w == 0)
            {
                result = 68;
            }
            else
            {
                result = 0;
            }
        }
        else if (mapTyp == 4 && this.getMapPr2(y, x) != -1)
        {
            if (v == 0)
            {
                result = 17;
            }
            else
            {
                result = 68;
            }
        }
        else if (mapTyp != 6)
        {
            result = 0;
        }
        else
        {
            y += w;
            x += v;
            if (this.getMapTyp(y, x) != 4)
            {
                result = 0;
            }
            else if (this.getMapPr2(y, x) == -1)
            {
                result = 0;
            }
            else if (v == 0)
            {
                result = 17;
            }
            else
            {
                result = 68;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Counts type 5 neighbors whose mask is exactly the axis across the offset: 68 above and
    /// below, 17 to the left and right.
    /// </summary>
    public int getRoadNeighbor(int y, int x)
    {
        int count = 0;
        if (this.getMapTyp(y - 1, x) == 5 && this.getMapPrm(y - 1, x) == 68)
        {
            count++;
        }
        if (this.getMapTyp(y + 1, x) == 5 && this.getMapPrm(y + 1, x) == 68)
        {
            count++;
        }
        if (this.getMapTyp(y, x - 1) == 5 && this.getMapPrm(y, x - 1) == 17)
        {
            count++;
        }
        if (this.getMapTyp(y, x + 1) == 5 && this.getMapPrm(y, x + 1) == 17)
        {
            count++;
        }
        return count;
    }
    
    /// <summary>
    /// Column step of direction d: 1 for 1..3, -1 for 5..7, and 0 for 0 and 4.
    /// </summary>
    public int getVX(int d)
    {
        int result;
        if (d != 0 && d != 4)
        {
            if (d < 4)
            {
                result = 1;
            }
            else
            {
                result = -1;
            }
        }
        else
        {
            result = 0;
        }
        return result;
    }
    
    /// <summary>
    /// Row step of direction d, with rows counting up: 1 for 7, 0 and 1; -1 for 3..5; 0 for 2 and
    /// 6. Direction 0 is therefore one row up, and direction 2 one column right.
    /// </summary>
    public int getVY(int d)
    {
        int result;
        if (d != 2 && d != 6)
        {
            if (d > 2 && d < 6)
            {
                result = -1;
            }
            else
            {
                result = 1;
            }
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Resets interface state and the money counters, then either loads save slot 1 (when the title
    /// menu is not on item 0) or builds a new game, and enters state 10. A failed load returns to
    /// the title menu in state 2. initFont must have run first, because renewBlockSize reads
    /// m_fontM.
    /// </summary>
    public void startGame(int bNet)
    {
        this.m_sba[2] = 0;
        this.m_bCmd = 0;
        this.m_bCRail = 0;
        this.m_bPointCmd = 0;
        this.m_bTrain = 0;
        this.m_iTrainC = 0;
        this.m_iTrainS = 0;
        this.m_iBeforeMonth = 0;
        this.m_iFY = -1;
        this.m_iArrow = -1;
        this.m_iCursor = 1;
        this.m_iTrainNo = -1;
        this.m_sba[8] = 1;
        this.m_sdwa[0] = 0;
        this.m_sdwa[1] = 0;
        this.m_sdwa[2] = 0;
        this.m_sdwa[3] = 0;
        this.m_sdwa[4] = 0;
        this.m_sdwa[5] = 0;
        this.m_sdwa[6] = 0;
        this.m_sdwa[7] = 0;
        this.m_sdwa[8] = 0;
        this.m_sdwa[9] = 0;
        this.m_sdwa[10] = 0;
        this.m_sdwa[11] = 0;
        if (TUWnd2.m_ia2Pos[this.m_iWndTitleMenu] != 0)
        {
            if (this.loadGame(1, bNet) == 0)
            {
                this.m_sba[2] = 0;
                this.m_iState = 2;
                TUWnd2.startCmd(this.m_iWndTitleMenu);
                this.m_bRepaint = 1;
                return;
            }
            this.setFund();
        }
        else
        {
            // A new game starts the clock, gives a fund of 100000 and a zoom divisor of 7, places
            // the cursor at screen row and column 9 with scroll offsets of -1, and puts the 3D
            // point at 480, 480.
            this.m_sba[4] = 12;
            this.m_la[0] = 7776000000L;
            this.m_la[3] = 0L;
            this.m_swa[8] = -1;
            this.m_swa[9] = -1;
            this.m_swa[1] = 7;
            this.m_swa[4] = 9;
            this.m_swa[5] = 9;
            this.m_swa[6] = 7;
            this.m_swa[7] = 7;
            this.m_swa[2] = 480;
            this.m_swa[3] = 480;
            this.setFund(100000L);
            this.m_swa[0] = 0;
            this.m_la[2] = 0L;
            this.createMap();
            // Every train, point and station slot starts free.
            for (int i = 0; i < 40; ++i)
            {
                this.TrainY[i] = -2;
            }
            for (int j = 0; j < 64; ++j)
            {
                this.PointY[j] = -1;
            }
            for (int k = 0; k < 80; ++k)
            {
                this.StationY[k] = -1;
            }
            for (int l = 0; l < 28; ++l)
            {
                // Type l takes three shades from its base-3 digits, with l / 9 reaching 3 for type
                // 27. Type 0 gets 16777215, and type 4, with shades (1, 1, 0), gets 16777215 -
                // 2236928 - 2228258 = 12312029.
                int shadeA = l % 3;
                int shadeB = l / 3 % 3;
                int shadeC = l / 9;
                this.BuyTrainClr[l] = 16777215 - shadeA * 2236928 - shadeB * 2228258 - shadeC * 8738;
            }
        }
        this.renewBlockSize(0);
        this.putDT();
        this.putBalanceName();
        this.m_iState = 10;
        TUWnd2._wm_size(this.getHeight(), this.getWidth(), this.getFontSize());
        this.m_bRepaint = 1;
        // When the clock already stands at the end value nextFrame stops at, the game is saved and
        // the rank window is shown in state 11.
        if (this.m_la[0] == 323395200000L && this.m_sba[2] == 0)
        {
            this.saveGame(1, 0);
            this.drawRank();
            this.m_iState = 11;
        }
    }
    
    /// <summary>
    /// Adds a to the zoom divisor m_swa[1], wrapping values below 1 to 7, and sets the tile size to
    /// screen * 8 / divisor / 20. The size is at least max(3, screen / 128), where screen is the
    /// shorter side, so a 240-pixel screen at divisor 7 gives 13. Returns 1 when the size changed,
    /// or when it stayed at the minimum while a &gt; 0.
    /// </summary>
    public byte renewBlockSize(int a)
    {
        int oldBlockSize = this.m_iBlockSize;
        this.m_swa[1] += (short)a;
        if (this.m_swa[1] < 1)
        {
            this.m_swa[1] = 7;
        }
        int screen = (this.getHeight() < this.getWidth()) ? this.getHeight() : this.getWidth();
        int minSize;
        if (3 > screen / 128)
        {
            minSize = 3;
        }
        else
        {
            minSize = screen / 128;
        }
        if (screen * 8 / this.m_swa[1] / 20 > minSize)
        {
            this.m_iBlockSize = screen * 8 / this.m_swa[1] / 20;
        }
        else
        {
            this.m_iBlockSize = minSize;
        }
        // Pulls the cursor row and its map tile back together until the row plus a line of text
        // fits on screen. The scroll offset is unchanged, so tile = row + scroll still holds.
        while (this.getHeight() < (((this.m_swa[4] + 1) * this.m_iBlockSize + this.m_fontM.getHeight())))
        {
            this.m_swa[4] -= 1;
            this.m_swa[6] -= 1;
        }
        while (this.getWidth() < (this.m_swa[5] + 1) * this.m_iBlockSize)
        {
            this.m_swa[5] -= 1;
            this.m_swa[7] -= 1;
        }
        byte result;
        if (oldBlockSize == this.m_iBlockSize)
        {
            if (this.m_iBlockSize != minSize || a <= 0)
            {
                result = 0;
                return result;
            }
        }
        result = 1;
        return result;
    }
    
    /// <summary>
    /// Counts down the message timer, then, unless m_sba[3] &gt; 0, advances the clock by ms in
    /// steps of at most one hour.
    /// </summary>
    public void nextFrame(int ms)
    {
        long now = Module1.timeGetTime();
        if (this.m_iMsgWait > 0)
        {
            this.m_iMsgWait--;
            if (this.m_iMsgWait == 0)
            {
                this.m_bRepaint = 1;
            }
        }
        if (ms != 0)
        {
            if (this.m_sba[3] <= 0)
            {
                do
                {
                    int step;
                    if (ms < 3600000)
                    {
                        step = ms;
                    }
                    else
                    {
                        step = 3600000;
                    }
                    // A step that crosses into a new hour is cut to end exactly on it, and
                    // renewPassenger and develop run for that hour before the trains move.
                    // Example: at 9:50 with 30 minutes to go, the step becomes 10 minutes, hour 10
                    // is processed, and the other 20 minutes follow in the next loop.
                    long hour = this.getHour(step);
                    if (this.getHour() != hour)
                    {
                        step = (int)(hour * 1000L * 60L * 60L - this.m_la[0]);
                        this.renewPassenger((int)(hour % 24L));
                        this.develop();
                    }
                    // advanceTrain reports how much time it used. The loop stops when that is less
                    // than the step asked for, leaving the rest of ms unused, or when the clock
                    // reaches the end value.
                    int advanced = this.advanceTrain(step, now);
                    this.m_la[0] = this.m_la[0] + advanced;
                    ms -= advanced;
                    if (this.m_la[0] == 323395200000L)
                    {
                        break;
                    }
                    if (advanced != step)
                    {
                        break;
                    }
                }
                while (ms > 0);
                this.putDT();
            }
        }
    }

	/// <summary>
	/// Builds a Calendar at t milliseconds and passes two of its fields to createTimeString.
	/// </summary>
	public void getTimeString(ref J_String a, long t)
	{
		Calendar calendar = Calendar.getInstance();
		calendar.setTimeInMillis(t);
		this.getTimeString_main(ref a, calendar);
	}

	public void getTimeString_main(ref J_String a, Calendar c)
	{
		this.createTimeString(ref a, c.get(1), c.get(2));
	}	

	/// <summary>
	/// Draws the screen for m_iState. It returns at once before state 2 or while m_b2IME is set.
	/// Otherwise it locks g, routes TUWnd and TUW_Text drawing through m_tug bound to g, and clears
	/// m_bRepaint and m_bPaint when finished.
	/// </summary>
	public void paint(Graphics g)
	{
		J_String a = null;
		if (this.m_iState < 2)
		{
			return;
		}
		if (MainCanvas.m_b2IME != 0)
		{
			return;
		}
		this.m_bPaint = 1;
		g.@lock();
		// The windows draw through these static links, so they must point at g before any
		// TUWnd.put.
		this.m_tug.m_g = g;
		TUW_Text.m_tug = this.m_tug;
		TUWnd.m_tug = TUW_Text.m_tug;
		this.m_tug.setFont(this.getDJFont());
		switch (this.m_iState)
		{
		case 2:
			TUWnd.put(this.m_iWndTitleBG);
			TUWnd.put(this.m_iWndTitleMenu);
			break;
		case 3:
			TUWnd.put(this.m_iWndTitleBG);
			TUWnd.put(this.m_iWndTitleSonotaA);
			break;
		case 4:
			TUWnd.put(this.m_iWndTitleBG);
			TUWnd.setString(this.m_iWndTitleLogin, 4, new J_String(this.LoginID));
			this.toAsterString(ref a, this.LoginPass);
			TUWnd.setString(this.m_iWndTitleLogin, 5, a);
			TUWnd.put(this.m_iWndTitleLogin);
			TUWnd.setY(this.m_iWndYesNo, this.getHeight() * 3 / 5);
			TUWnd.put(this.m_iWndYesNo);
			if (this.m_iMsgWait != 0)
			{
				TUWnd.put(this.m_iWndMsg);
			}
			break;
		case 5:
			TUWnd.put(this.m_iWndTitleBG);
			TUWnd.put(this.m_iWndTitleLogin);
			TUWnd.put(this.m_iWndMsg);
			break;
		case 6:
			TUWnd.put(this.m_iWndTitleBG);
			TUWnd.put(this.m_iWndTitleSonotaB);
			break;
		case 7:
		case 8:
			TUWnd.put(this.m_iWndMsg);
			break;
		case 9:
			this.m_tug.setColor(0);
			g.fillRect(0, 0, this.getWidth(), this.getHeight());
			break;
		case 10:
			// The map is redrawn unless a command or dia window is open and a repaint was
			// requested; in that case only the overlays are drawn again.
			if ((this.m_bCmd == 0 && this.m_bPointDia == 0 && this.m_bStationDia == 0) || this.m_bRepaint == 0)
			{
				this.putMap(g);
			}
			TUWnd.put(this.m_iWndDate);
			TUWnd.put(this.m_iWndTime);
			if (this.m_sba[5] != 0)
			{
				// The fund window's height in lines is m_sba[5] & 3, except that 4 means 1 line.
				// Each line takes fontSize * 13 / 6, which is 26 pixels with a 12-pixel font.
				int lines = this.m_sba[5] & 3;
				if (4 == this.m_sba[5])
				{
					lines = 1;
				}
				TUWnd.m_iaY[this.m_iWndFund] = this.getHeight() - this.getFontSize() * 13 / 6 * lines;
				TUWnd.put(this.m_iWndFund);
			}
			if (this.m_bCmd != 0)
			{
				TUWnd.put(this.m_iWndCmd);
				if (this.m_bCRail != 0)
				{
					TUWnd.put(this.m_iWndCRail);
				}
				if (this.m_bCTrain != 0)
				{
					TUWnd.put(this.m_iWndCTrain);
				}
				if (this.m_bCStation != 0)
				{
					TUWnd.put(this.m_iWndCStation);
				}
				if (this.m_bCTochi != 0)
				{
					TUWnd.put(this.m_iWndCTochi);
				}
				if (this.m_bCFunc != 0)
				{
					TUWnd.put(this.m_iWndCFunc);
				}
				if (this.m_bCFCBalance != 0)
				{
					TUWnd.put(this.m_iWndCFCBalance);
				}
				if (this.m_bCFCFont != 0)
				{
					TUWnd.put(this.m_iWndCFCFont);
				}
			}
			if (this.m_bCTrain != 0)
			{
				TUWnd.put(this.m_iWndCTrain);
			}
			// The tile cursor and the rail plan are exclusive: the plan shows only while the
			// cursor is hidden.
			if (this.m_iCursor != 0)
			{
				this.putCursor(g);
			}
			else if (this.m_iFY != -1)
			{
				this.putPlan();
			}
			if (this.m_bTrain != 0)
			{
				TUWnd.put(this.m_iWndTrainList);
			}
			if (this.m_iArrow != -1)
			{
				this.drawArrow();
			}
			if (this.m_bPointDia != 0)
			{
				this.putPointDia();
			}
			if (this.m_bStationDia != 0)
			{
				this.putStationDia();
			}
			if (this.m_bTrainCmd != 0)
			{
				TUWnd.put(this.m_iWndTrainCmd);
			}
			if (this.m_iTrainNo != -1)
			{
				this.putTrainState();
				TUWnd.put(this.m_iWndTrainState);
			}
			if (this.m_bBuyTrain != 0)
			{
				this.putBuyTrain();
				TUWnd.put(this.m_iWndBuyTrain);
			}
			if (this.m_iMsgWait != 0)
			{
				TUWnd.put(this.m_iWndMsg);
			}
			if (this.m_bYesNo != 0)
			{
				TUWnd.setY(this.m_iWndYesNo, this.getHeight() * 3 / 5);
				TUWnd.put(this.m_iWndYesNo);
			}
			break;
		case 11:
			this.putMap(g);
			TUWnd.put(this.m_iWndDate);
			TUWnd.put(this.m_iWndTime);
			TUWnd.put(this.m_iWndRank);
			// The yes/no window is offered only when fund plus assets exceed m_la[4].
			if (this.m_la[4] < this.m_la[1] + this.m_la[3])
			{
				TUWnd.setY(this.m_iWndYesNo, this.getHeight() / 2 + this.m_fontM.getHeight() * 6 / 2);
				TUWnd.put(this.m_iWndYesNo);
			}
			break;
		case 12:
			TUWnd.put(this.m_iWndEntryMain);
			TUWnd.put(this.m_iWndEntryCmd);
			break;
		case 13:
			this.putMap(g);
			TUWnd.put(this.m_iWndDate);
			TUWnd.put(this.m_iWndTime);
			TUWnd.put(this.m_iWndRank);
			break;
		case 14:
			TUWnd.put(this.m_iWndRankResultMain);
			TUWnd.put(this.m_iWndRankResultCmd);
			break;
		}
		g.unlock(1);
		this.m_bRepaint = 0;
		this.m_bPaint = 0;
	}

	/// <summary>
	/// Walks the inclusive rectangle of screen rows y..w and columns x..v in whichever direction
	/// each runs, outlining and pricing tiles into m_sqwCost. With s &gt;= -1 it prices the tiles
	/// isBuyLand accepts, and for s &gt;= 0 it also sets them to type s. With s &lt; -1 it prices
	/// only type 0 tiles, and for s == -3 it turns them into type 1.
	/// </summary>
	public void selectRegion(int y, int x, int w, int v, int s)
	{
		this.m_sqwCost = 0L;
		this.m_tug.setColor(6710886);
		int row = y;
		for (;;)
		{
			int col = x;
			for (;;)
			{
				int mapY = row + this.m_swa[8];
				int mapX = col + this.m_swa[9];
				if (s >= -1)
				{
					if (this.isBuyLand(mapY, mapX) != 0)
					{
						this.m_tug.m_g.drawRect(col * this.m_iBlockSize, this.getHeight() - (row + 1) * this.m_iBlockSize, this.m_iBlockSize, this.m_iBlockSize);
						this.m_sqwCost += this.getLandValue(row + this.m_swa[8], col + this.m_swa[9]);
						int mapTyp = this.getMapTyp(mapY, mapX);
						// Clearing costs come on top of land value: 100 for type 3, and 2^level *
						// (level + 2) * 200 for buildings. Type 9 (level 2) adds 4 * 4 * 200 =
						// 3200.
						if (mapTyp == 3)
						{
							this.m_sqwCost += 100L;
						}
						if (mapTyp >= 7 && mapTyp <= 18)
						{
							this.m_sqwCost += this.pow_2(mapTyp - 7) * ((mapTyp + 2 - 7) * 200);
						}
						if (mapTyp >= 19 && mapTyp <= 30)
						{
							this.m_sqwCost += this.pow_2(mapTyp - 19) * ((mapTyp + 2 - 19) * 200);
						}
						if (s >= 0)
						{
							this.setMapTyp(mapY, mapX, s);
						}
					}
				}
				else if (this.getMapTyp(mapY, mapX) == 0)
				{
					this.m_tug.m_g.drawRect(col * this.m_iBlockSize, this.getHeight() - (row + 1) * this.m_iBlockSize, this.m_iBlockSize, this.m_iBlockSize);
					this.m_sqwCost += this.getLandValue(row + this.m_swa[8], col + this.m_swa[9]);
					if (s == -3)
					{
						this.setMapTyp(mapY, mapX, 1);
					}
				}
				// The end test comes before the step, so a single column (x == v), where getSign
				// gives 0, still ends.
				if (col == v)
				{
					break;
				}
				col += this.getSign(v - x);
			}
			if (row == w)
			{
				break;
			}
			row += this.getSign(w - y);
		}
	}

    /// <summary>
    /// Types 0, 4 and 6 cannot be bought; every other value counts as buyable, including -1 for
    /// off-map.
    /// </summary>
    public byte isBuyLand(int y, int x)
    {
        int mapTyp = this.getMapTyp(y, x);
        byte result;
        if (mapTyp == 0)
        {
            result = 0;
        }
        else if (mapTyp == 4)
        {
            result = 0;
        }
        else if (mapTyp == 6)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return result;
    }
    
    /// <summary>
    /// Renders the whole map into the 3D buffer: the sea, 256 ground pieces, one building per
    /// building tile, one platform per station, each placed train, and the cursor unless
    /// m_bTrainLock is set. Tiles are 64 units square, and objects sit at tile * 64 + 32, the
    /// tile's center.
    /// </summary>
    public void putMap3D()
    {
        Graphics3D g = this.m_tug.m_g3;
        Module1.wglMakeCurrent(this.m_gl.m_hDC, Module1.g_hRC);
        // 16384 | 256 are the OpenGL color and depth buffer bits.
        Module1.glClear(16384u | 256u);
        Module1.glLoadIdentity();
        int viewWidth;
        int viewHeight;
        // The parallel view spans m_swa[1] * 128 units along the shorter screen side (896 at
        // divisor 7) and scales the other side by the aspect ratio.
        if (this.getWidth() < this.getHeight())
        {
            viewWidth = this.m_swa[1] * 128;
            viewHeight = this.m_swa[1] * 128 * this.getHeight() / this.getWidth();
        }
        else
        {
            viewWidth = this.m_swa[1] * 128 * this.getWidth() / this.getHeight();
            viewHeight = this.m_swa[1] * 128;
        }
        g.setParallelView(viewWidth, viewHeight);
        // The camera sits 1000 units back on both axes and 900 up from the 3D point, looking at it
        // with +z up; m_swa[3] is x and m_swa[2] is y.
        Vector3D eye = new Vector3D(this.m_swa[3] - 1000, this.m_swa[2] - 1000, 900f);
        Vector3D target = new Vector3D(this.m_swa[3], this.m_swa[2], 0f);
        Vector3D up = new Vector3D(0f, 0f, 1f);
        this.m_trans.lookAt(eye, target, up);
        g.setTransform(this.m_trans);
        Light light = new Light();
        light.setMode(128);
        light.setColor(16777215);
        light.setIntensity(4f);
        g.addLight(light, null);
        // timeOfDay becomes noon minus the time within the day, and daylight is 9 hours minus its
        // size. The sun is added only while daylight exceeds one hour, from 04:00 to 20:00. At
        // noon its intensity is 0.82 - 1/11, about 0.73, falling toward 0 at the ends, and its
        // direction swings with the hour.
        int timeOfDay = (int)(this.m_la[0] % 86400000L);
        timeOfDay = 43200000 - timeOfDay;
        int daylight = 32400000 - this.abs(timeOfDay);
        if (daylight > 3600000)
        {
            Light sun = new Light();
            sun.setMode(129);
            sun.setColor(16777215);
            sun.setIntensity((float)(0.82f - 32400000.0 / (float)daylight / 11.0));
            sun.setVector(new Vector3D((float)(-(float)timeOfDay / 1000.0 / 60.0 / 60.0), 2f, -3f));
            g.addLight(sun, null);
        }
        g.renderObject3D(this.m_prSea, null);
        for (int i = 0; i < 16; i += 1)
        {
            for (int j = 0; j < 16; ++j)
            {
                // i * 128 / 8 is i * 16, so 16 rows of 16 ground pieces cover indices 0..255.
                int k = i * 128 / 8 + j;
                g.renderObject3D(this.m_praGround[k], null);
            }
        }
        for (int l = 0; l < 128; l += 1)
        {
            for (int m = 0; m < 128; ++m)
            {
                int mapTyp = this.getMapTyp(l, m);
                if (mapTyp >= 7 && mapTyp <= 30)
                {
                    Transform transform = new Transform();
                    transform.translate(m * 64 + 32, l * 64 + 32, 0f);
                    g.renderObject3D(this.m_graBuilding[mapTyp - 7], transform);
                }
            }
        }
        for (int n = 0; n < 80; ++n)
        {
            if (this.StationY[n] >= 0)
            {
                Transform transform = new Transform();
                transform.translate(this.StationX[n] * 64 + 32, this.StationY[n] * 64 + 32, 0f);
                g.renderObject3D(this.m_prPlatform, transform);
            }
        }
        for (int train = 0; train < 40; ++train)
        {
            if (this.TrainY[train] >= 0)
            {
                // All trains share m_prTrain, so its color is set before each one is rendered. The
                // rotation of -TrainV * 45 turns it to its direction.
                this.setPrimitiveTrainClr(this.TrainClr[train]);
                Transform transform = new Transform();
                transform.translate(this.TrainX[train] * 64 + 32, this.TrainY[train] * 64 + 32, 0f);
                transform.rotate(0f, 0f, 1f, -this.TrainV[train] * 45);
                g.renderObject3D(this.m_prTrain, transform);
            }
        }
        if (this.m_bTrainLock == 0)
        {
            this.set3dCursor();
            g.renderObject3D(this.m_prCursorP, null);
            g.renderObject3D(this.m_prCursorW, null);
        }
        g.flushBuffer();
    }
    
    /// <summary>
    /// Writes the pointer triangle, running from the 3D point on the ground up to two corners 120
    /// units high. It then writes the tile frame as 24 endpoints forming 12 segments: three nested
    /// squares at z = 1 that run from -7, -4 and -1 to 70, 67 and 64 around the cursor tile. The
    /// primitives must have room for 9 and 72 values.
    /// </summary>
    public void set3dCursor()
    {
        int[] vertexArray = this.m_prCursorP.getVertexArray();
        vertexArray[0] = this.m_swa[3];
        vertexArray[1] = this.m_swa[2];
        vertexArray[2] = 0;
        vertexArray[3] = this.m_swa[3] + 20;
        vertexArray[4] = this.m_swa[2] - 20;
        vertexArray[5] = 120;
        vertexArray[6] = this.m_swa[3] - 20;
        vertexArray[7] = this.m_swa[2] + 20;
        vertexArray[8] = 120;
        int cursorY = this.m_swa[6] * 64;
        int cursorX = this.m_swa[7] * 64;
        vertexArray = this.m_prCursorW.getVertexArray();
        vertexArray[0] = cursorX - 7;
        vertexArray[1] = cursorY - 7;
        vertexArray[2] = 1;
        vertexArray[3] = cursorX + 70;
        vertexArray[4] = cursorY - 7;
        vertexArray[5] = 1;
        vertexArray[6] = cursorX + 70;
        vertexArray[7] = cursorY - 7;
        vertexArray[8] = 1;
        vertexArray[9] = cursorX + 70;
        vertexArray[10] = cursorY + 70;
        vertexArray[11] = 1;
        vertexArray[12] = cursorX + 70;
        vertexArray[13] = cursorY + 70;
        vertexArray[14] = 1;
        vertexArray[15] = cursorX - 7;
        vertexArray[16] = cursorY + 70;
        vertexArray[17] = 1;
        vertexArray[18] = cursorX - 7;
        vertexArray[19] = cursorY + 70;
        vertexArray[20] = 1;
        vertexArray[21] = cursorX - 7;
        vertexArray[22] = cursorY - 7;
        vertexArray[23] = 1;
        vertexArray[24] = cursorX - 4;
        vertexArray[25] = cursorY - 4;
        vertexArray[26] = 1;
        vertexArray[27] = cursorX + 67;
        vertexArray[28] = cursorY - 4;
        vertexArray[29] = 1;
        vertexArray[30] = cursorX + 67;
        vertexArray[31] = cursorY - 4;
        vertexArray[32] = 1;
        vertexArray[33] = cursorX + 67;
        vertexArray[34] = cursorY + 67;
        vertexArray[35] = 1;
        vertexArray[36] = cursorX + 67;
        vertexArray[37] = cursorY + 67;
        vertexArray[38] = 1;
        vertexArray[39] = cursorX - 4;
        vertexArray[40] = cursorY + 67;
        vertexArray[41] = 1;
        vertexArray[42] = cursorX - 4;
        vertexArray[43] = cursorY + 67;
        vertexArray[44] = 1;
        vertexArray[45] = cursorX - 4;
        vertexArray[46] = cursorY - 4;
        vertexArray[47] = 1;
        vertexArray[48] = cursorX - 1;
        vertexArray[49] = cursorY - 1;
        vertexArray[50] = 1;
        vertexArray[51] = cursorX + 64;
        vertexArray[52] = cursorY - 1;
        vertexArray[53] = 1;
        vertexArray[54] = cursorX + 64;
        vertexArray[55] = cursorY - 1;
        vertexArray[56] = 1;
        vertexArray[57] = cursorX + 64;
        vertexArray[58] = cursorY + 64;
        vertexArray[59] = 1;
        vertexArray[60] = cursorX + 64;
        vertexArray[61] = cursorY + 64;
        vertexArray[62] = 1;
        vertexArray[63] = cursorX - 1;
        vertexArray[64] = cursorY + 64;
        vertexArray[65] = 1;
        vertexArray[66] = cursorX - 1;
        vertexArray[67] = cursorY + 64;
        vertexArray[68] = 1;
        vertexArray[69] = cursorX - 1;
        vertexArray[70] = cursorY - 1;
        vertexArray[71] = 1;
    }
    
    public unsafe void putMsg(sbyte* s, int t)
    {
        this.putMsg(new J_String(s), t);
    }
    
    /// <summary>
    /// Copies s into the message window's text and shows it for t nextFrame calls.
    /// </summary>
    public void putMsg(J_String s, int t)
    {
        TUWnd.setString(this.m_iWndMsg, 0, new J_String(s));
        this.m_iMsgWait = t;
    }
    
    /// <summary>
    /// Previews the rail plan by converting the cursor and the start tile to pixel positions with
    /// the same offsets. It passes the direction between them to extendRail with 0, the preview
    /// flag.
    /// </summary>
    public void putPlan()
    {
        int cursorY = this.m_swa[4] * this.m_iBlockSize + this.m_fontM.getHeight();
        int cursorX = this.m_swa[5] * this.m_iBlockSize;
        int startRow = this.m_iFY - this.m_swa[8];
        int startCol = this.m_iFX - this.m_swa[9];
        int startY = startRow * this.m_iBlockSize + this.m_fontM.getHeight();
        int startX = startCol * this.m_iBlockSize;
        this.extendRail(this.getDirection(cursorY, cursorX, startY, startX), 0);
    }
    
    /// <summary>
    /// Draws a grid 48 units wide and 5 high, placed 7 and 4 units into the dia window: two
    /// horizontal lines plus a vertical line every 4 units, 13 in all.
    /// </summary>
    public void putDiaGraduation()
    {
        int top = TUWnd.m_iaY[this.m_iWndDia] + this.m_iDiaSize * 7;
        int left = TUWnd.m_iaX[this.m_iWndDia] + this.m_iDiaSize * 4;
        this.m_tug.setColor(16777215);
        for (int j = 0; j <= this.m_iDiaSize * 5; j += this.m_iDiaSize * 5)
        {
            this.m_tug.m_g.drawLine(left, top + j, left + this.m_iDiaSize * 48, top + j);
        }
        for (int k = 0; k <= this.m_iDiaSize * 48; k += this.m_iDiaSize * 4)
        {
            this.m_tug.m_g.drawLine(left + k, top, left + k, top + this.m_iDiaSize * 5);
        }
    }
    
    public void putDiaMain()
    {
        TUWnd.put(this.m_iWndDia);
        this.putDiaGraduation();
    }
    
    /// <summary>
    /// The point's 6 packed bytes expand to 48 entries, so putDiaData gets one entry per slot, as
    /// StationDD already stores. The cursor must be on a recorded point, since -1 would index
    /// before the start of the array.
    /// </summary>
    public void putPointDia()
    {
        this.putDiaMain();
        this.putDiaData(this.toASBFromABit(this.PointDD, this.searchPointIndex() * 6, 6), 0);
        if (this.m_bPointCmd != 0)
        {
            TUWnd.put(this.m_iWndPointCmd);
        }
    }
    
    public void putStationDia()
    {
        this.putDiaMain();
        this.putDiaData(this.StationDD, this.searchStationIndex() * 48);
        this.putStationState();
        if (this.m_bStationCmd != 0)
        {
            TUWnd.put(this.m_iWndStationCmd);
            TUWnd.put(this.m_iWndStationState);
        }
    }

    /// <summary>
    /// Draws one half-tile spoke from the tile center for each direction bit in t; bit 0 points up
    /// the screen and bit 2 points right. A tile with a single bit also gets a 5 by 5 square in
    /// color 0 at its center.
    /// </summary>
    public void putRail(int y, int x, int t, int c)
    {
        int half = this.m_iBlockSize / 2;
        int centerY = this.getHeight() - (y * this.m_iBlockSize + half);
        int centerX = x * this.m_iBlockSize + half;
        if ((t & 0x1) != 0)
        {
            this.putRail_main(centerY, centerX, -half, 0, c);
        }
        if ((t & 0x2) != 0)
        {
            this.putRail_main(centerY, centerX, -half, half, c);
        }
        if ((t & 0x4) != 0)
        {
            this.putRail_main(centerY, centerX, 0, half, c);
        }
        if ((t & 0x8) != 0)
        {
            this.putRail_main(centerY, centerX, half, half, c);
        }
        if ((t & 0x10) != 0)
        {
            this.putRail_main(centerY, centerX, half, 0, c);
        }
        if ((t & 0x20) != 0)
        {
            this.putRail_main(centerY, centerX, half, -half, c);
        }
        if ((t & 0x40) != 0)
        {
            this.putRail_main(centerY, centerX, 0, -half, c);
        }
        if ((t & 0x80) != 0)
        {
            this.putRail_main(centerY, centerX, -half, -half, c);
        }
        if (this.countBitByte(t) == 1)
        {
            this.m_tug.setColor(0);
            this.m_tug.m_g.fillRect(centerX - 2, centerY - 2, 5, 5);
        }
    }

    /// <summary>
    /// Draws the spoke as two lines in color 0, one pixel to either side across the spoke's
    /// direction, then the colored center line on top.
    /// </summary>
    public void putRail_main(int y, int x, int w, int v, int c)
    {
        int offsetY1 = 0;
        int offsetX1 = 0;
        int offsetY2 = 0;
        int offsetX2 = 0;
        if (v == 0)
        {
            offsetX1 = -1;
            offsetX2 = 1;
        }
        else if (w == 0)
        {
            offsetY1 = -1;
            offsetY2 = 1;
        }
        else if (v * w > 0)
        {
            offsetY1 = 1;
            offsetX2 = 1;
        }
        else
        {
            offsetY1 = -1;
            offsetX2 = 1;
        }
        this.m_tug.setColor(0);
        this.m_tug.m_g.drawLine(x + offsetX1, y + offsetY1, x + v + offsetX1, y + w + offsetY1);
        this.m_tug.m_g.drawLine(x + offsetX2, y + offsetY2, x + v + offsetX2, y + w + offsetY2);
        this.m_tug.setColor(c);
        this.m_tug.m_g.drawLine(x, y, x + v, y + w);
    }
    
    /// <summary>
    /// Fills the whole array in order, so reads must follow the same array order and lengths as the
    /// writeDOS calls that saved the data.
    /// </summary>
    public void readDIS(DataInputStream dis, int[] v)
    {
        for (int i = 0; i < v.Length; ++i)
        {
            v[i] = dis.readInt();
        }
    }
    
    public void readDIS(DataInputStream dis, short[] v)
    {
        for (int i = 0; i < v.Length; ++i)
        {
            v[i] = dis.readShort();
        }
    }
    
    public void readDIS(DataInputStream dis, long[] v)
    {
        for (int i = 0; i < v.Length; ++i)
        {
            v[i] = dis.readLong();
        }
    }
    
    /// <summary>
    /// Clears the cursor tile. For each of its direction bits, the neighbor in that direction loses
    /// its opposite bit (i + 4 mod 8), and a neighbor left with no bits becomes type 0. The tile
    /// itself becomes type 0, at a cost of 100.
    /// </summary>
    public void removeRail()
    {
        int mapPrm = this.getMapPrm(this.m_swa[6], this.m_swa[7]);
        if ((mapPrm & 0x1) != 0)
        {
            // Bit 0x01 points to row + 1, whose link back is bit 0x10. removeRail_main toggles
            // that bit with XOR, so the neighbor must have it set.
            this.removeRail_main(16, 1, 0);
        }
        if ((mapPrm & 0x2) != 0)
        {
            this.removeRail_main(32, 1, 1);
        }
        if ((mapPrm & 0x4) != 0)
        {
            this.removeRail_main(64, 0, 1);
        }
        if ((mapPrm & 0x8) != 0)
        {
            this.removeRail_main(128, -1, 1);
        }
        if ((mapPrm & 0x10) != 0)
        {
            this.removeRail_main(1, -1, 0);
        }
        if ((mapPrm & 0x20) != 0)
        {
            this.removeRail_main(2, -1, -1);
        }
        if ((mapPrm & 0x40) != 0)
        {
            this.removeRail_main(4, 0, -1);
        }
        if ((mapPrm & 0x80) != 0)
        {
            this.removeRail_main(8, 1, -1);
        }
        this.setMapTyp(this.m_swa[6], this.m_swa[7], 0);
        this.addFund(-100L);
        // A tile with three bits is a branch point, so its point slot is freed; searchPointIndex
        // must find it.
        if (this.countBitByte(mapPrm) == 3)
        {
            this.PointY[this.searchPointIndex()] = -1;
        }
    }
    
    public void removeRail_main(int p, int w, int v)
    {
        int y = this.m_swa[6] + w;
        int x = this.m_swa[7] + v;
        this.setMapPrm(y, x, this.getMapPrm(y, x) ^ p);
        if (this.getMapPrm(y, x) == 0)
        {
            this.setMapTyp(y, x, 0);
        }
    }
    
    /// <summary>
    /// Frees the station slot under the cursor, turns the tile into type 0, and costs 1000.
    /// </summary>
    public void removeStation()
    {
        this.StationY[this.searchStationIndex()] = -1;
        this.setMapTyp(this.m_swa[6], this.m_swa[7], 0);
        this.addFund(-1000L);
    }

    /// <summary>
    /// Runs every game hour with the hour nt and touches only building tiles.
    /// </summary>
    public void renewPassenger(int nt)
    {
        for (int i = 0; i < 128; ++i)
        {
            for (int j = 0; j < 128; ++j)
            {
                int mapTyp = this.getMapTyp(i, j);
                int level = -1;
                if (mapTyp >= 7 && mapTyp <= 18)
                {
                    level = mapTyp - 7;
                }
                if (mapTyp >= 19 && mapTyp <= 30)
                {
                    level = mapTyp - 19;
                }
                if (level != -1)
                {
                    // The load decays by an eighth plus 8 and is clamped at 0; for example, 40
                    // falls to 27.
                    this.addMapPr2(i, j, -this.getMapPr2(i, j) / 8 - 8);
                    if (this.getMapPr2(i, j) < 0)
                    {
                        this.setMapPr2(i, j, 0);
                    }
                    // A positive first parameter decays the same way.
                    if (this.getMapPrm(i, j) > 0)
                    {
                        this.addMapPrm(i, j, -(this.getMapPrm(i, j) / 8) - 8);
                        if (this.getMapPrm(i, j) < 0)
                        {
                            this.setMapPrm(i, j, 0);
                        }
                    }
                    else if (nt == 0)
                    {
                        // At hour 0, a zero or negative parameter instead risks demolition to type
                        // 1 with chance -prm / 3000. It then drops by 1 toward -7 for homes or -19
                        // for offices, since mapTyp - level is 7 or 19.
                        if (this.RND_get(3000) < -this.getMapPrm(i, j))
                        {
                            this.setMapTyp(i, j, 1);
                        }
                        if (this.getMapPrm(i, j) > -(mapTyp - level))
                        {
                            this.addMapPrm(i, j, -1);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Boards riders onto train n from around the station beside it, into the first empty group
    /// slot; with all 16 slots used nothing happens. searchStopStation must find a station.
    /// </summary>
    public void takeTrain(int n, int sms)
    {
        int total = 0;
        int slot;
        for (slot = 0; slot < 16; ++slot)
        {
            int count = this.TrainaPaO[n * 16 + slot] + this.TrainaPaH[n * 16 + slot];
            if (count == 0)
            {
                break;
            }
            total += count;
        }
        if (slot != 16)
        {
            int index = n * 16 + slot;
            int station = this.searchStopStation(n);
            int stationY = this.StationY[station];
            int stationX = this.StationX[station];
            this.TrainaSS[index] = (sbyte)station;
            int office = 0;
            int home = 0;
            int k;
            // Rings of Manhattan radius 1..15 around the station are scanned as in
            // trainGetOff_main, taking type 0 and then type 1 riders from each tile. Amounts are
            // summed in sixteenths and shifted right by 4 when stored. The scan stops once the
            // train would reach 250 riders across all its groups.
            for (int j = 1; j < 16; j++)
            {
                for (k = -j; k <= j; k++)
                {
                    int x = this.abs(k) - j;
                    int got = this.takeTrain_main(stationY + k, stationX + x, j, sms, 0);
                    home += got;
                    if (total + (office + home + got >> 4) >= 250)
                    {
                        break;
                    }
                    got = this.takeTrain_main(stationY + k, stationX + x, j, sms, 1);
                    office += got;
                    if (total + (office + home + got >> 4) >= 250)
                    {
                        break;
                    }
                    if (x != 0)
                    {
                        got = this.takeTrain_main(stationY + k, stationX - x, j, sms, 0);
                        home += got;
                        if (total + (office + home + got >> 4) >= 250)
                        {
                            break;
                        }
                        got = this.takeTrain_main(stationY + k, stationX - x, j, sms, 1);
                        office += got;
                        if (total + (office + home + got >> 4) >= 250)
                        {
                            break;
                        }
                    }
                }
                // A break above, at 250 riders, ends the outer rings too.
                if (k <= j)
                {
                    break;
                }
            }
            this.TrainaPaH[index] = (short)(home >> 4);
            this.TrainaPaO[index] = (short)(office >> 4);
        }
    }
    
    /// <summary>
    /// Writes the elements in order, and readDIS must read the same arrays in the same order. The
    /// sbyte overload writes raw bytes in one call.
    /// </summary>
    public void writeDOS(DataOutputStream dos, long[] dt)
    {
        for (int i = 0; i < dt.Length; ++i)
        {
            dos.writeLong(dt[i]);
        }
    }
    
    public void writeDOS(DataOutputStream dos, int[] dt)
    {
        for (int i = 0; i < dt.Length; ++i)
        {
            dos.writeInt(dt[i]);
        }
    }
    
    public void writeDOS(DataOutputStream dos, short[] dt)
    {
        for (int i = 0; i < dt.Length; ++i)
        {
            dos.writeShort(dt[i]);
        }
    }
    
    public void writeDOS(DataOutputStream dos, sbyte[] dt)
    {
        dos.write(dt, 0, dt.Length);
    }
    
    /// <summary>
    /// Linear search over all 64 slots; the parameterless overload looks at the cursor tile.
    /// </summary>
    public int searchPointIndex(int y, int x)
    {
        for (int i = 0; i < 64; ++i)
        {
            if (this.PointY[i] == y && this.PointX[i] == x)
            {
                return i;
            }
        }
        return -1;
    }
    
    public int searchPointIndex()
    {
        return this.searchPointIndex(this.m_swa[4] + this.m_swa[8], this.m_swa[5] + this.m_swa[9]);
    }
    
    public int searchStationIndex(int y, int x)
    {
        for (int i = 0; i < 80; ++i)
        {
            if (this.StationY[i] == y && this.StationX[i] == x)
            {
                return i;
            }
        }
        return -1;
    }
    
    public int searchStationIndex()
    {
        return this.searchStationIndex(this.m_swa[4] + this.m_swa[8], this.m_swa[5] + this.m_swa[9]);
    }
    
    /// <summary>
    /// For a tile with exactly two direction bits, at least one of them on the y or x axis, returns
    /// the first station found above, below, left or right, in that order; otherwise -1.
    /// </summary>
    public int searchStationNeighbor(int y, int x)
    {
        int mapPrm = this.getMapPrm(y, x);
        int result;
        if (this.countBitByte(mapPrm) != 2)
        {
            result = -1;
        }
        else if ((mapPrm & 0x11) == 0 && (mapPrm & 0x44) == 0)
        {
            result = -1;
        }
        else
        {
            int station = this.searchStationIndex(y - 1, x);
            if (station != -1)
            {
                result = station;
            }
            else
            {
                station = this.searchStationIndex(y + 1, x);
                if (station != -1)
                {
                    result = station;
                }
                else
                {
                    station = this.searchStationIndex(y, x - 1);
                    if (station != -1)
                    {
                        result = station;
                    }
                    else
                    {
                        station = this.searchStationIndex(y, x + 1);
                        if (station != -1)
                        {
                            result = station;
                        }
                        else
                        {
                            result = -1;
                        }
                    }
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Looks for a station beside the train: first on the side two steps clockwise from its
    /// direction, then on the opposite side. With direction 0 it checks column + 1 and then column
    /// - 1.
    /// </summary>
    public int searchStopStation(int n)
    {
        int side = (this.TrainV[n] + 2) & 7;
        int y = this.TrainY[n] + this.getVY(side);
        int x = this.TrainX[n] + this.getVX(side);
        int station = this.searchStationIndex(y, x);
        int result;
        if (station != -1)
        {
            result = station;
        }
        else
        {
            side = (this.TrainV[n] + 6) & 7;
            y = this.TrainY[n] + this.getVY(side);
            x = this.TrainX[n] + this.getVX(side);
            station = this.searchStationIndex(y, x);
            if (station != -1)
            {
                result = station;
            }
            else
            {
                result = -1;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Books spending (negative l) as positive amounts in m_sdwa[6..8] and income in m_sdwa[0..2],
    /// then stores the new fund through setFund, which calls its parameterless overload.
    /// </summary>
    public void addFund(long l)
    {
        if (l < 0L)
        {
            this.m_sdwa[6] -= (int)l;
            this.m_sdwa[7] -= (int)l;
            this.m_sdwa[8] -= (int)l;
        }
        else
        {
            this.m_sdwa[0] += (int)l;
            this.m_sdwa[1] += (int)l;
            this.m_sdwa[2] += (int)l;
        }
        this.setFund(this.m_la[1] + l);
    }
    
    public void setFund(long l)
    {
        this.m_la[1] = l;
        this.setFund();
    }
    
    /// <summary>
    /// Off-map writes are ignored. Type and parameter are always written together, so the
    /// three-argument overload resets the parameter to 0, and every change also goes through
    /// setMapTyp3D.
    /// </summary>
    public void setMapTyp(int y, int x, int t, int p)
    {
        if (y < 0 || y >= 128 || x < 0 || x >= 128)
        {
            return;
        }
        this.m_sbaMapTyp[y * 128 + x] = (sbyte)t;
        this.m_sbaMapPrm[y * 128 + x] = (sbyte)p;
        this.setMapTyp3D(y, x);
    }
    
    public void setMapTyp(int y, int x, int t)
    {
        this.setMapTyp(y, x, t, 0);
    }
    
    public void addMapPrm(int y, int x, int a)
    {
        if (y < 0 || y >= 128 || x < 0 || x >= 128)
        {
            return;
        }
        this.m_sbaMapPrm[y * 128 + x] = (sbyte)(this.m_sbaMapPrm[y * 128 + x] + a);
    }
    
    public void addMapPr2(int y, int x, int a)
    {
        if (y < 0 || y >= 128 || x < 0 || x >= 128)
        {
            return;
        }
        this.m_sbaMapPr2[y * 128 + x] = (sbyte)(this.m_sbaMapPr2[y * 128 + x] + a);
    }
    
    public void setMapPrm(int y, int x, int p)
    {
        if (y < 0 || y >= 128 || x < 0 || x >= 128)
        {
            return;
        }
        this.m_sbaMapPrm[y * 128 + x] = (sbyte)p;
    }
    
    public void setMapPr2(int y, int x, int p)
    {
        if (y < 0 || y >= 128 || x < 0 || x >= 128)
        {
            return;
        }
        this.m_sbaMapPr2[y * 128 + x] = (sbyte)p;
    }
    
    public void addMapVal(int yx, int a)
    {
        this.setMapVal(yx, this.m_sbaMapVal[yx] + a);
    }
    
    /// <summary>
    /// On tile types 0, 4 and 6, the asset total moves by the change in land value; other types
    /// only store the new value. yx must be an on-map index.
    /// </summary>
    public void setMapVal(int yx, int p)
    {
        int y = yx / 128;
        int x = yx % 128;
        int mapTyp = this.getMapTyp(y, x);
        switch (mapTyp)
        {
            case 0:
            case 4:
            case 6:
            {
                this.m_la[3] -= this.getLandValue(y, x);
                this.m_la[3] += this.getLandValue(p);
                break;
            }
        }
        this.m_sbaMapVal[yx] = (sbyte)p;
    }
    
    /// <summary>
    /// Sets the first five face colors of the shared train primitive.
    /// </summary>
    public void setPrimitiveTrainClr(int c)
    {
        int[] colorArray = this.m_prTrain.getColorArray();
        colorArray[4] = c;
        colorArray[3] = c;
        colorArray[2] = c;
        colorArray[1] = c;
        colorArray[0] = c;
    }
    
    /// <summary>
    /// Leaves the 3D view. It puts the cursor at the screen center and sets the scroll so the
    /// cursor keeps the tile chosen in 3D, then shifts the scroll until that tile lies within
    /// 0..127.
    /// </summary>
    public void to2D()
    {
        if (this.m_sba[6] == 0)
        {
            return;
        }
        this.m_sba[6] = 0;
        this.m_swa[4] = (short) (this.getHeight() / this.m_iBlockSize / 2);
        this.m_swa[5] = (short) (this.getWidth() / this.m_iBlockSize / 2);
        this.m_swa[8] = (short) (this.m_swa[6] - this.m_swa[4]);
        this.m_swa[9] = (short) (this.m_swa[7] - this.m_swa[5]);
        for (;;)
        {
            this.m_swa[6] = (short) (this.m_swa[4] + this.m_swa[8]);
            if (this.m_swa[6] >= 0)
            {
                break;
            }
            this.m_swa[8] += 1;
        }
        for (;;)
        {
            this.m_swa[7] = (short) (this.m_swa[5] + this.m_swa[9]);
            if (this.m_swa[7] >= 0)
            {
                break;
            }
            this.m_swa[9] += 1;
        }
        for (;;)
        {
            this.m_swa[6] = (short) (this.m_swa[4] + this.m_swa[8]);
            if (this.m_swa[6] < 128)
            {
                break;
            }
            this.m_swa[8] -= 1;
        }
        for (;;)
        {
            this.m_swa[7] = (short) (this.m_swa[5] + this.m_swa[9]);
            if (this.m_swa[7] < 128)
            {
                break;
            }
            this.m_swa[9] -= 1;
        }
    }
    
    /// <summary>
    /// Returns the next direction after v, cyclically, whose bit is set in d. v = -1 starts the
    /// search at 0, and d = 0x11 with v = 0 gives 4. d must have a bit in 0..7, or the loop never
    /// ends.
    /// </summary>
    public int nextVector(int d, int v)
    {
        while (true)
        {
            v += 1;
            if (v == 8)
            {
                v = 0;
            }
            if ((1 << v & d) != 0)
            {
                break;
            }
        }
        return v;
    }

    /// <summary>
    /// These are static, so every MainCanvas shares them: m_iaKA holds the mask for each key slot,
    /// and m_sbaKey holds the hold counters that m_scanKey maintains.
    /// </summary>
    public static int[] m_iaKA = new int[19];
    public static sbyte[] m_sbaKey = new sbyte[19];
    public static readonly J_String m_sIME = new J_String();
    /// <summary>
    /// All drawing goes through this graphics wrapper, which paint binds to the current Graphics.
    /// </summary>
    public readonly TUGrph m_tug = new TUGrph();
}
