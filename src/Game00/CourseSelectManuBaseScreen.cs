/*
 * Provides shared behaviour for the course select popups. If the parent has a join screen,
 * confirming closes this popup and the parent course select screen. Otherwise it fades out, builds
 * game data for the current gamer and the parent's course, and starts the game. When a storage
 * device is connected, it first saves any pending edit course and ghost data and loads ghosts.
 * Cancel also closes both screens when a join screen exists, and otherwise returns to mode select.
 * Course changes and parent lookups go to the first CourseSelectScreen in the screen manager.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// Base class for the course selection popup screens. Confirming a course
    /// prepares the game data, saves and loads ghost data and starts the game.
    /// </summary>
    internal abstract class CourseSelectManuBaseScreen : MenuScreen
    {
        /// <summary>
        /// Derived screens supply the course data for their selected entry here.
        /// </summary>
        public abstract GameMain.GameDataList.CourseData GetCouse();

        /// <summary>
        /// Constructor.
        /// </summary>
        public CourseSelectManuBaseScreen()
            : base("")
        {
            // The screen is shown over the course select screen with no transition time and no
            // frame.
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
            EnableFrame = false;
        }

        protected override void OnOK(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayOK();
            CourseSelectScreen parent = GetParentScreen();

            // When a join screen is present, both screens just close and the game is not started
            // from here.
            if (parent.joinScreen != null)
            {
                ExitScreen();
                parent.ExitScreen();

                return;
            }

            Program.game.StopP2PSharingUpdate();
            FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
            // Everything below runs in the fade screen's Exit handler, after the fade-out ends.
            fadeoutFilterScreen.Exit += new EventHandler<EventArgs>((object a, EventArgs b) =>
                {
                    GameMain.GameDataList dataList = new GameMain.GameDataList();

                    // A single character entry is enough here; as the note says, entries
                    // differ only in order.
                    dataList.chara = new GameMain.GameDataList.CharacterData[1]; // キャラは順番違うだけなのでこれで良し
                    dataList.chara[0] = new GameMain.GameDataList.CharacterData();

                    // Blocks the handler, polling every 100 ms until the avatar request completes,
                    // before its description is read.
                    IAsyncResult result = AvatarDescription.BeginGetFromGamer(Program.game.currentGamer, null, null);
                    while(!result.IsCompleted) System.Threading.Thread.Sleep(100);

                    dataList.chara[0].AvatarDescription = AvatarDescription.EndGetFromGamer(result).Description;
                    // A random avatar description is stored alongside the gamer's own.
                    dataList.chara[0].AvatarRandomDescription = AvatarDescription.CreateRandom().Description;

                    dataList.chara[0].Gamer = Program.game.currentGamer;
                    dataList.chara[0].GamerProfile = Program.game.currentGamer.GetProfile();
                    // The picture stream is disposed as soon as the texture has been created from
                    // it.
                    using (Stream gamerPicture = dataList.chara[0].GamerProfile.GetGamerPicture())
                    {
                        dataList.chara[0].GamerIcon = Texture2D.FromStream(Program.game.GraphicsDevice, gamerPicture);
                    }
                    dataList.chara[0].GamerTag = Program.game.currentGamer.Gamertag;
                    dataList.chara[0].Com = false; // 偽物かどうか

                    dataList.course = parent.GetCourseData();

                    Program.game.StopWaitP2PSharingUpdate();

                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                    {
                        // Fixed courses load ghosts in System mode keyed by course name. Edit
                        // courses use Edit mode keyed by their data index as text, so index 7
                        // becomes "7".
                        GhostData.Mode mode = dataList.course.type == Map.CourseType.FixedListCreate ? GhostData.Mode.System : GhostData.Mode.Edit;
                        string courseName = dataList.course.type == Map.CourseType.FixedListCreate ? dataList.course.name : dataList.course.dataIndex.ToString();

                        // Pending edit course updates or shared ghost data are saved first. The
                        // ghost load and game start then run in the save screen's completion
                        // handler.
                        if (Program.game.editCourseDataAllUpdateIndex.Count > 0 || Program.game.shareGhostData.Count > 0)
                        {
                            LoadingScreen.Load(ScreenManager, true,
                                Strings.Common_Saving, null,
                                new EditCourseDataAndGhostDataAnyAutoSaveScreen(playerIndex,
                                Program.game.editCourseDataAllUpdateIndex, Program.game.shareGhostData,
                                new EventHandler<PlayerIndexEventArgs>((object a3, PlayerIndexEventArgs b3) =>
                                    {
                                        // エディットコース
                                        if (dataList.course.type == Map.CourseType.CourseListCreate && dataList.course.dataIndex < 0)
                                        {
                                            // An edit course with a negative dataIndex takes the
                                            // index of the stored course that matches its name,
                                            // creator name and unique key, so ghosts load under
                                            // that index. With no match, both values stay as they
                                            // were.
                                            for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                                            {
                                                if (Program.game.editCourseDataAll[i].name == dataList.course.name
                                                    && Program.game.editCourseDataAll[i].creatorName == dataList.course.creatorName
                                                    && Program.game.editCourseDataAll[i].uniqueKey == dataList.course.uniqueKey)
                                                {
                                                    courseName = dataList.course.type == Map.CourseType.FixedListCreate ? dataList.course.name : Program.game.editCourseDataAll[i].dataIndex.ToString();
                                                    dataList.course.dataIndex = Program.game.editCourseDataAll[i].dataIndex;

                                                    break;
                                                }
                                            }
                                        }

                                        // ゴースト読み込み
                                        LoadingScreen.Load(ScreenManager, true,
                                        Strings.Common_Loading, null,
                                        new GhostDataAutoLoadScreen(playerIndex, mode, courseName,
                                        new EventHandler<PlayerIndexEventArgs>((object a4, PlayerIndexEventArgs b4) =>
                                            {
                                                // Ghost data loaded into the game object is copied
                                                // into the data list before the game screen is
                                                // created.
                                                dataList.ghostLocalData = Program.game.ghostLocalData;
                                                dataList.ghostOnlineData = Program.game.ghostOnlineData;

                                                Program.game.runData.runMode = RunData.RunMode.Game;
                                                LoadingScreen.Load(ScreenManager, true,
                                                    Strings.Common_Loading, null,
                                                    new GameMain(null, dataList));
                                            }
                                            )));
                                    }
                                )));
                        }
                        else
                        {
                            // ゴースト読み込み
                            LoadingScreen.Load(ScreenManager, true,
                            Strings.Common_Loading, null,
                            new GhostDataAutoLoadScreen(playerIndex, mode, courseName,
                            new EventHandler<PlayerIndexEventArgs>((object a3, PlayerIndexEventArgs b3) =>
                                {
                                    dataList.ghostLocalData = Program.game.ghostLocalData;
                                    dataList.ghostOnlineData = Program.game.ghostOnlineData;

                                    Program.game.runData.runMode = RunData.RunMode.Game;
                                    LoadingScreen.Load(ScreenManager, true,
                                        Strings.Common_Loading, null,
                                        new GameMain(null, dataList));
                                }
                                )));
                        }
                    }
                    else
                    {
                        // Without a connected storage device, ghosts are neither saved nor loaded
                        // and the game starts straight away.
                        Program.game.runData.runMode = RunData.RunMode.Game;
                        LoadingScreen.Load(ScreenManager, true,
                            Strings.Common_Loading, null,
                            new GameMain(null, dataList));
                    }
                });
            ScreenManager.AddScreen(fadeoutFilterScreen, null);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;
            CourseSelectScreen parent = GetParentScreen();

            if (parent.joinScreen != null)
            {
                ExitScreen();
                parent.ExitScreen();

                return;
            }

            // Without a join screen, cancel replaces the screens with the background and mode
            // select screens.
            LoadingScreen.Load(ScreenManager, false, null, playerIndex, new BackgroundScreen(), new ModeSelectScreen());
        }

        /// <summary>
        /// Closes this popup and lets the parent move to the next course.
        /// </summary>
        public void CourseNext()
        {
            ExitScreen();
            GetParentScreen().CourseNext();
        }

        public void CoursePrev()
        {
            ExitScreen();
            GetParentScreen().CoursePrev();
        }

        /// <summary>
        /// Returns the first CourseSelectScreen in the manager's screen list, or null when there is
        /// none. Callers use the result without a null check, so a parent must be on the stack.
        /// </summary>
        protected CourseSelectScreen GetParentScreen()
        {
            CourseSelectScreen ret = null;
            GameScreen[] screens = ScreenManager.GetScreens();
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i] is CourseSelectScreen)
                {
                    ret = screens[i] as CourseSelectScreen;
                    break;
                }
            }
            return ret;
        }
    }
}
