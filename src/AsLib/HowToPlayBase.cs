/*
 * Popup screen that dims the screens below and draws a window holding a message, a controller
 * picture and an A Next legend, stacked and centred on Position. BoxSize and
 * GetControllerRectangle measure the same message with the same font, so the window and the
 * picture stay aligned. Both read the controller texture, so LoadContent must run before either.
 * Pressing A on an allowed pad raises okEvent and starts a 0.2 s fade-out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DorvaBex.Main.Localization;

namespace AsLib
{
    /// <summary>
    /// How To Play hint box: a message above a controller picture, closed with A. Position is the
    /// centre of the box.
    /// </summary>
    public class HowToPlayBase : GameScreen
    {
        const int ControllerSpace = 16;

        public Vector2 Position;
        public bool FadeBackBufferToBlackEnable = true;

        /// <summary>
        /// Time since the box opened.
        /// </summary>
        public TimeSpan howToPlayTime;

        /// <summary>
        /// Protected so derived screens can reach them; this class itself draws only the controller
        /// picture and the A legend.
        /// </summary>
        protected Texture2D howToPlayButtonATexture;
        protected Texture2D howToPlayButtonRTTexture;
        protected Texture2D howToPlayStickUpTexture;
        protected Texture2D howToPlayStickLeftTexture;
        Texture2D howToPlayControllerTexture;

        string message;
        EventHandler<PlayerIndexEventArgs> okEvent;

        public HowToPlayBase(string message, EventHandler<PlayerIndexEventArgs> okEvent)
        {
            this.message = message;
            this.okEvent = okEvent;

            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Defaults to the viewport centre using integer division; setting Position afterwards
            // moves the whole box.
            Position = new Vector2(AsLib.viewport.Width / 2, AsLib.viewport.Height / 2);
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            howToPlayControllerTexture = content.Load<Texture2D>("Game00/HowToPlayController");
            howToPlayButtonATexture = content.Load<Texture2D>("Game00/HowToPlayButtonA");
            howToPlayButtonRTTexture = content.Load<Texture2D>("Game00/HowToPlayButtonRT");
            howToPlayStickUpTexture = content.Load<Texture2D>("Game00/HowToPlayStickUp");
            howToPlayStickLeftTexture = content.Load<Texture2D>("Game00/HowToPlayStickLeft");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            howToPlayTime += gameTime.ElapsedGameTime;
        }

        /// <summary>
        /// Only the controlling player closes the box, or any pad when there is none.
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            foreach (AsPad p in input)
            {
                // With a controlling player set, every other pad is skipped. With none, pads are
                // checked in array order and the first with A wins.
                if (ControllingPlayer.HasValue && p.index != ControllingPlayer.Value)
                    continue;

                // trig holds only newly pressed bits, so holding A down does not count again. The
                // return keeps later pads from raising okEvent a second time.
                if ((p.trig & AsPad.Key.A) != 0)
                {
                    if (okEvent != null)
                        okEvent(this, new PlayerIndexEventArgs(p.index));

                    ExitScreen();
                    return;
                }
            }
        }

        /// <summary>
        /// Screen rectangle of the controller picture, under the message.
        /// </summary>
        protected Rectangle GetControllerRectangle()
        {
            Vector2 textSize = ScreenManager.FontMenu.MeasureString(message ?? "");
            // Box top, plus message height, plus the gap. E.g. Position.Y 360 with a box 300 tall
            // gives a top of 210, and a 40-pixel message puts the picture at 266.
            float top = Position.Y - BoxSize().Y / 2 + textSize.Y + ControllerSpace;
            return new Rectangle((int)(Position.X - howToPlayControllerTexture.Width / 2), (int)top,
                                 howToPlayControllerTexture.Width, howToPlayControllerTexture.Height);
        }

        /// <summary>
        /// Size of the message, the picture and the legend, one above the other.
        /// </summary>
        Vector2 BoxSize()
        {
            Vector2 textSize = ScreenManager.FontMenu.MeasureString(message ?? "");
            Vector2 legendSize = ScreenManager.FontKeyInfoText.MeasureString(Strings.Common_Next);
            // Width is the widest of the message, the picture, and the legend text plus 40 for the
            // button and gap. Height adds message, gap, picture, gap and 32 for the legend row.
            return new Vector2(Math.Max(Math.Max(textSize.X, howToPlayControllerTexture.Width), legendSize.X + 40),
                               textSize.Y + ControllerSpace + howToPlayControllerTexture.Height + ControllerSpace + 32);
        }

        /// <summary>
        /// Draws the box in a SpriteBatch of its own, ended before returning.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (FadeBackBufferToBlackEnable)
            {
                // Dims with two thirds of TransitionAlpha, about 0.667 when fully on, so the
                // dimming follows the fade.
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            }

            Color color = Color.White * TransitionAlpha;
            SpriteBatch spriteBatch = AsLib.spriteBatch;
            Vector2 size = BoxSize();
            Vector2 topLeft = Position - size / 2;

            spriteBatch.Begin();
            // The window is 32 pixels wider than the box on each side and 16 taller at top and
            // bottom.
            ScreenManager.DrawWindow(new Rectangle((int)topLeft.X - 32, (int)topLeft.Y - 16, (int)size.X + 64, (int)size.Y + 32), color);

            Vector2 textSize = ScreenManager.FontMenu.MeasureString(message ?? "");
            spriteBatch.DrawString(ScreenManager.FontMenu, message ?? "", new Vector2(Position.X - textSize.X / 2, topLeft.Y), color);

            Rectangle controller = GetControllerRectangle();
            spriteBatch.Draw(howToPlayControllerTexture, controller, color);

            // A: Next, under the picture.
            Texture2D buttonA = ScreenManager.GetButtonTexture(MenuEntry.KeyInfoData.Buttom.A);
            Vector2 legendSize = ScreenManager.FontKeyInfoText.MeasureString(Strings.Common_Next);
            // Scales the button to 32 pixels high, keeping its aspect. A 64 by 48 texture gives
            // 32/48 × 64 = 42.67, cut to 42.
            int buttonWidth = (int)(32 / (float)buttonA.Height * buttonA.Width);
            // Centres button, 8-pixel gap and text as one row, 16 pixels under the picture.
            Vector2 legend = new Vector2(Position.X - (buttonWidth + 8 + legendSize.X) / 2, controller.Bottom + ControllerSpace);
            spriteBatch.Draw(buttonA, new Rectangle((int)legend.X, (int)legend.Y, buttonWidth, 32), color);
            // An origin at half the text height, drawn at legend.Y + 16, centres the text on the
            // 32-pixel button.
            spriteBatch.DrawString(ScreenManager.FontKeyInfoText, Strings.Common_Next,
                                   new Vector2(legend.X + buttonWidth + 8, legend.Y + 16), color, 0,
                                   new Vector2(0, legendSize.Y / 2), 1, SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}
