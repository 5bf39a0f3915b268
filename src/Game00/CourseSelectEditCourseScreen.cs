/*
 * Shows one user-made course, chosen by index into Program.game.editCourseDataAll, as a single
 * menu entry, and draws its total floor size, creator and evaluation total beneath it. The
 * constructor caches the size text and attaches the entry's handlers. HandleInput sends pad input
 * either to those handlers or to course and cursor navigation. In time attack, X and Y close this
 * screen and its parent, then push a local or online ranking screen. Start stops sharing updates
 * and opens a six-choice rating box whose choices and cancel each restart them. In trial mode,
 * confirming, or cancelling while the parent has a join screen, shows a marketplace prompt
 * instead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using AsLib;


using DorvaBex.Main.Localization;


namespace Main.Game00
{

	/// <summary>
	/// モード選択の次のコース選択画面(作成したコース)
	/// </summary>
	class CourseSelectEditCourseScreen : CourseSelectManuBaseScreen
	{
		/// <summary>
		/// Index into Program.game.editCourseDataAll, fixed at construction; each member reads the
		/// course record through it rather than keeping its own copy.
		/// </summary>
		private int courseIndex;
		/// <summary>
		/// Rounded-up floor-size total, computed once in the constructor so Draw only prints it.
		/// </summary>
		private string totalSizeText;

		/// <summary>
		/// Trial state from the last check; HandleInput compares it with Guide.IsTrialMode to
		/// notice a change while this screen is open.
		/// </summary>
		private bool IsTrialMode
		{
			get;
			set;
		}

		public CourseSelectEditCourseScreen(int course)
			: base()
		{
			// Taking the current value here keeps the first HandleInput call from treating the
			// initial state as a change.
			IsTrialMode = Guide.IsTrialMode;

			courseIndex = course;

			//合計サイズを計算
			float totalSize = 0.0f;
			// Adds the Map.FloorSize value looked up by each floor's floorType; for example,
			// floors of size 1.5 and 2.25 total 3.75. An empty floorList leaves the total at 0.
			for (int i = 0; i < Program.game.editCourseDataAll[courseIndex].floorList.Length; i++)
			{
				totalSize += Map.FloorSize[Program.game.editCourseDataAll[courseIndex].floorList[i].floorType];
			}
			// Ceiling rounds any fraction up, so 3.75 and 3.01 are both shown as "4".
			totalSizeText = ((int)Math.Ceiling(totalSize)).ToString();//(ceil)切り上げ

			MenuEntry[] list;
			// Trial mode only appends "(Lock)" to the label; the entry is wired the same way, and
			// OnOK decides what confirming does.
			if (!Guide.IsTrialMode)
			{
				list = new MenuEntry[]
			        {
						new CourseSelectMenuEntry("", string.Format(Strings.CourseSelect_EditCourse, Program.game.editCourseDataAll[courseIndex].name), Program.game.editCourseDataAll[courseIndex].newFlag),
			        };
			}
			else
			{
				list = new MenuEntry[]
			        {
						new CourseSelectMenuEntry("", string.Format(Strings.CourseSelect_EditCourse, Program.game.editCourseDataAll[courseIndex].name) + "(Lock)" , Program.game.editCourseDataAll[courseIndex].newFlag),
			        };
			}

			// Choosing the entry runs OnOK, which branches on trial mode before calling the base
			// confirm.
			list[0].Selected += OnOK;
			list[0].SubNumMin = "Dummy";
			list[0].SubNumMax = "Dummy";
			// Key hints are replaced and the X, Y and Start handlers are attached only in time
			// attack; other modes keep the entry's default hints and add no extra handlers here.
			if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
			{
				list[0].keyInfoData.Clear();
				// Rating is offered only when the creator name differs from the current gamertag;
				// the Start hint and the Start handler use the same test so they stay in step.
				if (Program.game.editCourseDataAll[courseIndex].creatorName != Program.game.currentGamer.Gamertag)
				{
					list[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Start, Strings.SharedCourse_Evaluation));
				}
				list[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.CourseSelect_LocalRanking));
				list[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, Strings.CourseSelect_OnlineRanking));
				list[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, Strings.Common_Confirm));
				list[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
				list[0].SelectedX += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedX);
				list[0].SelectedY += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedY);
				if (Program.game.editCourseDataAll[courseIndex].creatorName != Program.game.currentGamer.Gamertag)
				{
					list[0].SelectedStart += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedStart);
				}
			}

			foreach (MenuEntry p in list)
			{
				MenuEntries.Add(p);
			}
		}


		/// <summary>
		/// 入力
		/// </summary>
		/// <param name="input">入力データ</param>
		public override void HandleInput(AsPad[] input)
		{
			//トライアルモードが変わった時の処理
			if (IsTrialMode != Guide.IsTrialMode)
			{
				// Replaces the label with the bare course name, which drops the "(Lock)" suffix
				// and also the CourseSelect_EditCourse format used in the constructor.
				MenuEntries[0].TextSub = Program.game.editCourseDataAll[courseIndex].name;
				IsTrialMode = Guide.IsTrialMode;
			}

			PlayerIndex playerIndex;
			// Pads are scanned in order and every branch breaks, so at most one action runs per
			// call, taken from the first pad with recognized input, and earlier branches win (A
			// before X before Y, and so on).
			foreach (AsPad p in input)
			{
				playerIndex = p.index;

				// Action buttons test the trig mask, while cursor and course moves further down
				// test the repeat mask.
				if ((p.trig & AsPad.Button.A) != 0)
				{
					OnSelectEntry(selectedEntry, playerIndex);
					break;
				}
				else if ((p.trig & AsPad.Button.X) != 0)
				{
					OnSelectEntryX(selectedEntry, playerIndex);
					break;
				}
				else if ((p.trig & AsPad.Button.Y) != 0)
				{
					OnSelectEntryY(selectedEntry, playerIndex);
					break;
				}
				else if ((p.trig & AsPad.Button.Select) != 0)
				{
					OnSelectEntrySelect(selectedEntry, playerIndex);
					break;
				}
				else if ((p.trig & AsPad.Button.Start) != 0)
				{
					OnSelectEntryStart(selectedEntry, playerIndex);
					break;
				}
				else if ((p.trig & AsPad.Button.B) != 0)
				{
					OnCancel(playerIndex);
					break;
				}
				else if ((p.repeat & AsPad.Button.Up) != 0)
				{
					// The cursor wraps at both ends; with the single entry this screen adds, Count
					// is 1, so Up and Down leave selectedEntry at 0 but still play the cursor
					// sound.
					selectedEntry--;
					if (selectedEntry < 0)
						selectedEntry = menuEntries.Count - 1;
					Program.game.SE_PlayCursor();
					break;
				}
				else if ((p.repeat & AsPad.Button.Down) != 0)
				{
					selectedEntry++;
					if (selectedEntry >= menuEntries.Count)
						selectedEntry = 0;
					Program.game.SE_PlayCursor();
					break;
				}
				else if (p.lsx <= -0.5f)
				{
					// The stick is a plain threshold at -0.5 or 0.5 with no repeat mask, so it
					// acts on every call while the stick stays past it.
					EntryLRepeatedPressed(this, playerIndex);
					break;
				}
				else if (p.lsx >= 0.5f)
				{
					EntryRRepeatedPressed(this, playerIndex);
					break;
				}
				else if ((p.repeat & AsPad.Button.CStickLeft) != 0)
				{
					// The C-stick changes course directly and plays the sound afterwards, while
					// the left stick goes through EntryLRepeatedPressed and EntryRRepeatedPressed,
					// which check the selected entry and play the sound first.
					CoursePrev();
					Program.game.SE_PlayCursor();
					break;
				}
				else if ((p.repeat & AsPad.Button.CStickRight) != 0)
				{
					CourseNext();
					Program.game.SE_PlayCursor();
					break;
				}
			}
		}


		/// <summary>
		/// 選択リスト X が選択された時のイベントハンドラ(ローカルランキング)
		/// </summary>
		private void MenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayOK();
			// The parent is fetched before either screen exits; ScreenManager is still used
			// afterwards to push the ranking screen.
			CourseSelectScreen parentScreen = GetParentScreen();
			this.ExitScreen();	//このスクリーンを終了
			parentScreen.ExitScreen();	//一つ前のスクリーンを終了
			// Passes -1 as the player's rank, the same value the online handler uses when the
			// gamertag is not in the list.
			this.ScreenManager.AddScreen(new RankingScreen(string.Format(Strings.Ranking_LocalRankingTitle, Program.game.editCourseDataAll[courseIndex].name), Program.game.editCourseDataAll[courseIndex].localRanking, -1), e.PlayerIndex);
		}

		/// <summary>
		/// 選択リスト Y が選択された時のイベントハンドラ(オンラインランキング)
		/// </summary>
		private void MenuEntrySelectedY(object sender, PlayerIndexEventArgs e)
		{
			// Needs the p2pShare setting, then a Live sign-in with online-session privilege; if
			// either check fails, an NG sound and a message box appear and this screen stays open.
			if (Program.game.systemData.p2pShare)
			{
				if (Program.game.currentGamer.IsSignedInToLive && Program.game.currentGamer.Privileges.AllowOnlineSessions)
				{
					Program.game.SE_PlayOK();
					CourseSelectScreen parentScreen = GetParentScreen();
					this.ExitScreen();	//このスクリーンを終了
					parentScreen.ExitScreen();	//一つ前のスクリーンを終了
					// Sharing updates are stopped before the ranking screen opens, and this
					// handler does not restart them.
					Program.game.StopP2PSharingUpdate();//オンラインランカー更新を止める、コースデータのサイズを小さくする
					// Linear search for the current gamertag; myRank becomes the zero-based
					// position of the first match, for example 2 for the third name, or stays -1
					// if the name is absent.
					int myRank = -1;
					for (int i = 0; i < Program.game.editCourseDataAll[courseIndex].onlineRanking.Count; i++)
					{
						if (Program.game.editCourseDataAll[courseIndex].onlineRanking[i].name == Program.game.currentGamer.Gamertag)
						{
							myRank = i;
							break;
						}
					}
					this.ScreenManager.AddScreen(new RankingScreen(string.Format(Strings.Ranking_OnlineRankingTitle, Program.game.editCourseDataAll[courseIndex].name), Program.game.editCourseDataAll[courseIndex].onlineRanking, myRank), e.PlayerIndex);
				}
				else
				{
					Program.game.SE_PlayNG();
					MessageBoxOKScreen m = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
					this.ScreenManager.AddScreen(m, ControllingPlayer.Value);
				}
			}
			else
			{
				Program.game.SE_PlayNG();
				MessageBoxOKScreen m = new MessageBoxOKScreen(Strings.Common_P2PSharingDisableError);
				this.ScreenManager.AddScreen(m, e.PlayerIndex);
			}
		}

		/// <summary>
		/// 選択リスト Start が選択された時のイベントハンドラ(評価)
		/// </summary>
		private void MenuEntrySelectedStart(object sender, PlayerIndexEventArgs e)
		{
			if (Program.game.systemData.p2pShare)
			{
				Program.game.SE_PlayOK();
				Program.game.StopP2PSharingUpdate();//オンラインランカー更新を止める、コースデータのサイズを小さくする
				// textList labels line up with evaluationList values by position, so the box's
				// entries 0 to 5 mean +3, +2, +1, -1, -2, -3.
				MessageBoxSelectScreen mbs = new MessageBoxSelectScreen(textList);
				mbs.MenuEntries[0].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation0);
				mbs.MenuEntries[1].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation1);
				mbs.MenuEntries[2].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation2);
				mbs.MenuEntries[3].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation3);
				mbs.MenuEntries[4].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation4);
				mbs.MenuEntries[5].Selected += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedEvaluation5);
				// Cancel restarts sharing updates, as every rating choice does, so both closing
				// paths wired here undo the stop above.
				mbs.Canceled += new EventHandler<PlayerIndexEventArgs>(MenuEntryCanceled);
				this.ScreenManager.AddScreen(mbs, e.PlayerIndex);
			}
			else
			{
				Program.game.SE_PlayNG();
				MessageBoxOKScreen m = new MessageBoxOKScreen(Strings.Common_P2PSharingDisableError);
				this.ScreenManager.AddScreen(m, e.PlayerIndex);
			}
		}

		/// <summary>
		/// 評価
		/// </summary>
		private void MenuEntrySelectedEvaluation0(object sender, PlayerIndexEventArgs e) { MenuEntrySelectedEvaluation(0); }
		private void MenuEntrySelectedEvaluation1(object sender, PlayerIndexEventArgs e) { MenuEntrySelectedEvaluation(1); }
		private void MenuEntrySelectedEvaluation2(object sender, PlayerIndexEventArgs e) { MenuEntrySelectedEvaluation(2); }
		private void MenuEntrySelectedEvaluation3(object sender, PlayerIndexEventArgs e) { MenuEntrySelectedEvaluation(3); }
		private void MenuEntrySelectedEvaluation4(object sender, PlayerIndexEventArgs e) { MenuEntrySelectedEvaluation(4); }
		private void MenuEntrySelectedEvaluation5(object sender, PlayerIndexEventArgs e) { MenuEntrySelectedEvaluation(5); }
		/// <summary>
		/// select indexes evaluationList; for example, select 3 gives -1. The course record is
		/// touched only when AddEvaluation returns true, but sharing updates restart either way.
		/// </summary>
		private void MenuEntrySelectedEvaluation(int select)
		{
			Program.game.SE_PlayOK();
			if (Program.game.AddEvaluation(Program.game.editCourseDataAll[courseIndex].evaluation, Program.game.currentGamer.Gamertag, evaluationList[select], EditCourseData.EditEvaluationMax))
			{
				// Reads the record into a local, stamps it, stores it back in the array slot, and
				// then queues the index in editCourseDataAllUpdateIndex.
				EditCourseData _editCourseData = Program.game.editCourseDataAll[courseIndex];//セッションで変更するために一度参照を外します
				// Stamped with local-time ticks from DateTime.Now.
				_editCourseData.lastUpdateTimeTick = DateTime.Now.Ticks;
				Program.game.editCourseDataAll[courseIndex] = _editCourseData;
				Program.game.editCourseDataAllUpdateIndex.Add(courseIndex);
			}
			Program.game.StartP2PSharingUpdate();//オンラインランカー更新する
		}
		private void MenuEntryCanceled(object sender, PlayerIndexEventArgs e)
		{
			Program.game.SE_PlayCancel();
			Program.game.StartP2PSharingUpdate();//オンラインランカー更新する
		}

		/// <summary>
		/// 選んだコースを返す
		/// </summary>
		/// <returns>選んだコース</returns>
		public override GameMain.GameDataList.CourseData GetCouse()
		{
			// Builds a fresh CourseData typed CourseListCreate and copies the name, data index,
			// creator and key from the stored record.
			GameMain.GameDataList.CourseData couse = new GameMain.GameDataList.CourseData();
			couse.name = Program.game.editCourseDataAll[courseIndex].name;
			couse.dataIndex = Program.game.editCourseDataAll[courseIndex].dataIndex;
			couse.creatorName = Program.game.editCourseDataAll[courseIndex].creatorName;
			couse.uniqueKey = Program.game.editCourseDataAll[courseIndex].uniqueKey;
			couse.type = Map.CourseType.CourseListCreate;
			// The floor array is new, so replacing slots in the returned floorList leaves the
			// stored course's array as it was.
			couse.floorList = new EditCourseData.Floor[Program.game.editCourseDataAll[courseIndex].floorList.Length];
			for (int i = 0; i < Program.game.editCourseDataAll[courseIndex].floorList.Length; i++)
			{
				couse.floorList[i] = Program.game.editCourseDataAll[courseIndex].floorList[i];
			}

			return couse;
		}


		/// <summary>
		/// 「はい」を選択した場合の処理
		/// </summary>
		/// <param name="playerIndex"></param>
		protected override void OnOK(PlayerIndex playerIndex)
		{
			GetParentScreen();

			//トライアルモードの場合
			if (Guide.IsTrialMode) //マーケット誘導
			{
				Program.game.SE_PlayNG();
				string message = Strings.ConfirmMarketplace;
				MessageBoxYesNoScreen yesnoMessageBox = new MessageBoxYesNoScreen(message, delegate(object sender, PlayerIndexEventArgs e)
				{
					// Any exception from ShowMarketplace is caught and shown as a privilege error
					// instead of propagating.
					try
					{
						Guide.ShowMarketplace(playerIndex);
					}
					catch//ライブアカウントが無い場合
					{
						Program.game.SE_PlayNG();
						MessageBoxOKScreen m = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
						this.ScreenManager.AddScreen(m, playerIndex);
					}
				});//ＯＫ選択
				this.ScreenManager.AddScreen(yesnoMessageBox, playerIndex);
			}
			else
			{
				base.OnOK(playerIndex);
			}
		}

		/// <summary>
		/// 「いいえ」選択した場合の処理
		/// ゲスト参加中は「いいえ」でマーケットプレイスに誘導
		/// </summary>
		/// <param name="playerIndex"></param>
		protected override void OnCancel(PlayerIndex playerIndex)
		{
			CourseSelectScreen parentScreen = GetParentScreen();

			// Backing out is replaced by the marketplace prompt only when trial mode and the
			// parent's joinScreen are both set; otherwise the base cancel runs.
			if ((Guide.IsTrialMode) && (parentScreen.joinScreen != null))
			{
				Program.game.SE_PlayNG();
				string message = Strings.ConfirmMarketplace;
				MessageBoxYesNoScreen yesnoMessageBox = new MessageBoxYesNoScreen(message, delegate(object sender, PlayerIndexEventArgs e)
				{
					try
					{
						Guide.ShowMarketplace(playerIndex);
					}
					catch//ライブアカウントが無い場合
					{
						Program.game.SE_PlayNG();
						MessageBoxOKScreen m = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
						this.ScreenManager.AddScreen(m, playerIndex);
					}
				});//ＯＫ選択
				this.ScreenManager.AddScreen(yesnoMessageBox, playerIndex);
			}
			else
			{
				base.OnCancel(playerIndex);
			}
		}


		/// <summary>
		/// コースの難易度を下げる
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void EntryLRepeatedPressed(object sender, PlayerIndex e)
		{
			// Acts only while the first entry is selected, which is always the case for this
			// single-entry screen.
			if (selectedEntry == 0)
			{
				Program.game.SE_PlayCursor();
				CoursePrev();
			}
		}

		/// <summary>
		/// コースの難易度を上げる
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void EntryRRepeatedPressed(object sender, PlayerIndex e)
		{
			if (selectedEntry == 0)
			{
				Program.game.SE_PlayCursor();
				CourseNext();
			}
		}

		#region Draw
		/// <summary>
		/// 描画
		/// </summary>
		/// <param name="gameTime">時間情報</param>
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			// Three label-and-value blocks are stacked from y 320 in 92-pixel steps (labels at
			// 320, 412 and 504), with each value drawn 38 pixels below its label.
			float y = 320;

			Program.game.spriteBatch.Begin();
			{
				//コースサイズ
				string text0 = Strings.Property_CourseLength;
				SpriteFont spriteFont0 = ScreenManager.FontMenu;
				// The origin is half the unscaled measured size, which centres the 1.5x-scaled
				// text on its location.
				Vector2 origin0 = ScreenManager.FontMenu.MeasureString(text0) / 2.0f;
				float scale0 = 1.5f;
				Vector2 textLocation0 = new Vector2(Program.game.viewport.Width / 2, y);
				Color textColor0 = Color.White * TransitionAlpha;

				// Four white copies offset by one pixel, with the orange-red text drawn over them,
				// give the label an outline.
				Program.game.spriteBatch.DrawString(spriteFont0, text0, new Vector2(textLocation0.X - 1, textLocation0.Y), textColor0, 0, origin0, scale0, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont0, text0, new Vector2(textLocation0.X + 1, textLocation0.Y), textColor0, 0, origin0, scale0, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont0, text0, new Vector2(textLocation0.X, textLocation0.Y - 1), textColor0, 0, origin0, scale0, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont0, text0, new Vector2(textLocation0.X, textLocation0.Y + 1), textColor0, 0, origin0, scale0, SpriteEffects.None, 0);

				Program.game.spriteBatch.DrawString(spriteFont0, text0, textLocation0, Color.OrangeRed * TransitionAlpha, 0, origin0, scale0, SpriteEffects.None, 0);

				SpriteFont spriteFont1 = ScreenManager.FontMenu;
				Vector2 origin1 = ScreenManager.FontMenu.MeasureString(totalSizeText) / 2.0f;
				float scale1 = 1.0f;
				Vector2 textLocation1 = new Vector2(Program.game.viewport.Width / 2, y + 38);
				Program.game.spriteBatch.DrawString(spriteFont1, totalSizeText, textLocation1, Color.WhiteSmoke * TransitionAlpha, 0, origin1, scale1, SpriteEffects.None, 0);
				y += 92;


				//制作者
				string text1 = Strings.Property_Designer;
				SpriteFont spriteFont2 = ScreenManager.FontMenu;
				Vector2 origin2 = ScreenManager.FontMenu.MeasureString(text1) / 2.0f;
				float scale2 = 1.5f;
				Vector2 textLocation2 = new Vector2(Program.game.viewport.Width / 2, y);
				Color textColor2 = Color.White * TransitionAlpha;

				Program.game.spriteBatch.DrawString(spriteFont2, text1, new Vector2(textLocation2.X - 1, textLocation2.Y), textColor2, 0, origin2, scale2, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont2, text1, new Vector2(textLocation2.X + 1, textLocation2.Y), textColor2, 0, origin2, scale2, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont2, text1, new Vector2(textLocation2.X, textLocation2.Y - 1), textColor2, 0, origin2, scale2, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont2, text1, new Vector2(textLocation2.X, textLocation2.Y + 1), textColor2, 0, origin2, scale2, SpriteEffects.None, 0);

				Program.game.spriteBatch.DrawString(spriteFont2, text1, textLocation2, Color.OrangeRed * TransitionAlpha, 0, origin2, scale2, SpriteEffects.None, 0);

				// The creator value is skipped when the name is null or empty; the label is still
				// drawn and y still advances.
				if (!string.IsNullOrEmpty(Program.game.editCourseDataAll[courseIndex].creatorName))
				{
					SpriteFont spriteFont3 = ScreenManager.FontMenu;
					Vector2 origin3 = ScreenManager.FontMenu.MeasureString(Program.game.editCourseDataAll[courseIndex].creatorName) / 2.0f;
					float scale3 = 1.0f;
					Vector2 textLocation3 = new Vector2(Program.game.viewport.Width / 2, y + 38);
					Program.game.spriteBatch.DrawString(spriteFont3, Program.game.editCourseDataAll[courseIndex].creatorName, textLocation3, Color.WhiteSmoke * TransitionAlpha, 0, origin3, scale3, SpriteEffects.None, 0);
				}
				y += 92;


				//評価
				string text2 = Strings.Property_Evaluation;
				SpriteFont spriteFont4 = ScreenManager.FontMenu;
				Vector2 origin4 = ScreenManager.FontMenu.MeasureString(text2) / 2.0f;
				float scale4 = 1.5f;
				Vector2 textLocation4 = new Vector2(Program.game.viewport.Width / 2, y);
				Color textColor4 = Color.White * TransitionAlpha;

				Program.game.spriteBatch.DrawString(spriteFont4, text2, new Vector2(textLocation4.X - 1, textLocation4.Y), textColor4, 0, origin4, scale4, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont4, text2, new Vector2(textLocation4.X + 1, textLocation4.Y), textColor4, 0, origin4, scale4, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont4, text2, new Vector2(textLocation4.X, textLocation4.Y - 1), textColor4, 0, origin4, scale4, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(spriteFont4, text2, new Vector2(textLocation4.X, textLocation4.Y + 1), textColor4, 0, origin4, scale4, SpriteEffects.None, 0);

				Program.game.spriteBatch.DrawString(spriteFont4, text2, textLocation4, Color.OrangeRed * TransitionAlpha, 0, origin4, scale4, SpriteEffects.None, 0);

				SpriteFont spriteFont5 = ScreenManager.FontMenu;
				// The evaluation total text comes from the course record itself and is measured
				// each frame, so it stays centred as the text changes.
				string evaluationString = Program.game.editCourseDataAll[courseIndex].GetEvaluationTotalString();
				Vector2 origin5 = ScreenManager.FontMenu.MeasureString(evaluationString) / 2.0f;
				float scale5 = 1.0f;
				Vector2 textLocation5 = new Vector2(Program.game.viewport.Width / 2, y + 38);
				Program.game.spriteBatch.DrawString(spriteFont5, evaluationString, textLocation5, Color.WhiteSmoke * TransitionAlpha, 0, origin5, scale5, SpriteEffects.None, 0);
			}
			Program.game.spriteBatch.End();
		}
		#endregion


		/// <summary>
		/// Labels for the rating box, in the same order as evaluationList; the handlers attached in
		/// MenuEntrySelectedStart expect six items.
		/// </summary>
		private static string[] textList = new string[]{
				"+3", 
				"+2", 
				"+1", 
				"-1", 
				"-2", 
				"-3", 
				};

		/// <summary>
		/// Score values passed to AddEvaluation, one for each textList label at the same index.
		/// </summary>
		private static int[] evaluationList = new int[]{
				3, 
				2, 
				1, 
				-1, 
				-2, 
				-3, 
				};
	}
}
