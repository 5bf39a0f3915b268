/*
 * Tests the AsCollision geometry the runners depend on, against one floor triangle at Y = 0. A
 * runner box is tested triangle by triangle against that floor, and its push-out depth and turned
 * bounds are checked. A downward ray is cast at the floor. Capsules are tested against a capsule,
 * a sphere and a line.
 */
using System;
using AsLib;
using Microsoft.Xna.Framework;
using Xunit;

namespace Main.Tests
{
    // The collision rules the runners rest on: the map box against a floor face, the shadow ray,
    // and the capsule tests between runners and attacks. Pure geometry, no GraphicsDevice.
    public class RaceRulesTests
    {
        // A floor top at Y = 0, wound clockwise seen from above as the floor models are.
        static Vector3 floorA = new Vector3(0, 0, 0);
        /// <summary>
        /// With floorA this is a right triangle covering X ≥ 0, Z ≥ 0 and X/60 + Z/80 ≤ 1. The
        /// point (20, 40) gives 0.33 + 0.5 = 0.83, which is inside, while any X over 60 is outside.
        /// </summary>
        static Vector3 floorB = new Vector3(60, 0, 0);
        static Vector3 floorC = new Vector3(0, 0, 80);

        // The runner's map box as CharacterBase makes it: centre 18 up, half extents 7, 18, 6.
        static AsCollision.OBB RunnerBox(Vector3 feet, float yaw)
        {
            AsCollision.OBB box = new AsCollision.OBB();
            box.pos = feet + new Vector3(0, 18, 0);
            box.length[0] = 7;
            box.length[1] = 18;
            box.length[2] = 6;
            box.rot = Quaternion.CreateFromYawPitchRoll(yaw, 0, 0);
            box.Update();
            return box;
        }

        static bool BoxTouchesFloor(AsCollision.OBB box)
        {
            Vector3 a = Vector3.Zero, b = Vector3.Zero, c = Vector3.Zero;
            // A box has six faces of two triangles each, and the first triangle found crossing the
            // floor decides.
            for (int k = 0; k < 12; k++)
            {
                box.GetTriangle(k, ref a, ref b, ref c);
                if (AsCollision.Triangle_Triangle(ref a, ref b, ref c, ref floorA, ref floorB, ref floorC))
                    return true;
            }
            return false;
        }

        [Fact]
        public void FloorTopFacesUp()
        {
            Vector3 normal = Vector3.Zero;
            AsCollision.PlaneNormal(ref floorA, ref floorB, ref floorC, ref normal);
            // Equal is exact here, so the normal must come out of unit length and pointing +Y for
            // this winding.
            Assert.Equal(Vector3.Up, normal);
        }

        [Fact]
        public void SunkBoxTouchesTheFloorAndIsPushedOutByItsDepth()
        {
            // Feet at Y -0.5 put the box from -0.5 to 35.5, with its bottom 0.5 under the floor at
            // a point inside the triangle.
            AsCollision.OBB box = RunnerBox(new Vector3(20, -0.5f, 40), 0.3f);
            Assert.True(BoxTouchesFloor(box));

            Vector3 normal = Vector3.Up;
            float depth = 0;
            AsCollision.OBB_Plane(ref box, ref floorA, ref normal, ref depth);
            // A yaw-only turn keeps the bottom face level, so the depth is the full 0.5 at any
            // angle.
            Assert.Equal(0.5f, depth, 3);

            // CollisionMap moves the runner by depth + 0.001 along the normal: then clear.
            AsCollision.OBB pushed = RunnerBox(new Vector3(20, -0.5f + depth + 0.001f, 40), 0.3f);
            // Moved up by 0.501, the bottom sits at Y 0.001, just above the plane.
            Assert.False(BoxTouchesFloor(pushed));
        }

        [Fact]
        public void BoxBesideOrAboveTheFloorDoesNotTouchIt()
        {
            Assert.False(BoxTouchesFloor(RunnerBox(new Vector3(20, 2, 40), 0)));
            // This box is sunk like the one above, but at X 90 its X span of 83 to 97 lies past
            // the floor's edge at 60.
            Assert.False(BoxTouchesFloor(RunnerBox(new Vector3(90, -0.5f, 40), 0)));
        }

        [Fact]
        public void TurnedBoxBoundsHoldItsCorners()
        {
            AsCollision.OBB box = RunnerBox(new Vector3(0, 0, 0), MathHelper.PiOver4);
            // Half extents 7 and 6 turned 45 degrees reach (7 + 6) / sqrt(2) along X and Z.
            float reach = 13 / (float)Math.Sqrt(2);
            Assert.Equal(reach, box.boundingBox.Max.X, 3);
            Assert.Equal(-reach, box.boundingBox.Min.Z, 3);
            // Yaw does not tilt the box, so Y still runs from the feet to 36 above them.
            Assert.Equal(0, box.boundingBox.Min.Y, 3);
            Assert.Equal(36, box.boundingBox.Max.Y, 3);
        }

