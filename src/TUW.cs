/*
 * Draws text windows on a Graphics surface. TUWnd keeps up to 256 rectangular windows, each
 * listing indexes into the TUW_Text pool of 1024 positioned strings. TUWnd.put fills a window's
 * background, then draws each of its texts offset by the window origin. TUWnd2 and TUW_Text2 store
 * raw layout values, either in a 480-unit design space or, with bit 0x2000, in twelfths of a font
 * size, and _wm_size rescales them into the base arrays. TUWnd2 also highlights one text per
 * window by swapping its colours. The init methods must run before any add, and both m_tug fields
 * need a TUGrph with a font set before drawing.
 */
using CSBridge;
using J2ME.Classes.com.nttdocomo.ui;

class Connector
{
    static public int READ_WRITE = 0;

    /// <summary>
    /// Ignores mode and timeouts; the connection is built from url alone.
    /// </summary>
    public unsafe static HttpConnection open(sbyte* url,int mode,byte timeouts)
    {
        return new HttpConnection(url);
    }
}

class IApplication
{
    static public int LAUNCH_BROWSER = 1;
    /// <summary>
    /// Returns a new instance on every call.
    /// </summary>
    public static IApplication getCurrentApp() { return new IApplication(); }
}

class TUGrph {
    public Graphics m_g;
    public Graphics3D m_g3;
    
    public DJFont m_f;
    public int m_iAscent;

    /// <summary>
    /// Copies only the two graphics contexts; font and ascent stay unset until setFont is called on
    /// the copy.
    /// </summary>
    public TUGrph(TUGrph obj) {
		m_g  = obj.m_g;
        m_g3 = obj.m_g3;
    }

    /// <summary>
    /// m_g is left null here and must be assigned before any drawing call.
    /// </summary>
    public TUGrph() {
        m_g3 = new Graphics3D();
    }

	public void drawStringEx(J_String str,int x,int y,int v,int w,int iFC,int iBC) {
		drawStringEx_main(str,x,y,v,w,iFC,iBC);
	}

    public void drawStringEx_main(J_String str,int x,int y,int v,int w,int iFC,int iBC) {

        int iH=m_f.getHeight();

        // Background mode comes from iBC: -1 draws none, any value at or above 0x1000000 draws the
        // text in its low 24-bit colour shifted by height/24 as a shadow, and other values fill a
        // box iH high and half the height wide per byte.
        if (iBC>=0x1000000) {
            setColor(iBC&0xffffff);
            drawStringML(str,x+iH/24,y+m_iAscent+iH/24,v,w);
        } else if (iBC!=-1) {
            setColor(iBC);
            m_g.fillRect(x, y, str.getBytes().Length*iH/2, iH);
        }
        setColor(iFC);
        drawStringML(str,x,y+m_iAscent,v,w);
    }

    public void drawStringML(J_String str,int x,int y,int v,int w){

        // Width is estimated from the byte count at half the font height per byte; e.g. 10 bytes
        // in a 24-pixel font give 120 pixels.
        sbyte[] sb = str.getBytes() ;

        J_String str2=null;
        int iOLW;
        int iCL;
        int iCC;
		int iNwidth = sb.Length;

        // A v of 0 means no width limit, so the string goes on one line.
        if (v==0 || iNwidth*m_f.getHeight()/2<=v) {
            m_g.drawString(str,x,y);
        } else {
            // The limits are relative to the text origin; the wrap works with the right edge and
            // the bottom.
            v+=x; w+=y;
            // Line width in half-height cells; e.g. v=120 with a 24-pixel font gives 10 cells,
            // room for 10 narrow or 5 wide characters.
            iOLW=(v-x)*2/m_f.getHeight();
            for (iCC=0;iCC<str.length();) {

                iCL=getCountOfByte(str,iCC,iOLW);

                str.substring(ref str2, iCC,(iCC+iCL));
                m_g.drawString(str2, x, y);
                iCC+=iCL;
                y+=m_f.getHeight();
                // Stops when another line would reach below the bottom limit.
                if (w<y+m_f.getHeight()) break;
            }
        }
    }

    /// <summary>
    /// Counts how many characters from index sc fit in nb cells, where a character code of 0x100 or
    /// above takes two cells. A wide character whose second cell would pass nb is left out: with
    /// nb=2, a narrow then a wide character returns 1, while with nb=3 it returns 2.
    /// </summary>
    public int getCountOfByte(J_String str,int sc,int nb) {
        int iCC;
        int iRet=0;
        for (iCC=0;sc<str.length() && iCC<nb;sc++,iRet++,iCC++) {
            if (str.charAt(sc)>=0x100) {
                iCC++;
                // The first cell of this wide character used the last free cell, so it is dropped
                // from the count.
                if (iCC==nb) iRet--;
            }
        }
        return iRet;
    }

