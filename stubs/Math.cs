// Replacement for the bridge library's Math: square root, and atan2 in 4096ths of a turn.
namespace J2ME.Classes.com.nttdocomo.ui
{
    public class Math
    {
        public static double sqrt(double d) { return System.Math.Sqrt(d); }

        /// <summary>Angle of the vector whose sine part is a and cosine part is b, 0 to 4095.</summary>
        public static int atan2(int a, int b)
        {
            int t = (int)System.Math.Round(System.Math.Atan2(a, b) * 2048 / System.Math.PI);
            return (t + 4096) % 4096;
        }
    }
}
