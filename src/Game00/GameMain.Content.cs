/*
 * Builds and tears down the resources of one game screen: deferred-shading render targets and
 * effects, particle systems, the map, characters, HUD sprites, ghost times and two worker threads
 * for character–map collision. LoadContent runs in a fixed order: render targets before the
 * effects that bind them, the camera before the particles that read its scrollPos, and playerNum
 * before the characters and point-light instance buffers sized by it. In a network session it then
 * blocks until host and clients have swapped ready and start packets, each side with a timeout.
 * UnloadContent removes the event handler chosen in LoadContent, disposes the GPU resources and
 * stops the worker threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

using AsLib;
using Main;

namespace Main.Game00 {
	public partial class GameMain : GameplayScreen {
		public override void LoadContent() {
			GC.Collect();

			busyLoadThread = true;

			LoadStartStaticData();

			JoinEndStaticData();

			// Binds the back buffer again, so no render target from earlier drawing stays bound
			// while the new ones are made.
			Program.game.GraphicsDevice.SetRenderTarget( null );

			int bufferWidth = Program.game.presentationParameters.BackBufferWidth;
			int bufferHeight = Program.game.presentationParameters.BackBufferHeight;

			// The three G-buffer targets share size and multisample count because they are bound
			// together below; only colorRT carries a depth buffer, which is the one used while the
			// three are bound as a set.
			colorRT = new RenderTarget2D( Program.game.GraphicsDevice, bufferWidth, bufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24, Program.game.presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents );
			dofRT = new RenderTarget2D( Program.game.GraphicsDevice, bufferWidth, bufferHeight, false, SurfaceFormat.Color, DepthFormat.None, Program.game.presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents );
			normalRT = new RenderTarget2D( Program.game.GraphicsDevice, bufferWidth, bufferHeight, false, SurfaceFormat.Color, DepthFormat.None, Program.game.presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents );
			// depthRT holds one 32-bit float per pixel, has its own depth buffer and is in neither
			// binding array, so it is filled in a separate pass.
			depthRT = new RenderTarget2D( Program.game.GraphicsDevice, bufferWidth, bufferHeight, false, SurfaceFormat.Single, DepthFormat.Depth24 );
			lightRT = new RenderTarget2D( Program.game.GraphicsDevice, bufferWidth, bufferHeight, false, SurfaceFormat.Color, DepthFormat.None );
			// specularRT stores two 16-bit floats per pixel; it is bound together with lightRT for
			// the light pass, so the two keep the same size.
			specularRT = new RenderTarget2D( Program.game.GraphicsDevice, bufferWidth, bufferHeight, false, SurfaceFormat.HalfVector2, DepthFormat.None );

			// The array index is the shader output slot: 0 color, 1 dof, 2 normal, so a shader
			// writing this G-buffer must emit its outputs in that order.
			renderGBufferBindings = new RenderTargetBinding[ 3 ];
			renderGBufferBindings[0] = new RenderTargetBinding( colorRT );
			renderGBufferBindings[1] = new RenderTargetBinding( dofRT );
			renderGBufferBindings[2] = new RenderTargetBinding( normalRT );

			renderLightBufferBindings = new RenderTargetBinding[ 2 ];
			renderLightBufferBindings[0] = new RenderTargetBinding( lightRT );
			renderLightBufferBindings[1] = new RenderTargetBinding( specularRT );

			// Each effect is cloned, so the parameters set here belong to this screen's own
			// instance and not to the one cached by the content manager; UnloadContent disposes
			// the clones.
			clearBufferEffect = Program.game.Content.Load<Effect>( "Shader/DeferredShading/ClearGBuffer" ).Clone();

			directionalLightEffect = Program.game.Content.Load<Effect>( "Shader/DeferredShading/DirectionalLight" ).Clone();
			// The G-buffer targets are bound as textures once here; they stay the same objects
			// until UnloadContent.
			directionalLightEffect.Parameters[ "colorMap" ].SetValue( colorRT );
			directionalLightEffect.Parameters[ "normalMap" ].SetValue( normalRT );
			directionalLightEffect.Parameters[ "depthMap" ].SetValue( depthRT );
			directionalLightEffect.Parameters[ "dofMap" ].SetValue( dofRT );

			pointLightEffect = Program.game.Content.Load<Effect>( "Shader/DeferredShading/PointLight" ).Clone();
			pointLightEffect.CurrentTechnique = pointLightEffect.Techniques[ "Instance" ];
			pointLightEffect.Parameters[ "colorMap" ].SetValue( colorRT );
			pointLightEffect.Parameters[ "normalMap" ].SetValue( normalRT );
			pointLightEffect.Parameters[ "depthMap" ].SetValue( depthRT );
			pointLightEffect.Parameters[ "dofMap" ].SetValue( dofRT );
			// Half a texel in texture coordinates; with a 1280x720 lightRT this gives
			// (0.000390625, about 0.000694).
			Vector2 halfPixel = new Vector2();
			halfPixel.X = ( 0.5f / lightRT.Width );
			halfPixel.Y = ( 0.5f / lightRT.Height );
			pointLightEffect.Parameters[ "halfPixel" ].SetValue( halfPixel );

			finalCombineEffect = Program.game.Content.Load<Effect>( "Shader/DeferredShading/CombineFinal" ).Clone();
			finalCombineEffect.Parameters[ "colorMap" ].SetValue( colorRT );
			finalCombineEffect.Parameters[ "lightMap" ].SetValue( lightRT );
			finalCombineEffect.Parameters[ "specularMap" ].SetValue( specularRT );

			bloom = new BloomComponent_DS_DepthOfField( "Avatar Running", dofRT );
			// Uses whatever values blur, focal, focaldistance and reduceColor hold when this line
			// runs.
			bloom.SetDepthOfField( blur, focal, focaldistance, reduceColor );
			Model plateShadowModel = Program.game.Content.Load<Model>( "Game00/PlateShadow" );
			plateShadow = new AsModel( plateShadowModel );

			// playerNum sizes the character array, characterSort, the collision lists and the
			// point-light instance buffers below: 4 in ScoreAttack and any other mode, 1 in
			// TimeAttack.
			switch ( Program.game.runData.gameMode ) {
				case RunData.GameMode.ScoreAttack:
					playerNum = 4;
					break;
				case RunData.GameMode.TimeAttack:
					playerNum = 1;
					break;
				default:
					playerNum = 4;
					break;
			}

			camera = new Camera( this );

			Model sphereModelTemp = Program.game.Content.Load<Model>( "Shader/DeferredShading/DeferredLighting_PointLightSphere" );
			sphereModel = new AsModel( sphereModelTemp );

			// The list is filled with PointLightMax objects up front, so its count equals its
			// capacity from the start.
			pointLightList = new List<PointLight>( PointLightMax );
			for ( int i = 0; i < PointLightMax; i++ ) {
				pointLightList.Add( new PointLight() );
			}

			// Two instance buffers, one per cull direction, each with room for PointLightMax plus
			// playerNum entries, e.g. PointLightMax + 4 in ScoreAttack.
			instancePointLightCullClockwise = new ObjectInstance_DS_PointLight( PointLightMax + playerNum );
			instancePointLightCullCounterClockwise = new ObjectInstance_DS_PointLight( PointLightMax + playerNum );

			characterStatus = new AsSprite2D( "Game00/CharStatus" );

			characterBoostGage = new AsSprite2D[2];
			characterBoostGage[ 0 ] = new AsSprite2D( "Game00/CharBoostGage0" );
			characterBoostGage[ 1 ] = new AsSprite2D( "Game00/CharBoostGage1" );

			listParticle = new List<ParticleSystem_DeferredShading>();

			// Every particle system takes camera.scrollPos as its offset and is added to
			// listParticle; a new particle type needs both steps like the others.
			smokeParticle = new ParticleSystem_DeferredShading( "Game00/Particle/FloorSmoke" );
			smokeParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( smokeParticle );

			landingParticle = new ParticleSystem_DeferredShading( "Game00/Particle/LandingSmoke" );
			landingParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( landingParticle );

			sparkParticle = new ParticleSystem_DeferredShading( "Game00/Particle/spark" );
			sparkParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( sparkParticle );

			starParticle = new ParticleSystem_DeferredShading( "Game00/Particle/star" );
			starParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( starParticle );

			hitParticle = new ParticleSystem_DeferredShading( "Game00/Particle/hit" );
			hitParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( hitParticle );

			attackParticle = new ParticleSystem_DeferredShading( "Game00/Particle/attack" );
			attackParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( attackParticle );

			ghostBlueParticle = new ParticleSystem_DeferredShading( "Game00/Particle/ghostBlue" );
			ghostBlueParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( ghostBlueParticle );

			ghostRedParticle = new ParticleSystem_DeferredShading( "Game00/Particle/ghostRed" );
			ghostRedParticle.PositionOffset = camera.scrollPos;
			listParticle.Add( ghostRedParticle );

			primitive2DEffect = Program.game.Content.Load<Effect>( "Shader/DeferredShading/Primitive2D" ).Clone();

			map = new Map( this );

			character = new Character[ playerNum ];
			for ( int i = 0; i < character.Length; i++ ) {
				// Online, a slot gets the pad whose index matches the PlayerIndex of the local
				// gamer tagged with that slot; slots of remote gamers keep a null pad.
				AsPad pad = null;
				if ( networkSession != null ) {
					foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers ) {
						// Tag must hold the slot index as a boxed int, or this unboxing cast
						// throws.
						if ( ( int )gamer.Tag == i ) {
							foreach ( AsPad p in Program.game.pad ) {
								if ( gamer.SignedInGamer.PlayerIndex == p.index ) {
									pad = p;
									break;
								}
							}
						}
					}
					// A human slot with no undisposed gamer tagged for it becomes a computer
					// player with the random avatar, cleared gamer data and a tag of COM plus the
					// slot number, e.g. slot 2 becomes COM3.
					if ( !gameDataList.chara[ i ].Com ) {
						bool gamerPresent = false;
						foreach ( NetworkGamer gamer in networkSession.AllGamers ) {
							if ( ( int )gamer.Tag == i && gamer.IsDisposed == false ) {
								gamerPresent = true;
							}
						}
						if ( !gamerPresent ) {
							gameDataList.chara[ i ].AvatarDescription = gameDataList.chara[ i ].AvatarRandomDescription;
							gameDataList.chara[ i ].Gamer = null;
							gameDataList.chara[ i ].GamerProfile = null;
							gameDataList.chara[ i ].GamerIcon = null;
							gameDataList.chara[ i ].GamerTag = String.Format( "COM{0}", ( i + 1 ) );
							gameDataList.chara[ i ].Com = true;
						}
					}
				} else {
					// Offline, ScoreAttack gives a human slot the pad of the same index,
					// TimeAttack gives the current gamer's pad, and any other mode leaves the pad
					// null.
					switch ( Program.game.runData.gameMode ) {
						case RunData.GameMode.ScoreAttack:
							if ( !gameDataList.chara[ i ].Com ) {
								pad = Program.game.pad[ i ];
							}
							break;
						case RunData.GameMode.TimeAttack:
							pad = Program.game.pad[ ( int )Program.game.currentGamer.PlayerIndex ];
							break;
					}
				}
				character[ i ] = new Character( this, pad, i );

				Vector3 initPos = Vector3.Zero;
				switch ( Program.game.runData.runMode ) {
					// HowToPlay puts slot 0 at x 638 and every other slot at x 10, all at z 40.
					case RunData.RunMode.HowToPlay:
						if ( i == 0 ) {
							initPos = new Vector3( 575f + 63, 0f, 40f );
						} else {
							initPos = new Vector3( 575f - 565f, 0f, 40f );
						}
						break;
					default:
						switch ( Program.game.runData.gameMode ) {
							case RunData.GameMode.ScoreAttack:
								// Slots are spread along z from the back: with 4 players slot 0
								// starts at z 70, slot 1 at 50, slot 2 at 30 and slot 3 at 10.
								initPos = new Vector3( 310f, 0f, 20.0f * ( character.Length - 1 - i ) + 10f );
								break;
							default:
								initPos = new Vector3( 310f, 0f, 40f );
								break;
						}
						break;
				}

				character[ i ].pos = initPos;
				character[ i ].algoCollsionCount = i;
			}

			// characterSort holds the same Character objects as the array, starting in slot order.
			characterSort = new List<Character>( playerNum );
			for ( int i = 0; i < character.Length; i++ ) {
				characterSort.Add( character[ i ] );
			}

			screenTimeTotalBefore = screenTimeTotal = TimeSpan.Zero;
			gameTimeTotal = gameTimeTotalBefore = TimeSpan.Zero;
			gameTimeTotalGhost = TimeSpan.Zero;

			// The handler hooked here is picked by whether networkSession is null, and
			// UnloadContent unhooks by the same test, so that field must not change between the
			// two calls.
			if ( networkSession == null ) {
				SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>( SignedInGamer_SignedOut );
			} else {
				networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>( NetworkSession_GamerLeft );
			}

			if ( Program.game.runData.runMode == RunData.RunMode.Edit ) {
				// Edit cursors start at -1; the window and controller textures below are loaded
				// only in Edit mode, so code drawing them must run only in that mode.
				editFloorEditStartCursor = -1;
				editFloorEditEndCursor = -1;

				windowTexture = Program.game.Content.Load<Texture2D>( "Common/mb_window" );
				buttonATexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonA" );
				buttonBTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonB" );
				buttonXTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonX" );
				buttonYTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonY" );
				buttonLBTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerLeftShoulder" );
				buttonRBTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerRightShoulder" );
				buttonLTTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerLeftTrigger" );
				buttonRTTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerRightTrigger" );
				buttonBackTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerBack" );
				dPad_udTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerDPad_ud" );
				dPad_lrTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerDPad_lr" );
				leftThumbstick_udTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerLeftThumbstick_ud" );
				leftThumbstick_lrTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerLeftThumbstick_lr" );
				rightThumbstickTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerRightThumbstick" );
				rightThumbstick_lrTexture = Program.game.Content.Load<Texture2D>( "Common/xboxControllerRightThumbstick_lr" );
			}

			if ( Program.game.runData.gameMode == RunData.GameMode.TimeAttack || Program.game.runData.runMode == RunData.RunMode.HowToPlay ) {
				timeString = new StringBuilder( 10 );

				// Capacity for five minutes of samples taken every SaveTime; with a SaveTime of
				// 0.1 seconds that is 3000 entries.
				int listLength = ( int )( 300.0 / GhostData.SaveTime.TotalSeconds );
				ghostReplayData = new List<Vector3>( listLength );
				ghostReplaySaved = TimeSpan.Zero;

				ghostLocalStatus = new AsSprite2D( "Game00/GhostLocalStatus" );
				ghostOnlineStatus = new AsSprite2D( "Game00/GhostOnlineStatus" );

				// HowToPlay always replaces any ghost data with fixed entries: 60 seconds for
				// local, 30 for online.
				if ( Program.game.runData.runMode == RunData.RunMode.HowToPlay ) {
					GhostData local = new GhostData();
					local.name = "Local 1st";
					local.timeTick = TimeSpan.FromSeconds( 1 * 60 ).Ticks;
					gameDataList.ghostLocalData = local;

					GhostData online = new GhostData();
					online.name = "Online 1st";
					online.timeTick = TimeSpan.FromSeconds( 30 ).Ticks;
					gameDataList.ghostOnlineData = online;
				}

				if ( gameDataList.ghostLocalData.HasValue ) {
					// Hours are folded into minutes and days are dropped; 60 seconds formats as
					// 01:00.000 and 30 seconds as 00:30.000.
					TimeSpan subTimer = TimeSpan.FromTicks( gameDataList.ghostLocalData.Value.timeTick );
					int minutes = subTimer.Minutes + subTimer.Hours * 60;
					timeLocal1st = String.Format( "{0}:{1}.{2}", minutes.ToString( "D2" ), subTimer.Seconds.ToString( "D2" ), subTimer.Milliseconds.ToString( "D3" ) );
				}
				if ( gameDataList.ghostOnlineData.HasValue ) {
					TimeSpan subTimer = TimeSpan.FromTicks( gameDataList.ghostOnlineData.Value.timeTick );
					int minutes = subTimer.Minutes + subTimer.Hours * 60;
					timeOnline1st = String.Format( "{0}:{1}.{2}", minutes.ToString( "D2" ), subTimer.Seconds.ToString( "D2" ), subTimer.Milliseconds.ToString( "D3" ) );
				}
			}

			Program.game.messageDisplay.position = new Vector2( Program.game.viewport.Width - 100, 140 );

			GC.Collect();

			// Start handshake: clients send GameReadyData to the host, and the host answers each
			// live remote gamer with GameStartData once all are ready or removed.
			if ( networkSession != null ) {
				if ( networkSession.IsHost ) {
					if ( networkSession.RemoteGamers.Count > 0 ) {
						Stopwatch stopwatch = Stopwatch.StartNew();
						List<int> readyTags = new List<int>( networkSession.RemoteGamers.Count );
						bool waiting;
						do {
							foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers ) {
								// All pending packets are drained each pass because packetReader
								// is refilled by every ReceiveData call.
								while ( gamer.IsDataAvailable ) {
									NetworkGamer sender;
									gamer.ReceiveData( packetReader, out sender );
									PacketType packetType = ( PacketType )packetReader.ReadByte();
									switch ( packetType ) {
										case PacketType.GameReadyData:
											// A tag can be added more than once, through a
											// repeated ready packet or through a disposed gamer on
											// a later pass. The loop stops only when every live
											// remote gamer's tag is in the list. A sender that has
											// left the session since is no longer known.
											if ( sender != null ) readyTags.Add( ( int )sender.Tag );
											break;
									}
								}
							}

							// A remote gamer that is disposed has left, so its tag is counted as
							// ready and does not hold up the start.
							foreach ( NetworkGamer gamer in networkSession.RemoteGamers ) {
								if ( gamer.IsDisposed ) {
									readyTags.Add( ( int )gamer.Tag );
								}
							}

							// After 60 seconds any live remote gamer whose tag is not yet ready
							// has its machine removed from the session and its tag marked ready,
							// so the loop can end.
							if ( stopwatch.Elapsed > TimeSpan.FromSeconds( 60 ) ) {
								foreach ( NetworkGamer gamer in networkSession.RemoteGamers ) {
									if ( !gamer.IsDisposed ) {
										int tag = ( int )gamer.Tag;

										bool found = false;
										foreach ( int readyTag in readyTags ) {
											if ( readyTag == tag ) {
												found = true;
												break;
											}
										}

										if ( !found ) {
											gamer.Machine.RemoveFromSession();
											readyTags.Add( tag );
										}
									}
								}
							}

							waiting = false;
							foreach ( NetworkGamer gamer in networkSession.RemoteGamers ) {
								if ( !gamer.IsDisposed && !readyTags.Contains( ( int )gamer.Tag ) ) waiting = true;
							}

							if(waiting){
								// Sleeps one frame's millisecond component, 16 at the 60 fps
								// default, then updates the session so new packets and departures
								// arrive before the next pass.
								Thread.Sleep( Program.game.TargetElapsedTime.Milliseconds );
								networkSession.Update();
							}
						} while ( waiting );

						foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers ) {
							foreach ( NetworkGamer rGamer in networkSession.RemoteGamers ) {
								if ( rGamer.IsDisposed == false ) {
									// The type byte is written again before each send because each
									// SendData takes the writer's contents.
									packetWriter.Write( ( byte )PacketType.GameStartData );
									gamer.SendData( packetWriter, SendDataOptions.Reliable, rGamer );
								}
							}
						}
					}
				} else {
					// Only the first host found among remote gamers is sent the ready packet, once
					// per local gamer.
					foreach ( NetworkGamer gamer in networkSession.RemoteGamers ) {
						if ( gamer.IsHost ) {
							foreach ( LocalNetworkGamer localGamer in networkSession.LocalGamers ) {
								packetWriter.Write( ( byte )PacketType.GameReadyData );
								localGamer.SendData( packetWriter, SendDataOptions.Reliable, gamer );
							}
							break;
						}
					}

					Stopwatch stopwatch = Stopwatch.StartNew();
					bool waitDone = false;
					do {
						foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers ) {
							while ( gamer.IsDataAvailable ) {
								NetworkGamer sender;
								gamer.ReceiveData( packetReader, out sender );
								// Packets from senders other than the host are received but not
								// read.
								if ( sender.IsHost ) {
									PacketType packetType = ( PacketType )packetReader.ReadByte();
									switch ( packetType ) {
										case PacketType.GameStartData:
											waitDone = true;
											break;
									}
								}
							}
						}
						// The client stops waiting after 30 seconds or when the session is
						// disposed, whether or not GameStartData came.
						if ( networkSession.IsDisposed || stopwatch.Elapsed > TimeSpan.FromSeconds( 30 ) ) {
							waitDone = true;
						}

						if ( !waitDone ) {
							Thread.Sleep( Program.game.TargetElapsedTime.Milliseconds );
							networkSession.Update();
						}
					} while ( !waitDone );
				}
			}

			// Every signed-in gamer gets a presence mode: local versus with more than one
			// signed-in gamer, single player with one, online versus in a session, and at menu in
			// Edit and HowToPlay.
			foreach ( SignedInGamer gamer in SignedInGamer.SignedInGamers ) {
				switch ( Program.game.runData.runMode ) {
					case RunData.RunMode.Game:
						if ( networkSession == null ) {
							if ( SignedInGamer.SignedInGamers.Count > 1 ) {
								gamer.Presence.PresenceMode = GamerPresenceMode.LocalVersus;
							} else {
								gamer.Presence.PresenceMode = GamerPresenceMode.SinglePlayer;
							}
						} else {
							gamer.Presence.PresenceMode = GamerPresenceMode.OnlineVersus;
						}
						break;
					case RunData.RunMode.Edit:
					case RunData.RunMode.HowToPlay:
						gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
						break;
				}
			}

			// TimeAttack puts every character in the first collision list and leaves the second
			// one null; other modes give the first list the first half rounded up, e.g. slots 0
			// and 1 of 4 or 0 and 1 of 3, and the rest to the second.
			switch ( Program.game.runData.gameMode ) {
				case RunData.GameMode.TimeAttack:
					if ( threadCharacter4 == null ) {
						threadCharacter4 = new List<Character>( playerNum );
					}
					for ( int i = 0; i < character.Length; i++ ) {
						threadCharacter4.Add( character[ i ] );
					}
					break;
				default:
					if ( threadCharacter4 == null ) {
						threadCharacter4 = new List<Character>( playerNum );
					}
					int half = 0;
					for ( ; half < character.Length / 2 + ( character.Length % 2 == 0 ? 0 : 1 ); half++ ) {
						threadCharacter4.Add( character[ half ] );
					}

					if ( threadCharacter5 == null ) {
						threadCharacter5 = new List<Character>( playerNum );
					}
					// Starting at threadCharacter4.Count relies on that list having been empty
					// before it was filled above.
					for ( int i = threadCharacter4.Count; i < character.Length; i++ ) {
						threadCharacter5.Add( character[ i ] );
					}
					break;
			}

			// The start event begins unsignaled and the end event signaled, so a wait on start
			// blocks until it is set and a first wait on end returns at once.
			if ( threadCharacter4 != null ) {
				collisionMapThread4 = new Thread( new ThreadStart( CharacterCollisionMapThread4.Run ) );
				collisionMapThreadStart4 = new AutoResetEvent( false );
				collisionMapThreadEnd4 = new AutoResetEvent( true );
				collisionMapThread4.Start();
			}
			if ( threadCharacter5 != null ) {
				collisionMapThread5 = new Thread( new ThreadStart( CharacterCollisionMapThread5.Run ) );
				collisionMapThreadStart5 = new AutoResetEvent( false );
				collisionMapThreadEnd5 = new AutoResetEvent( true );
				collisionMapThread5.Start();
			}

			switch ( Program.game.runData.runMode ) {
				case RunData.RunMode.Game:
					Program.game.BGM_Play( "bgm_game" );
					break;
				default:
					Program.game.BGM_Play( "bgm_system" );
					break;
			}

			// Resets the game clock so the time spent loading is not seen as one long elapsed
			// frame by the next update.
			ScreenManager.Game.ResetElapsedTime();
		}

		public override void UnloadContent() {
			// Removing a new delegate works because delegates compare equal by target and method.
			if ( networkSession == null ) {
				SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>( SignedInGamer_SignedOut );
			} else {
				networkSession.GamerLeft -= new EventHandler<GamerLeftEventArgs>( NetworkSession_GamerLeft );
			}

			map.UnloadContent();
			foreach ( Character c in character ) {
				c.UnloadContent();
			}

			// Only the render targets and the cloned effects created in LoadContent are disposed
			// here.
			dofRT.Dispose();

			colorRT.Dispose();
			normalRT.Dispose();
			depthRT.Dispose();
			lightRT.Dispose();
			specularRT.Dispose();

			clearBufferEffect.Dispose();
			directionalLightEffect.Dispose();
			pointLightEffect.Dispose();
			finalCombineEffect.Dispose();
			primitive2DEffect.Dispose();

			if ( threadCharacter4 != null ) {
				// The list is cleared first and both events are set, so a worker blocked on
				// either of them wakes, finds no list and ends.
				threadCharacter4 = null;
				collisionMapThreadStart4.Set();
				collisionMapThreadEnd4.Set();
				collisionMapThread4.Join();
				collisionMapThread4 = null;
				collisionMapThreadStart4 = null;
				collisionMapThreadEnd4 = null;
			}

			// The second worker is stopped the same way as the first.
			if ( threadCharacter5 != null ) {
				threadCharacter5 = null;
				collisionMapThreadStart5.Set();
				collisionMapThreadEnd5.Set();
				collisionMapThread5.Join();
				collisionMapThread5 = null;
				collisionMapThreadStart5 = null;
				collisionMapThreadEnd5 = null;
			}

			// A second collection after release, matching the ones around loading.
			GC.Collect();
		}
	}
}
