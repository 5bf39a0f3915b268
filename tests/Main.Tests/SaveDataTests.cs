/*
 * Save-data serialization and the ranking and evaluation list rules are checked here without
 * running the game. Each round-trip test fills an object and turns it into bytes with GetBuffer.
 * It rebuilds the object through the byte-array constructor and compares fields. It then cuts
 * bytes off the end and expects EndOfStreamException instead of a partly filled object. The list
 * tests call AddRanking and AddEvaluation again and again on one list, checking order, replacement
 * and the size limit after each call. Every test builds its own data, so none depends on another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Main;
using Microsoft.Xna.Framework;
using Xunit;

namespace Main.Tests
{
    public class SaveDataTests
    {
        // AddRanking and AddEvaluation use no state of the game, so they are called on an
        // instance that was never constructed (constructing one opens a window).
        static GameStateManagementGame Rules()
        {
            // GetUninitializedObject runs no constructor and no field initializer, so every field
            // of the result is zero or null, and any call that read instance state would see those
            // values.
            return (GameStateManagementGame)RuntimeHelpers.GetUninitializedObject(typeof(GameStateManagementGame));
        }

        /// <summary>
        /// Builds a ranking row with only a name and a time, the two values the course ranking
        /// checks below read back.
        /// </summary>
        static SystemData.RankingList.Ranking Entry(string name, long tick)
        {
            SystemData.RankingList.Ranking r = new SystemData.RankingList.Ranking();
            r.name = name;
            r.timeTick = tick;
            return r;
        }

        [Fact]
        public void SystemDataRoundTripsAndRejectsTruncatedFile()
        {
            SystemData data = new SystemData();
            data.SetDefault();
            data.playGameDone = true;
            data.keyConfig[2].buttomAttack = 16u;
            data.bgmVolume = 35;
            data.p2pShare = true;
            data.randomParam[7] = 9;
            data.floorEditBulgeSpeedMax = 2.5f;
            // No list for "Course A" exists yet, so this call creates one; it becomes
            // localRanking[0], which is read back below.
            Rules().AddRanking(data.localRanking, "Course A", "Runner", 1234L, false, SystemData.FixedLocalRankingMax);

            byte[] buffer = data.GetBuffer();
            SystemData read = new SystemData(buffer);

            Assert.True(read.playGameDone);
            Assert.Equal(4, read.keyConfig.Length);
            Assert.Equal(16u, read.keyConfig[2].buttomAttack);
            // 64 is not set in this test but comes from SetDefault, so untouched defaults are
            // checked to survive the round trip as well.
            Assert.Equal(64u, read.keyConfig[0].buttomRun);
            Assert.Equal(35, read.bgmVolume);
            Assert.True(read.p2pShare);
            Assert.Equal(9, read.randomParam[7]);
            Assert.Equal(2.5f, read.floorEditBulgeSpeedMax);
            Assert.Equal("Course A", read.localRanking[0].courseName);
            Assert.Equal(1234L, read.localRanking[0].ranking[0].timeTick);
            // Nothing was added online, so the list must read back as an empty collection, not a
            // missing one.
            Assert.Empty(read.onlineRanking);

            // With the last ten bytes gone, the reader runs out of data.
            byte[] truncated = new byte[buffer.Length - 10];
            Array.Copy(buffer, truncated, truncated.Length);
            Assert.Throws<EndOfStreamException>(() => new SystemData(truncated));
        }

        [Fact]
        public void EditCourseDataRoundTripsInBothForms()
        {
            EditCourseData course = new EditCourseData();
            course.uniqueKey = 77;
            course.newFlag = true;
            course.dataIndex = 3;
            course.creatorName = "Maker";
            course.courseSharingName = "Shared";
            course.courseSharingEnable = true;
            course.name = "Loop";
            // Setting fields straight on array elements works only because Floor is a value type
            // whose default elements already exist; the Assert.Equal calls below compare those
            // element values.
            course.floorList = new EditCourseData.Floor[2];
            course.floorList[0].floorType = 5;
            course.floorList[1].floorType = 82;
            course.floorList[1].editScaleY = 1.25f;
            course.localRanking = new List<SystemData.RankingList.Ranking> { Entry("A", 10) };
            course.onlineRanking = new List<SystemData.RankingList.Ranking>();
            course.ghostLocalTimeTick = 10;
            course.ghostOnlineTimeTick = long.MaxValue;
            course.evaluation = new List<EditCourseData.Evaluation>();
            Rules().AddEvaluation(course.evaluation, "Rater", 3, EditCourseData.EditEvaluationMax);

            // Passing true on both sides selects the full form, which keeps dataIndex, newFlag,
            // courseSharingName, the local ranking and the local ghost time.
            EditCourseData all = new EditCourseData(course.GetBuffer(true), true);
            Assert.Equal(3, all.dataIndex);
            Assert.True(all.newFlag);
            Assert.Equal("Shared", all.courseSharingName);
            Assert.Equal("Loop", all.name);
            Assert.Equal(course.floorList, all.floorList);
            Assert.Equal("A", all.localRanking[0].name);
            Assert.Equal(10L, all.ghostLocalTimeTick);
            // The single evaluation of 3 added above gives a total of 3.
            Assert.Equal(3, all.GetEvaluationTotal());

            // The shared form leaves out what belongs to this machine only.
            EditCourseData shared = new EditCourseData(course.GetBuffer(false), false);
            // Fields left out of the shared form come back as the reader's defaults: -1 for
            // dataIndex, an empty sharing name, and long.MaxValue for the local ghost time,
            // although the source held 10.
            Assert.Equal(-1, shared.dataIndex);
            Assert.Equal("", shared.courseSharingName);
            Assert.Equal(77L, shared.uniqueKey);
            Assert.Equal(course.floorList, shared.floorList);
            Assert.Equal(long.MaxValue, shared.ghostLocalTimeTick);

            byte[] buffer = course.GetBuffer(true);
            byte[] truncated = new byte[buffer.Length / 2];
            Array.Copy(buffer, truncated, truncated.Length);
            Assert.Throws<EndOfStreamException>(() => new EditCourseData(truncated, true));
        }

        [Fact]
        public void GhostDataRoundTripsClampedAndRejectsTruncatedFile()
        {
            GhostData ghost = new GhostData();
            ghost.courseName = "Course A";
            ghost.uniqueKey = 5;
            ghost.dataIndex = -1;
            ghost.mode = GhostData.Mode.System;
            ghost.type = GhostData.Type.Local;
            ghost.name = "Runner";
            ghost.timeTick = 999;
            ghost.data = new[] { new Vector3(12.7f, 3f, 40f), new Vector3(70000f, -5f, 300f) };

            byte[] buffer = ghost.GetBuffer();
            GhostData read = new GhostData(buffer);

            Assert.Equal("Course A", read.courseName);
            Assert.Equal(GhostData.Mode.System, read.mode);
            Assert.Equal(999L, read.timeTick);
            // The values read back show the stored precision: 12.7 comes back as 12, an X of 70000
            // is held at 65535, a Y of -5 rises to 0 and a Z of 300 is held at 255, while whole
            // values in range stay the same.
            Assert.Equal(new Vector3(12f, 3f, 40f), read.data[0]);
            Assert.Equal(new Vector3(ushort.MaxValue, 0f, byte.MaxValue), read.data[1]);
            // The file name depends only on fields that survive the round trip, so both objects
            // give the same name.
            Assert.Equal(GhostData.GetFileName(ghost), GhostData.GetFileName(read));

            byte[] truncated = new byte[buffer.Length - 3];
            Array.Copy(buffer, truncated, truncated.Length);
            Assert.Throws<EndOfStreamException>(() => new GhostData(truncated));
        }

        [Fact]
        public void AddRankingKeepsOrderBestTimePerNameAndMaximum()
        {
            GameStateManagementGame game = Rules();
            List<SystemData.RankingList> lists = new List<SystemData.RankingList>();

            // Times arrive out of order but are kept ascending (100, 200, 300), and all three
            // calls share the one list created for course "C".
            Assert.True(game.AddRanking(lists, "C", "B", 300, false, 3));
            Assert.True(game.AddRanking(lists, "C", "A", 100, false, 3));
            Assert.True(game.AddRanking(lists, "C", "D", 200, false, 3));
            Assert.Single(lists);
            Assert.Equal(new[] { "A", "D", "B" }, lists[0].ranking.ConvertAll(r => r.name));

            // The same name keeps only its best time; a slower time changes nothing.
            Assert.False(game.AddRanking(lists, "C", "A", 150, false, 3));
            // B improves from 300 to 50, so its row is replaced and moves to the front.
            Assert.True(game.AddRanking(lists, "C", "B", 50, false, 3));
            Assert.Equal(new[] { "B", "A", "D" }, lists[0].ranking.ConvertAll(r => r.name));

            // Past the maximum the slowest entry drops out.
            Assert.True(game.AddRanking(lists, "C", "E", 60, false, 3));
            Assert.Equal(new[] { "B", "E", "A" }, lists[0].ranking.ConvertAll(r => r.name));

            // With the same name allowed, a name can stand twice.
            Assert.True(game.AddRanking(lists[0].ranking, "B", 55, true, 3));
            Assert.Equal(new[] { "B", "B", "E" }, lists[0].ranking.ConvertAll(r => r.name));

            // A new course name starts a second list instead of joining the first one.
            Assert.True(game.AddRanking(lists, "Other", "A", 1, false, 3));
            Assert.Equal(2, lists.Count);
        }

        [Fact]
        public void AddEvaluationPutsNewRatersFirstAndReplacesChangedRating()
        {
            GameStateManagementGame game = Rules();
            List<EditCourseData.Evaluation> evaluation = new List<EditCourseData.Evaluation>();

            Assert.True(game.AddEvaluation(evaluation, "A", 3, 2));
            // B is inserted at index 0, ahead of the earlier rater A.
            Assert.True(game.AddEvaluation(evaluation, "B", -1, 2));
            Assert.Equal("B", evaluation[0].name);
            // The same rater giving the same rating changes nothing and returns false.
            Assert.False(game.AddEvaluation(evaluation, "A", 3, 2));
            // A changed rating replaces the value in place: A stays at index 1 rather than moving
            // to the front.
            Assert.True(game.AddEvaluation(evaluation, "A", -2, 2));
            Assert.Equal(-2, evaluation[1].evaluation);
            Assert.Equal(2, evaluation.Count);

            // C goes to the front and, with a maximum of 2, A at the end drops out.
            Assert.True(game.AddEvaluation(evaluation, "C", 1, 2));
            Assert.Equal(new[] { "C", "B" }, evaluation.ConvertAll(e => e.name));
        }
    }
}