    /// <summary>
    /// c is 0xRRGGBB; flag bits above 24 must be masked off first, because c&gt;&gt;16 keeps them
    /// in the red value.
    /// </summary>
    public void setColor(int c) {
        m_g.setColor(Graphics.getColorOfRGB(c>>16,(c>>8)&0xff,c&0xff));
    }

    public void setFont(DJFont f) {
        m_f=f;
        m_g.setFont(f);
        // Ascent is zeroed, so the y passed to drawString is used as given.
        m_iAscent=0;
    }
}

/// <summary>
/// Pool of up to 1024 texts in parallel static arrays indexed by slot; W is the height limit and V
/// the width limit given to drawStringML. A slot is free while its foreground colour is -1, so a
/// text stored with fc of -1 stays counted as free.
/// </summary>
class TUW_Text {
    public static int[] m_iaY;
    public static int[] m_iaX;
    public static int[] m_iaW;
    public static int[] m_iaV;
    public static int[] m_iaFC;
    public static int[] m_iaBC;
    public static J_String[] m_sa;
    public static TUGrph m_tug;

    public static void init() {
        m_iaY=new int[1024];
        m_iaX=new int[1024];
        m_iaW=new int[1024];
        m_iaV=new int[1024];
        m_iaFC=new int[1024];
        m_iaBC=new int[1024];
        m_sa=new J_String[1024];
        for (int iC=0;iC<1024;iC++) m_iaFC[iC]=-1;
    }

    public static int add(int y,int x,int w,int v,int fc,int bc,J_String s) {
        int iC;
        // Takes the first free slot; returns -1 when all 1024 are in use.
        for (iC=0;iC<1024 && m_iaFC[iC]!=-1;iC++);
        if (iC==1024) {
            return -1;
        }
        m_iaY[iC]=y; m_iaX[iC]=x; m_iaW[iC]=w; m_iaV[iC]=v;
        m_iaFC[iC]=fc; m_iaBC[iC]=bc; m_sa[iC]=s;
        return iC;
    }

    public static void put(int n, int y, int x) {
        if (n<0) return;
        // Slot coordinates are relative to the y, x passed in, which TUWnd.put supplies as the
        // window origin.
        y+=m_iaY[n]; x+=m_iaX[n];
        int iBaseline=y+m_tug.m_iAscent;
        int iH=m_tug.m_f.getHeight();
        int iL= iH * m_sa[n].getBytes().Length / 2;
        // Bit 0x2000000 in either colour adds an underline: on the bottom row of the text box for
        // the background colour, one row above it for the foreground colour.
        if (m_iaBC[n]!=-1 && (m_iaBC[n]&0x2000000)!=0) {
            m_tug.setColor(m_iaBC[n]&0xffffff);
            m_tug.m_g.drawLine(x+1,y+iH-1,x+iL,y+iH-1);
        }
        if ((m_iaFC[n]&0x2000000)!=0) {
            m_tug.setColor(m_iaFC[n]&0xffffff);
            m_tug.m_g.drawLine(x,y+iH-2,x+iL-1,y+iH-2);
        }
        if (m_iaBC[n]!=-1) {
            m_tug.setColor(m_iaBC[n]&0xffffff);
            // Bit 0x1000000 turns the background colour into a shadow offset by height/24 but at
            // least 1 pixel; otherwise the background is a filled box.
            if ((m_iaBC[n]&0x1000000)!=0) {
                int iShadow = (1 > (iH / 24) ) ? (1) : (iH / 24);
                m_tug.drawStringML(m_sa[n],x + iShadow,iBaseline + iShadow,m_iaV[n],m_iaW[n]);
            } else {
                m_tug.m_g.fillRect(x,y,iL,iH);
            }
        }
        m_tug.setColor(m_iaFC[n]&0xffffff);
        m_tug.drawStringML(m_sa[n],x,iBaseline,m_iaV[n],m_iaW[n]);
    }

    public static void setBC(int n,int c) {
        TUW_Text.m_iaBC[n]=c;
    }

    public static void setFC(int n,int c) {
        TUW_Text.m_iaFC[n]=c;
    }

    /// <summary>
    /// Highlights a text by exchanging its colours; calling it twice restores them.
    /// </summary>
    public static void swapColor(int n) {
        int i=m_iaFC[n];
        m_iaFC[n]=m_iaBC[n];
        m_iaBC[n]=i;
    }
}

