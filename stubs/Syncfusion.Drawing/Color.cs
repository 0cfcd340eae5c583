// Stand-in for Syncfusion.Drawing.Color (Syncfusion Drawing, a paid package no registry serves):
// only the members the export engines call.
namespace Syncfusion.Drawing
{
    public struct Color
    {
        private Color(int red, int green, int blue)
        {
            R = (byte)red;
            G = (byte)green;
            B = (byte)blue;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color WhiteSmoke => new Color(245, 245, 245);

        public static Color FromArgb(int red, int green, int blue) => new Color(red, green, blue);
    }
}
