/*
 * Drives the Help and Options menu and checks the screens against strings looked up in the game's
 * string table. OptionsTests writes a save into a new temporary storage root and starts separate
 * game processes on it, working the menus with typed keys. Those tests check that changed settings
 * reach savegame.xml on exit and come back with unlocks and stats after a restart, and they cover
 * the ship library, the help screens and the trial purchase screen. SettingsTests uses the game
 * running in this process instead: it swaps Console.In for a key queue and Console.Out for a
 * buffer, watches GameInfo and MediaPlayer change, and restores the console and environment in a
 * finally block.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static TelnoVel.Lotus.Tests.GameProcess;

namespace TelnoVel.Lotus.Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// Loaded once from the copy beside the test assembly and shared with SettingsTests, so
        /// every expected label follows the game's own text.
        /// </summary>
        internal static readonly StringTable Strings = new StringTable(Path.Combine(AppContext.BaseDirectory, "StringTable_en-us.xml"));

        // A save as GameInfo.Save writes it: all settings on, campaign unlocked up to mission 5, some stats.
        internal const string Save = "<Lotus><SaveGame><Settings><Vibrate>True</Vibrate><Voice>True</Voice><Music>True</Music>"
            + "<Controls>Simple</Controls><Difficulty>Normal</Difficulty></Settings>"
            + "<Campaign><ScenarioUnlocked>5</ScenarioUnlocked><Stats><TotalPlayTime>93784.5</TotalPlayTime><ScenariosPlayed>4</ScenariosPlayed>"
            + "<ScenariosWon>3</ScenariosWon><PlayerDeaths>2</PlayerDeaths><EnemyShipsAiDestroyed>17</EnemyShipsAiDestroyed><EnemyShipsAiAssists>5</EnemyShipsAiAssists>"
            + "<EnemyShipsHumanDestroyed>1</EnemyShipsHumanDestroyed><EnemyShipsHumanAssists>2</EnemyShipsHumanAssists></Stats></Campaign>"
            + "<Skirmish><Stats><TotalPlayTime>125</TotalPlayTime><ScenariosPlayed>2</ScenariosPlayed><ScenariosWon>1</ScenariosWon><PlayerDeaths>6</PlayerDeaths>"
            + "<EnemyShipsAiDestroyed>9</EnemyShipsAiDestroyed><EnemyShipsAiAssists>4</EnemyShipsAiAssists><EnemyShipsHumanDestroyed>3</EnemyShipsHumanDestroyed>"
            + "<EnemyShipsHumanAssists>7</EnemyShipsHumanAssists></Stats></Skirmish></SaveGame></Lotus>";

        // A storage root holding the save in the container the game opens (named by its title).
        internal static string StorageWithSave(string save)
        {
            // Each call makes a new temporary directory, so no two tests share a save.
            string storage = Directory.CreateTempSubdirectory().FullName;
            // The save's container folder is named by the Title string.
            Directory.CreateDirectory(Path.Combine(storage, Strings.Get("Title")));
            File.WriteAllText(Path.Combine(storage, Strings.Get("Title"), "savegame.xml"), save);
            return storage;
        }

        /// <summary>
        /// Looks a key up and fills its placeholders. For example, LabelStatGamesPlayed with 3, 4
        /// and 75 matches the save's 3 scenarios won of 4 played, which is 75 percent.
        /// </summary>
        static string Get(string key, params object[] args)
        {
            return string.Format(Strings.Get(key), args);
        }

        static string Settings(string vibrate, string voice, string music)
        {
            // Each label is followed by its value, one per line, with a closing newline, so a
            // single WaitFor matches all three settings in their on-screen order.
            return string.Join("\n", Get("LabelVibrate"), Get(vibrate), Get("LabelVoice"), Get(voice), Get("LabelMusic"), Get(music)) + "\n";
        }

        /// <summary>
        /// A caller can pass a Settings block so that those values are awaited on the same screen
        /// as the menu itself.
        /// </summary>
        static GameProcess StartToHelpAndOptions(string storage, bool trialOff, string settings = "")
        {
            var game = StartToMainMenu(storage, trialOff);
            // Four Downs from the main menu's top reach Help and Options.
            game.Type(Down, Down, Down, Down, Enter);
            game.WaitFor(Get("HeaderHelpOptions"), Get("MenuItemStats"), Get("LabelVibrate"), settings);
            return game;
        }

        [Fact]
        public void OptionsAreSavedOnLeavingAndReadBackWithUnlocksAndStatsAfterARestart()
        {
            string storage = StorageWithSave(Save);
            using (var game = StartToHelpAndOptions(storage, true))
            {
                // Four Downs reach Vibrate. Each Left turns the setting under the cursor to No,
                // and each Down in between moves on to Voice and then Music.
                game.Type(Down, Down, Down, Down, Left, Down, Left, Down, Left);
                game.WaitFor(Settings("MenuItemNo", "MenuItemNo", "MenuItemNo"));
                // The first Escape leaves the options; the second Escape, on the main menu, ends
                // the process. The file is read only after the process has exited.
                game.Type(Escape);
                game.WaitFor(Get("HeaderMainMenu"));
                game.Type(Escape);
                // Waits up to 20 seconds; if the process has not exited, the process output
                // becomes the failure message.
                Assert.True(game.WaitForExit(20000), game.Output);
            }
            string saved = File.ReadAllText(Path.Combine(storage, Strings.Get("Title"), "savegame.xml"));
            // Besides the three settings now False, the unlock and the stats from the seeded save
            // must survive the write.
            foreach (string value in new[] { "<Vibrate>False", "<Voice>False", "<Music>False", "<ScenarioUnlocked>5", "<TotalPlayTime>93784.5", "<EnemyShipsHumanAssists>7" })
                Assert.Contains(value, saved);

            // a screen is printed once: the settings read back are awaited with the menu
            using (var game = StartToHelpAndOptions(storage, true, Settings("MenuItemNo", "MenuItemNo", "MenuItemNo")))
            {
                // Three Downs from the top of Help and Options open the stats screen.
                game.Type(Down, Down, Down, Enter);
                // play time over a day shows its total hours
                string stats = game.WaitFor(Get("HeaderStats"), Get("LabelStatGamesPlayed", 3, 4, 75), Get("LabelStatGamesPlayed", 1, 2, 50));
                // The campaign's 93784.5 seconds is 26 h 3 min 4.5 s, shown as 26, 3, 4, and the
                // skirmish's 125 seconds shows as 0, 2, 5. The campaign's 18 destroyed is the
                // save's 17 AI ships plus 1 human ship, while the skirmish's 9, 4 and 3 appear as
                // they stand in the save.
                foreach (string line in new[] { Get("LabelStatTotalPlayTime", 26, 3, 4), Get("LabelStatTotalPlayTime", 0, 2, 5), Get("LabelStatPlayerDeaths", 2),
                    Get("LabelStatPlayerDeaths", 6), Get("LabelStatDestroyed", 18), Get("LabelStatAssists", 7), Get("LabelStatDestroyed", 9), Get("LabelStatAssists", 4), Get("LabelStatDestroyed", 3) })
                    Assert.Contains(line, stats);
            }
        }

        [Fact]
        public void ShipLibraryGoesThroughTheShipsWithLeftAndRight()
        {
            // Starts on an empty storage root with trial on, since the library needs no save.
            using (var game = StartToHelpAndOptions(Directory.CreateTempSubdirectory().FullName, false))
            {
                // Two Downs open the ship library, which starts at ship4.
                game.Type(Down, Down, Enter);
                game.WaitFor(Get("HeaderShipLibrary"), Get("ship4_Name"), Text("ship4_Desc"));
                game.Type(Right);
                game.WaitFor(Get("ship2_Name"), Text("ship2_Desc"));
                // Nineteen more Rights after ship2 reach the crate, and one Left steps back to
                // torpedo2, the entry before it.
                for (int i = 0; i < 19; i++)
                    game.Type(Right);
                game.WaitFor(Get("crate_Name"), Text("crate_Desc"));
                game.Type(Left);
                game.WaitFor(Get("torpedo2_Name"), Text("torpedo2_Desc"));
                game.Type(Escape);
                game.WaitFor(Get("HeaderHelpOptions"), Get("LabelVibrate"));
            }
        }

        [Fact]
        public void HowToPlayScrollsWithTheArrowKeysAndControlsShowsTheLabels()
        {
            using (var game = StartToHelpAndOptions(Directory.CreateTempSubdirectory().FullName, false))
            {
                game.Type(Down, Enter);
                Thread.Sleep(1500);
                game.WaitFor(Get("HeaderHowToPlay"), Text("HowToPlay"));
                // Six Downs scroll the text until it no longer shows whole, while the header must
                // stay on screen.
                game.Type(Down, Down, Down, Down, Down, Down);
                game.WaitUntil(s => s.Contains(Get("HeaderHowToPlay")) && !s.Contains(Text("HowToPlay")), "text scrolled up");
                // Six Ups scroll back to the top, where the whole text shows again.
                game.Type(Up, Up, Up, Up, Up, Up);
                game.WaitFor(Get("HeaderHowToPlay"), Text("HowToPlay"));
                game.Type(Escape);
                game.WaitFor(Get("HeaderHelpOptions"), Get("LabelVibrate"));
                // The cursor comes back on How To Play, so Up selects Controls, the item above it.
                game.Type(Up, Enter);
                game.WaitFor(Get("HeaderControls"), Get("ControlsLT"), Get("ControlsStart"), Get("ControlsRT"), Get("ControlsLeftStick"));
                game.Type(Escape);
                game.WaitFor(Get("HeaderHelpOptions"), Get("LabelVibrate"));
            }
        }

        [Fact]
        public void TrialItemsAndMissionsOpenThePurchaseScreenWhichStaysInTrial()
        {
            // Started with no arguments, so the copy is in trial.
            using (var game = StartToMainMenu())
            {
                // In trial the second main-menu item opens the purchase screen, which offers
                // Unlock and then Back.
                game.Type(Down, Enter);
                game.WaitFor(Text("SellText"), Get("ButtonUnlockFullGame") + "\n" + Get("ButtonBack"));
                // A asks for sign-in (nobody is on LIVE); the game stays in trial
                game.Type(Enter, Escape);
                game.WaitFor(Get("HeaderMainMenu"), Get("MenuItemUnlockFullGame"));
                // This opens the skirmish settings and then its missions. In trial the second
                // mission shows as locked, and Enter on it brings up the purchase screen instead
                // of starting it.
                game.Type(Down, Down, Enter);
                game.WaitFor(Get("LabelDifficulty"));
                game.Type(Enter);
                game.WaitFor(Get("S01_Name"));
                game.Type(Down);
                game.WaitFor(Text("LabelMissionLockedTrial"));
                game.Type(Enter);
                game.WaitFor(Text("SellText"));
                // Leaving the purchase screen returns to a main menu that still offers Unlock Full
                // Game, so the trial has not ended.
                game.Type(Escape);
                game.WaitFor(Get("HeaderMainMenu"), Get("MenuItemUnlockFullGame"));
            }
        }

        [Fact]
        public void ExitGameLeavesThroughThePurchaseScreenInTrial()
        {
            using (var game = StartToMainMenu())
            {
                // Six Downs reach Exit Game. In trial this shows the purchase screen with Exit
                // first, so Enter there ends the process.
                game.Type(Down, Down, Down, Down, Down, Down, Enter);
                game.WaitFor(Text("SellText"), Get("ButtonExitGame") + "\n" + Get("ButtonBack") + "\n" + Get("ButtonUnlockFullGame"));
                game.Type(Enter);
                Assert.True(game.WaitForExit(20000), game.Output);
            }
        }
    }

    /// <summary>
    /// The settings' effects, looked at in the game that runs in this process (GameFixture), with
    /// keys typed on Console.In and screens read from Console.Out.
    /// </summary>
    [Collection("game")]
    public class SettingsTests
    {
        /// <summary>
        /// Read blocks until a key is queued, so the game reading Console.In waits for the test's
        /// keys instead of meeting the end of input.
        /// </summary>
        sealed class KeyInput : TextReader
        {
            internal readonly BlockingCollection<int> Keys = new BlockingCollection<int>();

            public override int Read() => Keys.Take();
        }

        /// <summary>
        /// Handed to the game as Console.In for the length of the test.
        /// </summary>
        readonly KeyInput _input = new KeyInput();
        /// <summary>
        /// Collects everything the game prints once it is installed, in a synchronized wrapper, as
        /// Console.Out.
        /// </summary>
        readonly StringWriter _screens = new StringWriter();

        public SettingsTests(GameFixture game)
        {
        }

        /// <summary>
        /// Each string is one key: its characters are queued together, then 400 ms pass before the
        /// next key so the game can act on it.
        /// </summary>
        void Type(params string[] keys)
        {
            foreach (string key in keys)
            {
                foreach (char c in key)
                    _input.Keys.Add(c);
                Thread.Sleep(400);
            }
        }

        /// <summary>
        /// Polls every 50 ms for up to 30 seconds. On timeout it throws, with everything printed so
        /// far attached.
        /// </summary>
        void WaitUntil(Func<bool> done, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException(what + "\n" + _screens);
                Thread.Sleep(50);
            }
        }

        void WaitForScreen(string text)
        {
            // Only text printed after this call counts, because the search starts at the buffer's
            // length at call time, so an earlier screen cannot satisfy the wait.
            int from = _screens.GetStringBuilder().Length;
            WaitUntil(() => _screens.ToString().IndexOf(text, from, StringComparison.Ordinal) >= 0, text);
        }

        [Fact]
        public void SettingsTakeEffectAndStorageStaysOffUntilTheTrialEnds()
        {
            StringTable strings = OptionsTests.Strings;
            // Seeds a save with every setting False and only mission 1 unlocked, so it is clear
            // whether the game read it.
            string storage = OptionsTests.StorageWithSave(OptionsTests.Save.Replace(">True<", ">False<").Replace("Unlocked>5", "Unlocked>1"));
            // The environment variable and both console streams are kept here and restored in the
            // finally block.
            string oldStorage = Environment.GetEnvironmentVariable("LOTUS_STORAGE");
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            Environment.SetEnvironmentVariable("LOTUS_STORAGE", storage);
            Console.SetIn(_input);
            Console.SetOut(TextWriter.Synchronized(_screens));
            try
            {
                // the title screen plays the music
                WaitUntil(() => MediaPlayer.State == MediaState.Playing, "title screen");
                Type(Enter);
                WaitForScreen(strings.Get("MenuItemUnlockFullGame"));
                // trial: no storage device, the save is not read
                GameInfo info = GameMain.Instance.Info;
                // In trial the save is not read, so GameInfo keeps every setting on despite the
                // save's False values.
                Assert.True(info.music && info.voice && info.vibrate);

                Type(Down, Down, Down, Down, Enter);
                WaitForScreen(strings.Get("LabelVibrate"));
                Type(Down, Down, Down, Down, Left);
                WaitUntil(() => !info.vibrate, "vibrate off");
                Type(Down, Left);
                WaitUntil(() => !info.voice, "voice off");
                // With voice off, queuing a voice line returns null; once voice is back on, the
                // same call returns a value.
                Assert.Null(GameMain.Instance.Voice.QueueVoice("Epilogue1"));
                Type(Down, Left);
                WaitUntil(() => MediaPlayer.State == MediaState.Stopped, "music stopped");
                // Right on Music turns it back on, and the music plays again.
                Type(Right);
                WaitUntil(() => MediaPlayer.State == MediaState.Playing, "music playing again");
                Type(Up, Right);
                WaitUntil(() => info.voice, "voice on");
                Assert.NotNull(GameMain.Instance.Voice.QueueVoice("Epilogue1"));
                Type(Escape);
                WaitForScreen(strings.Get("MenuItemUnlockFullGame"));
                Thread.Sleep(500);
                // The seeded file already says False, while music is on again in the game, so
                // finding Music False shows the trial session left the file alone. The storage
                // prompt was never printed either.
                Assert.Contains("<Music>False", File.ReadAllText(Path.Combine(storage, strings.Get("Title"), "savegame.xml")));
                Assert.DoesNotContain(strings.Get("ButtonSelectStorageDevice"), _screens.ToString());

                // bought while the purchase screen is up: it closes, and the storage prompt (X) reads the save
                Type(Down, Enter);
                WaitForScreen(GameProcess.Text("SellText"));
                // Clearing Guide's trial flag while the purchase screen is up stands for the
                // purchase.
                TrialOffLauncher.SetTrialMode(false);
                WaitForScreen(strings.Get("ButtonSelectStorageDevice"));
                // X answers the storage prompt, and the save is read.
                Type("x");
                WaitUntil(() => GameMain.Instance.Storage.IsStorageLoaded, "save loaded");
                WaitUntil(() => MediaPlayer.State == MediaState.Stopped, "music off from the save");
                // After loading, the save's False values replace the settings chosen in trial:
                // music stops, and voice and vibrate are off.
                Assert.False(info.voice || info.vibrate);
            }
            finally
            {
                // the game stays up for the other tests of the collection: as it was, bar the storage device
                GameMain.Instance.Info.music = GameMain.Instance.Info.voice = GameMain.Instance.Info.vibrate = true;
                TrialOffLauncher.SetTrialMode(true);
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                // Restored last, after the trial flag and the console streams.
                Environment.SetEnvironmentVariable("LOTUS_STORAGE", oldStorage);
            }
        }
    }
}
