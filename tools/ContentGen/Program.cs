// Writes the blank placeholder content the game loads: textures, effects, models, XACT sound and the two videos.
// Usage: ContentGen <output Content folder> <src/Game00/FloorSize.txt>
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentGen
{
    static class Program
    {
        /// <summary>
        /// Set from the first argument before any content step runs.
        /// </summary>
        public static string Root;

        /// <summary>
        /// One-letter aliases that keep the long effect parameter lists short.
        /// </summary>
        const Param M = Param.Matrix, V2 = Param.Vector2, V3 = Param.Vector3, V4 = Param.Vector4, F = Param.Float, I = Param.Int, T = Param.Texture;

        static void Main(string[] args)
        {
            // Both arguments are read by index, so running with fewer than two throws
            // IndexOutOfRangeException.
            Root = args[0];
            Textures();
            Effects();
            Models(File.ReadAllLines(args[1]));
            Particles();
            Sound();
            Videos();
        }

        static void Textures()
        {
            // These are the two 32-bit values passed to Xnb.Texture: clear is zero, and window
            // differs from it only in its lowest byte.
            const uint clear = 0x00000000, window = 0x000000B0;
            Xnb.Texture("Common/mb_window", 64, 64, window);
            Xnb.Texture("Common/mb_frame_top", 32, 16, window);
            Xnb.Texture("Common/mb_frame_left", 16, 32, window);
            Xnb.Texture("Common/mb_frame_lt", 16, 16, window);
            Xnb.Texture("Common/mb_frame_lb", 16, 16, window);
            Xnb.Texture("Common/waiticon", 64, 64, clear);
            Xnb.Texture("Common/NewIcon", 48, 24, clear);
            // Sixteen names, each saved as "Common/xboxController" plus the name, all 64 by 64.
            foreach (string button in new[] { "ButtonA", "ButtonB", "ButtonX", "ButtonY", "LeftShoulder", "RightShoulder",
                "LeftTrigger", "RightTrigger", "Back", "Start", "DPad_ud", "DPad_lr", "LeftThumbstick_ud", "LeftThumbstick_lr",
                "RightThumbstick", "RightThumbstick_lr" })
                Xnb.Texture("Common/xboxController" + button, 64, 64, clear);
            Xnb.Texture("Common/AvatarRunningPackage", 200, 280, clear);
            Xnb.Texture("Common/AvatarClimbingPackage", 200, 280, clear);

            Xnb.Texture("Game00/AvatarRunning2Logo", 640, 200, clear);
            Xnb.Texture("Game00/HowToPlayBoost", 400, 240, clear);
            // Eight assets, CourseSelectRandom0 through CourseSelectRandom7.
            for (int i = 0; i < 8; i++)
                Xnb.Texture("Game00/CourseSelectRandom" + i, 128, 32, clear);
            Xnb.Texture("Game00/CharStatus", 256, 64, clear);
            Xnb.Texture("Game00/CharBoostGage0", 8, 8, clear);
            Xnb.Texture("Game00/CharBoostGage1", 8, 8, clear);
            Xnb.Texture("Game00/GhostLocalStatus", 192, 48, clear);
            Xnb.Texture("Game00/GhostOnlineStatus", 192, 48, clear);
            Xnb.Texture("Game00/HowToPlayController", 320, 200, clear);
            Xnb.Texture("Game00/HowToPlayButtonA", 24, 24, clear);
            Xnb.Texture("Game00/HowToPlayButtonRT", 32, 24, clear);
            Xnb.Texture("Game00/HowToPlayStickUp", 24, 32, clear);
            Xnb.Texture("Game00/HowToPlayStickLeft", 32, 24, clear);
            Xnb.Texture("Game00/Particle/Texture/Particle", 32, 32, clear);
        }

        // One technique of one pass, for effects whose technique the code does not name.
        static readonly string[] Plain = { "Main" };

        static void Effects()
        {
            const string ds = "Shader/DeferredShading/";
            Xnb.Effect(ds + "ClearGBuffer", Mgfx.Build(Plain));
            Xnb.Effect(ds + "DirectionalLight", Mgfx.Build(Plain, ("colorMap", T), ("normalMap", T), ("depthMap", T), ("dofMap", T),
                ("lightDirection", V3), ("Color", V3), ("cameraPosition", V3), ("InvertViewProjection", M)));
            // A technique named without ":count" gets one pass, so "Instance" has the single pass
            // P0.
            Xnb.Effect(ds + "PointLight", Mgfx.Build(new[] { "Instance" }, ("colorMap", T), ("normalMap", T), ("depthMap", T), ("dofMap", T),
                ("halfPixel", V2), ("View", M), ("Projection", M), ("InvertViewProjection", M), ("cameraPosition", V3),
                ("lightSpecularPower", F)));
            Xnb.Effect(ds + "CombineFinal", Mgfx.Build(Plain, ("colorMap", T), ("lightMap", T), ("specularMap", T),
                ("minAmbientColor", V3), ("addAmbientColor", V3)));
            Xnb.Effect(ds + "Primitive2D", Mgfx.Build(Plain));
            Xnb.Effect(ds + "CharPrimitive", Mgfx.Build(new[] { "CharPrimitive" }, ("Texture1", T), ("BillboardWidth", I),
                ("BillboardHeight", I), ("World", M), ("View", M), ("ViewInvert", M), ("Projection", M), ("FocalPlane", F),
                ("HyperFocalDistance", F), ("AlphaTestDirection", F)));
            Xnb.Effect(ds + "ParticleEffect", Mgfx.Build(new[] { "Particles" }, ("View", M), ("Projection", M), ("ViewportScale", V2),
                ("CurrentTime", F), ("Duration", F), ("DurationRandomness", F), ("EndVelocity", F), ("Gravity", V3),
                ("MinColor", V4), ("MaxColor", V4), ("RotateSpeed", V2), ("StartSize", V2), ("EndSize", V2), ("Texture", T),
                ("FocalPlane", F), ("HyperFocalDistance", F), ("PositionOffset", V3)));
            Xnb.Effect("Shader/NormalMapping", Mgfx.Build(new[] { "InstanceQuaternion_NormalMapping" }, ("View", M),
                ("ViewProjection", M), ("AmbientColor", V4), ("DiffuseColor", V4), ("LightDirection", V3), ("Texture", T),
                ("NormalMap", T)));

            Xnb.Effect("Shader/Bloom/BloomExtract", Mgfx.Build(Plain, ("BloomThreshold", F)));
            // Both arrays hold 15 elements, and each element is written as its own parameter with
            // default values.
            Xnb.Effect("Shader/Bloom/GaussianBlur", Mgfx.Build(Plain, ("SampleWeights[15]", F), ("SampleOffsets[15]", V2)));
            Xnb.Effect("Shader/Bloom/BloomCombine", Mgfx.Build(Plain, ("BloomIntensity", F), ("BaseIntensity", F),
                ("BloomSaturation", F), ("BaseSaturation", F), ("BaseTexture", T)));
            Xnb.Effect("Shader/Bloom/DepthOfField", Mgfx.Build(Plain, ("BlurTexture", T), ("DepthOfFieldTexture", T), ("ReduceColor", F)));
        }

        // Effect of every floor-like model, drawn instanced by Map.
        static readonly byte[] FloorEffect = Mgfx.Build(new[] { "InstanceQuaternion_ScaleY:2", "InstanceQuaternion_AlphaModel:2" },
            ("View", M), ("Projection", M), ("FocalPlane", F), ("HyperFocalDistance", F), ("UVOffset", V2), ("Texture", T), ("NormalMap", T));

        // Effect of the background and result models, drawn part by part.
        static readonly byte[] NormalMappingEffect = Mgfx.Build(new[] { "NormalMapping" },
            ("World", M), ("View", M), ("ViewProjection", M), ("LightDirection", V3), ("Texture", T), ("NormalMap", T));

        /// <summary>
        /// Each line of the floor-size file is a name and a cell count separated by one space.
        /// </summary>
        static void Models(string[] floorSizes)
        {
            // Floors: one box, size cells of 20 long (X), 80 wide (Z), 40 high (Y); its top is the walkable surface.
            foreach (string line in floorSizes)
            {
                // A blank line leaves split with one piece, so split[1] throws; a doubled space
                // leaves an empty count that int.Parse rejects.
                string[] split = line.Split(' ');
                string name = split[0];
                // A count of 3 gives a length of 60.
                float length = int.Parse(split[1]) * 20f;
                Floor("Game00/" + name, length, FloorMaterial(name), FloorEffect);
            }
            // These fixed floors are three cells long and use the plain material.
            foreach (string name in new[] { "FloorHome", "FloorCogwheel", "FloorCaterpillar", "FloorMaterial" })
                Floor("Game00/" + name, 60, "Mat_Normal", FloorEffect);
            // The cursor and the selection are each one cell long.
            Floor("Game00/FloorEditCursor", 20, "Mat_Normal", FloorEffect);
            Floor("Game00/FloorEditSelect", 20, "Mat_Normal", FloorEffect);
            // The background and result models take the normal-mapping effect instead of the floor
            // effect.
            Floor("Game00/SystemBg", 400, "Mat_Normal", NormalMappingEffect);
            Floor("Game00/ResultBg", 400, "Mat_Normal", NormalMappingEffect);
            Floor("Game00/ResultFloor", 60, "Mat_Normal", NormalMappingEffect);
            // A flat half-transparent black plate under each runner, drawn by Model.Draw (BasicEffect).
            Xnb.Model("Game00/PlateShadow", new[] { "PlateShadow" }, new[] { -1 },
                new[] { new Mesh { Name = "PlateShadow", Bone = 0, Parts = new[] { Box("Shadow", -10, 0, -10, 10, 0, 10) } } }, null);

            // A one-bone model whose only part is the octahedron below, with a plain effect.
            Xnb.Model("Shader/DeferredShading/DeferredLighting_PointLightSphere", new[] { "Sphere" }, new[] { -1 },
                new[] { new Mesh { Name = "Sphere", Bone = 0, Parts = new[] { Octahedron() } } }, Mgfx.Build(Plain));

            AvatarBone();
        }

        static string FloorMaterial(string name)
        {
            // Characters 5-6 give the group and 8-9 the number; a name such as "Floor04_12" gives
            // group "04" and number 12, hence Mat_Boost3. A name under ten characters throws, and
            // the number is parsed even for groups that ignore it, so non-digits there throw too.
            string group = name.Substring(5, 2);
            int number = int.Parse(name.Substring(8, 2));
            switch (group)
            {
                case "02": return "Mat_Slow";
                case "03": return "Mat_Down";
                case "04": return number < 10 ? "Mat_Boost1" : "Mat_Boost3";
                case "05": return "Mat_Jump";
                // Even numbers scroll up and odd ones down, so group 06 with number 3 gives
                // Mat_ScroolDown.
                case "06": return number % 2 == 0 ? "Mat_ScroolUp" : "Mat_ScroolDown";
                default: return "Mat_Normal";
            }
        }

        // Bone "#Root" with the mesh's bone below it; the one part's Tag is the material name.
        static void Floor(string asset, float length, string material, byte[] effect)
        {
            // Spans X 0 to length, Y -40 to 0 and Z 0 to 80, so the top face lies at y = 0; a
            // length of 60 gives a 60 by 40 by 80 box.
            var part = Box(material, 0, -40, 0, length, 0, 80);
            // Bone 0, "#Root", has no parent (-1); bone 1, "Floor", hangs under it and carries the
            // mesh.
            Xnb.Model(asset, new[] { "#Root", "Floor" }, new[] { -1, 0 },
                new[] { new Mesh { Name = "Floor", Bone = 1, Parts = new[] { part } } }, effect);
        }

        // Triangles are wound clockwise seen from outside (XNA's front faces).
        static Part Box(string tag, float x0, float y0, float z0, float x1, float y1, float z1)
        {
            var positions = new List<float>();
            // Corner i takes x1 when bit 0 is set, y1 for bit 1 and z1 for bit 2, so corner 0 is
            // (x0, y0, z0) and corner 7 is (x1, y1, z1).
            for (int i = 0; i < 8; i++)
            {
                positions.Add((i & 1) != 0 ? x1 : x0);
                positions.Add((i & 2) != 0 ? y1 : y0);
                positions.Add((i & 4) != 0 ? z1 : z0);
            }
            // The faces in order are top (y1), bottom (y0), the x1 side, the x0 side, the z1 side
            // and the z0 side, each given as four corners around its edge.
            int[][] faces = { new[] { 2, 3, 7, 6 }, new[] { 0, 4, 5, 1 }, new[] { 1, 5, 7, 3 }, new[] { 0, 2, 6, 4 },
                new[] { 4, 6, 7, 5 }, new[] { 0, 1, 3, 2 } };
            var indices = new List<ushort>();
            // Each quad a, b, c, d becomes the triangles a-b-c and a-c-d, giving 36 indices over 8
            // positions.
            foreach (int[] f in faces)
                foreach (int k in new[] { f[0], f[1], f[2], f[0], f[2], f[3] })
                    indices.Add((ushort)k);
            return new Part { Tag = tag, Positions = positions.ToArray(), Indices = indices.ToArray() };
        }

        // A unit octahedron for the point-light volume.
        static Part Octahedron()
        {
            // The vertices come in pairs: index 0 is +X, 1 is -X, 2 is +Y, 3 is -Y, 4 is +Z and 5
            // is -Z, each at distance 1.
            float[] positions = { 1, 0, 0, -1, 0, 0, 0, 1, 0, 0, -1, 0, 0, 0, 1, 0, 0, -1 };
            var indices = new List<ushort>();
            // Each of the 8 values of s picks one octant: bit 0 chooses -X, bit 1 chooses -Y and
            // bit 2 chooses -Z.
            for (int s = 0; s < 8; s++)
            {
                int x = (s & 1) == 0 ? 0 : 1, y = (s & 2) == 0 ? 2 : 3, z = (s & 4) == 0 ? 4 : 5;
                // Mirroring through an odd number of axes reverses winding, so odd octants list
                // their corners in the other order to keep every face wound the same way; s = 0
                // gives 0, 4, 2 and s = 1 gives 1, 2, 4.
                bool even = ((s & 1) ^ (s >> 1 & 1) ^ (s >> 2 & 1)) == 0;
                indices.AddRange(even ? new[] { (ushort)x, (ushort)z, (ushort)y } : new[] { (ushort)x, (ushort)y, (ushort)z });
            }
            return new Part { Tag = "Sphere", Positions = positions, Indices = indices.ToArray() };
        }

        // The avatar skeleton: 71 bones below the root, standing about 175 high, with a still clip for every name the game plays.
        static void AvatarBone()
        {
            // The bones are named Bone0 to Bone70; bone 0 is the root and every other bone hangs
            // directly from it.
            const int bones = 71;
            // Thirty clips in all: 13 of 1 s, 5 of 0.5 s, Landing at 0.3 s, 6 of 0.6 s and 5 of 2
            // s.
            var clips = new List<(string name, double seconds)>();
            foreach (string name in new[] { "Stand", "Run", "Jump", "Stand4", "Stand6", "Run4", "Run6", "Jump4", "Jump6",
                "DownLoopFront", "DownLoopBack", "RunFront", "ResultStand" })
                clips.Add((name, 1.0));
            foreach (string name in new[] { "AttackFront", "AttackLeft", "AttackRight", "AttackBack", "JumpAttack" })
                clips.Add((name, 0.5));
            clips.Add(("Landing", 0.3));
            foreach (string name in new[] { "DownFront", "DownBack", "DownNowFront", "DownNowBack", "DownUpFront", "DownUpBack" })
                clips.Add((name, 0.6));
            foreach (string name in new[] { "ResultBoxtusyuto", "ResultWinner0", "ResultWinner1", "ResultWinner2", "ResultWinner3" })
                clips.Add((name, 2.0));

            // Bind positions of the bones the game reads (Neck, Head, ToeLeft, WristLeft, FingerRingLeft, FingerRingRight);
            // the others sit at the hips.
            var at = new Dictionary<int, float[]>
            {
                [0] = new float[] { 0, 0, 0 },
                [14] = new float[] { 0, 150, 0 },
                [19] = new float[] { 0, 162, 0 },
                [21] = new float[] { 10, 2, 10 },
                [33] = new float[] { 28, 90, 0 },
                [39] = new float[] { 30, 82, 0 },
                [46] = new float[] { -30, 82, 0 },
            };

            var names = new string[bones];
            var parents = new int[bones];
            for (int i = 0; i < bones; i++)
            {
                names[i] = "Bone" + i;
                parents[i] = i == 0 ? -1 : 0;
            }
            // The only mesh is a 2 by 2 by 2 box from (-1, 0, -1) to (1, 2, 1) on the root bone.
            var mesh = new Mesh { Name = "Avatar", Bone = 0, Parts = new[] { Box("Avatar", -1, 0, -1, 1, 2, 1) } };
            Xnb.Model("Game00/AvatarBone", names, parents, new[] { mesh }, Mgfx.Build(Plain),
                new[] { "SkinnedModel.SkinningDataReader, Main" }, w =>
                {
                    w.Write7BitEncodedInt(7);
                    // The clip count comes first, then each clip's name and its length in TimeSpan
                    // ticks (1 s is 10,000,000 ticks), followed by a zero.
                    w.Write(clips.Count);
                    foreach (var (name, seconds) in clips)
                    {
                        w.Write(name);
                        w.Write(TimeSpan.FromSeconds(seconds).Ticks);
                        w.Write(0);
                    }
                    // The loop runs for sign 1 and then -1, writing all 71 positions twice, the
                    // second time negated. Bone 14 gives (0, 150, 0) and then (0, -150, 0), and
                    // bones missing from the dictionary give (0, 90, 0) and then (0, -90, 0).
                    for (int sign = 1; sign >= -1; sign -= 2)
                    {
                        w.Write(bones);
                        for (int i = 0; i < bones; i++)
                        {
                            float[] p = at.TryGetValue(i, out float[] v) ? v : new float[] { 0, 90, 0 };
                            Xnb.WriteMatrix(w, sign * p[0], sign * p[1], sign * p[2]);
                        }
                    }
                    // The bone count again, then each parent: -1 for bone 0 and 0 for every other
                    // bone.
                    w.Write(bones);
                    foreach (int parent in parents)
                        w.Write(parent);
                });
        }

        // Settings of AsLib.ParticleSettings (public fields in order); all share one blank texture.
        static void Particles()
        {
            // The file's reader list: the settings type first, then one reader for each kind of
            // value written below, with Blend read as an enum.
            var readers = new[] { Xnb.NS + "ReflectiveReader`1[[AsLib.ParticleSettings, Main]]", Xnb.NS + "StringReader",
                Xnb.NS + "Int32Reader", Xnb.NS + "SingleReader", Xnb.NS + "TimeSpanReader", Xnb.NS + "Vector3Reader",
                Xnb.NS + "ColorReader",
                Xnb.NS + "EnumReader`1[[Microsoft.Xna.Framework.Graphics.Blend, Microsoft.Xna.Framework.Graphics]]" };
            // max, duration, randomness, sensitivity, h min/max, v min/max, gravity y, end velocity, start min/max, end min/max, source/destination blend
            var settings = new (string name, int max, float[] f, uint color, int source, int destination)[]
            {
                ("FloorSmoke", 200, new[] { 0.8f, 0.5f, 0, 0, 4, 2, 6, 2, 0.5f, 6, 10, 20, 30 }, 0xFFFFFFFF, 4, 5),
                ("LandingSmoke", 200, new[] { 0.6f, 0.3f, 0, 10, 20, 0, 4, 0, 0.2f, 8, 12, 24, 32 }, 0xFFFFFFFF, 4, 5),
                ("spark", 200, new[] { 0.5f, 0.5f, 1, 10, 30, 20, 40, -60, 0.5f, 4, 6, 1, 2 }, 0xFFFFFFFF, 4, 0),
                ("star", 200, new[] { 1.0f, 0.3f, 0, 20, 40, 20, 50, -40, 0.3f, 12, 16, 4, 8 }, 0xFFFFFFFF, 4, 0),
                ("hit", 300, new[] { 0.5f, 0.3f, 0, 30, 60, 20, 60, 0, 0.1f, 8, 12, 2, 4 }, 0xFFFFFFFF, 4, 0),
                ("attack", 100, new[] { 0.3f, 0.2f, 0, 0, 2, 0, 2, 0, 1, 10, 14, 20, 24 }, 0xFFFFFFFF, 4, 0),
                ("ghostBlue", 400, new[] { 0.5f, 0.2f, 0, 0, 2, 0, 2, 0, 1, 10, 12, 2, 4 }, 0x4080FFFF, 4, 0),
                ("ghostRed", 400, new[] { 0.5f, 0.2f, 0, 0, 2, 0, 2, 0, 1, 10, 12, 2, 4 }, 0xFF4040FF, 4, 0),
            };
            foreach (var s in settings)
            {
                Xnb.Save("Game00/Particle/" + s.name, readers, 0, w =>
                {
                    w.Write7BitEncodedInt(1);
                    w.Write7BitEncodedInt(2);
                    w.Write("Game00/Particle/Texture/Particle");
                    w.Write(s.max);
                    // f[0] is in seconds, so 0.8 becomes 8,000,000 ticks; f[1] to f[6] then follow
                    // as plain floats.
                    w.Write(TimeSpan.FromSeconds(s.f[0]).Ticks);
                    for (int i = 1; i <= 6; i++)
                        w.Write(s.f[i]);
                    // Gravity goes out as the vector (0, f[7], 0), so spark's -60 gives (0, -60,
                    // 0); f[8] comes next as the end velocity.
                    w.Write(0f);
                    w.Write(s.f[7]);
                    w.Write(0f);
                    w.Write(s.f[8]);
                    // The 32-bit colour is split into four bytes, highest first, and written
                    // twice, once each for the min and max colours; 0xFFFFFFFF gives four bytes of
                    // 255.
                    byte[] color = { (byte)(s.color >> 24), (byte)(s.color >> 16), (byte)(s.color >> 8), (byte)s.color };
                    w.Write(color);
                    w.Write(color);
                    // The pair -1 and 1 is written unchanged for every setting, between the
                    // colours and the sizes.
                    w.Write(-1f);
                    w.Write(1f);
                    // f[9] to f[12] are the start size min and max, then the end size min and max.
                    for (int i = 9; i <= 12; i++)
                        w.Write(s.f[i]);
                    // Source is 4 for every setting; destination is 5 for the two smoke settings
                    // and 0 for all the others.
                    w.Write(s.source);
                    w.Write(s.destination);
                });
            }
        }

        static void Sound()
        {
            // Twenty cues: 18 whose names start "se_" and 2 whose names start "bgm_".
            var cues = new List<string> { "se_ok", "se_cancel", "se_ng", "se_cursor", "se_countdownready", "se_countdowngo",
                "se_winner", "se_down", "se_landing", "se_jump", "se_boost", "se_attack", "se_courseout", "se_item",
                "se_checkpoint1", "se_checkpoint2", "se_checkpoint3", "se_checkpoint4", "bgm_system", "bgm_game" };
            var categories = new ushort[cues.Count];
            var loops = new bool[cues.Count];
            for (int i = 0; i < cues.Count; i++)
            {
                // Only the "bgm_" cues loop, and they get category 2, while every other cue gets
                // category 1.
                loops[i] = cues[i].StartsWith("bgm_");
                categories[i] = (ushort)(loops[i] ? 2 : 1);
            }
            // The three category names, in this order, go into the global settings.
            Xnb.Write("Sound/Sound.xgs", Xact.GlobalSettings(new[] { "Global", "Default", "Music" }));
            Xnb.Write("Sound/Sound Bank.xsb", Xact.SoundBank("Wave Bank", cues.ToArray(), categories, loops));
            // The wave bank has one entry per cue and matches the "Wave Bank" name the sound bank
            // refers to; the stream bank gets a single entry with its flag set to true.
            Xnb.Write("Sound/Wave Bank.xwb", Xact.WaveBank("Wave Bank", cues.Count, false));
            Xnb.Write("Sound/Stream Bank.xwb", Xact.WaveBank("Stream Bank", 1, true));
        }

        // The video stand-in's reader reads nothing.
        static void Videos()
        {
            // Both videos use one reader and write only the number 1 as a 7-bit encoded int.
            foreach (string name in new[] { "Common/Avatar Running", "Common/Avatar Climbing" })
                Xnb.Save(name, new[] { "Microsoft.Xna.Framework.Media.VideoReader, Main" }, 0, w => w.Write7BitEncodedInt(1));
        }
    }
}
