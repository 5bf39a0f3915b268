using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// The first pad with input wins; the cursor wraps at both ends.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        // Height of one menu row, and gap between the frame top and the first row.
        internal const int RowHeight = 40;
        internal const int TitleHeight = 100;

        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// -1 means no selection.
        /// </summary>
        protected int selectedEntry = 0;
        protected string menuTitle;
        protected float menuTitleScale = 1.0f;

        /// <summary>
        /// Only the ControllingPlayer's pad is read.
        /// </summary>
        protected bool ControllingPlayerOnly = false;
        /// <summary>
        /// Shows the key help row of the selected entry.
        /// </summary>
        protected bool KeyInfoText = true;
        /// <summary>
        /// Draws the window frame behind the menu.
        /// </summary>
        protected bool EnableFrame = true;

        Rectangle frameRectangle;

        /// <summary>
        /// X of the scroll bar, shown when there are more entries than menuScrollSepalate.
        /// </summary>
        protected int MenuScrollPosX;
        /// <summary>
        /// Rows shown at once.
        /// </summary>
        protected int menuScrollSepalate = 9;

        // First row shown.
        int menuScrollTop;

        protected event EventHandler<PlayerIndexEventArgs> LRepeated;
        protected event EventHandler<PlayerIndexEventArgs> RRepeated;
        protected event EventHandler<PlayerIndexEventArgs> LLStick;
        protected event EventHandler<PlayerIndexEventArgs> RLStick;

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        public IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        /// <summary>
        /// The window frame; the title and the rows are laid out inside it.
        /// </summary>
        protected Rectangle FrameRectangle
        {
            get { return frameRectangle; }
            set { frameRectangle = value; }
        }

        protected MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Viewport viewport = AsLib.viewport;
            frameRectangle = new Rectangle(viewport.X + 128, viewport.Y + 80, viewport.Width - 256, viewport.Height - 208);
            MenuScrollPosX = (int)(viewport.Width * 0.88f);
        }

        /// <summary>
        /// Turns the stick and trigger button mapping back on, which play turns off.
        /// </summary>
        protected override void Activating()
        {
            if (AsLib.pad != null)
            {
                foreach (AsPad pad in AsLib.pad)
                {
                    pad.LStick2TrigButton = true;
                    pad.Trigger2TrigButton = true;
                }
            }
            base.Activating();
        }

        /// <summary>
        /// Responds to user input: the first pad with a press wins. Buttons use the trigger
        /// bits, cursor moves the repeat bits.
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            foreach (AsPad p in input)
            {
                if (ControllingPlayerOnly && ControllingPlayer.HasValue && p.index != ControllingPlayer.Value)
                    continue;

                PlayerIndex playerIndex = p.index;
                uint trig = p.trig;
                uint repeat = p.repeat;

                if ((trig & AsPad.Key.A) != 0)
                {
                    OnSelectEntry(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & AsPad.Key.B) != 0)
                {
                    OnCancel(playerIndex);
                    return;
                }
                if ((trig & AsPad.Key.X) != 0)
                {
                    OnSelectEntryX(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & AsPad.Key.Y) != 0)
                {
                    OnSelectEntryY(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & AsPad.Key.Start) != 0)
                {
                    OnSelectEntryStart(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & AsPad.Key.Select) != 0)
                {
                    OnSelectEntrySelect(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & AsPad.Key.L1) != 0)
                {
                    if (IsValidEntry(selectedEntry))
                        menuEntries[selectedEntry].OnSelectEntryLB(playerIndex);
                    return;
                }
                if ((trig & AsPad.Key.R1) != 0)
                {
                    if (IsValidEntry(selectedEntry))
                        menuEntries[selectedEntry].OnSelectEntryRB(playerIndex);
                    return;
                }

                if ((repeat & (AsPad.Key.Up | AsPad.Key.LStickUp)) != 0)
                {
                    if (menuEntries.Count > 0)
                    {
                        selectedEntry--;

                        if (selectedEntry < 0)
                            selectedEntry = menuEntries.Count - 1;

                        PlayCursor();
                    }
                    return;
                }
                if ((repeat & (AsPad.Key.Down | AsPad.Key.LStickDown)) != 0)
                {
                    if (menuEntries.Count > 0)
                    {
                        selectedEntry++;

                        if (selectedEntry >= menuEntries.Count)
                            selectedEntry = 0;

                        PlayCursor();
                    }
                    return;
                }
                if ((repeat & AsPad.Key.Left) != 0)
                {
                    if (LRepeated != null)
                        LRepeated(this, new PlayerIndexEventArgs(playerIndex));
                    return;
                }
                if ((repeat & AsPad.Key.Right) != 0)
                {
                    if (RRepeated != null)
                        RRepeated(this, new PlayerIndexEventArgs(playerIndex));
                    return;
                }
                if ((repeat & AsPad.Key.LStickLeft) != 0)
                {
                    if (LLStick != null)
                        LLStick(this, new PlayerIndexEventArgs(playerIndex));
                    return;
                }
                if ((repeat & AsPad.Key.LStickRight) != 0)
                {
                    if (RLStick != null)
                        RLStick(this, new PlayerIndexEventArgs(playerIndex));
                    return;
                }
            }
        }

        bool IsValidEntry(int entryIndex)
        {
            return entryIndex >= 0 && entryIndex < menuEntries.Count;
        }

        static void PlayCursor()
        {
            if (AsLib.soundBank != null)
                AsLib.soundBank.PlayCue("se_cursor");
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (IsValidEntry(entryIndex))
                menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        protected virtual void OnSelectEntryX(int entryIndex, PlayerIndex playerIndex)
        {
            if (IsValidEntry(entryIndex))
                menuEntries[entryIndex].OnSelectEntryX(playerIndex);
        }

        protected virtual void OnSelectEntryY(int entryIndex, PlayerIndex playerIndex)
        {
            if (IsValidEntry(entryIndex))
                menuEntries[entryIndex].OnSelectEntryY(playerIndex);
        }

        protected virtual void OnSelectEntryStart(int entryIndex, PlayerIndex playerIndex)
        {
            if (IsValidEntry(entryIndex))
                menuEntries[entryIndex].OnSelectEntryStart(playerIndex);
        }

        /// <summary>
        /// Back/Select on an entry; no entry event goes with it.
        /// </summary>
        protected virtual void OnSelectEntrySelect(int entryIndex, PlayerIndex playerIndex)
        {
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        protected virtual void OnOK(PlayerIndex playerIndex)
        {
        }

        /// <summary>
        /// Helper overload makes it easy to use OnOK as a MenuEntry event handler.
        /// </summary>
        protected void OnOK(object sender, PlayerIndexEventArgs e)
        {
            OnOK(e.PlayerIndex);
        }

        /// <summary>
        /// Moves the cursor by delta rows, stopping at the ends. False when it cannot move.
        /// </summary>
        protected bool SelectEntrySkip(int delta, PlayerIndex playerIndex)
        {
            if (menuEntries.Count == 0)
                return false;

            int index = MathHelper.Clamp(selectedEntry + delta, 0, menuEntries.Count - 1);
            if (index == selectedEntry)
                return false;

            return SelectEntrySet(index, playerIndex);
        }

        /// <summary>
        /// Puts the cursor on a row and scrolls it into view. False for a row that does not exist.
        /// </summary>
        protected bool SelectEntrySet(int index, PlayerIndex playerIndex)
        {
            if (!IsValidEntry(index))
                return false;

            selectedEntry = index;
            UpdateMenuScroll();
            return true;
        }

        /// <summary>
        /// 1 for rows inside the scroll window, 0 for the others.
        /// </summary>
        protected float GetMenuScrollAlpha(int entryIndex)
        {
            if (entryIndex < menuScrollTop || entryIndex >= menuScrollTop + menuScrollSepalate)
                return 0;
            return 1;
        }

        void UpdateMenuScroll()
        {
            if (IsValidEntry(selectedEntry))
            {
                if (selectedEntry < menuScrollTop)
                    menuScrollTop = selectedEntry;
                else if (selectedEntry >= menuScrollTop + menuScrollSepalate)
                    menuScrollTop = selectedEntry - menuScrollSepalate + 1;
            }
            menuScrollTop = Math.Max(0, Math.Min(menuScrollTop, menuEntries.Count - menuScrollSepalate));
        }

        /// <summary>
        /// Positions the rows inside the frame. Entries slide in and out during transitions.
        /// </summary>
        void UpdateMenuEntryLocations()
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = new Vector2(frameRectangle.Center.X, frameRectangle.Y + TitleHeight);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                Vector2 p = position;
                p.Y += (i - menuScrollTop) * RowHeight;

                if (ScreenState == ScreenState.TransitionOn)
                    p.X -= transitionOffset * 256;
                else
                    p.X += transitionOffset * 512;

                menuEntries[i].Position = p;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            UpdateMenuScroll();

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        /// <summary>
        /// Draws the frame, the title, the rows, the scroll bar and the key help.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            UpdateMenuEntryLocations();

            SpriteBatch spriteBatch = AsLib.spriteBatch;
            ScreenManager screenManager = ScreenManager;
            Color white = Color.White * TransitionAlpha;

            spriteBatch.Begin();

            if (EnableFrame)
                screenManager.DrawWindow(frameRectangle, white);

            if (!string.IsNullOrEmpty(menuTitle))
            {
                // Make the menu title slide into place during transitions.
                float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
                SpriteFont font = screenManager.FontTitle;
                Vector2 titleSize = font.MeasureString(menuTitle);
                Vector2 titlePosition = new Vector2(frameRectangle.Center.X, frameRectangle.Y + 16 + titleSize.Y * menuTitleScale / 2);
                titlePosition.Y -= transitionOffset * 100;

                spriteBatch.DrawString(font, menuTitle, titlePosition, white, 0,
                                       titleSize / 2, menuTitleScale, SpriteEffects.None, 0);
            }

            for (int i = 0; i < menuEntries.Count; i++)
            {
                float alpha = GetMenuScrollAlpha(i);
                if (alpha <= 0)
                    continue;

                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Draw(this, isSelected, alpha, gameTime);
            }

            if (menuEntries.Count > menuScrollSepalate)
                DrawScrollBar(spriteBatch, white);

            if (KeyInfoText && IsValidEntry(selectedEntry))
                DrawKeyInfo(spriteBatch, menuEntries[selectedEntry].keyInfoData, white);

            spriteBatch.End();
        }

        void DrawScrollBar(SpriteBatch spriteBatch, Color color)
        {
            Rectangle track = new Rectangle(MenuScrollPosX - 4, frameRectangle.Y + TitleHeight,
                                            8, menuScrollSepalate * RowHeight);
            spriteBatch.Draw(ScreenManager.BlankTexture, track, Color.Gray * 0.5f * TransitionAlpha);

            Rectangle thumb = track;
            thumb.Height = Math.Max(8, track.Height * menuScrollSepalate / menuEntries.Count);
            thumb.Y += (track.Height - thumb.Height) * menuScrollTop / (menuEntries.Count - menuScrollSepalate);
            spriteBatch.Draw(ScreenManager.BlankTexture, thumb, color);
        }

        /// <summary>
        /// Key help row: laid out right to left from 90% of the width, each label with its
        /// buttons to its left.
        /// </summary>
        void DrawKeyInfo(SpriteBatch spriteBatch, List<MenuEntry.KeyInfoData> keyInfoData, Color color)
        {
            Viewport viewport = AsLib.viewport;
            SpriteFont font = ScreenManager.FontKeyInfoText;

            Rectangle infoFrame = new Rectangle(0, (int)(viewport.Height * 0.85f), viewport.Width, 80);
            spriteBatch.Draw(ScreenManager.WindowTexture, infoFrame, color);

            Vector2 keyInfoPosition = new Vector2(viewport.Width * 0.90f, infoFrame.Y + 24);

            for (int i = keyInfoData.Count - 1; i >= 0; i--)
            {
                MenuEntry.KeyInfoData data = keyInfoData[i];

                Vector2 size = font.MeasureString(data.text ?? "");
                Vector2 origin = new Vector2(0, size.Y / 2);
                keyInfoPosition.X -= size.X;
                spriteBatch.DrawString(font, data.text ?? "", keyInfoPosition + new Vector2(0, 16), color, 0, origin, 1, SpriteEffects.None, 0);
                keyInfoPosition.X -= 8;

                for (int b = data.buttoms.Length - 1; b >= 0; b--)
                {
                    Texture2D texture = ScreenManager.GetButtonTexture(data.buttoms[b]);
                    int width = (int)(32 / (float)texture.Height * texture.Width);
                    keyInfoPosition.X -= width;
                    spriteBatch.Draw(texture, new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y, width, 32), color);
                    keyInfoPosition.X -= 2;
                }

                keyInfoPosition.X -= 40;
            }
        }
    }
}
