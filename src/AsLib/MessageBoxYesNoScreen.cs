/*
 * Asks a yes/no question as a popup over the screens beneath it and reports the answer through two
 * events. HandleInput reads each pad's newly triggered keys, raises Accepted on A or Cancelled on
 * B with that pad's player index, and then closes the screen. Draw shows the message with A and B
 * labelled Yes and No, faded with the transition over 0.2 seconds each way.
 */
using System;
using Microsoft.Xna.Framework;
using DorvaBex.Main.Localization;

namespace AsLib
{
    /// <summary>
    /// A popup yes/no question. A raises Accepted, B raises Cancelled; either closes the box.
    /// </summary>
    public class MessageBoxYesNoScreen : GameScreen
    {
        string message;

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        /// <summary>
        /// Leaves Cancelled null, so B still closes the box but raises nothing.
        /// </summary>
        public MessageBoxYesNoScreen(string message, EventHandler<PlayerIndexEventArgs> accepted)
            : this(message, accepted, null)
        {
        }

        public MessageBoxYesNoScreen(string message, EventHandler<PlayerIndexEventArgs> accepted,
                                     EventHandler<PlayerIndexEventArgs> cancelled)
        {
            this.message = message;
            Accepted = accepted;
            Cancelled = cancelled;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Only the controlling player answers, or any pad when there is none.
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            foreach (AsPad p in input)
            {
                if (ControllingPlayer.HasValue && p.index != ControllingPlayer.Value)
                    continue;

                // A is tested before B, so a pad that triggers both in one frame answers yes.
                if ((p.trig & AsPad.Key.A) != 0)
                {
                    if (Accepted != null)
                        Accepted(this, new PlayerIndexEventArgs(p.index));

                    ExitScreen();
                    // Returning here means later pads in the array are not read once the box is
                    // closing.
                    return;
                }
                if ((p.trig & AsPad.Key.B) != 0)
                {
                    if (Cancelled != null)
                        Cancelled(this, new PlayerIndexEventArgs(p.index));

                    ExitScreen();
                    return;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            AsLib.spriteBatch.Begin();
            // The labels shown here must match the keys tested in HandleInput.
            ScreenManager.DrawMessageBox(message, new MenuEntry.KeyInfoData[] {
                new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, Strings.Common_Yes),
                new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_No) },
                Color.White * TransitionAlpha);
            AsLib.spriteBatch.End();
        }
    }
}
