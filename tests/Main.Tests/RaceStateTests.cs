using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AsLib;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Main.Game00.Map.FloorType;

namespace Main.Tests
{
    // The rules a race rests on, on races loaded as the menus load them (GameMain on a course the
    // test lays out) and stepped as the game runs.
    [Collection("Game")]
    public class RaceStateTests
    {
        static GameMain.GameDataList.CharacterData Player(GameHarness h)
        {
            SignedInGamer gamer = h.Game.currentGamer;
            GameMain.GameDataList.CharacterData chara = new GameMain.GameDataList.CharacterData();
            chara.AvatarDescription = AvatarDescription.CreateRandom().Description;
            chara.AvatarRandomDescription = AvatarDescription.CreateRandom().Description;
            chara.Gamer = gamer;
            chara.GamerProfile = gamer.GetProfile();
            chara.GamerIcon = Texture2D.FromStream(h.Game.GraphicsDevice, chara.GamerProfile.GetGamerPicture());
            chara.GamerTag = gamer.Gamertag;
            return chara;
        }

        static GameMain.GameDataList.CharacterData Com(int seat)
        {
            GameMain.GameDataList.CharacterData chara = new GameMain.GameDataList.CharacterData();
            chara.AvatarDescription = AvatarDescription.CreateRandom().Description;
            chara.AvatarRandomDescription = AvatarDescription.CreateRandom().Description;
            chara.GamerTag = "COM" + (seat + 1);
            chara.Com = true;
            return chara;
        }

        /// <summary>
        /// From the main menu, loads a race as the course select and the lobby do, on a course of
        /// these floors, and steps to the start signal. Time Attack has one runner on the first
        /// pad; Score Attack has four, the first `players` on pads and the rest computers.
        /// </summary>
        static GameMain StartRace(GameHarness h, RunData.GameMode mode, int players, GhostData? ghost, params Map.FloorType[] floors)
        {
            RaceSteps.StartNew(h);
            h.Game.runData.gameMode = mode;
            h.Game.runData.runMode = RunData.RunMode.Game;

            GameMain.GameDataList data = new GameMain.GameDataList();
            data.chara = new GameMain.GameDataList.CharacterData[mode == RunData.GameMode.TimeAttack ? 1 : 4];
            for (int i = 0; i < data.chara.Length; i++)
            {
                data.chara[i] = i < players ? Player(h) : Com(i);
            }
            data.course = new GameMain.GameDataList.CourseData();
            data.course.name = "Rules";
            data.course.dataIndex = -1;
            data.course.creatorName = "";
            data.course.type = Map.CourseType.CourseListCreate;
            data.course.floorList = floors.Select(f => new EditCourseData.Floor { floorType = (int)f, editScaleY = 1 }).ToArray();
            data.ghostLocalData = ghost;

            LoadingScreen.Load(h.Game.screenManager, true, null, null, new GameMain(null, data));
            GameMain race = null;
            RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);
            return race;
        }

        /// <summary>
        /// The runner's states frame by frame, repeats dropped.
        /// </summary>
        static void Record(List<CharacterBase.STATE> states, Character runner)
        {
            if (states.Count == 0 || states[states.Count - 1] != runner.state)
            {
                states.Add(runner.state);
            }
        }

        static void AssertInOrder(List<CharacterBase.STATE> states, params CharacterBase.STATE[] expected)
        {
            int at = 0;
            foreach (CharacterBase.STATE state in expected)
            {
                at = states.IndexOf(state, at);
                Assert.True(at >= 0, state + " not in order in " + string.Join(", ", states));
                at++;
            }
        }

