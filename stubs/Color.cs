// Replacement for WPF's System.Windows.Media colour, which can't be had here: only what the
// display settings use.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        /// <summary>
        /// #AARRGGBB in upper-case hex, the form the crosshair colour list holds.
        /// </summary>
        public override string ToString()
        {
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }

    public static class Colors
    {
        public static Color White => new Color { A = 255, R = 255, G = 255, B = 255 };
    }
}
