using System;
using Microsoft.Xna.Framework;

namespace AsLib
{
    /// <summary>
    /// Collision shapes and intersection tests.
    /// </summary>
    public static class AsCollision
    {
        const float Epsilon = 1e-6f;

        public class Sphere
        {
            public Vector3 pos;
            public float radius;

            public Sphere()
            {
            }

            public Sphere(Vector3 p, float r)
            {
                pos = p;
                radius = r;
            }

            public void Copy(ref Sphere src)
            {
                pos = src.pos;
                radius = src.radius;
            }
        }

        /// <summary>
        /// Segment posA-posB swept by a sphere of radius.
        /// </summary>
        public class Capsule
        {
            public Vector3 posA;
            public Vector3 posB;
            public float radius;

            public void Copy(ref Capsule src)
            {
                posA = src.posA;
                posB = src.posB;
                radius = src.radius;
            }
        }

        /// <summary>
        /// Box around pos; length holds the half extents along X, Y and Z.
        /// </summary>
        public class AABB
        {
            public Vector3 pos;
            public float[] length = new float[3];
            public BoundingBox boundingBox;

            public virtual void Update()
            {
                Vector3 half = new Vector3(length[0], length[1], length[2]);
                boundingBox.Min = pos - half;
                boundingBox.Max = pos + half;
            }
        }

        /// <summary>
        /// Box around pos turned by rot. Update works out the corners and the bounding box.
        /// </summary>
        public class OBB : AABB
        {
            public Quaternion rot = Quaternion.Identity;
            internal Vector3[] axis = new Vector3[3];
            internal Vector3[] corner = new Vector3[8];

            // Two triangles per face, as corner indices; corner bit 0 = +X, bit 1 = +Y, bit 2 = +Z.
            static readonly int[] TriangleCorner = new int[]
            {
                0, 2, 3,  0, 3, 1,      // -Z
                4, 5, 7,  4, 7, 6,      // +Z
                0, 4, 6,  0, 6, 2,      // -X
                1, 3, 7,  1, 7, 5,      // +X
                0, 1, 5,  0, 5, 4,      // -Y
                2, 6, 7,  2, 7, 3,      // +Y
            };

            public override void Update()
            {
                Matrix m = Matrix.CreateFromQuaternion(rot);
                axis[0] = m.Right;
                axis[1] = m.Up;
                axis[2] = m.Backward;

                Vector3 x = axis[0] * length[0];
                Vector3 y = axis[1] * length[1];
                Vector3 z = axis[2] * length[2];
                for (int i = 0; i < 8; i++)
                {
                    corner[i] = pos + ((i & 1) != 0 ? x : -x) + ((i & 2) != 0 ? y : -y) + ((i & 4) != 0 ? z : -z);
                }
                boundingBox = BoundingBox.CreateFromPoints(corner);
            }

            public void Copy(ref OBB src)
            {
                pos = src.pos;
                rot = src.rot;
                boundingBox = src.boundingBox;
                Array.Copy(src.length, length, 3);
                Array.Copy(src.axis, axis, 3);
                Array.Copy(src.corner, corner, 8);
            }

            /// <summary>
            /// One of the 12 surface triangles (index 0 to 11).
            /// </summary>
            public void GetTriangle(int index, ref Vector3 a, ref Vector3 b, ref Vector3 c)
            {
                a = corner[TriangleCorner[index * 3]];
                b = corner[TriangleCorner[index * 3 + 1]];
                c = corner[TriangleCorner[index * 3 + 2]];
            }
        }

        /// <summary>
        /// Unit normal of a triangle wound clockwise when seen from its front (XNA's front-face order).
        /// </summary>
        public static void PlaneNormal(ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 normal)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3.Cross(ref ac, ref ab, out normal);
            normal.Normalize();
        }

