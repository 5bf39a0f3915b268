/*
 * Draws one model as a moving menu backdrop: the camera sits at the origin looking toward +Z, and
 * each Update turns the light 0.5 degrees about the Y axis. LoadContent must run before Update or
 * Draw, because both use the camera and model it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AsLib;


namespace Main.Game00
{
    internal class BackgroundScreen : GameScreen
    {
        private AsCamera camera;
        private AsModel model;
        private Vector3 lightDirection;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BackgroundScreen()
        {
            TransitionOnTime = System.TimeSpan.FromSeconds(0.2);
            TransitionOffTime = System.TimeSpan.FromSeconds(0.2);
        }
        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            camera = new AsCamera();
            camera.position = Vector3.Zero;
            camera.target = Vector3.UnitZ;

            model = new AsModel(Program.game.Content.Load<Model>("Game00/SystemBg"));

            // Starts pointing mostly downward; it is normalized once, and the later rotations keep
            // its length at one.
            lightDirection = new Vector3(0, -3, -1);
            lightDirection.Normalize();
        }
        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        { 
        }
        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen whatever the caller says, so the base class
            // never treats this backdrop as covered by screens drawn above it.
            base.Update(gameTime, otherScreenHasFocus, false);
            camera.Update(gameTime);
            // At 0.5 degrees per update, the light completes a full turn every 720 updates.
            Matrix rotY = Matrix.CreateRotationY(MathHelper.ToRadians(0.5f));
            lightDirection = Vector3.Transform(lightDirection, rotY);
        }
        /// <summary>
        /// Draw the menu background model. 
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Resets depth testing and the 16 texture and sampler slots, so state left by any
            // earlier drawing in the frame does not carry into the model pass.
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            for (int i = 0; i < 16; i++)
            {
                Program.game.GraphicsDevice.Textures[i] = null;
                Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearWrap;
            }

            Matrix world = model.WorldMatrix();
            Matrix view = camera.ViewMatrix();
            Matrix projection = camera.ProjectionMatrix();
            Matrix viewProjection = view * projection;
            Vector3 drawLightDirection = lightDirection;
            // Only the copy used for drawing has Z made non-negative; the stored lightDirection
            // keeps rotating unchanged, so the drawn light swings back and forth in Z instead of
            // going all the way round.
            if (drawLightDirection.Z < 0) drawLightDirection.Z = -drawLightDirection.Z;

            foreach (ModelMesh mesh in model.model.Meshes)
            {
                // Applies the mesh's bone transform first and then the model's world matrix, which
                // places each mesh relative to its parent bone.
                Matrix boneWorld = model.absoluteBoneTransforms[mesh.ParentBone.Index] * world;
                Matrix boneWorldView = boneWorld * view;

                foreach (Effect effect in mesh.Effects)
                {
                    // Each effect in the model must expose a NormalMapping technique and World,
                    // View, ViewProjection and LightDirection parameters, or these lookups fail.
                    effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                    effect.Parameters["World"].SetValue(boneWorld);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["ViewProjection"].SetValue(viewProjection);
                    effect.Parameters["LightDirection"].SetValue(drawLightDirection);
                }
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    model.DrawMeshPart(meshPart);
                }
            }
        }
    }
}
