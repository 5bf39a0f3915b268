/*
 * Runs the per-frame lighting update, the network exchange and all drawing for the race screen.
 * UpdateLight ages and scrolls the timed point lights that DrawLights later turns into instanced
 * light spheres. The send methods pack character and clock records into the shared packetWriter,
 * and ReadIncomingPackets splits received packets back into records using a type-and-index status
 * byte. While the race runs, Draw renders a deferred pipeline: character render textures, the
 * G-buffer pass, a depth and skybox pass, the light buffer, then a combine wrapped in bloom. Both
 * draw paths then return to the back buffer for the 2D overlays chosen by run mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using AsLib;

namespace Main.Game00
{
	public partial class GameMain : GameplayScreen
	{
		/// <summary>
		/// ライト
		/// </summary>
		/// <param name="gameTime"></param>
		void UpdateLight(GameTime gameTime)
		{
			// Nothing changes while the game is inactive, so timed lights neither age nor move
			// during that time.
			if (IsActiveGame) {
				// Before the result phase the directional light points straight down, and the
				// ambient terms feed finalCombineEffect in Draw; only their RGB reaches the
				// shaders, because every use goes through ToVector3.
				if (state < GameMain.STATE.Result) {
					directionalLightVector = Vector3.Down;
					directionalLightVector.Normalize();
					directionalLightColor = new Color(0.9f, 0.9f, 0.9f, 0.0f);
					minAmbientColor = new Color(0.4f, 0.4f, 0.4f, 0.0f);
					addAmbientColor = new Color(0.1f, 0.1f, 0.1f, 0.0f);
					
					// PointLight
					for (int i = 0; i < pointLightList.Count; i ++) {
						if (pointLightList[i].enable) {
							// 加算
							pointLightList[i].timer += gameTime.ElapsedGameTime;
							// A light lives totalTimeSec seconds from when its timer starts, then
							// is switched off and skipped by DrawLights. With totalTimeSec 2, it
							// goes off on the first frame whose accumulated timer reaches 2
							// seconds.
							if (pointLightList[i].timer.TotalSeconds >= pointLightList[i].totalTimeSec) {
								pointLightList[i].enable = false;
							}
						}
					}

					// Enabled lights are shifted opposite to this frame's camera movement, which
					// keeps them at the same place in the scene as the view scrolls; DrawLights
					// likewise subtracts camera.scrollPos from character positions. Lights
					// switched off by the loop above are not moved.
					for (int i = 0; i < pointLightList.Count; i ++) {
						if (pointLightList[i].enable) {
							pointLightList[i].Position -= camera.GetMove();
						}
					}
				} else {
					directionalLightVector = new Vector3(0, -2, -1);
					directionalLightColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					
					// PointLight
					for (int i = 0; i < pointLightList.Count; i ++) {
						if (pointLightList[i].enable) {
							pointLightList[i].enable = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends packets over the network (called from within Update).
		/// </summary>
		void UpdateLocalGamer(LocalNetworkGamer gamer, GameTime gameTime)
		{
			// 通常データ
			foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
			{
				// The record is rebuilt for every remote gamer, so each SendData carries this
				// gamer's character record and, on the host, one global clock record.
				if (!remoteGamer.IsDisposed) {
					// The gamer's Tag holds its character slot; it goes into the high nibble of
					// the status byte so the receiver can route the record.
					int index = (int)gamer.Tag;
					character[index].WriteCharacterPacket(packetWriter, gameTime);
					if (networkSession.IsHost) {
						// Status byte layout shared with ReadIncomingPackets: the low four bits
						// give the packet type and the high four bits the character index, so
						// indices 0 to 15 fit. For index 3 the high nibble is 0x30. Only the host
						// adds the two clock tick counts, which ReadGlobalPacket reads in this
						// order.
						byte status = (byte)PacketType.GlobalData;
						status |= (byte)(index << 4);
						packetWriter.Write(status);
						packetWriter.Write(screenTimeTotal.Ticks);
						packetWriter.Write(gameTimeTotal.Ticks);
					}
					gamer.SendData(packetWriter, SendDataOptions.InOrder, remoteGamer);
				}
			}
		}

		/// <summary>
		/// Sends packets over the network (called from within Update).
		/// </summary>
		void UpdateLocalComGamer(LocalNetworkGamer gamer, GameTime gameTime)
		{
			// 通常データ
			foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
			{
				if (!remoteGamer.IsDisposed) {
					// Every computer-controlled character's record is packed into one packet per
					// remote gamer; if no character is computer-controlled the writer stays empty
					// and nothing is sent.
					for (int i = 0; i < character.Length; i ++) {
						if (character[i].com) {
							character[i].WriteCharacterPacket(packetWriter, gameTime);
						}
					}
					if (packetWriter.Length > 0) {
						gamer.SendData(packetWriter, SendDataOptions.InOrder, remoteGamer);
					}
				}
			}
		}

		/// <summary>
		/// Reads packets from the network (called from within Update).
		/// </summary>
		void ReadIncomingPackets(LocalNetworkGamer gamer, GameTime gameTime)
		{
			// Drains every packet queued for this local gamer this frame; one packet may hold
			// several records written back to back.
			while (gamer.IsDataAvailable)
			{
				NetworkGamer sender;
				gamer.ReceiveData(packetReader, out sender);

				// Each record starts with the status byte built on the send side. The loop needs
				// each reader to consume exactly its own record's bytes, so that the next status
				// byte lines up.
				while (packetReader.Position < packetReader.Length) {
					byte status = packetReader.ReadByte();
					PacketType type = (PacketType)(status & 0x0f);
					int index = (status & 0xF0) >> 4;
					// Global and game result records address no single character, so only the
					// other types are checked against the character array. The breaks here sit
					// outside the switch: they end this packet's loop, the remaining bytes are
					// dropped, and the outer loop takes the next packet.
					if (type != PacketType.GlobalData && type != PacketType.GameResultData && index >= character.Length) {
						break;
					}
					// Records that only drive the live race are not read once the result phase
					// starts, so the rest of their packet is abandoned the same way.
					if (state >= GameMain.STATE.Result && type < PacketType.CheckPointData) {
						break;
					}
					switch (type) {
						case PacketType.GlobalData:
							// Records that only drive the live race are dropped once the result
							// phase starts. Checkpoint, goal and item-use records below are always
							// applied.
							if (state < GameMain.STATE.Result) {
								ReadGlobalPacket(packetReader, gameTime, sender);
							}
							break;
						case PacketType.CharacterData:
							if (state < GameMain.STATE.Result) {
								character[index].ReadCharacterPacket(packetReader, gameTime, sender);
							}
							break;
						case PacketType.ChangeStateData:
							if (state < GameMain.STATE.Result) {
								character[index].ReadChangeStatePacket(type, packetReader, gameTime, sender);
							}
							break;
						case PacketType.CourseOutData:
							if (state < GameMain.STATE.Result) {
								character[index].ReadCourseOutPacket(type, packetReader, gameTime, sender);
							}
							break;
						case PacketType.PointData:
							if (state < GameMain.STATE.Result) {
								character[index].ReadPointPacket(type, packetReader, gameTime, sender);
							}
							break;
						case PacketType.BoostPointData:
							if (state < GameMain.STATE.Result) {
								character[index].ReadBoostPointPacket(type, packetReader, gameTime, sender);
							}
							break;
						case PacketType.CheckPointData:
							character[index].ReadCheckPointPacket(type, packetReader, gameTime, sender);
							break;
						case PacketType.GoalData:
							character[index].ReadGoalPacket(type, packetReader, gameTime, sender);
							break;
						case PacketType.BoostUseData:
							character[index].ReadBoostUsePacket(type, packetReader, gameTime, sender);
							break;
						case PacketType.JumpUseData:
							character[index].ReadJumpUsePacket(type, packetReader, gameTime, sender);
							break;
						case PacketType.DownUseData:
							character[index].ReadDownUsePacket(type, packetReader, gameTime, sender);
							break;
						case PacketType.GameResultData:
							// One Int16 score is read per character in array order, so sender and
							// receiver must agree on the array's length and order.
							// networkResultFlag marks that the final scores have arrived.
							for (int i = 0; i < character.Length; i ++) {
								character[i].point = packetReader.ReadInt16();
							}
							networkResultFlag = true;
							break;
						case PacketType.ResultWinnerData:
							//result winner
							character[index].resultwinner = packetReader.ReadByte();
							break;
					}
				}
			}
		}

		/// <summary>
		/// Reads a single incoming network packet.
		/// </summary>
		void ReadGlobalPacket(PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
		{
			// Latency compensation uses the sending gamer's character slot from its Tag, not the
			// index carried in the status byte.
			int index = (int)sender.Tag;
			// Read the packet contents.
			TimeSpan remoteScreenTime = TimeSpan.FromTicks(packetReader.ReadInt64()) + character[index].latency;
			TimeSpan remoteGameTime = TimeSpan.FromTicks(packetReader.ReadInt64()) + character[index].latency;
			
			// The local clocks only ever move forward, to the furthest peer. With local screen
			// time 10.0 s and latency 0.1 s, a remote 9.8 s becomes 9.9 s and is ignored, while a
			// remote 10.0 s becomes 10.1 s and replaces both totals.
			if (remoteScreenTime >= screenTimeTotal) {
				screenTimeTotal = remoteScreenTime;
				gameTimeTotal = remoteGameTime;
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// While racing, the scene is drawn deferred. Per-character render textures come first,
			// before the G-buffer targets are bound below. Then come the G-buffer geometry, depth
			// with the skybox, the light buffer, and finally the combine inside the bloom pass.
			if (state < GameMain.STATE.Result) {
				Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
				Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				// これを入れないとテキストの横に斜線が入る
				for (int i = 0; i < 16; i ++) {
					Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearWrap;
					Program.game.GraphicsDevice.Textures[i] = null;
				}
				Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
				Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

				foreach (Character character in characterSort) {
					character.DrawRenderTexture(gameTime);
				}

				// A full-screen quad through clearBufferEffect is drawn first, so every G-buffer
				// pixel is written before map layer 0 and the characters.
				Program.game.GraphicsDevice.SetRenderTargets(renderGBufferBindings);

				Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, clearBufferEffect);
				Program.game.spriteBatch.Draw(lightRT, new Rectangle(0, 0, colorRT.Width, colorRT.Height), Color.White);
				Program.game.spriteBatch.End();


				map.Draw(gameTime, 0);
				// キャラ描画;
				DrawChar(gameTime);

				// ゴール演出用パーティクル
				DrawParticle(gameTime);

				foreach (Character character in characterSort) {
					character.DrawPoint(gameTime);
				}

				// Depthバッファ
				Program.game.GraphicsDevice.SetRenderTarget(depthRT);
				Program.game.GraphicsDevice.Clear(Color.Transparent);
				// SkyBox
				map.Draw(gameTime, 1);

				// DrawLights binds the light buffer itself and leaves rasterizer and depth state
				// at their defaults when it returns.
				DrawLights(gameTime);


				bloom.Begin();

				// The combine pass draws colorRT at the size of the bloom scene target, using the
				// ambient colours set by UpdateLight, between bloom.Begin and bloom.End.
				finalCombineEffect.Parameters["minAmbientColor"].SetValue(minAmbientColor.ToVector3());
				finalCombineEffect.Parameters["addAmbientColor"].SetValue(addAmbientColor.ToVector3());
				Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, finalCombineEffect);
				Program.game.spriteBatch.Draw(colorRT, new Rectangle(0, 0, bloom.sceneRenderTarget.Width, bloom.sceneRenderTarget.Height), Color.White);
				Program.game.spriteBatch.End();

				bloom.End();
			} else if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack) {
				// ブルームします
				// RenderTargetの整理
				Program.game.GraphicsDevice.SetRenderTargets(renderGBufferBindings);
				// In the result phase only score attack draws a 3D scene, forward-lit inside the
				// bloom pass; in other game modes only the overlays below are drawn.
				Program.game.GraphicsDevice.Clear(Color.Transparent);

				bloom.Begin();
				Program.game.GraphicsDevice.Clear(Color.Transparent);

				map.Draw(gameTime, 0);
				// キャラ描画;
				DrawCharResult(gameTime);

				foreach (Character character in characterSort) {
					character.DrawPoint(gameTime);
				}

				bloom.End();
			}

			// States and texture slots are reset again after either 3D path, so the 2D overlays
			// start from a known state on the back buffer.
			Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
			Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			// これを入れないとテキストの横に斜線が入る
			for (int i = 0; i < 16; i ++) {
				Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearWrap;
				Program.game.GraphicsDevice.Textures[i] = null;
			}
			// Goto the back frame buffer for drawing sprites
			Program.game.graphics.GraphicsDevice.SetRenderTarget(null);

			// Overlays depend on run mode. In game mode, every character's overlay is drawn plus
			// the timer and ghost panels. In the how-to-play ghost step, only the first
			// character's overlay is drawn, with the panels. In other how-to-play steps, every
			// character's overlay is drawn. In edit mode, only the edit overlay.
			if (Program.game.runData.runMode == RunData.RunMode.Game) {
				foreach (Character chara in character) {
					chara.DrawOverlay(gameTime);
				}
				DrawGameOverlay(gameTime);
			}
			else if (Program.game.runData.runMode == RunData.RunMode.HowToPlay) {
				if (howToPlayState == GameMain.HowToPlayState.Ghost) {
					character[0].DrawOverlay(gameTime);
					DrawGameOverlay(gameTime);
				}
				else {
					foreach (Character chara in character) {
						chara.DrawOverlay(gameTime);
					}
				}
			}
			else if (Program.game.runData.runMode == RunData.RunMode.Edit) {
				DrawEditOverlay(gameTime);
			}
			
			base.Draw(gameTime);
		}

		/// <summary>
		/// Each character draws in two layers: layer 0 is opaque with depth writes, then layer 1 is
		/// blended with depth read only. Blended parts are therefore hidden behind opaque geometry
		/// yet never block one another. Drawing layer 1 first would leave it under the opaque
		/// pixels drawn later.
		/// </summary>
		void DrawChar(GameTime gameTime)
		{
			// opaqueな物を先に描画Depthを見る
			Program.game.GraphicsDevice.BlendState = BlendState.Opaque;
			Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			foreach (Character character in characterSort) {
				character.DrawSprite(gameTime, 0);
			}
			
			// Additiveな物を後に描画 DepthStencilはむしろ色をかぶせるには邪魔 DepthStencilにかぶせた色を描画するのが目的
			Program.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
			Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			foreach (Character character in characterSort) {
				character.DrawSprite(gameTime, 1);
			}
		}

		/// <summary>
		/// Result-phase character drawing: a plate shadow at each character position is blended
		/// over the scene without writing depth, then each model is lit along the current
		/// directional light vector.
		/// </summary>
		void DrawCharResult(GameTime gameTime)
		{
			// プレーンの影
			Program.game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
			Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			foreach (Character character in characterSort) {
				// One shared plateShadow is moved to each character and drawn again.
				plateShadow.pos = character.pos;
				plateShadow.Draw(camera.ViewMatrix(), camera.ProjectionMatrix());
			}

			// opaqueな物を先に描画Depthを見る
			Program.game.GraphicsDevice.BlendState = BlendState.Opaque;
			Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			foreach (Character character in characterSort) {
				character.model.Renderer.LightDirection = directionalLightVector;
				character.Draw(gameTime);
			}
		}

		#region Draw Lights

		/// <summary>
		/// Fills the light buffer with a full-screen directional light, then with point-light
		/// spheres drawn by instancing in two batches split by face culling.
		/// </summary>
		void DrawLights(GameTime gameTime)
		{
			Program.game.GraphicsDevice.SetRenderTargets(renderLightBufferBindings);
			Program.game.GraphicsDevice.Clear(new Color(1.0f, 1.0f, 1.0f, 0.0f));

			DrawDirectionalLight(BlendState.Opaque, directionalLightVector, directionalLightColor);
			pointLightEffect.Parameters["View"].SetValue(camera.ViewMatrix());
			pointLightEffect.Parameters["Projection"].SetValue(camera.ProjectionMatrix());
			pointLightEffect.Parameters["cameraPosition"].SetValue(camera.position);
			pointLightEffect.Parameters["InvertViewProjection"].SetValue(Matrix.Invert(camera.ViewProjectionMatrix()));
			pointLightEffect.Parameters["lightSpecularPower"].SetValue(1.0f);
			Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.None;

			// Both instance batches are refilled from zero every frame.
			instancePointLightCullClockwise.ObjectCount = 0;
			instancePointLightCullCounterClockwise.ObjectCount = 0;

			foreach (Character chara in character) {
				ObjectInstance_DS_PointLight instance;
				// Each character gets a fixed grey light of radius 14 at its shadow position,
				// lifted 5 units. When the camera is within 14 units of the character (measured
				// from pos, not shadowPos), it counts as inside the sphere. The light then goes to
				// the clockwise-cull batch, so back faces are drawn; otherwise front faces are
				// drawn.
				float lenSphere = Vector3.Distance(camera.position, chara.pos - camera.scrollPos);
				if (lenSphere < 14) {
					instance = instancePointLightCullClockwise;
				} else {
					instance = instancePointLightCullCounterClockwise;
				}

				instance.objectInstances[instance.ObjectCount].Position =
					(chara.shadowPos - camera.scrollPos);
				instance.objectInstances[instance.ObjectCount].Position.Y += 5;
				
				instance.objectInstances[instance.ObjectCount].Color   = new Color(64, 64, 64).ToVector3();
				instance.objectInstances[instance.ObjectCount].Radius  = 14.0f;
				instance.objectInstances[instance.ObjectCount].Intensity = 1;
				instance.objectInstances[instance.ObjectCount].SpecularPower = 0.0f;

				instance.ObjectCount++;
			}

			for (int i = 0; i < pointLightList.Count; i ++) {
				if (pointLightList[i].enable) {
					// Fade factor from elapsed life: with timer 0.5 s and totalTimeSec 2 s, alpha
					// is 0.75. A radius of 10 then shrinks to 7.5, and the light is pushed toward
					// the camera by 0.75 times moveLength. Clamping keeps alpha within 0 to 1.
					float alpha = 1.0f - (float)(pointLightList[i].timer.TotalSeconds / pointLightList[i].totalTimeSec);
					alpha = MathHelper.Clamp(alpha, 0, 1);
					float radius = pointLightList[i].Radius * alpha;
					Vector3 position = pointLightList[i].Position;
					Vector3 toCamera = camera.position - camera.target;
					toCamera.Normalize();
					position += toCamera * (pointLightList[i].moveLength * alpha);

					ObjectInstance_DS_PointLight instance;
					// Same inside-the-sphere test as for characters, here against the faded
					// radius.
					float len = Vector3.Distance(camera.position, position);
					if (len < radius) {
						instance = instancePointLightCullClockwise;
					} else {
						instance = instancePointLightCullCounterClockwise;
					}
					instance.objectInstances[instance.ObjectCount].Position      = position;
					instance.objectInstances[instance.ObjectCount].Color         = pointLightList[i].Color;
					instance.objectInstances[instance.ObjectCount].Radius        = radius;
					instance.objectInstances[instance.ObjectCount].Intensity     = pointLightList[i].Intensity;
					instance.objectInstances[instance.ObjectCount].SpecularPower = pointLightList[i].SpecularPower;
					instance.ObjectCount++;
				}
			}

			// The clockwise-cull batch is drawn first, then the counter-clockwise one; the states
			// set afterwards restore counter-clockwise culling and default depth for later
			// drawing.
			Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
			DrawPointLight(BlendState.AlphaBlend, instancePointLightCullClockwise);
			Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
			DrawPointLight(BlendState.AlphaBlend, instancePointLightCullCounterClockwise);
			Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
			Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
		}

		void DrawDirectionalLight(BlendState blendState, Vector3 lightDirection, Color color)
		{
			directionalLightEffect.Parameters["lightDirection"].SetValue(lightDirection);
			directionalLightEffect.Parameters["Color"].SetValue(color.ToVector3());
			directionalLightEffect.Parameters["cameraPosition"].SetValue(camera.position);
			directionalLightEffect.Parameters["InvertViewProjection"].SetValue(Matrix.Invert(camera.ViewProjectionMatrix()));
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, blendState, null, DepthStencilState.None, null, directionalLightEffect);
			Program.game.spriteBatch.Draw(colorRT, new Rectangle(0, 0, lightRT.Width, lightRT.Height), Color.White);
			Program.game.spriteBatch.End();
		}

		void DrawPointLight(BlendState blendState, ObjectInstance_DS_PointLight instance)
		{
			// Empty batches draw nothing and leave the blend state untouched.
			if (instance.ObjectCount <= 0)
				return;
			Program.game.GraphicsDevice.BlendState = blendState;
			
			// The stride returned by SetData sizes the per-instance vertex stream.
			int stride = instance.SetData();

			int k = 0;
			foreach (ModelMesh mesh in sphereModel.model.Meshes) {
				foreach (ModelMeshPart part in mesh.MeshParts) {
					// Set the vertex buffer and indices and draw with hardware
					// instancing enabled.
					if (k > 0) {
						Program.game.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
					}
					Program.game.GraphicsDevice.Indices        = part.IndexBuffer;
					// Stream 0 carries the sphere mesh part's vertices and stream 1 the instance
					// data with frequency 1. Each instance therefore takes one record, and every
					// light's sphere is drawn in a single call per pass.
					instance.vbBindings[0]                     = new VertexBufferBinding(part.VertexBuffer, part.VertexOffset);
					instance.vbBindings[1]                     = new VertexBufferBinding(instance.instanceVB.VertexBuffer, stride, 1);
					Program.game.GraphicsDevice.SetVertexBuffers(instance.vbBindings);
					foreach (EffectPass pass in pointLightEffect.CurrentTechnique.Passes) {
						pass.Apply();
						Program.game.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount, instance.ObjectCount);
					}
					k ++;
				}
			}
		}

		#endregion

		private void DrawParticle(GameTime gameTime)
		{
			foreach (ParticleSystem particle in listParticle) {
				particle.Draw(gameTime);
			}
		}

		private void DrawGameOverlay(GameTime gameTime)
		{
			// The timer and ghost panels show only before the result phase, and only in time
			// attack or in the how-to-play ghost step.
			if (state < GameMain.STATE.Result) {
				if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack || (Program.game.runData.runMode == RunData.RunMode.HowToPlay && howToPlayState == GameMain.HowToPlayState.Ghost)) {
					Program.game.spriteBatch.Begin();
					int coloum1 = 4;
					int coloum2 = 1;
					// 画面領域
					Rectangle titleSafeArea = Program.game.viewport.TitleSafeArea;

					Vector2 timePosition;
					// The title safe area is split into four columns, and this centres the status
					// sprite in column 1. With left 64, width 1152 and sprite width 200: 64 + 288
					// + 100 + 44 = 496, the middle of that column.
					timePosition.X = titleSafeArea.Left + coloum2 * (titleSafeArea.Width / coloum1) + characterStatus.sourceRectangle.Width / 2 +
						(titleSafeArea.Width / coloum1 - characterStatus.sourceRectangle.Width) / 2;
					timePosition.Y = titleSafeArea.Top + characterStatus.sourceRectangle.Height / 2 + 12;
					// Hours are folded into minutes, so a time of 1 h 2 m shows 62; the format is
					// mm:ss.mmm.
					int minutes = gameTimeTotal.Minutes + gameTimeTotal.Hours * 60;
					// timeString is emptied and refilled in place each frame.
					timeString.Remove(0, timeString.Length);
					timeString.AppendFormat("{0}:{1}.{2}", minutes.ToString("D2"), gameTimeTotal.Seconds.ToString("D2"), gameTimeTotal.Milliseconds.ToString("D3"));
					Vector2 timeStringSize = Program.game.timeFont.MeasureString(timeString);
					// Each text is drawn twice: first a 70% black copy offset one pixel right and
					// down, then the white text over it.
					Program.game.spriteBatch.DrawString(Program.game.timeFont, timeString, new Vector2((int)timePosition.X - 120 + 1, (int)timePosition.Y + 1), new Color(0, 0, 0, 0.7f), 0, new Vector2(0, timeStringSize.Y / 2), 1.0f, SpriteEffects.None, 0.0f);
					Program.game.spriteBatch.DrawString(Program.game.timeFont, timeString, new Vector2((int)timePosition.X - 120, (int)timePosition.Y), Color.White, 0, new Vector2(0, timeStringSize.Y / 2), 1.0f, SpriteEffects.None, 0.0f);

					// The local ghost panel sits in column 2 and the online ghost panel in column
					// 3; each appears only when its ghost data exists.
					if (gameDataList.ghostLocalData != null) {
						// 自分
						coloum2 = 2;
						ghostLocalStatus.pos.X = titleSafeArea.Left + coloum2 * (titleSafeArea.Width / coloum1) + ghostLocalStatus.sourceRectangle.Width / 2 +
							(titleSafeArea.Width / coloum1 - ghostLocalStatus.sourceRectangle.Width) / 2;
						// The extra 4 pixels apply only when the safe area starts at the top edge
						// of the screen.
						ghostLocalStatus.pos.Y = titleSafeArea.Top + ghostLocalStatus.sourceRectangle.Height / 2 + (titleSafeArea.Top == 0 ? 4 : 0);
						ghostLocalStatus.DrawNonBatch();
						Vector2 nameSize = Program.game.menuFont.MeasureString(gameDataList.ghostLocalData.Value.name);
						Program.game.spriteBatch.DrawString(Program.game.menuFont, gameDataList.ghostLocalData.Value.name, new Vector2((int)ghostLocalStatus.pos.X - 68 + 1, (int)ghostLocalStatus.pos.Y - 2 + 1), new Color(0, 0, 0, 0.7f), 0, new Vector2(0, nameSize.Y), 0.8f, SpriteEffects.None, 0.0f);
						Program.game.spriteBatch.DrawString(Program.game.menuFont, gameDataList.ghostLocalData.Value.name, new Vector2((int)ghostLocalStatus.pos.X - 68, (int)ghostLocalStatus.pos.Y - 2), Color.White, 0, new Vector2(0, nameSize.Y), 0.8f, SpriteEffects.None, 0.0f);

						Vector2 timeStringSize2 = Program.game.timeFont.MeasureString(timeString);
						Program.game.spriteBatch.DrawString(Program.game.timeFont, timeLocal1st, new Vector2((int)ghostLocalStatus.pos.X - 48 + 1, (int)ghostLocalStatus.pos.Y + 13 + 1), new Color(0, 0, 0, 0.7f), 0, new Vector2(0, timeStringSize2.Y / 2), 0.6f, SpriteEffects.None, 0.0f);
						Program.game.spriteBatch.DrawString(Program.game.timeFont, timeLocal1st, new Vector2((int)ghostLocalStatus.pos.X - 48, (int)ghostLocalStatus.pos.Y + 13), Color.White, 0, new Vector2(0, timeStringSize2.Y / 2), 0.6f, SpriteEffects.None, 0.0f);
						
					}
					if (gameDataList.ghostOnlineData != null) {
						// Online
						coloum2 = 3;
						ghostOnlineStatus.pos.X = titleSafeArea.Left + coloum2 * (titleSafeArea.Width / coloum1) + ghostOnlineStatus.sourceRectangle.Width / 2 +
							(titleSafeArea.Width / coloum1 - ghostOnlineStatus.sourceRectangle.Width) / 2;
						ghostOnlineStatus.pos.Y = titleSafeArea.Top + ghostOnlineStatus.sourceRectangle.Height / 2 + (titleSafeArea.Top == 0 ? 4 : 0);
						ghostOnlineStatus.DrawNonBatch();

						Vector2 nameSize = Program.game.menuFont.MeasureString(gameDataList.ghostOnlineData.Value.name);
						Program.game.spriteBatch.DrawString(Program.game.menuFont, gameDataList.ghostOnlineData.Value.name, new Vector2((int)ghostOnlineStatus.pos.X - 68 + 1, (int)ghostOnlineStatus.pos.Y - 2 + 1), new Color(0, 0, 0, 0.7f), 0, new Vector2(0, nameSize.Y), 0.8f, SpriteEffects.None, 0.0f);
						Program.game.spriteBatch.DrawString(Program.game.menuFont, gameDataList.ghostOnlineData.Value.name, new Vector2((int)ghostOnlineStatus.pos.X - 68, (int)ghostOnlineStatus.pos.Y - 2), Color.White, 0, new Vector2(0, nameSize.Y), 0.8f, SpriteEffects.None, 0.0f);

						Vector2 timeStringSize2 = Program.game.timeFont.MeasureString(timeString);
						Program.game.spriteBatch.DrawString(Program.game.timeFont, timeOnline1st, new Vector2((int)ghostOnlineStatus.pos.X - 48 + 1, (int)ghostOnlineStatus.pos.Y + 13 + 1), new Color(0, 0, 0, 0.7f), 0, new Vector2(0, timeStringSize2.Y / 2), 0.6f, SpriteEffects.None, 0.0f);
						Program.game.spriteBatch.DrawString(Program.game.timeFont, timeOnline1st, new Vector2((int)ghostOnlineStatus.pos.X - 48, (int)ghostOnlineStatus.pos.Y + 13), Color.White, 0, new Vector2(0, timeStringSize2.Y / 2), 0.6f, SpriteEffects.None, 0.0f);
					}

					Program.game.spriteBatch.End();
				}
			}
		}
	}
}
