// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.SpriteFont: fixed-width metrics from a .spritefont description (Size, Spacing, DefaultCharacter, CharacterRegions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteFont
    {
        readonly float _charWidth;
        readonly char? _defaultCharacter;
        // inclusive ranges of the characters the font has
        readonly List<KeyValuePair<char, char>> _regions;

        SpriteFont(float size, float spacing, char? defaultCharacter, List<KeyValuePair<char, char>> regions)
        {
            // Every character gets the same width, unlike XNA, whose SpriteFont measures each
            // glyph's own width and kerning. For example, Size 14 with Spacing 0 gives 8.4 per
            // character and a LineSpacing of ceil(18.2) = 19, so "Hello" measures 42 by 19.
            _charWidth = size * 0.6f + spacing;
            LineSpacing = (int)Math.Ceiling(size * 1.3f);
            _defaultCharacter = defaultCharacter;
            _regions = regions;
        }

        public int LineSpacing { get; private set; }

        public Vector2 MeasureString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            return Measure(text);
        }

        public Vector2 MeasureString(StringBuilder text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            return Measure(text.ToString());
        }

        /// <summary>
        /// Width of the longest line, height of LineSpacing per line ('\n' starts a line, '\r' is
        /// skipped). A character the font lacks throws unless the font has a DefaultCharacter.
        /// </summary>
        internal Vector2 Measure(string text)
        {
            if (text.Length == 0)
                return Vector2.Zero;
            int lines = 1, length = 0, longest = 0;
            foreach (char c in text)
            {
                if (c == '\r')
                    continue;
                if (c == '\n')
                {
                    lines++;
                    length = 0;
                    continue;
                }
                if (_defaultCharacter == null && !Has(c))
                    throw new ArgumentException(string.Format("The character '{0}' (0x{1:x4}) is not available in this SpriteFont.", c, (int)c), "text");
                longest = Math.Max(longest, ++length);
            }
            return new Vector2(longest * _charWidth, lines * LineSpacing);
        }

        bool Has(char c)
        {
            foreach (KeyValuePair<char, char> region in _regions)
                if (c >= region.Key && c <= region.Value)
                    return true;
            return false;
        }

        /// <summary>
        /// Reads a .spritefont description (XML as written for the XNA content pipeline). Without
        /// CharacterRegions the font has the printable ASCII characters (32..126).
        /// </summary>
        internal static SpriteFont Read(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.Load(path);
            XmlNode size = doc.GetElementsByTagName("Size")[0];
            if (size == null)
                throw new FormatException("no <Size> in the font description");
            XmlNode spacing = doc.GetElementsByTagName("Spacing")[0];
            XmlNode defaultCharacter = doc.GetElementsByTagName("DefaultCharacter")[0];

            List<KeyValuePair<char, char>> regions = new List<KeyValuePair<char, char>>();
            foreach (XmlNode region in doc.GetElementsByTagName("CharacterRegion"))
            {
                string start = region["Start"].InnerText, end = region["End"].InnerText;
                regions.Add(new KeyValuePair<char, char>(start[0], end[0]));
            }
            if (regions.Count == 0)
                regions.Add(new KeyValuePair<char, char>(' ', '~'));

            // XNA loads a SpriteFont only as compiled content through its ContentManager. Here the
            // font is built straight from the XML description, with no glyph images.
            return new SpriteFont(
                float.Parse(size.InnerText.Trim(), CultureInfo.InvariantCulture),
                spacing == null ? 0 : float.Parse(spacing.InnerText.Trim(), CultureInfo.InvariantCulture),
                defaultCharacter == null || defaultCharacter.InnerText.Length == 0 ? (char?)null : defaultCharacter.InnerText[0],
                regions);
        }
    }
}
