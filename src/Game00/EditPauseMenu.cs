/*
 * Pause menu shown while editing a course, with three entries: resume editing, quit without
 * saving, and save and quit. Opening it pauses the BGM and closing it resumes the BGM. Both quit
 * entries first ask for confirmation in a yes/no box. On yes, quitting returns straight to the
 * main menu. Saving does so only if a storage device is connected and the edit screen holds course
 * data; it first runs a ghost-data delete screen, then an auto-save screen, and only then the main
 * menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AsLib;

namespace Main.Game00 {

    //-------------------------------------------------------------------------
    // 編集中SAVE画面
    //-------------------------------------------------------------------------
    class EditPauseMenu : MenuScreen {
		/// <summary>
		/// The edit screen that opened this menu; its map and course data are read when saving.
		/// </summary>
		GameMain screen;
        //初期化("メニュー画面のタイトル")
        public EditPauseMenu( GameMain screen ) : base(DorvaBex.Main.Localization.Strings.PauseMenu_Title ) {
			this.screen = screen;
			
            //メニュー項目(毎回作成しないと拡張変更しにくいので、毎回new)
            MenuEntry[] entries = new MenuEntry[] {
				new MenuEntry( DorvaBex.Main.Localization.Strings.PauseMenu_ResumeEdit ),
				new MenuEntry( DorvaBex.Main.Localization.Strings.PauseMenu_QuitEditWithoutSaving ),
				new MenuEntry( DorvaBex.Main.Localization.Strings.PauseMenu_SaveAndQuitEdit )
			};
			//イベント通知
            int i=0;
			// Handlers are attached by position, so this order must match the order of the entries
			// array above.
			entries[i++].Selected += ResumeEditMenuEntrySelected;
			entries[i++].Selected += QuitEditMenuEntrySelected;
			entries[i++].Selected += SaveAndQuitEditMenuEntrySelected;
            //メニュー項目の追加
            foreach (MenuEntry menuEntry in entries)
			    MenuEntries.Add(menuEntry);
        }


        public override void LoadContent() {
            base.LoadContent(); 

            // Paired with BGM_Resume in UnloadContent, so the music stays paused only while this
            // menu is loaded.
            Program.game.BGM_Pause();
        }

        public override void UnloadContent() {
            base.UnloadContent();

            Program.game.BGM_Resume();
        }


        public override void Draw( GameTime gameTime ) {
			// 動画を裏で流したい場合、背景は透明にしておく
            ScreenManager.FadeBackBufferToBlack( TransitionAlpha * 2 / 3 );

            // 基底クラスに表示を任せる
            base.Draw( gameTime );
        }



        #region イベント

        // メニューの項目を選択

		/// <summary>
		/// 編集処理に戻る
		/// </summary>
        private void ResumeEditMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            Program.game.SE_PlayOK();
            // Closing the menu is enough to return to editing; UnloadContent then resumes the BGM.
            ExitScreen();
        }


		/// <summary>
		/// 編集ぜんぶ終了
		/// </summary>
        private void QuitEditMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            Program.game.SE_PlayOK();

            //「このゲームを終了しますか？」
            string message = DorvaBex.Main.Localization.Strings.PauseMenu_QuitEditQ;        
            // The delegate runs only when the player answers yes; answering no leaves this pause
            // menu open.
            MessageBoxYesNoScreen confirmQuitMessageBox = new MessageBoxYesNoScreen(message, //テキスト
				delegate(object sender2, PlayerIndexEventArgs e2) {
                    Program.game.SE_PlayOK();
                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
            } );
            ScreenManager.AddScreen( confirmQuitMessageBox, ControllingPlayer );
        }

		/// <summary>
		/// 保存して終了
		/// </summary>
        private void SaveAndQuitEditMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            // Same confirmation as plain quit, but on yes the course is saved before leaving.
            Program.game.SE_PlayOK();

            //「このゲームを終了しますか？」
            string message = DorvaBex.Main.Localization.Strings.PauseMenu_QuitEditQ;        
            MessageBoxYesNoScreen confirmQuitMessageBox = new MessageBoxYesNoScreen(message, //テキスト
				delegate(object sender2, PlayerIndexEventArgs e2) {
                    Program.game.SE_PlayOK();

					//保存してからでないと、この画面を閉じたとたんに保存されない状態になってしまう。

					if( Program.game.storageDevice!=null   &&   Program.game.storageDevice.IsConnected == true   &&   screen.editCourseData.HasValue == true ) {
						// A local copy of the screen's course data is filled in and saved; the
						// screen's own editCourseData field is not written here.
						EditCourseData editCourseData = screen.editCourseData.Value;

						//フロア
						editCourseData.floorList = new EditCourseData.Floor[ screen.map.floorListEnd - 1 - screen.map.floorListBegin ];
						// Copies floorList indexes floorListBegin+1 through floorListEnd-1,
						// leaving out both end entries. For example, begin 0 and end 37 copy
						// indexes 1..36 into slots 0..35, which is 36 floors. The array length in
						// the line above goes negative, and throws, if end is less than begin+1.
						for( int i=screen.map.floorListBegin+1; i<screen.map.floorListEnd; i++ ) {
							editCourseData.floorList[ i - (screen.map.floorListBegin+1) ].floorType  = (int)screen.map.floorList[ i ].type;
							editCourseData.floorList[ i - (screen.map.floorListBegin+1) ].editScaleY = screen.map.floorList[ i ].editScaleY;
							editCourseData.floorList[ i - (screen.map.floorListBegin+1) ].editBulgeSpeed = screen.map.floorList[ i ].editBulgeSpeed;
						}

						//その他
						editCourseData.uniqueKey = Program.game.GetUniqueKey();
						// Evaluations and both rankings start empty, so results from the old
						// layout are not kept with the edited course.
						editCourseData.evaluation = new List<EditCourseData.Evaluation>();
						editCourseData.localRanking  = new List<SystemData.RankingList.Ranking>();
						editCourseData.onlineRanking = new List<SystemData.RankingList.Ranking>();
						editCourseData.lastUpdateTimeTick = DateTime.Now.Ticks;

						// The ghost data stored under this course's dataIndex is deleted first;
						// saving starts only in that screen's completion callback.
						LoadingScreen.Load( ScreenManager, true, DorvaBex.Main.Localization.Strings.Common_Deleting//"削除中..."
                                , null
								, new GhostDataDeleteScreen( e.PlayerIndex, GhostData.Mode.Edit, editCourseData.dataIndex.ToString(), delegate(object ddd2, PlayerIndexEventArgs eee2) {

						LoadingScreen.Load( ScreenManager, true, DorvaBex.Main.Localization.Strings.Common_Saving//"セーブ中..."
                                , null
								, new EditCourseDataAutoSaveScreen( e.PlayerIndex, editCourseData, delegate(object ddd, PlayerIndexEventArgs eee) {
                                    // The main menu is loaded only after the auto-save screen
                                    // reports completion.
                                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
						} ) );

						} ) );
					} else {
					    // Without a connected device or course data, the player leaves for the
					    // main menu and nothing is saved.
					    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
					}

            } );
            ScreenManager.AddScreen( confirmQuitMessageBox, ControllingPlayer );
        }

        #endregion
    }

}
