/*
 * Implements the course-editing menu, which lists the player's own edit courses under a fixed "new
 * course" entry and lets the player create, rename, copy, delete, share, inspect or play a course.
 * Each course entry's menu position maps through editCourseDataAllIndex to a slot in the game-wide
 * editCourseDataAll list, so handlers read the selected course as
 * editCourseDataAllIndex[selectedEntry - 1]. Name entry runs through the asynchronous Guide
 * keyboard: a handler starts it and sets keyboardEventRun, then Update polls the result, validates
 * the text and dispatches on keyboardTypeRun. Changes that are not written at once are collected
 * as slot indices in savedataUpdateIndex and flushed through an autosave screen before leaving for
 * the main menu or the game. Most finished operations reload a fresh CourseEditScreen, which
 * rebuilds the list from editCourseDataAll.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// Menu position 0 is always the new-course entry, so course entries start at position 1; this
    /// is why every course lookup subtracts one from selectedEntry.
    /// </summary>
    internal class CourseEditScreen : MenuScreen
    {
        /// <summary>
        /// Upper bound on a course name's length, counted as string.Length (UTF-16 code units); a
        /// 32-character name passes and a 33-character one is rejected in Update.
        /// </summary>
        const int COURSE_NAME_MAX = 32;

        /// <summary>
        /// Handle from Guide.BeginShowKeyboardInput; Update polls IsCompleted on it and passes it
        /// to EndShowKeyboardInput.
        /// </summary>
        private IAsyncResult keyboardResult;
        /// <summary>
        /// Keyboard state machine: None means no keyboard is open and new requests are accepted;
        /// EndShowKeyboardInput means a keyboard is open and Update is waiting for it.
        /// BeginShowKeyboardInput is never assigned in this class.
        /// </summary>
        enum KeyboardEvent
        {
            None,
            BeginShowKeyboardInput,
            EndShowKeyboardInput
        };
        /// <summary>
        /// Which operation the entered name is for; Update switches on it once the keyboard closes.
        /// </summary>
        enum KeyboardType
        {
            NewCreate,
            Rename,
            Copy
        }

        /// <summary>
        /// Set together with keyboardEventRun whenever a keyboard is started, and reused when a
        /// rejected name reopens the keyboard.
        /// </summary>
        KeyboardType keyboardTypeRun;
        KeyboardEvent keyboardEventRun;
        /// <summary>
        /// Player who opened the keyboard; message boxes and save screens raised from Update are
        /// tied to this player.
        /// </summary>
        PlayerIndex keyboardPlayerIndex;

        /// <summary>
        /// Slot indices in editCourseDataAll whose changes still need saving; handed to the
        /// autosave screens. Entries are appended without checking for an existing one, so a slot
        /// toggled twice appears twice.
        /// </summary>
        List<int> savedataUpdateIndex;
        /// <summary>
        /// Maps course menu position (minus one) to a slot in editCourseDataAll, since only courses
        /// passing IsMyData are listed and the slots can have gaps.
        /// </summary>
        List<int> editCourseDataAllIndex;

        /// <summary>
        /// Builds the fixed new-course entry first and then one entry per owned course, keeping
        /// MenuEntries and editCourseDataAllIndex in the same order.
        /// </summary>
        public CourseEditScreen()
            : base(Strings.CourseEdit_Title)
        {
            MenuEntry[] menuEntries = 
            {
                new MenuEntry(Strings.CourseEdit_NewCourse),
            };
            int menuIndex = 0;
            // menuIndex only walks the fixed entries; with a single fixed entry it binds entry 0
            // to the new-course handler.
            menuEntries[menuIndex++].Selected += NewCourseMenuEntrySelected;
            foreach (MenuEntry menuEntry in menuEntries)
            {
                MenuEntries.Add(menuEntry);
            }

            // A null course list leaves editCourseDataAllIndex null, so only the new-course entry
            // is shown.
            if (Program.game.editCourseDataAll != null)
            {
                editCourseDataAllIndex = new List<int>(Program.game.editCourseDataAll.Count);
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    // Courses that fail IsMyData get no menu entry and no index mapping, so they
                    // cannot be selected here.
                    if (Program.game.editCourseDataAll[i].IsMyData())
                    {
                        MenuEntry menuEntry = new MenuEntry(Program.game.editCourseDataAll[i].name);
                        // "[S]" marks a course with sharing on; EditCourseMenuEntrySelectedY keeps
                        // this marker in step when sharing is toggled.
                        if (Program.game.editCourseDataAll[i].courseSharingEnable)
                        {
                            menuEntry.TextSub = "[S]";
                        }
                        // Horizontal position for the "[S]" marker text.
                        menuEntry.PositionXSub = 440;
                        menuEntry.Selected += EditCourseMenuEntrySelected;
                        menuEntry.SelectedX += EditCourseMenuEntrySelectedX;
                        menuEntry.SelectedY += EditCourseMenuEntrySelectedY;
                        // Both hints go to the front of the list; X is inserted last, so it ends
                        // up ahead of Y in keyInfoData.
                        menuEntry.keyInfoData.Insert(0, new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, Strings.CourseEdit_CourseSharingEnable));
                        menuEntry.keyInfoData.Insert(0, new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.Common_Options));
                        MenuEntries.Add(menuEntry);
                        // Appended right after the menu entry so that list position i here matches
                        // menu position i + 1.
                        editCourseDataAllIndex.Add(i);
                    }
                }
            }

            // Sets every signed-in gamer's presence to AtMenu while this screen is built.
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                signedInGamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }

            // Insets the frame by 128 on the left and right, 80 at the top and 128 at the bottom;
            // for a 1280x720 viewport at 0,0 this gives X 128, Y 80, width 1024, height 512.
            FrameRectangle = new Rectangle(Program.game.viewport.X + 128, Program.game.viewport.Y + 80, Program.game.viewport.Width - 256, Program.game.viewport.Height - 208);
            // For a 1280-wide viewport this is 1126 (1126.4 truncated by the int cast).
            this.MenuScrollPosX = (int)(Program.game.viewport.Width * 0.88f);

            savedataUpdateIndex = new List<int>();
        }

        /// <summary>
        /// Starts the menu music once content is loaded.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");
        }

        /// <summary>
        /// Called each frame; beyond the base update it only finishes a pending on-screen keyboard
        /// and acts on the entered name.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            switch (keyboardEventRun)
            {
                case KeyboardEvent.EndShowKeyboardInput:
                    // Polling lets the screen keep updating while the keyboard is shown instead of
                    // blocking on the result.
                    if (keyboardResult.IsCompleted)
                    {
                        // The state is cleared before validation, so on every path below the
                        // keyboard is counted as closed until a retry reopens it.
                        keyboardEventRun = KeyboardEvent.None;
                        string inputText = Guide.EndShowKeyboardInput(keyboardResult);

                        // A null result (keyboard cancelled) or an empty name ends the operation
                        // with nothing changed.
                        if (!string.IsNullOrEmpty(inputText))
                        {
                            // Too-long names are rejected before the font check; the message shows
                            // the limit and, on OK, the keyboard reopens with the rejected text so
                            // the player can shorten it.
                            if (inputText.Length > CourseEditScreen.COURSE_NAME_MAX)
                            {
                                string message = string.Format(Strings.CourseEdit_NewCourseNameLengthError, CourseEditScreen.COURSE_NAME_MAX);
                                MessageBoxOKScreen messageBox = new MessageBoxOKScreen(message,
                                    delegate
                                    {
                                        Program.game.SE_PlayOK();
                                        // keyboardTypeRun is left as it was, so the retried text
                                        // is still handled as the original operation, although the
                                        // title and prompt passed here are the new-course ones for
                                        // every operation.
                                        keyboardResult = Guide.BeginShowKeyboardInput(keyboardPlayerIndex, Strings.CourseEdit_NewCourse, Strings.CourseEdit_NewCourseName, inputText, null, null);
                                        keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
                                    });
                                ScreenManager.AddScreen(messageBox, keyboardPlayerIndex);
                                // Return leaves keyboardEventRun at None until the player closes
                                // the message box.
                                return;
                            }
                            else
                            {
                                // Every character must exist in menuFont's character set so the
                                // name can be drawn; a single missing character rejects the whole
                                // name.
                                bool fontFlag = true;
                                foreach (var c in inputText)
                                {
                                    bool result = false;
                                    // Linear search of the font's characters for each input
                                    // character; the loop stops at the first match.
                                    for (int i = 0; i < Program.game.menuFont.Characters.Count; i++)
                                    {
                                        if (c == Program.game.menuFont.Characters[i])
                                        {
                                            result = true;
                                            break;
                                        }
                                    }
                                    if (!result)
                                    {
                                        fontFlag = false;
                                        break;
                                    }
                                }
                                // Same retry pattern as the length error: show a message, then
                                // reopen the keyboard with the entered text.
                                if (!fontFlag)
                                {
                                    string message = Strings.CourseEdit_NewCourseNameCharError;
                                    MessageBoxOKScreen messageBox = new MessageBoxOKScreen(message,
                                        delegate
                                        {
                                            Program.game.SE_PlayOK();
                                            keyboardResult = Guide.BeginShowKeyboardInput(keyboardPlayerIndex, Strings.CourseEdit_NewCourse, Strings.CourseEdit_NewCourseName, inputText, null, null);
                                            keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
                                        });
                                    ScreenManager.AddScreen(messageBox, keyboardPlayerIndex);
                                    return;
                                }

                                // The name is valid here; each case reloads a new
                                // CourseEditScreen, saving to storage first only when a device is
                                // connected.
                                switch (keyboardTypeRun)
                                {
                                    case KeyboardType.NewCreate:
                                        {
                                            // A fresh course with default contents and the entered
                                            // name; it is passed only to the single-course save
                                            // screen.
                                            EditCourseData editCourseData = new EditCourseData();
                                            editCourseData.SetDefault();
                                            editCourseData.name = inputText;

                                            // Without a connected storage device nothing is saved
                                            // and only the screen is reloaded.
                                            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                                            {
                                                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                                    new EditCourseDataSingleAndAutoSaveScreen(keyboardPlayerIndex, editCourseData, savedataUpdateIndex,
                                                        delegate
                                                        {
                                                            LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                                                        }));
                                            }
                                            else
                                            {
                                                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                                            }
                                        }
                                        break;

                                    case KeyboardType.Rename:
                                        {
                                            // selectedEntry - 1 turns the menu position into a
                                            // position in editCourseDataAllIndex, which gives the
                                            // slot in editCourseDataAll.
                                            EditCourseData editCourseData = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]];
                                            // Read before any field changes so the ghost data
                                            // stored under the course's current dataIndex can be
                                            // removed.
                                            int deleteDataIndex = editCourseData.dataIndex;

                                            editCourseData.name = inputText;
                                            // A rename gives the course a new unique key and
                                            // empties its evaluations and local and online
                                            // rankings, which is why RenameMenuEntrySelected asks
                                            // for confirmation when any of them exist.
                                            editCourseData.uniqueKey = Program.game.GetUniqueKey();
                                            editCourseData.evaluation = new List<EditCourseData.Evaluation>();
                                            editCourseData.localRanking = new List<SystemData.RankingList.Ranking>();
                                            editCourseData.onlineRanking = new List<SystemData.RankingList.Ranking>();
                                            editCourseData.lastUpdateTimeTick = System.DateTime.Now.Ticks;

                                            // Stores the edited value back into the same slot,
                                            // which the save step below reads again from the list.
                                            Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]] = editCourseData;

                                            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                                            {
                                                // Two chained stages: delete the ghost data under
                                                // the old dataIndex, then in its callback save the
                                                // renamed course, then rebuild the screen.
                                                LoadingScreen.Load(ScreenManager, true, Strings.Common_Deleting, null,
                                                    new GhostDataDeleteScreen(keyboardPlayerIndex, GhostData.Mode.Edit, deleteDataIndex.ToString(),
                                                        delegate
                                                        {
                                                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                                                new EditCourseDataSingleAndAutoSaveScreen(keyboardPlayerIndex, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]], savedataUpdateIndex,
                                                                    delegate
                                                                    {
                                                                        LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                                                                    }));
                                                        }));
                                            }
                                            else
                                            {
                                                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                                            }
                                        }
                                        break;

                                    case KeyboardType.Copy:
                                        {
                                            // Copy starts from the selected course, then takes the
                                            // new name, sharing off, dataIndex -1, a new unique
                                            // key and empty evaluations and rankings before the
                                            // single-course save.
                                            EditCourseData editCourseData = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]];
                                            editCourseData.name = inputText;
                                            editCourseData.courseSharingEnable = false;
                                            editCourseData.dataIndex = -1;
                                            editCourseData.uniqueKey = Program.game.GetUniqueKey();
                                            editCourseData.evaluation = new List<EditCourseData.Evaluation>();
                                            editCourseData.localRanking = new List<SystemData.RankingList.Ranking>();
                                            editCourseData.onlineRanking = new List<SystemData.RankingList.Ranking>();
                                            editCourseData.lastUpdateTimeTick = System.DateTime.Now.Ticks;

                                            // As with a new course, only a connected device
                                            // triggers a save; otherwise the screen is just
                                            // reloaded.
                                            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                                            {
                                                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                                    new EditCourseDataSingleAndAutoSaveScreen(keyboardPlayerIndex, editCourseData, savedataUpdateIndex,
                                                        delegate
                                                        {
                                                            LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                                                        }));
                                            }
                                            else
                                            {
                                                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Leaving the screen clears the selection and flushes pending changes before returning to
        /// the main menu.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            this.selectedEntry = -1;

            // Pending changes are saved only when a device is connected and at least one slot is
            // queued; otherwise the main menu loads at once.
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && savedataUpdateIndex.Count > 0)
            {
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                    new EditCourseDataAndGhostDataAnyAutoSaveScreen(playerIndex, savedataUpdateIndex, null, 
                    delegate
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
                    }));
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
            }
        }

        /// <summary>
        /// Opens the keyboard with an empty default name; a request while a keyboard is already
        /// open is ignored.
        /// </summary>
        void NewCourseMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (keyboardEventRun == KeyboardEvent.None)
            {
                keyboardTypeRun = KeyboardType.NewCreate;
                keyboardResult = Guide.BeginShowKeyboardInput(e.PlayerIndex, Strings.CourseEdit_NewCourse, Strings.CourseEdit_NewCourseName, "", null, null);
                keyboardPlayerIndex = e.PlayerIndex;
                keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
            }
        }

        /// <summary>
        /// Before editing a course that has evaluations or rankings, asks the player to confirm;
        /// with none it goes straight to GoCourseEdit.
        /// </summary>
        void EditCourseMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            if (Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].evaluation.Count > 0
                || Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].localRanking.Count > 0
                || Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].onlineRanking.Count > 0)
            {
                MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.CourseEdit_TimeAttackInitQ,
                    delegate
                    {
                        Program.game.SE_PlayOK();
                        GoCourseEdit(e);
                    });
                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
            }
            else
            {
                GoCourseEdit(e);
            }
        }

        /// <summary>
        /// X on a course opens a four-item select box; item order here must match the handler
        /// binding below, 0 rename to 3 properties.
        /// </summary>
        void EditCourseMenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            string[] itemName ={ Strings.CourseEdit_Rename, Strings.CourseEdit_Copy, Strings.CourseEdit_Delete, Strings.CourseEdit_Property };
            MessageBoxSelectScreen messageBox = new MessageBoxSelectScreen(itemName);
            // The select box's entries are bound to this screen's handlers, which still read
            // selectedEntry from this screen.
            messageBox.MenuEntries[0].Selected += RenameMenuEntrySelected;
            messageBox.MenuEntries[1].Selected += CopyMenuEntrySelected;
            messageBox.MenuEntries[2].Selected += DeleteMenuEntrySelected;
            messageBox.MenuEntries[3].Selected += PropertyMenuEntrySelected;
            ScreenManager.AddScreen(messageBox, e.PlayerIndex);
        }

        /// <summary>
        /// Y toggles sharing for the selected course, refused when sharing is off in the system
        /// data or when four courses are already shared.
        /// </summary>
        void EditCourseMenuEntrySelectedY(object sender, PlayerIndexEventArgs e)
        {
            if (Program.game.systemData.p2pShare)
            {
                // Counts shared courses across the whole list, including courses not shown in this
                // menu.
                int count = 0;
                foreach (EditCourseData data in Program.game.editCourseDataAll)
                {
                    if (data.courseSharingEnable)
                        count++;
                }

                // Turning sharing off is always allowed; turning it on is refused once the count
                // reaches 4, e.g. with 4 shared, an unshared course is refused while a shared one
                // can still be turned off.
                if (count >= 4 && Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].courseSharingEnable == false)
                {
                    Program.game.SE_PlayNG();
                    string message = string.Format(Strings.CourseEdit_CourseSharingMaxError, 4);
                    MessageBoxOKScreen messageBox = new MessageBoxOKScreen(message, null);
                    ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                    return;
                }

                Program.game.SE_PlayOK();
                // Turning off happens at once; turning on needs a yes in a confirmation box first.
                EditCourseData course = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]];
                if (course.courseSharingEnable)
                {
                    course.courseSharingEnable = !course.courseSharingEnable;
                    course.lastUpdateTimeTick = System.DateTime.Now.Ticks;
                    Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]] = course;
                    // The slot is queued instead of saved at once, and is flushed when leaving the
                    // screen or starting a game.
                    savedataUpdateIndex.Add(editCourseDataAllIndex[selectedEntry - 1]);

                    MenuEntry menuEntry = MenuEntries[selectedEntry];
                    // In this branch the course has just been turned off, so this always clears
                    // the marker.
                    if (course.courseSharingEnable)
                    {
                        menuEntry.TextSub = "[S]";
                    }
                    else
                    {
                        menuEntry.TextSub = "";
                    }
                }
                else
                {
                    // The delegate captures course and repeats the toggle, write-back, queueing
                    // and marker update once the player answers yes.
                    MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.CourseEdit_CourseSharingEnableQ,
                        delegate
                        {
                            Program.game.SE_PlayOK();
                            course.courseSharingEnable = !course.courseSharingEnable;
                            course.lastUpdateTimeTick = System.DateTime.Now.Ticks;
                            Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]] = course;
                            savedataUpdateIndex.Add(editCourseDataAllIndex[selectedEntry - 1]);

                            MenuEntry menuEntry = MenuEntries[selectedEntry];
                            if (course.courseSharingEnable)
                            {
                                menuEntry.TextSub = "[S]";
                            }
                            else
                            {
                                menuEntry.TextSub = "";
                            }
                        });
                    ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                }
            }
            else
            {
                // With sharing off in system data, any toggle is refused with an error box.
                Program.game.SE_PlayNG();
                MessageBoxOKScreen messageBox = new MessageBoxOKScreen(Strings.Common_P2PSharingDisableError, null);
                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Opens the keyboard prefilled with the current name; if the course has evaluations or
        /// rankings, the player must first confirm, since a rename clears them in Update.
        /// </summary>
        void RenameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // Ignored while a keyboard is already open.
            if (keyboardEventRun == KeyboardEvent.None)
            {
                if (Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].evaluation.Count > 0
                    || Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].localRanking.Count > 0
                    || Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].onlineRanking.Count > 0)
                {
                    MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.CourseEdit_TimeAttackInitQ,
                        delegate
                        {
                            Program.game.SE_PlayOK();
                            keyboardTypeRun = KeyboardType.Rename;
                            keyboardResult = Guide.BeginShowKeyboardInput(e.PlayerIndex, Strings.CourseEdit_Rename, Strings.CourseEdit_NewCourseName, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name, null, null);
                            keyboardPlayerIndex = e.PlayerIndex;
                            keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
                        });
                    ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                }
                else
                {
                    keyboardTypeRun = KeyboardType.Rename;
                    keyboardResult = Guide.BeginShowKeyboardInput(e.PlayerIndex, Strings.CourseEdit_Rename, Strings.CourseEdit_NewCourseName, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name, null, null);
                    keyboardPlayerIndex = e.PlayerIndex;
                    keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
                }
            }
        }

        /// <summary>
        /// Opens the keyboard prefilled with the selected course's name; the copy itself is made in
        /// Update once a name is entered.
        /// </summary>
        void CopyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            if (keyboardEventRun == KeyboardEvent.None)
            {
                keyboardTypeRun = KeyboardType.Copy;
                keyboardResult = Guide.BeginShowKeyboardInput(e.PlayerIndex, Strings.CourseEdit_Copy, Strings.CourseEdit_NewCourseName, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name, null, null);
                keyboardPlayerIndex = e.PlayerIndex;
                keyboardEventRun = KeyboardEvent.EndShowKeyboardInput;
            }
        }

        /// <summary>
        /// Asks for confirmation with the course name filled into the message before deleting.
        /// </summary>
        void DeleteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(string.Format(Strings.CourseEdit_DeleteCourse, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].name),
                delegate
                {
                    Program.game.SE_PlayOK();
                    // Deletion happens only with a connected storage device. Without one,
                    // confirming does nothing. Pending changes are saved first, because the
                    // screen is rebuilt afterwards with an empty pending list.
                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                    {
                        // The loading screen runs the pending-changes save and then the delete for
                        // the course's dataIndex, whose callback rebuilds this screen.
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Deleting, null,
                            new EditCourseDataAndGhostDataAnyAutoSaveScreen(e.PlayerIndex, savedataUpdateIndex, null, null),
                            new EditCourseDataDeleteScreen(e.PlayerIndex, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].dataIndex,
                            delegate
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseEditScreen());
                            }));
                    }
                });
            ScreenManager.AddScreen(messageBox, e.PlayerIndex);
        }

        /// <summary>
        /// Opens the property screen on top of this one for the selected course.
        /// </summary>
        void PropertyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            CourseEditPropertyScreen courseEditPropertyScreen = new CourseEditPropertyScreen(Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]]);
            ScreenManager.AddScreen(courseEditPropertyScreen, e.PlayerIndex);
        }

        /// <summary>
        /// Starts a fade-out and, when it ends, sets up and loads an edit-mode run of the selected
        /// course.
        /// </summary>
        void GoCourseEdit(PlayerIndexEventArgs e)
        {
            FadeoutFilterScreen fadeOutFilterScreen = new FadeoutFilterScreen();
            fadeOutFilterScreen.Exit += new EventHandler<EventArgs>(
                delegate
                {
                    // Runs only when the fade-out screen raises Exit, so selectedEntry is read at
                    // that moment.
                    GameMain.GameDataList dataList = new GameMain.GameDataList();

                    // Four computer players with random avatars, tagged "COM1" to "COM4" from i +
                    // 1.
                    dataList.chara = new GameMain.GameDataList.CharacterData[4];
                    for (int i = 0; i < dataList.chara.Length; i++)
                    {
                        dataList.chara[i] = new GameMain.GameDataList.CharacterData();
                        dataList.chara[i].AvatarDescription = AvatarDescription.CreateRandom().Description;
                        dataList.chara[i].GamerTag = "COM" + (i + 1);
                        dataList.chara[i].Com = true;
                    }

                    dataList.course = new GameMain.GameDataList.CourseData();
                    dataList.course.type = Map.CourseType.CourseListCreate;

                    // Copies the floor list element by element into a new array of the same
                    // length.
                    dataList.course.floorList = new EditCourseData.Floor[Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].floorList.Length];
                    for (int i = 0; i < Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].floorList.Length; i++)
                    {
                        dataList.course.floorList[i] = Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]].floorList[i];
                    }

                    // Pending changes are saved first when possible; both paths then set
                    // score-attack and edit modes before creating GameMain, so the mode is set
                    // before the game loads.
                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && savedataUpdateIndex.Count > 0)
                    {
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new EditCourseDataAndGhostDataAnyAutoSaveScreen(e.PlayerIndex, savedataUpdateIndex, null,
                                delegate
                                {
                                    Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                                    Program.game.runData.runMode = RunData.RunMode.Edit;
                                    GameMain gameMain = new GameMain(null, dataList, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]]);
                                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null, gameMain);
                                }));
                    }
                    else
                    {
                        Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                        Program.game.runData.runMode = RunData.RunMode.Edit;
                        GameMain gameMain = new GameMain(null, dataList, Program.game.editCourseDataAll[editCourseDataAllIndex[selectedEntry - 1]]);
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null, gameMain);
                    }
                });
            // Added with a null player index.
            ScreenManager.AddScreen(fadeOutFilterScreen, null);
        }
    }
}
