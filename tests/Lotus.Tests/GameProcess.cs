using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TelnoVel.Lotus.Tests
{
    /// <summary>
    /// Runs the game as a player does (Program.Main in its own process), types keys on its
    /// standard input and reads the screens it prints.
    /// </summary>
    public sealed class GameProcess : IDisposable
    {
        readonly Process _process;
        readonly List<string> _screens = new List<string>();
        readonly StringWriter _output = new StringWriter();
        string _current;

        /// <param name="trialOff">run through TrialOffLauncher, as a purchased copy</param>
        public GameProcess(string storage, bool trialOff = false, string gamertag = "Tester")
        {
            string folder = AppContext.BaseDirectory;
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = folder,
            };
            info.ArgumentList.Add(Path.Combine(folder, trialOff ? "Lotus.Tests.dll" : "Lotus.dll"));
            info.Environment["LOTUS_STORAGE"] = storage;
            info.Environment["LOTUS_GAMERTAG"] = gamertag;
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => Collect(e.Data);
            _process.ErrorDataReceived += (s, e) => { lock (_screens) _output.WriteLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        void Collect(string line)
        {
            lock (_screens)
            {
                if (line == null)
                    return;
                _output.WriteLine(line);
                if (line == "-- screen --")
                {
                    _current = "";
                    _screens.Add(_current);
                }
                else if (_current != null)
                {
                    _current += line + "\n";
                    _screens[_screens.Count - 1] = _current;
                }
            }
        }

        public string Output { get { lock (_screens) return _output.ToString(); } }

        public bool HasExited { get { return _process.HasExited; } }

        /// <summary>
        /// Waits until a printed screen holds every one of the texts; returns that screen.
        /// </summary>
        public string WaitFor(params string[] texts)
        {
            return WaitUntil(screen => Array.TrueForAll(texts, t => screen.Contains(t)), string.Join(", ", texts));
        }

        /// <summary>
        /// Waits until a screen printed since the last wait passes the test; returns that screen.
        /// </summary>
        public string WaitUntil(Func<string, bool> test, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end)
            {
                lock (_screens)
                {
                    foreach (string screen in _screens)
                        if (test(screen))
                        {
                            _screens.Clear();
                            _current = null;
                            return screen;
                        }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no screen with: " + what + "\n" + Output);
        }

        static readonly StringTable _strings = new StringTable(Path.Combine(AppContext.BaseDirectory, "StringTable_en-us.xml"));

        /// <summary>
        /// The first words of a string of the game's string table: long texts wrap on screen.
        /// </summary>
        public static string Text(string key)
        {
            string[] words = _strings.Get(key).Split(' ');
            return string.Join(" ", words, 0, Math.Min(3, words.Length));
        }

        /// <summary>
        /// Types the keys one at a time, far enough apart to read as separate presses, and late
        /// enough for a screen that has just come up to have finished its fade and take input.
        /// </summary>
        public void Type(params string[] keys)
        {
            foreach (string key in keys)
            {
                Thread.Sleep(700);
                _process.StandardInput.Write(key);
                _process.StandardInput.Flush();
            }
        }

        /// <summary>
        /// Starts the game with a storage folder of its own and goes from the title to the main menu.
        /// </summary>
        public static GameProcess StartToMainMenu(string storage = null, bool trialOff = false, string gamertag = "Tester")
        {
            var game = new GameProcess(storage ?? Directory.CreateTempSubdirectory().FullName, trialOff, gamertag);
            game.WaitFor(Text("PressAtoStart"));
            game.Type(Enter);
            game.WaitFor(Text("HeaderMainMenu"), Text("MenuItemHelpOptions"));
            return game;
        }

        public const string Enter = "\n", Escape = "\u001b", Up = "\u001b[A", Down = "\u001b[B", Right = "\u001b[C", Left = "\u001b[D";

        public bool WaitForExit(int milliseconds)
        {
            return _process.WaitForExit(milliseconds);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.Dispose();
        }
    }
}
