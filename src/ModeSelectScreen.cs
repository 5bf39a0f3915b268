/*
 * Shows a two-entry mode menu and routes each choice to its next screens. Each handler first
 * stores the chosen mode in the shared Program.game.runData, then moves on. Score attack plays a
 * fade-out, and when the fade ends it cancels any pending sharing request. If a storage device is
 * connected and edit-course updates or shared ghost data are pending, it saves them first and then
 * loads the play screen. Time attack goes through profile sign-in to course select, and cancel
 * uses the same save check before returning to the main menu.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using AsLib;
using Localization = DorvaBex.Main.Localization;
#endregion

namespace Main
{
    /// <summary>
    /// モードセレクトスクリーン
    /// </summary>
    internal class ModeSelectScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ModeSelectScreen()
            : base(Localization.Strings.ModeSelect_Title)
        {
            // The handler wiring below depends on this order: entry 0 is time attack and entry 1
            // is score attack.
            MenuEntry[] menuEntries = new MenuEntry[]
			{
				new MenuEntry(Localization.Strings.ModeSelect_TimeAttack),
				new MenuEntry(Localization.Strings.ModeSelect_ScoreAttack),
			};

            //ハンドラの設定
            int index = 0;
            // The post-increment ties each handler to the array position in turn, so reordering
            // the entries without moving these lines would swap the handlers.
            menuEntries[index++].Selected += TimeAttackMenuEntrySelected;

            menuEntries[index++].Selected += ScoreAttackMenuEntrySelected;

            //メニューエントリの設定
            foreach (MenuEntry menuEntry in menuEntries)
            {
                MenuEntries.Add(menuEntry);
            }

            //プレゼンスの設定
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                // Every signed-in gamer is marked as being at a menu while this screen is built.
                gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }

        }

        /// <summary>
        /// ロードします。
        /// </summary>
        public override void LoadContent()
        {
            // The base content loads before the system BGM starts.
            base.LoadContent();

            //BGM再生
            Program.game.BGM_Play("bgm_system");

        }

        #endregion

        #region Handle Input

        /// <summary>
        /// スコアアタックを選んだ時のイベントハンドラ。
        /// </summary>
        private void ScoreAttackMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // The mode is written to shared run data before any transition, so screens loaded
            // later can read which mode was chosen.
            Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;

            //復元依頼している場合は依頼を取消す
            Program.game.StopP2PSharingUpdate();

            //遷移時間
            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                // Every screen on the stack gets a zero transition-off time, so none plays its own
                // off-transition when the loads below replace them.
                screen.TransitionOffTime = TimeSpan.Zero;
            }

            //フェードアウト
            FadeoutFilterScreen fadeout = new FadeoutFilterScreen();
            // Everything below runs only once the fade-out screen raises Exit, not at the moment
            // the menu entry is selected.
            fadeout.Exit += delegate(object sender2, EventArgs e2)
            {
                //復元依頼取消 (復元依頼中にBackキー押しでキャンセルした場合などに依頼が残っていると、依頼した他人のゴーストデータが残ってしまうため)
                Program.game.StopWaitP2PSharingUpdate();

                //Storage Device が接続されている場合
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    // Pending data is saved only when a storage device is present and connected.
                    // With no device, or a disconnected one, any pending data is skipped and play
                    // loads directly.
                    if (Program.game.editCourseDataAllUpdateIndex.Count > 0 || Program.game.shareGhostData.Count > 0)
                    {
                        //編集講座データか共有ゴーストのオートセーブ画面を表示
                        LoadingScreen.Load(ScreenManager, true, Localization.Strings.Common_Saving, null, new GameScreen[] { new Game00.EditCourseDataAndGhostDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, Program.game.shareGhostData, delegate(object sender3, PlayerIndexEventArgs e3)
                        {
                            // This callback from the autosave screen is what finally loads the
                            // play screen after saving finishes.
                            LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new Game00.BackgroundScreen(), new PlayGameScreen() });
                        })});
                        // Without this return, the direct load below would also run and start play
                        // alongside the save screen.
                        return;
                    }
                }

                //次画面へ
                LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new Game00.BackgroundScreen(), new PlayGameScreen() });

            };
            ScreenManager.AddScreen(fadeout, null);

        }

        /// <summary>
        /// タイムアタックを選んだ時のイベントハンドラ。
        /// </summary>
        private void TimeAttackMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // Time attack skips the fade-out and the save check; the mode is set, then sign-in
            // follows.
            Program.game.runData.gameMode = RunData.GameMode.TimeAttack;

            //プロフィールログイン画面 (プロフィールが無くても無視)
            ProfileSignInScreen profileSignIn = new ProfileSignInScreen(NetworkSessionType.Local);
            // The outer e.PlayerIndex is captured here, so the player who picked the entry is
            // passed on, not anything from e2.
            profileSignIn.ProfileSignedIn += delegate(object sender2, EventArgs e2)
            {
                //次画面へ
                LoadingScreen.Load(ScreenManager, false, null, e.PlayerIndex, new GameScreen[] { new Game00.BackgroundScreen(), new Game00.CourseSelectScreen(null) });

            };
            // The sign-in screen is bound to the selecting player's index.
            ScreenManager.AddScreen(profileSignIn, e.PlayerIndex);

        }

        /// <summary>
        /// キャンセルボタンを押した時のハンドラです。
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            //SEを再生
            Program.game.SE_PlayCancel();

            //選択項目保存を初期化
            selectedEntry = -1;

            //Storage Device が接続されている場合
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
            {
                // This is the same save condition as the score attack path, so the two should be
                // changed together.
                if (Program.game.editCourseDataAllUpdateIndex.Count > 0 || Program.game.shareGhostData.Count > 0)
                {
                    //編集講座データか共有ゴーストのオートセーブ画面を表示
                    LoadingScreen.Load(ScreenManager, true, Localization.Strings.Common_Saving, null, new GameScreen[] { new Game00.EditCourseDataAndGhostDataAnyAutoSaveScreen(playerIndex, Program.game.editCourseDataAllUpdateIndex, Program.game.shareGhostData, delegate(object sender, PlayerIndexEventArgs e)
                    {
                        // Once saving completes, this callback returns to the main menu.
                        LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new Game00.BackgroundScreen(), new Game00.MainMenuScreen() });
                    })});
                    // Returning here keeps the main menu from also being loaded directly while the
                    // save runs.
                    return;
                }
            }

            //次画面へ
            LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new Game00.BackgroundScreen(), new Game00.MainMenuScreen() });

        }
        #endregion

    }
}