/// <summary>
/// Pool of 256 windows; m_iaC holds the background colour, -1 for none and -2 for a free slot.
/// m_iaT keeps 256 text indexes per window in row n*256, ended by the first -1.
/// </summary>
class TUWnd {
    public static int[] m_iaY;
    public static int[] m_iaX;
    public static int[] m_iaW;
    public static int[] m_iaV;
    public static int[] m_iaC;
    public static int[] m_iaT;
    public static TUGrph m_tug;

    public static void init() {
        m_iaY=new int[256];
        m_iaX=new int[256];
        m_iaW=new int[256];
        m_iaV=new int[256];
        m_iaC=new int[256];
        m_iaT=new int[256*256];
        for (int i=0;i<256;i++) {
            m_iaC[i]=-2;
            for (int j=0;j<256;j++) {
                m_iaT[i*256+j]=-1;
            }
        }
        // Windows and texts are reset together.
        TUW_Text.init();
    }

    public static int add(int y,int x,int w,int v) {
        return add(y,x,w,v,-1);
    }

    public static int add(int y, int x, int w, int v, int c) {
        int iC;
        // Returns -1 when all 256 windows are in use.
        for (iC=0;iC<256 && m_iaC[iC]!=-2;iC++);
        if (iC==256) {
            return -1;
        }
        m_iaY[iC]=y; m_iaX[iC]=x; m_iaW[iC]=w; m_iaV[iC]=v;
        m_iaC[iC]=c;
        return iC;
    }

    public unsafe static void addText(int n,int y,int x,int c, sbyte* cp) {
        addText(n,y,x,c,-1,cp);
    }

    public static void addText(int n,int y,int x,int c,J_String s) {
        addText(n,y,x,c,-1,s);
    }

	public unsafe static void addText(int n, int y, int x, int fc, int bc, sbyte* cp)
	{
        J_String s = new J_String(cp);
        
        addText(n, y, x, fc, bc, s);
	}

    public static void addText(int n,int y,int x,int fc,int bc,J_String s) {
        int iC;
        for (iC=0;iC<256;iC++) {
            if (m_iaT[n*256+iC]==-1) {
                // The text's height and width limits are what remains of the window below and
                // right of its offset. If the text pool is full, -1 is stored and the entry stays
                // free; if all 256 entries are used, nothing is added.
                m_iaT[n*256+iC]=TUW_Text.add(y,x,m_iaW[n]-y,m_iaV[n]-x,fc,bc,s);
                return;
            }
        }
    }

    public static int getText(int n, int i) {
        return m_iaT[n*256+i];
    }

    public static int getTextCount(int n) {
        int iC;
        // Counts the entries before the first -1 in the window's row.
        for (iC=0;getText(n,iC)!=-1;iC++);
        return iC;
    }

    public static void put(int n) {
        if (m_iaC[n]>=0) {
            m_tug.setColor(m_iaC[n]&0xffffff);
            // Bit 0x4000000 fills only the bottom quarter; e.g. height 40 gives a 10-pixel strip
            // starting 30 below the top.
            if ((m_iaC[n]&0x4000000)!=0) {
                m_tug.m_g.fillRect(m_iaX[n],m_iaY[n]+m_iaW[n]*3/4,m_iaV[n],m_iaW[n]/4);
            } else {
                m_tug.m_g.fillRect(m_iaX[n],m_iaY[n],m_iaV[n],m_iaW[n]);
            }
        }
        // Texts are drawn in the order they were added, over the background.
        for (int iC=0;iC<256;iC++) {
            int iTextI=getText(n,iC);
            if (iTextI==-1) break;
            TUW_Text.put(getText(n,iC),m_iaY[n],m_iaX[n]);
        }
    }

    public static void setY(int n, int y) {
        m_iaY[n] = y;
    }

    public unsafe static void setString(int n, int i, sbyte* cp)
	{
        J_String s = new J_String(cp);

        // Replaces the string of the window's i-th text; i must index an existing text.
        TUW_Text.m_sa[getText(n, i)] = s;
	}

    public static void setString(int n,int i,J_String s) {
        TUW_Text.m_sa[getText(n,i)]=s;
    }

    /// <summary>
    /// Same effect as setString.
    /// </summary>
    public static void mm(int n,int i,J_String s) {
        TUW_Text.m_sa[getText(n,i)]=s;
    }

    public static void setTextBC(int n,int i,int c) {
        TUW_Text.setBC(getText(n,i),c);
    }

