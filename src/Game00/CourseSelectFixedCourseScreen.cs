/*
 * Shows a popup for one fixed course. It sums the course's floor sizes into a rounded-up length,
 * builds a single menu entry named after the course, and draws the length under an outlined
 * heading. In trial mode only courses whose index is below TrialLockNax can be played; confirming
 * a higher one plays an error sound and offers the marketplace instead. In time attack mode, X and
 * Y close this popup and the parent course select screen, then open the local or online ranking
 * for this course. Left and right close the popup and let the parent screen switch to another
 * course.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// Course selection popup for one of the fixed courses.
    /// </summary>
    internal class CourseSelectFixedCourseScreen : CourseSelectManuBaseScreen
    {
        /// <summary>
        /// Number of fixed courses open in trial mode: indices 0 and 1 pass the courseIndex &lt;
        /// TrialLockNax test, and index 2 and above are locked.
        /// </summary>
        private const int TrialLockNax = 2;

        /// <summary>
        /// Index into Map.FixedCourseList; every lookup through GetEditCourseData depends on it
        /// staying in range.
        /// </summary>
        private int courseIndex = 0;

        /// <summary>
        /// Course length text shown by Draw, computed once in the constructor.
        /// </summary>
        private string totalSizeText = "0";

        /// <summary>
        /// Trial state seen at the last check, so HandleInput can notice when Guide.IsTrialMode
        /// changes while the popup is open.
        /// </summary>
        private bool IsTrialMode { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CourseSelectFixedCourseScreen(int course)
        {
            IsTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;

            courseIndex = course;

            // Adds up the size of every floor, looked up by its floor type, then rounds up. For
            // example, floors of size 1.5 and 2.25 give 3.75, which is shown as "4". An empty
            // floor list shows "0".
            float totalSize = 0;
            for (int i = 0; i < Map.FixedCourseList[courseIndex].floorList.Length; i++)
            {
                totalSize += Map.FloorSize[Map.FixedCourseList[courseIndex].floorList[i].floorType];
            }
            totalSizeText = ((int)Math.Ceiling(totalSize)).ToString();


            MenuEntry[] entries;
            // A locked course gets the same name with a "(Lock)" suffix; this lock test matches
            // the one in OnOK.
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode || courseIndex < TrialLockNax)
            {
                entries = new MenuEntry[]{
                    new MenuEntry("", GetEditCourseData().name)
                };
            }
            else
            {
                entries = new MenuEntry[]{
                    new MenuEntry("", GetEditCourseData().name + "(Lock)")
                };
            }
            entries[0].Selected += OnOK;
            entries[0].SubNumMin = "Dummy";
            entries[0].SubNumMax = "Dummy";
            // The default key hints are cleared so the list holds only the buttons this popup
            // handles, with the X and Y ranking hints first in time attack.
            entries[0].keyInfoData.Clear();
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.CourseSelect_LocalRanking));
                entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, Strings.CourseSelect_OnlineRanking));
            }
            entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, Strings.Common_Confirm));
            entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            // The X and Y handlers are attached only in time attack, matching the ranking hints
            // added above.
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                entries[0].SelectedX += MenuEntrySelectedX;
                entries[0].SelectedY += MenuEntrySelectedY;
            }

            foreach (MenuEntry entry in entries)
                this.MenuEntries.Add(entry);
        }

        public override void HandleInput(AsPad[] input)
        {
            // When the trial state has changed since the last check, the entry's sub text is reset
            // to the bare course name and the new state is cached.
            if (IsTrialMode != Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                MenuEntries[0].TextSub = GetEditCourseData().name;
                IsTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
            }

            // Pads are checked in order, and the first one with a recognised press is handled; the
            // break skips the rest. Within one pad, the trigger buttons A, X, Y and B win over the
            // repeating directions, in that order.
            foreach (AsPad p in input)
            {
                PlayerIndex playerIndex = p.index;

                if ((p.trig & AsPad.KeyBit.A) != 0) // 決定
                {
                    OnSelectEntry(selectedEntry, playerIndex);
                    break;
                }
                else if ((p.trig & AsPad.KeyBit.X) != 0) // 決定＋ランキング
                {
                    OnSelectEntryX(selectedEntry, playerIndex);
                    break;
                }
                else if ((p.trig & AsPad.KeyBit.Y) != 0) // 決定＋ランキング
                {
                    OnSelectEntryY(selectedEntry, playerIndex);
                    break;
                }
                else if ((p.trig & AsPad.KeyBit.B) != 0) // 戻る
                {
                    OnCancel(playerIndex);
                    break;
                }
                else if ((p.repeat & AsPad.KeyBit.Up) != 0) // 上
                {
                    // Selection wraps, so moving up from 0 goes to the last entry; with this
                    // popup's single entry it stays at 0.
                    selectedEntry--;
                    if (selectedEntry < 0)
                    {
                        selectedEntry = menuEntries.Count - 1;
                    }

                    Program.game.SE_PlayCursor();
                    break;
                }
                else if ((p.repeat & AsPad.KeyBit.Down) != 0) // 下
                {
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                    {
                        selectedEntry = 0;
                    }

                    Program.game.SE_PlayCursor();
                    break;
                }
                else if ((p.repeat & AsPad.KeyBit.Left) != 0) // 左
                {
                    // Left and right leave this popup, and the parent screen handles the course
                    // change.
                    CoursePrev();
                    Program.game.SE_PlayCursor();
                    break;
                }
                else if ((p.repeat & AsPad.KeyBit.Right) != 0) // 右
                {
                    CourseNext();
                    Program.game.SE_PlayCursor();
                    break;
                }
            }
        }

        /// <summary>
        /// Closes this popup and the parent, then finds the first local ranking whose course name
        /// matches. If none matches, the ranking screen gets null. The last argument is -1, where
        /// the online view passes the player's own row index.
        /// </summary>
        private void MenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            CourseSelectScreen parent = GetParentScreen();
            ExitScreen();
            parent.ExitScreen();

            int idx = -1;
            for (int i = 0; i < Program.game.systemData.localRanking.Count; i++)
            {
                if (GetEditCourseData().name == Program.game.systemData.localRanking[i].courseName)
                {
                    idx = i;
                    break;
                }
            }
            ScreenManager.AddScreen(new RankingScreen(
                string.Format(Strings.Ranking_LocalRankingTitle, GetEditCourseData().name),
                idx >= 0 ? Program.game.systemData.localRanking[idx].ranking : null, -1), e.PlayerIndex);
        }

        /// <summary>
        /// Checks, in order, that P2P sharing is on and that the current gamer is signed in to Live
        /// with online session privileges. Either failure plays the error sound, shows a message
        /// and leaves this popup open.
        /// </summary>
        private void MenuEntrySelectedY(object sender, PlayerIndexEventArgs e)
        {
            if (!Program.game.systemData.p2pShare)
            {
                Program.game.SE_PlayNG();
                MessageBoxOKScreen confirmExitMessageBox = new MessageBoxOKScreen(Strings.Common_P2PSharingDisableError, null);
                ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);

                return;
            }

            if (!Program.game.currentGamer.IsSignedInToLive || !Program.game.currentGamer.Privileges.AllowOnlineSessions)
            {
                Program.game.SE_PlayNG();
                MessageBoxOKScreen confirmExitMessageBox = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                ScreenManager.AddScreen(confirmExitMessageBox, ControllingPlayer.Value);

                return;
            }

            Program.game.SE_PlayOK();
            CourseSelectScreen parent = GetParentScreen();
            ExitScreen();
            parent.ExitScreen();

            // P2P sharing updates are stopped before the online ranking is searched and shown.
            Program.game.StopP2PSharingUpdate();

            int idx = -1;
            for (int i = 0; i < Program.game.systemData.onlineRanking.Count; i++)
            {
                if (GetEditCourseData().name == Program.game.systemData.onlineRanking[i].courseName)
                {
                    idx = i;
                    break;
                }
            }

            // Position of the current gamer's entry in the matched ranking, found by gamertag. It
            // stays -1 when the course or the gamertag isn't found, and it is passed to the
            // ranking screen.
            int meIdx = -1;
            if (idx >= 0)
            {
                for (int i = 0; i < Program.game.systemData.onlineRanking[idx].ranking.Count; i++)
                {
                    if (Program.game.systemData.onlineRanking[idx].ranking[i].name == Program.game.currentGamer.Gamertag)
                    {
                        meIdx = i;
                        break;
                    }
                }
            }

            ScreenManager.AddScreen(new RankingScreen(
                string.Format(Strings.Ranking_OnlineRankingTitle, GetEditCourseData().name),
                idx >= 0 ? Program.game.systemData.onlineRanking[idx].ranking : null, meIdx), e.PlayerIndex);
        }

        /// <summary>
        /// Unlocked courses go through the base start-game path. A locked trial course plays the
        /// error sound and shows a yes/no prompt whose handler opens the marketplace; if
        /// ShowMarketplace throws, the exception is caught and a privilege error message is shown
        /// instead.
        /// </summary>
        protected override void OnOK(PlayerIndex playerIndex)
        {
            CourseSelectScreen coursePart = GetParentScreen();

            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode || courseIndex < TrialLockNax)
            {
                base.OnOK(playerIndex);
            }
            else
            {
                Program.game.SE_PlayNG();
                MessageBoxYesNoScreen confirmExitMessageBox = new MessageBoxYesNoScreen(Strings.ConfirmMarketplace,
                    new EventHandler<PlayerIndexEventArgs>((object a, PlayerIndexEventArgs b) =>
                    {
                        try
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(playerIndex);
                        }
                        catch
                        {
                            Program.game.SE_PlayNG();
                            MessageBoxOKScreen confirmExitMessageBox2 = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                            ScreenManager.AddScreen(confirmExitMessageBox2, playerIndex);
                        }
                    }));
                ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            CourseSelectScreen coursePart = GetParentScreen();

            // Cancel uses the base behaviour unless the game is in trial mode, the course is
            // locked and the parent has a join screen. Only that combination brings up the same
            // marketplace prompt as OnOK.
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode || courseIndex < TrialLockNax || coursePart.joinScreen == null)
            {
                base.OnCancel(playerIndex);
            }
            else
            {
                Program.game.SE_PlayNG();
                MessageBoxYesNoScreen confirmExitMessageBox = new MessageBoxYesNoScreen(Strings.ConfirmMarketplace,
                    new EventHandler<PlayerIndexEventArgs>((object a, PlayerIndexEventArgs b) =>
                    {
                        try
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(playerIndex);
                        }
                        catch
                        {
                            Program.game.SE_PlayNG();
                            MessageBoxOKScreen confirmExitMessageBox2 = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                            ScreenManager.AddScreen(confirmExitMessageBox2, playerIndex);
                        }
                    }));
                ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
            }
        }

        /// <summary>
        /// Builds course data for the chosen fixed course with creatorName and uniqueKey set to
        /// blank values. The FixedListCreate type makes the base class load ghosts in System mode
        /// keyed by course name.
        /// </summary>
        public override GameMain.GameDataList.CourseData GetCouse()
        {
            GameMain.GameDataList.CourseData ret = new GameMain.GameDataList.CourseData();
            EditCourseData data = GetEditCourseData();

            ret.name = data.name;
            ret.dataIndex = courseIndex;
            ret.creatorName = "";
            ret.uniqueKey = 0;
            ret.type = Map.CourseType.FixedListCreate;

            // The floors go into a new array, so replacing entries in the returned list leaves the
            // fixed course's own array unchanged.
            ret.floorList = new EditCourseData.Floor[data.floorList.Length];
            for (int i = 0; i < data.floorList.Length; i++)
            {
                ret.floorList[i] = data.floorList[i];
            }

            return ret;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // This screen uses its own Begin and End pair, drawn after the base menu.
            Program.game.spriteBatch.Begin();

            string text2 = Strings.Property_CourseLength;
            SpriteFont font = ScreenManager.FontMenu;
            // Setting the origin to half the measured size centres the text on its position, which
            // is horizontally at mid-screen.
            Vector2 origin2 = ScreenManager.FontMenu.MeasureString(text2) / 2;
            float scale2 = 1.5f;
            Vector2 position2 = new Vector2(Program.game.viewport.Width / 2, 320);
            Color color2 = Color.White * TransitionAlpha;
            // The heading is drawn four times in white, offset by one pixel left, right, up and
            // down, then once on top in orange-red, which gives it a white outline. Every colour
            // is scaled by TransitionAlpha so the text fades with the screen.
            Program.game.spriteBatch.DrawString(font, text2,
                new Vector2(position2.X - 1, position2.Y), color2, 0, origin2,
                scale2, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text2,
                new Vector2(position2.X + 1, position2.Y), color2, 0, origin2,
                scale2, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text2,
                new Vector2(position2.X, position2.Y - 1), color2, 0, origin2,
                scale2, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text2,
                new Vector2(position2.X, position2.Y + 1), color2, 0, origin2,
                scale2, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text2,
                position2, Color.OrangeRed * TransitionAlpha, 0, origin2,
                scale2, SpriteEffects.None, 0);

            SpriteFont font3 = ScreenManager.FontMenu;
            // The length value is centred the same way, 38 pixels below the heading, at normal
            // scale.
            Vector2 origin3 = ScreenManager.FontMenu.MeasureString(totalSizeText) / 2;
            float scale3 = 1.0f;
            Vector2 position3 = new Vector2(Program.game.viewport.Width / 2, 358);
            Program.game.spriteBatch.DrawString(font3, totalSizeText,
                position3, Color.WhiteSmoke * TransitionAlpha, 0, origin3,
                scale3, SpriteEffects.None, 0);

            Program.game.spriteBatch.End();
        }

        /// <summary>
        /// 現在のコース情報を返す
        /// </summary>
        public EditCourseData GetEditCourseData()
        {
            // An index outside the list throws, so the constructor's course argument must be a
            // valid fixed course index.
            return Map.FixedCourseList[courseIndex];
        }
    }
}