        [Fact]
        public void RunnerBoostsJumpsIsKnockedDownAndScoresAtTheCheckpointAndTheGoal()
        {
            using (GameHarness h = new GameHarness())
            {
                GameMain race = StartRace(h, RunData.GameMode.TimeAttack, 1, null,
                    Floor00_00, Floor00_00, Floor00_00, Floor04_10, Floor00_00, Floor00_00, Floor05_04,
                    Floor00_00, Floor00_00, Floor00_00, Floor00_00, Floor00_00, Floor00_00,
                    Floor00_00, Floor00_00, Floor00_00, Floor00_00, Floor00_00, Floor00_00,
                    Floor03_00, Floor00_00, Floor00_00, Floor00_00, Floor00_00, Floor91_00, Floor00_00, Floor00_00);
                Character runner = race.character[0];
                List<CharacterBase.STATE> states = new List<CharacterBase.STATE>();
                Assert.Equal(CharacterBase.STATE.Stand, runner.state);
                Assert.Equal(1, runner.boostNum);

                // The boost floor pays boosts three at a time; the jump floor sends the runner up
                // off the ground, then it lands.
                RaceSteps.Hold(h, Keys.C);
                RaceSteps.StepUntil(h, () => { Record(states, runner); return runner.state == CharacterBase.STATE.Jump; }, "jump", 300);
                Assert.True(runner.vec.Y > 0);
                Assert.True(runner.boostNum > 1);
                Assert.Equal(0, (runner.boostNum - 1) % 3);
                RaceSteps.StepUntil(h, () => { Record(states, runner); return runner.state == CharacterBase.STATE.Run; }, "landed and running", 300);

                // A (the boost button) spends one boost for a dash past top speed, which eases off.
                int boosts = runner.boostNum;
                RaceSteps.Hold(h, Keys.C, Keys.Enter);
                RaceSteps.StepUntil(h, () => runner.boostNum != boosts, "boost", 5);
                Assert.Equal(boosts - 1, runner.boostNum);
                Assert.True(runner.vec.X > 6, "dash " + runner.vec.X);
                RaceSteps.Hold(h, Keys.C);
                RaceSteps.Step(h, 40);
                Assert.Equal(boosts - 1, runner.boostNum);
                Assert.InRange(runner.vec.X, 3, 4.5f);

                // The down floor knocks the runner down (-20); it gets up and runs on.
                RaceSteps.StepUntil(h, () => { Record(states, runner); return runner.state == CharacterBase.STATE.DownFront; }, "down", 300);
                Assert.Equal(-20, runner.point);
                RaceSteps.StepUntil(h, () => { Record(states, runner); return runner.state == CharacterBase.STATE.Run; }, "up and running", 300);
                AssertInOrder(states,
                    CharacterBase.STATE.Stand, CharacterBase.STATE.Run, CharacterBase.STATE.Jump, CharacterBase.STATE.Landing,
                    CharacterBase.STATE.Run, CharacterBase.STATE.DownFront, CharacterBase.STATE.DownNowFront,
                    CharacterBase.STATE.DownUpFront, CharacterBase.STATE.Run);

                // First through the checkpoint (+400) and the goal (+2000), which ends the run.
                RaceSteps.StepUntil(h, () => runner.point != -20, "checkpoint", 300);
                Assert.Equal(-20 + 400, runner.point);
                Assert.Same(runner, race.map.checkPointState[0].index[0]);
                RaceSteps.StepUntil(h, () => race.state != GameMain.STATE.Run, "goal", 300);
                Assert.Equal(GameMain.STATE.Goal, race.state);
                Assert.True(runner.goalDone);
                Assert.Equal(-20 + 400 + 2000, runner.point);
                Assert.Same(runner, race.map.goalPointState.index[0]);
                RaceSteps.Hold(h, null);
            }
        }

        // The stick lean a computer steers toward on flat ground: Easy -0.1, Normal 0.25, Hard 0.5
        // of the full 40 degrees.
        static float Lean(float stick)
        {
            return stick * MathHelper.ToRadians(40);
        }

        [Fact]
        public void ComputersTakeTheirLevelFromTheirRankLeanByLevelAndSteerBackFromTheEdges()
        {
            using (GameHarness h = new GameHarness())
            {
                GameMain race = StartRace(h, RunData.GameMode.ScoreAttack, 1, null, Enumerable.Repeat(Floor00_00, 60).ToArray());
                Character[] c = race.character;

                // The player leads (standing): the computers behind are Normal (2nd), Hard, Hard.
                // (All stay near the middle of the screen, where a computer does not boost.)
                float x = race.camera.scrollPos.X;
                c[0].SetPos(new Vector3(x + 150, 0, 70));
                c[1].SetPos(new Vector3(x + 100, 0, 50));
                c[2].SetPos(new Vector3(x + 60, 0, 30));
                c[3].SetPos(new Vector3(x + 20, 0, 10));
                RaceSteps.Step(h, 20);
                Assert.Equal(Lean(0.25f), c[1].swayX, 2);
                Assert.Equal(Lean(0.5f), c[2].swayX, 2);
                Assert.Equal(Lean(0.5f), c[3].swayX, 2);

                // A computer leads: the first two are Easy and lean back, the third Normal.
                float gauge = c[0].boostGage;
                x = race.camera.scrollPos.X;
                c[0].SetPos(new Vector3(x - 200, 0, 70));
                c[1].SetPos(new Vector3(x + 120, 0, 50));
                c[2].SetPos(new Vector3(x + 80, 0, 30));
                c[3].SetPos(new Vector3(x + 40, 0, 10));
                RaceSteps.Step(h, 20);
                Assert.Equal(Lean(-0.1f), c[1].swayX, 2);
                Assert.Equal(Lean(-0.1f), c[2].swayX, 2);
                Assert.Equal(Lean(0.25f), c[3].swayX, 2);

                // At either edge of the course a computer steers back onto it.
                c[1].SetPos(new Vector3(c[1].pos.X, 0, 74));
                c[3].SetPos(new Vector3(c[3].pos.X, 0, 6));
                RaceSteps.Step(h, 20);
                Assert.True(c[1].pos.Z < 71, "from 74 to " + c[1].pos.Z);
                Assert.True(c[3].pos.Z > 9, "from 6 to " + c[3].pos.Z);

                // Meanwhile the standing player fell off the back of the screen once: back in from
                // above, -100 points and half a boost gauge.
                Assert.Equal(-100, c[0].point);
                Assert.InRange(c[0].boostGage - gauge, 0.5f, 0.53f);
                Assert.Equal(CharacterBase.STATE.Jump, c[0].state);
            }
        }

