/*
 * Post-processes a frame drawn between Begin and End. End halves the scene into renderTarget1 and
 * blurs it horizontally, then vertically, by ping-ponging with renderTarget2. The depth-of-field
 * shader then mixes the sharp scene with that blur by depthOfFieldRenderTarget, writing into
 * depthOfFieldSceneRenderTarget. The same two half-size targets are reused to extract and blur the
 * bright parts of that result, and the combine shader adds them to it on the back buffer. Shader
 * values come from a preset picked by name and from SetDepthOfField.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// Bloom and depth-of-field post-process. The scene drawn between Begin and End is mixed with
    /// a blurred copy of itself by the depth-of-field map, then its bright parts are blurred and
    /// added back, onto the back buffer.
    /// </summary>
    public class BloomComponent_DepthOfField
    {
        /// <summary>
        /// One preset's values. BloomThreshold goes to the extract pass, BlurAmount is the Gaussian
        /// width of the bloom blur, and the intensities and saturations go to the combine pass.
        /// </summary>
        class BloomSettings
        {
            public float BloomThreshold;
            public float BlurAmount;
            public float BloomIntensity;
            public float BaseIntensity;
            public float BloomSaturation;
            public float BaseSaturation;

            public BloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
            {
                BloomThreshold = bloomThreshold;
                BlurAmount = blurAmount;
                BloomIntensity = bloomIntensity;
                BaseIntensity = baseIntensity;
                BloomSaturation = bloomSaturation;
                BaseSaturation = baseSaturation;
            }
        }

        /// <summary>
        /// Presets chosen by name in ChangeSetting. The Dictionary indexer throws
        /// KeyNotFoundException for a name not listed here, so the constructor fails on an unknown
        /// name.
        /// </summary>
        static readonly Dictionary<string, BloomSettings> PresetSettings = new Dictionary<string, BloomSettings>
        {
            { "Avatar Running", new BloomSettings(0.5f, 2, 1, 1, 1, 1) },
            { "Soft", new BloomSettings(0, 3, 1, 1, 1, 1) },
            { "WeakSoft", new BloomSettings(0.25f, 3, 0.5f, 1, 1, 1) },
        };

        public RenderTarget2D sceneRenderTarget;
        public float FocalPlane;
        public float HyperFocalDistance;

        /// <summary>
        /// Depth-of-field map read by End's depth-of-field pass; protected so the derived class can
        /// set it.
        /// </summary>
        protected RenderTarget2D depthOfFieldRenderTarget;

        BloomSettings settings;
        /// <summary>
        /// Gaussian width of the depth-of-field blur, 0 until SetDepthOfField is called. With 0
        /// only the centre tap has weight, so the blurred copy is just the half-size scene.
        /// </summary>
        float depthOfFieldBlur;
        float reduceColor;

        RenderTarget2D depthOfFieldSceneRenderTarget;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;
        Effect depthOfFieldEffect;

        public BloomComponent_DepthOfField(string settingName)
        {
            GraphicsDevice device = AsLib.graphics.GraphicsDevice;
            PresentationParameters pp = AsLib.presentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;

            ChangeSetting(settingName);

            // Only the scene target has a depth buffer and the back buffer's multisample count,
            // because it is the one the scene is drawn into; the passes below only read it.
            sceneRenderTarget = new RenderTarget2D(device, width, height, false, format, DepthFormat.Depth24, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            depthOfFieldSceneRenderTarget = new RenderTarget2D(device, width, height, false, format, DepthFormat.None);
            // The blur passes work at half size.
            renderTarget1 = new RenderTarget2D(device, width / 2, height / 2, false, format, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(device, width / 2, height / 2, false, format, DepthFormat.None);

            bloomExtractEffect = AsLib.game.Content.Load<Effect>("Shader/Bloom/BloomExtract");
            bloomCombineEffect = AsLib.game.Content.Load<Effect>("Shader/Bloom/BloomCombine");
            gaussianBlurEffect = AsLib.game.Content.Load<Effect>("Shader/Bloom/GaussianBlur");
            depthOfFieldEffect = AsLib.game.Content.Load<Effect>("Shader/Bloom/DepthOfField");
        }

        public void ChangeSetting(string settingName)
        {
            settings = PresetSettings[settingName];
        }

        public void SetDepthOfField(float blur, float focalPlane, float hyperFocalDistance)
        {
            depthOfFieldBlur = blur;
            FocalPlane = focalPlane;
            HyperFocalDistance = hyperFocalDistance;
        }

        /// <summary>
        /// Also sets ReduceColor, which End passes as-is to the depth-of-field shader. The
        /// three-argument overload leaves it at its last value.
        /// </summary>
        public void SetDepthOfField(float blur, float focalPlane, float hyperFocalDistance, float reduceColor)
        {
            SetDepthOfField(blur, focalPlane, hyperFocalDistance);
            this.reduceColor = reduceColor;
        }

        /// <summary>
        /// Sends the following drawing into sceneRenderTarget.
        /// </summary>
        public void Begin()
        {
            AsLib.graphics.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
        }

        /// <summary>
        /// Applies depth of field and bloom to sceneRenderTarget and draws it on the back buffer.
        /// </summary>
        public void End()
        {
            GraphicsDevice device = AsLib.graphics.GraphicsDevice;
            // Samplers 1 and 2 get linear filtering with clamped edges. SpriteBatch sets sampler 0
            // itself on each Begin, so only these extra slots are set here.
            device.SamplerStates[1] = SamplerState.LinearClamp;
            device.SamplerStates[2] = SamplerState.LinearClamp;

            // Depth of field: a blurred copy of the scene, mixed in by the depth-of-field map.
            DrawFullscreenQuad(sceneRenderTarget, renderTarget1, null);
            // Horizontal pass from renderTarget1 into renderTarget2, then vertical back into
            // renderTarget1. The step is one texel of the half-size target, e.g. 1/640 for a
            // 1280-wide back buffer.
            SetBlurEffectParameters(depthOfFieldBlur, 1.0f / renderTarget1.Width, 0);
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect);
            SetBlurEffectParameters(depthOfFieldBlur, 0, 1.0f / renderTarget1.Height);
            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect);

            depthOfFieldEffect.Parameters["BlurTexture"].SetValue(renderTarget1);
            depthOfFieldEffect.Parameters["DepthOfFieldTexture"].SetValue(depthOfFieldRenderTarget);
            depthOfFieldEffect.Parameters["ReduceColor"].SetValue(reduceColor);
            DrawFullscreenQuad(sceneRenderTarget, depthOfFieldSceneRenderTarget, depthOfFieldEffect);

            // Bloom: the bright parts, blurred, added back onto the scene.
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);
            // The extract pass reads the depth-of-field result rather than the raw scene, so bloom
            // comes from the mixed image. This overwrites renderTarget1's blurred copy, which only
            // the pass above needed.
            DrawFullscreenQuad(depthOfFieldSceneRenderTarget, renderTarget1, bloomExtractEffect);
            SetBlurEffectParameters(settings.BlurAmount, 1.0f / renderTarget1.Width, 0);
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect);
            SetBlurEffectParameters(settings.BlurAmount, 0, 1.0f / renderTarget1.Height);
            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect);

            // Back to the back buffer. Viewport is read after this, so the last quad covers the
            // back buffer's viewport.
            device.SetRenderTarget(null);

            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);
            parameters["BaseTexture"].SetValue(depthOfFieldSceneRenderTarget);

            Viewport viewport = device.Viewport;
            // renderTarget1 now holds the blurred bloom and is the sprite texture, with the
            // depth-of-field scene as BaseTexture; it is stretched from half size to the full
            // viewport.
            DrawFullscreenQuad(renderTarget1, viewport.Width, viewport.Height, bloomCombineEffect);
        }

        /// <summary>
        /// Drawing a texture into a smaller target scales it down, which is how the first pass in
        /// End halves the scene.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            AsLib.graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
        }

        void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect)
        {
            SpriteBatch spriteBatch = AsLib.spriteBatch;
            // Immediate mode applies the effect as the quad is drawn, and Opaque blending
            // overwrites the target instead of mixing with it.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Weights and offsets of the Gaussian blur taps along (dx, dy).
        /// </summary>
        void SetBlurEffectParameters(float blurAmount, float dx, float dy)
        {
            EffectParameter weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];
            int sampleCount = weightsParameter.Elements.Count;

            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            sampleWeights[0] = ComputeGaussian(0, blurAmount);
            sampleOffsets[0] = Vector2.Zero;
            float totalWeights = sampleWeights[0];

            // Taps in pairs either side of the centre, each pair one weight; the offset sits
            // between two texels so bilinear filtering reads both.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // With blurAmount 2, the centre weight is 1/sqrt(4π) ≈ 0.282, and the first pair
                // gets 0.282 × e^(-1/8) ≈ 0.249 each, before normalising.
                float weight = ComputeGaussian(i + 1, blurAmount);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;

                // Pair i sits at ±(2i + 1.5) texels: 1.5, 3.5, 5.5 and so on. Each pair thus
                // covers the next two texels on each side.
                float sampleOffset = i * 2 + 1.5f;
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Dividing by the sum makes the weights add up to 1, so the blur keeps overall
            // brightness. With blurAmount 0 the total is already 1 and nothing changes.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Gaussian curve; a blur of 0 keeps only the centre tap.
        /// </summary>
        static float ComputeGaussian(float n, float theta)
        {
            // A zero or negative width would divide by zero or take the root of a negative below.
            // Returning 1 for the centre and 0 elsewhere turns the blur pass into a copy.
            if (theta <= 0)
            {
                return (n == 0) ? 1 : 0;
            }
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }

    /// <summary>
    /// Depth of field from the deferred-shading G-buffer's depth-of-field target.
    /// </summary>
    public class BloomComponent_DS_DepthOfField : BloomComponent_DepthOfField
    {
        /// <summary>
        /// The base constructor builds the targets and effects first; this then stores the given
        /// target as the map End's depth-of-field pass reads.
        /// </summary>
        public BloomComponent_DS_DepthOfField(string settingName, RenderTarget2D depthOfFieldRenderTarget)
            : base(settingName)
        {
            this.depthOfFieldRenderTarget = depthOfFieldRenderTarget;
        }
    }
}