        [Fact]
        public void ShadowRayHitsTheFloorBelowOnly()
        {
            Vector3 origin = new Vector3(10, 200, 10);
            Vector3 down = Vector3.Down;
            float t = 0, u = 0, v = 0;
            Assert.True(AsCollision.Line_Triangle(ref origin, ref down, ref floorA, ref floorB, ref floorC, ref t, ref u, ref v));
            // The direction is unit length, so t is the distance down to the floor: 200.
            Assert.Equal(200, t, 3);

            Vector3 outside = new Vector3(70, 200, 60);
            // At (70, 60), X/60 alone is already over 1.
            Assert.False(AsCollision.Line_Triangle(ref outside, ref down, ref floorA, ref floorB, ref floorC, ref t, ref u, ref v));
            Vector3 up = Vector3.Up;
            // From above the floor, pointing up misses, because the ray only runs forward along
            // its direction.
            Assert.False(AsCollision.Line_Triangle(ref origin, ref up, ref floorA, ref floorB, ref floorC, ref t, ref u, ref v));
        }

        static AsCollision.Capsule Runner(Vector3 pos)
        {
            AsCollision.Capsule c = new AsCollision.Capsule();
            c.posA = pos + new Vector3(0, -18, 0);
            c.posB = pos + new Vector3(0, 18, 0);
            c.radius = 6;
            return c;
        }

        [Fact]
        public void RunnersTouchWithinTwoRadiiAndGetTheirNearestPoints()
        {
            AsCollision.Capsule a = Runner(new Vector3(0, 18, 10));
            AsCollision.Capsule b = Runner(new Vector3(0, 30, 21));
            Vector3 pa = Vector3.Zero, pb = Vector3.Zero;
            // The axes, at Z 10 and Z 21, overlap in Y from 12 to 36 and lie 11 apart. That is
            // under the 12 of both radii together, and the nearest points differ only in Z.
            Assert.True(AsCollision.Capsule_Capsule(ref a, ref b, ref pa, ref pb));
            Assert.Equal(11, Vector3.Distance(pa, pb), 3);
            Assert.Equal(pa.Y, pb.Y, 3);

            AsCollision.Capsule far = Runner(new Vector3(0, 18, 23));
            // At Z 23 the gap between the axes is 13, more than 12.
            Assert.False(AsCollision.Capsule_Capsule(ref a, ref far, ref pa, ref pb));
        }

        [Fact]
        public void AttackSphereHitsARunnerInReach()
        {
            AsCollision.Capsule victim = Runner(new Vector3(20, 18, 40));
            // The front attack sphere: radius 12, 7 ahead of the attacker.
            AsCollision.Sphere attack = new AsCollision.Sphere(new Vector3(7, 18, 40), 12);
            Vector3 hit = Vector3.Zero;
            Assert.True(AsCollision.Capsule_Sphere(ref victim, ref attack, ref hit));
            // The axis at X 20 and the sphere centre at 7 are 13 apart, under 6 + 12 = 18. The hit
            // point is the victim's surface facing the sphere, at 20 - 6 = 14.
            Assert.Equal(14, hit.X, 3);

            attack.pos.X = 1;
            // At X 1 the gap is 19, over 18.
            Assert.False(AsCollision.Capsule_Sphere(ref victim, ref attack, ref hit));
        }

        [Fact]
        public void LookAheadLineFindsARunnerOnItsPath()
        {
            AsCollision.Capsule enemy = Runner(new Vector3(50, 18, 40));
            Vector3 begin = new Vector3(0, 30, 40), end = new Vector3(100, 30, 40);
            Vector3 onCapsule = Vector3.Zero, onLine = Vector3.Zero;
            // The line at Y 30 crosses the axis at X 50, inside the axis's Y span of 0 to 36.
            Assert.True(AsCollision.Capsule_Line(ref enemy, ref begin, ref end, ref onCapsule, ref onLine));

            Vector3 aside = new Vector3(0, 30, 60), asideEnd = new Vector3(100, 30, 60);
            // At Z 60 the line passes 20 from the axis, beyond the radius of 6.
            Assert.False(AsCollision.Capsule_Line(ref enemy, ref aside, ref asideEnd, ref onCapsule, ref onLine));
        }
    }
}