    public static void setTextFC(int n,int i,int c) {
        TUW_Text.setFC(getText(n,i),c);
    }

    public static void swapTextColor(int n,int i) {
        TUW_Text.swapColor(getText(n,i));
    }
}

/// <summary>
/// Statics inherited from TUW_Text are the same fields, so this class works on the base pool. A raw
/// value with bit 0x2000 is in twelfths of m_iFont using its low 12 bits; any other value is in a
/// 480-unit space scaled by m_iRY for y and height and by m_iRX for x and width.
/// </summary>
class TUW_Text2 : TUW_Text  {
    public static int[] m_iaVY;
    public static int[] m_iaVX;
    public static int[] m_iaVW;
    public static int[] m_iaVV;

    public static int m_iRY;
    public static int m_iRX;

    public static int m_iFont;

    /// <summary>
    /// Leaves m_iFont and the base pool alone; TUWnd2.init sets both.
    /// </summary>
    public static void init() {
        m_iaVY=new int[1024];
        m_iaVX=new int[1024];
        m_iaVW=new int[1024];
        m_iaVV=new int[1024];

        m_iRY=480;
        m_iRX=480;
    }

    public static int add(int y,int x,int w,int v,int fc,int bc,J_String s) {
        int ret = TUW_Text.add(y, x, w, v, fc, bc, s);
        m_iaVY[ret] = y;
        m_iaVX[ret] = x;
        m_iaVW[ret] = w;
        m_iaVV[ret] = v;
        // e.g. with m_iFont 48 and m_iRY 240, a y of 0x2006 becomes 24 and a y of 100 becomes 50.
        _wm_size_main(ret);
        return ret;
    }

    public static void _wm_size(int y,int x) {
        m_iRY=y; m_iRX=x;
        for (int iC=0;iC<1024;iC++) {
            // Only slots in use are rescaled.
            if (m_iaFC[iC]!=-1) _wm_size_main(iC);
        }
    }

    public static void _wm_size_main(int n) {
        if ((m_iaVY[n] & 0x2000)!=0) {
            TUW_Text.m_iaY[n] = (m_iaVY[n] & 0xfff) * m_iFont / 12;
        } else {
            TUW_Text.m_iaY[n] = m_iaVY[n] * m_iRY / 480;
        }
        if ((m_iaVX[n] & 0x2000)!=0) {
            TUW_Text.m_iaX[n] = (m_iaVX[n] & 0xfff) * m_iFont / 12;
        } else {
            TUW_Text.m_iaX[n] = m_iaVX[n] * m_iRX / 480;
        }
        if ((m_iaVW[n] & 0x2000)!=0) {
            TUW_Text.m_iaW[n] = (m_iaVW[n] & 0xfff) * m_iFont / 12;
        } else {
            TUW_Text.m_iaW[n] = m_iaVW[n] * m_iRY / 480;
        }
        if ((m_iaVV[n] & 0x2000)!=0) {
            TUW_Text.m_iaV[n] = (m_iaVV[n] & 0xfff) * m_iFont / 12;
        } else {
            TUW_Text.m_iaV[n] = m_iaVV[n] * m_iRX / 480;
        }
    }
}

/// <summary>
/// Window pool with raw layout values handled like TUW_Text2, plus m_ia2Pos, the index of each
/// window's highlighted text, starting at 0.
/// </summary>
class TUWnd2 : TUWnd {
    public static int[] m_ia2Pos;
    public static int[] m_iaVY;
    public static int[] m_iaVX;
    public static int[] m_iaVW;
    public static int[] m_iaVV;
    public static int m_iRY;
    public static int m_iRX;

    public static void init() {
        TUWnd.init();
        m_ia2Pos=new int[256];
        m_iaVY=new int[256];
        m_iaVX=new int[256];
        m_iaVW=new int[256];
        m_iaVV=new int[256];

        m_iRY=480; m_iRX=480;
        // Default font size 48, so a font-relative value of 12 is 48 pixels.
        TUW_Text2.m_iFont=48;
        TUW_Text2.init();
    }

    public static int add(int y,int x,int w,int v) {
        return add(y,x,w,v,-1);
    }

    public static int add(int y, int x, int w, int v,int c)
    {
        int iC = TUWnd.add(y, x, w, v, c);
        m_iaVY[iC] = y;
        m_iaVX[iC] = x;
        m_iaVW[iC] = w;
        m_iaVV[iC] = v;
        _wm_size_main(iC);
        return iC;
    }

