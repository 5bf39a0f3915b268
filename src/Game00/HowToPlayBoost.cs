/*
 * Tutorial popup that draws everything HowToPlayDefault draws and then overlays one extra picture
 * from the Game00/HowToPlayBoost texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AsLib;
namespace Main
{
    namespace Game00
    {
        internal class HowToPlayBoost : HowToPlayDefault
        {                
            protected Texture2D howToPlayBoostTexture;

            public HowToPlayBoost(string message, EventHandler<PlayerIndexEventArgs> okEvent = null)
                : base( message, okEvent)
            {
            }

            public override void LoadContent()
            {
                base.LoadContent();
                // Loaded after the base content, and Draw uses it without a null check, so
                // LoadContent must run before Draw.
                howToPlayBoostTexture = Program.game.Content.Load<Texture2D>("Game00/HowToPlayBoost");
            }

            public override void Draw(GameTime gameTime)
            {
                Color color = Color.White * TransitionAlpha;
                Point point = GetControllerRectangle().Center;

                // base.Draw begins and ends its own sprite batch before this one opens, so the
                // picture is drawn on top of the base layer's button and stick highlights.
                base.Draw(gameTime);               
                Program.game.spriteBatch.Begin();               
                
                // ComboBoost/ComboIce用画像表示

                //画像座標 (Screen)
                Rectangle pictRect = new Rectangle(point.X - 306, point.Y - 155, howToPlayBoostTexture.Width, howToPlayBoostTexture.Height);         
               
                // The picture's top-left corner sits 306 left of and 155 above the controller
                // centre, at its own pixel size, with 80% of the transition alpha.
                Program.game.spriteBatch.Draw(howToPlayBoostTexture, pictRect, color * 0.8f);
                
                Program.game.spriteBatch.End();
            }
        }
    }
}
