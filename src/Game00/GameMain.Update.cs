#region Using Statements
using System;
#if NETFX_CORE
#else
#endif
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using AsLib;
using DorvaBex.Main;
using DorvaBex.Main.Localization;
#endregion

namespace Main.Game00
{
    public partial class GameMain : GameplayScreen
    {
        public void RetryGame()
        {
            // 最初からやり直し
            {
                // ステート
                this.state = STATE.Init;
                this.stateTime = TimeSpan.Zero;

                // カメラ
                this.camera = new Camera(this);

                // ライト
                for (int i = 0; i < PointLightMax; i++)
                {
                    this.pointLightList[i].enable = false;
                }

                // パーティクル
                foreach (var particle in this.listParticle)
                {
                    particle.ClearParticle();
                }

                // マップ
                this.map.FloorListDataRefresh();
                for (int i = 0; i < this.map.goalPointState.index.Length; i++)
                {
                    this.map.goalPointState.index[i] = null;
                }
                for (int i = 0; i < this.map.checkPointState.Length; i++)
                {
                    Array.Clear(this.map.checkPointState[i].index, 0, this.map.checkPointState[i].index.Length);
                }

                // キャラ
                for (int i = 0; i < this.character.Length; i++)
                {
                    // キャラの位置
                    var position = Vector3.Zero;
                    switch (Program.game.runData.runMode)
                    {
                        case RunData.RunMode.HowToPlay:
                            if (i == 0)
                            {
                                position = new Vector3(638, 0, 40);
                            }
                            else
                            {
                                position = new Vector3(10, 0, 40);
                            }
                            break;

                        default:
                            switch (Program.game.runData.gameMode)
                            {
                                case RunData.GameMode.ScoreAttack:          // 競争モード
                                    position = new Vector3(310, 0, 20 * (this.character.Length - 1 - i) + 10);
                                    break;
                                default:    // 競作モード・摂取モード・箱摂取モード
                                    position = new Vector3(310, 0, 40);
                                    break;
                            }
                            break;
                    }
                    this.character[i].RetryGame(position);
                }

                // 経過時間
                this.screenTimeTotal = this.screenTimeTotalBefore = TimeSpan.Zero;
                this.gameTimeTotal = this.gameTimeTotalBefore = TimeSpan.Zero;
                this.gameTimeTotalGhost = TimeSpan.Zero;
                this.ghostReplayData.Clear();
                this.ghostReplaySaved = TimeSpan.Zero;
            }
        }