        /// <summary>
        /// Ray against triangle, both sides. On a hit, t is the distance along direction and u, v
        /// the barycentric weights of b and c.
        /// </summary>
        public static bool Line_Triangle(ref Vector3 origin, ref Vector3 direction, ref Vector3 a, ref Vector3 b, ref Vector3 c, ref float t, ref float u, ref float v)
        {
            Vector3 e1 = b - a;
            Vector3 e2 = c - a;
            Vector3 p = Vector3.Cross(direction, e2);
            float det = Vector3.Dot(e1, p);
            if (det > -Epsilon && det < Epsilon)
            {
                return false;
            }
            float invDet = 1.0f / det;
            Vector3 s = origin - a;
            float hitU = Vector3.Dot(s, p) * invDet;
            if (hitU < 0 || hitU > 1)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float hitV = Vector3.Dot(direction, q) * invDet;
            if (hitV < 0 || hitU + hitV > 1)
            {
                return false;
            }
            float hitT = Vector3.Dot(e2, q) * invDet;
            if (hitT < 0)
            {
                return false;
            }
            t = hitT;
            u = hitU;
            v = hitV;
            return true;
        }

        /// <summary>
        /// Whether two triangles touch (Moller's interval test, with the coplanar case tested in 2D).
        /// </summary>
        public static bool Triangle_Triangle(ref Vector3 a0, ref Vector3 a1, ref Vector3 a2, ref Vector3 b0, ref Vector3 b1, ref Vector3 b2)
        {
            // Plane of triangle b, and the distances of a's corners to it.
            Vector3 n2 = Vector3.Cross(b1 - b0, b2 - b0);
            float d2 = -Vector3.Dot(n2, b0);
            float da0 = Vector3.Dot(n2, a0) + d2;
            float da1 = Vector3.Dot(n2, a1) + d2;
            float da2 = Vector3.Dot(n2, a2) + d2;
            if (Math.Abs(da0) < Epsilon) da0 = 0;
            if (Math.Abs(da1) < Epsilon) da1 = 0;
            if (Math.Abs(da2) < Epsilon) da2 = 0;
            if (da0 * da1 > 0 && da0 * da2 > 0)
            {
                return false;
            }

            // Plane of triangle a, and the distances of b's corners to it.
            Vector3 n1 = Vector3.Cross(a1 - a0, a2 - a0);
            float d1 = -Vector3.Dot(n1, a0);
            float db0 = Vector3.Dot(n1, b0) + d1;
            float db1 = Vector3.Dot(n1, b1) + d1;
            float db2 = Vector3.Dot(n1, b2) + d1;
            if (Math.Abs(db0) < Epsilon) db0 = 0;
            if (Math.Abs(db1) < Epsilon) db1 = 0;
            if (Math.Abs(db2) < Epsilon) db2 = 0;
            if (db0 * db1 > 0 && db0 * db2 > 0)
            {
                return false;
            }

            // Both triangles cross the line where the planes meet: compare their intervals on it,
            // projected onto the line direction's largest axis.
            Vector3 d = Vector3.Cross(n1, n2);
            int axisIndex = LargestAxis(d);
            float pa0 = Component(a0, axisIndex), pa1 = Component(a1, axisIndex), pa2 = Component(a2, axisIndex);
            float pb0 = Component(b0, axisIndex), pb1 = Component(b1, axisIndex), pb2 = Component(b2, axisIndex);

            float a_s, a_e, b_s, b_e;
            if (!Interval(pa0, pa1, pa2, da0, da1, da2, out a_s, out a_e) ||
                !Interval(pb0, pb1, pb2, db0, db1, db2, out b_s, out b_e))
            {
                return CoplanarTriangles(ref n1, ref a0, ref a1, ref a2, ref b0, ref b1, ref b2);
            }
            if (a_s > a_e) { float w = a_s; a_s = a_e; a_e = w; }
            if (b_s > b_e) { float w = b_s; b_s = b_e; b_e = w; }
            return !(a_e < b_s || b_e < a_s);
        }

