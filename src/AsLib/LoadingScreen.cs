using System;
using Microsoft.Xna.Framework;

namespace AsLib
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself. Load tells all the existing screens to transition off, and waits
    /// until they are gone before adding the new screens. A slow load first draws its
    /// message for a frame, since the new screens may block in LoadContent.
    /// </summary>
    public class LoadingScreen : GameScreen
    {
        bool loadingIsSlow;
        bool otherScreensAreGone;
        string message;

        GameScreen[] screensToLoad;

        private LoadingScreen(bool loadingIsSlow, string message, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.message = message;
            this.screensToLoad = screensToLoad;
        }

        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, string message,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(loadingIsSlow, message, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        /// <summary>
        /// Once the previous screens have gone and the message has been drawn, adds the new
        /// screens and removes itself.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                // Once the load has finished, we use ResetElapsedTime to tell
                // the game timing mechanism that we have just finished a very
                // long frame, and that it should not try to catch up.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if ((ScreenState == ScreenState.Active) &&
                (ScreenManager.GetScreens().Length == 1))
            {
                otherScreensAreGone = true;
            }

            if (loadingIsSlow && !string.IsNullOrEmpty(message))
            {
                AsLib.spriteBatch.Begin();
                ScreenManager.DrawMessageBox(message, null, Color.White * TransitionAlpha);
                AsLib.spriteBatch.End();
            }
        }
    }
}
