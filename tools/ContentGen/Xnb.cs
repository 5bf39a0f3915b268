// XNB files as MonoGame 3.8.3 DesktopGL reads them (uncompressed): textures, effects, models.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// Geometry for one draw call. Indices is a triangle list with three entries per triangle, and
    /// Tag is written as the part's string tag.
    /// </summary>
    class Part
    {
        public string Tag;
        public float[] Positions;   // x, y, z per vertex
        /// <summary>
        /// 16-bit indices can address at most 65536 vertices per part.
        /// </summary>
        public ushort[] Indices;
    }

    class Mesh
    {
        public string Name;
        /// <summary>
        /// Index into the bone array passed to Model; it is written plus one.
        /// </summary>
        public int Bone;
        public Part[] Parts;
    }

    static class Xnb
    {
        /// <summary>
        /// Prefix joined to each reader type name.
        /// </summary>
        public const string NS = "Microsoft.Xna.Framework.Content.";

        /// <summary>
        /// Writes the header, the reader list and the shared resource count, then lets body write
        /// the primary object followed by sharedCount shared resources. The total length is patched
        /// in once body returns.
        /// </summary>
        public static void Save(string path, string[] readers, int sharedCount, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            w.Write((byte)5);
            w.Write((byte)0);
            // Placeholder for the file size, overwritten once the body is written.
            w.Write(0);
            w.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                w.Write(reader);
                // Reader version, 0 for every reader here.
                w.Write(0);
            }
            w.Write7BitEncodedInt(sharedCount);
            // The body refers to readers by 1-based index into readers, with 0 meaning null.
            body(w);
            // Four magic bytes plus the version and flags bytes put the size field at byte 6.
            ms.Position = 6;
            w.Write((int)ms.Length);
            Write(path + ".xnb", ms.ToArray());
        }

        // Writes only when the bytes differ, so an unchanged file keeps its time stamp.
        public static void Write(string path, byte[] bytes)
        {
            string full = Path.Combine(Program.Root, path);
            // Compares the whole existing file, resolved under Program.Root, against the new
            // bytes.
            if (File.Exists(full) && File.ReadAllBytes(full).AsSpan().SequenceEqual(bytes))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, bytes);
        }

        /// <summary>
        /// Single-level texture filled with one colour.
        /// </summary>
        public static void Texture(string name, int width, int height, uint rgba)
        {
            Save(name, new[] { NS + "Texture2DReader" }, 0, w =>
            {
                // Reader index 1, the texture reader.
                w.Write7BitEncodedInt(1);
                TexturePayload(w, width, height, rgba);
            });
        }

        public static void TexturePayload(BinaryWriter w, int width, int height, uint rgba)
        {
            w.Write(0);         // SurfaceFormat.Color
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(width * height * 4);
            // rgba holds red in the high byte and alpha in the low byte; for example, 0xFF000080
            // gives R 255, G 0, B 0, A 128.
            byte[] pixel = { (byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba };
            for (int i = 0; i < width * height; i++)
                w.Write(pixel);
        }

        public static void Effect(string name, byte[] mgfx)
        {
            Save(name, new[] { NS + "EffectReader" }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write(mgfx.Length);
                w.Write(mgfx);
            });
        }

        // Bones: names with their parent index (-1 for the root, parents before children), identity transforms.
        // Every part draws with the one effect (a black BasicEffect at half alpha when mgfx is null); each part has its own
        // position-only vertex buffer and 16-bit index buffer.
        // tagReaders are appended to the reader list (reader index 6 on); writeTag writes the typed model Tag.
        public static void Model(string name, string[] boneNames, int[] boneParents, Mesh[] meshes, byte[] mgfx,
            string[] tagReaders = null, Action<BinaryWriter> writeTag = null)
        {
            // This order fixes the 1-based indices the body writes: model 1, string 2, vertex
            // buffer 3, vertex declaration 4, index buffer 5, effect 6.
            var readers = new List<string> { NS + "ModelReader", NS + "StringReader", NS + "VertexBufferReader",
                NS + "VertexDeclarationReader", NS + "IndexBufferReader", NS + (mgfx == null ? "BasicEffectReader" : "EffectReader") };
            if (tagReaders != null)
                readers.AddRange(tagReaders);
            // Flattened in mesh order, the same order in which the part loop below assigns shared
            // indices, so both walks must stay in step.
            var parts = new List<Part>();
            foreach (Mesh mesh in meshes)
                parts.AddRange(mesh.Parts);

            // One shared effect plus a vertex buffer and an index buffer for each part.
            Save(name, readers.ToArray(), 1 + parts.Count * 2, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write((uint)boneNames.Length);
                foreach (string bone in boneNames)
                {
                    TypedString(w, bone);
                    WriteMatrix(w, 0, 0, 0);
                }
                for (int b = 0; b < boneNames.Length; b++)
                {
                    // The parent is written plus one, so the root's -1 becomes 0, a null
                    // reference. Bone references are single bytes.
                    w.Write((byte)(boneParents[b] + 1));
                    var children = new List<int>();
                    // Children are found by scanning every bone for this parent, so they come out
                    // in ascending index order.
                    for (int c = 0; c < boneNames.Length; c++)
                        if (boneParents[c] == b)
                            children.Add(c);
                    w.Write((uint)children.Count);
                    foreach (int c in children)
                        w.Write((byte)(c + 1));
                }

                w.Write(meshes.Length);
                // Shared index 1 is the effect, so the buffers start at 2: part k gets vertex
                // buffer 2+2k and index buffer 3+2k.
                int shared = 2;
                foreach (Mesh mesh in meshes)
                {
                    TypedString(w, mesh.Name);
                    w.Write((byte)(mesh.Bone + 1));
                    WriteBoundingSphere(w, mesh.Parts);
                    // No mesh tag.
                    w.Write7BitEncodedInt(0);
                    w.Write(mesh.Parts.Length);
                    foreach (Part part in mesh.Parts)
                    {
                        w.Write(0);
                        w.Write(part.Positions.Length / 3);
                        w.Write(0);
                        // Triangle list, so three indices make one primitive.
                        w.Write(part.Indices.Length / 3);
                        TypedString(w, part.Tag);
                        w.Write7BitEncodedInt(shared++);
                        w.Write7BitEncodedInt(shared++);
                        // Every part uses shared resource 1, the effect.
                        w.Write7BitEncodedInt(1);
                    }
                }
                // Root bone reference, 1-based, which selects bone 0.
                w.Write((byte)1);
                if (writeTag == null)
                    w.Write7BitEncodedInt(0);
                else
                    writeTag(w);

                // The first shared resource is the effect, read by reader 6.
                w.Write7BitEncodedInt(6);
                if (mgfx == null)
                {
                    w.Write("");
                    // Nine colour components, all zero, then 16, then the 0.5 alpha; the false
                    // after them turns vertex colours off.
                    foreach (float f in new float[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 16, 0.5f })
                        w.Write(f);
                    w.Write(false);
                }
                else
                {
                    w.Write(mgfx.Length);
                    w.Write(mgfx);
                }
                foreach (Part part in parts)
                {
                    // Vertex buffer (reader 3) with an inline declaration: a 12-byte stride and
                    // one Vector3 position element at offset 0.
                    w.Write7BitEncodedInt(3);
                    w.Write(12);
                    w.Write(1);
                    w.Write(0);
                    w.Write(2);     // VertexElementFormat.Vector3
                    w.Write(0);     // VertexElementUsage.Position
                    w.Write(0);
                    w.Write((uint)(part.Positions.Length / 3));
                    foreach (float f in part.Positions)
                        w.Write(f);

                    w.Write7BitEncodedInt(5);
                    // true marks 16-bit indices, so the byte size is two per index.
                    w.Write(true);
                    w.Write(part.Indices.Length * 2);
                    foreach (ushort i in part.Indices)
                        w.Write(i);
                }
            });
        }

        // A translation matrix.
        public static void WriteMatrix(BinaryWriter w, float x, float y, float z)
        {
            // Translation sits in the fourth row; Model passes zeros, which gives the identity.
            foreach (float f in new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1 })
                w.Write(f);
        }

        public static void TypedString(BinaryWriter w, string s)
        {
            // Reader index 2, the string reader.
            w.Write7BitEncodedInt(2);
            w.Write(s);
        }

        /// <summary>
        /// The sphere surrounds the axis-aligned box of all positions, centred at the box midpoint
        /// with half the box diagonal as radius. For example, corners (0,0,0) and (2,2,1) give
        /// centre (1,1,0.5) and radius 1.5.
        /// </summary>
        static void WriteBoundingSphere(BinaryWriter w, Part[] parts)
        {
            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue };
            float[] max = { float.MinValue, float.MinValue, float.MinValue };
            foreach (Part part in parts)
                for (int i = 0; i < part.Positions.Length; i++)
                {
                    // i % 3 picks x, y or z out of the flat position array.
                    min[i % 3] = Math.Min(min[i % 3], part.Positions[i]);
                    max[i % 3] = Math.Max(max[i % 3], part.Positions[i]);
                }
            float radius = 0;
            for (int k = 0; k < 3; k++)
            {
                w.Write((min[k] + max[k]) / 2);
                radius += (max[k] - min[k]) * (max[k] - min[k]) / 4;
            }
            w.Write((float)Math.Sqrt(radius));
        }
    }
}
