/*
 * Lists other players' shared courses, highest total evaluation first, and lets the player rate,
 * delete or inspect them. The constructor builds editCourseDataAllIndex so that menu entry k shows
 * editCourseDataAll[editCourseDataAllIndex[k]], and every handler reads selectedEntry through that
 * list. A successful rating changes the course in memory and records its index in
 * savedataUpdateIndex; those courses are written to storage only when the player backs out, before
 * the main menu opens. Choosing delete starts a delete screen at once and then rebuilds a fresh
 * SharedCourseScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// シェアードコース画面
    /// </summary>
    class SharedCourseScreen : MenuScreen
    {
        /// <summary>
        /// Holds editCourseDataAll indices of courses changed by a rating; an index is added on
        /// every successful rating, so a course rated twice appears twice.
        /// </summary>
        List<int> savedataUpdateIndex;//discの更新が必要なものを入れる
        /// <summary>
        /// Runs parallel to MenuEntries: position k holds the editCourseDataAll index of the course
        /// shown by entry k. It stays null when editCourseDataAll is null.
        /// </summary>
        List<int> editCourseDataAllIndex;//表示するコースのeditCourseDataAll上のインデックス

        #region Initialization

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SharedCourseScreen()
            : base(Strings.SharedCourse_Title)
        {
            #region 閲覧可能なシェアードコースの一覧メニューを追加
            // With no course data at all, no entries are added and editCourseDataAllIndex stays
            // null.
            if (Program.game.editCourseDataAll != null)
            {
                editCourseDataAllIndex = new List<int>(Program.game.editCourseDataAll.Count);
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    EditCourseData editCourseData = Program.game.editCourseDataAll[i];
                    // Only courses that are not the player's own are listed.
                    if (!editCourseData.IsMyData())
                    {
                        editCourseDataAllIndex.Add(i);
                    }
                }

                //一旦Dictionaryに格納して降順ソートしてから戻す
                Dictionary<int, int> editCourseDataSortDictionary = new Dictionary<int, int>(editCourseDataAllIndex.Count);
                for (int i = 0; i < editCourseDataAllIndex.Count; i++)
                {
                    // Keyed by list index, which is unique, so Add never meets a duplicate key;
                    // the value is the course's total evaluation.
                    editCourseDataSortDictionary.Add(
                        editCourseDataAllIndex[i],
                        Program.game.editCourseDataAll[editCourseDataAllIndex[i]].GetEvaluationTotal());
                }
                // Orders the pairs by total evaluation, highest first; for totals 5, -2 and 9 at
                // indices 0, 1 and 2 the order becomes 2, 0, 1.
                IOrderedEnumerable<KeyValuePair<int, int>> sortDictionary =
                    from e in editCourseDataSortDictionary
                    orderby e.Value descending
                    select e;
                // The index list is refilled in sorted order, and it must keep this order because
                // the menu entries are created from it next.
                editCourseDataAllIndex.Clear();
                foreach (KeyValuePair<int, int> e in sortDictionary)
                {
                    editCourseDataAllIndex.Add(e.Key);
                }

                for (int i = 0; i < editCourseDataAllIndex.Count; i++)
                {
                    // Each entry shows the course name, its evaluation total as sub text, and the
                    // new icon when the course's newFlag is set.
                    SharedCourseMenuEntry menuEntry =
                        new SharedCourseMenuEntry(
                        Program.game.editCourseDataAll[editCourseDataAllIndex[i]].name,
                        Program.game.editCourseDataAll[editCourseDataAllIndex[i]].GetEvaluationTotalString(),
                        Program.game.editCourseDataAll[editCourseDataAllIndex[i]].newFlag);
                    menuEntry.ArrangementSub = 6;
                    menuEntry.PositionXSub = 440;

                    // X opens the options box and Start opens the rating box for the selected
                    // entry.
                    menuEntry.SelectedX += EditCourseMenuEntrySelectedX;
                    menuEntry.SelectedStart += EditCourseMenuEntrySelectedStart;

                    // The inherited button hints are replaced with the three buttons this screen
                    // handles.
                    menuEntry.keyInfoData.Clear();
                    menuEntry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Start, Strings.SharedCourse_Evaluation));
                    menuEntry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.Common_Options));
                    menuEntry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

                    MenuEntries.Add(menuEntry);
                }
            }
            #endregion

            // presenceの変更をする
            foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
            {
                // The presence of every signed-in gamer is changed, not only the current gamer's.
                signedInGamer.Presence.PresenceMode = GamerPresenceMode.ToBeDetermined;
            }

            // The frame is inset 128 pixels left and right, 80 at the top and 128 at the bottom;
            // on a 1280x720 viewport it is (128, 80, 1024, 512).
            FrameRectangle = new Rectangle(
                Program.game.viewport.X + 128,
                Program.game.viewport.Y + 80,
                Program.game.viewport.Width - 256,
                Program.game.viewport.Height - 208);
            // On a 1280 wide viewport this is 1280 * 0.88 = 1126.4, truncated to 1126.
            this.MenuScrollPosX = (int)(Program.game.viewport.Width * 0.88f);

            savedataUpdateIndex = new List<int>();
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");
        }

        #endregion

        /// <summary>
        /// シェアードコースを始めてみるときの警告
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            // The first time the active screen gets input while sharedCourseDone is false, the
            // warning box is shown and the menu gets no input that frame; the flag is set before
            // the box is added, so the warning appears only once.
            if (IsActive && !Program.game.systemData.sharedCourseDone)
            {
                Program.game.systemData.sharedCourseDone = true;
                ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.SharedCourse_FirstWarrning), Program.game.currentGamer.PlayerIndex);
            }
            else
            {
                base.HandleInput(input);
            }
        }

        #region Handle Input

        /// <summary>
        /// Responds to user menu cancel to return to the MainMenuScreen
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;
            // Changed courses are saved only when a storage device is connected and at least one
            // rating was accepted; otherwise the main menu opens directly and the in-memory
            // ratings are not written.
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && savedataUpdateIndex.Count > 0)
            {
                //更新のあったものだけdiscに保存
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                    new BackgroundScreen(),
                    new EditCourseDataAndGhostDataAnyAutoSaveScreen(playerIndex, savedataUpdateIndex, null,
                        delegate(object sender, PlayerIndexEventArgs e)
                        {
                            //メニューの戻り先決定
                            LoadingScreen.Load(ScreenManager, false, null, null,
                                new BackgroundScreen(),
                                new MainMenuScreen());
                        }));
            }
            else
            {
                //メニューの戻り先決定
                LoadingScreen.Load(ScreenManager, false, null, null,
                    new BackgroundScreen(),
                    new MainMenuScreen());
            }
        }
        #endregion

        /// <summary>
        /// textList and evaluationList are parallel: box entry i shows textList[i] and applies
        /// evaluationList[i], so entry 3 shows "-1" and adds -1. There is no zero rating.
        /// </summary>
        private static string[] textList = { "+3", "+2", "+1", "-1", "-2", "-3" };
        private static int[] evaluationList = { 3, 2, 1, -1, -2, -3 };
        #region EditCourseMenu

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            //メッセージボックスを表示
            string[] selectMenuEntrys = {
                Strings.SharedCourse_Delete,
                Strings.SharedCourse_Help,
                Strings.SharedCourse_Property,
            };
            // The order of selectMenuEntrys fixes which handler each entry gets: 0 delete, 1 help,
            // 2 properties.
            MessageBoxSelectScreen confirmDeleteEntryMessageBox = new MessageBoxSelectScreen(selectMenuEntrys);
            //メニューでシェアードコースを削除
            confirmDeleteEntryMessageBox.MenuEntries[0].Selected += DeleteMenuEntrySelected;
            //メニューで使用方法を表示
            confirmDeleteEntryMessageBox.MenuEntries[1].Selected += HelpMenuEntrySelected;
            //メニューでプロパティを表示
            confirmDeleteEntryMessageBox.MenuEntries[2].Selected += PropertyMenuEntrySelected;

            // Add it to the screen
            ScreenManager.AddScreen(confirmDeleteEntryMessageBox, e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedStart(object sender, PlayerIndexEventArgs e)
        {
            // Rating is allowed only when p2pShare is on in the system data; otherwise an NG sound
            // plays, an error box opens and nothing changes.
            if (Program.game.systemData.p2pShare)
            {
                Program.game.SE_PlayOK();
                //「いいね」メッセージボックスを表示
                MessageBoxSelectScreen evaluationEntryMessageBox = new MessageBoxSelectScreen(textList);
                // Each of the six entries gets a handler that passes its own position, 0 to 5, on
                // to EditCourseMenuEntrySelectedEvaluation.
                evaluationEntryMessageBox.MenuEntries[0].Selected += EditCourseMenuEntrySelectedEvaluation0;
                evaluationEntryMessageBox.MenuEntries[1].Selected += EditCourseMenuEntrySelectedEvaluation1;
                evaluationEntryMessageBox.MenuEntries[2].Selected += EditCourseMenuEntrySelectedEvaluation2;
                evaluationEntryMessageBox.MenuEntries[3].Selected += EditCourseMenuEntrySelectedEvaluation3;
                evaluationEntryMessageBox.MenuEntries[4].Selected += EditCourseMenuEntrySelectedEvaluation4;
                evaluationEntryMessageBox.MenuEntries[5].Selected += EditCourseMenuEntrySelectedEvaluation5;
                // Add it to the screen
                ScreenManager.AddScreen(evaluationEntryMessageBox, e.PlayerIndex);
            }
            else
            {
                Program.game.SE_PlayNG();
                //「P2P配信はできません」メッセージボックスを表示
                MessageBoxOKScreen confirmNotPress = new MessageBoxOKScreen(Strings.Common_P2PSharingDisableError);
                // Add it to the screen
                ScreenManager.AddScreen(confirmNotPress, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedEvaluation0(object sender, PlayerIndexEventArgs e)
        {
            // Position 0 maps to evaluationList[0], a +3 rating.
            EditCourseMenuEntrySelectedEvaluation(0);
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedEvaluation1(object sender, PlayerIndexEventArgs e)
        {
            EditCourseMenuEntrySelectedEvaluation(1);
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedEvaluation2(object sender, PlayerIndexEventArgs e)
        {
            EditCourseMenuEntrySelectedEvaluation(2);
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedEvaluation3(object sender, PlayerIndexEventArgs e)
        {
            EditCourseMenuEntrySelectedEvaluation(3);
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedEvaluation4(object sender, PlayerIndexEventArgs e)
        {
            EditCourseMenuEntrySelectedEvaluation(4);
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedEvaluation5(object sender, PlayerIndexEventArgs e)
        {
            // Position 5 maps to evaluationList[5], a -3 rating.
            EditCourseMenuEntrySelectedEvaluation(5);
        }

        /// <summary>
        /// Event handler for when the EditCourseMenu is selected.
        /// </summary>
        void EditCourseMenuEntrySelectedEvaluation(int select)
        {
            // selectedEntry is this screen's highlighted entry and is turned into an
            // editCourseDataAll index through editCourseDataAllIndex. AddEvaluation gets the
            // course's evaluation, the current gamertag, the chosen value and
            // EditCourseData.EditEvaluationMax, and only a true result marks the course as
            // changed.
            Program.game.SE_PlayOK();
            //discの保存も行う
            if (Program.game.AddEvaluation(
                Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry]].evaluation,
                Program.game.currentGamer.Gamertag,
                evaluationList[select],
                EditCourseData.EditEvaluationMax))
            {
                //保存ファイル変更があるのでリストに追加
                EditCourseData editCourseDataTemp = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry]];
                // The change time is stamped only when the rating was accepted; the changed
                // editCourseDataTemp is then stored back at the same list position.
                editCourseDataTemp.lastUpdateTimeTick = DateTime.Now.Ticks;
                Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry]] = editCourseDataTemp;

                // The editCourseDataAll index, not the menu position, is recorded for saving on
                // exit. The sub text below is refreshed whether or not the rating was accepted.
                savedataUpdateIndex.Add(editCourseDataAllIndex[selectedEntry]);
            }

            //表示更新
            MenuEntries[selectedEntry].TextSub =
                Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry]].GetEvaluationTotalString();
        }
        #endregion

        #region EditCourseMenu - submenu

        /// <summary>
        /// Event handler for when the Delete menu entry is selected.
        /// </summary>
        void DeleteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            //メッセージボックスを表示
            MessageBoxYesNoScreen confirmDeleteEntryMessageBox = new MessageBoxYesNoScreen(
                String.Format(Strings.CourseEdit_DeleteCourse, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry]].name),
                delegate(object yesNoSender, PlayerIndexEventArgs yesNoArgs)
                {
                    Program.game.SE_PlayOK();
                    // Deletion goes ahead only with a connected storage device; without one,
                    // choosing Yes just plays the OK sound.
                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                    {
                        // selectedEntry is read when Yes is chosen, not when the box opens. After
                        // the delete screen finishes, a new SharedCourseScreen is loaded, so the
                        // index list and the menu are rebuilt from editCourseDataAll.
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Deleting, null,
                            new BackgroundScreen(),
                            new EditCourseDataDeleteScreen(e.PlayerIndex, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry]].dataIndex,
                                delegate(object sender2, PlayerIndexEventArgs e2)
                                {
                                    //削除後読み込み
                                    LoadingScreen.Load(ScreenManager, false, null, null,
                                        new BackgroundScreen(),
                                        new SharedCourseScreen());
                                }));
                    }
                });

            // Add it to the screen
            ScreenManager.AddScreen(confirmDeleteEntryMessageBox, e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Help menu entry is selected.
        /// </summary>
        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            // Help shows the same text as the first-visit warning.
            ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.SharedCourse_FirstWarrning), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Property menu entry is selected.
        /// </summary>
        void PropertyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            // The property screen gets the selected course, taken from editCourseDataAll through
            // the index list.
            CourseEditPropertyScreen courseEditPropertyScreen = new CourseEditPropertyScreen(Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry]]);
            ScreenManager.AddScreen(courseEditPropertyScreen, e.PlayerIndex);
        }
        #endregion
    }
}
