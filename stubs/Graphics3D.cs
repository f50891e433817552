// Stand-in for the phone's 3D renderer (Graphics3D, Transform, Light, Group): a renderer is not
// rebuilt, so these accept the scene and keep nothing. Vector3D and Primitive are real: the game
// fills and reads their arrays.
namespace J2ME.Classes.com.nttdocomo.ui
{
    public class Graphics3D
    {
        public void setParallelView(int w, int h) { }
        public void setTransform(Transform t) { }
        public void addLight(Light l, Transform t) { }
        public void renderObject3D(object o, Transform t) { }
        public void flushBuffer() { }
    }

    public class Transform
    {
        public void translate(float x, float y, float z) { }
        public void rotate(float ax, float ay, float az, float deg) { }
        public void lookAt(Vector3D eye, Vector3D at, Vector3D up) { }
    }

    public class Light
    {
        public void setMode(int m) { }
        public void setColor(int c) { }
        public void setIntensity(float i) { }
        public void setVector(Vector3D v) { }
    }

    public class Group
    {
        public void addElement(object o) { }
    }

    public class Vector3D
    {
        public float x, y, z;

        public Vector3D(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>Replaces this vector by this x v.</summary>
        public void cross(Vector3D v)
        {
            float cx = y * v.z - z * v.y, cy = z * v.x - x * v.z, cz = x * v.y - y * v.x;
            x = cx; y = cy; z = cz;
        }

        public float getX() { return x; }
        public float getY() { return y; }
        public float getZ() { return z; }
    }

    public class Primitive
    {
        private int m_iType;
        private int m_iSize;
        private int[] m_iaVertex, m_iaNormal, m_iaColor;

        /// <summary>type 3 triangles, 4 quads, 2 lines, else points; size faces.</summary>
        public Primitive(int type, int attr, int size)
        {
            m_iType = type;
            m_iSize = size;
            int n = type == 3 ? 3 : type == 4 ? 4 : type == 2 ? 2 : 1;
            m_iaVertex = new int[size * n * 3];
            m_iaNormal = new int[size * 3];
            m_iaColor = new int[size];
        }

        public int[] getVertexArray() { return m_iaVertex; }
        public int[] getNormalArray() { return m_iaNormal; }
        public int[] getColorArray() { return m_iaColor; }
        public int getPrimitiveType() { return m_iType; }
        public int size() { return m_iSize; }

        /// <summary>Scales the vector at a[off] to length 4096.</summary>
        public static void normalize(int[] a, int off)
        {
            double l = System.Math.Sqrt((double)a[off] * a[off] + (double)a[off + 1] * a[off + 1] + (double)a[off + 2] * a[off + 2]);
            if (l == 0) return;
            for (int i = 0; i < 3; i++) a[off + i] = (int)(a[off + i] * 4096 / l);
        }
    }
}
