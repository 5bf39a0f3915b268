using System;
using Microsoft.Xna.Framework;

namespace AsLib
{
    /// <summary>
    /// Fades the screen to black, then raises Exit once and stays black; whatever the
    /// handler loads next removes it.
    /// </summary>
    public class FadeoutFilterScreen : GameScreen
    {
        bool exitRaised;

        public event EventHandler<EventArgs> Exit;

        public FadeoutFilterScreen()
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.Zero;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (ScreenState == ScreenState.Active && !exitRaised)
            {
                exitRaised = true;

                if (Exit != null)
                    Exit(this, EventArgs.Empty);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);
        }
    }
}
