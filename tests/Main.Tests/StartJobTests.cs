/*
 * Start-up and main-menu jobs run through the real game inside a GameHarness. The tests press
 * keys, answer message boxes by their text and wait for a screen type. Then they check the
 * in-memory systemData or the bytes written to the harness's save file. Each test owns a new
 * harness in a using block, so its game and files are disposed at the end. Tests that need an
 * existing save write it with SystemData.GetBuffer before start-up; the others begin from an empty
 * folder.
 */
using System.IO;
using DorvaBex.Main.Localization;
using Main.Game00;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Main.Tests
{
    // The start jobs (J1-J4) driven through the running game: Enter is A, Escape is B, the arrow
    // keys are the D-pad of the controller stand-in. The menu rules themselves are in AsLibTests.
    [Collection("Game")]
    public class StartJobTests
    {
        /// <summary>
        /// Freshly defaulted data, whose buffer is the expected content of a newly created save
        /// file.
        /// </summary>
        static SystemData Defaults()
        {
            SystemData data = new SystemData();
            data.SetDefault();
            return data;
        }

        // J1 from an empty save folder: create the save data, no sharing.
        static MainMenuScreen StartNew(GameHarness h)
        {
            h.WaitFor<PressStartScreen>();
            h.Press(Keys.Enter);
            h.Answer(Strings.PressStart_CreateNewSaveDataQ, Keys.Enter);
            // Declining sharing leaves settings that the first J1 test then expects to match the
            // defaults byte for byte.
            h.Answer(Strings.PressStart_P2PEnableQ, Keys.Escape);
            return h.WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void J1_FirstStartCreatesDefaultSaveDataAndShowsTheTrialMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = StartNew(h);

                // Nine entries show in trial mode; J4 shows eight once trial mode is off.
                Assert.Equal(9, menu.MenuEntries.Count);
                // The file is read back and serialized again before the comparison, so both sides
                // come from GetBuffer.
                Assert.Equal(Defaults().GetBuffer(), new SystemData(File.ReadAllBytes(h.SystemFile)).GetBuffer());
            }
        }

        [Fact]
        public void J1_SavedDataIsLoadedWithoutAnyQuestion()
        {
            using (GameHarness h = new GameHarness())
            {
                SystemData saved = Defaults();
                saved.bgmVolume = 35;
                saved.keyConfig[0].buttomRun = 16u;
                // File.WriteAllBytes does not create missing folders, so the save folder is made
                // first.
                Directory.CreateDirectory(Path.GetDirectoryName(h.SystemFile));
                File.WriteAllBytes(h.SystemFile, saved.GetBuffer());

                h.WaitFor<PressStartScreen>();
                h.Press(Keys.Enter);
                h.WaitFor<MainMenuScreen>();

                Assert.Equal(35, h.Game.systemData.bgmVolume);
                Assert.Equal(16u, h.Game.systemData.keyConfig[0].buttomRun);
            }
        }

        [Fact]
        public void J1_TruncatedSaveDataShowsLoadErrorAndIsRewrittenWithDefaults()
        {
            using (GameHarness h = new GameHarness())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(h.SystemFile));
                // Six bytes are too few for a save file, so loading fails.
                File.WriteAllBytes(h.SystemFile, new byte[] { 1, 0, 0, 0, 0, 0 });

                h.WaitFor<PressStartScreen>();
                h.Press(Keys.Enter);
                h.Answer(Strings.Common_LoadError, Keys.Enter);
                h.WaitFor<MainMenuScreen>();

                // After the error is confirmed, the defaults are written over the short file.
                Assert.Equal(Defaults().GetBuffer(), File.ReadAllBytes(h.SystemFile));
                // The file that failed to load is not held open.
                Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => (new FileInfo(fd).LinkTarget ?? "").StartsWith(h.SystemFile));
            }
        }

        [Fact]
        public void J1_DecliningSaveDataPlaysWithoutStorage()
        {
            using (GameHarness h = new GameHarness())
            {
                h.WaitFor<PressStartScreen>();
                h.Press(Keys.Enter);
                h.Answer(Strings.PressStart_CreateNewSaveDataQ, Keys.Escape);
                h.Answer(Strings.PressStart_NotSaveRun, Keys.Enter);
                h.WaitFor<MainMenuScreen>();

                // There is no storage device and no file, so nothing was written.
                Assert.Null(h.Game.storageDevice);
                Assert.False(File.Exists(h.SystemFile));
            }
        }

        [Fact]
        public void J2_BOnTheMainMenuSavesAndReturnsToTheTitle()
        {
            using (GameHarness h = new GameHarness())
            {
                StartNew(h);
                // The change exists only in memory; the file check below shows that pressing B
                // wrote it.
                h.Game.systemData.bgmVolume = 35;

                h.Press(Keys.Escape);
                h.WaitFor<PressStartScreen>();

                Assert.Equal(35, new SystemData(File.ReadAllBytes(h.SystemFile)).bgmVolume);
            }
        }

        [Fact]
        public void J3_ExitAsksThenSavesAndExits()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = StartNew(h);
                h.Game.systemData.seVolume = 35;

                // Up from the first entry wraps to the last, Exit.
                h.Select(menu, Strings.MainMenu_PlayGame);
                h.Press(Keys.Up);
                Assert.Equal(Strings.MainMenu_Exit, menu.MenuEntries[GameHarness.Selected(menu)].Text);

                // No keeps the menu.
                h.Press(Keys.Enter);
                h.Answer(Strings.MainMenu_ExitQ, Keys.Escape);
                Assert.Same(menu, h.WaitFor<MainMenuScreen>());
                // After answering No, the file still holds the default volume, so declining to
                // exit saves nothing.
                Assert.Equal(Defaults().seVolume, new SystemData(File.ReadAllBytes(h.SystemFile)).seVolume);

                h.Press(Keys.Enter);
                h.Answer(Strings.MainMenu_ExitQ, Keys.Enter);
                h.StepUntil(() => h.Exited, "exit");

                // After answering Yes, the in-memory 35 has reached the file.
                Assert.Equal(35, new SystemData(File.ReadAllBytes(h.SystemFile)).seVolume);
            }
        }

        [Fact]
        public void J4_UnlockFullGameBuysNothingAndTheMenuStaysTrial()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = StartNew(h);
                h.Select(menu, Strings.MainMenu_UnlockFullGame);

                h.Press(Keys.Enter);
                // Gives the game 30 steps to act on the choice before checking that nothing
                // changed.
                h.Step(30);

                Assert.True(Guide.IsTrialMode);
                Assert.Same(menu, h.Top);
                Assert.Equal(9, menu.MenuEntries.Count);

                // Once bought, the menu rebuilds itself without the entry.
                Guide.IsTrialMode = false;
                try
                {
                    MainMenuScreen full = h.WaitFor<MainMenuScreen>(menu);
                    Assert.Equal(8, full.MenuEntries.Count);
                    Assert.DoesNotContain(full.MenuEntries, e => e.Text == Strings.MainMenu_UnlockFullGame);
                }
                finally
                {
                    Guide.IsTrialMode = true;
                }
            }
        }
    }
}
