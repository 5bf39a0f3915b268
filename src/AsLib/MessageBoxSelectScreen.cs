using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// A popup list of choices. Choosing an entry raises its Selected event and closes the box;
    /// B raises Canceled and closes it.
    /// </summary>
    public class MessageBoxSelectScreen : MenuScreen
    {
        Rectangle boxRectangle;

        public event EventHandler<PlayerIndexEventArgs> Canceled;

        public MessageBoxSelectScreen(string[] entries)
            : base("")
        {
            IsPopup = true;
            EnableFrame = false;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            foreach (string entry in entries)
                MenuEntries.Add(new MenuEntry(entry));
        }

        /// <summary>
        /// Sizes the box to the entries and centres it; the rows are laid out inside it.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            float width = 0;
            foreach (MenuEntry entry in menuEntries)
                width = Math.Max(width, ScreenManager.FontMenu.MeasureString(entry.Text).X);

            int rows = Math.Min(menuEntries.Count, menuScrollSepalate);
            int boxWidth = (int)width + 128;
            int boxHeight = rows * RowHeight + 32;
            boxRectangle = new Rectangle((viewport.Width - boxWidth) / 2, (viewport.Height - boxHeight) / 2, boxWidth, boxHeight);

            Rectangle frame = FrameRectangle;
            frame.Y = boxRectangle.Y + 16 - TitleHeight;
            FrameRectangle = frame;
        }

        protected override void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (entryIndex < 0 || entryIndex >= menuEntries.Count)
                return;

            base.OnSelectEntry(entryIndex, playerIndex);
            ExitScreen();
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            if (Canceled != null)
                Canceled(this, new PlayerIndexEventArgs(playerIndex));

            ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            AsLib.spriteBatch.Begin();
            ScreenManager.DrawWindow(boxRectangle, Color.White * TransitionAlpha);
            AsLib.spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
