using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AsLib;
using DorvaBex.Main.Localization;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Main.Tests
{
    /// <summary>
    /// Steps the game as GameHarness.Step does, one 60th of a second of game time a step, but
    /// without waiting that time out in real time, and draws one step in ten, as MonoGame's fixed
    /// step does on a machine that falls behind (several updates, then one draw): a race costs
    /// about a tenth of the time. Menus, boxes and keys go through these steps too.
    /// </summary>
    static class RaceSteps
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        const int DrawEvery = 10;
        static int stepCount;

        static readonly FieldInfo accumulated = typeof(Game).GetField("_accumulatedElapsedTime", Private);
        static readonly FieldInfo previousTicks = typeof(Game).GetField("_previousTicks", Private);
        static readonly FieldInfo gameTimer = typeof(Game).GetField("_gameTimer", Private);
        static readonly FieldInfo platformField = typeof(Game).GetField("Platform", Private);
        static readonly MethodInfo runUIThreadWork = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);

        public static void Step(GameHarness h, int frames)
        {
            object platform = platformField.GetValue(h.Game);
            MethodInfo pumpEvents = platform.GetType().GetMethod("SdlRunLoop", Private);
            System.Diagnostics.Stopwatch timer = (System.Diagnostics.Stopwatch)gameTimer.GetValue(h.Game);
            for (int i = 0; i < frames && !h.Exited; i++)
            {
                // Exactly one step of time is due: Tick runs one update and does not sleep.
                accumulated.SetValue(h.Game, h.Game.TargetElapsedTime);
                previousTicks.SetValue(h.Game, timer.Elapsed.Ticks);
                if (++stepCount % DrawEvery != 0)
                {
                    h.Game.SuppressDraw();
                }
                pumpEvents.Invoke(platform, null);
                h.Game.RunOneFrame();
                runUIThreadWork.Invoke(null, null);
            }
        }

        public static int StepUntil(GameHarness h, Func<bool> condition, string what, int limit)
        {
            int frames = 0;
            for (; frames < limit && !condition(); frames++)
            {
                Step(h, 1);
            }
            Assert.True(condition(), what + " not reached in " + limit + " frames; screens: " + string.Join(", ", h.Game.screenManager.GetScreens().Select(s => s.GetType().Name + "(" + s.ScreenState + ")")));
            return frames;
        }

        public static T WaitFor<T>(GameHarness h, int limit = 600) where T : GameScreen
        {
            StepUntil(h, () => h.Top is T && h.Top.ScreenState == ScreenState.Active, typeof(T).Name + " on top", limit);
            return (T)h.Top;
        }

        /// <summary>
        /// Waits for the message box with this text, then answers it with the key.
        /// </summary>
        public static void Answer(GameHarness h, string message, Keys key)
        {
            StepUntil(h, () => (h.Top is MessageBoxYesNoScreen || h.Top is MessageBoxOKScreen) && GameHarness.Message(h.Top) == message && h.Top.ScreenState == ScreenState.Active, "box \"" + message + "\"", 600);
            Press(h, key);
        }

        /// <summary>
        /// Moves the cursor down until the entry with this text is selected.
        /// </summary>
        public static void Select(GameHarness h, MenuScreen menu, string text)
        {
            for (int i = 0; i < menu.MenuEntries.Count && menu.MenuEntries[GameHarness.Selected(menu)].Text != text; i++)
            {
                Press(h, Keys.Down);
            }
            Assert.Equal(text, menu.MenuEntries[GameHarness.Selected(menu)].Text);
        }

        /// <summary>
        /// Holds controller keys (through the controller stand-in) until they are let go with null.
        /// </summary>
        public static void Hold(GameHarness h, params Keys[] keys)
        {
            h.Game.Components.OfType<VirtualController>().Single().heldKeys = keys;
        }

        /// <summary>
        /// Holds a key for three steps, then lets go for three.
        /// </summary>
        public static void Press(GameHarness h, Keys key)
        {
            Hold(h, key);
            Step(h, 3);
            Hold(h, null);
            Step(h, 3);
        }

        public static GameMain Race(GameHarness h)
        {
            return h.Game.screenManager.GetScreens().OfType<GameMain>().SingleOrDefault();
        }

        /// <summary>
        /// From a fresh save folder: title, new save data without sharing, main menu.
        /// </summary>
        public static MainMenuScreen StartNew(GameHarness h)
        {
            WaitFor<PressStartScreen>(h);
            Press(h, Keys.Enter);
            Answer(h, Strings.PressStart_CreateNewSaveDataQ, Keys.Enter);
            Answer(h, Strings.PressStart_P2PEnableQ, Keys.Escape);
            return WaitFor<MainMenuScreen>(h);
        }

        /// <summary>
        /// Main menu, Play Game (the first time only a warning, so twice), mode select.
        /// </summary>
        public static void PlayGame(GameHarness h, MainMenuScreen menu, string mode)
        {
            Select(h, menu, Strings.MainMenu_PlayGame);
            Press(h, Keys.Enter);
            Answer(h, Strings.MainMenu_FirstPlayWarrning, Keys.Enter);
            WaitFor<MainMenuScreen>(h);
            Press(h, Keys.Enter);
            ModeSelectScreen modeSelect = WaitFor<ModeSelectScreen>(h);
            Select(h, modeSelect, mode);
            Press(h, Keys.Enter);
        }

        /// <summary>
        /// Pages the course select (right) until the page this test wants is shown.
        /// </summary>
        public static T Page<T>(GameHarness h, Func<T, bool> wanted) where T : CourseSelectManuBaseScreen
        {
            for (int i = 0; i < Map.FixedCourseList.Length + 2; i++)
            {
                CourseSelectManuBaseScreen page = WaitFor<CourseSelectManuBaseScreen>(h);
                if (page is T && wanted((T)page))
                {
                    return (T)page;
                }
                Press(h, Keys.Right);
                StepUntil(h, () => h.Top != page, "next page", 60);
            }
            throw new InvalidOperationException("page not found");
        }
    }

    // The race jobs (J5, J6, J8, J11, J12) driven through the running game: Enter is A, Escape is
    // B, C is X (the default Run button), Space is Start, the arrow keys are the D-pad.
    [Collection("Game")]
    public class RaceJobTests
    {
        static CourseSelectFixedCourseScreen Course01(GameHarness h)
        {
            return RaceSteps.Page<CourseSelectFixedCourseScreen>(h, p => p.MenuEntries[0].TextSub == "Course 01");
        }

        static string Container(GameHarness h)
        {
            return Path.Combine(h.SaveRoot, GhostData.DISPLAY_NAME);
        }

        [Fact]
        public void J6_TimeAttackCourse1FinishesSavesRankingAndGhostAndTheNextRunLoadsTheGhost()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = RaceSteps.StartNew(h);
                string gamertag = h.Game.currentGamer.Gamertag;
                RaceSteps.PlayGame(h, menu, Strings.ModeSelect_TimeAttack);
                Course01(h);
                RaceSteps.Press(h, Keys.Enter);

                GameMain race = null;
                RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);
                Assert.Null(race.gameDataList.ghostLocalData);
                Assert.Single(race.character);

                // Hold Run to the goal.
                RaceSteps.Hold(h, Keys.C);
                RaceSteps.StepUntil(h, () => race.state != GameMain.STATE.Run, "goal", 2000);
                Assert.Equal(GameMain.STATE.Goal, race.state);
                Assert.True(race.character[0].goalDone);
                Assert.True(race.character[0].pos.X > 3000);
                RaceSteps.Hold(h, null);

                // The result: the time stops at the goal and stays on screen for 3 s.
                TimeSpan time = race.gameTimeTotal;
                RaceSteps.Step(h, 120);
                Assert.Equal(GameMain.STATE.Goal, race.state);
                Assert.Equal(time, race.gameTimeTotal);

                // Back on course 1, saved: the ranking in system.bin and both ghosts.
                RaceSteps.WaitFor<CourseSelectFixedCourseScreen>(h, 600);
                SystemData saved = new SystemData(File.ReadAllBytes(h.SystemFile));
                SystemData.RankingList ranking = Assert.Single(saved.localRanking);
                Assert.Equal("Course 01", ranking.courseName);
                Assert.Equal(time.Ticks, ranking.ghostTimeTick);
                SystemData.RankingList.Ranking entry = Assert.Single(ranking.ranking);
                Assert.Equal(gamertag, entry.name);
                Assert.Equal(time.Ticks, entry.timeTick);

                GhostData ghost = new GhostData(File.ReadAllBytes(Path.Combine(Container(h), "ghost_System_Local_Course 01.bin")));
                Assert.Equal(time.Ticks, ghost.timeTick);
                Assert.Equal(gamertag, ghost.name);
                // From the start line, one sample every 0.25 s, on past the goal.
                Assert.Equal(new Vector3(310, 0, 40), ghost.data[0]);
                Assert.True(ghost.data.Length > time.TotalSeconds / 0.25);
                Assert.True(ghost.data[(int)(time.TotalSeconds / 0.25)].X > 3000);
                Assert.True(File.Exists(Path.Combine(Container(h), "ghost_System_Online_Course 01.bin")));

                // X shows the local ranking: "1. name" and the time as mm:ss.fff.
                RaceSteps.Press(h, Keys.C);
                RankingScreen rankingScreen = RaceSteps.WaitFor<RankingScreen>(h);
                Assert.Equal("1. " + gamertag, rankingScreen.MenuEntries[0].Text);
                Assert.Equal(string.Format("{0:D2}:{1:D2}.{2:D3}", time.Minutes, time.Seconds, time.Milliseconds), rankingScreen.MenuEntries[0].TextSub);
                RaceSteps.Press(h, Keys.Escape);

                // The next run loads the ghost and shows it running beside the runner.
                Course01(h);
                RaceSteps.Press(h, Keys.Enter);
                RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "second race start", 600);
                Assert.Equal(time.Ticks, race.gameDataList.ghostLocalData.Value.timeTick);
                Assert.Equal(time.Ticks, race.gameDataList.ghostOnlineData.Value.timeTick);
                RaceSteps.Step(h, 30);
                Assert.Equal(GameMain.GhostDisp.Front, race.ghostBlueParticleDisp);
                Assert.Equal(GameMain.GhostDisp.Front, race.ghostRedParticleDisp);
            }
        }

        static readonly FieldInfo hintMessage = typeof(HowToPlayBase).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance);

        static string Field(GameMain race, string name)
        {
            return (string)typeof(GameMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(race);
        }

        [Fact]
        public void J5_HowToPlayAdvancesThroughItsSeventeenHintsWithAAndReturnsToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = RaceSteps.StartNew(h);
                RaceSteps.Select(h, menu, Strings.MainMenu_HowToPlay);
                RaceSteps.Press(h, Keys.Enter);

                string[] hints =
                {
                    Strings.HowToPlay_Game00_Message00_Run, Strings.HowToPlay_Game00_Message01_ZMove,
                    Strings.HowToPlay_Game00_Message02_UpMove, Strings.HowToPlay_Game00_Message03_Attack,
                    Strings.HowToPlay_Game00_Message04_JumpAttack, Strings.HowToPlay_Game00_Message05_Boost,
                    Strings.HowToPlay_Game00_Message06_CourseOut, Strings.HowToPlay_Game00_Message07_Slope,
                    Strings.HowToPlay_Game00_Message08_SpeedDown, Strings.HowToPlay_Game00_Message09_DownFloor,
                    Strings.HowToPlay_Game00_Message10_Boost, Strings.HowToPlay_Game00_Message11_Jump,
                    Strings.HowToPlay_Game00_Message12_Scroll, Strings.HowToPlay_Game00_Message13_CheckPoint,
                    Strings.HowToPlay_Game00_Message14_Goal, Strings.HowToPlay_Game00_Message15_Ghost,
                    Strings.HowToPlay_Game00_Message16_Hint,
                };
                for (int i = 0; i < hints.Length; i++)
                {
                    HowToPlayBase box = RaceSteps.WaitFor<HowToPlayBase>(h, 600);
                    GameMain race = RaceSteps.Race(h);
                    Assert.Equal(hints[i], hintMessage.GetValue(box));
                    Assert.Equal((GameMain.HowToPlayState)(i + 1), race.howToPlayState);
                    if (i == 0)
                    {
                        // Four computer runners; under the first hint runner 0 runs by itself.
                        Assert.Equal(4, race.character.Length);
                        Assert.All(race.character, c => Assert.True(c.com));
                        float x = race.character[0].pos.X;
                        RaceSteps.Step(h, 60);
                        Assert.True(race.character[0].pos.X > x + 20);
                        // The demo ghosts' times in the HUD.
                        Assert.Equal("01:00.000", Field(race, "timeLocal1st"));
                        Assert.Equal("00:30.000", Field(race, "timeOnline1st"));
                    }
                    RaceSteps.Press(h, Keys.Enter);
                    Assert.NotSame(box, h.Top);
                }

                RaceSteps.WaitFor<MainMenuScreen>(h, 600);
                Assert.True(h.Game.systemData.playGameDone);
            }
        }

        [Fact]
        public void J11_PauseStopsTheRaceResumeGoesOnRetryRestartsAndQuitSavesAndLeaves()
        {
            using (GameHarness h = new GameHarness())
            {
                RaceSteps.PlayGame(h, RaceSteps.StartNew(h), Strings.ModeSelect_TimeAttack);
                Course01(h);
                RaceSteps.Press(h, Keys.Enter);
                GameMain race = null;
                RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);
                RaceSteps.Hold(h, Keys.C);
                RaceSteps.Step(h, 60);
                RaceSteps.Hold(h, null);

                // Start pauses: runner and clock stand still.
                RaceSteps.Press(h, Keys.Space);
                PauseMenuScreen pause = RaceSteps.WaitFor<PauseMenuScreen>(h, 60);
                Assert.Equal(new[] { Strings.PauseMenu_ResumeGame, Strings.PauseMenu_RetryGame, Strings.PauseMenu_ButtonConfig, Strings.PauseMenu_QuitGame },
                    pause.MenuEntries.Select(e => e.Text));
                Vector3 pos = race.character[0].pos;
                TimeSpan time = race.gameTimeTotal;
                RaceSteps.Step(h, 30);
                Assert.Equal(pos, race.character[0].pos);
                Assert.Equal(time, race.gameTimeTotal);

                // Resume: the clock runs on.
                RaceSteps.Press(h, Keys.Enter);
                RaceSteps.StepUntil(h, () => race.gameTimeTotal > time, "clock running", 60);
                Assert.True(race.character[0].pos.X > 400);

                // Retry, yes: the race starts over from the line at 00:00.000.
                RaceSteps.Press(h, Keys.Space);
                pause = RaceSteps.WaitFor<PauseMenuScreen>(h, 60);
                RaceSteps.Select(h, pause, Strings.PauseMenu_RetryGame);
                RaceSteps.Press(h, Keys.Enter);
                RaceSteps.Answer(h, Strings.PauseMenu_RetryGameQ, Keys.Enter);
                RaceSteps.StepUntil(h, () => h.Top == race, "race on top", 60);
                Assert.Equal(310, race.character[0].pos.X);
                Assert.Equal(40, race.character[0].pos.Z);
                Assert.Equal(TimeSpan.Zero, race.gameTimeTotal);
                Assert.True(race.state < GameMain.STATE.Run);
                RaceSteps.StepUntil(h, () => race.state == GameMain.STATE.Run, "countdown again", 300);

                // Button config, then B, comes back to the pause menu.
                RaceSteps.Press(h, Keys.Space);
                pause = RaceSteps.WaitFor<PauseMenuScreen>(h, 60);
                RaceSteps.Select(h, pause, Strings.PauseMenu_ButtonConfig);
                RaceSteps.Press(h, Keys.Enter);
                RaceSteps.WaitFor<PauseButtonConfigScreen>(h);
                RaceSteps.Press(h, Keys.Escape);
                pause = RaceSteps.WaitFor<PauseMenuScreen>(h);

                // Quit, yes: system.bin is saved and the main menu comes back.
                Assert.False(new SystemData(File.ReadAllBytes(h.SystemFile)).playGameDone);
                RaceSteps.Select(h, pause, Strings.PauseMenu_QuitGame);
                RaceSteps.Press(h, Keys.Enter);
                RaceSteps.Answer(h, Strings.PauseMenu_QuitGameQ, Keys.Enter);
                RaceSteps.WaitFor<MainMenuScreen>(h, 600);
                Assert.Null(RaceSteps.Race(h));
                Assert.True(new SystemData(File.ReadAllBytes(h.SystemFile)).playGameDone);
            }
        }

        [Fact]
        public void J12_ScoreAttackLocalOnePlayerAndThreeComsFinishScoreAndStandOnThePodium()
        {
            using (GameHarness h = new GameHarness())
            {
                RaceSteps.PlayGame(h, RaceSteps.StartNew(h), Strings.ModeSelect_ScoreAttack);
                PlayGameScreen play = RaceSteps.WaitFor<PlayGameScreen>(h);
                RaceSteps.Select(h, play, Strings.PlayGame_LocalGame);
                RaceSteps.Press(h, Keys.Enter);

                // The lobby: the first pad is seated; A makes it ready, Start starts.
                RaceSteps.WaitFor<JoinPlayerScreen>(h);
                RaceSteps.Press(h, Keys.Enter);
                RaceSteps.Press(h, Keys.Space);
                GameMain race = null;
                RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);
                Assert.Equal(new[] { false, true, true, true }, race.character.Select(c => c.com));
                Assert.Equal(new[] { 70f, 50f, 30f, 10f }, race.character.Select(c => c.pos.Z));

                // Runner 0 runs to the goal, then holds Y for the winner pose; the computers run
                // by themselves.
                RaceSteps.Hold(h, Keys.C);
                RaceSteps.StepUntil(h, () => race.character[0].goalDone, "runner 0 at the goal", 2000);
                RaceSteps.Hold(h, Keys.V);
                RaceSteps.StepUntil(h, () => race.state != GameMain.STATE.Run && race.state != GameMain.STATE.Goal, "everyone at the goal", 3000);
                Assert.All(race.character, c => Assert.True(c.goalDone));

                // Each runner has its own place in the goal order.
                Assert.Equal(4, race.map.goalPointState.index.Distinct().Count());

                RaceSteps.StepUntil(h, () => race.state >= GameMain.STATE.Result, "podium", 300);
                RaceSteps.Hold(h, null);
                Assert.Equal(3, race.character[0].resultwinner);

                // The count-down drops every runner but the one with the most points.
                RaceSteps.StepUntil(h, () => race.state >= GameMain.STATE.ResultBoxtusyutoEnd, "count-down", 600);
                Character winner = Assert.Single(race.character, c => !c.resultBoxtusyuto);
                Assert.Equal(race.character.Max(c => c.point), winner.point);
                RaceSteps.StepUntil(h, () => race.state >= GameMain.STATE.ResultWinner, "winner", 300);
                RaceSteps.StepUntil(h, () => winner.pos.Z >= 120, "winner walks forward", 300);

                // Then back to the main menu, saved.
                RaceSteps.WaitFor<MainMenuScreen>(h, 1200);
                Assert.True(new SystemData(File.ReadAllBytes(h.SystemFile)).playGameDone);
            }
        }

        [Fact]
        public void J8_RandomCourseOfTheShortestLengthChosenOnItsPageIsGeneratedAndRunToTheGoal()
        {
            using (GameHarness h = new GameHarness())
            {
                RaceSteps.PlayGame(h, RaceSteps.StartNew(h), Strings.ModeSelect_TimeAttack);
                CourseSelectRandomCourseScreen page = RaceSteps.Page<CourseSelectRandomCourseScreen>(h, p => true);

                // The full game lets the generator be set: course length down to its minimum.
                Guide.IsTrialMode = false;
                try
                {
                    RaceSteps.Press(h, Keys.Down);
                    Assert.Equal(Strings.CourseSelect_CourseLength, page.MenuEntries[GameHarness.Selected(page)].Text);
                    RaceSteps.Hold(h, Keys.Left);
                    RaceSteps.StepUntil(h, () => page.MenuEntries[1].TextSub == "100", "length 100", 1200);
                    RaceSteps.Hold(h, null);
                    RaceSteps.Press(h, Keys.Up);
                    Assert.Equal(0, GameHarness.Selected(page));
                    RaceSteps.Press(h, Keys.Enter);
                }
                finally
                {
                    Guide.IsTrialMode = true;
                }

                GameMain race = null;
                RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);
                Assert.Equal(Map.CourseType.RandomCreate, race.gameDataList.course.type);

                // Start floor, five plain floors, generated floors filling at most 100 cells
                // (checkpoints aside), goal.
                int begin = race.map.floorListBegin;
                Assert.Equal(Map.FloorType.Floor99_00, race.map.floorList[begin].type);
                Assert.All(race.map.floorList.GetRange(begin + 1, 5), f => Assert.Equal(Map.FloorType.Floor00_00, f.type));
                Assert.Equal(Map.FloorType.Floor92_00, race.map.floorList[race.map.floorListEnd].type);
                int length = 0;
                for (int i = begin + 6; i < race.map.floorListEnd; i++)
                {
                    if (race.map.floorList[i].type != Map.FloorType.Floor91_00)
                    {
                        length += Map.FloorSize[(int)race.map.floorList[i].type];
                    }
                }
                Assert.InRange(length, 100 - Map.FloorSize.Max() + 1, 100);

                RaceSteps.Hold(h, Keys.C);
                RaceSteps.StepUntil(h, () => race.state != GameMain.STATE.Run, "goal", 1500);
                RaceSteps.Hold(h, null);
                Assert.True(race.character[0].goalDone);

                // Back on the random page; the setting is saved, and no ranking or ghost.
                RaceSteps.WaitFor<CourseSelectRandomCourseScreen>(h, 600);
                SystemData saved = new SystemData(File.ReadAllBytes(h.SystemFile));
                Assert.Equal(100, saved.floorCapacityLength);
                Assert.Empty(saved.localRanking);
                Assert.Empty(Directory.GetFiles(Container(h), "ghost_*"));
            }
        }
    }
}