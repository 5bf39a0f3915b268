using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AsLib;
using DorvaBex.Main.Localization;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Main.Tests
{
    /// <summary>
    /// Steps a race as GameHarness.Step does, one 60th of a second of game time a step, without
    /// waiting that time out in real time, and draws one step in ten, as MonoGame's fixed step
    /// does on a machine that falls behind (several updates, then one draw).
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

        public static T WaitFor<T>(GameHarness h, int limit) where T : GameScreen
        {
            StepUntil(h, () => h.Top is T && h.Top.ScreenState == ScreenState.Active, typeof(T).Name + " on top", limit);
            return (T)h.Top;
        }

        /// <summary>
        /// Holds controller keys (through the controller stand-in) until they are let go with null.
        /// </summary>
        public static void Hold(GameHarness h, params Keys[] keys)
        {
            h.Game.Components.OfType<VirtualController>().Single().heldKeys = keys;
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
            h.WaitFor<PressStartScreen>();
            h.Press(Keys.Enter);
            h.Answer(Strings.PressStart_CreateNewSaveDataQ, Keys.Enter);
            h.Answer(Strings.PressStart_P2PEnableQ, Keys.Escape);
            return h.WaitFor<MainMenuScreen>();
        }

        /// <summary>
        /// Main menu, Play Game (the first time only a warning, so twice), mode select.
        /// </summary>
        public static void PlayGame(GameHarness h, MainMenuScreen menu, string mode)
        {
            h.Select(menu, Strings.MainMenu_PlayGame);
            h.Press(Keys.Enter);
            h.Answer(Strings.MainMenu_FirstPlayWarrning, Keys.Enter);
            h.WaitFor<MainMenuScreen>();
            h.Press(Keys.Enter);
            ModeSelectScreen modeSelect = h.WaitFor<ModeSelectScreen>();
            h.Select(modeSelect, mode);
            h.Press(Keys.Enter);
        }

        /// <summary>
        /// Pages the course select (right) until the page this test wants is shown.
        /// </summary>
        public static T Page<T>(GameHarness h, Func<T, bool> wanted) where T : CourseSelectManuBaseScreen
        {
            for (int i = 0; i < Map.FixedCourseList.Length + 2; i++)
            {
                CourseSelectManuBaseScreen page = h.WaitFor<CourseSelectManuBaseScreen>();
                if (page is T && wanted((T)page))
                {
                    return (T)page;
                }
                h.Press(Keys.Right);
                h.StepUntil(() => h.Top != page, "next page");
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
                h.Press(Keys.Enter);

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
                h.Press(Keys.C);
                RankingScreen rankingScreen = h.WaitFor<RankingScreen>();
                Assert.Equal("1. " + gamertag, rankingScreen.MenuEntries[0].Text);
                Assert.Equal(string.Format("{0:D2}:{1:D2}.{2:D3}", time.Minutes, time.Seconds, time.Milliseconds), rankingScreen.MenuEntries[0].TextSub);
                h.Press(Keys.Escape);

                // The next run loads the ghost and shows it running beside the runner.
                Course01(h);
                h.Press(Keys.Enter);
                RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "second race start", 600);
                Assert.Equal(time.Ticks, race.gameDataList.ghostLocalData.Value.timeTick);
                Assert.Equal(time.Ticks, race.gameDataList.ghostOnlineData.Value.timeTick);
                RaceSteps.Step(h, 30);
                Assert.Equal(GameMain.GhostDisp.Front, race.ghostBlueParticleDisp);
                Assert.Equal(GameMain.GhostDisp.Front, race.ghostRedParticleDisp);
            }
        }
    }
}