        static readonly FieldInfo characterSort = typeof(GameMain).GetField("characterSort", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void CheckpointAndGoalPayByArrivalAndThePodiumRanksByPointsThenGoalOrder()
        {
            using (GameHarness h = new GameHarness())
            {
                GameMain race = StartRace(h, RunData.GameMode.ScoreAttack, 0, null,
                    Floor00_00, Floor00_00, Floor91_00, Floor00_00, Floor00_00);
                Character[] c = race.character;
                int[] before = c.Select(r => r.point).ToArray();

                // Each arrival at the checkpoint and at the goal pays by its order: 400, 200, 100,
                // 50 and 2000, 1000, 500, 250.
                int[] checkpointPay = new int[4];
                int[] goalPay = new int[4];
                RaceSteps.StepUntil(h, () =>
                {
                    for (int n = 0; n < 4; n++)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (race.map.checkPointState[0].index[n] == c[i] && checkpointPay[n] == 0)
                            {
                                checkpointPay[n] = c[i].point - before[i];
                            }
                            if (race.map.goalPointState.index[n] == c[i] && goalPay[n] == 0)
                            {
                                goalPay[n] = c[i].point - before[i];
                            }
                        }
                    }
                    before = c.Select(r => r.point).ToArray();
                    return c.All(r => r.goalDone);
                }, "everyone at the goal", 1500);
                Assert.Equal(new[] { 400, 200, 100, 50 }, checkpointPay);
                Assert.Equal(new[] { 2000, 1000, 500, 250 }, goalPay);

                // With points 100, 300, 100, 200 in goal order, the podium is 2nd, 4th, then the
                // two tied runners in goal order.
                CharacterBase[] order = race.map.goalPointState.index;
                Character[] g = order.Cast<Character>().ToArray();
                g[0].point = 100;
                g[1].point = 300;
                g[2].point = 100;
                g[3].point = 200;
                RaceSteps.StepUntil(h, () => race.state == GameMain.STATE.Result, "result", 600);
                Assert.Equal(new[] { g[1], g[3], g[0], g[2] }, (List<Character>)characterSort.GetValue(race));

                // The count-down drops the lowest first, then the next; the winner stays up.
                RaceSteps.StepUntil(h, () => g[0].resultBoxtusyuto, "first drop", 300);
                Assert.True(g[2].resultBoxtusyuto);
                Assert.False(g[3].resultBoxtusyuto);
                int frames = RaceSteps.StepUntil(h, () => g[3].resultBoxtusyuto, "second drop", 300);
                Assert.InRange(frames, 80, 100);
                RaceSteps.StepUntil(h, () => race.state == GameMain.STATE.ResultBoxtusyutoEnd, "count-down end", 300);
                Assert.False(g[1].resultBoxtusyuto);
            }
        }

        static readonly FieldInfo ghostReplayData = typeof(GameMain).GetField("ghostReplayData", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo particles = typeof(ParticleSystem).GetField("particles", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo firstFreeParticle = typeof(ParticleSystem).GetField("firstFreeParticle", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void GhostSamplesTheRunnerEveryQuarterSecondAndPlaysASavedGhostBackBlendedBetweenItsSamples()
        {
            using (GameHarness h = new GameHarness())
            {
                // A saved ghost 100 further on every sample, of 1 h 2 min 3.456 s.
                GhostData ghost = new GhostData();
                ghost.name = "Ghost";
                ghost.timeTick = new TimeSpan(0, 1, 2, 3, 456).Ticks;
                ghost.data = Enumerable.Range(0, 40).Select(k => new Vector3(310 + 100 * k, 0, 40)).ToArray();
                GameMain race = StartRace(h, RunData.GameMode.TimeAttack, 1, ghost, Enumerable.Repeat(Floor00_00, 40).ToArray());
                Character runner = race.character[0];

                // The HUD shows its time as mm:ss.fff, hours folded into minutes.
                Assert.Equal("62:03.456", (string)typeof(GameMain).GetField("timeLocal1st", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(race));

                List<Vector3> positions = new List<Vector3> { runner.pos };
                int shown = 0;
                RaceSteps.Hold(h, Keys.C);
                for (int f = 1; f <= 60; f++)
                {
                    int free = (int)firstFreeParticle.GetValue(race.ghostBlueParticle);
                    RaceSteps.Step(h, 1);
                    positions.Add(runner.pos);

                    // Shown at the samples blended by the ghost clock, at half the runner's height.
                    double point = race.gameTimeTotalGhost.TotalSeconds / GhostData.SaveTime.TotalSeconds;
                    Vector3 expected = Vector3.Lerp(ghost.data[(int)point], ghost.data[(int)point + 1], (float)(point - (int)point)) + new Vector3(0, 9, 0);
                    int added = (int)firstFreeParticle.GetValue(race.ghostBlueParticle);
                    if (race.ghostBlueParticleDisp == GameMain.GhostDisp.Front && added != free)
                    {
                        ParticleVertex[] vertices = (ParticleVertex[])particles.GetValue(race.ghostBlueParticle);
                        int last = (added + vertices.Length / 4 - 1) % (vertices.Length / 4);
                        Vector3 at = vertices[last * 4].Position + race.camera.scrollPosPrev + race.ghostBlueParticle.PositionOffset;
                        Assert.Equal(expected.X, at.X, 2);
                        Assert.Equal(expected.Y, at.Y, 2);
                        Assert.Equal(expected.Z, at.Z, 2);
                        shown++;
                    }
                }
                RaceSteps.Hold(h, null);
                Assert.True(shown >= 30, "shown " + shown);

                // This run is sampled from the start signal, every 15 steps (0.25 s). (The
                // collision worker may still be lifting the runner off the floor when a step's
                // position is read here, so Y is compared loosely.)
                List<Vector3> samples = (List<Vector3>)ghostReplayData.GetValue(race);
                Assert.Equal(5, samples.Count);
                for (int k = 0; k < samples.Count; k++)
                {
                    Assert.Equal(positions[15 * k].X, samples[k].X);
                    Assert.Equal(positions[15 * k].Y, samples[k].Y, 0.1f);
                    Assert.Equal(positions[15 * k].Z, samples[k].Z);
                }
            }
        }

        [Fact]
        public void RankingListNumbersTiesAlikeAndShowsTimesAsMinutesSecondsMilliseconds()
        {
            using (GameHarness h = new GameHarness())
            {
                List<SystemData.RankingList.Ranking> ranking = new List<SystemData.RankingList.Ranking>
                {
                    new SystemData.RankingList.Ranking { name = "a", timeTick = TimeSpan.FromSeconds(10).Ticks },
                    new SystemData.RankingList.Ranking { name = "b", timeTick = TimeSpan.FromSeconds(10).Ticks },
                    new SystemData.RankingList.Ranking { name = "c", timeTick = new TimeSpan(0, 0, 1, 2, 345).Ticks },
                    new SystemData.RankingList.Ranking { name = "d", timeTick = new TimeSpan(0, 1, 2, 3, 456).Ticks },
                };
                RankingScreen screen = new RankingScreen("Ranking", ranking, -1);

                Assert.Equal(new[] { "1. a", "1. b", "3. c", "4. d" }, screen.MenuEntries.Take(4).Select(e => e.Text));
                // Hours are dropped from the ranking's times.
                Assert.Equal(new[] { "00:10.000", "00:10.000", "01:02.345", "02:03.456" }, screen.MenuEntries.Take(4).Select(e => e.TextSub));
                Assert.Equal("5. " + DorvaBex.Main.Localization.Strings.Ranking_UnknownName, screen.MenuEntries[4].Text);
                Assert.Equal(DorvaBex.Main.Localization.Strings.Ranking_UnknownTime, screen.MenuEntries[4].TextSub);
            }
        }
    }
}
