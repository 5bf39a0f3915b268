/*
 * MapFixture starts one game through GameHarness and waits for its static load, then MapTests
 * builds Map objects from hand-made course data and checks what they hold. Each map is made
 * through a bare GameMain screen carrying only a course, so random, fixed and edited courses all
 * go through the same Map constructor. AssertFrame checks the layout every Map must keep: filler,
 * a Floor99_00 marker, the course, a Floor92_00 marker, then filler. The tests share Program.game,
 * whose random source is reseeded before each random map. GroundHeight casts rays into each
 * floor's collision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AsLib;
using Main.Game00;
using Microsoft.Xna.Framework;
using Xunit;

namespace Main.Tests
{
    // Map's floor models and collision are the game's own static data: the fixture starts the game
    // (GameHarness: needs a display) and waits for its static load, which builds every floor's
    // collision from the placeholder models (floorsize.md's rule: a box FloorSize x 20 long, 80
    // wide, 40 deep, its top at 0).
    public sealed class MapFixture : IDisposable
    {
        /// <summary>
        /// The height GroundHeight must find near both ends of every floor; the collision test
        /// compares against it to three decimal places.
        /// </summary>
        public const float FloorTop = 0f;

        /// <summary>
        /// A field initializer runs before the constructor body, so the game is started and has
        /// stepped its first frame before the static load is asked for.
        /// </summary>
        readonly GameHarness harness = new GameHarness();

        public MapFixture()
        {
            GameMain.LoadStartStaticData();
            // If the join returns false, the fixture fails at construction and so does every test
            // in this class.
            Assert.True(GameMain.JoinEndStaticData());
        }

        public void Dispose()
        {
            // The harness waits for the loader again, closes the game and clears the process-wide
            // statics, so the next class in the Game collection starts afresh.
            harness.Dispose();
        }
    }

    /// <summary>
    /// Shares the Game collection with the other game tests, so it never runs beside another game
    /// that uses the same statics.
    /// </summary>
    [Collection("Game")]
    public class MapTests : IClassFixture<MapFixture>
    {
        /// <summary>
        /// Only the course and playerNum are set; the random test expects goalPointState.index to
        /// have as many entries as this player count.
        /// </summary>
        static GameMain Screen(GameMain.GameDataList.CourseData course)
        {
            GameMain.GameDataList data = new GameMain.GameDataList();
            data.course = course;
            GameMain screen = new GameMain(null, data);
            screen.playerNum = 4;
            return screen;
        }

        /// <summary>
        /// Used for both FixedListCreate and CourseListCreate, each floor given as
        /// EditCourseData.Floor.
        /// </summary>
        static GameMain.GameDataList.CourseData ListCourse(Map.CourseType type, EditCourseData.Floor[] floors)
        {
            GameMain.GameDataList.CourseData course = new GameMain.GameDataList.CourseData();
            course.type = type;
            course.floorList = floors;
            return course;
        }

        /// <summary>
        /// The scale range 0.75 to 1.25 and bulge speed range 1 to 3 set here are the bounds the
        /// bulging test checks against.
        /// </summary>
        static GameMain.GameDataList.CourseData RandomCourse(int[] param, int length, int checkPoint, int bulge)
        {
            GameMain.GameDataList.CourseData course = new GameMain.GameDataList.CourseData();
            course.type = Map.CourseType.RandomCreate;
            course.randomParam = param;
            course.floorCapacityLength = length;
            course.floorCheckPointLength = checkPoint;
            course.floorEditBaseScaleYMin = 0.75f;
            course.floorEditBaseScaleYMax = 1.25f;
            course.floorEditBulgePercentage = bulge;
            course.floorEditBulgeSpeedMin = 1.0f;
            course.floorEditBulgeSpeedMax = 3.0f;
            return course;
        }

        static Map RandomMap(int seed, GameMain.GameDataList.CourseData course)
        {
            // Map draws from Program.game.random, so reseeding before each construction makes two
            // maps from one seed and one course identical.
            Program.game.random = new Random(seed);
            return new Map(Screen(course));
        }

        // The floors a course holds between its start and goal markers.
        static List<Map.Floor> Course(Map map)
        {
            // With floorListBegin 10 and floorListEnd 20 this returns indices 11 to 19, nine
            // floors, leaving out both markers.
            return map.floorList.GetRange(map.floorListBegin + 1, map.floorListEnd - map.floorListBegin - 1);
        }

        /// <summary>
        /// Exactly FloorEndSepalate filler floors must follow the end marker; with 30 floors and
        /// the end at 25 that is four.
        /// </summary>
        static void AssertFrame(Map map)
        {
            Assert.Equal(Map.FloorType.Floor99_00, map.floorList[map.floorListBegin].type);
            Assert.Equal(Map.FloorType.Floor92_00, map.floorList[map.floorListEnd].type);
            Assert.All(map.floorList.Take(map.floorListBegin), f => Assert.Equal(Map.FloorType.Floor00_00, f.type));
            Assert.Equal(Map.FloorEndSepalate, map.floorList.Count - map.floorListEnd - 1);
            Assert.All(map.floorList.Skip(map.floorListEnd + 1), f => Assert.Equal(Map.FloorType.Floor00_00, f.type));
        }

        [Fact]
        public void RandomCourseFromSeedHasTheLengthAndMixItsParametersAsk()
        {
            // Only flat trapezoids and boosts are weighted; filler may come in between.
            int[] param = { 100, 0, 0, 0, 100, 0, 0, 0 };
            Map map = RandomMap(1234, RandomCourse(param, 600, 100, 0));
            Map again = RandomMap(1234, RandomCourse(param, 600, 100, 0));

            AssertFrame(map);
            // Same seed and same parameters must give the same floor sequence.
            Assert.Equal(Course(map).Select(f => f.type), Course(again).Select(f => f.type));

            // Five filler floors follow the start, then the generated floors.
            Assert.All(Course(map).Take(5), f => Assert.Equal(Map.FloorType.Floor00_00, f.type));
            List<Map.Floor> course = Course(map).Skip(5).ToList();

            Map.FloorType[] allowed = map.Random_TrapezoidNormal.Concat(map.Random_Boost).Concat(new[] { Map.FloorType.Floor00_00 }).ToArray();
            // Checkpoint floors are left out here and checked by the length replay below.
            List<Map.Floor> floors = course.Where(f => f.type != Map.FloorType.Floor91_00).ToList();
            Assert.All(floors, f => Assert.Contains(f.type, allowed));
            Assert.Contains(floors, f => map.Random_TrapezoidNormal.Contains(f.type));
            Assert.Contains(floors, f => map.Random_Boost.Contains(f.type));
            // With bulge percentage 0, no generated floor is scaled: ScaleY stays 1 three seconds
            // in.
            Assert.All(floors, f => Assert.Equal(1f, f.ScaleY(TimeSpan.FromSeconds(3))));

            // It stops at the first floor that would pass the length; a checkpoint follows each
            // floor that crosses a multiple of the checkpoint length.
            int length = 0;
            int checkPoints = 0;
            for (int i = 0; i < course.Count; i++)
            {
                // A checkpoint may only appear right after a floor that crosses a multiple of 100,
                // so finding one here fails the test.
                Assert.NotEqual(Map.FloorType.Floor91_00, course[i].type);
                int size = Map.FloorSize[(int)course[i].type];
                // Replays the generator: at length 90 a floor of size 20 gives 90 / 100 = 0 and
                // 110 / 100 = 1, so the next floor must be a checkpoint, and its size is added
                // before the crossing floor's own.
                if (length / 100 != (length + size) / 100)
                {
                    // Steps over the checkpoint so the loop resumes at the next generated floor.
                    i++;
                    Assert.Equal(Map.FloorType.Floor91_00, course[i].type);
                    length += Map.FloorSize[(int)Map.FloorType.Floor91_00];
                    checkPoints++;
                }
                length += size;
            }
            // Generation stops when the next floor would pass 600, so the total is at least 600
            // minus the largest floor size plus one, and at most 600 plus one checkpoint.
            Assert.InRange(length, 600 - Map.FloorSize.Max() + 1, 600 + Map.FloorSize[(int)Map.FloorType.Floor91_00]);
            // The total covers the five leading fillers and the course, not the markers or the
            // outer filler.
            Assert.Equal(map.floorListTotalSize, 5 * Map.FloorSize[(int)Map.FloorType.Floor00_00] + length);
            // checkPointState has at least ten entries even when fewer checkpoints were placed.
            Assert.Equal(Math.Max(checkPoints, 10), map.checkPointState.Length);
            Assert.Equal(4, map.goalPointState.index.Length);

            // Every floor that can scale bulges when the percentage is 100, within the ranges.
            Map bulging = RandomMap(99, RandomCourse(new[] { 0, 100, 0, 0, 0, 100, 0, 0 }, 400, 0, 100));
            // A checkpoint length of 0 places no checkpoints at all.
            Assert.DoesNotContain(Course(bulging), f => f.type == Map.FloorType.Floor91_00);
            foreach (Map.Floor f in Course(bulging).Skip(5).Where(f => f.type != Map.FloorType.Floor00_00))
            {
                if (bulging.ScaleYEnableFloor.Contains(f.type))
                {
                    Assert.InRange(f.editScaleY, 0.75f, 1.25f);
                    Assert.InRange(f.editBulgeSpeed, 1.0f, 3.0f);
                    // The live scale at one second stays inside the edit range widened by
                    // BulgeWidth on both sides.
                    Assert.InRange(f.ScaleY(TimeSpan.FromSeconds(1)), 0.75f * (1 - Map.Floor.BulgeWidth), 1.25f * (1 + Map.Floor.BulgeWidth));
                }
                else
                {
                    // A floor that cannot scale must come from the jump set and keep scale 1 and
                    // bulge speed 0.
                    Assert.Contains(f.type, bulging.Random_Jump);
                    Assert.Equal(1f, f.editScaleY);
                    Assert.Equal(0f, f.editBulgeSpeed);
                }
            }
        }

        [Fact]
        public void FixedCoursesBuildTheirLayoutBetweenStartAndGoal()
        {
            // Twenty fixed courses, each with its own name.
            Assert.Equal(20, Map.FixedCourseList.Length);
            Assert.Equal(20, Map.FixedCourseList.Select(c => c.name).Distinct().Count());
            int before = 0;
            foreach (EditCourseData fixedCourse in Map.FixedCourseList)
            {
                Map map = new Map(Screen(ListCourse(Map.CourseType.FixedListCreate, fixedCourse.floorList)));

                AssertFrame(map);
                // The fixed layout is copied verbatim between the markers.
                Assert.Equal(fixedCourse.floorList.Select(f => (Map.FloorType)f.floorType), Course(map).Select(f => f.type));
                Assert.All(fixedCourse.floorList, f => Assert.InRange(f.floorType, 0, (int)Map.FloorType.Floor91_00));

                int checkPoints = fixedCourse.floorList.Count(f => f.floorType == (int)Map.FloorType.Floor91_00);
                Assert.True(checkPoints > 0);
                Assert.Equal(Math.Max(checkPoints, 10), map.checkPointState.Length);

                // Longer along the list, and within what the editor allows.
                Assert.True(map.floorListTotalSize > before);
                Assert.True(map.floorListTotalSize + 2 < Map.FloorCapacityMax);
                before = map.floorListTotalSize;
            }
        }

        [Fact]
        public void EditedCourseFloorsRoundTripThroughEditCourseData()
        {
            EditCourseData data = new EditCourseData();
            data.name = "Edited";
            data.creatorName = "Runner";
            data.courseSharingName = "";
            data.floorList = new EditCourseData.Floor[]
            {
                new EditCourseData.Floor { floorType = (int)Map.FloorType.Floor01_20, editScaleY = 1.5f, editBulgeSpeed = 2.5f },
                new EditCourseData.Floor { floorType = (int)Map.FloorType.Floor91_00, editScaleY = 1f, editBulgeSpeed = 0f },
                new EditCourseData.Floor { floorType = (int)Map.FloorType.Floor05_04, editScaleY = 1f, editBulgeSpeed = 0f },
            };
            data.localRanking = new List<SystemData.RankingList.Ranking>();
            data.onlineRanking = new List<SystemData.RankingList.Ranking>();
            data.evaluation = new List<EditCourseData.Evaluation>();
            // Written with GetBuffer(true) and read back with the matching constructor before any
            // map uses it.
            EditCourseData read = new EditCourseData(data.GetBuffer(true), true);

            // The edit operations below run with the run mode set to Edit and with a camera and
            // the map attached to the screen.
            Program.game.runData.runMode = RunData.RunMode.Edit;
            GameMain screen = Screen(ListCourse(Map.CourseType.CourseListCreate, read.floorList));
            screen.camera = new Camera(screen);
            Map map = new Map(screen);
            screen.map = map;
            AssertFrame(map);

            // Edits through the editor's own operations; the markers stay where they are.
            Assert.False(map.InsertFloorList(map.floorListBegin, Map.FloorType.Floor04_13, false));
            Assert.True(map.InsertFloorList(map.floorListEnd, Map.FloorType.Floor04_13, false));
            Assert.True(map.ReplaseFloorList(map.floorListBegin + 3, Map.FloorType.Floor06_01));
            Assert.False(map.RemoveFloorList(map.floorListEnd));
            // Trace: 01_20, 91_00, 05_04 gains 04_13 at the end, 05_04 becomes 06_01, then 91_00
            // is removed, leaving 01_20, 06_01, 04_13.
            Assert.True(map.RemoveFloorList(map.floorListBegin + 2));
            AssertFrame(map);

            // Saved as the edit pause menu saves it, written and read back.
            data.floorList = Course(map).Select(f => new EditCourseData.Floor { floorType = (int)f.type, editScaleY = f.editScaleY, editBulgeSpeed = f.editBulgeSpeed }).ToArray();
            read = new EditCourseData(data.GetBuffer(true), true);
            Map reopened = new Map(Screen(ListCourse(Map.CourseType.CourseListCreate, read.floorList)));

            Assert.Equal(
                new[] { Map.FloorType.Floor01_20, Map.FloorType.Floor06_01, Map.FloorType.Floor04_13 },
                Course(reopened).Select(f => f.type));
            // The first floor keeps its scale and bulge speed through both round trips.
            Assert.Equal(1.5f, Course(reopened)[0].editScaleY);
            Assert.Equal(2.5f, Course(reopened)[0].editBulgeSpeed);
            Assert.Equal(map.floorListTotalSize, reopened.floorListTotalSize);
        }

        // The ground under (x, z) of one floor, found as the runners' collision finds it: the
        // column's planes that face up, hit by a ray straight down.
        static float? GroundHeight(Map.FloorCollisionList collision, float x, float z)
        {
            // Vector3.Down has unit length, so a hit at distance t lies at height 1000 - t.
            Vector3 origin = new Vector3(x, 1000f, z);
            Vector3 down = Vector3.Down;
            float? height = null;
            int column = (int)(x / Map.FloorSapalateSize);
            foreach (Map.FloorCollisionList.Block block in collision.block)
            {
                // Blocks whose range for this column is negative, or that have no entry for it,
                // hold nothing under the point.
                if (column < 0 || column >= block.planeCollisionArea.Length || block.planeCollisionArea[column].rectLeftMin < 0)
                {
                    continue;
                }
                for (int j = block.planeCollisionArea[column].rectLeftMin; j <= block.planeCollisionArea[column].rectRightMax; j++)
                {
                    Map.FloorCollisionList.Plane plane = block.plane[j];
                    // Only planes facing up can be ground; walls and undersides are skipped.
                    if (Vector3.Dot(plane.normal, Vector3.Up) <= 0f)
                    {
                        continue;
                    }
                    float t = 0f, u = 0f, v = 0f;
                    if (AsCollision.Line_Triangle(ref origin, ref down, ref collision.pos[plane.face[0]], ref collision.pos[plane.face[1]], ref collision.pos[plane.face[2]], ref t, ref u, ref v))
                    {
                        // The highest hit is kept, so stacked planes give the topmost surface.
                        height = Math.Max(height ?? float.MinValue, origin.Y - t);
                    }
                }
            }
            // Null when no upward plane lies under the point, as past a floor's end.
            return height;
        }

        [Fact]
        public void EveryFloorHasGroundWhereARunnerStandsAndNonePastItsEnd()
        {
            for (int type = 0; type < (int)Map.FloorType.MAX; type++)
            {
                Map.FloorCollisionList collision = Map.floorCollision[type];
                // A floor's length in world units is its FloorSize times FloorSapalateSize.
                float length = Map.FloorSize[type] * Map.FloorSapalateSize;

                Assert.Equal(length, collision.boundingBox.Max.X);
                // Each plane's priority must match the table entry for its material.
                Assert.All(collision.plane, p => Assert.Equal(Map.MaterialPriority[p.material], p.materialAlgoPriority));
                // Ground must be found just inside the start and just inside the end, and none ten
                // units past the end.
                Assert.Equal(MapFixture.FloorTop, GroundHeight(collision, 10f, 40f).Value, 3);
                Assert.Equal(MapFixture.FloorTop, GroundHeight(collision, length - 10f, 10f).Value, 3);
                Assert.Null(GroundHeight(collision, length + 10f, 40f));
            }
            // The first plane of Floor04_13 must carry the Mat_Boost3 material.
            Assert.Equal(Map.MaterialType.Mat_Boost3, Map.floorCollision[(int)Map.FloorType.Floor04_13].plane[0].material);
        }
    }
}
