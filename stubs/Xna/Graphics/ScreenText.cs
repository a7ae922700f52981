// Stand-in for what XNA 3.1 shows on the screen: the strings drawn on each surface, and the screen's text printed to standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    // a string as drawn on a surface: its box in the surface's pixels
    internal struct TextItem
    {
        public string Text;
        public float X, Y, Width, Height;

        public bool Overlaps(float x, float y, float width, float height)
        {
            return X < x + width && X + Width > x && Y < y + height && Y + Height > y;
        }
    }

    // the strings drawn on a surface (the back buffer, a render target, or an image resolved from one)
    internal sealed class SurfaceText
    {
        // the same string drawn again within this many pixels (an outline or a shadow) is one string
        const float Near = 2;

        internal readonly List<TextItem> Items = new List<TextItem>();

        internal void Add(TextItem item)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                TextItem other = Items[i];
                if (other.Text == item.Text && Math.Abs(other.X - item.X) <= Near && Math.Abs(other.Y - item.Y) <= Near)
                {
                    // kept where it was drawn last: the string itself comes after its outline
                    Items[i] = item;
                    return;
                }
            }
            Items.Add(item);
        }

        internal SurfaceText Copy()
        {
            SurfaceText copy = new SurfaceText();
            copy.Items.AddRange(Items);
            return copy;
        }
    }

    /// <summary>
    /// Prints the text of the screen: after a drawn frame whose strings differ from the ones
    /// printed last, a line "-- screen --" and then each string on its own line, top to bottom,
    /// then left to right. At most one print a second; a screen that changed within the second
    /// is printed when the second has passed (or when the game ends), if it is still unprinted.
    /// </summary>
    internal static class ScreenText
    {
        static readonly TimeSpan MinInterval = TimeSpan.FromSeconds(1);
        static readonly object _sync = new object();
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        static List<string> _printed = new List<string>();
        static List<string> _pending;
        static TimeSpan? _lastPrint;

        // a game starts on a screen with nothing printed yet
        internal static void Start()
        {
            lock (_sync)
            {
                _printed = new List<string>();
                _pending = null;
                _lastPrint = null;
            }
        }

        internal static void EndFrame(SurfaceText backBuffer)
        {
            // a stable sort: strings at the same place stay in the order drawn
            List<string> screen = backBuffer.Items.OrderBy(t => Math.Round(t.Y)).ThenBy(t => Math.Round(t.X)).Select(t => t.Text).ToList();

            lock (_sync)
            {
                _pending = screen.SequenceEqual(_printed) ? null : screen;
                if (_pending != null && (_lastPrint == null || _clock.Elapsed - _lastPrint.Value >= MinInterval))
                    Print();
            }
        }

        internal static void Flush()
        {
            lock (_sync)
            {
                if (_pending != null)
                    Print();
            }
        }

        static void Print()
        {
            StringBuilder text = new StringBuilder();
            text.Append("-- screen --\n");
            foreach (string line in _pending)
                text.Append(line).Append('\n');
            Console.Out.Write(text.ToString());
            Console.Out.Flush();
            _printed = _pending;
            _pending = null;
            _lastPrint = _clock.Elapsed;
        }
    }
}
