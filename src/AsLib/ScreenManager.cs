using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It maintains a stack of screens, calls their Update and Draw
    /// methods at the appropriate times, and routes the pads to the topmost
    /// active screen.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        Texture2D blankTexture;
        Texture2D windowTexture;
        Texture2D frameTopTexture;
        Texture2D frameLeftTexture;
        Texture2D frameLTTexture;
        Texture2D frameLBTexture;
        Dictionary<MenuEntry.KeyInfoData.Buttom, Texture2D> buttonTextures = new Dictionary<MenuEntry.KeyInfoData.Buttom, Texture2D>();

        bool isInitialized;

        public SpriteFont FontMenu;
        public SpriteFont FontTitle;
        public SpriteFont FontKeyInfoText;

        /// <summary>
        /// Whether the screens are drawn with bloom.
        /// </summary>
        public bool BloomEnable;

        public ScreenManager(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            isInitialized = true;
        }

        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            FontMenu = content.Load<SpriteFont>("Font/MenuFont");
            FontTitle = content.Load<SpriteFont>("Font/WideFont");
            FontKeyInfoText = content.Load<SpriteFont>("Font/WideFontSmall");

            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new Color[] { Color.White });

            windowTexture = content.Load<Texture2D>("Common/mb_window");
            frameTopTexture = content.Load<Texture2D>("Common/mb_frame_top");
            frameLeftTexture = content.Load<Texture2D>("Common/mb_frame_left");
            frameLTTexture = content.Load<Texture2D>("Common/mb_frame_lt");
            frameLBTexture = content.Load<Texture2D>("Common/mb_frame_lb");

            buttonTextures[MenuEntry.KeyInfoData.Buttom.A] = content.Load<Texture2D>("Common/xboxControllerButtonA");
            buttonTextures[MenuEntry.KeyInfoData.Buttom.B] = content.Load<Texture2D>("Common/xboxControllerButtonB");
            buttonTextures[MenuEntry.KeyInfoData.Buttom.X] = content.Load<Texture2D>("Common/xboxControllerButtonX");
            buttonTextures[MenuEntry.KeyInfoData.Buttom.Y] = content.Load<Texture2D>("Common/xboxControllerButtonY");
            buttonTextures[MenuEntry.KeyInfoData.Buttom.LB] = content.Load<Texture2D>("Common/xboxControllerLeftShoulder");
            buttonTextures[MenuEntry.KeyInfoData.Buttom.RB] = content.Load<Texture2D>("Common/xboxControllerRightShoulder");
            buttonTextures[MenuEntry.KeyInfoData.Buttom.Start] = content.Load<Texture2D>("Common/xboxControllerStart");
            buttonTextures[MenuEntry.KeyInfoData.Buttom.Back] = content.Load<Texture2D>("Common/xboxControllerBack");

            // Tell each of the screens to load their content.
            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        /// <summary>
        /// Updates every screen, and gives the pads to the topmost active one.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        if (!screen.hadFocus)
                        {
                            screen.hadFocus = true;
                            screen.RaiseActivating();
                        }
                        screen.HandleInput(AsLib.pad);

                        otherScreenHasFocus = true;
                    }
                    else
                    {
                        screen.hadFocus = false;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
                else
                {
                    screen.hadFocus = false;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in screens.ToArray())
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }
        }

        /// <summary>
        /// Adds a new screen. An instance that exited before can be added again.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer = null)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.Reset();

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen at once. Normally GameScreen.ExitScreen is used instead,
        /// so the screen can transition off.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (!screens.Contains(screen))
                return;

            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// A copy of the screen list, bottom first.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            SpriteBatch spriteBatch = AsLib.spriteBatch;

            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             Color.Black * alpha);
            spriteBatch.End();
        }

        internal Texture2D BlankTexture
        {
            get { return blankTexture; }
        }

        internal Texture2D WindowTexture
        {
            get { return windowTexture; }
        }

        internal Texture2D GetButtonTexture(MenuEntry.KeyInfoData.Buttom buttom)
        {
            return buttonTextures[buttom];
        }

        /// <summary>
        /// Draws a message-box window with its frame around rect, inside a SpriteBatch.Begin/End.
        /// The right and bottom edges are the left and top textures mirrored.
        /// </summary>
        internal void DrawWindow(Rectangle rect, Color color)
        {
            SpriteBatch spriteBatch = AsLib.spriteBatch;
            Rectangle r;

            spriteBatch.Draw(windowTexture, rect, color);

            r = new Rectangle(rect.X, rect.Y - frameTopTexture.Height, rect.Width, frameTopTexture.Height);
            spriteBatch.Draw(frameTopTexture, r, color);
            r = new Rectangle(rect.X, rect.Bottom, rect.Width, frameTopTexture.Height);
            spriteBatch.Draw(frameTopTexture, r, null, color, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);

            r = new Rectangle(rect.X - frameLeftTexture.Width, rect.Y, frameLeftTexture.Width, rect.Height);
            spriteBatch.Draw(frameLeftTexture, r, color);
            r = new Rectangle(rect.Right, rect.Y, frameLeftTexture.Width, rect.Height);
            spriteBatch.Draw(frameLeftTexture, r, null, color, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

            r = new Rectangle(rect.X - frameLTTexture.Width, rect.Y - frameLTTexture.Height, frameLTTexture.Width, frameLTTexture.Height);
            spriteBatch.Draw(frameLTTexture, r, color);
            r = new Rectangle(rect.Right, rect.Y - frameLTTexture.Height, frameLTTexture.Width, frameLTTexture.Height);
            spriteBatch.Draw(frameLTTexture, r, null, color, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

            r = new Rectangle(rect.X - frameLBTexture.Width, rect.Bottom, frameLBTexture.Width, frameLBTexture.Height);
            spriteBatch.Draw(frameLBTexture, r, color);
            r = new Rectangle(rect.Right, rect.Bottom, frameLBTexture.Width, frameLBTexture.Height);
            spriteBatch.Draw(frameLBTexture, r, null, color, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
        }

        /// <summary>
        /// Draws a centred message box: the message, then a row of button icons and labels,
        /// inside a SpriteBatch.Begin/End.
        /// </summary>
        internal void DrawMessageBox(string message, MenuEntry.KeyInfoData[] legend, Color color)
        {
            SpriteBatch spriteBatch = AsLib.spriteBatch;
            SpriteFont font = FontMenu;
            Viewport viewport = GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            Vector2 textSize = font.MeasureString(message ?? "");
            Vector2 blockSize = textSize;

            // Width of the legend row: each label has a 32 px high icon and an 8 px gap before it,
            // and 40 px separate the items.
            float legendWidth = 0;
            if (legend != null && legend.Length > 0)
            {
                foreach (MenuEntry.KeyInfoData data in legend)
                {
                    foreach (MenuEntry.KeyInfoData.Buttom b in data.buttoms)
                        legendWidth += ButtonWidth(b) + 2;
                    legendWidth += 8 + FontKeyInfoText.MeasureString(data.text ?? "").X + 40;
                }
                legendWidth -= 40;
                blockSize.X = Math.Max(blockSize.X, legendWidth);
                blockSize.Y += 16 + 32;
            }

            Vector2 blockPosition = (viewportSize - blockSize) / 2;

            // 32 px of padding left and right, 16 above and below.
            Rectangle backgroundRectangle = new Rectangle((int)blockPosition.X - 32, (int)blockPosition.Y - 16,
                                                          (int)blockSize.X + 64, (int)blockSize.Y + 32);
            DrawWindow(backgroundRectangle, color);

            spriteBatch.DrawString(font, message ?? "", new Vector2(viewportSize.X / 2, blockPosition.Y), color, 0,
                                   new Vector2(textSize.X / 2, 0), 1, SpriteEffects.None, 0);

            if (legendWidth > 0)
            {
                Vector2 p = new Vector2((viewportSize.X - legendWidth) / 2, blockPosition.Y + textSize.Y + 16);
                foreach (MenuEntry.KeyInfoData data in legend)
                {
                    foreach (MenuEntry.KeyInfoData.Buttom b in data.buttoms)
                    {
                        int width = ButtonWidth(b);
                        spriteBatch.Draw(buttonTextures[b], new Rectangle((int)p.X, (int)p.Y, width, 32), color);
                        p.X += width + 2;
                    }
                    p.X += 8;
                    Vector2 size = FontKeyInfoText.MeasureString(data.text ?? "");
                    spriteBatch.DrawString(FontKeyInfoText, data.text ?? "", new Vector2(p.X, p.Y + 16), color, 0,
                                           new Vector2(0, size.Y / 2), 1, SpriteEffects.None, 0);
                    p.X += size.X + 40;
                }
            }
        }

        int ButtonWidth(MenuEntry.KeyInfoData.Buttom b)
        {
            Texture2D texture = buttonTextures[b];
            return (int)(32 / (float)texture.Height * texture.Width);
        }

        public void SetBloomEnable(bool enable)
        {
            BloomEnable = enable;
        }
    }
}
