// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Input.Keyboard: the keys typed on standard input (terminal or pipe).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    // A key reads as down from its arrival until HoldMilliseconds after its last arrival (a terminal repeats a held key).
    // Keys come from Console.In as it is at each GetState (so Console.SetIn switches the source): the console's own
    // terminal is read raw, without echo; any other reader (a pipe, or one given to Console.SetIn) character by
    // character: letters (a capital adds Shift), digits, '\r' or '\n' (Enter), '\b' or DEL (Backspace), space, tab,
    // ESC (Escape), ESC [ A/B/C/D (the arrow keys) and ESC before another key (Alt with that key). Keys still arriving
    // from an earlier source are ignored.
    public static class Keyboard
    {
        private const int HoldMilliseconds = 150;
        private const int EscapeWaitMilliseconds = 50;
        private const int EndOfInput = -1;
        private const int NothingYet = -2;

        private static readonly object _lock = new object();
        private static readonly Dictionary<Keys, long> _lastArrival = new Dictionary<Keys, long>();
        private static TextReader _source;
        private static bool _terminalRead;

        public static KeyboardState GetState()
        {
            lock (_lock)
            {
                StartReader();
                List<Keys> down = new List<Keys>();
                foreach (KeyValuePair<Keys, long> arrival in _lastArrival)
                {
                    if (Stopwatch.GetElapsedTime(arrival.Value).TotalMilliseconds <= HoldMilliseconds)
                    {
                        down.Add(arrival.Key);
                    }
                }
                return new KeyboardState(down);
            }
        }

        // Starts a reader thread for Console.In when it is new (the terminal is read by one thread at most).
        private static void StartReader()
        {
            TextReader source = Console.In;
            if (source == _source)
            {
                return;
            }
            _source = source;
            Thread reader;
            if (!IsTerminal(source))
            {
                reader = new Thread(() => ReadRedirected(source));
            }
            else if (!_terminalRead)
            {
                _terminalRead = true;
                reader = new Thread(() => ReadTerminal(source));
            }
            else
            {
                return;
            }
            reader.IsBackground = true;
            reader.Name = "Keyboard input";
            reader.Start();
        }

        // Console.SetIn replaces Console.In even when standard input is a terminal (as in a test run started from one);
        // the terminal is read only while Console.In still wraps the console's own reader.
        private static bool IsTerminal(TextReader source)
        {
            if (Console.IsInputRedirected)
            {
                return false;
            }
            FieldInfo inner = source.GetType().GetField("_in", BindingFlags.NonPublic | BindingFlags.Instance);
            return inner == null || inner.GetValue(source).GetType().Assembly == typeof(Console).Assembly;
        }

        private static void ReadTerminal(TextReader source)
        {
            while (true)
            {
                ConsoleKeyInfo info = Console.ReadKey(true);
                if ((info.Modifiers & ConsoleModifiers.Alt) != 0)
                {
                    Press(source, Keys.LeftAlt);
                }
                switch (info.Key)
                {
                    case ConsoleKey.UpArrow: Press(source, Keys.Up); break;
                    case ConsoleKey.DownArrow: Press(source, Keys.Down); break;
                    case ConsoleKey.LeftArrow: Press(source, Keys.Left); break;
                    case ConsoleKey.RightArrow: Press(source, Keys.Right); break;
                    case ConsoleKey.Escape: Press(source, Keys.Escape); break;
                    case ConsoleKey.Backspace: Press(source, Keys.Back); break;
                    case ConsoleKey.Enter: Press(source, Keys.Enter); break;
                    default: PressChar(source, info.KeyChar); break;
                }
            }
        }

        private static void ReadRedirected(TextReader source)
        {
            // A second thread pumps characters so that a lone ESC can be told from ESC [ by waiting a little.
            BlockingCollection<int> chars = new BlockingCollection<int>();
            Thread pump = new Thread(() =>
            {
                for (int c = source.Read(); c >= 0; c = source.Read())
                {
                    chars.Add(c);
                }
                chars.CompleteAdding();
            });
            pump.IsBackground = true;
            pump.Start();

            int next = Next(chars, Timeout.Infinite);
            while (next != EndOfInput)
            {
                if (next != 27)
                {
                    PressChar(source, (char)next);
                    next = Next(chars, Timeout.Infinite);
                    continue;
                }
                next = Next(chars, EscapeWaitMilliseconds);
                if (next >= 0 && next != 27 && next != '[')
                {
                    // ESC just before another key is that key with Alt, as terminals send Alt+key
                    Press(source, Keys.LeftAlt);
                    continue;
                }
                if (next != '[')
                {
                    Press(source, Keys.Escape);
                    if (next == NothingYet)
                    {
                        next = Next(chars, Timeout.Infinite);
                    }
                    continue;
                }
                next = Next(chars, Timeout.Infinite);
                switch (next)
                {
                    case 'A': Press(source, Keys.Up); break;
                    case 'B': Press(source, Keys.Down); break;
                    case 'C': Press(source, Keys.Right); break;
                    case 'D': Press(source, Keys.Left); break;
                }
                if (next != EndOfInput)
                {
                    next = Next(chars, Timeout.Infinite);
                }
            }
        }

        private static int Next(BlockingCollection<int> chars, int waitMilliseconds)
        {
            if (chars.TryTake(out int c, waitMilliseconds))
            {
                return c;
            }
            return chars.IsCompleted ? EndOfInput : NothingYet;
        }

        private static void PressChar(TextReader source, char c)
        {
            if (c >= 'a' && c <= 'z')
            {
                Press(source, Keys.A + (c - 'a'));
            }
            else if (c >= 'A' && c <= 'Z')
            {
                Press(source, Keys.LeftShift);
                Press(source, Keys.A + (c - 'A'));
            }
            else if (c >= '0' && c <= '9')
            {
                Press(source, Keys.D0 + (c - '0'));
            }
            else
            {
                switch (c)
                {
                    case '\r': case '\n': Press(source, Keys.Enter); break;
                    case '\b': case (char)127: Press(source, Keys.Back); break;
                    case ' ': Press(source, Keys.Space); break;
                    case '\t': Press(source, Keys.Tab); break;
                    case (char)27: Press(source, Keys.Escape); break;
                }
            }
        }

        private static void Press(TextReader source, Keys key)
        {
            lock (_lock)
            {
                if (source == _source)
                {
                    _lastArrival[key] = Stopwatch.GetTimestamp();
                }
            }
        }
    }
}
