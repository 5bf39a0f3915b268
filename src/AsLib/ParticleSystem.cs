/*
 * Runs particle effects mostly on the GPU: the CPU writes each particle's start position,
 * velocity, random values and birth time once, and a loaded effect receives the clock as
 * CurrentTime. Four indices into one ring of MaxParticles slots mark the retired, active, new and
 * free ranges in that order; AddParticle fills free slots, Draw uploads new ones and draws the
 * active ones, and Update retires expired ones and frees them after three draws. Callers set the
 * camera with SetCamera and call Update and Draw each frame. ParticleSystem_DeferredShading stores
 * positions relative to an offset it passes to its effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace AsLib
{
    /// <summary>
    /// Settings of a particle system, loaded from content.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>
        /// Loaded in the constructor and bound to the effect's Texture parameter.
        /// </summary>
        public string TextureName;
        /// <summary>
        /// Ring size: one slot always stays empty, so at most MaxParticles - 1 particles occupy it
        /// at once. It also sizes the 16-bit index buffer, so MaxParticles * 4 must stay within
        /// 65536 vertices.
        /// </summary>
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness;
        /// <summary>
        /// Scales the velocity passed to AddParticle before random motion is added; 0 ignores the
        /// emitter's velocity.
        /// </summary>
        public float EmitterVelocitySensitivity = 1;
        /// <summary>
        /// The horizontal speed is picked between these and applied in a random direction in the XZ
        /// plane.
        /// </summary>
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        public Vector3 Gravity;
        public float EndVelocity = 1;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public float MinRotateSpeed;
        public float MaxRotateSpeed;
        public float MinStartSize = 100;
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;
        /// <summary>
        /// Used for both colour and alpha blending in the constructor's BlendState.
        /// </summary>
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }

    /// <summary>
    /// One corner of a particle quad.
    /// </summary>
    public struct ParticleVertex : IVertexType
    {
        /// <summary>
        /// Set once per slot in the constructor to a unit-square corner; AddParticle never writes
        /// it, so it is the only field that differs among a particle's four vertices.
        /// </summary>
        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        /// <summary>
        /// Holds the birth time while the particle is active, then the draw count at which it was
        /// retired.
        /// </summary>
        public float Time;

        /// <summary>
        /// Must equal the byte size of the declaration below, 4 + 12 + 12 + 4 + 4;
        /// AddNewParticlesToVertexBuffer uses it for byte offsets.
        /// </summary>
        public const int SizeInBytes = 36;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0));

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }

    /// <summary>
    /// GPU particle system: each particle is written once into a ring of vertices with its birth
    /// time, and the particle effect animates it from there. Particles move from active to retired
    /// when their time is up, and retired ones are freed a few draws later, when the GPU no longer
    /// reads them.
    /// </summary>
    public class ParticleSystem
    {
        protected ParticleSettings settings;
        protected Effect particleEffect;

        EffectParameter effectViewParameter;
        EffectParameter effectProjectionParameter;
        EffectParameter effectViewportScaleParameter;
        EffectParameter effectTimeParameter;

        ParticleVertex[] particles;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        BlendState blendState;

        /// <summary>
        /// Ring order, wrapping round: firstRetiredParticle, firstActiveParticle, firstNewParticle,
        /// firstFreeParticle. Retired slots may still be read by the GPU, active ones are live, new
        /// ones are live but not yet uploaded, and the rest are free; equal indices mean an empty
        /// range.
        /// </summary>
        int firstActiveParticle;
        int firstNewParticle;
        int firstFreeParticle;
        int firstRetiredParticle;

        float currentTime;
        /// <summary>
        /// Counts Draw calls; retired particles store it to measure how many draws have passed
        /// since.
        /// </summary>
        int drawCounter;

        static Random random = new Random();

        /// <summary>
        /// While true, Update does not advance the particles' clock, so they hold still.
        /// </summary>
        public bool Pause;

        protected ParticleSystem(string settingsName, string effectName)
        {
            ContentManager content = AsLib.game.Content;
            GraphicsDevice device = AsLib.graphics.GraphicsDevice;

            settings = content.Load<ParticleSettings>(settingsName);

            // Four vertices per particle; corners are fixed here because slots are reused without
            // rewriting them.
            particles = new ParticleVertex[settings.MaxParticles * 4];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Short2(1, -1);
                particles[i * 4 + 2].Corner = new Short2(1, 1);
                particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }

            // ContentManager returns the same Effect instance for the same name, so cloning gives
            // this system its own parameter values.
            particleEffect = content.Load<Effect>(effectName).Clone();
            particleEffect.CurrentTechnique = particleEffect.Techniques["Particles"];
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];
            // These settings stay constant, so they are set once; only view, projection, viewport
            // scale and time change later.
            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            parameters["Texture"].SetValue(content.Load<Texture2D>(settings.TextureName));

            blendState = new BlendState();
            blendState.ColorSourceBlend = blendState.AlphaSourceBlend = settings.SourceBlend;
            blendState.ColorDestinationBlend = blendState.AlphaDestinationBlend = settings.DestinationBlend;

            vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.VertexDeclaration, settings.MaxParticles * 4, BufferUsage.WriteOnly);

            // Two triangles per quad, (0,1,2) and (0,2,3); particle i's indices start at i*6,
            // which Draw uses as its start index.
            ushort[] indices = new ushort[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            effectViewParameter.SetValue(view);
            effectProjectionParameter.SetValue(projection);
        }

        /// <summary>
        /// Adds a particle; it is dropped when the ring is full.
        /// </summary>
        public virtual void AddParticle(Vector3 position, Vector3 velocity)
        {
            // One slot always stays empty so a full ring differs from an empty one. Example: with
            // MaxParticles 100, firstRetiredParticle 0 and firstFreeParticle 99, the next slot is
            // 0 and the particle is dropped.
            int nextFreeParticle = (firstFreeParticle + 1) % settings.MaxParticles;
            if (nextFreeParticle == firstRetiredParticle)
            {
                return;
            }

            // Final velocity is emitter velocity times sensitivity, plus a random horizontal push,
            // plus a random vertical push.
            velocity *= settings.EmitterVelocitySensitivity;
            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            // One random colour per particle, copied to all four vertices so the quad's vertices
            // share the same random values.
            Color randomValues = new Color((byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));
            for (int i = 0; i < 4; i++)
            {
                particles[firstFreeParticle * 4 + i].Position = position;
                particles[firstFreeParticle * 4 + i].Velocity = velocity;
                particles[firstFreeParticle * 4 + i].Random = randomValues;
                // Birth time is the current clock; Draw later passes the clock to the effect as
                // CurrentTime.
                particles[firstFreeParticle * 4 + i].Time = currentTime;
            }
            firstFreeParticle = nextFreeParticle;
        }

        public void AddParticle(Vector3 position, Vector3 velocity, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Calls the virtual overload, so a subclass's changes apply to each particle; each
                // one is dropped separately once the ring is full.
                AddParticle(position, velocity);
            }
        }

        /// <summary>
        /// Removes every particle at once.
        /// </summary>
        public void ClearParticle()
        {
            // Only the indices are reset; the arrays and vertex buffer keep their old data, which
            // is not drawn because every range is now empty.
            firstActiveParticle = firstNewParticle = firstFreeParticle = firstRetiredParticle = 0;
            currentTime = 0;
            drawCounter = 0;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (!Pause)
            {
                // Pausing stops the clock, so no active particle ages past Duration and none is
                // retired, though retired ones are still freed once three draws pass.
                currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            RetireActiveParticles();
            FreeRetiredParticles();

            // With nothing left alive the clock restarts, which keeps the float time precise.
            if (firstActiveParticle == firstFreeParticle)
            {
                currentTime = 0;
            }
            // With no retired particles, no stored draw count is in use, so the counter can
            // restart.
            if (firstRetiredParticle == firstActiveParticle)
            {
                drawCounter = 0;
            }
        }

        void RetireActiveParticles()
        {
            float particleDuration = (float)settings.Duration.TotalSeconds;
            // Stops at firstNewParticle so particles not yet uploaded are never retired, and at
            // the first young particle, since slots are filled in birth order.
            while (firstActiveParticle != firstNewParticle)
            {
                // All four vertices share Time, so the first vertex stands for the quad.
                float particleAge = currentTime - particles[firstActiveParticle * 4].Time;
                if (particleAge < particleDuration)
                {
                    break;
                }
                // The draw count is kept in Time, to know when the GPU is done with it.
                particles[firstActiveParticle * 4].Time = drawCounter;
                firstActiveParticle = (firstActiveParticle + 1) % settings.MaxParticles;
            }
        }

        void FreeRetiredParticles()
        {
            while (firstRetiredParticle != firstActiveParticle)
            {
                // Example: a slot retired at drawCounter 10 is freed once drawCounter reaches 13.
                int age = drawCounter - (int)particles[firstRetiredParticle * 4].Time;
                if (age < 3)
                {
                    break;
                }
                firstRetiredParticle = (firstRetiredParticle + 1) % settings.MaxParticles;
            }
        }

        public virtual void Draw(GameTime gameTime)
        {
            GraphicsDevice device = AsLib.graphics.GraphicsDevice;

            // New particles are uploaded before drawing so this frame includes them.
            if (firstNewParticle != firstFreeParticle)
            {
                AddNewParticlesToVertexBuffer();
            }

            if (firstActiveParticle != firstFreeParticle)
            {
                device.BlendState = blendState;
                // Particles are depth-tested but do not write depth; the default state is restored
                // after the passes.
                device.DepthStencilState = DepthStencilState.DepthRead;

                effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
                effectTimeParameter.SetValue(currentTime);

                device.SetVertexBuffer(vertexBuffer);
                device.Indices = indexBuffer;

                foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    if (firstActiveParticle < firstFreeParticle)
                    {
                        // Example: active 20 and free 50 draws 30 particles, 60 triangles,
                        // starting at index 120.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (firstFreeParticle - firstActiveParticle) * 2);
                    }
                    else
                    {
                        // The active particles wrap round the end of the ring: two draws.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (settings.MaxParticles - firstActiveParticle) * 2);
                        // Example with MaxParticles 100, active 90 and free 10: the draw above
                        // covers 10 particles from index 540, and this one 10 from index 0.
                        if (firstFreeParticle > 0)
                        {
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, firstFreeParticle * 2);
                        }
                    }
                }

                device.DepthStencilState = DepthStencilState.Default;
            }

            // Counted even when nothing is drawn, so retired particles are still freed after three
            // frames.
            drawCounter++;
        }

        void AddNewParticlesToVertexBuffer()
        {
            int stride = ParticleVertex.SizeInBytes;
            if (firstNewParticle < firstFreeParticle)
            {
                // The buffer offset is in bytes but the array offset in vertices, hence the stride
                // factor on the first argument. NoOverwrite promises the driver that vertices in
                // use are not changed; the three-draw delay before slots are freed keeps that
                // true.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles, firstNewParticle * 4,
                    (firstFreeParticle - firstNewParticle) * 4, stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                // Wrapped case: upload up to the ring's end, then from slot 0 up to
                // firstFreeParticle.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles, firstNewParticle * 4,
                    (settings.MaxParticles - firstNewParticle) * 4, stride, SetDataOptions.NoOverwrite);
                if (firstFreeParticle > 0)
                {
                    vertexBuffer.SetData(0, particles, 0, firstFreeParticle * 4, stride, SetDataOptions.NoOverwrite);
                }
            }
            // Everything added so far is now in the buffer, so the new range becomes empty.
            firstNewParticle = firstFreeParticle;
        }
    }

    /// <summary>
    /// Particle system drawn into the deferred-shading G-buffer, with depth of field. Particles
    /// are kept relative to PositionOffset, so changing it moves every live particle.
    /// </summary>
    public class ParticleSystem_DeferredShading : ParticleSystem
    {
        /// <summary>
        /// Public so callers can set the depth-of-field values directly on the effect.
        /// </summary>
        public EffectParameter effectFocalPlane;
        public EffectParameter effectHyperFocalDistance;
        EffectParameter effectPositionOffset;

        public Vector3 PositionOffset;

        public ParticleSystem_DeferredShading(string settingsName)
            : base(settingsName, "Shader/DeferredShading/ParticleEffect")
        {
            effectFocalPlane = particleEffect.Parameters["FocalPlane"];
            effectHyperFocalDistance = particleEffect.Parameters["HyperFocalDistance"];
            effectPositionOffset = particleEffect.Parameters["PositionOffset"];
        }

        public override void AddParticle(Vector3 position, Vector3 velocity)
        {
            // Example: with PositionOffset (10, 0, 0), a particle added at (12, 0, 0) is stored at
            // (2, 0, 0).
            base.AddParticle(position - PositionOffset, velocity);
        }

        public override void Draw(GameTime gameTime)
        {
            // The offset is sent every draw, so its latest value applies to all stored particles.
            effectPositionOffset.SetValue(PositionOffset);
            base.Draw(gameTime);
        }
    }
}