        static int LargestAxis(Vector3 v)
        {
            float x = Math.Abs(v.X), y = Math.Abs(v.Y), z = Math.Abs(v.Z);
            if (x >= y && x >= z) return 0;
            return (y >= z) ? 1 : 2;
        }

        static float Component(Vector3 v, int i)
        {
            return (i == 0) ? v.X : (i == 1) ? v.Y : v.Z;
        }

        /// <summary>
        /// Where the triangle crosses the other plane, as two values on the projected line. False
        /// when all three distances are zero (the triangles are coplanar).
        /// </summary>
        static bool Interval(float p0, float p1, float p2, float d0, float d1, float d2, out float s, out float e)
        {
            if (d0 * d1 > 0)
            {
                Crossing(p2, p0, p1, d2, d0, d1, out s, out e);
            }
            else if (d0 * d2 > 0)
            {
                Crossing(p1, p0, p2, d1, d0, d2, out s, out e);
            }
            else if (d1 * d2 > 0 || d0 != 0)
            {
                Crossing(p0, p1, p2, d0, d1, d2, out s, out e);
            }
            else if (d1 != 0)
            {
                Crossing(p1, p0, p2, d1, d0, d2, out s, out e);
            }
            else if (d2 != 0)
            {
                Crossing(p2, p0, p1, d2, d0, d1, out s, out e);
            }
            else
            {
                s = e = 0;
                return false;
            }
            return true;
        }

        // p0 is the corner alone on its side of the plane.
        static void Crossing(float p0, float p1, float p2, float d0, float d1, float d2, out float s, out float e)
        {
            s = p0 + (p1 - p0) * d0 / (d0 - d1);
            e = p0 + (p2 - p0) * d0 / (d0 - d2);
        }