        public bool IsActiveGame
        {
            get
            {
                // HowToPlay時は、他のスクリーンが開いていてもゲームを動かし続ける
                if (Program.game.runData.runMode == RunData.RunMode.HowToPlay)
                {
                    return true;
                }

                // 他のスクリーンが開いていないときはアクティブ
                // ネットワークセッションが終了していないときも動かす
                return IsActive || (networkSession != null &&
                                    !networkSession.IsDisposed &&
                                    !IsExiting);
            }
        }
        public override void HandleInput(AsPad[] input)
        {
            PlayerIndex playerIndex;
            var cameraScrollMoveRetry = false;


            // Look up inputs for the active player profile.
            foreach (var asPad in input)
            {
                playerIndex = asPad.index;
                var inputLoopEnd = false;

                switch (Program.game.runData.runMode)
                {
                    case RunData.RunMode.Game:
                        if ((asPad.trig & AsPad.Key.Start) != 0 || asPad.IsDisconnected || Guide.IsVisible)
                        {
                            Program.game.SE_PlayOK();
                            // 一時停止画面
                            ScreenManager.AddScreen(new PauseMenuScreen(this.networkSession), playerIndex);
                            inputLoopEnd = true;
                        }
                        break;

                    case RunData.RunMode.Edit:

                        playerIndex = asPad.index;
                        switch (this.editMode)
                        {
                            // エディットモード
                            case EditMode.Floor:
                                if ((asPad.trig & AsPad.Key.Start) != 0 || asPad.IsDisconnected || Guide.IsVisible)
                                {
                                    Program.game.SE_PlayOK();
                                    // 編集中の一時停止画面
                                    ScreenManager.AddScreen(new EditPauseMenu(this), playerIndex);
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.trig & AsPad.Key.Select) != 0) // 情報表示
                                {
                                    Program.game.SE_PlayOK();
                                    this.editEditInfoDisp = !this.editEditInfoDisp;
                                }
                                else
                                if ((asPad.repeat & AsPad.Key.A) != 0) // 挿入
                                {
                                    this.editRun = EditRun.Insert;
                                    this.editFloorIndex = this.editFloorInsertCursor;
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.trig & AsPad.Key.B) != 0) // コピー
                                {
                                    if (this.editFloorEditStartCursor >= 0 && 
                                        this.editFloorEditEndCursor >= 0 && 
                                        this.editFloorEditStartCursor < this.editFloorEditEndCursor)
                                    {
                                        Program.game.SE_PlayOK();

                                        MessageBoxSelectScreen mb;
                                        if (this.editFloorEditCopyList == null)
                                        {
                                            var menuEntries = new string[] { Strings.CourseEdit_Cut, Strings.CourseEdit_Copy, Strings.CourseEdit_Delete };
                                            mb = new MessageBoxSelectScreen(menuEntries);
                                            mb.MenuEntries[0].Selected += this.EditCutMenuEntrySelected;
                                            mb.MenuEntries[1].Selected += this.EditCopyMenuEntrySelected;
                                            mb.MenuEntries[2].Selected += this.EditDeleteMenuEntrySelected;
                                        }
                                        else
                                        {
                                            var menuEntries = new string[] { Strings.CourseEdit_Cut, Strings.CourseEdit_Copy, Strings.CourseEdit_Paste, Strings.CourseEdit_Delete };
                                            mb = new MessageBoxSelectScreen(menuEntries);
                                            mb.MenuEntries[0].Selected += this.EditCutMenuEntrySelected;
                                            mb.MenuEntries[1].Selected += this.EditCopyMenuEntrySelected;
                                            mb.MenuEntries[2].Selected += this.EditPasteMenuEntrySelected;
                                            mb.MenuEntries[3].Selected += this.EditDeleteMenuEntrySelected;
                                        }

                                        // オーバーレイして追加
                                        ScreenManager.AddScreen(mb, playerIndex);
                                    }
                                    else
                                    {
                                        if (this.editFloorEditCopyList != null)
                                        {
                                            Program.game.SE_PlayOK();

                                            var menuEntries = new string[] { Strings.CourseEdit_Paste };
                                            var mb = new MessageBoxSelectScreen(menuEntries);
                                            mb.MenuEntries[0].Selected += this.EditPasteMenuEntrySelected;

                                            // オーバーレイして追加
                                            ScreenManager.AddScreen(mb, playerIndex);
                                        }
                                        else
                                        {
                                            Program.game.SE_PlayNG();
                                        }
                                    }
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.repeat & AsPad.Key.X) != 0) // 編集
                                {
                                    this.editRun = EditRun.Edit;
                                    this.editFloorIndex = this.editFloorInsertCursor;
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.repeat & AsPad.Key.Y) != 0) // 削除
                                {
                                    this.editRun = EditRun.Remove;
                                    this.editFloorIndex = this.editFloorInsertCursor;
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.trig & AsPad.Key.L1) != 0) // LBカーソル
                                {
                                    Program.game.SE_PlayCursor();

                                    if (this.editFloorEditStartCursor == this.editFloorInsertCursor)
                                    {
                                        // カーソルの解除
                                        this.editFloorEditStartCursor = -1;
                                    }
                                    else
                                    {
                                        // カーソルの設定
                                        this.editFloorEditStartCursor = this.editFloorInsertCursor;
                                    }
                                }
                                else
                                if ((asPad.trig & AsPad.Key.R1) != 0) // RBカーソル
                                {
                                    Program.game.SE_PlayCursor();

                                    if (this.editFloorEditEndCursor == this.editFloorInsertCursor)
                                    {
                                        // カーソルの解除
                                        this.editFloorEditEndCursor = -1;
                                    }
                                    else
                                    {
                                        // カーソルの設定
                                        this.editFloorEditEndCursor = this.editFloorInsertCursor;
                                    }
                                }
                                else
                                if ((asPad.repeat & AsPad.Key.Left) != 0) // カーソル左スクロール
                                {
                                    Program.game.SE_PlayCursor();
                                    if ((--this.editFloorListCursor) < 0)
                                    {
                                        this.editFloorListCursor = (int)Map.FloorEditMax - 1;
                                    }
                                    this.editFloorCursorScrollMove = -1;
                                    this.editFloorCursorScrollTime = TimeSpan.Zero;
                                    this.editFloorCursorActiveTime = 0f;
                                    this.editFloorCursorScrollPower = 0f;
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.repeat & AsPad.Key.Right) != 0) // カーソル右スクロール
                                {
                                    Program.game.SE_PlayCursor();
                                    if ((++this.editFloorListCursor) >= (int)Map.FloorEditMax)
                                    {
                                        this.editFloorListCursor = 0;
                                    }
                                    this.editFloorCursorScrollMove = 1;
                                    this.editFloorCursorScrollTime = TimeSpan.Zero;
                                    this.editFloorCursorActiveTime = 0f;
                                    this.editFloorCursorScrollPower = 0f;
                                    inputLoopEnd = true;
                                }
                                else
                                if (Math.Abs(asPad.lsx) > 0)    // 左アナログスティックでスクロール
                                {
                                    this.editFloorCursorScrollPower += Math.Abs(asPad.lsx / 3);
                                    if (this.editFloorCursorScrollPower >= 1)
                                    {
                                        Program.game.SE_PlayCursor();
                                        if (asPad.lsx < 0)
                                        {
                                            if ((--this.editFloorListCursor) < 0)
                                            {
                                                this.editFloorListCursor = (int)Map.FloorEditMax - 1;
                                            }
                                            this.editFloorCursorScrollMove = -1;
                                            this.editFloorCursorScrollTime = TimeSpan.Zero;
                                            this.editFloorCursorActiveTime = 0f;
                                            this.editFloorCursorScrollPower -= 1f;
                                        }
                                        else
                                        if (asPad.lsx > 0)
                                        {
                                            if ((++this.editFloorListCursor) >= (int)Map.FloorEditMax)
                                            {
                                                this.editFloorListCursor = 0;
                                            }
                                            this.editFloorCursorScrollMove = 1;
                                            this.editFloorCursorScrollTime = TimeSpan.Zero;
                                            this.editFloorCursorActiveTime = 0f;
                                            this.editFloorCursorScrollPower -= 1f;
                                        }
                                    }
                                }
                                else
                                if (asPad.lt > 0 || asPad.rt > 0) // スクロール
                                {
                                    if(++this.editFloorScrollPressCount > 60*3)
                                    {
                                        this.camera.scrollPos.X -= asPad.lt * 100;
                                        this.camera.scrollPos.X += asPad.rt * 100;
                                    }
                                    else
                                    {
                                        this.camera.scrollPos.X -= asPad.lt * 20;
                                        this.camera.scrollPos.X += asPad.rt * 20;
                                    }
                                    this.camera.EditCameraScrollUpdate();
                                    this.map.drawFrontArea.Reset();
                                    this.map.drawBackArea.Reset();
                                    if (asPad.lt >= 1 || asPad.rt >= 1)
                                    {
                                        cameraScrollMoveRetry = true;
                                    }
                                }
                                break;

                            // フロア編集
                            case EditMode.Edit:
                            case EditMode.AddEdit:
                                if ((asPad.trig & AsPad.Key.Start) != 0)
                                {
                                    Program.game.SE_PlayNG();
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.trig & AsPad.Key.Select) != 0) // 情報表示
                                {
                                    Program.game.SE_PlayOK();
                                    this.editEditInfoDisp = !this.editEditInfoDisp;
                                }
                                else
                                if ((asPad.repeat & AsPad.Key.A) != 0)
                                {
                                    Program.game.SE_PlayOK();

                                    // 追加編集
                                    if (this.editMode == EditMode.AddEdit)
                                    {
                                        // カメラの位置をずらす
                                        this.camera.scrollPos.X += (Map.FloorSize[(int)this.map.floorList[this.editFloorIndex].type] * 20);
                                        this.camera.EditCameraScrollUpdate();
                                        // カーソルの位置をずらす
                                        this.editFloorInsertCursor++;
                                    }

                                    this.editMode = EditMode.Floor;
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.repeat & AsPad.Key.Y) != 0)
                                {
                                    Program.game.SE_PlayCancel();

                                    // 追加編集
                                    if (this.editMode == EditMode.AddEdit)
                                    {
                                        this.editRun = EditRun.Remove;
                                    }

                                    this.editMode = EditMode.Floor;
                                    this.map.floorList[this.editFloorIndex].editScaleY = this.editScaleYBackup;
                                    this.map.floorList[this.editFloorIndex].editBulgeSpeed = this.editBulgeSpeedBackup;
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.repeat & (AsPad.Key.Up | AsPad.Key.Down)) != 0)
                                {
                                    // フロアの高さを編集
                                    var previous = this.map.floorList[this.editFloorIndex].editScaleY;
                                    this.map.floorList[this.editFloorIndex].editScaleY = (float)(Math.Round( this.map.floorList[this.editFloorIndex].editScaleY * 10 ) /10);
                                    var add = 0f;
                                    if ((asPad.repeat & AsPad.Key.Down) != 0)
                                    {
                                        add = -0.1f;
                                    }
                                    if ((asPad.repeat & AsPad.Key.Up) != 0)
                                    {
                                        add = 0.1f;
                                    }
                                    this.map.floorList[this.editFloorIndex].editScaleY += add;
                                    this.map.floorList[this.editFloorIndex].editScaleY = MathHelper.Clamp(this.map.floorList[this.editFloorIndex].editScaleY, 0.5f, 2.0f);
                                    var chk = false;
                                    foreach (var at in this.map.ScaleYEnableFloor)
                                    {
                                        if (this.map.floorList[this.editFloorIndex].type == at)
                                        {
                                            chk = true;
                                            break;
                                        }
                                    }
                                    if (!chk)
                                    {
                                        this.map.floorList[this.editFloorIndex].editScaleY = 1.0f;
                                    }
                                    if (previous != this.map.floorList[this.editFloorIndex].editScaleY)
                                    {
                                        Program.game.SE_PlayCursor();
                                    }
                                    else
                                    {
                                        Program.game.SE_PlayNG();
                                    }
                                    inputLoopEnd = true;
                                }
                                else
                                if ((asPad.repeat & (AsPad.Key.Left | AsPad.Key.Right)) != 0)
                                {
                                    var previous = this.map.floorList[this.editFloorIndex].editBulgeSpeed;
                                    this.map.floorList[this.editFloorIndex].editBulgeSpeed = (float)(Math.Round(this.map.floorList[this.editFloorIndex].editBulgeSpeed * 10) / 10);
                                    var add = 0f;
                                    if ((asPad.repeat & AsPad.Key.Left) != 0)
                                    {
                                        add = -0.1f;
                                    }
                                    if ((asPad.repeat & AsPad.Key.Right) != 0)
                                    {
                                        add = 0.1f;
                                    }
                                    if (add < 0 && this.map.floorList[this.editFloorIndex].editBulgeSpeed == 0.3f)
                                    {
                                        this.map.floorList[this.editFloorIndex].editBulgeSpeed = 0.0f;
                                    }
                                    else if (add > 0 && this.map.floorList[this.editFloorIndex].editBulgeSpeed == 0.0f)
                                    {
                                        this.map.floorList[this.editFloorIndex].editBulgeSpeed = 0.3f;
                                    }
                                    else
                                    {
                                        this.map.floorList[this.editFloorIndex].editBulgeSpeed += add;
                                        this.map.floorList[this.editFloorIndex].editBulgeSpeed = MathHelper.Clamp(this.map.floorList[this.editFloorIndex].editBulgeSpeed, 0.3f, 10.0f);
                                    }
                                    var chk = false;
                                    foreach (var at in this.map.ScaleYEnableFloor)
                                    {
                                        if (this.map.floorList[this.editFloorIndex].type == at)
                                        {
                                            chk = true;
                                            break;
                                        }
                                    }
                                    if (!chk)
                                    {
                                        this.map.floorList[this.editFloorIndex].editBulgeSpeed = 0.0f;
                                    }
                                    if (previous != this.map.floorList[this.editFloorIndex].editBulgeSpeed)
                                    {
                                        Program.game.SE_PlayCursor();
                                    }
                                    else
                                    {
                                        Program.game.SE_PlayNG();
                                    }
                                    inputLoopEnd = true;
                                }
                                else
                                {
                                    if (Math.Abs(asPad.lsy) > 0)    // 左アナログスティックで細かい編集
                                    {
                                        var baseValue = asPad.lsy;
                                        this.map.floorList[this.editFloorIndex].editScaleY += (baseValue * 0.01f);
                                        this.map.floorList[this.editFloorIndex].editScaleY = MathHelper.Clamp(this.map.floorList[this.editFloorIndex].editScaleY, 0.5f, 2.0f);
                                        var chk = false;
                                        foreach (var at in this.map.ScaleYEnableFloor)
                                        {
                                            if (this.map.floorList[this.editFloorIndex].type == at)
                                            {
                                                chk = true;
                                                break;
                                            }
                                        }
                                        if (!chk)
                                        {
                                            this.map.floorList[this.editFloorIndex].editScaleY = 1.0f;
                                        }
                                    }
                                    if (Math.Abs(asPad.lsx) > 0)
                                    {
                                        var baseValue = asPad.lsx;
                                        if (baseValue < 0 && this.map.floorList[this.editFloorIndex].editBulgeSpeed == 0.3f)
                                        {
                                            this.map.floorList[this.editFloorIndex].editBulgeSpeed = 0.0f;
                                        }
                                        else if (baseValue > 0 && this.map.floorList[this.editFloorIndex].editBulgeSpeed == 0.0f)
                                        {
                                            this.map.floorList[this.editFloorIndex].editBulgeSpeed = 0.3f;
                                        }
                                        else
                                        {
                                            this.map.floorList[this.editFloorIndex].editBulgeSpeed += baseValue * 0.01f;
                                            this.map.floorList[this.editFloorIndex].editBulgeSpeed = MathHelper.Clamp(this.map.floorList[this.editFloorIndex].editBulgeSpeed, 0.3f, 10.0f);
                                        }
                                        var chk = false;
                                        foreach (var at in this.map.ScaleYEnableFloor)
                                        {
                                            if (this.map.floorList[this.editFloorIndex].type == at)
                                            {
                                                chk = true;
                                                break;
                                            }
                                        }
                                        if (!chk)
                                        {
                                            this.map.floorList[this.editFloorIndex].editBulgeSpeed = 0.0f;
                                        }
                                    }
                                }
                                break;
                        }
                        break;
                }

                // 入力処理を終了
                if (inputLoopEnd)
                {
                    break;
                }
            }
            if (!cameraScrollMoveRetry)
            {
                this.editFloorScrollPressCount = 0;
            }
        }
        private void EditCutMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            this.editRun = EditRun.Cut;
        }

        private void EditCopyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            this.editRun = EditRun.Copy;
        }
        private void EditPasteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (this.editFloorEditCopyList == null)
            {
                Program.game.SE_PlayNG();
                return;
            }

            Program.game.SE_PlayOK();
            this.editRun = EditRun.Paste;
        }

        private void EditDeleteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            this.editRun = EditRun.Delete;
        }



        //=============================================
        // ゲームの更新
        //=============================================
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // マップの更新
            this.map.Update(gameTime);

            // アクティブゲームかチェック
            if (this.IsActiveGame)
            {
                //==================================================
                // ロックされているかチェックして待機させる
                if (collisionMapThreadEnd4 != null)
                {
                    collisionMapThreadEnd4.WaitOne();
                }
                if (collisionMapThreadEnd5 != null)
                {
                    collisionMapThreadEnd5.WaitOne();
                }
                //==================================================
            }

            //==================================================
            // キャラクターの前の更新
            foreach (var c in this.character)
            {
                c.UpdateBefore(gameTime);
            }

            //==================================================
            // キャラクターの更新
            foreach (var c in this.character)
            {
                c.Update(gameTime);
            }

            //==================================================
            // キャラクターの終わりの更新
            foreach (var c in this.character)
            {
                c.UpdateEnd(gameTime);
            }

            if (this.IsActiveGame)
            {
                switch (this.state)
                {
                    case STATE.Init:
                        this.UpdateInit(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.Begin:
                        this.UpdateBegin(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.Ready:
                        this.UpdateReady(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.Run:
                        this.UpdateRun(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.Goal:
                        this.UpdateGoal(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.Result:
                        this.UpdateResult(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.ResultBoxtusyuto:
                        this.UpdateResultBoxtusyuto(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.ResultBoxtusyutoEnd:
                        this.UpdateResultBoxtusyutoEnd(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.ResultWinner:
                        this.UpdateResultWinner(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.ResultEnd:
                        this.UpdateResultEnd(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        break;

                    case STATE.Exit:
                        // 終了
                        break;
                }
                this.screenTimeTotalBefore = this.screenTimeTotal;
                this.screenTimeTotal += gameTime.ElapsedGameTime;
            }

            //==================================================
            // パーティクルの更新
            this.UpdateParticle(gameTime);

            //==================================================
            // ライトの更新
            this.UpdateLight(gameTime);

            //==================================================
            // エディットモードのフロア編集実行
            this.UpdateEditRun(gameTime);

            //==================================================
            // ゴーストの更新
            this.UpdateGhostReplay(gameTime);


            //==================================================
            // 他のゲームから送信されてくるデータを更新する
            if (this.networkSession != null && !this.networkSession.IsDisposed)
            {
                if (this.state < STATE.Result)
                {
                    switch (this.framesSinceLastSend)
                    {
                        case 0:
                            // データ送信
                            foreach (LocalNetworkGamer gamer in this.networkSession.LocalGamers)
                            {
                                UpdateLocalGamer(gamer, gameTime);
                            }
                            break;

                        case 1:
                            // コンピューターの更新
                            if (this.networkSession.IsHost)
                            {
                                foreach (LocalNetworkGamer gamer in this.networkSession.LocalGamers)
                                {
                                    UpdateLocalComGamer(gamer, gameTime);
                                }
                            }
                            break;
                    }
                }

                // 更新
                this.networkSession.Update();

                // フレーム更新
                if (++this.framesSinceLastSend >= FramesBetweenPackets)
                {
                    this.framesSinceLastSend = 0;
                }
            }


            //===================
            // これより後にゲームワールドを更新する
            //===================
            base.Update(gameTime, otherScreenHasFocus, false);
            if (this.networkSession != null && !this.networkSession.IsDisposed)
            {
                // ネットワークの受信
                foreach (LocalNetworkGamer gamer in this.networkSession.LocalGamers)
                {
                    this.ReadIncomingPackets(gamer, gameTime);
                }

                // ネットワーク更新回数
                this.updateCount++;
            }


            //==================================================
            // カメラの更新
            this.camera.Update(gameTime);

            // アクティブゲームかチェック
            if (this.IsActiveGame)
            {
                // スレッド更新
                if (threadCharacter4 != null)
                {
                    threadGameTime4 = gameTime;
                    collisionMapThreadStart4.Set();
                }
                if (threadCharacter5 != null)
                {
                    threadGameTime5 = gameTime;
                    collisionMapThreadStart5.Set();
                }
            }

            //===================
            // ロビーに戻ったかチェック
            //===================
            if (this.networkSession != null && !this.IsExiting &&
                this.networkSession.SessionState == NetworkSessionState.Lobby)
            {
                // スクリーンの遷移時間をなくす
                foreach (var screen in ScreenManager.GetScreens())
                {
                    screen.TransitionOffTime = TimeSpan.Zero;
                }

                // フェードアウトフィルター
                var fadeout = new FadeoutFilterScreen();
                fadeout.Exit += (a, b) =>
                {
                    switch (Program.game.runData.gameMode)
                    {
                        case RunData.GameMode.ScoreAttack:  // 競争モード
                            LoadingScreen.Load(this.ScreenManager, false, null, null
                                , new BackgroundScreen()
                                , new JoinPlayerScreen(this.networkSession)
                                );
                            break;
                        default:    // 競作モード・摂取モード・箱摂取モード
                            throw new SystemException();
                    }
                };
                ScreenManager.AddScreen(fadeout, null);

                // ネットワークセッションBEGINを防ぐ
                this.IsExiting = true;
            }
        }

        //=============================================
        // 初期化
        //=============================================
        private void UpdateInit(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // パーティクルの被写界深度
            foreach (var particle in this.listParticle)
            {
                particle.effectFocalPlane.SetValue(this.bloom.FocalPlane);
                particle.effectHyperFocalDistance.SetValue(this.bloom.HyperFocalDistance);
            }
            this.smokeParticle.effectFocalPlane.SetValue(0f);
            this.smokeParticle.effectHyperFocalDistance.SetValue(0f);
            this.landingParticle.effectFocalPlane.SetValue(0f);
            this.landingParticle.effectHyperFocalDistance.SetValue(0f);
            this.hitParticle.effectFocalPlane.SetValue(0f);
            this.hitParticle.effectHyperFocalDistance.SetValue(0f);
            this.attackParticle.effectFocalPlane.SetValue(0f);
            this.attackParticle.effectHyperFocalDistance.SetValue(0f);

            // エディットモードのコースデータ作成
            if (Program.game.runData.runMode == RunData.RunMode.Edit)
            {
                this.map.CreateCourseEditDate();
            }

            this.state = STATE.Begin;
        }

        //=============================================
        // 開始
        //=============================================
        private void UpdateBegin(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.stateTime += gameTime.ElapsedGameTime;
            if (this.stateTime.TotalSeconds >= 1)
            {
                this.state = STATE.Ready;
                this.stateTime = TimeSpan.FromSeconds(0);
                Program.game.SE_Play("se_countdownready");
            }
        }

        //=============================================
        // レディ
        //=============================================
        private void UpdateReady(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.stateTime += gameTime.ElapsedGameTime;
            if (this.stateTime.TotalSeconds >= 1.75)
            {
                this.state = STATE.Run;
                this.stateTime = TimeSpan.FromSeconds(0);
                Program.game.SE_Play("se_countdowngo");

                // 経過時間
                this.gameTimeTotal = this.gameTimeTotalBefore = TimeSpan.Zero;
                this.gameTimeTotalGhost = TimeSpan.Zero;
            }
        }
    }
}
