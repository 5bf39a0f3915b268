/*
 * Checks that a network race hands its course and random state to a client. A host and a client
 * share a System Link session in this one process. The host's Map is built from a three-floor
 * course with the generator seeded 7. The client's Map is built from no floors with a different
 * seed. The client must end with the same floors and the same next random number as the host.
 */
using System;
using System.Linq;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Main.Tests
{
    // A packet the race writes, read back by the race: the course the host's Map sends to each
    // client at the start of a network race (Map.Update.cs), over a System Link session of this process.
    [Collection("Game")]
    public class RacePacketTests : IClassFixture<MapFixture>
    {
        static GameMain Screen(NetworkSession session, EditCourseData.Floor[] floors)
        {
            GameMain.GameDataList data = new GameMain.GameDataList();
            data.course = new GameMain.GameDataList.CourseData();
            data.course.type = Map.CourseType.CourseListCreate;
            data.course.floorList = floors;
            GameMain screen = new GameMain(session, data);
            screen.playerNum = 2;
            return screen;
        }

        static EditCourseData.Floor Floor(Map.FloorType type, float scaleY, float bulgeSpeed)
        {
            EditCourseData.Floor floor = new EditCourseData.Floor();
            floor.floorType = (int)type;
            floor.editScaleY = scaleY;
            floor.editBulgeSpeed = bulgeSpeed;
            return floor;
        }

        [Fact]
        public void TheHostsCourseAndRandomSeedReachTheClient()
        {
            SignedInGamer[] hostGamer = { new SignedInGamer("Host", PlayerIndex.Three) };
            SignedInGamer[] clientGamer = { new SignedInGamer("Client", PlayerIndex.Four) };
            // Create allows two gamers and no private slots, and the client joins the first
            // session Find returns.
            using (NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, hostGamer, 2, 0, new NetworkSessionProperties()))
            using (NetworkSession client = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, clientGamer, new NetworkSessionProperties())[0]))
            {
                EditCourseData.Floor[] floors =
                {
                    Floor(Map.FloorType.Floor01_10, 1.5f, 2.25f),
                    Floor(Map.FloorType.Floor91_00, 1f, 0f),
                    Floor(Map.FloorType.Floor04_02, 1f, 0f),
                };
                Program.game.random = new Random(7);
                Map sent = new Map(Screen(host, floors));
                // Taken right after the host's Map is built, so it reflects every draw the
                // constructor made.
                int hostNext = Program.game.random.Next();

                Program.game.random = new Random(99);
                // Reseeded to 99 and given an empty floor list, so any floors and any matching
                // random draw on this side can only come from the host.
                Map received = new Map(Screen(client, new EditCourseData.Floor[0]));

                Assert.Equal(sent.floorList.Select(f => Tuple.Create(f.type, f.editScaleY, f.editBulgeSpeed)),
                             received.floorList.Select(f => Tuple.Create(f.type, f.editScaleY, f.editBulgeSpeed)));
                // Both lists being empty would also pass the equality above, so this requires the
                // edited first floor, with its 1.5 scale, to arrive.
                Assert.Contains(received.floorList, f => f.type == Map.FloorType.Floor01_10 && f.editScaleY == 1.5f);
                Assert.Equal(hostNext, Program.game.random.Next());
            }
        }
    }
}