        static bool CoplanarTriangles(ref Vector3 n, ref Vector3 a0, ref Vector3 a1, ref Vector3 a2, ref Vector3 b0, ref Vector3 b1, ref Vector3 b2)
        {
            // Drop the normal's largest axis and work in the remaining plane.
            int drop = LargestAxis(n);
            Vector2[] a = { Project(a0, drop), Project(a1, drop), Project(a2, drop) };
            Vector2[] b = { Project(b0, drop), Project(b1, drop), Project(b2, drop) };

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (SegmentsCross(a[i], a[(i + 1) % 3], b[j], b[(j + 1) % 3]))
                    {
                        return true;
                    }
                }
            }
            return PointInTriangle(a[0], b[0], b[1], b[2]) || PointInTriangle(b[0], a[0], a[1], a[2]);
        }

        static Vector2 Project(Vector3 v, int drop)
        {
            switch (drop)
            {
                case 0: return new Vector2(v.Y, v.Z);
                case 1: return new Vector2(v.X, v.Z);
                default: return new Vector2(v.X, v.Y);
            }
        }

        static float Cross2(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }

        static bool SegmentsCross(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1)
        {
            float c0 = Cross2(p0, p1, q0);
            float c1 = Cross2(p0, p1, q1);
            float c2 = Cross2(q0, q1, p0);
            float c3 = Cross2(q0, q1, p1);
            if (((c0 > 0 && c1 < 0) || (c0 < 0 && c1 > 0)) && ((c2 > 0 && c3 < 0) || (c2 < 0 && c3 > 0)))
            {
                return true;
            }
            return (c0 == 0 && OnSegment(p0, p1, q0)) || (c1 == 0 && OnSegment(p0, p1, q1)) ||
                   (c2 == 0 && OnSegment(q0, q1, p0)) || (c3 == 0 && OnSegment(q0, q1, p1));
        }

        static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            return Math.Min(a.X, b.X) <= p.X && p.X <= Math.Max(a.X, b.X) &&
                   Math.Min(a.Y, b.Y) <= p.Y && p.Y <= Math.Max(a.Y, b.Y);
        }

        static bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float c0 = Cross2(a, b, p);
            float c1 = Cross2(b, c, p);
            float c2 = Cross2(c, a, p);
            return (c0 >= 0 && c1 >= 0 && c2 >= 0) || (c0 <= 0 && c1 <= 0 && c2 <= 0);
        }

        /// <summary>
        /// How far the box reaches through the plane (point, unit normal) from its front side:
        /// moving the box by depth along the normal leaves it touching the plane.
        /// </summary>
        public static void OBB_Plane(ref OBB obb, ref Vector3 point, ref Vector3 normal, ref float depth)
        {
            float reach = 0;
            for (int i = 0; i < 3; i++)
            {
                reach += obb.length[i] * Math.Abs(Vector3.Dot(obb.axis[i], normal));
            }
            depth = reach - Vector3.Dot(normal, obb.pos - point);
        }

        /// <summary>
        /// Whether two capsules touch; pos0 and pos1 get the nearest points of their axes.
        /// </summary>
        public static bool Capsule_Capsule(ref Capsule c0, ref Capsule c1, ref Vector3 pos0, ref Vector3 pos1)
        {
            ClosestPointsSegmentSegment(c0.posA, c0.posB, c1.posA, c1.posB, out pos0, out pos1);
            float r = c0.radius + c1.radius;
            return Vector3.DistanceSquared(pos0, pos1) <= r * r;
        }

        /// <summary>
        /// Whether the segment begin-end touches the capsule; posCapsule and posLine get the
        /// nearest points of the capsule axis and the segment.
        /// </summary>
        public static bool Capsule_Line(ref Capsule c, ref Vector3 begin, ref Vector3 end, ref Vector3 posCapsule, ref Vector3 posLine)
        {
            ClosestPointsSegmentSegment(c.posA, c.posB, begin, end, out posCapsule, out posLine);
            return Vector3.DistanceSquared(posCapsule, posLine) <= c.radius * c.radius;
        }

        /// <summary>
        /// Whether the capsule and the sphere touch; pos gets the point of the capsule surface
        /// facing the sphere.
        /// </summary>
        public static bool Capsule_Sphere(ref Capsule c, ref Sphere s, ref Vector3 pos)
        {
            Vector3 nearest = ClosestPointOnSegment(c.posA, c.posB, s.pos);
            Vector3 dir = s.pos - nearest;
            float r = c.radius + s.radius;
            float lengthSquared = dir.LengthSquared();
            pos = nearest;
            if (lengthSquared > 0)
            {
                pos += dir * (c.radius / (float)Math.Sqrt(lengthSquared));
            }
            return lengthSquared <= r * r;
        }

        static Vector3 ClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSquared = ab.LengthSquared();
            if (lengthSquared <= Epsilon)
            {
                return a;
            }
            float t = MathHelper.Clamp(Vector3.Dot(p - a, ab) / lengthSquared, 0, 1);
            return a + ab * t;
        }

        /// <summary>
        /// Nearest points of segments p1-q1 and p2-q2 (Ericson, Real-Time Collision Detection 5.1.9).
        /// </summary>
        static void ClosestPointsSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = d1.LengthSquared();
            float e = d2.LengthSquared();
            float f = Vector3.Dot(d2, r);
            float s, t;

            if (a <= Epsilon && e <= Epsilon)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= Epsilon)
            {
                s = 0;
                t = MathHelper.Clamp(f / e, 0, 1);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= Epsilon)
                {
                    t = 0;
                    s = MathHelper.Clamp(-c / a, 0, 1);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = (denom != 0) ? MathHelper.Clamp((b * f - c * e) / denom, 0, 1) : 0;
                    t = (b * s + f) / e;
                    if (t < 0)
                    {
                        t = 0;
                        s = MathHelper.Clamp(-c / a, 0, 1);
                    }
                    else if (t > 1)
                    {
                        t = 1;
                        s = MathHelper.Clamp((b - c) / a, 0, 1);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
