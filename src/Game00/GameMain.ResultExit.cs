/*
 * Drives the end-of-race result sequence and the exit from a finished game. Per-frame handlers
 * move a state field through ResultBoxtusyuto, ResultBoxtusyutoEnd, ResultWinner, ResultEnd and
 * Exit, and each transition that passes to a timed state resets stateTime. Throughout,
 * characterSort entry 0 is treated as the winner. ResultEnd adds a fade-out screen whose Exit
 * event calls ExitGame. ExitGame stops audio and then, depending on network state and game mode,
 * may save data through auto-save screens before loading the join-player screen or the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using AsLib;
using DorvaBex.Main;
using DorvaBex.Main.Localization;


namespace Main.Game00
{
	public partial class GameMain : GameplayScreen
	{
		/// <summary>
		/// Counts a displayed score along characterSort over 3 seconds and pops each entry whose
		/// point the count passes. disp runs linearly from the last entry's point to entry 0's
		/// point. For example, with the last entry at 100 and entry 0 at 400, after 1.5 s rate is
		/// 0.5 and disp is 250, so every unpopped entry under 250 pops that frame.
		/// </summary>
		void UpdateResultBoxtusyuto(
			GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			stateTime += gameTime.ElapsedGameTime;
			float maxPoint = characterSort[characterSort.Count - 1].point;
			float minPoint = characterSort[0].point;
			float rate = MathHelper.Clamp((float)stateTime.TotalSeconds / 3f, 0, 1);
			float disp = MathHelper.Lerp(maxPoint, minPoint, rate);
			// True once disp reaches entry 0's point. When entry 0 holds the highest point, that
			// happens only at rate 1, after 3 seconds. If the last entry's point is not below
			// entry 0's, it holds at once.
			if (disp >= minPoint)
			{
				// Starting at 1 pops every remaining entry except the winner, giving each its
				// final point, the sink clip and an angry face.
				for (int i = 1; i < characterSort.Count; i++)
				{
					if (!characterSort[i].resultBoxtusyuto)
					{
						characterSort[i].PointDisp(characterSort[i].point);
						characterSort[i].resultBoxtusyuto = true;
						characterSort[i].model.StartClip("ResultBoxtusyuto", TimeSpan.FromSeconds(0.2));
						var expression = new AvatarExpression();
						expression.LeftEye = AvatarEye.Angry;
						expression.LeftEyebrow = AvatarEyebrow.Angry;
						expression.RightEye = AvatarEye.Angry;
						expression.RightEyebrow = AvatarEyebrow.Angry;
						expression.Mouth = AvatarMouth.Angry;
						characterSort[i].model.Expression = expression;
						// Entries not yet popped turn their eyes toward the one just popped:
						// LookLeft when its index is lower than theirs, LookRight otherwise. Entry
						// 0 is among them here, but its face is replaced below.
						for (int j = 0; j < characterSort.Count; j++)
						{
							if (!characterSort[j].resultBoxtusyuto)
							{
								var expression2 = new AvatarExpression();
								expression2.LeftEye = characterSort[i].index < characterSort[j].index ? AvatarEye.LookLeft : AvatarEye.LookRight;
								expression2.LeftEyebrow = AvatarEyebrow.Raised;
								expression2.RightEye = characterSort[i].index < characterSort[j].index ? AvatarEye.LookLeft : AvatarEye.LookRight;
								expression2.RightEyebrow = AvatarEyebrow.Raised;
								expression2.Mouth = AvatarMouth.Surprised;
								characterSort[j].model.Expression = expression2;
							}
						}

					}
				}
				// Entry 0 shows the truncated count, not its own point field.
				characterSort[0].PointDisp((int)disp);

				// １位はTheEnd顔
				var expression3 = new AvatarExpression();
				expression3.LeftEye = AvatarEye.Surprised;
				expression3.LeftEyebrow = AvatarEyebrow.Raised;
				expression3.RightEye = AvatarEye.Surprised;
				expression3.RightEyebrow = AvatarEyebrow.Raised;
				expression3.Mouth = AvatarMouth.Surprised;
				characterSort[0].model.Expression = expression3;
				// Resetting stateTime lets the next state time its 2 second wait from zero.
				state = STATE.ResultBoxtusyutoEnd;
				stateTime = TimeSpan.FromSeconds(0);
			}
			else
			{
				for (int i = 0; i < characterSort.Count; i++)
				{
					if (!characterSort[i].resultBoxtusyuto)
					{
						// Every unpopped entry, the winner included, shows the running count until
						// the count passes it.
						characterSort[i].PointDisp((int)disp);
						// The comparison is strict, so an entry whose point equals the truncated
						// count stays until the count moves past it.
						if (characterSort[i].point < (int)disp)
						{
							characterSort[i].PointDisp(characterSort[i].point);
							characterSort[i].resultBoxtusyuto = true;
							characterSort[i].model.StartClip("ResultBoxtusyuto", TimeSpan.FromSeconds(0.2));
							var expression = new AvatarExpression();
							expression.LeftEye = AvatarEye.Angry;
							expression.LeftEyebrow = AvatarEyebrow.Angry;
							expression.RightEye = AvatarEye.Angry;
							expression.RightEyebrow = AvatarEyebrow.Angry;
							expression.Mouth = AvatarMouth.Angry;
							characterSort[i].model.Expression = expression;
							for (int j = 0; j < characterSort.Count; j++)
							{
								if (!characterSort[j].resultBoxtusyuto)
								{
									var expression2 = new AvatarExpression();
									expression2.LeftEye = characterSort[i].index < characterSort[j].index ? AvatarEye.LookLeft : AvatarEye.LookRight;
									expression2.LeftEyebrow = AvatarEyebrow.Raised;
									expression2.RightEye = characterSort[i].index < characterSort[j].index ? AvatarEye.LookLeft : AvatarEye.LookRight;
									expression2.RightEyebrow = AvatarEyebrow.Raised;
									expression2.Mouth = AvatarMouth.Surprised;
									characterSort[j].model.Expression = expression2;
								}
							}
						}
					}
				}
			}

			// Popped entries sink 0.5 units per update call, measured from posbef.Y. Because the
			// counter is post-incremented, the first call leaves Y at posbef.Y and the tenth puts
			// it 4.5 below. The same loop runs in the next two states, so the entries keep
			// sinking.
			for (int i = 0; i < characterSort.Count; i++)
			{
				if (characterSort[i].resultBoxtusyuto)
				{
					characterSort[i].pos.Y = characterSort[i].posbef.Y - 0.5f * (characterSort[i].resultBoxtusyutoCount++);
					characterSort[i].model.pos = characterSort[i].pos;
				}
			}
		}


		/// <summary>
		/// Holds the popped scene for 2 seconds. It then sets the winner running on a looped
		/// RunFront clip with a happy face, plays the winner sound and moves to ResultWinner.
		/// </summary>
		void UpdateResultBoxtusyutoEnd(
			GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			stateTime += gameTime.ElapsedGameTime;
			if (stateTime.TotalSeconds >= 2)
			{
				characterSort[0].model.StartClip("RunFront", TimeSpan.FromSeconds(0.2));
				characterSort[0].model.LoopEnable = true;
				var expression = new AvatarExpression();
				expression.LeftEye = AvatarEye.Happy;
				expression.LeftEyebrow = AvatarEyebrow.Neutral;
				expression.RightEye = AvatarEye.Happy;
				expression.RightEyebrow = AvatarEyebrow.Neutral;
				expression.Mouth = AvatarMouth.Surprised;
				characterSort[0].model.Expression = expression;
				Program.game.SE_Play("se_winner");
				state = STATE.ResultWinner;
				stateTime = TimeSpan.FromSeconds(0);
			}
			for (int i = 0; i < characterSort.Count; i++)
			{
				if (characterSort[i].resultBoxtusyuto)
				{
					characterSort[i].pos.Y = characterSort[i].posbef.Y - 0.5f * (characterSort[i].resultBoxtusyutoCount++);
					characterSort[i].model.pos = characterSort[i].pos;
				}
			}
		}

		/// <summary>
		/// Walks the winner forward, swings the camera onto it, then plays its win clip. Unlike the
		/// other timed states it ignores stateTime; progress is tied to the winner's Z.
		/// </summary>
		void UpdateResultWinner(
			GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			if (characterSort[0].pos.Z >= 120)
			{
				// The clip name is ResultWinner followed by the entry's resultwinner value. Bloom,
				// clip and face are set only while CheckClip reports false for that name.
				if (!characterSort[0].model.CheckClip(string.Format("ResultWinner{0}", characterSort[0].resultwinner)))
				{
					bloom.ChangeSetting("Soft");
					characterSort[0].model.StartClip(string.Format("ResultWinner{0}", characterSort[0].resultwinner), TimeSpan.FromSeconds(0.2));
					characterSort[0].model.LoopEnable = false;
					var expression = new AvatarExpression();
					expression.LeftEye = AvatarEye.Laughing;
					expression.LeftEyebrow = AvatarEyebrow.Sad;
					expression.RightEye = AvatarEye.Laughing;
					expression.RightEyebrow = AvatarEyebrow.Sad;
					expression.Mouth = AvatarMouth.Happy;
					characterSort[0].model.Expression = expression;
				}
				// With LoopEnable off, EndMotion ends this state and hands over to ResultEnd.
				if (characterSort[0].model.EndMotion)
				{
					state = STATE.ResultEnd;
					stateTime = TimeSpan.FromSeconds(0);
				}
			}
			else
			{
				// X eases 10% of the remaining gap per frame toward 20 times the character count
				// halved, which is 40 for 4 characters, or toward 40 for a lone one. Starting from
				// 0 toward 40, X goes to 4, then 7.6.
				if (character.Length > 1)
				{
					characterSort[0].pos.X = MathHelper.Lerp(characterSort[0].pos.X, 20f * character.Length / 2f, 0.1f);
				}
				else
				{
					characterSort[0].pos.X = MathHelper.Lerp(characterSort[0].pos.X, 40f, 0.1f);
				}
				// Z steps 2 per frame and is clamped to 120, so starting from 0 the walk takes 60
				// frames before the branch above runs.
				characterSort[0].pos.Z += 2;
				if (characterSort[0].pos.Z >= 120)
				{
					characterSort[0].pos.Z = 120;
				}
				characterSort[0].model.pos = characterSort[0].pos;
				// Multiplied by the head bone's world matrix, this translation gives a point 0.1
				// below the head's origin along the bone's own Y axis. The camera target eases
				// toward that point.
				var viewMatrix = Matrix.CreateTranslation(0, -0.1f, 0);
				Matrix lookAt = new Matrix();
				characterSort[0].model.BoneWorldMatrix(AvatarBone.Head, ref lookAt);
				if (character.Length > 1)
				{
					// The camera eases toward the same X the winner heads for, at a fixed height
					// of 1030 and depth of 200.
					camera.position = Vector3.Lerp(camera.position, new Vector3(20f * character.Length / 2f, 1030, 200f), 0.1f);
				}
				else
				{
					camera.position = Vector3.Lerp(camera.position, new Vector3(40f, 1030, 200f), 0.1f);
				}
				camera.target = Vector3.Lerp(camera.target, (viewMatrix * lookAt).Translation, 0.1f);
				// Blur eases 10% per frame toward 4.
				blur = MathHelper.Lerp(blur, 4f, 0.1f);
			}

			for (int i = 0; i < characterSort.Count; i++)
			{
				if (characterSort[i].resultBoxtusyuto)
				{
					characterSort[i].pos.Y = characterSort[i].posbef.Y - 0.5f * (characterSort[i].resultBoxtusyutoCount++);
					characterSort[i].model.pos = characterSort[i].pos;
				}
			}
		}


		/// <summary>
		/// Hands the exit over to a fade-out screen and moves state to Exit.
		/// </summary>
		void UpdateResultEnd(
			GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// 画面遷移を高速化しない古い画面を先に抹消
			foreach (var scrn in ScreenManager.GetScreens())
			{
				scrn.TransitionOffTime = TimeSpan.Zero;
			}
			{
				var fadeout = new FadeoutFilterScreen();
				// ExitGame runs only when the fade-out raises Exit, after this handler has already
				// returned.
				fadeout.Exit += (a, b) =>
				{
					ExitGame();
				};
				ScreenManager.AddScreen(fadeout, null);
				state = STATE.Exit;
				stateTime = TimeSpan.FromSeconds(0);
			}
		}


		// フォーカスが来た時に呼ばれる
		protected override void Activating()
		{
			// Edit mode turns trigger-to-button mapping off for every pad and other modes turn it
			// on; the left-stick mapping is off in both cases.
			if (Program.game.runData.runMode == RunData.RunMode.Edit)
			{
				for (int i = 0; i < Program.game.pad.Length; i++)
				{
					// 左スティック
					Program.game.pad[i].LStick2TrigButton = false;
					Program.game.pad[i].Trigger2TrigButton = false;
				}
			}
			else
			{
				for (int i = 0; i < Program.game.pad.Length; i++)
				{
					// 左スティック
					Program.game.pad[i].LStick2TrigButton = false;
					Program.game.pad[i].Trigger2TrigButton = true;
				}
			}
		}


		/// <summary>
		/// Stops music and effects, then leaves by network state and game mode. Only the networked
		/// path reaches IsExiting. Offline modes return after handing off, and unsupported modes
		/// throw SystemException.
		/// </summary>
		private void ExitGame()
		{
			Program.game.BGM_Stop();
			Program.game.SE_StopAll(AudioStopOptions.AsAuthored);

			//インターネットゲーム
			if (networkSession != null)
			{
				// Only the host ends the network game, but every peer still goes on to the screens
				// below.
				if (networkSession.IsHost)
				{
					networkSession.EndGame();
				}

				if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
				{
					// With a connected storage device, system data is saved first and the next
					// screen loads from the save screen's callback. Without one, the next screen
					// loads at once.
					if ((Program.game.storageDevice != null) && Program.game.storageDevice.IsConnected)
					{
						LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, new GameScreen[] {
							new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (a,b) =>
							{
								// networkSession is read again when the callback runs, not when it
								// is built.
								if (networkSession != null)
								{	// インターネット
									LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
								}
								else
								{	// オフライン
									LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
								}
							}) });
					}
					else
					{
						if (networkSession != null)
						{	// インターネット
							LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
						}
						else
						{	// オフライン
							LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
						}
					}
				}
				else
				{
					// Within a network session, only score attack has an exit path here.
					throw new SystemException();
				}
			}
			else
			{
				// ゲームモードで取り扱いが異なります
				if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
				{
					ExitScoreAttackGame();
					return;
				}
				else if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
				{
					ExitTimeAttackGame();
					return;
				}
				else
				{
					throw new SystemException();
				}
			}

			IsExiting = true;
		}


		/// <summary>
		/// Clears the new flag on the matching edited course and saves that course before the
		/// common exit. A course matches only when name, dataIndex, creatorName and uniqueKey all
		/// agree, and the first match wins. Every path ends in ExitScoreAttackGameExitScreen,
		/// including no match, an already cleared flag and no storage.
		/// </summary>
		private void ExitScoreAttackGame()
		{
			if (gameDataList.course.type == Map.CourseType.CourseListCreate)
			{
				// 編集データを上書き保存（中断後のポイント記録保存の為）
				int index = -1;
				for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
				{
					if ((Program.game.editCourseDataAll[i].name == gameDataList.course.name)
						&&
						(Program.game.editCourseDataAll[i].dataIndex == gameDataList.course.dataIndex)
						&&
						(Program.game.editCourseDataAll[i].creatorName == gameDataList.course.creatorName)
						&&
						(Program.game.editCourseDataAll[i].uniqueKey == gameDataList.course.uniqueKey)
						)
					{
						index = i;
						break;
					}
				}
				if (index >= 0)
				{
					if (Program.game.editCourseDataAll[index].newFlag)
					{
						// The entry is read out, changed and written back into the list at the
						// same index.
						var data = Program.game.editCourseDataAll[index];
						data.newFlag = false;
						Program.game.editCourseDataAll[index] = data;

						if ((Program.game.storageDevice != null) && Program.game.storageDevice.IsConnected)
						{
							// The system-data save and screen change run in the course-save
							// screen's callback, so they come after the course save.
							LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, new GameScreen[] { new EditCourseDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, Program.game.editCourseDataAll[index], (a,b) =>
							{
								ExitScoreAttackGameExitScreen();
							})});
						}
						else
						{
							ExitScoreAttackGameExitScreen();
						}
					}
					else
					{
						ExitScoreAttackGameExitScreen();
					}
				}
				else
				{
					ExitScoreAttackGameExitScreen();
				}
			}
			else
			{
				ExitScoreAttackGameExitScreen();
			}
		}
		/// <summary>
		/// Saves system data when storage is connected, then loads the background screen plus
		/// either the join-player screen, for a live network session, or the main menu.
		/// </summary>
		void ExitScoreAttackGameExitScreen()
		{
			if ((Program.game.storageDevice != null) && Program.game.storageDevice.IsConnected)
			{
				LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, new GameScreen[] {
					new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (a,b) =>
					{
						if (networkSession != null)
						{	// インターネット
							LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
						}
						else
						{	// オフライン
							LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
						}
					}) });
			}
			else
			{
				if (networkSession != null)
				{	// インターネット
					LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new JoinPlayerScreen(networkSession) });
				}
				else
				{	// オフライン
					LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
				}
			}
		}

	}
}
