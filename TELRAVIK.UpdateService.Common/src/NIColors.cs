/*
 * Exposes a fixed palette of opaque colors as static properties. Each property looks up a private
 * enum value and converts it through one helper. Every getter builds a new Color on each call, and
 * nothing is cached.
 */
using System.Drawing;

namespace TELRAVIK.UpdateService.Common
{
    public static class NIColors
    {
        public static Color NIBlue
        {
            get
            {
                return ConvertHexToColor(HexValue.NIBlue);
            }
        }

        public static Color NIBlue50
        {
            get
            {
                return ConvertHexToColor(HexValue.NIBlue50);
            }
        }

        public static Color NIBlue25
        {
            get
            {
                return ConvertHexToColor(HexValue.NIBlue25);
            }
        }

        public static Color NIBlue10
        {
            get
            {
                return ConvertHexToColor(HexValue.NIBlue10);
            }
        }

        public static Color BeerThirty
        {
            get
            {
                return ConvertHexToColor(HexValue.BeerThirty);
            }
        }

        public static Color BeerThirty50
        {
            get
            {
                return ConvertHexToColor(HexValue.BeerThirty50);
            }
        }

        public static Color BeerThirty25
        {
            get
            {
                return ConvertHexToColor(HexValue.BeerThirty25);
            }
        }

        public static Color BeerThirty10
        {
            get
            {
                return ConvertHexToColor(HexValue.BeerThirty10);
            }
        }

        /// <summary>
        /// The enum values hold only the red, green and blue bytes. Color.FromArgb(int) alone would
        /// therefore read an alpha of 0 and give a fully transparent color. The outer call keeps
        /// those channels and forces alpha to 255, so 0x00RRGGBB becomes 0xFFRRGGBB.
        /// </summary>
        private static Color ConvertHexToColor(HexValue value)
        {
            return Color.FromArgb(255, Color.FromArgb((int)value));
        }

        /// <summary>
        /// Each value is a 24-bit RGB number written in hexadecimal. Any bits above 0xFFFFFF would
        /// land in the alpha byte, which ConvertHexToColor overwrites.
        /// </summary>
        private enum HexValue
        {
            NIBlue = 0x065FA3, // #065FA3
            NIBlue50 = 0x82AED1, // 50% TELRAVIK Blue
            NIBlue25 = 0xC1D6E7, // 25% TELRAVIK Blue
            NIBlue10 = 0xE6EFF6, // 10% TELRAVIK Blue
            BeerThirty = 0xFFBB00, // #FFBB00
            BeerThirty50 = 0xFFD664, // 50% Beer Thirty
            BeerThirty25 = 0xFFEEC0, // 25% Beer Thirty
            BeerThirty10 = 0xFFF6ED, // 10% Beer Thirty
        }
    }
}
