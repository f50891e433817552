// Replacement for the bridge library's CSBridge.J_String: a mutable text that the game builds from
// C strings and byte arrays (UTF-8) and hands to the drawing calls. Only the members the game calls.
using System.Text;

namespace CSBridge
{
    public class J_String
    {
        private string m_s;

        public J_String() { m_s = ""; }

        public J_String(string s) { m_s = s; }

        public unsafe J_String(sbyte* cp) { op_Assign(cp); }

        public J_String(J_String s) { m_s = s.m_s; }

        public J_String(sbyte[] a) : this(a, 0, System.Array.IndexOf(a, (sbyte)0) < 0 ? a.Length : System.Array.IndexOf(a, (sbyte)0)) { }

        public J_String(sbyte[] a, int off, int len) { m_s = Encoding.UTF8.GetString((byte[])(System.Array)a, off, len); }

        public unsafe void op_Assign(sbyte* s)
        {
            int n = 0;
            while (s[n] != 0) n++;
            m_s = new string(s, 0, n, Encoding.UTF8);
        }

        public sbyte[] getBytes() { return (sbyte[])(System.Array)Encoding.UTF8.GetBytes(m_s); }

        public int length() { return m_s.Length; }

        public char charAt(int i) { return m_s[i]; }

        public void substring(ref J_String dst, int begin, int end) { dst = new J_String(m_s.Substring(begin, end - begin)); }

        public override string ToString() { return m_s; }
    }
}
