/*
 * Starts the real game through GameHarness and loads every font, texture, particle setting, video,
 * effect and model the code asks for from its ContentManager. AssertEffect looks up named
 * techniques and parameters and applies the current technique's passes. AssertModel runs that
 * check on every mesh part of a model, along with checks on the part's Tag and index size. Floor
 * models are also measured against Map.FloorSize, and the avatar's SkinningData is searched for
 * every clip name the code uses. Last, each sound cue is started through the game's audio engine
 * and both categories are stopped.
 */
using System;
using System.Collections.Generic;
using AsLib;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Main.Tests
{
    // Every asset the code loads, through the running game's own ContentManager, and the sound it
    // opens at Initialize.
    [Collection("Game")]
    public class ContentTests
    {
        /// <summary>
        /// Each name is loaded as "Font/" plus the name and must contain the character 'A'.
        /// </summary>
        static readonly string[] Fonts = { "MenuFont", "OverlayFont", "PointFont", "TimeFont", "WideFont", "WideFontSmall" };

        static readonly string[] Textures =
        {
            "Common/waiticon", "Common/mb_window", "Common/mb_frame_top", "Common/mb_frame_left", "Common/mb_frame_lt",
            "Common/mb_frame_lb", "Common/NewIcon", "Common/xboxControllerButtonA", "Common/xboxControllerButtonB",
            "Common/xboxControllerButtonX", "Common/xboxControllerButtonY", "Common/xboxControllerLeftShoulder",
            "Common/xboxControllerRightShoulder", "Common/xboxControllerLeftTrigger", "Common/xboxControllerRightTrigger",
            "Common/xboxControllerBack", "Common/xboxControllerStart", "Common/xboxControllerDPad_ud",
            "Common/xboxControllerDPad_lr", "Common/xboxControllerLeftThumbstick_ud", "Common/xboxControllerLeftThumbstick_lr",
            "Common/xboxControllerRightThumbstick", "Common/xboxControllerRightThumbstick_lr", "Common/AvatarRunningPackage",
            "Common/AvatarClimbingPackage", "Game00/AvatarRunning2Logo", "Game00/HowToPlayBoost", "Game00/CharStatus",
            "Game00/CharBoostGage0", "Game00/CharBoostGage1", "Game00/GhostLocalStatus", "Game00/GhostOnlineStatus",
            "Game00/HowToPlayController", "Game00/HowToPlayButtonA", "Game00/HowToPlayButtonRT", "Game00/HowToPlayStickUp",
            "Game00/HowToPlayStickLeft",
        };

        /// <summary>
        /// Each is a ParticleSettings asset under Game00/Particle, and the texture that the
        /// settings name is loaded as well.
        /// </summary>
        static readonly string[] Particles = { "FloorSmoke", "LandingSmoke", "spark", "star", "hit", "attack", "ghostBlue", "ghostRed" };

        // Effect asset: techniques the code selects, then the parameters it names.
        static readonly (string asset, string techniques, string parameters)[] Effects =
        {
            ("Shader/DeferredShading/ClearGBuffer", "", ""),
            ("Shader/DeferredShading/DirectionalLight", "", "colorMap normalMap depthMap dofMap lightDirection Color cameraPosition InvertViewProjection"),
            ("Shader/DeferredShading/PointLight", "Instance", "colorMap normalMap depthMap dofMap halfPixel View Projection cameraPosition InvertViewProjection lightSpecularPower"),
            ("Shader/DeferredShading/CombineFinal", "", "colorMap lightMap specularMap minAmbientColor addAmbientColor"),
            ("Shader/DeferredShading/Primitive2D", "", ""),
            ("Shader/DeferredShading/CharPrimitive", "CharPrimitive", "Texture1 BillboardWidth BillboardHeight World View ViewInvert Projection FocalPlane HyperFocalDistance AlphaTestDirection"),
            ("Shader/DeferredShading/ParticleEffect", "Particles", "View Projection ViewportScale CurrentTime Duration DurationRandomness Gravity EndVelocity MinColor MaxColor RotateSpeed StartSize EndSize Texture FocalPlane HyperFocalDistance PositionOffset"),
            ("Shader/NormalMapping", "InstanceQuaternion_NormalMapping", "View ViewProjection AmbientColor LightDirection DiffuseColor Texture NormalMap"),
            ("Shader/Bloom/BloomExtract", "", "BloomThreshold"),
            ("Shader/Bloom/BloomCombine", "", "BloomIntensity BaseIntensity BloomSaturation BaseSaturation BaseTexture"),
            ("Shader/Bloom/GaussianBlur", "", "SampleWeights SampleOffsets"),
            ("Shader/Bloom/DepthOfField", "", "BlurTexture DepthOfFieldTexture ReduceColor"),
        };

        // Models drawn instanced by Map (passes 0 and 1), then those drawn part by part.
        const string FloorTechniques = "InstanceQuaternion_ScaleY:2 InstanceQuaternion_AlphaModel";
        /// <summary>
        /// In FloorTechniques, "Name:N" means the technique needs at least N passes, so
        /// InstanceQuaternion_ScaleY must have two or more; a name without a count needs one.
        /// </summary>
        const string FloorParameters = "View Projection FocalPlane HyperFocalDistance UVOffset Texture NormalMap";
        /// <summary>
        /// These are checked with the NormalMapping technique and the shorter parameter list used
        /// below, not with the floor lists.
        /// </summary>
        static readonly string[] NormalMappingModels = { "Game00/SystemBg", "Game00/ResultBg", "Game00/ResultFloor" };

        /// <summary>
        /// Every cue is started once at the end of the test through the sound bank the game opened.
        /// </summary>
        static readonly string[] Cues =
        {
            "se_ok", "se_cancel", "se_ng", "se_cursor", "se_countdownready", "se_countdowngo", "se_winner", "se_down",
            "se_landing", "se_jump", "se_boost", "se_attack", "se_courseout", "se_item", "se_checkpoint1", "se_checkpoint2",
            "se_checkpoint3", "se_checkpoint4", "bgm_system", "bgm_game",
        };

        /// <summary>
        /// Each technique entry is split at ':'; "InstanceQuaternion_ScaleY:2" gives the name and a
        /// minimum pass count of 2. A missing technique or parameter shows up as a null lookup, and
        /// the assert message names it. Last, every pass of the current technique is applied, so an
        /// effect that loads but cannot be applied also fails.
        /// </summary>
        static void AssertEffect(Effect effect, string techniques, string parameters)
        {
            // RemoveEmptyEntries turns an empty list into no entries, so "" checks nothing and
            // only the Apply loop runs.
            foreach (string technique in techniques.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] split = technique.Split(':');
                EffectTechnique found = effect.Techniques[split[0]];
                Assert.True(found != null, effect.Name + " has no technique " + split[0]);
                Assert.True(found.Passes.Count >= (split.Length > 1 ? int.Parse(split[1]) : 1), effect.Name + " " + split[0]);
            }
            foreach (string parameter in parameters.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                Assert.True(effect.Parameters[parameter] != null, effect.Name + " has no parameter " + parameter);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                pass.Apply();
        }

        /// <summary>
        /// A model with no meshes fails. For every part, the Tag must be a string and the indices
        /// must be 16-bit, and then the part's effect goes through AssertEffect.
        /// </summary>
        static void AssertModel(Model model, string name, string techniques, string parameters)
        {
            Assert.True(model.Meshes.Count > 0, name);
            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    Assert.True(part.Tag is string, name + " part Tag");
                    Assert.Equal(IndexElementSize.SixteenBits, part.IndexBuffer.IndexElementSize);
                    AssertEffect(part.Effect, techniques, parameters);
                }
        }

        [Fact]
        public void EveryAssetTheCodeLoadsLoadsWithTheTechniquesAndParametersItNames()
        {
            using (GameHarness h = new GameHarness())
            {
                // After the content checks, the audio engine and sound bank that the game created
                // in Initialize are used directly.
                AssertContent(h.Game.Content);

                // The sound the game opened at Initialize: its categories and every cue it plays.
                h.Game.audioEngine.GetCategory("Default").SetVolume(1);
                // Both categories are set to full volume before the cues start. After one engine
                // Update they are stopped immediately, so no sound is still playing when the
                // harness is disposed.
                h.Game.audioEngine.GetCategory("Music").SetVolume(1);
                foreach (string cue in Cues)
                    h.Game.soundBank.GetCue(cue).Play();
                h.Game.audioEngine.Update();
                h.Game.audioEngine.GetCategory("Music").Stop(AudioStopOptions.Immediate);
                h.Game.audioEngine.GetCategory("Default").Stop(AudioStopOptions.Immediate);
            }
        }

        static void AssertContent(ContentManager content)
        {
            foreach (string font in Fonts)
                Assert.Contains('A', content.Load<SpriteFont>("Font/" + font).Characters);
            foreach (string texture in Textures)
                content.Load<Texture2D>(texture);
            // One texture is loaded for each value below Max, named CourseSelectRandom0 to
            // CourseSelectRandom(Max-1).
            for (int i = 0; i < (int)Map.RadomCreateParamType.Max; i++)
                content.Load<Texture2D>(string.Format("Game00/CourseSelectRandom{0}", i));
            foreach (string particle in Particles)
            {
                ParticleSettings settings = content.Load<ParticleSettings>("Game00/Particle/" + particle);
                // The texture comes from the TextureName that the loaded settings hold, not from
                // the particle's own name.
                content.Load<Texture2D>(settings.TextureName);
            }
            foreach (string video in new[] { "Common/Avatar Running", "Common/Avatar Climbing" })
                Assert.Equal("Microsoft.Xna.Framework.Media.Video", content.Load<object>(video).GetType().FullName);

            foreach (var (asset, techniques, parameters) in Effects)
                AssertEffect(content.Load<Effect>(asset).Clone(), techniques, parameters);

            // These floor models have no FloorType; one model per FloorType value, named by
            // ToString, is added after them.
            var floors = new List<string> { "FloorHome", "FloorCogwheel", "FloorCaterpillar", "FloorMaterial", "FloorEditCursor", "FloorEditSelect" };
            for (int i = 0; i < (int)Map.FloorType.MAX; i++)
                floors.Add(((Map.FloorType)i).ToString());
            foreach (string floor in floors)
                AssertModel(content.Load<Model>("Game00/" + floor), floor, FloorTechniques, FloorParameters);

            // Each floor type is as long as Map.FloorSize gives, with its top at the height runners start at (0).
            for (int i = 0; i < (int)Map.FloorType.MAX; i++)
            {
                // Only the first part of the first mesh is measured.
                ModelMeshPart part = content.Load<Model>("Game00/" + (Map.FloorType)i).Meshes[0].MeshParts[0];
                Vector3[] positions = new Vector3[part.VertexBuffer.VertexCount];
                part.VertexBuffer.GetData(positions);
                BoundingBox box = BoundingBox.CreateFromPoints(positions);
                // The width along X must equal FloorSize times FloorSapalateSize; for example,
                // Floor01_00 has a size of 2, so its model must span 2 * FloorSapalateSize.
                Assert.Equal(Map.FloorSize[i] * Map.FloorSapalateSize, box.Max.X - box.Min.X);
                // This is an exact float comparison, so the model's top must be exactly 0.
                Assert.Equal(0f, box.Max.Y);
            }
            foreach (string model in NormalMappingModels)
                AssertModel(content.Load<Model>(model), model, "NormalMapping", "World View ViewProjection LightDirection");
            // Every PlateShadow effect must implement IEffectMatrices, so its matrices can be set
            // through that interface whatever the concrete effect type is.
            foreach (ModelMesh mesh in content.Load<Model>("Game00/PlateShadow").Meshes)
                foreach (Effect effect in mesh.Effects)
                    Assert.IsAssignableFrom<IEffectMatrices>(effect);
            Assert.NotEmpty(content.Load<Model>("Shader/DeferredShading/DeferredLighting_PointLightSphere").Meshes[0].MeshParts);

            // Every clip name the avatar code asks for.
            var clips = ((SkinnedModel.SkinningData)content.Load<Model>("Game00/AvatarBone").Tag).AnimationClips;
            // Each STATE value from 0 up to but not including Total must have a clip under its
            // enum name.
            for (CharacterBase.STATE state = 0; state < CharacterBase.STATE.Total; state++)
                Assert.True(clips.ContainsKey(state.ToString()), "clip " + state);
            // These clip names are requested by name directly rather than through STATE, so they
            // are checked separately.
            foreach (string clip in new[] { "Stand4", "Stand6", "Run4", "Run6", "Jump4", "Jump6", "ResultStand", "ResultBoxtusyuto",
                "RunFront", "ResultWinner0", "ResultWinner1", "ResultWinner2", "ResultWinner3" })
                Assert.True(clips.ContainsKey(clip), "clip " + clip);
        }
    }
}
