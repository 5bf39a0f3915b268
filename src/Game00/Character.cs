/*
 * Runs one racer. Each frame InputUpdate picks the input source: the local pad, ComInput's race or
 * tutorial scripts, or values received over the network. It always ends in HandleInput, which
 * turns the pad fields into velocity, boosts and attacks. Floor materials, attack hits, character
 * pushing, check points and the goal then change state, points and boost counts. In network play
 * only the machine where IsNetSelf is true makes those changes. It broadcasts each one as a
 * reliable packet whose first byte is the packet type ORed with the character index shifted left
 * four bits, and the Read…Packet methods replay them on the other machines.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;
using SkinnedModel;
using AsLib;
using Main;

namespace Main.Game00
{
	/// <summary>
	/// キャラクターデータクラス
	/// </summary>
	public class Character : CharacterBase
	{
	    //===========================================================
	    //メンバ変数定義
	    //===========================================================
	    
	    //===========================================================
		//◆パブリック
		//===========================================================
		//パッド
		public AsPad pad;
		//名前
		public string name;
		//得点
		public int point;
		//ダッシュ数
		public int boostNum;
		//ダッシュゲージ
		public float boostGage;
		/// <summary>
		/// Smoothed copy of boostGage, used only to draw the gauge in DrawOverlay. BoostGageCheck
		/// eases it toward boostGage on each call, so the bar slides instead of jumping.
		/// </summary>
		public float boostGageDisp;
		//キャラクター昇順
		public bool resultBoxtusyuto;
		/// <summary>
		/// resultBoxtusyuto is counted across all characters in PointDisp. Each character with it
		/// set lifts the results-screen score text by 50 pixels.
		/// </summary>
		public int resultBoxtusyutoCount;
		//プレイヤー番号
		public int resultwinner;
		
		//===========================================================
		//◆プライベート
		//===========================================================


		//前のダッシュ数
		private int boostNumPrev;
		//ダッシュ数の文字列
		private string boostNumString;
		//得点増減値
		private int pointAdd;
		//得点増減時間
		private TimeSpan pointAddTime;
		//得点増減終了時間
		private TimeSpan pointAddEndTime;
		//得点増減の文字列
		private string pointAddString;
		//得点増減オリジン
		private Vector2 pointAddOrigin;
		//得点増減2D描画座標
		private Vector2 pointDrawPos2D;
		//ダッシュ数変更アクション中の時間
		private TimeSpan boostAddTime;
		//ダッシュ数変更アクション終了時間
		private TimeSpan boostAddEndTime;
		//ネットゲーマー
	    public NetworkGamer gamer;

		//パッドのキー
		private const uint KeyUp = 64;
		/// <summary>
		/// Fixed bit masks tested against pad.press and pad.trig when pad.index is negative, as it
		/// is for pads built with PlayerIndex -1. Pads with a real index use the buttons from
		/// systemData.keyConfig instead. In HandleInput KeyUp runs, KeyC boosts and KeyEnter
		/// attacks.
		/// </summary>
		private const uint KeyC = 32;
		private const uint KeyEnter = 2048;
		private const uint KeyX = 16;

		//フロアの種類
		private const int FloorCheckPoint = 80;
		/// <summary>
		/// Floor type values compared with the integer of floorList[i].type. CheckPointCheck scores
		/// both kinds, and ComInputRun looks for the goal type among the drawn floors.
		/// </summary>
		private const int FloorGoal = 81;



	    //===========================================================
	    //メソッド
	    //===========================================================
	    //コンピューターアルゴリズム
	    //===========================================================
	    enum ComAlgorithm
	    {
	        /// <summary>
	        /// Computer difficulty. The constructor casts it straight from systemData.comAlgorithm,
	        /// so its numbering must match the stored setting. Easy, Normal and Hard change
	        /// steering, attack odds and boost odds, and Max matches none of those switch cases.
	        /// </summary>
	        Easy = 0,
	        Normal,
	        Hard,
	        Max,
	    }
	    /// <summary>
	    /// Read by every Com input helper. UpdateComAlgorithm may overwrite it from the race rank
	    /// when automatic difficulty is on.
	    /// </summary>
	    ComAlgorithm comAlgorithm = ComAlgorithm.Normal;

		//===========================================================
		//コンストラクタ
		//===========================================================
		public Character( GameMain s, AsPad p, int ix )
		            : base( s, ix )
		{
		    //--------------
		    //パッド
		    //--------------
		    pad = p != null ? p : new AsPad( (PlayerIndex)(-1) );
		    
		    //--------------
		    //モデル
		    //--------------
            CreateModel( screen.gameDataList.chara[index].AvatarDescription );

		    //--------------
		    //名前
		    //--------------
		    name = s.gameDataList.chara[ix].GamerTag;

		    //--------------
		    //コンピュータープレイ
		    //--------------
		    com = s.gameDataList.chara[ix].Com;
            // algoType mirrors com and is read by IsNetSelf, so a computer racer is never
            // simulated on a client machine.
            algoType = com == true ? AlgoType.Com :  AlgoType.Player;

		    //--------------
		    //ダッシュ数
		    //--------------
		    boostNum = 1;

		    //--------------
		    //ダッシュゲージ
		    //--------------
		    boostGage = 0;
		    // Every racer starts with one boost, an empty gauge and zero points. boostNumPrev is
		    // set to -1 below so that DrawOverlay builds the count string on its first frame.
		    boostGageDisp = 0;

		    //--------------
		    //得点
		    //--------------
		    point = 0;

		    //--------------
		    //前のダッシュ数
		    //--------------
		    boostNumPrev = -1;

		    //--------------
		    //得点増減
		    //--------------
		    pointAdd = 0;

		    //--------------
		    //結果画面用
		    //--------------
		    resultwinner = Program.game.random.Next(4);

		    //--------------
		    //描画座標
		    //--------------
		    pointDrawPos2D = new Vector2( -256, -256 );

		    //--------------
		    //ネット
		    //--------------
            if(screen.networkSession != null){
                // Binds gamer, the NetworkGamer whose LocalNetworkGamer view sends this racer's
                // packets. A human is matched to the session gamer whose Tag holds this character
                // index, and a computer racer borrows the host gamer. If nothing matches, gamer
                // stays null and every send path that casts it sends nothing.
                if(com == false){
                    //人間なら
                    foreach(NetworkGamer g in screen.networkSession.AllGamers){
                        // The unboxing cast needs every gamer's Tag to be a boxed int; a null Tag
                        // or a Tag of another type throws here.
                        if(index == (int)g.Tag){
                            gamer = g;
                            break;
                        }
                    }
                }else{
                    //ＣＰＵならネットゲーマーはホストゲーマー
                    foreach(NetworkGamer g in screen.networkSession.AllGamers){
                        if(g.IsHost == true){
                            gamer = g;
                            break;
                        }
                    }
                }
            }

		    //--------------
            //コンピューターアルゴリズム
            //--------------
            comAlgorithm = (ComAlgorithm)(Program.game.systemData.comAlgorithm);
		}

		//===========================================================
		//リトライ
		//===========================================================
		public override void RetryGame( Vector3 p )
		{
		    //基本処理
		    base.RetryGame( p );

		    //--------------
		    //ダッシュ数
		    //--------------
		    boostNum = 1;

		    //--------------
		    //ダッシュゲージ
		    //--------------
		    boostGage = 0;
		    // The displayed value is cleared along with the gauge. BoostGageCheck eases
		    // boostGageDisp toward boostGage, so leaving it would show the old fill draining after
		    // the retry.
		    boostGageDisp = 0;
		}

		//===========================================================
		//前更新
		//===========================================================
		public override void UpdateBefore( GameTime gameTime )
		{
            //--------------
            //ステート
            //--------------
            STATE stateBefore = state;

            //基本処理
            base.UpdateBefore( gameTime );

            //--------------
            //ネットワーク
            //--------------
            //ステート変更
            if(stateBefore != state && screen.networkSession != null && !screen.networkSession.IsDisposed && IsNetSelf == true){
                // stateBefore was captured before base.UpdateBefore, so this catches a state
                // change made during it. Only the simulating machine reports the change, and
                // SendChangeStatePacket forwards only attack and knock-down states.
                SendChangeStatePacket( this.state );
            }
		}

		//===========================================================
		//コースアウトチェック
		//===========================================================
		protected override void CourseOutCheck( GameTime gameTime )
		{
		    // Course-out rule. Once the racer's camera-relative X falls to CourseOutX or below, it
		    // is put back at a fixed point relative to the camera's current move and scroll, given
		    // a fixed return velocity and penalised. Each run mode below handles this differently.
		    if(Program.game.runData.runMode == RunData.RunMode.Game){
                //--------------
                //終了ステートで切断された時の為の処理
                //--------------
                if(IsNetSelf == false){return;}
                //--------------

                Vector3 camergarPos = pos - screen.camera.scrollPos;
                // Reached only on the simulating machine; remote copies get the same reposition
                // from ReadCourseOutPacket. A racer still right of CourseOutX needs nothing.
                if(camergarPos.X > CourseOutX){return;}

                pos.X = CourseReturnX + screen.camera.GetMove().X + screen.camera.scrollPos.X;
                pos.Y = CourseReturnY + screen.camera.GetMove().Y + screen.camera.scrollPos.Y;
                // posbef is set to the reset spot before vec is added, so the previous position no
                // longer refers to where the racer fell behind. pos then ends one return-velocity
                // step beyond that spot.
                posbef = pos;
                vec.X = CourseReturnVecX;
                vec.Y = CourseReturnVecY;
                vec.Z = 0;
                pos += vec;

                //着地にしておく
                SetUngroundState();

                //SEの再生
                Program.game.SE_Play( "se_courseout" );

                //--------------
                //ペナルティ
                //--------------
                PointAdd( PointCourseOut );
                //ダッシュゲージ
                BoostGageAdd( BoostGageCourseOutAdd );

                //--------------
                //ネット
                //--------------
                if(screen.networkSession != null && !screen.networkSession.IsDisposed){
                    // Only a locally owned gamer can send. The packet is just the header byte,
                    // because the receiver recomputes the return point from its own camera. The
                    // penalty travels separately, through the packets sent by PointAdd and
                    // BoostGageAdd.
                    LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
                    if(lUp != null){
                        foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                            if(g.IsDisposed == true){continue;}
                            byte data;
                            data = (byte)GameMain.PacketType.CourseOutData;
                            // Header byte: the packet type sits in the low bits and the character
                            // index from bit 4 up, so index 3 ORs in 0x30.
                            data |= (byte)(index << 4);
                            screen.packetWriter.Write(data);

                            lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                        }
                    }
                }
            }
            else if(Program.game.runData.runMode == RunData.RunMode.Edit){
                Vector3 camergarPos = pos - screen.camera.scrollPos;
                //位置のリセット
                if(camergarPos.X <= CourseOutX || camergarPos.X >= 275){
                    pos.X = CourseReturnX + screen.camera.GetMove().X + screen.camera.scrollPos.X;
                    pos.Y = CourseReturnY + screen.camera.GetMove().Y + screen.camera.scrollPos.Y;
                    posbef = pos;
                    vec = Vector3.Zero;
                    pos += vec;

                    //着地にしておく
                    SetUngroundState();
                }
            }
            else if(Program.game.runData.runMode == RunData.RunMode.HowToPlay){
                // In the tutorial only character 0 is checked. It gets the same reset, sound and
                // penalty as in a race, but no packet is sent.
                if(index != 0){return;}
                //--------------

                Vector3 camergarPos = pos - screen.camera.scrollPos;
                if(camergarPos.X > CourseOutX){return;}

                pos.X = CourseReturnX + screen.camera.GetMove().X + screen.camera.scrollPos.X;
                pos.Y = CourseReturnY + screen.camera.GetMove().Y + screen.camera.scrollPos.Y;
                posbef = pos;
                vec.X = CourseReturnVecX;
                vec.Y = CourseReturnVecY;
                vec.Z = 0;
                pos += vec;

                //着地にしておく
                SetUngroundState();

                //SEの再生
                Program.game.SE_Play( "se_courseout" );

                //--------------
                //ペナルティ
                //--------------
                PointAdd( PointCourseOut );
                //ダッシュゲージ
                BoostGageAdd( BoostGageCourseOutAdd );
            }
		}

		//===========================================================
		//チェックポイントチェック
		//===========================================================
		protected override void CheckPointCheck( GameTime gameTime )
		{
		    // Check point and goal scoring. Only the host, or a game without a session, judges who
		    // reached a line first, so ranks are decided in one place and sent to the others.
		    if(Program.game.runData.runMode == RunData.RunMode.Game || 
		        Program.game.runData.runMode == RunData.RunMode.HowToPlay){
                //--------------
                //ネット
                //--------------
                if(IsNetHost == false){return;}

			    // Walks the floors of the front draw area and tracks each floor's start X in
			    // offsetBefore. The start begins at drawFrontArea.offsetBegin and grows by 20 ×
			    // Map.FloorSize[type] after every floor; a first floor of size 2 moves the next
			    // start by 40. A floor counts as reached when the racer's X is at or beyond its
			    // start.
			    Vector3 offsetBefore = screen.map.drawFrontArea.offsetBegin;
			    for(int i = screen.map.drawFrontArea.floorBegin;i < screen.map.drawFrontArea.floorEnd;i++){
				    int type = (int)screen.map.floorList[i].type;

				    //------------------------
				    //影響を受けているフロアを検索
				    //------------------------
				    if(pos.X >= offsetBefore.X){

					    //------------------------
					    //チェックポイント
					    //------------------------
					    if(type == FloorCheckPoint && checkPointFloorIndex != i && checkPointFloorIndex < i){
						    // A check point floor scores only if it lies beyond the last one this
						    // racer scored. The rank is the first empty slot in checkPointState
						    // for the racer's next check point, and meeting its own entry first
						    // means it already scored. Example: slots [A, null, …] give the next
						    // racer rank 1, sound se_checkpoint2 and PointCheckPointRank[1].
						    for(int n = 0;n < screen.map.checkPointState[checkPointIndex].index.Length;n++){
							    if(screen.map.checkPointState[checkPointIndex].index[n] == this){
								    break;
							    }
							    else{
								    if(screen.map.checkPointState[checkPointIndex].index[n] == null){
									    screen.map.checkPointState[checkPointIndex].index[n] = this;

									    //--------------
									    //SEの再生
									    //--------------
									    Program.game.SE_Play( "se_checkpoint" + (n + 1) );

    					                //--------------
                                        //得点増減
                                        //--------------
                                        PointAddAction( PointCheckPointRank[n] );
    						            // The bonus is added directly instead of through PointAdd,
    						            // so no point packet goes out. Remote machines add the
    						            // same bonus in ReadCheckPointPacket.
    						            point += PointCheckPointRank[n];

                                        //--------------
									    //ネット
									    //--------------
                                        if(screen.networkSession != null){
                                            foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                                                if(g.IsDisposed == true){continue;}
                                                byte data;
                                                data = (byte)GameMain.PacketType.CheckPointData;
                                                data |= (byte)(index << 4);
                                                screen.packetWriter.Write(data);
                                                screen.packetWriter.Write((byte)n);
                                                // Payload after the header: the rank as one byte,
                                                // then the check point number as a short.
                                                // ReadCheckPointPacket reads them in that order and
                                                // bounds-checks both.
                                                screen.packetWriter.Write((short)checkPointIndex);

                                                // Sends through the session's first local gamer
                                                // instead of gamer. This path runs on the host for
                                                // every racer, and for a remote player's racer gamer
                                                // is not a LocalNetworkGamer.
                                                LocalNetworkGamer lUp = screen.networkSession.LocalGamers[0] as LocalNetworkGamer;
                                                lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                                            }
                                        }

									    // Recording the floor index and advancing checkPointIndex
									    // leaves later floors as the only candidates, and the
									    // break stops after one rank is taken.
									    checkPointFloorIndex = i;
									    checkPointIndex++;
									    break;
								    }
							    }
						    }
					    }

					    //------------------------
					    //ゴールポイント
					    //------------------------
					    if(type == FloorGoal){
						    // The goal uses one shared rank table, goalPointState. The first empty
						    // slot gives the finishing rank, and a racer already in the table is
						    // skipped.
						    for(int n = 0;n < screen.map.goalPointState.index.Length;n++){
							    if(screen.map.goalPointState.index[n] == this){
								    break;
							    }
							    else{
								    if(screen.map.goalPointState.index[n] == null){
									    screen.map.goalPointState.index[n] = this;

									    //--------------
									    //SEの再生
									    //--------------
									    Program.game.SE_Play( "se_checkpoint" + (n + 1) );

    					                //--------------
                                        //得点増減
                                        //--------------
                                        PointAddAction( PointGoalRank[n] );
    						            point += PointGoalRank[n];

    					                //--------------
                                        //ステートの変更
                                        //--------------
    						            screen.state = GameMain.STATE.Goal;
    						            // Reaching the goal switches the whole screen to the Goal
    						            // state and sets goalDone, which sends HandleInput into
    						            // its automatic-run branch for this racer.
    						            goalDone = true;

                                        //--------------
                                        //ネット
                                        //--------------
                                        if(screen.networkSession == null){break;}
                                        // Without a session, the break above ends the rank search.
                                        // In network play the break after the packets ends it.
                                        foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                                            if(g.IsDisposed == true){continue;}
		                                    byte data;
		                                    data = (byte)GameMain.PacketType.GoalData;
		                                    data |= (byte)(index << 4);
		                                    screen.packetWriter.Write(data);
		                                    screen.packetWriter.Write((byte)n);
                                            // The total sent is the value before the goal bonus,
                                            // and ReadGoalPacket sets point to it and adds
                                            // PointGoalRank[n] itself, so both ends agree.
                                            // Example: point 120 after a bonus of 30 sends 90.
                                            screen.packetWriter.Write(point - PointGoalRank[n]);

		                                    LocalNetworkGamer lUp = screen.networkSession.LocalGamers[0] as LocalNetworkGamer;
		                                    lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
		                                }

									    break;
								    }
							    }
						    }
					    }
				    }

				    //------------------------
				    //次のフロアのオフセットを得る
				    //------------------------
				    offsetBefore.X += 20 * Map.FloorSize[type];
			    }
            }
		}

		//===========================================================
		//ダッシュゲージのチェック
		//===========================================================
		protected override void BoostGageCheck()
		{
            // Gauge refill: BoostGageAutoAdd is added on every grounded call. When the gauge
            // reaches 1, one whole unit is removed and turned into a boost through BoostNumAdd.
            // Only one boost is granted per call, so a gauge pushed past 2 pays out over several
            // calls.
            if(IsGround == true){
                boostGage += BoostGageAutoAdd;
            }
			if(boostGage >= 1){
				boostGage--;
				BoostNumAdd( 1, false );
			}

            // SmoothStep with amount 0.5 gives the midpoint, so the displayed gauge covers half
            // the remaining gap on each call. Moving from 0 toward 0.8 it reads 0.4, then 0.6.
            boostGageDisp = MathHelper.SmoothStep( boostGageDisp, boostGage, 0.5f );
		}

		//===========================================================
		//ＣＯＭアルゴリズムの更新
		//===========================================================
		protected override void UpdateComAlgorithm()
		{
            // Automatic difficulty applies only to computer racers and only when the setting is
            // on; otherwise the value set in the constructor stays.
            if(com == false){return;}
		    if(Program.game.systemData.comAlgorithmAuto == false){return;}
		    //----------

			int topCharacter = GetTopCharacter();
			// When a human leads, computers at rank 0 go Easy, rank 1 Normal and ranks 2 and 3
			// Hard. When a computer leads, ranks 0 and 1 go Easy and ranks 2 and 3 Normal. Any
			// other rank falls back to Normal.
			if(screen.character[topCharacter].com == false){
			    int rank = GetRank();
				switch(rank){
				case 0:
				    comAlgorithm = ComAlgorithm.Easy;
					break;
				case 1:
				    comAlgorithm = ComAlgorithm.Normal;
					break;
				case 2:
				case 3:
				    comAlgorithm = ComAlgorithm.Hard;
					break;
				default:
				    comAlgorithm = ComAlgorithm.Normal;
					break;
				}
			}
			else{
				switch(GetRank()){
				case 0:
				case 1:
				    comAlgorithm = ComAlgorithm.Easy;
					break;
				case 2:
				case 3:
				    comAlgorithm = ComAlgorithm.Normal;
					break;
				default:
				    comAlgorithm = ComAlgorithm.Normal;
					break;
				}
			}
		}

		//===========================================================
		//ＣＯＭ入力
		//===========================================================
		void ComInput()
		{
		    // Race and editor modes use the computer driver and the tutorial uses scripted input.
		    // Any other run mode leaves the pad untouched.
		    if(Program.game.runData.runMode == RunData.RunMode.Game || 
		        Program.game.runData.runMode == RunData.RunMode.Edit){
		        ComInputExe();
            }
		    else if(Program.game.runData.runMode == RunData.RunMode.HowToPlay){
		        HowToPlayInputExe();
            }
		}

		//===========================================================
		//ＣＯＭ入力
		//===========================================================
		void ComInputExe()
		{
			//-------------
			//Ｚの移動
			//-------------
			ComInputZMove();

			//-------------
			//Ｘの移動
			//-------------
			ComInputSwayX();

			//-------------
			//攻撃
			//-------------
	        ComInputAttack();

			//-------------
			//ダッシュ
			//-------------
	        ComInputRun();
		}

		//===========================================================
		//ＮＥＴＣＯＭ入力
		//===========================================================
		void NetComInput()
		{
			// Client-side input for a computer racer: steering is recomputed locally from the
			// current state and run is held, because computer racers' character packets carry no
			// pad values.
			ComInputSwayX();
			pad.press |= KeyUp;
		}

		//===========================================================
		//ＮＥＴ入力
		//===========================================================
		void NetInput()
		{
			// Feeds the stick and run flag last received in ReadCharacterPacket into the pad, so
			// HandleInput replays a remote human's movement. Boosts and attacks are not carried
			// here; they arrive as their own packets.
			pad.lsx = sendState.padLs.X;
			pad.lsy = sendState.padLs.Y;
			if(sendState.padRun == true){
				pad.press |= KeyUp;
			}
		}

		//===========================================================
		//ＣＯＭ入力：ＺＭＯＶＥ
		//===========================================================
		void ComInputZMove()
		{
			// Chooses the computer's up/down stick value. On the ground it compares floors probed
			// around the racer and steers toward the side with the higher material priority or the
			// flatter slope, each time with a random strength in [0.5, 0.8). A positive value
			// moves toward negative Z, because HandleInput uses -lsy.
			if(IsGround == true){
				//--------------
				//傾き変更
				//--------------
				bool change = false;

				//メインの法線処理
				int priM = algoCollsionFloor[(int)AlgoFloorSearchType.Front].MaterialPriority();
				// FarLeft and FarRight are compared only when the floor in front has a lower
				// priority than at least one of them. Equal sides leave change false.
				int priZ = algoCollsionFloor[(int)AlgoFloorSearchType.FarLeft].MaterialPriority();
				int priZNext = algoCollsionFloor[(int)AlgoFloorSearchType.FarRight].MaterialPriority();
				if(priM < priZ || priM < priZNext){
					if(priZ > priZNext){
						pad.lsy = 0.5f + (float)Program.game.random.NextDouble() * 0.3f;
						change = true;
					}
					else if(priZ < priZNext){
						pad.lsy = -0.5f - (float)Program.game.random.NextDouble() * 0.3f;
						change = true;
					}
				}

				//エリア変更の法線処理
				int priAreaZ = algoCollsionFloor[(int)AlgoFloorSearchType.DownLeft].MaterialPriority();
				int priAreaZNext = algoCollsionFloor[(int)AlgoFloorSearchType.DownRight].MaterialPriority();
				// The DownLeft/DownRight comparison runs after the first one and overwrites its
				// choice whenever the two differ.
				if(priAreaZ != priAreaZNext){
					if(priAreaZ > priAreaZNext){
						pad.lsy = 0.5f + (float)Program.game.random.NextDouble() * 0.3f;
						change = true;
					}
					else if(priAreaZ < priAreaZNext){
						pad.lsy = -0.5f - (float)Program.game.random.NextDouble() * 0.3f;
						change = true;
					}
				}

				//角度の法線処理
				if(change == false){
				 	// Slope test: a probe that found no floor counts as flat, with its normal
				 	// straight up. The dot of each normal with Up is 1 for flat ground and smaller
				 	// when tilted, so the larger dot marks the flatter side. Example: 1.0 against
				 	// 0.95 differs by 0.05, which is above 0.01, so lsy becomes positive.
				 	Vector3 normalAreaZ = Vector3.Up;
					Vector3 normalAreaZNext = Vector3.Up;
				 	if(algoCollsionFloor[(int)AlgoFloorSearchType.DownLeft].IsEnable() == true){normalAreaZ = algoCollsionFloor[(int)AlgoFloorSearchType.DownLeft].planeNormal;}
					if(algoCollsionFloor[(int)AlgoFloorSearchType.DownRight].IsEnable() == true){normalAreaZNext = algoCollsionFloor[(int)AlgoFloorSearchType.DownRight].planeNormal;}
					float dotAreaZY = Vector3.Dot( normalAreaZ, Vector3.Up );
					float dotAreaZNextY = Vector3.Dot( normalAreaZNext, Vector3.Up );

					if(Math.Abs(dotAreaZY - dotAreaZNextY) > 0.01f){
						if(dotAreaZY > dotAreaZNextY){
							pad.lsy = 0.5f + (float)Program.game.random.NextDouble() * 0.3f;
							change = true;
						}
						else if(dotAreaZY < dotAreaZNextY){
							pad.lsy = -0.5f - (float)Program.game.random.NextDouble() * 0.3f;
							change = true;
						}
					}
				}

				//--------------
				//傾き維持
				//--------------
				if(change == false){
					// With no reason to turn, the CPU drifts randomly within ±0.15.
					pad.lsy = ((float)Program.game.random.NextDouble() - 0.5f) * 0.3f;
				}
			}
			else{
				// In the air there is nothing to compare, so the stick only drifts randomly.
				pad.lsy = ((float)Program.game.random.NextDouble() - 0.5f) * 0.3f;
			}
		}

		//===========================================================
		//ＣＯＭ入力：ＸSWAY
		//===========================================================
		void ComInputSwayX()
		{
			//--------------
			//地面設置時
			//--------------
			if(IsGround == true){

				//--------------
				//正面に移動不可能
				//--------------
				if(algoCollsionFront[(int)AlgoFrontSearchType.Front].IsEnable() == true && algoCollsionFront[(int)AlgoFrontSearchType.Front].length < 20){
					// Something less than 20 ahead: lsx is set to the X part of its surface
					// normal, for example -1 for a face pointing straight back. Easy adds 0.2 and
					// Normal 0.1 on top.
					float dot = Vector3.Dot( Vector3.Right, 
						algoCollsionFront[(int)AlgoFrontSearchType.Front].planeNormal );
					pad.lsx = dot;
					switch(comAlgorithm){
					case ComAlgorithm.Easy:
						pad.lsx += 0.2f;
						break;
					case ComAlgorithm.Normal:
						pad.lsx += 0.1f;
						break;
					case ComAlgorithm.Hard:
						pad.lsx += 0;
						break;
					}
				}

				//--------------
				//通常移動
				//--------------
				else{
					// Open ground gets a fixed lean per difficulty. HandleInput turns lsx into
					// sway and extra speed, so Hard (0.5) runs faster than Normal (0.25), and Easy
					// (-0.1) leans slightly back.
					switch(comAlgorithm){
					case ComAlgorithm.Easy:
						pad.lsx = -0.1f;
						break;
					case ComAlgorithm.Normal:
						pad.lsx = 0.25f;
						break;
					case ComAlgorithm.Hard:
						pad.lsx = 0.5f;
						break;
					}
				}
			}
			//--------------
			//宙浮き時
			//--------------
			else{
                // Over a jump floor the stick leans forward harder at higher difficulty. Elsewhere
                // in the air it counters vertical speed: rising gives a negative lean and falling
                // a positive one. SmoothStep clamps its amount to [0, 1], so vec.Y 0.5 gives -0.5
                // and vec.Y 2 gives -1.
                if(mapCollsionMaterial == Map.MaterialType.Mat_Jump){
                    //--------------
                    //ジャンプ床の場合
                    //--------------
				    switch(comAlgorithm){
				    case ComAlgorithm.Easy:
					    pad.lsx = 0.25f;
					    break;
				    case ComAlgorithm.Normal:
					    pad.lsx = 0.5f;
					    break;
				    case ComAlgorithm.Hard:
					    pad.lsx = 1;
					    break;
				    }
                }
                else{
				    //--------------
				    //回転操作特別（エア）
				    //--------------
				    if(vec.Y > 0){
					    pad.lsx = MathHelper.SmoothStep( 0, -1, vec.Y );
				    }
				    else{
					    pad.lsx = MathHelper.SmoothStep( 0, 1, -vec.Y );
				    }
                }
			}

			// The obstacle case can exceed the stick range (a normal X of 1 plus 0.2), so the
			// result is clamped to ±1.
			pad.lsx = MathHelper.Clamp( pad.lsx, -1, 1 );
		}

		//===========================================================
		//ＣＯＭ入力：攻撃
		//===========================================================
		void ComInputAttack()
		{
		    //--------------
		    //攻撃
		    //--------------
		    if(state >= STATE.Stand && state <= STATE.Run){
				// Ground attack check against every other racer that is not invincible and lies
				// within 20 units. Zero distance is skipped because that direction cannot be
				// normalised. Each candidate gets its own random roll, so several close racers
				// raise the chance.
				for(int i = 0;i < screen.character.Length;i++){
				    if(i != index){
				        Character enemy = screen.character[i];
				        if(enemy.IsInvincible == true){continue;}
                        Vector3 dist = enemy.pos - pos;
                        float distLength = dist.Length();
						if(distLength > 20 || distLength == 0){continue;}

						//距離が近い場合は何パーセントかで攻撃の可能性あり
						int rank = 0;

						switch(comAlgorithm){
						case ComAlgorithm.Easy:rank = 90;break;
						case ComAlgorithm.Normal:rank = 60;break;
						case ComAlgorithm.Hard:rank = 30;break;
						}

                        // Next(rank) <= 0 gives a one-in-rank chance per candidate per call: 1 in
                        // 90 for Easy, 60 for Normal and 30 for Hard. If comAlgorithm matches none
                        // of these, rank stays 0 and Next(0) returns 0, so the attack fires every
                        // time.
                        if(Program.game.random.Next( rank ) <= 0){
		                    // The stick is aimed at the target along with the attack button, so
		                    // the direction HandleInput reads decides which attack is used. Z is
		                    // negated because HandleInput maps positive lsy to negative Z.
		                    dist.Normalize();
                            pad.lsx = dist.X;
                            pad.lsy = -dist.Z;
                            pad.trig |= KeyEnter;
                        }
                    }
				}
			}
			else if(IsStateJump){
				for(int i = 0;i < screen.character.Length;i++){
				    if(i != index){
				        Character enemy = screen.character[i];
				        if(enemy.IsInvincible == true){continue;}
	                    // Jump attack check: a line is cast in camera space from the previous
	                    // position, 100 units along the normalised velocity. An attack is
	                    // considered only if the line crosses the target's capsule and the target
	                    // is within 100 units. A zero velocity leaves the line with no length.
	                    Vector3 camargarPosBefore = 
		                        posbef - screen.camera.scrollPos;

	                    Vector3 camargarVec = vec;
	                    if(camargarVec.LengthSquared() > 0){camargarVec.Normalize();}
		
			            camargarVec *= 100;
				
			            Vector3 camargarPos = camargarPosBefore + camargarVec;

				        // The target's capsule is copied and offset by its camera-relative
				        // position, so both shapes share the camera-space frame of the line.
				        enemyCollsionCalc.Copy( ref enemy.charCollsion );
				        enemyCollsionCalc.posA += enemy.pos - screen.camera.scrollPos;
				        enemyCollsionCalc.posB += enemy.pos - screen.camera.scrollPos;

				        Vector3 rate = Vector3.Zero;
				        Vector3 addRate = Vector3.Zero;
				        if(AsCollision.Capsule_Line( 
				                    ref enemyCollsionCalc, 
				                    ref camargarPosBefore, 
				                    ref camargarPos, 
				                    ref rate, 
				                    ref addRate ) == true){
                            Vector3 dist = enemy.pos - pos;
                            float distLength = dist.Length();
					        if(distLength > 100 || distLength == 0){continue;}

						    //距離が近い場合は何パーセントかで攻撃の可能性あり
						    int rank = 0;

						    switch(comAlgorithm){
						    case ComAlgorithm.Easy:rank = 90;break;
						    case ComAlgorithm.Normal:rank = 60;break;
						    case ComAlgorithm.Hard:rank = 30;break;
						    }

                            // Same one-in-rank odds as on the ground. The stick stays as steered,
                            // because the jump attack has a single direction.
                            if(Program.game.random.Next( rank ) <= 0){
						        pad.trig |= KeyEnter;
						    }
					    }
				    }
				}
			}
		}

		//===========================================================
		//ＣＯＭ入力：ダッシュ
		//===========================================================
		void ComInputRun()
		{
			// Computers hold run on every call. The rest of the method only decides whether to
			// press boost, with separate random chances that can each fire.
			pad.press |= KeyUp;

			//--------------
			//ダッシュ数が少ない時
			//--------------
			if(IsGround == true){
				Vector3 camargarPos = pos - screen.camera.scrollPos;
				// Near the left edge (camera-relative X below -245) boosting has a 1 in 30 chance
				// per call.
				if( camargarPos.X < -(250 - 5)){
					if(Program.game.random.Next(30) == 0){
						pad.trig |= KeyC;
					}
				}

				// Behind X -100 while not leaning forward much, the chance is 1 in 200, 150 or 100
				// by difficulty. An unmatched difficulty leaves rank at 0, and Next(0) always
				// returns 0.
				if(pad.lsx < 0.2f) {
					if(camargarPos.X < -100){
						int rank = 0;

						switch(comAlgorithm){
						case ComAlgorithm.Easy:rank = 200;break;
						case ComAlgorithm.Normal:rank = 150;break;
						case ComAlgorithm.Hard:rank = 100;break;
						}

						if(Program.game.random.Next(rank) == 0){
							pad.trig |= KeyC;
						}
					}
				}
			}

			//--------------
			//ダッシュ数が多い時
			//--------------
			if(boostNum > 5){
				// With more than five boosts stored, there is a 1 in 1000 chance per call to spend
				// one.
				if(Program.game.random.Next(1000) == 0){
					pad.trig |= KeyC;
				}
			}

			//--------------
			//ゴールラインが画面上に出ている場合
			//--------------
			bool start = false;
			// Checks both the front and back drawn floor ranges for a goal floor. Once the goal is
			// on screen, the computer boosts with a 1 in 100 chance per call.
			for(int i = screen.map.drawFrontArea.floorBegin;i < screen.map.drawFrontArea.floorEnd;i++){
				int type = (int)screen.map.floorList[i].type;
				if(type == FloorGoal){
					start = true;
					break;
				}
			}
			for(int i = screen.map.drawBackArea.floorBegin;i < screen.map.drawBackArea.floorEnd;i++){
				int type = (int)screen.map.floorList[i].type;
				if(type == FloorGoal){
					start = true;
					break;
				}
			}
			if(start == true){
				if(Program.game.random.Next(100) == 0){
					pad.trig |= KeyC;
				}
			}
		}

		//===========================================================
		//ハウトゥプレイ入力
		//===========================================================
		void HowToPlayInputExe()
		{
		    //前画面
            HowToPlayBase bef = null;
            // Scripted tutorial input. The HowToPlayBase screen supplies howToPlayTime, the
            // elapsed time of the current demo, and without such a screen nothing is driven.
            // Character 0 usually performs the demo while the others are parked at X 10 with zero
            // velocity. Most demos restart after a fixed time: character 0 goes back to X 638, the
            // map is refreshed, the camera reset and the timer zeroed.
            AsLib.GameScreen[] screens = screen.ScreenManager.GetScreens();
            for(int i = 0;i < screens.Length;i++){
                if(screens[i] is HowToPlayBase){
                    bef = screens[i] as HowToPlayBase;
                    break;
                }
            }
            if(bef == null){return;}

		    //経過時間
            switch(screen.howToPlayState){
                case GameMain.HowToPlayState.Run:
                    //走る
                    if(index == 0){
				        pad.press |= KeyUp;
                    }

                    // Parked Z is 20 × (count − 1 − i) + 10. With four characters, character 1
                    // sits at 50, character 2 at 30 and character 3 at 10.
                    for(int i = 1;i < screen.playerNum;i++){
                        screen.character[i].SetPos( new Vector3( 10, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                        screen.character[i].vec = Vector3.Zero;
                    }

                    if(bef.howToPlayTime >= TimeSpan.FromSeconds(10)){
                        screen.character[0].SetPos( new Vector3( 638, 0, screen.character[0].Pos().Z ) );
                        screen.character[0].vec = Vector3.Zero;
                        screen.map.FloorListDataRefresh();
                        screen.camera.HowToPlayCameraReset();
                        bef.howToPlayTime = TimeSpan.Zero;
                    }
                    break;
                case GameMain.HowToPlayState.ZMove:
                    //横移動
                    if(index == 0){
				        pad.press |= KeyUp;

				        // The stick follows a sine with a 2-second period. At 0.5 s the angle is
				        // π/2 and lsy is 1; at 1 s it is back to 0.
				        double sec = bef.howToPlayTime.TotalMilliseconds / TimeSpan.FromSeconds(2).TotalMilliseconds;
                        pad.lsy = (float)Math.Sin( sec * MathHelper.TwoPi );
                    }

                    for(int i = 1;i < screen.playerNum;i++){
                        screen.character[i].SetPos( new Vector3( 10, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                        screen.character[i].vec = Vector3.Zero;
                    }

                    if(bef.howToPlayTime >= TimeSpan.FromSeconds(10)){
                        screen.character[0].SetPos( new Vector3( 638, 0, screen.character[0].Pos().Z ) );
                        screen.character[0].vec = Vector3.Zero;
                        screen.map.FloorListDataRefresh();
                        screen.camera.HowToPlayCameraReset();
                        bef.howToPlayTime = TimeSpan.Zero;
                    }
                    break;
                case GameMain.HowToPlayState.UpMove:
                    //上下移動
                    if(index == 0){
				        pad.press |= KeyUp;

				        // Same 2-second sine, applied to lsx, so the lean rises and falls instead
				        // of the lane.
				        double sec = bef.howToPlayTime.TotalMilliseconds / TimeSpan.FromSeconds(2).TotalMilliseconds;
                        pad.lsx = (float)Math.Sin( sec * MathHelper.TwoPi );
                    }

                    for(int i = 1;i < screen.playerNum;i++){
                        screen.character[i].SetPos( new Vector3( 10, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                        screen.character[i].vec = Vector3.Zero;
                    }

                    if(bef.howToPlayTime >= TimeSpan.FromSeconds(10)){
                        screen.character[0].SetPos( new Vector3( 638, 0, screen.character[0].Pos().Z ) );
                        screen.character[0].vec = Vector3.Zero;
                        screen.map.FloorListDataRefresh();
                        screen.camera.HowToPlayCameraReset();
                        bef.howToPlayTime = TimeSpan.Zero;
                    }
                    break;
                case GameMain.HowToPlayState.Attack:
                    //攻撃
                    if(index == 0){
                        // Attack is pressed only from Stand, so each attack finishes before the
                        // next starts. The stick turns a full 360° every 5 seconds, so successive
                        // attacks take different directions; at 2.5 s the rotation is 180° and lsx
                        // is -1. The racer is pinned at (638, 0, 40) on every call.
                        if(state == STATE.Stand){
				            pad.trig |= KeyEnter;
                        }

                        //右に中止
                        Vector3 right = Vector3.Right;

				        //５回転
				        double sec = bef.howToPlayTime.TotalMilliseconds / TimeSpan.FromSeconds(5).TotalMilliseconds;
                        Matrix mat = Matrix.CreateRotationY( MathHelper.ToRadians( 360 * (float)sec ) );

				        //変換
                        right = Vector3.Transform( right, mat );

                        pad.lsx = right.X;
                        pad.lsy = right.Z;

                        vec = Vector3.Zero;
                        SetPos( new Vector3( 638, 0, 40 ) );
                    }
                    break;
                case GameMain.HowToPlayState.JumpAttack:
                    //ジャンプアタック
                    if(index == 0){
                        // Jump attack demo: attack is pressed while in the Jump state, and each
                        // landing puts the racer back at height 100 to fall again. Character 1 is
                        // not parked in this demo.
                        if(state == STATE.Jump){
				            pad.trig |= KeyEnter;
                        }
                        if(IsGround == true){
                            vec = Vector3.Zero;
                            SetPos( new Vector3( 638, 100, 40 ) );
                        }
                    }
                    for(int i = 2;i < screen.playerNum;i++){
                        screen.character[i].SetPos( new Vector3( 10, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                        screen.character[i].vec = Vector3.Zero;
                    }
                    break;
                case GameMain.HowToPlayState.Boost:
                    //ブースト
                    if(index == 0){
                        // Boost demo: leans back at -0.5 and presses boost on every grounded call.
                        // The count is topped up by 10 once it is empty, so the demo never runs
                        // out.
                        pad.lsx = -0.5f;
                        if(groundEnable == true){
                            if(boostNum <= 0){
                                BoostNumAdd( 10, false );
                            }
				            pad.trig |= KeyC;
                        }
                    }

                    for(int i = 1;i < screen.playerNum;i++){
                        screen.character[i].SetPos( new Vector3( 10, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                        screen.character[i].vec = Vector3.Zero;
                    }

                    if(bef.howToPlayTime >= TimeSpan.FromSeconds(10)){
                        screen.character[0].SetPos( new Vector3( 638, 0, screen.character[0].Pos().Z ) );
                        screen.character[0].vec = Vector3.Zero;
                        screen.map.FloorListDataRefresh();
                        screen.camera.HowToPlayCameraReset();
                        bef.howToPlayTime = TimeSpan.Zero;
                    }
                    break;
                case GameMain.HowToPlayState.CourseOut:
                    //コースアウト
                    if(index != 0){

				        // Course-out demo: every racer except 0 gets the run press.
				        // CourseOutCheck's tutorial branch checks only index 0. Characters from 2
				        // up are parked, and at 10 seconds characters 0 and 1 are both reset.
				        pad.press |= KeyUp;
                    }

                    for(int i = 2;i < screen.playerNum;i++){
                        screen.character[i].SetPos( new Vector3( 10, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                        screen.character[i].vec = Vector3.Zero;
                    }

                    if(bef.howToPlayTime >= TimeSpan.FromSeconds(10)){
                        for(int i = 0;i < 2;i++){
                            screen.character[i].SetPos( new Vector3( 638, 0, screen.character[i].Pos().Z ) );
                            screen.character[i].vec = Vector3.Zero;
                        }
                        screen.map.FloorListDataRefresh();
                        screen.camera.HowToPlayCameraReset();
                        bef.howToPlayTime = TimeSpan.Zero;
                    }
                    break;
                case GameMain.HowToPlayState.Slope:
                case GameMain.HowToPlayState.DownFloor:
                    //傾斜と落下床
                    {
		                //走る
				        pad.press |= KeyUp;

                        //移動
                        switch(index){
                            // Slope and falling-floor demo: everyone runs. Character 0 steers like
                            // a computer and characters 1 to 3 hold fixed leans of 0, -0.5 and
                            // 0.5. After 3 seconds every racer restarts at X 638 in its own lane.
                            case 0:ComInputSwayX();break;
                            case 1:pad.lsx = 0;break;
                            case 2:pad.lsx = -0.5f;break;
                            case 3:pad.lsx = 0.5f;break;
                        }

                        if(bef.howToPlayTime >= TimeSpan.FromSeconds(3)){
                            for(int i = 0;i < screen.playerNum;i++){
                                screen.character[i].SetPos( new Vector3( 638, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                                screen.character[i].vec = Vector3.Zero;
                            }
                            screen.map.FloorListDataRefresh();
                            screen.camera.HowToPlayCameraReset();
                            bef.howToPlayTime = TimeSpan.Zero;
                        }
                    }
                    break;
                case GameMain.HowToPlayState.SpeedDown:
                case GameMain.HowToPlayState.BoostFloor:
                case GameMain.HowToPlayState.Jump:
                case GameMain.HowToPlayState.Scrool:
                    //減速床と加速床とジャンプ床とスクロール床
                    {
		                //走る
				        pad.press |= KeyUp;

                        //移動
                        ComInputSwayX();

                        if(bef.howToPlayTime >= TimeSpan.FromSeconds(3)){
                            for(int i = 0;i < screen.playerNum;i++){
                                screen.character[i].SetPos( new Vector3( 638, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                                screen.character[i].vec = Vector3.Zero;
                                // itemFloorLastGetFloorIndex is cleared so the boost floors pay
                                // out again on the next pass. CollisionMaterialUpdate ignores a
                                // floor equal to the last one collected.
                                screen.character[i].itemFloorLastGetFloorIndex = -1;
                            }
                            screen.map.FloorListDataRefresh();
                            screen.camera.HowToPlayCameraReset();
                            bef.howToPlayTime = TimeSpan.Zero;
                        }
                    }
                    break;
                case GameMain.HowToPlayState.CheckPoint:
                    //チェックポイントとゴールポイント
                    {
		                //走る
				        pad.press |= KeyUp;

                        //移動
                        switch(index){
                            case 0:ComInputSwayX();break;
                            case 1:pad.lsx = 0;break;
                            case 2:pad.lsx = -0.5f;break;
                            case 3:pad.lsx = 0.5f;break;
                        }

                        if(bef.howToPlayTime >= TimeSpan.FromSeconds(3)){
                            for(int i = 0;i < screen.playerNum;i++){
                                screen.character[i].SetPos( new Vector3( 638, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                                screen.character[i].vec = Vector3.Zero;
                                screen.character[i].itemFloorLastGetFloorIndex = -1;
                                // The check point demo also resets each racer's check point
                                // progress, and then empties the rank slots so the check point can
                                // be ranked again from the start.
                                screen.character[i].checkPointIndex = 0;
                                screen.character[i].checkPointFloorIndex = -1;
                            }
                            screen.map.FloorListDataRefresh();
                            screen.camera.HowToPlayCameraReset();
                            bef.howToPlayTime = TimeSpan.Zero;
                            for(int i = 0;i < screen.map.checkPointState[checkPointIndex].index.Length;i++){
                                //スタートライン前に到着したらチェックポイントとゴールをリセット
                                screen.map.checkPointState[checkPointIndex].index[i] = null;
                            }
                        }
                    }
                    break;
                case GameMain.HowToPlayState.Ghost:
                    //床に貫通して移動
                    if(index == 0){
				        pad.press |= KeyUp;

                        // Ghost demo: on every call a blue and a red particle are added at fixed
                        // offsets ahead of character 0, in camera space, with both focal values
                        // set to 0.
                        screen.ghostBlueParticleDisp = GameMain.GhostDisp.Front;
					    screen.ghostBlueParticle.effectFocalPlane.SetValue( 0.0f );
					    screen.ghostBlueParticle.effectHyperFocalDistance.SetValue( 0.0f );
					    screen.ghostBlueParticle.AddParticle( screen.character[0].pos + new Vector3( 40, 0, 20 ) - screen.camera.scrollPos , Vector3.Zero, 4 );
                        screen.ghostRedParticleDisp = GameMain.GhostDisp.Front;
                        screen.ghostRedParticle.effectFocalPlane.SetValue( 0.0f );
                        screen.ghostRedParticle.effectHyperFocalDistance.SetValue( 0.0f );
                        screen.ghostRedParticle.AddParticle( screen.character[0].pos + new Vector3( 60, 0, -20 ) - screen.camera.scrollPos , Vector3.Zero, 4 );
                    }

                    for(int i = 1;i < screen.playerNum;i++){
                        screen.character[i].SetPos( new Vector3( 10, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                        screen.character[i].vec = Vector3.Zero;
                    }

                    if(bef.howToPlayTime >= TimeSpan.FromSeconds(10)){
                        screen.character[0].SetPos( new Vector3( 638, 0, screen.character[0].Pos().Z ) );
                        screen.character[0].vec = Vector3.Zero;
                        screen.map.FloorListDataRefresh();
                        screen.camera.HowToPlayCameraReset();
                        bef.howToPlayTime = TimeSpan.Zero;
                    }
                    break;
                case GameMain.HowToPlayState.Hint:
                    //ヒント
			        pad.press |= KeyUp;
                    // Hint demo: every racer runs with a fixed lean, and all restart after 5
                    // seconds. This reset loops over character.Length rather than playerNum.
                    switch(index){
                        case 0:pad.lsx = 0.5f;break;
                        case 1:pad.lsx = 1;break;
                        case 2:pad.lsx = 0;break;
                        case 3:pad.lsx = -0.5f;break;
                    }

                    if(bef.howToPlayTime >= TimeSpan.FromSeconds(5)){
                        for(int i = 0;i < screen.character.Length;i++){
                            screen.character[i].SetPos( new Vector3( 638, 0, 20 * (screen.character.Length - 1 - i) + 10 ) );
                            screen.character[i].vec = Vector3.Zero;
                        }
                        screen.map.FloorListDataRefresh();
                        screen.camera.HowToPlayCameraReset();
                        bef.howToPlayTime = TimeSpan.Zero;
                    }
                    break;
            }

            // Character 0's buttons and stick are copied to screen.howToPlayPress and
            // howToPlayLStick. This must happen before InputUpdate calls pad.Clear, which empties
            // them.
            if(index == 0){
                screen.howToPlayPress = pad.press | pad.trig;
                screen.howToPlayLStick = new Vector2( pad.lsx, pad.lsy );
            }
		}

		//===========================================================
		//ハンドル入力
		//===========================================================
		protected override void HandleInput( GameTime gameTime )
		{
            // Turns the pad into motion. Before the goal, the stick's X sets the sway angle and
            // the run, boost and attack buttons act according to state. After goalDone, sway
            // relaxes and the racer keeps running on its own while it stays left of
            // camera-relative X 275.
            if( goalDone == false)
            {
			    //--------------
			    //スウェイ計算
			    //--------------
			    float swayXTarget;
			    if(false){
			        swayXTarget = 0;
				    swayX += (swayXTarget - swayX) * 0.3f;
		        }
			    else{
			        float sub = MathHelper.ToRadians( 40 );
				    // Sway eases 30% of the way toward lsx × 40° on each call. Example: from 0
				    // with lsx 1, the target is 0.698 rad and swayX becomes 0.209.
				    float swayXCur = pad.lsx * sub;
				    swayX += (swayXCur - swayX) * 0.3f;

				    up = Vector3.Transform( Vector3.Up, 
						    Matrix.CreateRotationZ( -swayX ) );
				
				    // up is Up rotated by -swayX about Z, so its dot with Right equals sin(swayX).
				    // A forward lean gives a positive swayXTarget, and a backward lean is cut to
				    // 10%, so leaning back only slows the racer slightly. Example: swayX 0.209
				    // gives about 0.208.
				    swayXTarget = Vector3.Dot( up, Vector3.Right );
				    if(swayXTarget < 0){swayXTarget *= 0.1f;}
			    }

			    //--------------
			    //ダッシュの為の傾斜（正面のみ傾斜値が働く）
			    //--------------
			    float swayXRunBoost = RunMaxSpeed + RunMaxAddSpeed * swayXTarget;

			    // swayXRunBoost, computed above, is the base boost speed: RunMaxSpeed plus the
			    // lean's share of RunMaxAddSpeed. It is computed before these branches, so ground
			    // and air boosts share it.
			    if(IsGround == true){
				    // Ground control applies only to the states from Stand to Run in enum order.
				    // During attacks and knock-downs, ground input is ignored.
				    if(state >= STATE.Stand && state <= STATE.Run){
					    //--------------
					    //キー入力取得
					    //--------------
					    if((((int)pad.index >= 0) && (pad.press & Program.game.systemData.keyConfig[(int)pad.index].buttomRun) != 0) || 
                            (((int)pad.index < 0) && (pad.press & KeyUp) != 0)){
						    // Run adds to vec.X on every call it is held, and the lean adds up to
						    // RunAddSpeed more.
						    vec.X += RunSpeed + RunAddSpeed * swayXTarget;
					    }

					    // Ground Z speed is set from the stick, not added: full up (lsy 1) gives
					    // -MoveZSpeed.
					    vec.Z = MoveZSpeed * -pad.lsy;

					    //--------------
					    //ブーストの判定
					    //--------------
					    if((((int)pad.index >= 0) && (pad.trig & Program.game.systemData.keyConfig[(int)pad.index].buttomBoost) != 0) || 
                            (((int)pad.index < 0) && (pad.trig & KeyC) != 0)){
						    // A boost needs a stored boost and a machine that owns this racer;
						    // remote copies see it through ReadBoostUsePacket. The velocity is
						    // replaced by the lean direction times the boost speed, so a boost
						    // also cancels Z motion.
						    if(IsNetSelf == true && boostNum > 0){
							    //--------------
							    //ブーストの使用
							    //--------------
							    BoostNumAdd( -1, false );

							    //--------------
							    //方向
							    //--------------
							    Vector3 dir = Vector3.Transform( Vector3.Right, Matrix.CreateRotationZ( -swayX ) );

							    //--------------
							    //移動セット
							    //--------------
							    vec = dir * swayXRunBoost * BoostRateSpeed;

							    // Feedback on the owning machine. SetVibration acts only for
							    // humans with a real pad index and vibration turned on.
							    SetVibration( 0, 0, 1, -0.08f );

							    //--------------
							    //アクション
							    //--------------
							    BoostEffect(gameTime);

                                //--------------
                                //ネットワーク
                                //--------------
                                if(screen.networkSession != null && !screen.networkSession.IsDisposed){
                                    // Sent after BoostNumAdd, whose own BoostPointData packet has
                                    // already gone out, so both packets carry the reduced count
                                    // and the current gauge.
                                    SendBoostUsePacket();
                                }
						    }
					    }

					    //--------------
					    //攻撃の判定
					    //--------------
					    if((((int)pad.index >= 0) && (pad.trig & Program.game.systemData.keyConfig[(int)pad.index].buttomAttack) != 0) || 
                            (((int)pad.index < 0) && (pad.trig & KeyEnter) != 0)){
						    //割り振り
                            switch(pad.GetLStick2LPad4()){ 
                                // A direction that matches none of the cases produces no attack.
                                default: break;  

                                case 2:   //左右 
                                    ChangeState( STATE.AttackRight );
                                    break;  

                                case 4:   //下 
                                    ChangeState( STATE.AttackBack );
                                    break;  

                                case 5:   //上 
                                case 6:   //右上
                                    ChangeState( STATE.AttackFront );
                                    break;  

                                case 8:   //左上 
                                    ChangeState( STATE.AttackLeft );
                                    break;  
                            } 
					    }
				    }
			    }
			    //--------------
			    //飛翔中
			    //--------------
			    else if(IsStateJump){
				    //--------------
				    //キー入力取得
				    //--------------
				    if((((int)pad.index >= 0) && (pad.press & Program.game.systemData.keyConfig[(int)pad.index].buttomRun) != 0) || 
                        (((int)pad.index < 0) && (pad.press & KeyUp) != 0)){
					    // In the air, run adds only the lean's share, and the stick adds to Z
					    // instead of setting it, so steering builds up over the jump.
					    vec.X += JumpAddSpeed * swayXTarget;
				    }
				    vec.Z += JumpZSpeed * -pad.lsy;

				    //--------------
				    //ブーストの判定
				    //--------------
				    if((((int)pad.index >= 0) && (pad.trig & Program.game.systemData.keyConfig[(int)pad.index].buttomBoost) != 0) || 
                        (((int)pad.index < 0) && (pad.trig & KeyC) != 0)){
					    // The air boost works like the ground boost but is scaled by
					    // BoostJumpRateSpeed.
					    if(IsNetSelf == true && boostNum > 0){
						    //--------------
						    //ブーストの使用
						    //--------------
						    BoostNumAdd( -1, false );

						    //--------------
						    //方向
						    //--------------
						    Vector3 dir = Vector3.Transform( Vector3.Right, Matrix.CreateRotationZ( -swayX ) );

						    //--------------
						    //移動セット
						    //--------------
						    vec = dir * swayXRunBoost * BoostJumpRateSpeed;

						    SetVibration( 0, 0, 1, -0.08f );

						    //--------------
						    //アクション
						    //--------------
						    BoostEffect(gameTime);

                            //--------------
                            //ネットワーク
                            //--------------
                            if(screen.networkSession != null && !screen.networkSession.IsDisposed){
                                SendBoostUsePacket();
                            }
					    }
				    }

				    //--------------
				    //攻撃の判定
				    //--------------
				    if((((int)pad.index >= 0) && (pad.trig & Program.game.systemData.keyConfig[(int)pad.index].buttomAttack) != 0) || 
                        (((int)pad.index < 0) && (pad.trig & KeyEnter) != 0)){
					    //割り振り
					    ChangeState( STATE.JumpAttack );
				    }
			    }
			}
			else{
			    //--------------
			    //スウェイ計算
			    //--------------
			    float swayXTarget;
			    if(false){
			        swayXTarget = 0;
				    swayX += (swayXTarget - swayX) * 0.3f;
		        }
			    else{
			        float sub = MathHelper.ToRadians( 40 );
			        //----------
                    float ascent = 0;

				    // After the goal the stick is ignored: the target lean is 0, so swayX shrinks
				    // by 30% per call. Here up is built from the racer's rot angles with swayX
				    // added to the pitch, so swayXTarget depends on rot as well.
				    float swayXCur = ascent * sub;
				    swayX += (swayXCur - swayX) * 0.3f;

				    up = Vector3.Transform( Vector3.Up, 
						    Matrix.CreateFromYawPitchRoll( 
							    rot.Y, 
							    rot.X + swayX, 
							    rot.Z ) );
				
				    swayXTarget = Vector3.Dot( up, Vector3.Right );

				    if(swayXTarget < 0){swayXTarget *= 0.1f;}
			    }

			    //--------------
			    //地面設置時
			    //--------------
			    Vector3 camargarPos = pos - screen.camera.scrollPos;
			    // Automatic running continues only while the racer is left of camera-relative X
			    // 275, the same edge the editor uses for its reset.
			    if(camargarPos.X < 275){
			        //--------------
			        //一定の速度で前に進む
			        //--------------
			        if(IsGround == true){
				        if(state >= STATE.Stand && state <= STATE.Run){
					        vec.X += RunSpeed + RunAddSpeed * swayXTarget;
				        }
			        }
			        //--------------
			        //飛翔中
			        //--------------
			        else if(IsStateJump){
					    vec.X += JumpAddSpeed * swayXTarget;
			        }
			    }
			}
		}

		//===========================================================
		//入力更新
		//===========================================================
		protected override void InputUpdate( GameTime gameTime )
		{
		    // Routes input during the Run and Goal screen states. A local human is read only while
		    // the screen is active. Computer, remote-human and client-side computer racers first
		    // get their pad filled, then run HandleInput, then pad.Clear, so buttons ORed in do
		    // not carry into the next frame.
		    if(screen.networkSession == null){
		        //--------------
		        //ソロ
		        //--------------
		        if(screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal){
		            //人間
		            if(com == false){
                        //ユーザーから入力
                        if(screen.IsActive == true){
                            //--------------
                            //ゲーム
                            //--------------
		                    HandleInput( gameTime );
                        }
                    }
		            //ＣＯＭ
		            else{
		                ComInput();
		                HandleInput( gameTime );
						pad.Clear();
		            }
		        }
		    }
		    else{
		        //--------------
		        //マルチ
		        //--------------
		        if(screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal){
                    //人間
		            if(com == false){
		                // IsNet is true when a remote gamer's Tag matches this index, and then the
		                // pad is fed from the last character packet.
		                if(IsNet == false){
		                    //ローカル
                            if(screen.IsActive == true){
                                //--------------
                                //ゲーム
                                //--------------
		                        HandleInput( gameTime );
                            }
		                }
		                else{
		                    //--------------
		                    //ネット
		                    //--------------
		                    //ネット毎の操作取得
		                    NetInput();
		                    HandleInput( gameTime );
							pad.Clear();
		                }
		            }
		            //コンピューター
		            else{
		                //ホスト
		                if(screen.networkSession.IsHost == true){
		                    // Only the host runs the computer driver. Clients approximate the
		                    // computer racer with NetComInput, and the host's character packets
		                    // overwrite its position.
		                    ComInput();
		                    HandleInput( gameTime );
							pad.Clear();
		                }
		                //クライアント
		                else{
		                    NetComInput();
		                    HandleInput( gameTime );
							pad.Clear();
		                }
		            }
		        }
		    }
		}

		//===========================================================
		//マテリアルリアクション（重力、摩擦）更新
		//===========================================================
		protected override void CollisionMaterialUpdate( GameTime gameTime )
		{
            //--------------
            //ネット
            //--------------
            if(IsNetSelf == false){return;}

		    // Floor effects are applied only by the owning machine. Remote copies get them through
		    // the DownUse, JumpUse and boost packets.
		    if(collisionEnable == true){
				switch(mapCollsionMaterial){
				default:
					break;

                case Map.MaterialType.Mat_Down:
					{
					    // A falling floor knocks the racer down unless it is already down or
					    // leaning back by more than 0.05 rad. The knock-down adds 2 to X speed and
					    // sets Y speed to 2, notifies the other machines through DownUse and takes
					    // the PointDownFloor penalty.
					    if(IsStateDownAll == false && swayX >= -0.05f){
						    vec.X += 2;
						    vec.Y = 2;
						    ChangeState( STATE.DownFront );
						    DownUse();
						    HitAction(gameTime);

						    SetVibration( 1, -0.05f, 1, -0.05f );

						    //ペナルティ
						    PointAdd( PointDownFloor );
					    }
					}
					break;

				case Map.MaterialType.Mat_Boost1:		//ダッシュ（１）

				case Map.MaterialType.Mat_Boost3:		//ダッシュ（３）
					// A boost floor pays out once: its index is remembered, and the same floor
					// gives nothing again until another boost floor has been collected.
					if(mapCollsionFloorIndex == itemFloorLastGetFloorIndex){break;}
					itemFloorLastGetFloorIndex = mapCollsionFloorIndex;

					switch(mapCollsionMaterial){
					case Map.MaterialType.Mat_Boost1:
						// action true makes the remote side also play BoostNumAddAction's effect.
						BoostNumAdd( 1, true );
						break;

					case Map.MaterialType.Mat_Boost3:
						BoostNumAdd( 3, true );
						break;
					}

					//--------------
					//アクション
					//--------------
					BoostNumAddAction(gameTime);
					break;

                case Map.MaterialType.Mat_Jump:		//ジャンプ
					//--------------
					//アクション
					//--------------
					JumpUse();
					// JumpUse sets Y speed to 5 and sends it. The light, stars and sound then play
					// on this machine.
					JumpUseAction(gameTime);
					break;

				// Scroll floors shift the position in Z by 2 per call, directly rather than
				// through velocity.
				case Map.MaterialType.Mat_ScroolUp:
					//上に移動
					pos.Z += -2;
					break;

				case Map.MaterialType.Mat_ScroolDown:
					//下に移動
					pos.Z += 2;
					break;
				}
            }
		}

		//===========================================================
		//攻撃コリジョン
		//===========================================================
		public override void CollisionAttack( GameTime gameTime )
		{
			// Hits are tested only in the states from AttackFront through JumpAttack, in enum
			// order.
			if(state < STATE.AttackFront || state > STATE.JumpAttack){return;}

			//--------------
			//通常攻撃
			//--------------
			switch(state){
			case STATE.AttackFront:
			case STATE.AttackLeft:
			case STATE.AttackRight:
			case STATE.AttackBack:
				//5フレーム以上遅くなると当たり無し
				if(model.currentTimeValue.TotalSeconds < (5/60.0)){return;}

				// Ground attacks connect only between 5/60 s and 20/60 s into the animation, about
				// 15 frames at 60 per second. Jump attacks have no such window.
				if(model.currentTimeValue.TotalSeconds > (20/60.0)){return;}
				break;
			}

			//--------------
			//攻撃コリジョンがヒットしたかどうか
			//--------------
			Matrix matRight;
			Matrix matBone = Matrix.Identity;
			Vector3 posBone;
			AvatarBone avatarBone = 0;

			//--------------
			//ボーン判定
			//--------------
			matRight = Matrix.Identity;
			switch(state){
			case STATE.AttackRight:		//右の出っ張る
				avatarBone = AvatarBone.FingerRingRight;
				break;
			case STATE.AttackBack:		//左の出っ張る
				avatarBone = AvatarBone.WristLeft;
			    // The hit point for AttackBack is shifted up along the wrist bone by 0.3.
			    matRight = Matrix.CreateTranslation(0, 0.3f, 0 );
				break;
			case STATE.AttackFront:		//前の出っ張る
				avatarBone = AvatarBone.ToeLeft;
				break;
			case STATE.AttackLeft:		//前の出っ張る（左）
				avatarBone = AvatarBone.FingerRingLeft;
				break;
			case STATE.JumpAttack:		//ジャンプ中
				avatarBone = AvatarBone.ToeLeft;
				break;
			default:
				return;
			}
			// The particle spot is the world position of the attacking bone. The back attack's
			// offset is applied in bone space first, as the translation times the bone matrix. The
			// hit test below uses the collision sphere, not this point.
			model.BoneWorldMatrix( avatarBone, ref matBone );
			matRight = matRight * matBone;
			posBone = matRight.Translation;

			//--------------
			//パーティクルの追加
			//--------------
			screen.attackParticle.AddParticle(posBone, Vector3.Zero);

			//--------------
			//コリジョン計算
			//--------------
			//コリジョンの位置を合わせる
			switch(state){
			case STATE.AttackRight:
				// Each attack copies its own sphere from attackCollsion, chosen by attack kind.
				// The sphere is then moved into camera space by adding pos minus scrollPos.
				attackCollsionCalc.Copy(ref attackCollsion[2]);
				break;

			case STATE.AttackBack:
				attackCollsionCalc.Copy(ref attackCollsion[4]);
				break;

			case STATE.AttackFront:
				attackCollsionCalc.Copy(ref attackCollsion[6]);
				break;

			case STATE.AttackLeft:
				attackCollsionCalc.Copy(ref attackCollsion[8]);
				break;

			case STATE.JumpAttack:
				attackCollsionCalc.Copy(ref jumpAttackCollsion);
				break;
			}

			//移動時の周りの位置を加える
			attackCollsionCalc.pos += pos - screen.camera.scrollPos;

			// Every other racer is tested, so one attack can knock down several.
			for(int i = 0;i < screen.character.Length;i++){
			    if(i != index){
			        Character enemy = screen.character[i];
					// Characters already knocked down, or past the goal, cannot be hit
					// again.
					if(enemy.IsInvincible){continue;}

			        enemyCollsionCalc.Copy(ref enemy.charCollsion);
			        enemyCollsionCalc.posA += enemy.pos - screen.camera.scrollPos;
			        enemyCollsionCalc.posB += enemy.pos - screen.camera.scrollPos;

			        Vector3 hitPos = Vector3.Zero;
			        if(AsCollision.Capsule_Sphere(
				        ref enemyCollsionCalc, 
				        ref attackCollsionCalc,
				        ref hitPos ) == true){
						// The hit is applied only by the machine that owns the victim. Its
						// ChangeState then triggers SendChangeStatePacket from UpdateBefore, so
						// the other machines see the knock-down. Right, back and left attacks
						// knock the victim backward; front and jump attacks knock it forward.
						if(enemy.IsNetSelf == true){

					        switch(state){
					        case STATE.AttackRight:
						        enemy.ChangeState( STATE.DownBack );
						        break;

					        case STATE.AttackBack:
						        enemy.ChangeState( STATE.DownBack );
						        break;

					        case STATE.AttackFront:
						        enemy.ChangeState( STATE.DownFront );
						        break;

					        case STATE.AttackLeft:
						        enemy.ChangeState( STATE.DownBack );
						        break;

					        case STATE.JumpAttack:
						        enemy.ChangeState( STATE.DownFront );
						        break;
					        }

					        //--------------
					        //落下床の使用
					        //--------------
					        enemy.DownUse();

					        //--------------
					        //アクション
					        //--------------
					        enemy.HitAction(gameTime);

					        enemy.SetVibration( 1, -0.05f, 1, -0.05f );

					        //--------------
					        //得点増減
					        //--------------
					        PointAdd( PointAttack );
					        // The attacker gains PointAttack and the victim gets PointDown, each
					        // through PointAdd. The attacker's PointAdd does nothing on a machine
					        // that does not own the attacker.
					        enemy.PointAdd( PointDown );
				        }
			        }
		        }
		    }
		}

		//===========================================================
		//キャラクター同士の押し出し
		//===========================================================
		public override void CollisionCharEffect( GameTime gameTime )
		{
			//--------------
			//エリア変更での影響の初期化
			//--------------
			algoCollsionEffectUp= false;
			// The two area-change flags are cleared on every call, before the invincibility check.
			algoCollsionEffectDown = false;

			//--------------
			//コリジョン
			//--------------
            if(IsInvincible == true){return;}

			// This racer's capsule is moved into camera space only when the first candidate passes
			// the filters, and again after each push.
			bool firstCollisition = false;

			for(int i = 0;i < screen.character.Length;i++){
			    if(i != index){
				    Character e = screen.character[i];
			        if(e.IsInvincible == true){continue;}

					// Racers whose area floor indexes differ by more than one are skipped without
					// a collision test.
					if(Math.Abs(mapCharAreaFloorIndex - e.mapCharAreaFloorIndex) > 1){continue;}

				    if(firstCollisition == false){
				        charCollsionCalc.Copy( ref charCollsion );
				        charCollsionCalc.posA += pos - screen.camera.scrollPos;
				        charCollsionCalc.posB += pos - screen.camera.scrollPos;
				        firstCollisition = true;
				    }

				    enemyCollsionCalc.Copy( ref e.charCollsion );
				    enemyCollsionCalc.posA += e.pos - screen.camera.scrollPos;
				    enemyCollsionCalc.posB += e.pos - screen.camera.scrollPos;

				    Vector3 myPos = Vector3.Zero, nextPos = Vector3.Zero;
				    if(AsCollision.Capsule_Capsule(
						    ref charCollsionCalc, 
						    ref enemyCollsionCalc,
						    ref myPos, 
						    ref nextPos ) == true){
    					
					    Vector3 dist = myPos - nextPos;
					    float length = dist.Length();
					
					    if(length > 0){
					        dist.Normalize();
					    }
					    else{
						    dist = Vector3.UnitZ;
						    length = 0.0001f;
					    }

					    // The overlap is split evenly: this racer moves now, and the opposite move
					    // is queued in the other racer's posAddNext. dist points from the other
					    // racer toward this one. Example: radii 10 and 10 with nearest points 15
					    // apart give (15 − 20) / 2 + 0.0001 = -2.4999, so each racer moves about
					    // 2.5 away. If the points coincide, Z is used as the direction.
					    pos += -dist * ((length - (charCollsion.radius + e.charCollsion.radius)) / 2 + 0.0001f);
					    // Pushes from several racers add up in posAddNext.
					    if(e.posAddNext.HasValue == false){
					        e.posAddNext = dist * ((length - (charCollsion.radius + e.charCollsion.radius)) / 2 + 0.0001f);
					    }
					    else{
					        e.posAddNext += dist * ((length - (charCollsion.radius + e.charCollsion.radius)) / 2 + 0.0001f);
					    }

                        // Recomputed after the move, so the next pair is tested from the corrected
                        // position.
                        charCollsionCalc.Copy( ref charCollsion );
                        charCollsionCalc.posA += pos - screen.camera.scrollPos;
                        charCollsionCalc.posB += pos - screen.camera.scrollPos;
				    }
				}
			}
		}

		//===========================================================
		//チェックポイント獲得アクション
		//===========================================================
		void CheckPointAction( GameTime gameTime, int rank )
		{
		    //--------------
		    //獲得を登録
		    //--------------
			screen.map.checkPointState[checkPointIndex].index[rank] = this;

			//--------------
            //SEの再生
            //--------------
            Program.game.SE_Play( "se_checkpoint" + (rank + 1) );

		    //--------------
		    //アクション
		    //--------------
			Vector3 drawPos = Pos() - screen.camera.scrollPos;
			// Registers the rank, plays the rank sound, adds a light and 30 stars in camera space
			// and adds the rank bonus locally. No packet is sent.
			screen.AddPointLightEffect(gameTime, 1.0f, drawPos, 60.0f, new Vector3(1, 1, 0.5f), 0.8f, 1.0f, 0.0f );
			screen.starParticle.AddParticle(drawPos, Vector3.Zero, 

				30);


		    //--------------
		    //総合ポイントの加算
		    //--------------
		    PointAddAction( PointCheckPointRank[rank] );
			point += PointCheckPointRank[rank];
		}

		//===========================================================
		//ゴールポイント獲得アクション
		//===========================================================
		void GoalAction( GameTime gameTime, int rank )
		{
		    //--------------
		    //獲得を登録
		    //--------------
			screen.map.goalPointState.index[rank] = this;

			//--------------
            //SEの再生
            //--------------
            Program.game.SE_Play( "se_checkpoint" + (rank + 1) );

		    //--------------
		    //アクション
		    //--------------
			Vector3 drawPos = Pos() - screen.camera.scrollPos;
			// Same as CheckPointAction but for the goal table. It also switches the screen to Goal
			// and sets goalDone, and sends nothing.
			screen.AddPointLightEffect(gameTime, 1.0f, drawPos, 60.0f, new Vector3(1, 1, 0.5f), 0.8f, 1.0f, 0.0f );
			screen.starParticle.AddParticle(drawPos, Vector3.Zero, 

				30);

		    //--------------
		    //得点増減
		    //--------------
            PointAddAction( PointGoalRank[rank] );
			point += PointGoalRank[rank];

		    //--------------
		    //ステートの変更
		    //--------------
			screen.state = GameMain.STATE.Goal;
			goalDone = true;
		}

		//===========================================================
		//振動設定
		//===========================================================
		protected override void SetVibration( float left, float leftAdd, float right, float rightAdd )
		{
		    // Rumble is skipped for computer racers, for pads with a negative index (which have no
		    // keyConfig entry) and when vibration is turned off.
		    if(com == false && 
		        (int)pad.index >= 0 && 
		        Program.game.systemData.keyConfig[(int)pad.index].vibration == true ){
			    pad.SetVibration( left, leftAdd, right, rightAdd );
		    }
		}

		//===========================================================
		//得点の増減
		//===========================================================
		public override void PointAdd( int add )
		{
		    // Below Result the race is running, so only the owner changes points and broadcasts
		    // them. On the results screen the change is applied locally.
		    if(screen.state < GameMain.STATE.Result){
		        //ゲーム中
                //--------------
                //ネットワーク
                //--------------
                if(IsNetSelf == false){return;}

			    // Before Result, points change only on the owning machine. The pop-up starts with
			    // the same amount, and the change is sent as a short to each remote gamer, where
			    // ReadPointPacket repeats both. The (short) cast keeps only the low 16 bits.
			    PointAddAction( add );
			    point += add;

                //--------------
                //ネットワーク
                //--------------
                if(screen.networkSession != null){
                    LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
                    if(lUp != null){
                        foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                            if(g.IsDisposed == true){continue;}
                            byte data;
                            data = (byte)GameMain.PacketType.PointData;
                            data |= (byte)(index << 4);
                            screen.packetWriter.Write(data);
                            screen.packetWriter.Write((short)add);

                            lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                        }
                    }
                }
            }
            else{
		        //リザルト
			    PointAddAction( add );
			    // On the results screen the change is applied locally only.
			    point += add;
            }
		}

		//===========================================================
		//得点の増減アクション
		//===========================================================
		public override void PointAddAction( int add )
		{
			// Starts the floating point text, 3 seconds long: "+5" for 5, "-3" for -3 and "0" for
			// zero. The origin is the text's centre, so it scales around the middle.
			pointAdd = add;
			pointAddTime = TimeSpan.Zero;
			pointAddEndTime = TimeSpan.FromSeconds(3);
			pointAddString = pointAdd > 0 ? "+" + pointAdd : "" + pointAdd;
			pointAddOrigin = Program.game.pointFont.MeasureString( pointAddString ) / 2;
		}

		//===========================================================
		//得点の表示
		//===========================================================
		public override void PointDisp( int disp )
		{
			// Shows a plain total for 2 seconds. The draw spot is the racer's X and Z with Y
			// forced to 1000, projected to the screen once here; DrawPoint uses this stored spot
			// on the results screen.
			pointAdd = disp;
			pointAddTime = TimeSpan.Zero;
			pointAddEndTime = TimeSpan.FromSeconds(2);
			pointAddString = "" + pointAdd;
			pointAddOrigin = Program.game.pointFont.MeasureString( pointAddString ) / 2;

            //--------------
            //位置を保存
            //--------------
            Vector3 drawPos = pos;
            drawPos.Y = 1000;
            pointDrawPos2D = screen.camera.GetScreenPosition( drawPos );

            if(screen.state < GameMain.STATE.Result){return;}

            //--------------
            //得点の表示位置
            //--------------
            int upCharCount = 0;
            foreach(Character ch in screen.character){
                if(ch.resultBoxtusyuto == true){upCharCount++;}
            }
            // On results, each racer flagged resultBoxtusyuto raises the text by 50 pixels, so two
            // flagged racers lift it by 100.
            pointDrawPos2D.Y -= upCharCount * 50;
		}

		//===========================================================
		//ダッシュゲージの増減アクション
		//===========================================================
		public void BoostGageAdd( float add )
		{
		    if(screen.state < GameMain.STATE.Result){
		        //ゲーム中
                //--------------
                //ネットワーク
                //--------------
                if(IsNetSelf == false){return;}

			    // Gauge changes follow the same owner rule as points. They go out as a
			    // BoostPointData packet carrying the current count, the new gauge and an action
			    // byte of 0.
			    boostGage += add;

                //--------------
                //ネットワーク
                //--------------
                if(screen.networkSession != null){
                    LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
                    if(lUp != null){
                        foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                            if(g.IsDisposed == true){continue;}
                            byte data;
                            data = (byte)GameMain.PacketType.BoostPointData;
                            data |= (byte)(index << 4);
                            screen.packetWriter.Write(data);
                            screen.packetWriter.Write((short)boostNum);
                            screen.packetWriter.Write(boostGage);
                            screen.packetWriter.Write((byte)(0));

                            lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                        }
                    }
                }
            }
            else{
		        //リザルト
			    boostGage += add;
            }
		}

		//===========================================================
		//ダッシュ数の増減アクション
		//===========================================================
		public void BoostNumAdd( int add, bool action )
		{
		    // screen.state below Result means the race is running, and only the owning machine may
		    // change boost and broadcast it. From Result upward (results) the change is applied
		    // locally with no packet.
		    if(screen.state < GameMain.STATE.Result){
		        //ゲーム中
                //--------------
                //ネットワーク
                //--------------
                if(IsNetSelf == false){return;}

				//アクション前にやらないと前の変更を取得することになるので必須
				BoostNumChangeAction();

			    // The count is not clamped here. The boost uses in HandleInput check boostNum > 0
			    // before subtracting one.
			    boostNum += add;

                //--------------
                //ネットワーク
                //--------------
                if(screen.networkSession != null){
                    LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
                    if(lUp != null){
                        foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                            if(g.IsDisposed == true){continue;}
                            byte data;
                            data = (byte)GameMain.PacketType.BoostPointData;
                            data |= (byte)(index << 4);
                            screen.packetWriter.Write(data);
                            screen.packetWriter.Write((short)boostNum);
                            screen.packetWriter.Write(boostGage);
                            // action 1 asks ReadBoostPointPacket to play the pick-up effect. The
                            // receiver plays the number pulse whenever the received count differs
                            // from its own.
                            screen.packetWriter.Write((byte)(action == true ? 1 : 0));

                            lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                        }
                    }
                }
            }
            else{
				//アクション前にやらないと前の変更を取得することになるので必須
				BoostNumChangeAction();

		        //リザルト
			    boostNum += add;
            }
		}

		//===========================================================
		//ダッシュ数の増減アクション
		//===========================================================
		public void BoostNumAddAction(GameTime gameTime)
		{
			//光る
			Vector3 drawPos = model.WorldMatrix().Translation;
			// The light sits 20 units above the model origin, and ten stars start at the origin
			// itself.
			drawPos.Y += 20;

			screen.AddPointLightEffect(gameTime, 1.0f, drawPos, 60.0f, new Vector3(0.8f, 0.8f, 0.2f), 0.8f, 1.0f, 0.0f );

			for(int i = 0;i < 10;i++){
				screen.starParticle.AddParticle(model.WorldMatrix().Translation, Vector3.Zero);
			}

			Program.game.SE_Play( "se_item" );
		}

		//===========================================================
		//ダッシュ数の変更アクション
		//===========================================================
		public void BoostNumChangeAction()
		{
			// Restarts the 0.2-second pulse of the boost number, which DrawOverlay plays while
			// boostAddTime is below boostAddEndTime.
			boostAddTime = TimeSpan.Zero;
			boostAddEndTime = TimeSpan.FromSeconds(0.2);
		}

		//===========================================================
		//ジャンプ床のアクション
		//===========================================================
		protected void JumpUse()
		{
            // Jump floor: only the owner sets Y speed to 5 and sends the whole velocity, which
            // ReadJumpUsePacket copies. From Result upward nothing happens here.
            if(screen.state < GameMain.STATE.Result){
                //ネット
                if(IsNetSelf == false){return;}

		        vec.Y = 5;

                //--------------
                //ネットワーク
                //--------------
                if(screen.networkSession != null){
                    LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
                    if(lUp != null){
                        foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                            if(g.IsDisposed == true){continue;}
                            byte data;
                            data = (byte)GameMain.PacketType.JumpUseData;
                            data |= (byte)(index << 4);
                            screen.packetWriter.Write(data);
                            screen.packetWriter.Write(vec);

                            lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                        }
                    }
                }
            }
		}

		//===========================================================
		//ジャンプ床のアクション（演出）
		//===========================================================
		protected void JumpUseAction(GameTime gameTime)
		{
			//光る
			Vector3 drawPos = model.WorldMatrix().Translation;
			drawPos.Y += 20;

			screen.AddPointLightEffect(gameTime, 1.0f, drawPos, 60.0f, new Vector3(0.8f, 0.8f, 0.2f), 0.8f, 1.0f, 0.0f );

			for(int i = 0;i < 10;i++){
				screen.starParticle.AddParticle(model.WorldMatrix().Translation, Vector3.Zero);
			}

			Program.game.SE_Play( "se_boost" );
		}

		//===========================================================
		//落下床のアクション
		//===========================================================
		protected void DownUse()
		{
			//--------------
			//ネットワーク
			//--------------
			if(screen.state < GameMain.STATE.Result){
                if(IsNetSelf == false){return;}

                //--------------
                //ネットワーク
                //--------------
                if(screen.networkSession != null){
                    LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
                    if(lUp != null){
                        foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                            if(g.IsDisposed == true){continue;}
                            byte data;
                            data = (byte)GameMain.PacketType.DownUseData;
                            data |= (byte)(index << 4);
                            // The packet carries only the header, and the receiver plays
                            // HitAction. The knock-down state itself travels in the state-change
                            // packet.
                            screen.packetWriter.Write(data);

                            lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                        }
                    }
                }
            }
		}

		//===========================================================
		//描画（得点）
		//===========================================================
		public void DrawPoint( GameTime gameTime )
		{
			//--------------
			//リザルトでは個別表に表示しないので不要
			//--------------
            if(Program.game.runData.gameMode != RunData.GameMode.ScoreAttack){return;}

			//--------------
			//得点のアニメーション
			//--------------
			if(pointAddTime >= pointAddEndTime){return;}
			// rate runs from 0 to 1 over the pop-up's life: colour and alpha fade toward 0 and the
			// scale grows. Example: halfway through, rate 0.5 gives alpha 0.5 and an in-race scale
			// of 0.625.
			float rate = (float)(pointAddTime.TotalMilliseconds / pointAddEndTime.TotalMilliseconds);

			//--------------
			//得点表示（ゲーム）
			//--------------
			if(screen.state < GameMain.STATE.Result){
			    //--------------
			    //２Ｄの描画位置
			    //--------------
			    Color col;
			    // Gains are drawn bluish and losses reddish; zero gets the loss colour.
			    if(pointAdd > 0){
    				col = new Color( 0.5f * (1 - rate), 0.5f * (1 - rate), 1 * (1 - rate), 1 * (1 - rate) );
    			}
			    else{
    				col = new Color( 1 * (1 - rate), 0.5f * (1 - rate), 0.5f * (1 - rate), 1 * (1 - rate) );
    			}

			    Vector2 drawPos2D;
			    Vector3 drawPos = Pos() - screen.camera.scrollPos;
			    drawPos2D = screen.camera.GetScreenPosition(drawPos);
				// In a race the text follows the racer, 100 pixels above its projected position.
				drawPos2D.Y -= 100;

				//描画する
				float scale = 0.5f + 0.25f * rate;
				Program.game.spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, screen.primitive2DEffect );

				// A black copy offset by one pixel is drawn first as a drop shadow.
				Program.game.spriteBatch.DrawString( Program.game.pointFont, pointAddString, 
					new Vector2( drawPos2D.X + 1, drawPos2D.Y + 1 ), new Color( 0, 0, 0, 1 * (1 - rate) ), 
					0, pointAddOrigin, scale, SpriteEffects.None, 0 );

				Program.game.spriteBatch.DrawString( Program.game.pointFont, pointAddString, 
					drawPos2D, col, 
					0, pointAddOrigin, scale, SpriteEffects.None, 0 );

				Program.game.spriteBatch.End();
            }
			//--------------
			//得点表示（リザルト）
			//--------------
            else{
			    //--------------
			    //２Ｄの描画位置は更新データでの位置を使う
			    //--------------
			    Color col = new Color( 1 * (1 - rate), 0.5f * (1 - rate), 0.5f * (1 - rate), 1 * (1 - rate) );

				//描画する
				float scale = 1 + 0.5f * rate;
				// Results use the spot saved by PointDisp, a larger scale growing from 1 to 1.5
				// and always the reddish colour.
				Program.game.spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone );

				Program.game.spriteBatch.DrawString( Program.game.pointFont, pointAddString, 
					new Vector2( pointDrawPos2D.X + 1, pointDrawPos2D.Y + 1 ), new Color( 0, 0, 0, 1 * (1 - rate) ), 
					0, pointAddOrigin, scale, SpriteEffects.None, 0 );

				Program.game.spriteBatch.DrawString( Program.game.pointFont, pointAddString, 
					pointDrawPos2D, col, 
					0, pointAddOrigin, scale, SpriteEffects.None, 0 );

				Program.game.spriteBatch.End();
			}

			//--------------
			//アニメーションの更新
			//--------------
			if(screen.IsActiveGame == true){
				// The timer advances after drawing and only while the game is active, so a paused
				// pop-up stays frozen.
				pointAddTime += gameTime.ElapsedGameTime;
			}
		}

		//===========================================================
		//描画（オーバーレイ）
		//===========================================================
		public void DrawOverlay( GameTime gameTime )
		{
            // Status panel, drawn only before Result.
            if(screen.state < GameMain.STATE.Result){
                int drawCount = 4;

			    Rectangle viewport = Program.game.viewport.TitleSafeArea;
			    // The title-safe width is split into four equal slots, and the panel sprite is
			    // centred in slot index. Example: width 1152 gives 288 per slot, and a 256-wide
			    // sprite lands at X = Left + index × 288 + 128 + 16.
			    screen.characterStatus.pos.X = viewport.Left + (index * (viewport.Width / drawCount)) + screen.characterStatus.sourceRectangle.Width / 2 + ((viewport.Width / drawCount) - screen.characterStatus.sourceRectangle.Width) / 2;
			    // Centres the sprite vertically at the top, with 4 extra pixels when the safe area
			    // starts at 0.
			    screen.characterStatus.pos.Y = viewport.Top + screen.characterStatus.sourceRectangle.Height / 2 + (viewport.Top == 0 ? 4 : 0);
			    screen.characterStatus.Draw();

			    //描画にも使っている
			    screen.characterBoostGage[1].pos.X = screen.characterStatus.pos.X + 22 + boostGageDisp / 1 * (46);
			    // Gauge bar: the middle piece moves right by 46 × fill and stretches to 5.75 ×
			    // fill + 0.1. The two end caps sit 8 × 5.75 × fill to either side, the right one
			    // turned 180°. Example: fill 0.5 puts the bar 45 right of the panel at scale
			    // 2.975, with caps 23 to either side.
			    screen.characterBoostGage[1].pos.Y = screen.characterStatus.pos.Y + 20;
			    screen.characterBoostGage[1].scale.X = boostGageDisp / 1 * 5.75f + 0.1f;
			    screen.characterBoostGage[1].scale.Y = 1;
				screen.characterBoostGage[1].Draw();

			    screen.characterBoostGage[0].pos.X = screen.characterBoostGage[1].pos.X - 8 * (boostGageDisp / 1 * 5.75f);
			    screen.characterBoostGage[0].pos.Y = screen.characterStatus.pos.Y + 20;
			    screen.characterBoostGage[0].rot = 0;
				screen.characterBoostGage[0].Draw();

			    screen.characterBoostGage[0].pos.X = screen.characterBoostGage[1].pos.X + 8 * (boostGageDisp / 1 * 5.75f);
			    screen.characterBoostGage[0].pos.Y = screen.characterStatus.pos.Y + 20;
			    screen.characterBoostGage[0].rot = MathHelper.ToRadians(180);
				screen.characterBoostGage[0].Draw();

				//--------------
				//ダッシュ数の文字列
				//--------------
				Program.game.spriteBatch.Begin();
				// The count string is rebuilt only when the count changes; the constructor's
				// boostNumPrev of -1 forces this on the first frame.
				if(boostNumPrev != boostNum){
					boostNumPrev = boostNum;
					boostNumString = "" + boostNum;
				}

			    //--------------
			    //前回のアクションの実行時間（多分実時間）
			    //--------------
				float scale = 1;
				// During the 0.2-second pulse the number scales down from 1.25 to 1. This timer
				// also advances only while the game is active.
				if(boostAddTime < boostAddEndTime){
					float rate = (float)(boostAddTime.TotalMilliseconds / boostAddEndTime.TotalMilliseconds);
					scale = 1 + (1 - rate) * 0.25f;

					//--------------
					//アニメーションの更新
					//--------------
	                if(screen.IsActiveGame == true){
					    boostAddTime += gameTime.ElapsedGameTime;
                    }
				}

	            // An origin at the full text size anchors the number's bottom-right corner at the
	            // given point.
	            Vector2 dim = Program.game.overlayFont.MeasureString( boostNumString );
				Program.game.spriteBatch.DrawString( Program.game.overlayFont, boostNumString, 
					new Vector2( (int)screen.characterStatus.pos.X + 118, (int)screen.characterStatus.pos.Y + 24 ), Color.White, 
					0, new Vector2( dim.X, dim.Y ), scale, SpriteEffects.None, 0 );

				//--------------
				//名前
				//--------------
	            Vector2 nameDim = Program.game.menuFont.MeasureString( name );
				// The name is drawn shadow first, in 70% black one pixel down-right, at 0.8 scale
				// and anchored at its bottom-left.
				Program.game.spriteBatch.DrawString( Program.game.menuFont, name, 
					new Vector2( (int)screen.characterStatus.pos.X - 68 + 1, (int)screen.characterStatus.pos.Y - 2 + 1 ), new Color( 0, 0, 0, 0.7f ), 
					0, new Vector2( 0, nameDim.Y ), 0.8f, SpriteEffects.None, 0 );
				Program.game.spriteBatch.DrawString( Program.game.menuFont, name, 
					new Vector2( (int)screen.characterStatus.pos.X - 68, (int)screen.characterStatus.pos.Y - 2 ), Color.White, 
					0, new Vector2( 0, nameDim.Y ), 0.8f, SpriteEffects.None, 0 );

				//--------------
				//Gamerpic
				//--------------
				if(com == false && screen.gameDataList.chara[index].GamerIcon != null){
				    //ここからマジックナンバー
					Rectangle rect = new Rectangle( (int)screen.characterStatus.pos.X - 126, (int)screen.characterStatus.pos.Y - 25, 54, 54 );
					// Humans with a gamer picture get it drawn at 54 × 54 to the left of the
					// panel.
					Program.game.spriteBatch.Draw( screen.gameDataList.chara[index].GamerIcon, rect, Color.White);
				}

				Program.game.spriteBatch.End();
            }
		}

		//==========================================================
		//ＮＥＴ遅延処理
		//==========================================================
		protected void NetLateUpdate( int netLateUpdateCount, GameTime gameTime )
		{
			// Catches a remote racer up after a late packet. The stored input is fed in, and
			// HandleInput plus MoveUpdate run once per frame of latency. The pad is then cleared
			// and swayX restored, so the replayed steps do not change the received lean.
			if(netLateUpdateCount > 0){
		        if(screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal){
					//--------------
					//操作の記憶
					//--------------
					float swayBef = swayX;
					// posbef is set to the received position before the replay steps move the
					// racer.
					posbef = pos;

                    //--------------
                    //送られてきたキー操作を糧に処理する
                    //--------------
		            if(com == false){
		                NetInput();
		            }
		            else{
		                NetComInput();
		            }
                    //--------------

					for(int j = 0;j < netLateUpdateCount;j++){
						//--------------
						//リーク分処理
						//--------------
						HandleInput( gameTime );
						MoveUpdate( gameTime );
					}
					pad.Clear();

					swayX = swayBef;
				}
			}
			netLateUpdateCount = 0;
		}

		//===========================================================
		//キャラクターパケットの書き込み
		//===========================================================
		public void WriteCharacterPacket( PacketWriter packetWriter, GameTime gameTime )
		{
			// Character packet layout: header, send time in seconds as a float, pos, vec, swayX,
			// then for human racers a run byte and the stick as a Vector2. ReadCharacterPacket
			// reads the same order.
			byte data;
			data = (byte)GameMain.PacketType.CharacterData;
			data |= (byte)(index << 4);
			packetWriter.Write(data);

			packetWriter.Write((float)gameTime.TotalGameTime.TotalSeconds);
			packetWriter.Write(pos);
			packetWriter.Write(vec);
			packetWriter.Write(swayX);
		    // Computer racers send no pad values; receivers drive them with NetComInput instead.
		    if(com == false){
		        bool run = (((int)pad.index >= 0) && (pad.press & Program.game.systemData.keyConfig[(int)pad.index].buttomRun) != 0) || 
		                    (((int)pad.index < 0) && (pad.press & KeyUp) != 0);
				packetWriter.Write( (byte)(run == true ? 1 : 0) );
				packetWriter.Write(new Vector2(pad.lsx, pad.lsy));
			}
		}

		//===========================================================
		//キャラクターパケットの読み込み
		//===========================================================
		public void ReadCharacterPacket( PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
			// The received pos, vec and swayX overwrite the local ones, and the latency estimate
			// then decides how many frames to replay.
			packetSendTime = packetReader.ReadSingle();

			//遅延を計算
			latency = screen.networkSession.SimulatedLatency + TimeSpan.FromTicks(sender.RoundtripTime.Ticks / 2);

			//パケット受け取り
			sendState.pos = packetReader.ReadVector3();
			sendState.vec = packetReader.ReadVector3();
			sendState.swayX = packetReader.ReadSingle();
			// The pad fields default to no input and are read only if bytes remain, so a packet
			// without them still parses.
			sendState.padRun = false;
			sendState.padLs = Vector2.Zero;
		    if(com == false){
        		if(packetReader.Position < packetReader.Length){
				    sendState.padRun = (packetReader.ReadByte() != 0);
				}
        		if(packetReader.Position < packetReader.Length){
				    sendState.padLs = packetReader.ReadVector2();
				}
			}

			pos = sendState.pos;
			vec = sendState.vec;
			swayX = sendState.swayX;

			//経過時間
			float totalSeconds = (float)gameTime.TotalGameTime.TotalSeconds;

			//送信からの時間
			float timeDelta = totalSeconds - packetSendTime;


			//クロック差計算
			clockDelta.AddValue(timeDelta);
			// Latency is the simulated latency plus half the round trip, corrected by how far this
			// packet's time gap differs from the running average gap in clockDelta. That removes
			// the fixed clock offset between the two machines.
			float delta = timeDelta - clockDelta.AverageValue;

			//送信からの時にクロック差を加算
			latency += TimeSpan.FromSeconds(delta);

			//パケットが遅くなった分の速度を上げる
			float sub = (float)(latency.TotalMilliseconds / Program.game.TargetElapsedTime.TotalMilliseconds);
			// sub is the latency in frames. Example: 66.7 ms at a 16.7 ms frame gives 4, so
			// curSmoothing is 0.2 + 0.7 × 4 / 8 = 0.55 and four frames are replayed. The results
			// are clamped to 0.2–0.9 and to 0–20 frames.
			float curSmoothing = 0.2f + 0.7f * (sub / 8);
			curSmoothing = MathHelper.Clamp( curSmoothing, 0.2f, 0.9f );
			// currentSmoothing moves only 20% of the way toward the new value per packet.
			currentSmoothing = MathHelper.Lerp( currentSmoothing, curSmoothing, 0.2f );

			//最大20リークまで遅延に対応
			int netLateUpdateCount = (int)MathHelper.Clamp(sub, 0, 20);

            //--------------
            //送られてきたキー操作を糧に処理する
            //--------------
			NetLateUpdate( netLateUpdateCount, gameTime );
			//--------------
		}

		//===========================================================
		//ステート変更のパケットの読み込み
		//===========================================================
		public void ReadChangeStatePacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
			// The state byte is cast straight to STATE, and a knock-down state also plays
			// HitAction here.
			STATE setState = (STATE)packetReader.ReadByte();
			ChangeState( setState );

			switch(state){
			case STATE.DownFront:
			case STATE.DownBack:
				HitAction(gameTime);
				break;
			}
		}

		//===========================================================
		//コースアウトのパケットの読み込み
		//===========================================================
		public void ReadCourseOutPacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
			// Same reposition as CourseOutCheck, computed from this machine's camera. The racer is
			// put airborne in Jump with UnGroundCountNum, and the penalty arrives separately in
			// point and boost packets.
			pos.X = CourseReturnX + screen.camera.GetMove().X + screen.camera.scrollPos.X;
			pos.Y = CourseReturnY + screen.camera.GetMove().Y + screen.camera.scrollPos.Y;
			posbef = pos;
			vec.X = CourseReturnVecX;
			vec.Y = CourseReturnVecY;
			vec.Z = 0;
			pos += vec;

			//着地にしておく
			groundEnable = false;
			ungroundCount = UnGroundCountNum;
			ChangeState( STATE.Jump );

			//SEの再生
			Program.game.SE_Play( "se_courseout" );
		}

		//===========================================================
		//ポイントのパケットの読み込み
		//===========================================================
		public void ReadPointPacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
			// Read as a short, matching the write in PointAdd.
			int add = packetReader.ReadInt16();
			PointAddAction( add );
			point += add;
		}

		//===========================================================
		//ブーストポイントのパケットの読み込み
		//===========================================================
		public void ReadBoostPointPacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
			//----------
			//ダッシュゲージ
			//----------
			int boostOld = this.boostNum;
		    // The count and gauge are overwritten with the sender's values. The pick-up effect
		    // plays when the action byte is set, and the number pulse plays when the count
		    // changed.
		    this.boostNum = packetReader.ReadInt16();
		    this.boostGage = packetReader.ReadSingle();

		    //----------
			//アクション
		    //----------
		    byte action = packetReader.ReadByte();
			if(action != 0){
				//----------
				BoostNumAddAction(gameTime);
			}
			if(boostOld != boostNum){
				//----------
				BoostNumChangeAction();
			}
		}

		//===========================================================
		//チェックポイントのパケットの読み込み
		//===========================================================
		public void ReadCheckPointPacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
		    // The local index here is the check point number, not the character index. It and the
		    // rank are bounds-checked against the local tables and the bonus table before anything
		    // is written, so an out-of-range packet is ignored.
		    int rank = packetReader.ReadByte();
		    int index = packetReader.ReadInt16();
			if(index < 0 || index >= screen.map.checkPointState.Length){return;}
			if(rank < 0 || rank >= screen.map.checkPointState[index].index.Length || rank >= PointCheckPointRank.Length){return;}
			screen.map.checkPointState[index].index[rank] = this;

			//--------------
            //SEの再生
            //--------------
            Program.game.SE_Play( "se_checkpoint" + (rank + 1) );

		    //--------------
		    //総合ポイントの加算
		    //--------------
		    PointAddAction( PointCheckPointRank[rank] );
			point += PointCheckPointRank[rank];
		}

		//===========================================================
		//ゴールポイントのパケットの読み込み
		//===========================================================
		public void ReadGoalPacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
		    // The total sent is the value before the goal bonus. It replaces the local point, and
		    // the bonus is added again below. Only the rank is bounds-checked.
		    int rank = packetReader.ReadByte();
		    int point = packetReader.ReadInt32();
			if(rank < 0 || rank >= screen.map.goalPointState.index.Length || rank >= PointGoalRank.Length){return;}

			this.point = point;

		    //--------------
		    //獲得を登録
		    //--------------
			screen.map.goalPointState.index[rank] = this;

			//--------------
            //SEの再生
            //--------------
            Program.game.SE_Play( "se_checkpoint" + (rank + 1) );

		    //--------------
		    //得点増減
		    //--------------
            PointAddAction( PointGoalRank[rank] );
			this.point += PointGoalRank[rank];

		    //--------------
		    //ステートの変更
		    //--------------
			screen.state = GameMain.STATE.Goal;
			goalDone = true;
		}

		//===========================================================
		//ブーストの使用のパケットの読み込み
		//===========================================================
		public void ReadBoostUsePacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
			//----------
			//ダッシュゲージ
			//----------
		    this.boostNum = packetReader.ReadInt16();
		    // Carries the count and gauge after the use. The effect and the number pulse play
		    // without changing velocity; the next character packet overwrites vec.
		    this.boostGage = packetReader.ReadSingle();

			//----------
			//アクション
			//----------
			BoostEffect(gameTime);

			//----------
			//ダッシュ数の増減アクション
			//----------
			BoostNumChangeAction();
		}

		//===========================================================
		//ジャンプ床の使用のパケットの読み込み
		//===========================================================
		public void ReadJumpUsePacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
		    // The whole velocity is copied from the jump floor's owner, then the light, stars and
		    // jump sound play.
		    vec = packetReader.ReadVector3();

			//--------------
			//アクション
			//--------------
			JumpUseAction(gameTime);
		}

		//===========================================================
		//落下床の使用のパケットの読み込み
		//===========================================================
		public void ReadDownUsePacket( GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender )
		{
			//--------------
			//アクション
			//--------------
			HitAction(gameTime);
		}

		//===========================================================
		//ステート変更のパケットの書き込み
		//===========================================================
		protected void SendChangeStatePacket( STATE updateState )
		{
			// Only attack and knock-down states are broadcast, and the byte written is the current
			// state field.
			switch(state){
			case STATE.AttackFront:
			case STATE.AttackLeft:
			case STATE.AttackRight:
			case STATE.AttackBack:
			case STATE.JumpAttack:
			case STATE.DownFront:
			case STATE.DownBack:
                LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
                if(lUp != null){
                    foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                        if(g.IsDisposed == true){continue;}
                        byte data;
                        data = (byte)GameMain.PacketType.ChangeStateData;
                        data |= (byte)(index << 4);
                        screen.packetWriter.Write(data);
                        screen.packetWriter.Write((byte)state);

                        lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                    }
                }
                break;
			}
		}

		//===========================================================
		//ブーストの使用のパケットの書き込み
		//===========================================================
		protected void SendBoostUsePacket()
		{
            // Sends the count and gauge after a boost use to each remote gamer, only when gamer is
            // a local gamer. Callers check the session first, because networkSession is used here
            // without a null check.
            LocalNetworkGamer lUp = gamer as LocalNetworkGamer;
            if(lUp != null){
                foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                    if(g.IsDisposed == true){continue;}
                    byte data;
                    data = (byte)GameMain.PacketType.BoostUseData;
                    data |= (byte)(index << 4);
                    screen.packetWriter.Write(data);
                    screen.packetWriter.Write((short)boostNum);
                    screen.packetWriter.Write(boostGage);

                    lUp.SendData( screen.packetWriter, SendDataOptions.Reliable, g );
                }
	        }
		}

        //===========================================================
        //プロパティ
        //===========================================================
		//入力はネットワークから（IsNetSelfから派生）
		protected virtual bool IsNet{
			get
			{
                // True when this character index belongs to a remote gamer, matched through each
                // gamer's Tag.
                if(screen.networkSession == null){return false;}

                foreach(NetworkGamer g in screen.networkSession.RemoteGamers){
                    if((int)g.Tag == index){return true;}
                }
				return false;
			}
		}

		//===========================================================
		//ローカルプレイヤー（ネットプレイではClientでもHostでもローカルの場合）
		//===========================================================
		protected virtual bool IsNetSelf
		{
			get
			{
                // No session, or a disposed one, makes every racer local. The host owns every
                // racer that is not remote, computers included, while a client owns only its local
                // human racers.
                if(screen.networkSession == null || (screen.networkSession != null && screen.networkSession.IsDisposed == true)){return true;}

				return (screen.networkSession.IsHost && !IsNet) ||
						(!screen.networkSession.IsHost && !IsNet && algoType == AlgoType.Player);
			}
		}

		//===========================================================
		//ネットワーク：ホスト
		//===========================================================
		protected virtual bool IsNetHost
		{
			get
			{
			    // Also true without a session, so offline games judge check points locally.
			    return screen.networkSession == null ||  screen.networkSession.IsHost == true;
			}
		}

	    //====================================================
	    //コンピュータープレイヤーをプレイヤーに変えるメソッド
	    //====================================================
	    public void ChangeComPlayer()
	    {
	        // Turns a human racer into a computer one, and leaves a racer that is already a
	        // computer as it is. It gets a pad with index -1, algoType Com, reset smoothing and a
	        // rebuilt model. In a session it is bound to the host gamer, matching the
	        // constructor's rule for computers.
	        if(com == true){return;}

		    //--------------
		    //パッド
		    //--------------
		    pad = new AsPad( (PlayerIndex)(-1) );
		    
		    //--------------
		    //名前
		    //--------------
		    name = screen.gameDataList.chara[index].GamerTag;

		    //--------------
		    //コンピュータープレイ
		    //--------------
		    com = true;
            algoType = com == true ? AlgoType.Com :  AlgoType.Player;
            currentSmoothing = 0;

		    //--------------
		    //モデル
		    //--------------
            CreateModel( screen.gameDataList.chara[index].AvatarDescription );

		    //--------------
		    //ネット
		    //--------------
            if(screen.networkSession != null){
                //ＣＰＵならネットゲーマーはホストゲーマー
                foreach(NetworkGamer g in screen.networkSession.AllGamers){
                    if(g.IsHost == true){
                        gamer = g;
                        break;
                    }
                }
            }
		}
	}
}
