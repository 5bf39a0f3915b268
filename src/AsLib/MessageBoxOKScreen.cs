using System;
using Microsoft.Xna.Framework;
using DorvaBex.Main.Localization;

namespace AsLib
{
    /// <summary>
    /// A popup message box with an OK button. A or B raises Accepted and closes the box.
    /// </summary>
    public class MessageBoxOKScreen : GameScreen
    {
        string message;

        public event EventHandler<PlayerIndexEventArgs> Accepted;

        public MessageBoxOKScreen(string message)
            : this(message, null)
        {
        }

        public MessageBoxOKScreen(string message, EventHandler<PlayerIndexEventArgs> accepted)
        {
            this.message = message;
            Accepted = accepted;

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

                if ((p.trig & (AsPad.Key.A | AsPad.Key.B)) != 0)
                {
                    if (Accepted != null)
                        Accepted(this, new PlayerIndexEventArgs(p.index));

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
            ScreenManager.DrawMessageBox(message, new MenuEntry.KeyInfoData[] {
                new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, Strings.Common_OK) },
                Color.White * TransitionAlpha);
            AsLib.spriteBatch.End();
        }
    }
}
