/*
 * Builds and runs the main menu: the constructor decides from trial state and the current gamer's
 * sign-in and privileges whether peer-to-peer sharing stays enabled, builds one of two entry
 * lists, sets every signed-in gamer's presence and puts the cursor back on the entry chosen last
 * time. LoadContent starts the menu music and the peer-to-peer sharing update. Most handlers that
 * leave the menu stop that update, fade out and then, if a storage device is connected and course
 * or ghost data is pending, run an auto-save screen whose callback loads the next screen.
 * HandleInput rebuilds the whole menu when the trial state changes while it is open. Exit and
 * cancel save system data before the course and ghost data and only then quit or go back to the
 * start screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// The game's main menu screen.
    /// </summary>
    internal class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Text of the entry under the cursor, kept in a static field so that it survives when this
        /// screen is replaced by a new instance. The new constructor looks it up by text, not by
        /// index, because the trial list has one more entry: Exit is index 7 in the full list but
        /// index 8 in the trial list, and matching by text still lands on Exit.
        /// </summary>
        private static string selectedEntrySave;

        /// <summary>
        /// Trial state at the time the menu was built.
        /// </summary>
        bool IsTrialMode
        {
            // Set once in the constructor and compared with the live Guide.IsTrialMode in
            // HandleInput to detect a change of licence while the menu is shown.
            get;
            set;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public MainMenuScreen() : base(Strings.MainMenu_Title)
        {
            // Sharing is switched off if any one check fails: trial mode, no current gamer, a
            // gamer not signed in to Live, or a gamer lacking either the online-session or the
            // trade-content privilege. The null test comes before the property reads, so
            // short-circuit evaluation keeps a null gamer from being dereferenced.
            if (Guide.IsTrialMode ||
                (Program.game.currentGamer == null) ||
                !Program.game.currentGamer.IsSignedInToLive ||
                !Program.game.currentGamer.Privileges.AllowOnlineSessions ||
                !Program.game.currentGamer.Privileges.AllowTradeContent)
            {
                // This only ever clears the flag. Nothing in this constructor sets it back to
                // true, so a flag that is already false stays false even when every check passes.
                Program.game.systemData.p2pShare = false;
            }

            // Taken from the same Guide value that chooses the entry list below, so the snapshot
            // always matches the list actually built.
            IsTrialMode = Guide.IsTrialMode;

            // Create our menu entries.
            MenuEntry[] menuEntries;
            // The two lists are the same except that the trial list puts an Unlock Full Game entry
            // just before Exit.
            if (!Guide.IsTrialMode)
            {
                menuEntries = new MenuEntry[]{
                    new MenuEntry(Strings.MainMenu_PlayGame),
                    new MenuEntry(Strings.MainMenu_CourseEdit),
                    new MenuEntry(Strings.MainMenu_CourseSharing),
                    new MenuEntry(Strings.MainMenu_HowToPlay),
                    new MenuEntry(Strings.MainMenu_Options),
                    new MenuEntry(Strings.MainMenu_Credits),
                    new MenuEntry(Strings.MainMenu_MoreGames),
                    new MenuEntry(Strings.MainMenu_Exit),
                };

                {
                    // Handlers are attached by running position, so this order must match the
                    // array above exactly. Adding or moving an entry without changing this block
                    // would send a selection to the wrong handler.
                    int index = 0;
                    menuEntries[index++].Selected += PlayGameMenuEntrySelected;
                    menuEntries[index++].Selected += CourseEditMenuEntrySelected;
                    menuEntries[index++].Selected += CourseSharingMenuEntrySelected;
                    menuEntries[index++].Selected += HowToPlayMenuEntrySelected;
                    menuEntries[index++].Selected += OptionsMenuEntrySelected;
                    menuEntries[index++].Selected += CreditsMenuEntrySelected;
                    menuEntries[index++].Selected += MoreGamesMenuEntrySelected;
                    menuEntries[index++].Selected += ExitMenuEntrySelected;
                }
            }
            else
            {
                menuEntries = new MenuEntry[]{
                    new MenuEntry(Strings.MainMenu_PlayGame),
                    new MenuEntry(Strings.MainMenu_CourseEdit),
                    new MenuEntry(Strings.MainMenu_CourseSharing),
                    new MenuEntry(Strings.MainMenu_HowToPlay),
                    new MenuEntry(Strings.MainMenu_Options),
                    new MenuEntry(Strings.MainMenu_Credits),
                    new MenuEntry(Strings.MainMenu_MoreGames),
                    new MenuEntry(Strings.MainMenu_UnlockFullGame),
                    new MenuEntry(Strings.MainMenu_Exit),
                };

                {
                    // Same wiring as the full list, with the extra unlock handler in slot 7 and
                    // Exit moved to slot 8.
                    int index = 0;
                    menuEntries[index++].Selected += PlayGameMenuEntrySelected;
                    menuEntries[index++].Selected += CourseEditMenuEntrySelected;
                    menuEntries[index++].Selected += CourseSharingMenuEntrySelected;
                    menuEntries[index++].Selected += HowToPlayMenuEntrySelected;
                    menuEntries[index++].Selected += OptionsMenuEntrySelected;
                    menuEntries[index++].Selected += CreditsMenuEntrySelected;
                    menuEntries[index++].Selected += MoreGamesMenuEntrySelected;
                    menuEntries[index++].Selected += UnlockFullGameMenuEntrySelected;
                    menuEntries[index++].Selected += ExitMenuEntrySelected;
                }
            }

            // Add entries to the menu.
            foreach (MenuEntry menuEntry in menuEntries)
            {
                // The entries go into the base class's MenuEntries, in array order, which the
                // cursor-restore loop below and HandleInput then index.
                MenuEntries.Add(menuEntry);
            }

            // Every signed-in gamer is marked as being on the main menu, not just the current one.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.MainMenu;
            }


            // Searches for the saved text. If selectedEntrySave is null (after a cancel) or
            // matches no entry, the loop changes nothing and selectedEntry keeps the value the
            // base class gave it. break stops at the first match.
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                if (MenuEntries[i].Text == selectedEntrySave)
                {
                    selectedEntry = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Called when the screen's content is loaded. It restarts the menu music and the sharing
        /// update each time a main menu is shown.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // メインメニューのBGM
            Program.game.BGM_Play("bgm_system");
            // The handlers that fade out before leaving call StopP2PSharingUpdate, and later
            // StopWaitP2PSharingUpdate, to end what is started here. Credits, More Games, Play
            // Game and Exit do not.
            Program.game.StartP2PSharingUpdate();
        }

        public override void HandleInput(AsPad[] input)
        {
            // Saved before the trial check below, so that the rebuilt menu can find the same entry
            // by its text.
            selectedEntrySave = MenuEntries[selectedEntry].Text;

            // The trial state can change while the menu is open, for example after a purchase made
            // through the marketplace opened by the unlock entry. The menu is then rebuilt so that
            // the unlock entry appears or disappears.
            if (IsTrialMode != Guide.IsTrialMode)
            {
                LoadingScreen.Load(ScreenManager, false, null, null,
                                   new BackgroundScreen(),
                                   new MainMenuScreen());// すみません、ここ怖い・・・
                // The return skips the base input handling, so no entry can be selected in the
                // frame in which the menu is being replaced.
                return;
            }

            // Give derived classes a chance to handle input.
            base.HandleInput(input);
        }


        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // On the first press the player only sees a warning and the flag is set, so the second
            // press goes on to mode select. HowToPlayMenuEntrySelected sets the same flag, so a
            // player who has viewed the tutorial skips the warning.
            if (!Program.game.systemData.playGameDone)
            {
                Program.game.SE_PlayNG();

                MessageBoxOKScreen warningScreen = new MessageBoxOKScreen(Strings.MainMenu_FirstPlayWarrning);
                ScreenManager.AddScreen(warningScreen, e.PlayerIndex);

                Program.game.systemData.playGameDone = true;
            }
            else
            {
                Program.game.SE_PlayOK();

                // The && keeps IsConnected from being read on a null device. A missing or
                // disconnected device skips saving and loads mode select at once.
                if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                {
                    // Saving is needed only if at least one edited course index or shared ghost
                    // entry is pending. With both collections empty, no save screen is shown.
                    if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                    {
                        // The auto-save screen gets the pending collections and a callback. The
                        // next screen is loaded only through that callback, so the save runs
                        // first.
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                           new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                                e.PlayerIndex,
                                                Program.game.editCourseDataAllUpdateIndex,
                                                Program.game.shareGhostData,
                                                delegate(object sender2, PlayerIndexEventArgs e2)
                                                {
                                                    LoadingScreen.Load(ScreenManager, false, null, null,
                                                                   new BackgroundScreen(),
                                                                   new ModeSelectScreen());
                                                }));
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null,
                                           new BackgroundScreen(),
                                           new ModeSelectScreen());
                    }
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                                       new BackgroundScreen(),
                                       new ModeSelectScreen());
                }
            }
        }

        /// <summary>
        /// Event handler for when the CourseEdit menu entry is selected.
        /// </summary>
        void CourseEditMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Course editing needs a connected storage device. Without one, the player gets an
            // error box and the menu stays.
            if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
            {
                Program.game.SE_PlayOK();

                // The sharing update is told to stop before the fade begins.
                // StopWaitP2PSharingUpdate is then called only in the fade's Exit handler, after
                // the fade has run.
                Program.game.StopP2PSharingUpdate();
                // Every current screen loses its transition-off time, so when the next load
                // removes them they disappear at once instead of animating out after the fade has
                // already blanked the display.
                foreach (GameScreen screen in ScreenManager.GetScreens())
                {
                    screen.TransitionOffTime = TimeSpan.Zero;
                }
                FadeoutFilterScreen faderScreen = new FadeoutFilterScreen();
                // Everything that leaves the menu happens in this handler, which runs when the
                // fade-out screen raises Exit, not when the entry is selected.
                faderScreen.Exit += delegate(object sender2, EventArgs e2)
                {
                    Program.game.StopWaitP2PSharingUpdate();

                    // Storage is checked again here because the device may have been disconnected
                    // during the fade, even though it was connected when the entry was chosen.
                    if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                    {
                        if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                        {
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                               new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                                    e.PlayerIndex,
                                                    Program.game.editCourseDataAllUpdateIndex,
                                                    Program.game.shareGhostData,
                                                    delegate(object sender3, PlayerIndexEventArgs e3)
                                                    {
                                                        LoadingScreen.Load(ScreenManager, false, null, null,
                                                                       new BackgroundScreen(),
                                                                       new CourseEditScreen());
                                                    }));
                        }
                        else
                        {
                            LoadingScreen.Load(ScreenManager, false, null, null,
                                               new BackgroundScreen(),
                                               new CourseEditScreen());
                        }
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null,
                                           new BackgroundScreen(),
                                           new CourseEditScreen());
                    }
                };
                // The fade screen is added with no controlling player, unlike the error box below,
                // which is tied to e.PlayerIndex.
                ScreenManager.AddScreen(faderScreen, null);
            }
            else
            {
                // Failure path: the NG sound plays, and the message box is tied to the selecting
                // player.
                Program.game.SE_PlayNG();

                MessageBoxOKScreen messageboxScreen = new MessageBoxOKScreen(Strings.MainMenu_CourseEditError);
                ScreenManager.AddScreen(messageboxScreen, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Event handler for when the CourseSharing menu entry is selected.
        /// </summary>
        void CourseSharingMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The same flow as course editing: storage is required, sharing is stopped, the
            // screens fade, and a save may run before SharedCourseScreen loads.
            if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
            {
                Program.game.SE_PlayOK();

                Program.game.StopP2PSharingUpdate();

                foreach (GameScreen screen in ScreenManager.GetScreens())
                {
                    screen.TransitionOffTime = TimeSpan.Zero;
                }
                FadeoutFilterScreen faderScreen = new FadeoutFilterScreen();
                faderScreen.Exit += delegate(object sender2, EventArgs e2)
                {
                    Program.game.StopWaitP2PSharingUpdate();

                    if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                    {
                        if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                        {
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                               new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                                    e.PlayerIndex,
                                                    Program.game.editCourseDataAllUpdateIndex,
                                                    Program.game.shareGhostData,
                                                    delegate(object sender3, PlayerIndexEventArgs e3)
                                                    {
                                                        LoadingScreen.Load(ScreenManager, false, null, null,
                                                                           new BackgroundScreen(),
                                                                           new SharedCourseScreen());
                                                    }));
                        }
                        else
                        {
                            LoadingScreen.Load(ScreenManager, false, null, null,
                                               new BackgroundScreen(),
                                               new SharedCourseScreen());
                        }
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null,
                                           new BackgroundScreen(),
                                           new SharedCourseScreen());
                    }
                };
                ScreenManager.AddScreen(faderScreen, null);
            }
            else
            {
                Program.game.SE_PlayNG();

                // Sharing reuses the course-edit error text for a missing storage device.
                MessageBoxOKScreen messageboxScreen = new MessageBoxOKScreen(Strings.MainMenu_CourseEditError);
                ScreenManager.AddScreen(messageboxScreen, e.PlayerIndex);
            }
        }


        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Options needs no storage device to open. Storage only decides whether the
            // pending-data save runs in the fade callback.
            Program.game.SE_PlayOK();

            Program.game.StopP2PSharingUpdate();

            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                screen.TransitionOffTime = TimeSpan.Zero;
            }
            FadeoutFilterScreen faderScreen = new FadeoutFilterScreen();
            faderScreen.Exit += delegate(object sender2, EventArgs e2)
            {
                Program.game.StopWaitP2PSharingUpdate();

                if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                {
                    if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                    {
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                           new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                                e.PlayerIndex,
                                                Program.game.editCourseDataAllUpdateIndex,
                                                Program.game.shareGhostData,
                                                delegate(object sender3, PlayerIndexEventArgs e3)
                                                {
                                                    LoadingScreen.Load(ScreenManager, false, null, null,
                                                                       new BackgroundScreen(),
                                                                       new OptionsMenuScreen());
                                                }));
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null,
                                           new BackgroundScreen(),
                                           new OptionsMenuScreen());
                    }
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                                       new BackgroundScreen(),
                                       new OptionsMenuScreen());
                }
            };
            ScreenManager.AddScreen(faderScreen, null);
        }

        /// <summary>
        /// Event handler for when the How To Play menu entry is selected.
        /// </summary>
        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // Viewing the tutorial counts as having played, so the first-play warning in
            // PlayGameMenuEntrySelected is skipped afterwards.
            Program.game.systemData.playGameDone = true;

            Program.game.StopP2PSharingUpdate();

            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                screen.TransitionOffTime = TimeSpan.Zero;
            }
            FadeoutFilterScreen faderScreen = new FadeoutFilterScreen();
            faderScreen.Exit += delegate(object sender2, EventArgs e2)
            {
                // ゲーム・ゴーストデータリスト
                GameMain.GameDataList dataList = new GameMain.GameDataList();

                // キャラデータ
                dataList.chara = new GameMain.GameDataList.CharacterData[4];
                // Builds four computer players, each with a random avatar and a tag made from n +
                // 1, so the tags run COM1 to COM4.
                for (int n = 0; n < dataList.chara.Length; n++)
                {
                    dataList.chara[n] = new GameMain.GameDataList.CharacterData();

                    dataList.chara[n].AvatarDescription = AvatarDescription.CreateRandom().Description;
                    dataList.chara[n].GamerTag = String.Format("COM{0}", n + 1);
                    dataList.chara[n].Com = true;
                }

                // コースデータ
                dataList.course = new GameMain.GameDataList.CourseData();
                // The tutorial course is generated in memory, not loaded from storage: 3000 floor
                // entries, each with floorType 0, no bulge speed and a vertical scale of 1.
                dataList.course.type = Map.CourseType.CourseListCreate;
                dataList.course.floorList = new EditCourseData.Floor[3000];
                for (int n = 0; n < dataList.course.floorList.Length; n++)
                {
                    dataList.course.floorList[n].floorType = 0;
                    dataList.course.floorList[n].editBulgeSpeed = 0f;
                    dataList.course.floorList[n].editScaleY = 1f;
                }

                // Called after the tutorial data is built, so the data is ready whichever save
                // path follows.
                Program.game.StopWaitP2PSharingUpdate();

                // ここでプレイ
                if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                {
                    // The tutorial is loaded on all three paths. Only the pending-data save before
                    // it depends on storage and pending data.
                    if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                    {
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                           new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                                e.PlayerIndex,
                                                Program.game.editCourseDataAllUpdateIndex,
                                                Program.game.shareGhostData,
                                                delegate(object sender3, PlayerIndexEventArgs e3)
                                                {                        
                                                    // Run and game mode are written to the shared
                                                    // runData just before GameMain is created, on every
                                                    // path, so the game starts in tutorial mode and not
                                                    // in whatever mode was last used.
                                                    Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                                                    Program.game.runData.runMode  = RunData.RunMode.HowToPlay;
                                                    // GameMain gets null as its first argument and the
                                                    // generated data list. This load shows the Loading
                                                    // text and adds no BackgroundScreen.
                                                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null,
                                                                       new GameMain(null, dataList));
                                                }));
                    }
                    else
                    {
                        Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                        Program.game.runData.runMode  = RunData.RunMode.HowToPlay;
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null,
                                           new GameMain(null, dataList));
                    }
                }
                else
                {
                    Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                    Program.game.runData.runMode  = RunData.RunMode.HowToPlay;
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null,
                                       new GameMain(null, dataList));
                }
            };
            ScreenManager.AddScreen(faderScreen, null);
        }

        /// <summary>
        /// Event handler for when the Credits menu entry is selected.
        /// </summary>
        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Credits is entered at once: no fade and no stopping of the sharing update, and the
            // save logic runs straight away.
            Program.game.SE_PlayOK();

            if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
            {
                if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                {
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                       new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                            e.PlayerIndex,
                                            Program.game.editCourseDataAllUpdateIndex,
                                            Program.game.shareGhostData,
                                            delegate(object sender2, PlayerIndexEventArgs e2)
                                            {
                                                LoadingScreen.Load(ScreenManager, false, null, null,
                                                                   new BackgroundScreen(),
                                                                   new CreditsMenuScreen());
                                            }));
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                                       new BackgroundScreen(),
                                       new CreditsMenuScreen());
                }
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, null, null,
                                   new BackgroundScreen(),
                                   new CreditsMenuScreen());
            }
        }

        /// <summary>
        /// Event handler for when the More Games menu entry is selected.
        /// </summary>
        void MoreGamesMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Same direct pattern as Credits, ending in MoreGamesMenuScreen.
            Program.game.SE_PlayOK();

            if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
            {
                if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                {
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                       new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                            e.PlayerIndex,
                                            Program.game.editCourseDataAllUpdateIndex,
                                            Program.game.shareGhostData,
                                            delegate(object sender2, PlayerIndexEventArgs e2)
                                            {
                                                LoadingScreen.Load(ScreenManager, false, null, null,
                                                                   new BackgroundScreen(),
                                                                   new MoreGamesMenuScreen());
                                            }));
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                                       new BackgroundScreen(),
                                       new MoreGamesMenuScreen());
                }
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, null, null,
                                   new BackgroundScreen(),
                                   new MoreGamesMenuScreen());
            }
        }
        
        /// <summary>
        /// Event handler for when the UnlockFullGameMenuEntrySelected menu entry is selected.
        /// </summary>
        void UnlockFullGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Any exception from opening the marketplace is caught. The player then hears the NG
            // sound and sees the privilege error box. A purchase made there is noticed later by
            // the trial check in HandleInput.
            try
            {
                Guide.ShowMarketplace(e.PlayerIndex);
            }
            catch
            {
                Program.game.SE_PlayNG();
                
                MessageBoxOKScreen warningScreen = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
                ScreenManager.AddScreen(warningScreen, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Event handler for when the Exit menu entry is selected.
        /// </summary>
        void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The press state of pad 0 is tested against a bitmask. Only when every bit of the
            // mask is held does Exit load SharingServerScreen instead of asking to quit. Any
            // partial match falls through to the normal quit prompt.
            if((Program.game.pad[0].press & 20256u) == 20256u)
            {
                Program.game.SE_PlayOK();
                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new SharingServerScreen());
            }
            else
            {
                Program.game.SE_PlayOK();

                string message;
                message = Strings.MainMenu_ExitQ;
                // The quit sequence runs only from this delegate, which the Yes/No box calls on
                // Yes. Any other answer leaves the game running.
                EventHandler<PlayerIndexEventArgs> action;
                action = delegate(object sender2, PlayerIndexEventArgs e2)
                {
                    Program.game.SE_PlayOK();

                    if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                    {
                        // System data is saved first. Its callback then saves pending course and
                        // ghost data, and only the callback of that save quits. Each save is
                        // chained so that its work finishes before the next step starts.
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                           new SystemDataAutoSaveScreen(
                                               e.PlayerIndex,
                                               delegate(object sender3, PlayerIndexEventArgs e3)
                                               {
                                                   // Storage is checked again after the system-data
                                                   // save, because the device can be removed between
                                                   // the two saves.
                                                   if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                                                   {
                                                       if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                                                       {
                                                           LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                                                              new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                                                                   e.PlayerIndex,
                                                                                   Program.game.editCourseDataAllUpdateIndex,
                                                                                   Program.game.shareGhostData,
                                                                                   delegate(object sender4, PlayerIndexEventArgs e4)
                                                                                   {
                                                                                       // Every path that quits calls ExitBefore and then
                                                                                       // Exit, in that order, whether a save ran or not.
                                                                                       Program.game.ExitBefore();
                                                                                       Program.game.Exit();
                                                                                   }));
                                                       }
                                                       else
                                                       {
                                                           Program.game.ExitBefore();
                                                           Program.game.Exit();
                                                       }
                                                   }
                                                   else
                                                   {
                                                       Program.game.ExitBefore();
                                                       Program.game.Exit();
                                                   }
                                               }));
                    }
                    else
                    {
                        // With no connected storage device, both saves are skipped and the game
                        // quits at once after Yes.
                        Program.game.ExitBefore();
                        Program.game.Exit();
                    }
                };
                // The dialog is tied to the player who chose Exit.
                MessageBoxYesNoScreen confirmExitMessageBox = new MessageBoxYesNoScreen(message, action);
                ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
            }
        }


        /// <summary>
        /// Event handler when the used cancels on the main menu screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Cancel leaves the main menu for the press-start screen and does not keep the cursor
            // position.
            Program.game.SE_PlayCancel();

            // Clearing both values means the next main menu finds no saved text, so its cursor
            // keeps the base class's starting entry.
            selectedEntry        = -1;
            selectedEntrySave    = null;

            // Same stop-then-fade order as the other leaving handlers.
            Program.game.StopP2PSharingUpdate();

            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                screen.TransitionOffTime = TimeSpan.Zero;
            }
            FadeoutFilterScreen faderScreen = new FadeoutFilterScreen();
            faderScreen.Exit += delegate(object sender, EventArgs e)
            {
                Program.game.StopWaitP2PSharingUpdate();

                if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                {
                    // The same two-stage save as Exit, system data first and then pending course
                    // and ghost data, ends by loading PressStartScreen instead of quitting.
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                       new SystemDataAutoSaveScreen(
                                           playerIndex,
                                           delegate(object sender2, PlayerIndexEventArgs e2)
                                           {
                                               // Storage is checked again after the system-data
                                               // save for the same reason as in the exit path.
                                               if ((Program.game.storageDevice != null)&&(Program.game.storageDevice.IsConnected))
                                               {
                                                   if ((Program.game.editCourseDataAllUpdateIndex.Count > 0) || (Program.game.shareGhostData.Count > 0))
                                                   {
                                                       LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                                                          new EditCourseDataAndGhostDataAnyAutoSaveScreen(
                                                                               playerIndex,
                                                                               Program.game.editCourseDataAllUpdateIndex,
                                                                               Program.game.shareGhostData,
                                                                               delegate(object sender3, PlayerIndexEventArgs e3)
                                                                               {
                                                                                    // Unlike the other loads in this file, the
                                                                                    // press-start loads pass the cancelling playerIndex
                                                                                    // as the controlling player and not null.
                                                                                    LoadingScreen.Load(ScreenManager, false, null, playerIndex,
                                                                                                       new BackgroundScreen(),
                                                                                                       new PressStartScreen());
                                                                               }));
                                                   }
                                                   else
                                                   {
                                                        LoadingScreen.Load(ScreenManager, false, null, playerIndex,
                                                                           new BackgroundScreen(),
                                                                           new PressStartScreen());
                                                   }
                                               }
                                               else
                                               {
                                                    LoadingScreen.Load(ScreenManager, false, null, playerIndex,
                                                                       new BackgroundScreen(),
                                                                       new PressStartScreen());
                                               }
                                           }));
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, playerIndex,
                                       new BackgroundScreen(),
                                       new PressStartScreen());
                }
            };
            ScreenManager.AddScreen(faderScreen, null);
        }
    }
}
