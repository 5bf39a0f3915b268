using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// A 2D sprite drawn centred on pos, with scale and rotation around the centre of
    /// sourceRectangle.
    /// </summary>
    public class AsSprite2D
    {
        Texture2D texture;

        public Vector2 pos;
        public Vector2 scale = Vector2.One;
        public float rot;
        public Rectangle sourceRectangle;

        public AsSprite2D(string assetName)
        {
            texture = AsLib.game.Content.Load<Texture2D>(assetName);
            sourceRectangle = texture.Bounds;
        }

        /// <summary>
        /// Draws with its own SpriteBatch.Begin/End.
        /// </summary>
        public void Draw()
        {
            AsLib.spriteBatch.Begin();
            DrawNonBatch();
            AsLib.spriteBatch.End();
        }

        /// <summary>
        /// Draws inside the caller's SpriteBatch.Begin/End.
        /// </summary>
        public void DrawNonBatch()
        {
            Vector2 origin = new Vector2(sourceRectangle.Width / 2f, sourceRectangle.Height / 2f);
            AsLib.spriteBatch.Draw(texture, pos, sourceRectangle, Color.White, rot, origin, scale, SpriteEffects.None, 0);
        }
    }
}
