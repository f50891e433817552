// Replacement for the bridge library's Module1 (Windows and OpenGL calls). timeGetTime is real;
// the OpenGL calls and the GL context are stand-ins for the renderer, which is not rebuilt.
using System;

namespace J2ME.Classes.com.nttdocomo.ui
{
    public class Module1
    {
        public static IntPtr g_hRC;

        /// <summary>Milliseconds since the system started.</summary>
        public static uint timeGetTime() { return (uint)Environment.TickCount; }

        public static int wglMakeCurrent(IntPtr hDC, IntPtr hRC) { return 1; }

        public static void glClear(uint mask) { }

        public static void glLoadIdentity() { }
    }

    /// <summary>Stand-in for the OpenGL context that the 3D view draws through.</summary>
    public class GLContext
    {
        public IntPtr m_hDC;
    }
}
