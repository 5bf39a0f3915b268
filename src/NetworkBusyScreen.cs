/*
 * Popup that shows a busy message and a spinning wait icon in a framed window while an
 * asynchronous operation runs. Update polls the IAsyncResult each frame. When it completes, Update
 * raises OperationCompleted with that result, exits the screen and clears the result so the event
 * fires only once. Draw sizes the window from the message and the icon, centres it in the
 * viewport, and builds the border from edge and corner textures, mirroring them for the opposite
 * sides.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AsLib;
using DorvaBex.Main.Localization;
namespace Main
{
    internal class NetworkBusyScreen : GameScreen
    {
        //---connection---
        private string message;
        /// <summary>
        /// If this is null, the event is never raised and the screen never exits by itself.
        /// </summary>
        IAsyncResult asyncResult;
        Texture2D waitTexture;

        Texture2D windowTexture;
        Texture2D frameTopTexture;
        Texture2D frameLeftTexture;
        Texture2D frameLTTexture;
        Texture2D frameLBTexture;
        

        //‒‒‒public event‒‒‒
        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        public NetworkBusyScreen(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
            this.message = Strings.Network_Busy;
            this.IsPopup = true;
            this.TransitionOnTime = TimeSpan.FromSeconds(0.1);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            ContentManager Content = this.ScreenManager.Game.Content;
            waitTexture = Content.Load<Texture2D>("Common/waiticon");

            windowTexture = Content.Load<Texture2D>("Common/mb_window");
            frameTopTexture = Content.Load<Texture2D>("Common/mb_frame_top");
            frameLeftTexture = Content.Load<Texture2D>("Common/mb_frame_left");
            frameLTTexture = Content.Load<Texture2D>("Common/mb_frame_lt");
            frameLBTexture = Content.Load<Texture2D>("Common/mb_frame_lb");
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The event is raised before ExitScreen, so handlers run while this screen is still on
            // the stack.
            if (asyncResult != null && asyncResult.IsCompleted)
            {
                if (OperationCompleted != null)
                {
                    OperationCompleted(this, new OperationCompletedEventArgs(asyncResult));
                }
                this.ExitScreen();
                // Clearing it stops the event from firing again in Update calls made while the
                // screen transitions off.
                asyncResult = null;
            }
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Program.game.spriteBatch;
            SpriteFont font = this.ScreenManager.FontMenu;

            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            Vector2 textSize = font.MeasureString(this.message);
            // Both components come from the texture width, so the icon is treated as square.
            Vector2 sizeWaitTexture = new Vector2(waitTexture.Width);
            // Content box: the wider of the text and the icon, and as tall as the text plus the
            // icon plus 16. Example: text 200×30 with a 48 icon gives 200×94.
            textSize.X = Math.Max(textSize.X, sizeWaitTexture.X);
            textSize.Y += sizeWaitTexture.Y + 16.0f;

            // Centres the content, e.g. 200×94 in a 1280×720 viewport starts at (540, 313).
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // Pads by 32 horizontally and 16 vertically; for the example above that is 264×126 at
            // (508, 297).
            Rectangle backgroundRectangle = new Rectangle(
                (int)textPosition.X - 32, (int)textPosition.Y - 16,
                (int)textSize.X + 64, (int)textSize.Y + 32);

            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();

            spriteBatch.Draw(windowTexture, backgroundRectangle, color);
            Rectangle rectDraw;

            //http://stackoverflow.com/questions/19732079/overide-texture-properties-with-desrectangle-in-xna
            rectDraw = backgroundRectangle;
            // The top edge sits just above the window and stretches to its width; the bottom edge
            // reuses it flipped vertically.
            rectDraw.Y = backgroundRectangle.Y - frameTopTexture.Height;
            rectDraw.Height =  frameTopTexture.Height;
            Program.game.spriteBatch.Draw(frameTopTexture, rectDraw, color);
		    					
		    rectDraw = backgroundRectangle;
            rectDraw.Y = backgroundRectangle.Y + backgroundRectangle.Height;
            rectDraw.Height =  frameTopTexture.Height;
            Program.game.spriteBatch.Draw(frameTopTexture, rectDraw, null, color, 
                                        0.0f, Vector2.Zero, SpriteEffects.FlipVertically, 0.0f);
		    					
		    rectDraw = backgroundRectangle;
            // The left edge sits just outside the window and stretches to its height; the right
            // edge reuses it flipped horizontally.
            rectDraw.X = backgroundRectangle.X - frameLeftTexture.Width;
            rectDraw.Width =  frameLeftTexture.Width;
            Program.game.spriteBatch.Draw(frameLeftTexture, rectDraw, color);
		    					
		    rectDraw = backgroundRectangle;
            rectDraw.X = backgroundRectangle.X + backgroundRectangle.Width;
            rectDraw.Width =  frameLeftTexture.Width;
            Program.game.spriteBatch.Draw(frameLeftTexture, rectDraw, null, color, 
                                        0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);
		    					
		    // Corners are drawn at their own size just outside each window corner; the right-hand
		    // corners are the left ones flipped horizontally.
		    rectDraw = new Rectangle(backgroundRectangle.X - frameLTTexture.Width, backgroundRectangle.Y - frameLTTexture.Height,
		                frameLTTexture.Width, frameLTTexture.Height);
            Program.game.spriteBatch.Draw(frameLTTexture,rectDraw, color);
		    					
		    rectDraw = new Rectangle(backgroundRectangle.X + backgroundRectangle.Width, backgroundRectangle.Y - frameLTTexture.Height,
		                frameLTTexture.Width, frameLTTexture.Height);
            Program.game.spriteBatch.Draw(frameLTTexture, rectDraw, null, color, 
                                        0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);
		    					
		    rectDraw = new Rectangle(backgroundRectangle.X - frameLBTexture.Width, backgroundRectangle.Y + backgroundRectangle.Height,
		                frameLBTexture.Width, frameLBTexture.Height);
            Program.game.spriteBatch.Draw(frameLBTexture, rectDraw, color);
		    					
		    rectDraw = new Rectangle(backgroundRectangle.X + backgroundRectangle.Width, backgroundRectangle.Y + backgroundRectangle.Height,
		                frameLBTexture.Width, frameLBTexture.Height);
            Program.game.spriteBatch.Draw(frameLBTexture, rectDraw, null, color, 
                                        0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);

            spriteBatch.DrawString(font, this.message, textPosition, color);

            // The angle comes from total game time at 3 radians per second, so the spin does not
            // restart when the screen opens.
            float angle = (float)gameTime.TotalGameTime.TotalSeconds * 3;
            // Horizontal middle of the content and half an icon above its bottom; with the origin
            // at the icon centre, the icon spins in place.
            Vector2 iconPosition = new Vector2(
                            textPosition.X + (textSize.X / 2),
                            textPosition.Y + textSize.Y - sizeWaitTexture.Y / 2);
            spriteBatch.Draw(waitTexture, iconPosition, null, color, angle, sizeWaitTexture / 2, 1.0f, SpriteEffects.None, 0);

            spriteBatch.End();
        }
    }
}