    public unsafe static void addText(int n, int y, int x, int c, sbyte* cp)
    {
        addText(n, y, x, c, -1, cp);
    }

    public static void addText(int n, int y, int x, int c, J_String s)
    {
        addText(n, y, x, c, -1, s);
    }

	public unsafe static void addText(int n, int y, int x, int fc, int bc, sbyte* cp)
	{
        J_String s = new J_String(cp);

        addText(n, y, x, fc, bc, s);
	}

    public static void addText(int n, int y, int x, int fc, int bc, J_String s)
    {
        int iC;
        for (iC = 0; iC < 256; iC++)
        {
            int iT = n * 256 + iC;
            if (TUWnd.m_iaT[iT] == -1)
            {
                // Limits keep the window's encoding: a font-relative window height 0x200A with
                // text y 0x2002 gives 0x2008, eight twelfths of the font; a design-space window
                // gives its height minus y; a window value of 0 or less leaves the limit 0, and a
                // zero width limit means drawStringML never wraps.
                int w = 0, v = 0;
                if ((m_iaVW[n] & 0x2000) != 0)
                {
                    w = (m_iaVW[n] & 0xfff) - (y & 0xfff) + 0x2000;
                }
                else if (m_iaVW[n] > 0)
                {
                    w = m_iaVW[n] - y;
                }
                if ((m_iaVV[n] & 0x2000)!=0)
                {
                    v = (m_iaVV[n] & 0xfff) - (x & 0xfff) + 0x2000;
                }
                else if (m_iaVV[n] > 0)
                {
                    v = m_iaVV[n] - x;
                }
                TUWnd.m_iaT[iT] = TUW_Text2.add(y, x, w, v, fc, bc, s);
                return;
            }
        }
    }

    /// <summary>
    /// Removes the highlight, moves to the next text, wrapping to 0 past the last, and highlights
    /// it; the highlight must already be on, as after startCmd.
    /// </summary>
    public static void cmdDown(int n) {
        swapTextColor(n);
        m_ia2Pos[n]++;
        if (getText(n,m_ia2Pos[n])==-1) m_ia2Pos[n]=0;
        swapTextColor(n);
    }

    public static void cmdUp(int n) {
        swapTextColor(n);
        // Post-decrement: moving up from 0 wraps to the last text.
        int iPos = m_ia2Pos[n]--;
        if (iPos==0) m_ia2Pos[n]=getTextCount(n)-1;
        swapTextColor(n);
    }

    /// <summary>
    /// endCmd and startCmd each swap once, so they must alternate to keep the highlight in step.
    /// </summary>
    public static void endCmd(int n) {
        swapTextColor(n);
    }

    public static void startCmd(int n) {
        swapTextColor(n);
    }

    public static void swapTextColor(int n) {
        swapTextColor(n,m_ia2Pos[n]);
    }

    /// <summary>
    /// Sets the screen size and font, rescales every window in use, then every text; both classes
    /// keep their own copies of the size.
    /// </summary>
    public static void _wm_size(int y,int x,int f) {
        m_iRY=y; m_iRX=x;
        TUW_Text2.m_iFont=f;
        for (int iC=0;iC<256;iC++) {
            if (m_iaC[iC]!=-2) _wm_size_main(iC);
        }
        TUW_Text2._wm_size(y,x);
    }

    public static void _wm_size_main(int n) {
        if ((m_iaVY[n] & 0x2000)!=0) {
            TUWnd.m_iaY[n] = (m_iaVY[n] & 0xfff) * TUW_Text2.m_iFont / 12;
        } else {
            TUWnd.m_iaY[n] = m_iaVY[n] * m_iRY / 480;
        }
        if ((m_iaVX[n] & 0x2000)!=0) {
            TUWnd.m_iaX[n] = (m_iaVX[n] & 0xfff) * TUW_Text2.m_iFont / 12;
        } else {
            TUWnd.m_iaX[n] = m_iaVX[n] * m_iRX / 480;
        }
        if ((m_iaVW[n] & 0x2000)!=0) {
            TUWnd.m_iaW[n] = (m_iaVW[n] & 0xfff) * TUW_Text2.m_iFont / 12;
        } else {
            TUWnd.m_iaW[n] = m_iaVW[n] * m_iRY / 480;
        }
        if ((m_iaVV[n] & 0x2000)!=0) {
            TUWnd.m_iaV[n] = (m_iaVV[n] & 0xfff) * TUW_Text2.m_iFont / 12;
        } else {
            TUWnd.m_iaV[n] = m_iaVV[n] * m_iRX / 480;
        }
    }
}
