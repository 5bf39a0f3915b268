/*
 * Popup screen that fades to black over half a second and raises Exit once at full black. It then
 * fades back out over half a second and removes itself.
 */
using System;
using Microsoft.Xna.Framework;

namespace AsLib
{
    /// <summary>
    /// Fades the screen to black, raises Exit once, then fades back in and removes itself.
    /// </summary>
    public class FilterScreen : GameScreen
    {
        bool exitRaised;

        public event EventHandler<EventArgs> Exit;

        public FilterScreen()
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (ScreenState == ScreenState.Active && !exitRaised)
            {
                exitRaised = true;

                if (Exit != null)
                    Exit(this, EventArgs.Empty);

                // Runs after Exit, so the handler acts while the screen is fully black. With the
                // 0.5 s off time this only flags exiting, and base Update fades out, then removes
                // the screen.
                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);
        }
    }
}
