/*
 * Pause menu shown over a running game. It dims the game behind it and pauses the background music
 * while loaded. Resume and Button Config are always offered, Retry only in time-attack mode, and
 * Quit when offline. An online host gets Return to Lobby and End Session, while a guest gets Leave
 * Session. Retry, Quit and Return to Lobby each ask for confirmation in a yes/no message box, and
 * its accept handler does the work.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using AsLib;

using DorvaBex.Main.Localization;

namespace Main.Game00
{
	internal class PauseMenuScreen : MenuScreen
	{
		/// <summary>
		/// Null when playing offline. It decides which session entries are built and is passed on
		/// to the button-config screen.
		/// </summary>
		private NetworkSession networkSession;

		public PauseMenuScreen(NetworkSession networkSession)
		 : base(Strings.PauseMenu_Title)
		{
			this.networkSession = networkSession;


			//ポーズメニューエントリー
			//ゲームを再開
			MenuEntry resumeGameMenuEntry = new MenuEntry(Strings.PauseMenu_ResumeGame);
			resumeGameMenuEntry.Selected += ResumeGameMenuEntrySelected;
			MenuEntries.Add(resumeGameMenuEntry);

			//ゲームを再挑戦（タイムアタックのみ）
			if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
			{
				MenuEntry retryGameMenuEntry = new MenuEntry(Strings.PauseMenu_RetryGame);
				retryGameMenuEntry.Selected += RetryGameMenuEntrySelected;
				MenuEntries.Add(retryGameMenuEntry);
			}

			//ボタン設定
			MenuEntry buttonConfigMenuEntry = new MenuEntry(Strings.PauseMenu_ButtonConfig);
			buttonConfigMenuEntry.Selected += ButtonConfigMenuEntrySelected;
			MenuEntries.Add(buttonConfigMenuEntry);

			//オフライン
			if (networkSession == null)
			{
				//ゲームを終了
				MenuEntry quitGameMenuEntry = new MenuEntry(Strings.PauseMenu_QuitGame);
				quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
				MenuEntries.Add(quitGameMenuEntry);
			}

			//オンライン
			else
			{
				//マルチ
				if (networkSession.IsHost)
				{
					//ロビーに戻る
					MenuEntry returnToLobbyMenuEntry = new MenuEntry(Strings.PauseMenu_ReturnToLobby);
					returnToLobbyMenuEntry.Selected += ReturnToLobbyMenuEntrySelected;
					MenuEntries.Add(returnToLobbyMenuEntry);

					//セッションを終了
					MenuEntry endSessionMenuEntry = new MenuEntry(Strings.PauseMenu_EndSession);
					// End Session for the host and Leave Session for a guest share one handler, so
					// both go through NetworkSessionComponent.LeaveSession.
					endSessionMenuEntry.Selected += LeaveSessionMenuEntrySelected;
					MenuEntries.Add(endSessionMenuEntry);
				}
				//ゲスト
				else
				{
					//セッションを退出
					MenuEntry leaveSessionMenuEntry = new MenuEntry(Strings.PauseMenu_LeaveSession);
					leaveSessionMenuEntry.Selected += LeaveSessionMenuEntrySelected;
					MenuEntries.Add(leaveSessionMenuEntry);
				}
			}
		}



		public override void LoadContent()
		{
			base.LoadContent();

			// Music is paused on load and resumed in UnloadContent, so the pair brackets the time
			// this menu exists.
			Program.game.BGM_Pause();
		}

		public override void UnloadContent()
		{
			base.UnloadContent();

			Program.game.BGM_Resume();
		}


		/// <summary>
		/// ゲームを再開
		/// </summary>
		private void ResumeGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			ExitScreen();
		}


		/// <summary>
		/// ゲームをリトライ
		/// </summary>
		private void RetryGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			//リトライしますか？
			Program.game.SE_PlayOK();
			MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_RetryGameQ,
			(_, __) =>
			{
				// Closes the pause menu first, then finds the first GameMain among the active
				// screens and restarts the run on it.
				Program.game.SE_PlayOK();
				ExitScreen();
				GameMain gamescreen = null;
				foreach (var screen in ScreenManager.GetScreens()) if (screen is GameMain) { gamescreen = screen as GameMain; break; }
				gamescreen.RetryGame();
			});
			ScreenManager.AddScreen(messageBox, ControllingPlayer);
		}


		/// <summary>
		/// ボタン配置設定
		/// </summary>
		private void ButtonConfigMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			// Adds the config screen for the player who chose this before closing the menu, so the
			// config screen takes the menu's place.
			ScreenManager.AddScreen(new PauseButtonConfigScreen(networkSession, e.PlayerIndex), e.PlayerIndex);
			ExitScreen();
		}


		/// <summary>
		/// Exit選択時
		/// </summary>
		private void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			//ほんとにおわる？
			Program.game.SE_PlayOK();
			MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_QuitGameQ,
			(_, __) =>
			{
				Program.game.SE_PlayOK();

				//データ保存しておわる
				if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
				{
					// With a connected device, system data is saved first behind a saving screen,
					// and the main menu loads only from that save screen's completion handler.
					// Without one, the main menu loads at once.
					LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
							new SystemDataAutoSaveScreen(e.PlayerIndex, (a, b) =>
								LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen())));
				}
				//データ削除してあそぶ人おらんやろうけど保険で
				else
				{
					LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
				}

			});
			ScreenManager.AddScreen(messageBox, ControllingPlayer);
		}


		/// <summary>
		/// マルチ・ロビーに戻る
		/// </summary>
		private void ReturnToLobbyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			//ロビーに戻る？
			Program.game.SE_PlayOK();
			MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_ReturnToLobbyQ,
			(_, __) =>
			{
				Program.game.SE_PlayOK();
				// The game is ended only while the session is Playing. In any other state,
				// accepting does nothing beyond the sound.
				if (networkSession.SessionState == NetworkSessionState.Playing)
				{
					//終わる
					networkSession.EndGame();
				}
			});
			ScreenManager.AddScreen(messageBox, ControllingPlayer);
		}


		/// <summary>
		/// マルチ・切断
		/// </summary>
		private void LeaveSessionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			NetworkSessionComponent.LeaveSession(ScreenManager, e.PlayerIndex);
		}


		//暗くする
		public override void Draw(GameTime gameTime)
		{
			// Darkens the screens beneath to two thirds of the transition alpha, so the game stays
			// partly visible and the dimming follows the menu's transition.
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
			base.Draw(gameTime);
		}
	}
}
