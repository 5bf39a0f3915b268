/*
 * Shows a pop-up scrolling list of ranking rows, each with a place, a name and a time formatted as
 * minutes, seconds and milliseconds. Short or missing lists are padded with placeholder rows, so
 * the menu always holds at least menuScrollSepalate entries. LB and RB jump the cursor 100 rows, A
 * jumps to myRank when it is zero or more, and cancelling pushes a new course selection screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AsLib;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    internal class RankingScreen : MenuScreen
    {
        /// <summary>
        /// Row index passed to SelectEntrySet; a negative value hides the A hint and leaves
        /// Selected unhooked.
        /// </summary>
        protected int myRank;
        public RankingScreen(
            string title,
            List<SystemData.RankingList.Ranking> ranking,
            int myRank
            )
            : base(title)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            // Insets the frame by 128 on each side, 80 at the top and 128 at the bottom (208 = 80
            // + 128).
            FrameRectangle = new Rectangle(
                Program.game.viewport.X + 128,
                Program.game.viewport.Y + 80,
                Program.game.viewport.Width - 256,
                Program.game.viewport.Height - 208);
            MenuScrollPosX = (int)(Program.game.viewport.Width * 0.88f);

            this.myRank = myRank;

            MenuEntry[] menuEntries;
            if (ranking != null)
            {
                // At least menuScrollSepalate rows, so even a short list fills the scrolling view.
                menuEntries = new MenuEntry[Math.Max(menuScrollSepalate, ranking.Count)];
                if (ranking.Count > 0)
                {
                    // Tied times share a place and the next distinct time takes its row position:
                    // times 10, 10 and 12 get places 1, 1 and 3.
                    int rank = 1;
                    long timeTick = ranking[0].timeTick;
                    for (int i = 0; i < ranking.Count; i++)
                    {
                        if (timeTick != ranking[i].timeTick)
                        {
                            rank = i + 1;
                            timeTick = ranking[i].timeTick;
                        }
                        menuEntries[i] = new MenuEntry(string.Format("{0}. ", rank) + ranking[i].name, GetTime(ranking[i].timeTick));
                    }
                }
                // Placeholder rows continue the numbering after the real ones; the loop does
                // nothing once the list already has menuScrollSepalate rows.
                for (int i = ranking.Count; i < menuScrollSepalate; i++)
                {
                    menuEntries[i] = new MenuEntry(string.Format("{0}. ", i + 1) + Strings.Ranking_UnknownName, Strings.Ranking_UnknownTime);
                }
            }
            else
            {
                menuEntries = new MenuEntry[menuScrollSepalate];
                for (int i = 0; i < menuScrollSepalate; i++)
                {
                    menuEntries[i] = new MenuEntry(string.Format("{0}. ", i + 1) + Strings.Ranking_UnknownName, Strings.Ranking_UnknownTime);
                }
            }

            MenuEntry.KeyInfoData.Buttom[] buttoms = 
                new MenuEntry.KeyInfoData.Buttom[]{
                    MenuEntry.KeyInfoData.Buttom.LB,
                    MenuEntry.KeyInfoData.Buttom.RB
                };
            for (int i = 0; i < menuEntries.Length; i++)
            {
                menuEntries[i].Arrangement = MenuEntry.ArrangementType.Scroll;
                menuEntries[i].PositionX = -280.0f;
                menuEntries[i].PositionXSub = 160.0f;

                menuEntries[i].keyInfoData.Clear();
                menuEntries[i].keyInfoData.Add(new MenuEntry.KeyInfoData(buttoms, Strings.Ranking_CursorScroll));
                // The A hint and the Selected handler are added only when there is an own rank to
                // jump to.
                if (myRank >= 0) 
                    menuEntries[i].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, Strings.Ranking_MyBestScore));
                menuEntries[i].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

                if (myRank >= 0) menuEntries[i].Selected += MenuEntrySelected;
                menuEntries[i].SelectedLB += MenuEntrySelectedLB;
                menuEntries[i].SelectedRB += MenuEntrySelectedRB;
            }

            foreach (MenuEntry menuEntry in menuEntries) MenuEntries.Add(menuEntry);
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            Vector2 size = ScreenManager.FontTitle.MeasureString(menuTitle);
            // Shrinks the title scale in steps of 0.05 until the scaled title width is no wider
            // than the frame.
            while (size.X * menuTitleScale > FrameRectangle.Width)
            {
                menuTitleScale -= 0.05f;
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
            // After the base cancel, a fresh CourseSelectScreen is pushed, returning the viewer to
            // course selection.
            ScreenManager.AddScreen(new CourseSelectScreen(null), playerIndex);
        }

        protected void MenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The cursor sound plays only when SelectEntrySet returns true; otherwise nothing
            // plays.
            if (SelectEntrySet(myRank, e.PlayerIndex))
            {
                Program.game.SE_PlayCursor();
            }
        }
        protected void MenuEntrySelectedLB(object sender, PlayerIndexEventArgs e)
        {
            // Moves 100 rows up; when SelectEntrySkip returns false, the NG sound plays instead of
            // the cursor sound.
            if (SelectEntrySkip(-100, e.PlayerIndex))
            {
                Program.game.SE_PlayCursor();
            }
            else
            {
                Program.game.SE_PlayNG();
            }
        }
        protected void MenuEntrySelectedRB(object sender, PlayerIndexEventArgs e)
        {
            // Same as the LB handler but 100 rows down.
            if (SelectEntrySkip(100, e.PlayerIndex))
            {
                Program.game.SE_PlayCursor();
            }
            else
            {
                Program.game.SE_PlayNG();
            }
        }

        /// <summary>
        /// Uses TimeSpan's components, and Minutes runs only from 0 to 59, so whole hours do not
        /// appear. Example: 83,456 ms gives "01:23.456".
        /// </summary>
        protected string GetTime(long timeTick)
        {
            TimeSpan ts = TimeSpan.FromTicks(timeTick);
            string ret = "";
            ret += ts.Minutes.ToString("D2");
            ret += ":";
            ret += ts.Seconds.ToString("D2");
            ret += ".";
            ret += ts.Milliseconds.ToString("D3");

            return ret;
        }
    }
}
