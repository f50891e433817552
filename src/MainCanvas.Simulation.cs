using System.IO;
using CSBridge;
using J2ME.Classes.com.nttdocomo.ui;

/// <summary>
/// Rail planning, the trains' run, the map and window contents, saving and the server.
/// </summary>
internal partial class MainCanvas
{
    /// <summary>
    /// The line from (m_iFY, m_iFX) in direction d to the cursor tile. Returns 1 when it can be
    /// built and sets m_sqwCost; s 0 draws the plan (red when it can't be built), s 1 builds it.
    /// </summary>
    public int extendRail(int d, int s)
    {
        int vy = this.getVY(d);
        int vx = this.getVX(d);
        int dy = this.abs(this.m_swa[4] + this.m_swa[8] - this.m_iFY);
        int dx = this.abs(this.m_swa[5] + this.m_swa[9] - this.m_iFX);
        int n = dy > dx ? dy : dx;
        int result = n == 0 ? 0 : 1;
        this.m_sqwCost = 0L;
        for (int pass = 0; pass < 2; ++pass)
        {
            for (int k = 0; k <= n; ++k)
            {
                int y = this.m_iFY + k * vy;
                int x = this.m_iFX + k * vx;
                int bits = (k < n ? 1 << d : 0) | (k > 0 ? 1 << ((d + 4) & 7) : 0);
                int t = this.getMapTyp(y, x);
                int old = t == 4 ? this.getMapPrm(y, x) : 0;
                int add = old | bits;
                if (pass == 0)
                {
                    if (t == 4 && (old & bits) == bits)
                    {
                        continue;
                    }
                    if (t == 4 && ((old & bits) != 0 || this.countBitByte(add) > 3 || (this.countBitByte(add) == 3 && (this.checkAddPoint(old, bits) == -1 || this.addPoint(y, x, 0) == -1))))
                    {
                        result = 0;
                    }
                    if (t < 0 || t > 4)
                    {
                        result = 0;
                    }
                    this.m_sqwCost += 100L;
                    if (t >= 1 && t <= 3)
                    {
                        this.m_sqwCost += this.getLandValue(y, x);
                    }
                    if (t == 3)
                    {
                        this.m_sqwCost += 100L;
                    }
                }
                else if (s == 0)
                {
                    this.putRail(y - this.m_swa[8], x - this.m_swa[9], bits, result != 0 ? 8421504 : 16711680);
                }
                else if (result != 0 && add != old)
                {
                    if (t >= 1 && t <= 3)
                    {
                        this.m_la[3] += this.getLandValue(y, x);
                    }
                    this.setMapTyp(y, x, 4, add);
                    if (this.countBitByte(add) == 3)
                    {
                        this.addPoint(y, x, 1);
                    }
                    this.setMapPr2(y, x, this.searchStationNeighbor(y, x));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Runs the trains for ms, event by event, and returns the ms used; it stops early once 50 ms
    /// of real time have passed since now.
    /// </summary>
    public int advanceTrain(int ms, long now)
    {
        int used = 0;
        while (used < ms)
        {
            int step = this.advanceTrain_nextCount();
            if (step > ms - used)
            {
                step = ms - used;
            }
            for (int i = 0; i < 40; ++i)
            {
                if (this.TrainY[i] >= 0 && this.TrainSP[i] < 0)
                {
                    this.TrainSP[i] += step;
                }
                else if (this.TrainY[i] >= 0)
                {
                    this.TrainC[i] += step;
                }
            }
            used += step;
            for (int j = 0; j < 40; ++j)
            {
                if (this.TrainY[j] >= 0 && this.TrainSP[j] >= 0 && this.TrainC[j] >= this.advanceTrain_timeRequired(this.TrainV[j], this.TrainTyp[j] + 3))
                {
                    this.moveTrain(j);
                }
            }
            if (Module1.timeGetTime() - now > 50)
            {
                break;
            }
        }
        return used;
    }

    /// <summary>
    /// Moves train n one tile, or turns it round where the rail does not go on. It leaves by the
    /// exit nearest its heading; at a point whose two exits both lie within 45 degrees, a set bit
    /// for the half hour takes the branch. Beside a station whose timetable says stop, riders get
    /// off and on, and it waits.
    /// </summary>
    public void moveTrain(int n)
    {
        int v = this.TrainV[n];
        int entry = (v + 4) & 7;
        int y = this.TrainY[n] + this.getVY(v);
        int x = this.TrainX[n] + this.getVX(v);
        int prm = this.getMapPrm(y, x);
        this.TrainC[n] = 0;
        this.TrainV[n] = (sbyte)entry;
        if (this.getMapTyp(y, x) != 4 || (prm & 1 << entry) == 0)
        {
            return;
        }
        this.TrainY[n] = (sbyte)y;
        this.TrainX[n] = (sbyte)x;
        int best = -1;
        int second = -1;
        for (int d = 0; d < 8; ++d)
        {
            if (d == entry || (prm & 1 << d) == 0)
            {
                continue;
            }
            if (best == -1 || this.diffVector(d, v) < this.diffVector(best, v))
            {
                second = best;
                best = d;
            }
            else
            {
                second = d;
            }
        }
        int point = this.searchPointIndex(y, x);
        if (second != -1 && this.diffVector(second, v) <= 1 && point != -1 && this.toBitFromASB(this.PointDD, point * 48 + this.getDiaTime(0)) == 1)
        {
            best = second;
        }
        if (best != -1)
        {
            this.TrainV[n] = (sbyte)best;
        }
        int st = this.searchStopStation(n);
        if (st != -1 && this.StationDD[st * 48 + this.getDiaTime(0)] > 0)
        {
            int wait = this.StationDD[st * 48 + this.getDiaTime(0)] * 60000;
            this.trainGetOff(n, st);
            this.takeTrain(n, wait);
            this.TrainSP[n] = -wait;
        }
    }

    /// <summary>
    /// Riders of kind t gathered from the building at (y, x), l rings from the station, during a
    /// stop of sms, in sixteenths. The building fills as it gives riders.
    /// </summary>
    public int takeTrain_main(int y, int x, int l, int sms, int t)
    {
        int mapTyp = this.getMapTyp(y, x);
        int kind = mapTyp >= 7 && mapTyp <= 18 ? 0 : mapTyp >= 19 && mapTyp <= 30 ? 1 : -1;
        if (kind == -1)
        {
            return 0;
        }
        int scale = this.pow_2(mapTyp - 7 - kind * 12);
        int amount = (100 - this.getMapPrm(y, x)) * scale * (16 - l) / 16;
        if (kind != t)
        {
            amount /= 16;
        }
        this.addMapPrm(y, x, amount / scale);
        return (int)((long)amount * sms / 120000L);
    }

    public static readonly int[] m_iaMapColor = { 2117824, 13152368, 11046944, 6336576, 2125856, 6336576, 9474192, 16777215 };

    /// <summary>
    /// One colour for 2D and 3D: -1 sea, 0 owned land, 1 vacant lot, 2 grass, 3 forest, 4 grass
    /// under rail, 5 road, 6 station, 7-18 houses and 19-30 offices, darker by level.
    /// </summary>
    public int getMapColor(int t)
    {
        if (t < 7)
        {
            return MainCanvas.m_iaMapColor[t + 1];
        }
        if (t < 19)
        {
            return 14721136 - (t - 7) * 657414;
        }
        return 10532080 - (t - 19) * 658440;
    }

    public void setMapTyp3D(int y, int x)
    {
        this.m_praGround[y / 8 * 16 + x / 8].getColorArray()[y % 8 * 8 + x % 8] = this.getMapColor(this.getMapTyp(y, x));
    }

    /// <summary>
    /// Screen row r counts from the bottom; the tile is (r + m_swa[8], c + m_swa[9]).
    /// </summary>
    public void putMap(Graphics g)
    {
        if (this.m_sba[6] != 0)
        {
            this.putMap3D();
            return;
        }
        int size = this.m_iBlockSize;
        for (int r = 0; r * size < this.getHeight(); ++r)
        {
            for (int c = 0; c * size < this.getWidth(); ++c)
            {
                int y = r + this.m_swa[8];
                int x = c + this.m_swa[9];
                int t = this.getMapTyp(y, x);
                int top = this.getHeight() - (r + 1) * size;
                this.m_tug.setColor(this.getMapColor(t));
                g.fillRect(c * size, top, size, size);
                if (t == 6)
                {
                    this.m_tug.setColor(0);
                    g.drawRect(c * size, top, size - 1, size - 1);
                }
                if (t == 4 || t == 5)
                {
                    this.putRail(r, c, this.getMapPrm(y, x), t == 4 ? 8413248 : 16777215);
                }
                int n = t == 4 ? this.getMapTrain(y, x) : -1;
                if (n != -1)
                {
                    this.m_tug.setColor(this.TrainClr[n]);
                    g.fillRect(c * size + size / 4, top + size / 4, size / 2, size / 2);
                }
            }
        }
    }

    /// <summary>
    /// The cursor frame (2D), the land region being chosen, and the coordinate window.
    /// </summary>
    public void putCursor(Graphics g)
    {
        int y = this.m_swa[6];
        int x = this.m_swa[7];
        if (this.m_sba[6] == 0)
        {
            int top = this.getHeight() - (this.m_swa[4] + 1) * this.m_iBlockSize;
            int left = this.m_swa[5] * this.m_iBlockSize;
            this.m_tug.setColor(16776960);
            g.drawRect(left, top, this.m_iBlockSize - 1, this.m_iBlockSize - 1);
            g.drawRect(left + 1, top + 1, this.m_iBlockSize - 3, this.m_iBlockSize - 3);
        }
        J_String cost = new J_String();
        if ((this.m_iCmdNow == 5 || this.m_iCmdNow == 6) && this.m_iFY != -1)
        {
            this.selectRegion(this.m_iFY - this.m_swa[8], this.m_iFX - this.m_swa[9], this.m_swa[4], this.m_swa[5], this.m_iCmdNow == 5 ? -1 : -2);
            cost = new J_String("Cost " + this.m_sqwCost);
        }
        TUWnd.setString(this.m_iWndCoordinate, 0, new J_String(x + "," + y));
        TUWnd.setString(this.m_iWndCoordinate, 1, new J_String("Value " + this.getLandValue(y, x)));
        TUWnd.setString(this.m_iWndCoordinate, 2, cost);
        TUWnd.put(this.m_iWndCoordinate);
    }

    /// <summary>
    /// Date and time windows; a new day, month or year restarts its income and expense totals.
    /// </summary>
    public void putDT()
    {
        J_String a = null;
        Calendar c = Calendar.getInstance();
        c.setTimeInMillis(this.m_la[0]);
        this.getTimeString_main(ref a, c);
        TUWnd.setString(this.m_iWndDate, 0, a);
        TUWnd.setString(this.m_iWndTime, 0, new J_String("Day " + c.get(5) + " " + c.get(11).ToString("00") + ":" + c.get(12).ToString("00")));
        if (c.get(5) != this.m_iBeforeDay)
        {
            System.Array.Clear(this.TrainIncomeD, 0, 40);
            this.m_sdwa[0] = this.m_sdwa[6] = 0;
        }
        if (c.get(2) != this.m_iBeforeMonth)
        {
            System.Array.Clear(this.TrainIncomeM, 0, 40);
            this.m_sdwa[1] = this.m_sdwa[7] = 0;
            System.Array.Copy(this.StationPTM, this.StationPLM, 80);
            System.Array.Clear(this.StationPTM, 0, 80);
        }
        if (c.get(1) != this.m_iBeforeYear)
        {
            System.Array.Clear(this.TrainIncomeY, 0, 40);
            this.m_sdwa[2] = this.m_sdwa[8] = 0;
        }
        this.m_iBeforeDay = c.get(5);
        this.m_iBeforeMonth = c.get(2);
        this.m_iBeforeYear = c.get(1);
        this.setFund();
    }

    /// <summary>
    /// m is 0 to 11, so 1970 and 3 give "1970/4".
    /// </summary>
    public void createTimeString(ref J_String a, int y, int m)
    {
        a = new J_String(y + "/" + (m + 1));
    }

    /// <summary>
    /// Labels of the fund window for m_sba[5]: 1 to 3 lines of funds, assets and total, or 4 for
    /// this month's balance.
    /// </summary>
    public void putBalanceName()
    {
        string[] names = this.m_sba[5] == 4 ? new string[] { "This month" } : new string[] { "Funds", "Assets", "Total" };
        int lines = this.m_sba[5] == 4 ? 1 : this.m_sba[5];
        for (int i = 0; i < 3; ++i)
        {
            TUWnd.setString(this.m_iWndFund, i * 2, new J_String(i < lines ? names[i] : ""));
        }
        this.setFund();
    }

    public void setFund()
    {
        long[] values = this.m_sba[5] == 4 ? new long[] { this.m_sdwa[1] - this.m_sdwa[7] } : new long[] { this.m_la[1], this.m_la[3], this.m_la[1] + this.m_la[3] };
        for (int i = 0; i < 3; ++i)
        {
            TUWnd.setString(this.m_iWndFund, i * 2 + 1, new J_String(i < values.Length ? values[i].ToString() : ""));
        }
    }

    public void putTrainList()
    {
        for (int i = 0; i < 8; ++i)
        {
            int n = this.m_iTrainS + i;
            string s = (n + 1) + ": ";
            if (this.TrainY[n] == -2)
            {
                s += "----";
            }
            else
            {
                s += "model " + (this.TrainTyp[n] + 1) + (this.TrainY[n] == -1 ? " depot" : " " + this.getTrainP(n) + " riders");
            }
            TUWnd.setString(this.m_iWndTrainList, i, new J_String(s));
        }
    }

    public void putTrainState()
    {
        int n = this.m_iTrainNo;
        string[] s = { "Train " + (n + 1), "Model " + (this.TrainTyp[n] + 1), "Riders " + this.getTrainP(n), "Today " + this.TrainIncomeD[n] / 100000, "Month " + this.TrainIncomeM[n] / 100000, "Year " + this.TrainIncomeY[n] / 100000 };
        this.setStrings(this.m_iWndTrainState, s);
    }

    public void putStationState()
    {
        int n = this.searchStationIndex();
        string[] s = { "Last month " + this.StationPLM[n], "This month " + this.StationPTM[n], "Homes " + this.StationPDH[n], "Offices " + this.StationPDO[n] };
        this.setStrings(this.m_iWndStationState, s);
    }

    public void setStrings(int iWnd, string[] s)
    {
        for (int i = 0; i < s.Length; ++i)
        {
            TUWnd.setString(iWnd, i, new J_String(s[i]));
        }
    }

    /// <summary>
    /// The model row with its price, and the colour row with the channel being changed in brackets.
    /// </summary>
    public void putBuyTrain()
    {
        int c = this.BuyTrainClr[this.m_iBuyTrain];
        int[] v = { this.getClrR(c), this.getClrG(c), this.getClrB(c) };
        string s = "";
        for (int i = 0; i < 3; ++i)
        {
            s += (this.m_iBuyTrainClr == i + 1 ? "[" : " ") + "RGB"[i] + " " + v[i] + (this.m_iBuyTrainClr == i + 1 ? "]" : " ");
        }
        TUWnd.setString(this.m_iWndBuyTrain, 0, new J_String("Model " + (this.m_iBuyTrain + 1) + " price " + (this.m_iBuyTrain + 2) * 10000));
        TUWnd.setString(this.m_iWndBuyTrain, 1, new J_String(s));
    }

    /// <summary>
    /// 48 bars over the graduation, a[off + i] steps high; the open range and the current slot
    /// are framed.
    /// </summary>
    public void putDiaData(sbyte[] a, int off)
    {
        int size = this.m_iDiaSize;
        int top = TUWnd.m_iaY[this.m_iWndDia] + size * 7;
        int left = TUWnd.m_iaX[this.m_iWndDia] + size * 4;
        this.m_tug.setColor(65280);
        for (int i = 0; i < 48; ++i)
        {
            this.m_tug.m_g.fillRect(left + i * size + 1, top + (5 - a[off + i]) * size, size - 1, a[off + i] * size);
        }
        this.m_tug.setColor(16776960);
        for (int p = this.m_iDiaPF; p != -1 && p <= this.m_iDiaPos; p += this.m_iDiaPS)
        {
            this.m_tug.m_g.drawRect(left + p % 48 * size, top, size, size * 5);
        }
        this.m_tug.setColor(16711680);
        this.m_tug.m_g.drawRect(left + this.m_iDiaPos % 48 * size, top, size, size * 5);
        int slot = this.m_iDiaPos % 48;
        string s = (slot / 2).ToString("00") + ":" + (slot % 2 * 30).ToString("00") + (this.m_iDiaPF != -1 ? " step " + this.m_iDiaPS : "");
        TUWnd.setString(this.m_iWndDiaTime, 0, new J_String(s));
        TUWnd.put(this.m_iWndDiaTime);
    }

    public void toAsterString(ref J_String a, sbyte[] s)
    {
        a = new J_String(new string('*', this.m_strlen(s)));
    }

    /// <summary>
    /// The result screen; a total above the best asks whether to register it.
    /// </summary>
    public void drawRank()
    {
        long total = this.m_la[1] + this.m_la[3];
        string[] s = { "Final result", "Funds " + this.m_la[1], "Assets " + this.m_la[3], "Total " + total, "Best " + this.m_la[4], this.m_la[4] < total ? "New record: register?" : "" };
        this.setStrings(this.m_iWndRank, s);
        if (this.m_la[4] < total)
        {
            this.startYesNo();
        }
    }

    public void putEntry()
    {
        TUWnd.setString(this.m_iWndEntryMain, 1, new J_String("Nickname: " + this.m_sNickName));
        TUWnd.setString(this.m_iWndEntryMain, 2, new J_String("Score: " + (this.m_la[1] + this.m_la[3])));
    }

    /// <summary>
    /// Every array of the game, in the order they are saved.
    /// </summary>
    public object[] getSaveData()
    {
        return new object[] { this.m_sba, this.m_swa, this.m_sdwa, this.m_la, this.m_sbaMapTyp, this.m_sbaMapPrm, this.m_sbaMapPr2, this.m_sbaMapVal, this.PointDD, this.PointY, this.PointX, this.RndMap, this.StationDD, this.StationY, this.StationX, this.StationPDH, this.StationPDO, this.StationPLM, this.StationPTM, this.TrainY, this.TrainX, this.TrainV, this.TrainC, this.TrainaSS, this.TrainaPaH, this.TrainaPaO, this.TrainSP, this.TrainTyp, this.TrainClr, this.TrainIncomeD, this.TrainIncomeM, this.TrainIncomeY, this.BuyTrainClr };
    }

    /// <summary>
    /// Saves to save&lt;n&gt;.dat (bNet 0) or to the server (bNet 1). Returns 1 on success.
    /// </summary>
    public byte saveGame(int n, int bNet)
    {
        MemoryStream ms = new MemoryStream();
        DataOutputStream dos = new DataOutputStream(ms);
        foreach (object o in this.getSaveData())
        {
            if (o is sbyte[])
            {
                this.writeDOS(dos, (sbyte[])o);
            }
            else if (o is short[])
            {
                this.writeDOS(dos, (short[])o);
            }
            else if (o is int[])
            {
                this.writeDOS(dos, (int[])o);
            }
            else
            {
                this.writeDOS(dos, (long[])o);
            }
        }
        this.writeDOS(dos, new int[] { this.RND_type, this.RND_count, this.m_iBeforeHour, this.m_iBeforeDay, this.m_iBeforeMonth, this.m_iBeforeYear });
        sbyte[] data = (sbyte[])(System.Array)ms.ToArray();
        try
        {
            if (bNet != 0)
            {
                return (byte)(this.sendServer(2, data) != null ? 1 : 0);
            }
            File.WriteAllBytes("save" + n + ".dat", ms.ToArray());
            return 1;
        }
        catch (IOException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Loads what saveGame wrote, then sets every tile's 3D colour again. Returns 0 when there is
    /// no save or it is cut short.
    /// </summary>
    public byte loadGame(int n, int bNet)
    {
        DataInputStream dis = null;
        if (bNet != 0)
        {
            dis = this.sendServer(3, new sbyte[0]);
        }
        else if (File.Exists("save" + n + ".dat"))
        {
            dis = new DataInputStream(new MemoryStream(File.ReadAllBytes("save" + n + ".dat")));
        }
        if (dis == null)
        {
            return 0;
        }
        int[] v = new int[6];
        try
        {
            foreach (object o in this.getSaveData())
            {
                if (o is sbyte[])
                {
                    dis.readFully((sbyte[])o);
                }
                else if (o is short[])
                {
                    this.readDIS(dis, (short[])o);
                }
                else if (o is int[])
                {
                    this.readDIS(dis, (int[])o);
                }
                else
                {
                    this.readDIS(dis, (long[])o);
                }
            }
            this.readDIS(dis, v);
        }
        catch (IOException)
        {
            return 0;
        }
        this.RND_type = v[0];
        this.RND_count = v[1];
        this.m_iBeforeHour = v[2];
        this.m_iBeforeDay = v[3];
        this.m_iBeforeMonth = v[4];
        this.m_iBeforeYear = v[5];
        for (int i = 0; i < 16384; ++i)
        {
            this.setMapTyp3D(i / 128, i % 128);
        }
        return 1;
    }

    /// <summary>
    /// One request to the game server: the command, the login and the payload. Returns the reply
    /// after its status, or null when the server refused or could not be reached.
    /// </summary>
    public unsafe DataInputStream sendServer(int cmd, sbyte[] payload)
    {
        HttpConnection hc;
        fixed (sbyte* url = new J_String("http://localhost/railway\0").getBytes())
        {
            hc = Connector.open(url, Connector.READ_WRITE, 1);
        }
        try
        {
            DataOutputStream dos = new DataOutputStream(hc.openOutputStream());
            dos.writeInt(cmd);
            this.writeDOS(dos, this.LoginID);
            this.writeDOS(dos, this.LoginPass);
            this.writeDOS(dos, payload);
            hc.connect();
            DataInputStream dis = new DataInputStream(hc.openInputStream());
            int status = dis.readInt();
            hc.close();
            return status == 0 ? dis : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// Registers the total under the nickname; the rank and the number of players come back.
    /// </summary>
    public void sendScore()
    {
        long total = this.m_la[1] + this.m_la[3];
        MemoryStream ms = new MemoryStream();
        DataOutputStream dos = new DataOutputStream(ms);
        sbyte[] nick = this.m_sNickName.getBytes();
        dos.writeInt(nick.Length);
        this.writeDOS(dos, nick);
        dos.writeLong(total);
        DataInputStream dis = this.sendServer(4, (sbyte[])(System.Array)ms.ToArray());
        this.m_bRepaint = 1;
        if (dis == null)
        {
            this.putMsg(new J_String("Sending failed"), 30);
            this.m_iState = 8;
            return;
        }
        int rank = dis.readInt();
        int count = dis.readInt();
        this.m_la[4] = total;
        this.m_sba[2] = 1;
        this.saveGame(1, 0);
        string[] s = { "Your rank", rank + " of " + count, this.m_sNickName.ToString(), "Score " + total };
        this.setStrings(this.m_iWndRankResultMain, s);
        this.toState(14, this.m_iWndRankResultCmd);
    }
}
