/*
 * Builds a fixed palette of WPF brushes from ARGB hex strings and maps any color or hex string
 * back onto it. During static initialization, GetColorFromHexa makes each swatch brush, and
 * AllSwatches collects them. GetColorFromSwatch searches that array by RGB and falls back to the
 * shared Transparent brush; its string overload parses the string first.
 */
using System;
using System.Linq;
using System.Windows.Media;


namespace RentaZa.DAQami.Resources
{    
    public static class ColorSwatches
    {
        public static SolidColorBrush Transparent = new SolidColorBrush(Colors.Transparent);   // Do NOT erase this line
        // Insert brushes swatches here
        public static SolidColorBrush BrushSwatchA1 = GetColorFromHexa("#FFDA3C3C");
        public static SolidColorBrush BrushSwatchB1 = GetColorFromHexa("#FFFF9900");
        public static SolidColorBrush BrushSwatchC1 = GetColorFromHexa("#FFF7E300");
        public static SolidColorBrush BrushSwatchD1 = GetColorFromHexa("#FF9BCD02");
        public static SolidColorBrush BrushSwatchE1 = GetColorFromHexa("#FF40B1A5");
        public static SolidColorBrush BrushSwatchF1 = GetColorFromHexa("#FF0096D7");
        public static SolidColorBrush BrushSwatchG1 = GetColorFromHexa("#FF7968F7");
        public static SolidColorBrush BrushSwatchH1 = GetColorFromHexa("#FFBC67C0");

        public static SolidColorBrush BrushSwatchA2 = GetColorFromHexa("#FFF78D8D");
        public static SolidColorBrush BrushSwatchB2 = GetColorFromHexa("#FFFFC368");
        public static SolidColorBrush BrushSwatchC2 = GetColorFromHexa("#FFF3EB8E");
        public static SolidColorBrush BrushSwatchD2 = GetColorFromHexa("#FFD5F180");
        public static SolidColorBrush BrushSwatchE2 = GetColorFromHexa("#FF72E2D6");
        public static SolidColorBrush BrushSwatchF2 = GetColorFromHexa("#FF73D5FF");
        public static SolidColorBrush BrushSwatchG2 = GetColorFromHexa("#FFADA2FF");
        public static SolidColorBrush BrushSwatchH2 = GetColorFromHexa("#FFEEA3F1");

        public static SolidColorBrush BrushSwatchA3 = GetColorFromHexa("#FFECBBBB");
        public static SolidColorBrush BrushSwatchB3 = GetColorFromHexa("#FFF2D4A8");
        public static SolidColorBrush BrushSwatchC3 = GetColorFromHexa("#FFD0CEB5");
        public static SolidColorBrush BrushSwatchD3 = GetColorFromHexa("#FFD4E2AA");
        public static SolidColorBrush BrushSwatchE3 = GetColorFromHexa("#FF98C8C3");
        public static SolidColorBrush BrushSwatchF3 = GetColorFromHexa("#FFAED4E5");
        public static SolidColorBrush BrushSwatchG3 = GetColorFromHexa("#FFBFBBDC");
        public static SolidColorBrush BrushSwatchH3 = GetColorFromHexa("#FFDEBBE0");

        /// <summary>
        /// Static fields initialize in textual order, so this array must stay below the swatch
        /// fields it lists, or it would hold nulls. Its order decides which brush wins if two share
        /// the same RGB, since the lookup takes the first match.
        /// </summary>
        public static SolidColorBrush[] AllSwatches =
        {
            BrushSwatchA1, BrushSwatchB1, BrushSwatchD1, BrushSwatchE1, BrushSwatchF1, BrushSwatchG1, BrushSwatchH1, BrushSwatchC1,
            BrushSwatchA2, BrushSwatchB2, BrushSwatchC2, BrushSwatchD2, BrushSwatchE2, BrushSwatchF2, BrushSwatchG2, BrushSwatchH2,
            BrushSwatchA3, BrushSwatchB3, BrushSwatchC3, BrushSwatchD3, BrushSwatchE3, BrushSwatchF3, BrushSwatchG3, BrushSwatchH3
        };


        /// <summary>
        /// The '#' at index 0 is skipped unchecked, then four two-digit hex pairs are read as
        /// alpha, red, green, blue, so "#FFDA3C3C" gives 255, 218, 60, 60. Strings shorter than
        /// nine characters make Substring throw, non-hex digits make Convert.ToByte throw, and
        /// characters past the ninth are ignored.
        /// </summary>
        public static SolidColorBrush GetColorFromHexa(string hexaColor)
        {
            SolidColorBrush colorBrush = new SolidColorBrush(Color.FromArgb(
                                                Convert.ToByte(hexaColor.Substring(1, 2), 16),
                                                Convert.ToByte(hexaColor.Substring(3, 2), 16),
                                                Convert.ToByte(hexaColor.Substring(5, 2), 16),
                                                Convert.ToByte(hexaColor.Substring(7, 2), 16)));
            return colorBrush;
        }

        public static SolidColorBrush GetColorFromSwatch(Color color)
        {
            // Alpha is not compared, so a half-transparent color with a swatch's RGB returns that
            // opaque swatch instance itself.
            SolidColorBrush brush = AllSwatches.FirstOrDefault(b =>
                                                   b.Color.R == color.R &&
                                                   b.Color.B == color.B &&
                                                   b.Color.G == color.G);

            // No match yields the shared Transparent brush, never null.
            return brush ?? Transparent;
        }

        public static SolidColorBrush GetColorFromSwatch(string hexaColor)
        {
            // Parse errors from GetColorFromHexa propagate out of this overload.
            SolidColorBrush colorBrush = GetColorFromHexa(hexaColor);
            return GetColorFromSwatch(colorBrush.Color);
        }
    }
}
