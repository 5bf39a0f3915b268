/*
 * Draws a black fade over an otherwise empty gameplay screen. Update moves pauseAlpha toward 1
 * while another screen covers this one and toward 0 otherwise, and Draw mixes that value with the
 * transition alpha.
 */
using System;

using Microsoft.Xna.Framework;

namespace Main
{
    public class GameplayScreen : AsLib.GameScreen
    {
        /// <summary>
        /// Stays between 0 and 1 and moves 1/32 per Update, so a full fade either way takes 32
        /// updates.
        /// </summary>
        float pauseAlpha;

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }


        public override void LoadContent()
        {
            ScreenManager.Game.ResetElapsedTime();
        }


        public override void UnloadContent()
        {
        }

        #endregion

        #region Update and Draw


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base is always told the screen is uncovered, so the cover flag only drives
            // pauseAlpha below.
            base.Update(gameTime, otherScreenHasFocus, false);

            // Gradually fade in or out depending on whether we are covered by the pause screen.
            if (coveredByOtherScreen)
                pauseAlpha = Math.Min(pauseAlpha + 1f / 32, 1);
            else
                pauseAlpha = Math.Max(pauseAlpha - 1f / 32, 0);
        }

        protected override void Activating()
        {
            // Clears LStick2TrigButton and Trigger2TrigButton on every pad before the base
            // activation runs.
            for (int i = 0; i < Program.game.pad.Length; i++)
            {
                Program.game.pad[i].LStick2TrigButton = false;
                Program.game.pad[i].Trigger2TrigButton = false;
            }
            base.Activating();
        }

        public override void Draw(GameTime gameTime)
        {
            if ((TransitionPosition > 0) || (pauseAlpha > 0))
            {
                // Example: fully transitioned on (TransitionAlpha 1) and fully paused gives
                // Lerp(0, 1, 0.5) = 0.5, which is a half-dark overlay.
                float alpha = MathHelper.Lerp(1f - TransitionAlpha, 1f, pauseAlpha / 2);

                ScreenManager.FadeBackBufferToBlack(alpha);
            }

        }

        #endregion
    }
}
