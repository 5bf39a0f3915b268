/*
 * Runs three per-frame steps of a race screen: the running phase (including a scripted how-to-play
 * tutorial), the wait after the goal, and the short result pause. In tutorial mode, UpdateRun acts
 * as a state machine on howToPlayState: on a frame when this screen is active and no other screen
 * has focus, it opens the next message box as a new screen, advances the state, puts the
 * characters back at fixed spots, refreshes the floor list, resets the camera and, from the slope
 * step on, swaps in tutorial floors. While a message box holds focus, the player's input is copied
 * into it instead. UpdateGoal waits until every character has finished, holds for three seconds
 * (and, in a network session, for the result flag), then either opens a filter screen whose exit
 * handler builds the result scene or fades out and exits. UpdateResult moves on after two more
 * seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AsLib;
using System.Xml.Serialization;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    public partial class GameMain:GameplayScreen
    {
        // RUNモード
        private void UpdateRun(
            GameTime gameTime,
            bool otherScreenHasFocus,
            bool coveredByOtherScreen
            )
        {
            // プレイ用メッセージ表示
            if(Program.game.runData.runMode==RunData.RunMode.HowToPlay)
            {
                // The switch runs only on a frame when this screen is active and no other screen
                // has focus, and each case adds a message box screen. So the next step runs only
                // once focus has come back to this screen; until then the else branch forwards
                // input to the open box.
                if (IsActive && !otherScreenHasFocus)
                {
                    // Each case shows the message for the step after its own label and then
                    // increments howToPlayState. The sequence therefore depends on the enum
                    // members being declared in the same order as these cases, because ++ moves to
                    // the next underlying enum value.
                    switch (howToPlayState)
                    {
                        // 初期化
                        case GameMain.HowToPlayState.Init:
                            // The message box is kept in howToPlayMessageBox so that the else
                            // branch below can feed it the press and stick state on later frames.
                            howToPlayMessageBox = new HowToPlayDefault(Strings .HowToPlay_Game00_Message00_Run);
                            // Every box in the sequence gets the same vertical position, and its
                            // fade of the back buffer is turned off, presumably so the play field
                            // stays visible behind the text.
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            // Init only opens the first message. It moves no characters and
                            // changes no floors.
                            howToPlayState++;
                            break;
                        // はしる
                        case GameMain.HowToPlayState.Run:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message01_ZMove);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;
                            break;
                        // Zいどう
                        case GameMain.HowToPlayState.ZMove:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message02_UpMove);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;
                            // Only player 0's Z changes, to 40. X and Y keep their current values,
                            // so the player stays wherever the previous step left them.
                            character[0].SetPos(new Vector3(character[0].pos.X, character[0].pos.Y, 40.0f));
                            break;
                        // UPいどう
                        case GameMain.HowToPlayState.UpMove:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message03_Attack);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;
                            // Player 0's velocity is cleared before it is moved, so it does not
                            // carry its speed into the new position. The other characters'
                            // velocities are not touched in this step.
                            character[0].vec = Vector3.Zero;

                            // プレイヤーを配置しなおし
                            character[0].SetPos(new Vector3(638.0f, 0.0f, 40.0f));
                            // These fixed spots index characters 1 to 3 directly, so this step
                            // needs at least four entries in the character array; otherwise it
                            // throws IndexOutOfRangeException.
                            character[1].SetPos(new Vector3(668.0f, 0.0f, 40.0f));
                            character[2].SetPos(new Vector3(612.0f, 0.0f, 40.0f));
                            character[3].SetPos(new Vector3(638.0f, 0.0f, 16.0f));

                            // The floor list is refreshed and the camera reset after the
                            // characters move, so both are rebuilt for the new positions rather
                            // than the old ones.
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();
                            break;
                        // アタック
                        case GameMain.HowToPlayState.Attack:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message04_JumpAttack);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;
                            character[0].vec = Vector3.Zero;

                            // プレイヤーを配置しなおし
                            character[0].SetPos(new Vector3(638.0f, 100.0f, 40.0f));
                            character[1].SetPos(new Vector3(658.0f, 0.0f, 40.0f));
                            // Characters from index 2 up to playerNum-1 are parked at X 10, out of
                            // the way. If playerNum is 2 or less, the loop does nothing.
                            for (int i = 2; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(10.0f, 0.0f, 40.0f));
                            }

                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();
                            break;
                        // ブーストアタック
                        case GameMain.HowToPlayState.JumpAttack:
                            howToPlayMessageBox = new HowToPlayBoost(Strings.HowToPlay_Game00_Message05_Boost);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;
                            character[0].vec = Vector3.Zero;

                            // プレイヤーを配置しなおし
                            character[0].SetPos(new Vector3(638.0f, 100.0f, 40.0f));
                            // Here every character except player 0 is parked at X 10, leaving
                            // player 0 alone in the air at Y 100.
                            for (int i = 1; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(10.0f, 0.0f, 40.0f));
                            }

                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();
                            break;
                        // コースアウト
                        case GameMain.HowToPlayState.Boost:
                            howToPlayMessageBox = new HowToPlayBoost(Strings.HowToPlay_Game00_Message06_CourseOut);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;
                            character[0].vec = Vector3.Zero;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                // Characters are spread along Z by 20*(character.Length-1-i)+10.
                                // For four characters: i=0 gives 70, i=1 gives 50, i=2 gives 30
                                // and i=3 gives 10, all at X 638. The loop runs up to playerNum,
                                // but the spacing uses character.Length.
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length-1-i) + 10.0f));
                                // In this and the later steps, every placed character's velocity
                                // is zeroed, not just player 0's.
                                character[i].vec = Vector3.Zero;
                            }

                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();
                            break;
                        // ななめ
                        case GameMain.HowToPlayState.CourseOut:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message07_Slope);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }

                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor01_20);
                            break;
                        // ちゅうきゅうとうはん
                        case GameMain.HowToPlayState.Slope:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message08_SpeedDown);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor02_04);
                            break;
                        // ちゅうきゅうとうはん
                        case GameMain.HowToPlayState.SpeedDown:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message09_DownFloor);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor03_00);
                            break;
                        // ダウンフロア
                        case GameMain.HowToPlayState.DownFloor:
                            howToPlayMessageBox = new HowToPlayBoost(Strings.HowToPlay_Game00_Message10_Boost);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor04_00);
                            // From this step on, the entry at index 13 is also replaced, so the
                            // tutorial course has two special floors: one at HowToPlayReplaseFloor
                            // and one at 13.
                            map.ReplaseFloorList(13, Map.FloorType.Floor04_13);
                            break;
                        // ブーストフロア
                        case GameMain.HowToPlayState.BoostFloor:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message11_Jump);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor05_04);
                            map.ReplaseFloorList(13, Map.FloorType.Floor05_05);
                            break;
                        // ジャンプ
                        case GameMain.HowToPlayState.Jump:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message12_Scroll);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor06_00);
                            map.ReplaseFloorList(13, Map.FloorType.Floor06_01);
                            break;
                        // スクロール
                        case GameMain.HowToPlayState.Scrool:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message13_CheckPoint);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor00_00);
                            map.ReplaseFloorList(13, Map.FloorType.Floor91_00);
                            break;
                        // チェックポイント
                        case GameMain.HowToPlayState.CheckPoint:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message14_Goal);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor92_00);
                            map.ReplaseFloorList(13, Map.FloorType.Floor00_00);
                            break;
                        // ゴール
                        case GameMain.HowToPlayState.Goal:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message15_Ghost);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                // Only player 0 is put at the usual start (X 638, Z 40). The
                                // others go to X 10 on the same Z spread as above, e.g. with four
                                // characters, i=1 gets Z 50.
                                if (i == 0)
                                {
                                    character[i].SetPos(new Vector3(638.0f, 0.0f, 40.0f));
                                }
                                else
                                {
                                    character[i].SetPos(new Vector3(10.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                }
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();

                            // 専用フロアと置き換え
                            map.ReplaseFloorList(HowToPlayReplaseFloor, Map.FloorType.Floor00_00);
                            map.ReplaseFloorList(13, Map.FloorType.Floor00_00);
                            break;
                        // ゴースト
                        case GameMain.HowToPlayState.Ghost:
                            howToPlayMessageBox = new HowToPlayDefault(Strings.HowToPlay_Game00_Message16_Hint);
                            howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
                            howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
                            ScreenManager.AddScreen(howToPlayMessageBox, Program.game.currentGamer.PlayerIndex);
                            howToPlayState++;

                            // プレイヤーを配置しなおし
                            for (int i = 0; i < playerNum; i++)
                            {
                                // This step resets positions and velocities like the others but
                                // replaces no floors, so whatever the refresh produced is what
                                // remains.
                                character[i].SetPos(new Vector3(638.0f, 0.0f, 20.0f * (character.Length - 1 - i) + 10.0f));
                                character[i].vec = Vector3.Zero;
                            }
                            map.FloorListDataRefresh();
                            camera.HowToPlayCameraReset();
                            break;
                        // ヒント
                        case GameMain.HowToPlayState.Hint:
                            // The last step does not increment the state. It loads the main menu
                            // over a new background screen, which ends the tutorial.
                            LoadingScreen.Load(
                               ScreenManager, false, null, null,
                               new BackgroundScreen(), new MainMenuScreen());
                            break;
                    }
                }
                else
                {
                    // みせるやつを更新
                    if (howToPlayMessageBox != null)
                    {
                        // While a message box has focus, this screen keeps passing its own press
                        // and left-stick values to the box, so the box sees the same input state
                        // this screen holds.
                        howToPlayMessageBox.howToPlayPress = howToPlayPress;
                        howToPlayMessageBox.howToPlayLStick = howToPlayLStick;
                    }
                }
            }

            // ゲームの経過時間更新
            gameTimeTotalBefore = gameTimeTotal;
            // The previous total is saved before the frame's elapsed time is added, so
            // gameTimeTotalBefore and gameTimeTotal bound this frame's interval. This runs in
            // every run mode, not only in the tutorial.
            gameTimeTotal += gameTime.ElapsedGameTime;

            // ゴーストの経過時間更新
            gameTimeTotalGhost+=gameTime.ElapsedGameTime;
        }

		// ゴール
		private void UpdateGoal(
            GameTime gameTime,
            bool otherScreenHasFocus,
            bool coveredByOtherScreen
            )
		{
            // プレイヤーが全員ゴールしたかどうか
            bool allgoal = true;
            // The scan stops at the first character that has not reached the goal. An empty
            // character array leaves allgoal true.
            foreach (Character chara in character)
            {
                if (chara.goalDone == false)
                {
                    allgoal = false;
                    break;
                }
            }
            if (allgoal)
            {
                // 次のステートに変移するフラグ
                bool nextStateFlag = false;
                // ネットワークプレイかつ、ゴールした瞬間
                if (networkSession != null)
                {
                    // stateTime is only increased further down, so on the first all-goal frame it
                    // is still zero (if it was zero on entry). Only the host sends results, and
                    // only on that frame.
                    if (networkSession.IsHost && stateTime == TimeSpan.Zero)
                    {
                        foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                        {
                            // Packet layout: one PacketType byte, then one Int16 for each
                            // character's point, in array order. Points outside the Int16 range
                            // are truncated by the cast.
                            packetWriter.Write((byte)PacketType.GameResultData);
                            for (int i = 0; i < character.Length; i++)
                            {
                                packetWriter.Write((Int16)(character[i].point));
                            }
                            // The result packet is built and sent once for each local gamer on the
                            // host, using the shared packetWriter and reliable delivery.
                            gamer.SendData(packetWriter, SendDataOptions.Reliable);
                        }
                    }

                    // In a network session, waiting three seconds is not enough on its own.
                    // networkResultFlag must also be set elsewhere before the state can advance,
                    // so a session without that flag stays here.
                    if (stateTime.TotalSeconds >= 3.0 && networkResultFlag)
                    {
                        nextStateFlag = true;
                    }
                }
                else if (stateTime.TotalSeconds >= 3.0)
                {
                    nextStateFlag = true;
                }
                // The time is added after the checks, so the zero test above and the three-second
                // tests both use the value from before this frame.
                stateTime += gameTime.ElapsedGameTime;
                if (nextStateFlag)
                {
                    // The state becomes End right away, and stateTime starts again from zero. The
                    // Result state is set later, in the filter's exit handler.
                    state = STATE.End;
                    stateTime = TimeSpan.FromSeconds(0.0);

                    // レース
                    if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                    {
                        FilterScreen filter = new FilterScreen();
                        // This handler runs when the filter screen exits, not now. Everything
                        // inside it (result state, winner choice, camera, poses, sorting, music)
                        // is deferred until then.
                        filter.Exit += delegate(object a, EventArgs b)
                        {
                            state = STATE.Result;
                            stateTime = TimeSpan.FromSeconds(0.0);

                            // プレイヤーデータのコピー
                            if (networkSession == null)
                            {
                                for (int i = 0; i < character.Length; i++)
                                {
                                    // Only characters with com false are read. Their current press
                                    // bits pick resultwinner: A gives 0, B 1, X 2, Y 3. The checks
                                    // run in that order, so a later button overrides an earlier
                                    // one; A with Y held gives 3. With no button pressed,
                                    // resultwinner keeps its old value.
                                    if (character[i].com == false)
                                    {
                                        if ((character[i].pad.press & AsGamer.BUTTON_A) != 0)
                                        {
                                            character[i].resultwinner = 0;
                                        }
                                        if ((character[i].pad.press & AsGamer.BUTTON_B) != 0)
                                        {
                                            character[i].resultwinner = 1;
                                        }
                                        if ((character[i].pad.press & AsGamer.BUTTON_X) != 0)
                                        {
                                            character[i].resultwinner = 2;
                                        }
                                        if ((character[i].pad.press & AsGamer.BUTTON_Y) != 0)
                                        {
                                            character[i].resultwinner = 3;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                                {
                                    // Each local gamer's Tag is cast to int and used as its index
                                    // into the character array, so Tag must hold a valid index.
                                    int id = (int)gamer.Tag;
                                    if ((character[id].pad.press & AsGamer.BUTTON_A) != 0)
                                    {
                                        character[id].resultwinner = 0;
                                    }
                                    if ((character[id].pad.press & AsGamer.BUTTON_B) != 0)
                                    {
                                        character[id].resultwinner = 1;
                                    }
                                    if ((character[id].pad.press & AsGamer.BUTTON_X) != 0)
                                    {
                                        character[id].resultwinner = 2;
                                    }
                                    if ((character[id].pad.press & AsGamer.BUTTON_Y) != 0)
                                    {
                                        character[id].resultwinner = 3;
                                    }

                                    // パケット送信
                                    foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
                                    {
                                        if (!remoteGamer.IsDisposed)
                                        {
                                            byte data = (byte)PacketType.ResultWinnerData;
                                            // The packet type and the character index share one
                                            // byte, with the index shifted into the upper four
                                            // bits; id 2 sets 0x20. This only keeps both intact if
                                            // the type fits in the low four bits and id is below
                                            // 16.
                                            data |= (byte)(id << 4);
                                            packetWriter.Write(data);
                                            // The winner choice follows as a second byte, so the
                                            // receiver reads the combined type/id byte first and
                                            // then this value.
                                            packetWriter.Write((byte)character[id].resultwinner);
                                            gamer.SendData(packetWriter, SendDataOptions.Reliable, remoteGamer);
                                        }
                                    }
                                }
                            }

                            // The camera is moved to a fixed result view near Y 1000, where the
                            // characters are placed below. The scroll values are cleared so no
                            // earlier scrolling offset remains.
                            camera.position = new Vector3(40.0f, 1100.0f, 400.0f);
                            camera.target = new Vector3(40.0f, 1020.0f, 0.0f);
                            camera.scrollPos = Vector3.Zero;
                            camera.scrollPosPrev = Vector3.Zero;
                            camera.nearPlaneDistance = 1.0f;
                            camera.farPlaneDistance = 10000.0f;
                            camera.fieldOfView = 0.2f;

                            for (int i = 0; i < character.Length;i++ )
                            {
                                // With several characters, they stand in a row at X 10+20*i (10,
                                // 30, 50, 70 for four). A single character is centred at X 40,
                                // under the camera's X.
                                if (character.Length > 1)
                                {
                                    character[i].posbef = new Vector3(10.0f + 20.0f * i, 1000.0f, 10.0f);
                                }
                                else
                                {
                                    character[i].posbef = new Vector3(40.0f , 1000.0f, 10.0f);
                                }

                                // pos is set equal to posbef, so the current and the stored
                                // earlier position match at the new spot.
                                character[i].pos = character[i].posbef;
                                character[i].rot.Y = 0;

                                // The model's position and rotation are copied from the character,
                                // since they were just changed directly.
                                character[i].model.pos = character[i].pos;
                                character[i].model.rot = character[i].rot;
                                // The scale is multiplied rather than assigned, so each run of
                                // this handler makes the model 10 percent smaller than it already
                                // was.
                                character[i].model.scale *= 0.9f;
                                character[i].model.StartClip("ResultStand");
                                // Motion-driven expressions are turned off, so the neutral face
                                // set below stays on while the result stand clip plays.
                                character[i].model.MotionExpressionEnable = false;

                                AvatarExpression expression=new AvatarExpression();
                                expression.LeftEye= AvatarEye.Neutral;
                                expression.LeftEyebrow= AvatarEyebrow.Neutral;
                                expression.RightEye = AvatarEye.Neutral;
                                expression.RightEyebrow = AvatarEyebrow.Neutral;
                                expression.Mouth = AvatarMouth.Neutral;
                                character[i].model.Expression = expression;
                            }

                            // The bloom preset is switched and the depth-of-field values are all
                            // set to zero for the result view.
                            bloom.ChangeSetting("WeakSoft");
                            bloom.SetDepthOfField(0.0f, 0.0f, 0.0f);

                            // ゲームポイントを元にキャラクターを並び替える
                            characterSort.Sort(CompareCharacterPoint);
                            // bgm再生
                            Program.game.BGM_Play("bgm_system");
                        };
                        ScreenManager.AddScreen(filter);
                    }

                    // タイムアタック
                    if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                    {
                        // Every current screen gets a transition-off time of zero before the
                        // fadeout is added, so when screens are removed they disappear at once
                        // instead of transitioning.
                        foreach (var screen in ScreenManager.GetScreens())
                        {
                            screen.TransitionOffTime = TimeSpan.Zero;
                        }
                        FadeoutFilterScreen fadeout = new FadeoutFilterScreen();
                        // The game is only exited when the fadeout screen raises Exit, once its
                        // fade is over.
                        fadeout.Exit += delegate(object a, EventArgs b)
                        {
                            ExitGame();
                        };
                        ScreenManager.AddScreen(fadeout);
                        // The state changes to Exit immediately, so this goal logic does not run
                        // again while the fadeout plays.
                        state = STATE.Exit;
                        stateTime = TimeSpan.FromSeconds(0.0);

                    }
                }
            }
            // ゴーストの経過時間更新
            gameTimeTotalGhost += gameTime.ElapsedGameTime;
        }

        // 結果
		private void UpdateResult(
            GameTime gameTime,
            bool otherScreenHasFocus,
            bool coveredByOtherScreen
            )
		{
            // The result state only counts time. After two seconds it moves to ResultBoxtusyuto
            // and restarts stateTime from zero for that state.
            stateTime += gameTime.ElapsedGameTime;
            if (stateTime.TotalSeconds >= 2.0)
            {
                state = STATE.ResultBoxtusyuto;
                stateTime = TimeSpan.FromSeconds(0.0);
            }
		}
    }
}
