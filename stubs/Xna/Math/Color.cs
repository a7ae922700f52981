// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.Color (8-bit RGBA; named colours from System.Drawing.Color).
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        private byte _r, _g, _b, _a;

        public Color(byte r, byte g, byte b, byte a)
        {
            _r = r;
            _g = g;
            _b = b;
            _a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
        {
        }

        public Color(Color rgb, byte a) : this(rgb._r, rgb._g, rgb._b, a)
        {
        }

        public Color(Color rgb, float a) : this(rgb, ToByte(a))
        {
        }

        /// <summary>
        /// Only alpha can be read here; XNA's Color also exposes R, G, B and PackedValue.
        /// </summary>
        public byte A => _a;

        public Vector4 ToVector4() => new Vector4(_r / 255f, _g / 255f, _b / 255f, _a / 255f);

        private static byte ToByte(float value) => (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255);
        private static Color Named(System.Drawing.Color c) => new Color(c.R, c.G, c.B, c.A);

        public static Color TransparentBlack => new Color(0, 0, 0, 0);
        public static Color Black => Named(System.Drawing.Color.Black);
        public static Color DarkGray => Named(System.Drawing.Color.DarkGray);
        public static Color DarkGreen => Named(System.Drawing.Color.DarkGreen);
        public static Color DarkRed => Named(System.Drawing.Color.DarkRed);
        public static Color Gray => Named(System.Drawing.Color.Gray);
        public static Color LightGreen => Named(System.Drawing.Color.LightGreen);
        public static Color Red => Named(System.Drawing.Color.Red);
        public static Color White => Named(System.Drawing.Color.White);
        public static Color Yellow => Named(System.Drawing.Color.Yellow);
    }
}
