// Replacement for the bridge library's DataInputStream and DataOutputStream: big-endian numbers and
// raw bytes over a System.IO stream.
using System.IO;

namespace J2ME.Classes.com.nttdocomo.ui
{
    public class DataInputStream
    {
        private Stream m_s;

        public DataInputStream(Stream s) { m_s = s; }

        private long read(int n)
        {
            long v = 0;
            for (int i = 0; i < n; i++)
            {
                int b = m_s.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                v = (v << 8) | (uint)b;
            }
            return v;
        }

        public int readInt() { return (int)read(4); }

        public short readShort() { return (short)read(2); }

        public long readLong() { return read(8); }

        public void readFully(sbyte[] a)
        {
            for (int i = 0; i < a.Length; i++) a[i] = (sbyte)read(1);
        }

        public void close() { m_s.Close(); }
    }

    public class DataOutputStream
    {
        private Stream m_s;

        public DataOutputStream(Stream s) { m_s = s; }

        private void write(long v, int n)
        {
            for (int i = n - 1; i >= 0; i--) m_s.WriteByte((byte)(v >> (i * 8)));
        }

        public void writeInt(int v) { write(v, 4); }

        public void writeShort(int v) { write(v, 2); }

        public void writeLong(long v) { write(v, 8); }

        public void write(sbyte[] a, int off, int len) { m_s.Write((byte[])(System.Array)a, off, len); }

        public void close() { m_s.Close(); }
    }
}
