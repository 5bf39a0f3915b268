/*
 * Builds the course's floor sequence when a Map is constructed, then animates, queries and draws
 * it each frame. On the host or offline, the constructor either rolls floors from the weighted
 * Random_ pools or copies the course's stored floor list, and frames the result with padding
 * floors, a start marker, checkpoints, a goal and trailing padding. In a network session the host
 * then reseeds the shared random generators and sends the seed and floor data to every remote
 * gamer, while a client blocks until that packet arrives. Update advances moving-object matrices,
 * bounding boxes and block snapshots for the floors in drawFrontArea, and the Get...OffsetMatrix
 * methods read those back as absolute offsets, per-frame deltas or vertical extents. Draw sets
 * device state, then runs every update phase before any draw phase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Main.Game00 {
	public partial class Map {
		/// <summary>
		/// Floor pools, one per random-create category; the constructor picks one entry uniformly
		/// from the pool whose category wins the weighted roll.
		/// </summary>
		public Map.FloorType[] Random_TrapezoidNormal = new Map.FloorType[] {Map.FloorType.Floor01_00, Map.FloorType.Floor01_10, Map.FloorType.Floor01_20, Map.FloorType.Floor01_30, Map.FloorType.Floor01_40, Map.FloorType.Floor01_50, Map.FloorType.Floor01_60};
		public Map.FloorType[] Random_TrapezoidInclined = new Map.FloorType[] {Map.FloorType.Floor01_01, Map.FloorType.Floor01_02, Map.FloorType.Floor01_03, Map.FloorType.Floor01_04, Map.FloorType.Floor01_11, Map.FloorType.Floor01_12, Map.FloorType.Floor01_13, Map.FloorType.Floor01_14, Map.FloorType.Floor01_21, Map.FloorType.Floor01_22, Map.FloorType.Floor01_23, Map.FloorType.Floor01_24, Map.FloorType.Floor01_31, Map.FloorType.Floor01_32, Map.FloorType.Floor01_33, Map.FloorType.Floor01_34, Map.FloorType.Floor01_41, Map.FloorType.Floor01_42, Map.FloorType.Floor01_43, Map.FloorType.Floor01_44, Map.FloorType.Floor01_51, Map.FloorType.Floor01_52, Map.FloorType.Floor01_53, Map.FloorType.Floor01_54, Map.FloorType.Floor01_61, Map.FloorType.Floor01_62, Map.FloorType.Floor01_63, Map.FloorType.Floor01_64};
		public Map.FloorType[] Random_SpeedDown = new Map.FloorType[] {Map.FloorType.Floor02_00, Map.FloorType.Floor02_01, Map.FloorType.Floor02_02, Map.FloorType.Floor02_03, Map.FloorType.Floor02_04, Map.FloorType.Floor02_05};
		public Map.FloorType[] Random_DownFloor = new Map.FloorType[] {Map.FloorType.Floor03_00, Map.FloorType.Floor03_01, Map.FloorType.Floor03_02, Map.FloorType.Floor03_03, Map.FloorType.Floor03_04, Map.FloorType.Floor03_05, Map.FloorType.Floor03_06, Map.FloorType.Floor03_07};
		public Map.FloorType[] Random_Boost = new Map.FloorType[] {Map.FloorType.Floor04_00, Map.FloorType.Floor04_01, Map.FloorType.Floor04_02, Map.FloorType.Floor04_03, Map.FloorType.Floor04_10, Map.FloorType.Floor04_11, Map.FloorType.Floor04_12, Map.FloorType.Floor04_13};
		public Map.FloorType[] Random_Jump = new Map.FloorType[] {Map.FloorType.Floor05_00, Map.FloorType.Floor05_01, Map.FloorType.Floor05_02, Map.FloorType.Floor05_03, Map.FloorType.Floor05_04, Map.FloorType.Floor05_05};
		public Map.FloorType[] Random_Scroll = new Map.FloorType[] {Map.FloorType.Floor06_00, Map.FloorType.Floor06_01, Map.FloorType.Floor06_02, Map.FloorType.Floor06_03, Map.FloorType.Floor06_04, Map.FloorType.Floor06_05, Map.FloorType.Floor06_06, Map.FloorType.Floor06_07, Map.FloorType.Floor06_08, Map.FloorType.Floor06_09, Map.FloorType.Floor06_10, Map.FloorType.Floor06_11};
		public Map.FloorType[] Random_Special = new Map.FloorType[] {Map.FloorType.Floor80_00, Map.FloorType.Floor80_10, Map.FloorType.Floor80_20, Map.FloorType.Floor80_30};
		/// <summary>
		/// Floor types allowed to receive a random editScaleY and bulge speed; any other rolled
		/// type keeps scale 1 and speed 0.
		/// </summary>
		public Map.FloorType[] ScaleYEnableFloor = new Map.FloorType[] {Map.FloorType.Floor01_00, Map.FloorType.Floor01_01, Map.FloorType.Floor01_02, Map.FloorType.Floor01_03, Map.FloorType.Floor01_04, Map.FloorType.Floor01_10, Map.FloorType.Floor01_11, Map.FloorType.Floor01_12, Map.FloorType.Floor01_13, Map.FloorType.Floor01_14, Map.FloorType.Floor01_20, Map.FloorType.Floor01_21, Map.FloorType.Floor01_22, Map.FloorType.Floor01_23, Map.FloorType.Floor01_24, Map.FloorType.Floor01_30, Map.FloorType.Floor01_31, Map.FloorType.Floor01_32, Map.FloorType.Floor01_33, Map.FloorType.Floor01_34, Map.FloorType.Floor01_40, Map.FloorType.Floor01_41, Map.FloorType.Floor01_42, Map.FloorType.Floor01_43, Map.FloorType.Floor01_44, Map.FloorType.Floor01_50, Map.FloorType.Floor01_51, Map.FloorType.Floor01_52, Map.FloorType.Floor01_53, Map.FloorType.Floor01_54, Map.FloorType.Floor01_60, Map.FloorType.Floor01_61, Map.FloorType.Floor01_62, Map.FloorType.Floor01_63, Map.FloorType.Floor01_64, Map.FloorType.Floor80_00, Map.FloorType.Floor80_10, Map.FloorType.Floor80_20, Map.FloorType.Floor80_30};
		Vector3 editModelPos = Vector3.Zero;
		Vector3 editStartModelPos = Vector3.Zero;
		Vector3 editEndModelPos = Vector3.Zero;
		/// <summary>
		/// Needs screen.gameDataList.course set before it runs and, in a session,
		/// screen.packetWriter or packetReader ready; a course type outside the handled ones throws
		/// SystemException.
		/// </summary>
		public Map (GameMain s) {
			screen = s;
			drawFrontArea = new Map.DrawFloorArea();
			drawBackArea = new Map.DrawFloorArea();
			pointLightShader = new AsPointLight();
			// Counts Floor91_00 checkpoints; at the end it sizes checkPointState.
			int offsetEndCount = 0;
			// Host and offline play build the list locally; a remote client takes the else branch
			// and waits for the host's data.
			if (screen.networkSession == null || screen.networkSession.IsHost) {
				if (screen.gameDataList.course.type == Map.CourseType.RandomCreate) {
					floorList = new List<Map.Floor>();
					// Pads the start with Floor00_00. After the fifth padding floor (i == 4) the
					// Floor99_00 start marker is inserted and its index is kept in floorListBegin;
					// this loop carries on, so the remaining padding follows the marker.
					for (int i = 0; i < Map.FloorBeginSepalate; i++) {
						floorList.Add(new Map.Floor(Map.FloorType.Floor00_00));
						if (i == 4) {
							floorListBegin = floorList.Count;
							floorList.Add(new Map.Floor(Map.FloorType.Floor99_00));
						}
					}
					// length sums FloorSize of every placed floor, checkpoints included, and is
					// compared with floorCapacityLength to end the course.
					int length = 0;
					int begin = floorList.Count;
					while (true) {
						Map.FloorType type = Map.FloorType.Floor00_00;
						while (true) {
							// Rolls a category 0..8 and rerolls until one is accepted. Category p
							// passes when randomParam[p] exceeds Next(FloorCapacityMin); if that
							// draw ranges over 0..99, a weight of 30 passes 30 of the 100 values
							// and a weight of 0 never passes. A roll at or above
							// RadomCreateParamType.Max is taken at once and leaves the type as the
							// blank Floor00_00.
							int paramType = Program.game.random.Next(9);
							if (paramType < (int)Map.RadomCreateParamType.Max) {
								if (screen.gameDataList.course.randomParam[paramType] <= Program.game.random.Next(Map.FloorCapacityMin)) {
									continue;
								}
								Map.FloorType[] list = null;
								switch ((Map.RadomCreateParamType)paramType) {
								case Map.RadomCreateParamType.TrapezoidNormal:
									list = Random_TrapezoidNormal;
									break;
								case Map.RadomCreateParamType.TrapezoidInclined:
									list = Random_TrapezoidInclined;
									break;
								case Map.RadomCreateParamType.SpeedDown:
									list = Random_SpeedDown;
									break;
								case Map.RadomCreateParamType.DownFloor:
									list = Random_DownFloor;
									break;
								case Map.RadomCreateParamType.Boost:
									list = Random_Boost;
									break;
								case Map.RadomCreateParamType.Jump:
									list = Random_Jump;
									break;
								case Map.RadomCreateParamType.Scrool:
									list = Random_Scroll;
									break;
								case Map.RadomCreateParamType.Special:
									list = Random_Special;
									break;
								}
								type = list[Program.game.random.Next(list.Length)];
							}
							break;
						}
						// Stops before the first floor that would push length past
						// floorCapacityLength; that floor is discarded, not shortened.
						int capacity = Map.FloorSize[(int)type];
						if (length + capacity > screen.gameDataList.course.floorCapacityLength) {
							break;
						}
						// Bulge chance is floorEditBulgePercentage out of 100, so 25 enables it
						// for about a quarter of floors; it is then cleared for types outside
						// ScaleYEnableFloor.
						bool editEnableScaleY = screen.gameDataList.course.floorEditBulgePercentage > (Program.game.random.NextDouble() * 100);
						{
							bool scaleYEnable = false;
							foreach (Map.FloorType value in ScaleYEnableFloor) if (type == value) {
									scaleYEnable = true;
									break;
								}
							if (!scaleYEnable) {
								editEnableScaleY = false;
							}
						}
						// With bulge on, scale and speed are drawn uniformly between their course
						// Min and Max: Min 0.5, Max 1.5 and NextDouble 0.2 give scale 0.7.
						// Otherwise scale is 1 and speed is 0.
						Map.Floor floor = new Map.Floor(type, editEnableScaleY == false ? 1f : screen.gameDataList.course.floorEditBaseScaleYMin + (float)((screen.gameDataList.course.floorEditBaseScaleYMax - screen.gameDataList.course.floorEditBaseScaleYMin) * Program.game.random.NextDouble()), editEnableScaleY == false ? 0 : screen.gameDataList.course.floorEditBulgeSpeedMin + (float)((screen.gameDataList.course.floorEditBulgeSpeedMax - screen.gameDataList.course.floorEditBulgeSpeedMin) * Program.game.random.NextDouble()));
						floorList.Add(floor);
						// A Floor91_00 checkpoint follows the floor whenever length crosses a
						// multiple of floorCheckPointLength. With 10, length 8 and capacity 3 give
						// 8/10 = 0 and 11/10 = 1, so one is added. Each checkpoint counts toward
						// offsetEndCount, and its own FloorSize is added before the floor's
						// capacity.
						if (screen.gameDataList.course.floorCheckPointLength > 0 && (int)((float)length / screen.gameDataList.course.floorCheckPointLength) != (int)((float)(length + capacity) / screen.gameDataList.course.floorCheckPointLength)) {
							floorList.Add(new Map.Floor(Map.FloorType.Floor91_00));
							length += Map.FloorSize[(int)Map.FloorType.Floor91_00];
							offsetEndCount++;
						}
						length += capacity;
						begin++;
					}
					// Goal marker; floorListEnd is the index just past it, where the trailing
					// Floor00_00 padding starts.
					floorList.Add(new Map.Floor(Map.FloorType.Floor92_00));
					floorListEnd = floorList.Count;
					for (int i = 0; i < Map.FloorEndSepalate; i++) {
						floorList.Add(new Map.Floor(Map.FloorType.Floor00_00));
					}
				}
				 else if (screen.gameDataList.course.type == Map.CourseType.CourseListCreate || screen.gameDataList.course.type == Map.CourseType.FixedListCreate || screen.gameDataList.course.type == Map.CourseType.Debug) {
					floorList = new List<Map.Floor>();
					// Same padding as the random branch, except that the break after the start
					// marker ends the padding there.
					for (int i = 0; i < Map.FloorBeginSepalate; i++) {
						floorList.Add(new Map.Floor(Map.FloorType.Floor00_00));
						if (i == 4) {
							floorListBegin = floorList.Count;
							floorList.Add(new Map.Floor(Map.FloorType.Floor99_00));
							break;
						}
					}
					// Copies each stored floor with its saved scale and bulge speed; checkpoints
					// come from the list itself and are only counted here.
					for (int i = 0; i < screen.gameDataList.course.floorList.Length; i++) {
						Map.FloorType type = (Map.FloorType)screen.gameDataList.course.floorList[i].floorType;
						floorList.Add(new Map.Floor(type, screen.gameDataList.course.floorList[i].editScaleY, screen.gameDataList.course.floorList[i].editBulgeSpeed));
						if (type == Map.FloorType.Floor91_00) {
							offsetEndCount++;
						}
					}
					floorList.Add(new Map.Floor(Map.FloorType.Floor92_00));
					floorListEnd = floorList.Count;
					for (int i = 0; i < Map.FloorEndSepalate; i++) {
						floorList.Add(new Map.Floor(Map.FloorType.Floor00_00));
					}
				}
				 else {
					throw new SystemException();
				}
				if (screen.networkSession != null) {
					// A fresh seed replaces both Program.game.random and AsLib.AsLib.random, and
					// clients adopt the same seed, so later draws from these generators come out
					// in the same order on every machine.
					int seed = Program.game.random.Next();
					Program.game.random = new Random(seed);
					AsLib.AsLib.random = Program.game.random;
					// Sends one reliable packet per local/remote pair. It carries a type byte, the
					// seed, the checkpoint count and the floor count, then for each floor a type
					// byte and two floats (9 bytes). The client reads the fields in exactly this
					// order.
					foreach (LocalNetworkGamer local in screen.networkSession.LocalGamers) {
						foreach (NetworkGamer remote in screen.networkSession.RemoteGamers) {
							if (!remote.IsDisposed) {
								screen.packetWriter.Write((byte)GameMain.PacketType.MapData);
								screen.packetWriter.Write(seed);
								screen.packetWriter.Write(offsetEndCount);
								screen.packetWriter.Write(floorList.Count);
								foreach (Map.Floor floor in floorList) {
									screen.packetWriter.Write((byte)floor.type);
									screen.packetWriter.Write(floor.editScaleY);
									screen.packetWriter.Write(floor.editBulgeSpeed);
								}
								local.SendData(screen.packetWriter, SendDataOptions.Reliable, remote);
							}
						}
					}
				}
			}
			 else {
				// Client: polls until a MapData packet from the host is parsed, the session is
				// disposed, or 30 seconds pass.
				Stopwatch stopWatch = Stopwatch.StartNew();
				bool bComp = false;
				do {
					foreach (LocalNetworkGamer local in screen.networkSession.LocalGamers) {
						while (local.IsDataAvailable) {
							NetworkGamer sender;
							local.ReceiveData(screen.packetReader, out sender);
							// Packets from non-host senders, and host packets of other types, are
							// read and dropped.
							if (sender.IsHost) {
								GameMain.PacketType packetType = (GameMain.PacketType)screen.packetReader.ReadByte();
								switch (packetType) {
								case GameMain.PacketType.MapData:
									try {
										int seed = screen.packetReader.ReadInt32();
										Program.game.random = new Random(seed);
										AsLib.AsLib.random = Program.game.random;
										offsetEndCount = screen.packetReader.ReadInt32();
										int floorCount = screen.packetReader.ReadInt32();
										// Rejects a negative count, or one needing more than the
										// bytes left at 9 per floor; for example, 90 bytes left
										// allow at most 10 floors.
										if (floorCount < 0 || floorCount > (screen.packetReader.Length - screen.packetReader.Position) / (sizeof(byte) + sizeof(float) * 2)) {
											throw new FormatException();
										}
										floorList = new List<Map.Floor>(floorCount);
										for (int n = 0; n < floorList.Capacity; n++) {
											byte floorType = screen.packetReader.ReadByte();
											// The type byte must be a valid index into FloorSize,
											// floorCollision and floorTypeList.
											if (floorType >= Map.FloorSize.Length || floorType >= floorCollision.Length || floorType >= floorTypeList.Length) {
												throw new FormatException();
											}
											float editScaleY = screen.packetReader.ReadSingle();
											float editBulgeSpeed = screen.packetReader.ReadSingle();
											floorList.Add(new Map.Floor((Map.FloorType)floorType, editScaleY, editBulgeSpeed));
										}
										// bComp is set only after every floor parses; any read or
										// format error falls into the empty catch, and the loop
										// keeps waiting for another packet.
										bComp = true;
									}
									 catch {
									}
									break;
								}
							}
						}
					}
					// On disconnect or timeout the map is left empty with zero checkpoints, so
					// construction can still finish.
					if (screen.networkSession.IsDisposed || stopWatch.Elapsed > TimeSpan.FromSeconds(30)) {
						offsetEndCount = 0;
						floorList = new List<Map.Floor>();
						bComp = true;
					}
					if (!bComp) {
						// Sleeps for the Milliseconds part of one frame's TargetElapsedTime, then
						// pumps the session so new packets become available.
						Thread.Sleep(Program.game.TargetElapsedTime.Milliseconds);
						screen.networkSession.Update();
					}
				}
				while(!bComp);
			}
			FloorListDataRefresh();
			// At least 10 checkpoint states exist even on short courses; each tracks
			// screen.playerNum players, and the goal gets a state of its own.
			offsetEndCount = Math.Max(offsetEndCount, 10);
			checkPointState = new Map.CheckPointState[offsetEndCount];
			for (int i = 0; i < offsetEndCount; i++) {
				checkPointState[i] = new Map.CheckPointState(screen.playerNum);
			}
			goalPointState = new Map.CheckPointState(screen.playerNum);
		}
		public virtual void UnloadContent () {
			ReleaseCourseEditDate();
		}
		/// <summary>
		/// Does nothing while the game is inactive. Floor animation runs only while state is at or
		/// before End, but the scroll materials keep moving.
		/// </summary>
		public void Update (GameTime gameTime) {
			if (screen.IsActiveGame) {
				if (screen.state <= GameMain.STATE.End) {
					// Order matters: UpdateFloorModel reads floor.count before UpdateFloorOffset
					// increments it, and UpdateFloorOffset builds its bounds from the matrices
					// just computed.
					UpdateFloorModel(gameTime);
					UpdateFloorOffset(gameTime);
					UpdateBlockOffset(gameTime);
				}
				// Both scroll materials slide by -0.05 per call and are pulled back by 1 once past
				// -1, so the texture repeats about every 20 updates.
				MaterialTypeMat_50_Scrool_UVOffset.Y += -0.05f;
				if (MaterialTypeMat_50_Scrool_UVOffset.Y > 1) {
					MaterialTypeMat_50_Scrool_UVOffset.Y -= 1;
				}
				if (MaterialTypeMat_50_Scrool_UVOffset.Y < -1) {
					MaterialTypeMat_50_Scrool_UVOffset.Y += 1;
				}
				MaterialTypeMat_51_Scrool_UVOffset.Y += -0.05f;
				if (MaterialTypeMat_51_Scrool_UVOffset.Y > 1) {
					MaterialTypeMat_51_Scrool_UVOffset.Y -= 1;
				}
				if (MaterialTypeMat_51_Scrool_UVOffset.Y < -1) {
					MaterialTypeMat_51_Scrool_UVOffset.Y += 1;
				}
			}
		}
		/// <summary>
		/// Recomputes object-type offset matrices for floors drawFrontArea.floorBegin..floorEnd
		/// inclusive. Each old matrix is saved in objectTypeOffsetMatrixPrev first, so
		/// GetBlockOffsetMatrixOne can measure the step.
		/// </summary>
		void UpdateFloorModel (GameTime gameTime) {
			// One full cycle every 240 counts: count 60 gives angle π/2 and width
			// FloorSapalateSize, and count 120 brings width back to 0.
			float moveSpeed = MathHelper.TwoPi / 240;
			for (int i = drawFrontArea.floorBegin; i <= drawFrontArea.floorEnd; i++) {
				Map.Floor floor = floorList[i];
				if (floor.objectTypeOffsetMatrix == null) {
					continue;
				}
				float angle = floor.count * moveSpeed;
				float width = Map.FloorSapalateSize * (float)Math.Sin(angle);
				// Rotating floors spin about the centre of their type's collision box: translate
				// to the origin, rotate around Y, translate back. Right rotates by -angle, left by
				// +angle.
				BoundingBox box = floorCollision[(int)floor.type].boundingBox;
				Vector3 center = (box.Min + box.Max) / 2;
				for (int n = 0; n < (int)Map.ObjectType.MAX; n++) {
					// Only object types already holding a value are animated. Null entries stay
					// null, and valued types with no case below get Identity.
					if (!floor.objectTypeOffsetMatrix[n].HasValue) {
						continue;
					}
					floor.objectTypeOffsetMatrixPrev[n] = floor.objectTypeOffsetMatrix[n];
					Matrix move = Matrix.Identity;
					switch ((Map.ObjectType)n) {
					case Map.ObjectType.RotateRightFloor:
						move = Matrix.CreateTranslation(-center) * Matrix.CreateRotationY(-angle) * Matrix.CreateTranslation(center);
						break;
					case Map.ObjectType.RotateLeftFloor:
						move = Matrix.CreateTranslation(-center) * Matrix.CreateRotationY(angle) * Matrix.CreateTranslation(center);
						break;
					case Map.ObjectType.RoundTripRightFloor:
						move = Matrix.CreateTranslation(width, 0, 0);
						break;
					case Map.ObjectType.RoundTripLeftFloor:
						move = Matrix.CreateTranslation(-width, 0, 0);
						break;
					case Map.ObjectType.RoundTripUpFloor:
						move = Matrix.CreateTranslation(0, width, 0);
						break;
					case Map.ObjectType.RoundTripDownFloor:
						move = Matrix.CreateTranslation(0, -width, 0);
						break;
					case Map.ObjectType.InfinityRightFloor:
						// Infinity floors swing X by width and Y by half that amplitude at twice
						// the frequency, tracing a figure eight.
						move = Matrix.CreateTranslation(width, Map.FloorSapalateSize / 2 * (float)Math.Sin(angle * 2), 0);
						break;
					case Map.ObjectType.InfinityLeftFloor:
						move = Matrix.CreateTranslation(-width, Map.FloorSapalateSize / 2 * (float)Math.Sin(angle * 2), 0);
						break;
					}
					floor.objectTypeOffsetMatrix[n] = move;
				}
			}
		}
		/// <summary>
		/// Advances each floor's animation count and rebuilds its bounding box from the type's
		/// collision box. The box is widened by the vertical extent from
		/// GetFloorUpDownOffsetMatrix: minY (at most 0) lowers Min.Y and maxY (at least 0) raises
		/// Max.Y.
		/// </summary>
		void UpdateFloorOffset (GameTime gameTime) {
			for (int i = drawFrontArea.floorBegin; i <= drawFrontArea.floorEnd; i++) {
				Map.Floor floor = floorList[i];
				floor.count++;
				int type = (int)floor.type;
				Map.FloorCollisionList floorColl = floorCollision[type];
				floor.boundingBox = floorColl.boundingBox;
				float transY0;
				float transY;
				if (screen.map.GetFloorUpDownOffsetMatrix(i, out transY0, out transY)) {
					floor.boundingBox.Min.Y += transY0;
					floor.boundingBox.Max.Y += transY;
				}
			}
		}
		/// <summary>
		/// Saves each block's current move matrix as its previous one, for the frame-delta queries.
		/// </summary>
		void UpdateBlockOffset (GameTime gameTime) {
			for (int i = drawFrontArea.floorBegin; i <= drawFrontArea.floorEnd; i++) {
				foreach (Map.Floor.Block block in floorList[i].block) {
					block.moveOffsetMatrixPrev = block.moveOffsetMatrix;
				}
			}
		}
		/// <summary>
		/// Absolute offset of a block: its move matrix when moveEnable is set, then the offset of
		/// its mesh's object type, combined in that order. Returns false for negative indices, when
		/// neither applies, or when the product is exactly Identity; result is always assigned.
		/// </summary>
		public bool GetBlockOffsetMatrix (int floorIndex, int blockIndex, out Matrix result) {
			if (floorIndex >= 0 && blockIndex >= 0) {
				result = Matrix.Identity;
				bool offset = false;
				int type = (int)floorList[floorIndex].type;
				Map.FloorCollisionList floorColl = floorCollision[type];
				if (floorList[floorIndex].block[blockIndex].moveEnable) {
					Matrix.Multiply(ref result, ref floorList[floorIndex].block[blockIndex].moveOffsetMatrix, out result);
					offset = true;
				}
				Map.ObjectType objectType = floorTypeList[type].mesh[blockIndex].objectType;
				Matrix? value = floorList[floorIndex].objectTypeOffsetMatrix == null ? null : floorList[floorIndex].objectTypeOffsetMatrix[(int)objectType];
				if (value.HasValue) {
					result = Matrix.Multiply(result, value.Value);
					offset = true;
				}
				if (result == Matrix.Identity) {
					offset = false;
				}
				return offset;
			}
			else {
				result = Matrix.Identity;
				return false;
			}
		}
		/// <summary>
		/// Resolves the plane to its owning block and returns that block's absolute offset; a null
		/// plane or a negative floor index gives Identity and false.
		/// </summary>
		public bool GetPlaneOffsetMatrix (int floorIndex, Map.FloorCollisionList.Plane plane, out Matrix result) {
			if (floorIndex >= 0 && plane != null) {
				int type = (int)floorList[floorIndex].type;
				Map.FloorCollisionList floorColl = floorCollision[type];
				return GetBlockOffsetMatrix(floorIndex, plane.block.index, out result);
			}
			else {
				result = Matrix.Identity;
				return false;
			}
		}
		/// <summary>
		/// Per-frame delta: the current combination (move, then object-type offset) times the
		/// inverse of the same combination built from the Prev matrices. For pure translations this
		/// is the step since the last snapshot: a round-trip floor at X 2 before and X 3 now yields
		/// a translation of 1.
		/// </summary>
		public bool GetBlockOffsetMatrixOne (int floorIndex, int blockIndex, out Matrix result) {
			if (floorIndex >= 0 && blockIndex >= 0) {
				bool offset = false;
				Matrix result0 = Matrix.Identity;
				Matrix result1 = Matrix.Identity;
				int type = (int)floorList[floorIndex].type;
				Map.FloorCollisionList floorColl = floorCollision[type];
				if (floorList[floorIndex].block[blockIndex].moveEnable) {
					result0 *= floorList[floorIndex].block[blockIndex].moveOffsetMatrix;
					result1 *= floorList[floorIndex].block[blockIndex].moveOffsetMatrixPrev;
					offset = true;
				}
				Map.ObjectType objectType = floorTypeList[type].mesh[blockIndex].objectType;
				Matrix? value = floorList[floorIndex].objectTypeOffsetMatrix == null ? null : floorList[floorIndex].objectTypeOffsetMatrix[(int)objectType];
				if (value.HasValue) {
					result0 *= value.Value;
					offset = true;
				}
				// objectTypeOffsetMatrixPrev is checked on its own, so a type whose previous entry
				// is null adds only to the current side.
				Matrix? prev = floorList[floorIndex].objectTypeOffsetMatrixPrev == null ? null : floorList[floorIndex].objectTypeOffsetMatrixPrev[(int)objectType];
				if (prev.HasValue) {
					result1 *= prev.Value;
					offset = true;
				}
				// The inverse of Identity is Identity, so with nothing applied the result ends as
				// Identity and offset as false.
				result1 = Matrix.Invert(result1);
				result = result0 * result1;
				if (result == Matrix.Identity) {
					offset = false;
				}
				return offset;
			}
			else {
				result = Matrix.Identity;
				return false;
			}
		}
		/// <summary>
		/// Adds the vertical change in the floor's ScaleY between screenTimeTotalBefore and
		/// screenTimeTotal, scaled by the plane's centre height: centre Y 2 with scale going from
		/// 1.0 to 1.1 adds 0.2 upward. That translation follows the block delta when there is one
		/// and stands alone otherwise; returns true if either is non-zero.
		/// </summary>
		public bool GetPlaneOffsetMatrixOne (int floorIndex, Map.FloorCollisionList.Plane plane, out Matrix result) {
			if (floorIndex >= 0 && plane != null) {
				int type = (int)floorList[floorIndex].type;
				Map.FloorCollisionList floorColl = floorCollision[type];
				bool offset = GetBlockOffsetMatrixOne(floorIndex, plane.block.index, out result);
				float transY = floorList[floorIndex].ScaleY(screen.screenTimeTotal) - floorList[floorIndex].ScaleY(screen.screenTimeTotalBefore);
				if (offset) {
					if (transY != 0) {
						Matrix m = Matrix.CreateTranslation(0, plane.boundingSphere.Center.Y * transY, 0);
						result = result * m;
						offset = true;
					}
					return offset;
				}
				else {
					if (transY != 0) {
						result = Matrix.CreateTranslation(0, plane.boundingSphere.Center.Y * transY, 0);
						offset = true;
					}
					return offset;
				}
			}
			else {
				result = Matrix.Identity;
				return false;
			}
		}
		/// <summary>
		/// Vertical extent of a floor's moving parts, with 0 as the baseline for both bounds. An
		/// enabled moving block can only raise maxY, while up/down round-trip and infinity offsets
		/// can widen either bound, so -3 and 2 give minY -3 and maxY 2. Rotating and left/right
		/// round-trip types are skipped; returns false if nothing moves or both bounds stay 0.
		/// </summary>
		public bool GetFloorUpDownOffsetMatrix (int floorIndex, out float minY, out float maxY) {
			minY = maxY = 0;
			int type = (int)floorList[floorIndex].type;
			bool offset = false;
			foreach (Map.Floor.Block block in floorList[floorIndex].block) {
				if (block.enable) {
					if (block.moveEnable) {
						offset = true;
						maxY = Math.Max(maxY, block.moveOffsetMatrix.Translation.Y);
					}
				}
			}
			if (floorList[floorIndex].objectTypeOffsetMatrix != null) {
				for (Map.ObjectType objcetType = Map.ObjectType.Frame; objcetType < Map.ObjectType.MAX; objcetType++) {
					switch (objcetType) {
					case Map.ObjectType.RoundTripUpFloor:
					case Map.ObjectType.RoundTripDownFloor:
					case Map.ObjectType.InfinityRightFloor:
					case Map.ObjectType.InfinityLeftFloor:
						if (floorList[floorIndex].objectTypeOffsetMatrix[(int)objcetType].HasValue) {
							offset = true;
							Vector3 transform;
							transform = floorList[floorIndex].objectTypeOffsetMatrix[(int)objcetType].Value.Translation;
							minY = Math.Min(minY, transform.Y);
							maxY = Math.Max(maxY, transform.Y);
						}
						break;
					}
				}
			}
			if (offset && minY == 0 && maxY == 0) {
				offset = false;
			}
			return offset;
		}
		/// <summary>
		/// Sums one enabled block's move Y and, for the four vertical object types, its type's
		/// offset Y. Those types expect objectTypeOffsetMatrix to be non-null with a value for that
		/// type; a disabled block yields 0 and false.
		/// </summary>
		public bool GetBlockUpDownOffsetMatrix (int floorIndex, int blockIndex, out float transY) {
			transY = 0;
			int type = (int)floorList[floorIndex].type;
			bool res = false;
			Map.Floor.Block block = floorList[floorIndex].block[blockIndex];
			if (block.enable) {
				if (block.moveEnable) {
					res = true;
					transY += block.moveOffsetMatrix.Translation.Y;
				}
				switch (floorTypeList[type].mesh[blockIndex].objectType) {
				case Map.ObjectType.RoundTripUpFloor:
				case Map.ObjectType.RoundTripDownFloor:
				case Map.ObjectType.InfinityRightFloor:
				case Map.ObjectType.InfinityLeftFloor:
					res = true;
					Vector3 transform;
					transform = floorList[floorIndex].objectTypeOffsetMatrix[(int)floorTypeList[type].mesh[blockIndex].objectType].Value.Translation;
					transY += transform.Y;
					break;
				}
			}
			return res;
		}
		/// <summary>
		/// Returns the world position of a block's bounding-sphere centre. X starts at
		/// drawFrontArea.sizeBegin floor units, grows by each drawn floor's FloorSize and is
		/// multiplied by FloorSapalateSize; sizeBegin 3 and a first floor of size 2 put the next
		/// floor at 5 units. The centre is moved by GetBlockOffsetMatrix when that returns true,
		/// and a floorIndex outside floorBegin..floorEnd returns Vector3.Zero.
		/// </summary>
		public Vector3 GetBlockWorldPosition (int floorIndex, int blockIndex) {
			Vector3 boundingSpherePos = Vector3.Zero;
			Vector3 vec = Vector3.Zero;
			Vector3 offset = screen.map.drawFrontArea.offsetBegin;
			float sizeOffset = screen.map.drawFrontArea.sizeBegin;
			for (int i = screen.map.drawFrontArea.floorBegin; i <= screen.map.drawFrontArea.floorEnd; i++) {
				int type = (int)screen.map.floorList[i].type;
				Map.FloorCollisionList floorColl = floorCollision[type];
				vec.X = sizeOffset * Map.FloorSapalateSize;
				var stage = floorTypeList[type].model;
				if (i == floorIndex) {
					Matrix offsetBlock;
					bool offsetExists = screen.map.GetBlockOffsetMatrix(floorIndex, blockIndex, out offsetBlock);
					if (offsetExists) {
						BoundingSphere blockBoundingSphere;
						blockBoundingSphere = floorColl.block[blockIndex].boundingSphere;
						Vector3.Transform(ref blockBoundingSphere.Center, ref offsetBlock, out blockBoundingSphere.Center);
						Vector3.Add(ref vec, ref blockBoundingSphere.Center, out boundingSpherePos);
					}
					else {
						BoundingSphere blockBoundingSphere;
						blockBoundingSphere = floorColl.block[blockIndex].boundingSphere;
						Vector3.Add(ref vec, ref blockBoundingSphere.Center, out boundingSpherePos);
					}
					break;
				}
				offset.X += Map.FloorSapalateSize * Map.FloorSize[type];
				sizeOffset += Map.FloorSize[type];
			}
			return boundingSpherePos;
		}
		/// <summary>
		/// Resets blend, depth and rasterizer state, sets all 16 sampler slots and unbinds their
		/// textures before drawing. During play, pass 0 pushes camera view, projection and bloom
		/// focus values into every floor-material effect, then all three update phases run before
		/// any draw phase; after End only DrawResult runs.
		/// </summary>
		public void Draw (GameTime gameTime, int pass) {
			Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
			Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
			for (int i = 0; i < 16; i++) {
				Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearWrap;
				Program.game.GraphicsDevice.Textures[i] = null;
			}
			if (screen.state <= GameMain.STATE.End) {
				if (pass == 0) {
					Matrix view = screen.camera.ViewMatrix();
					Matrix projection = screen.camera.ProjectionMatrix();
					for (int i = 0; i < floorMaterial.model.model.Meshes.Count; i++) {
						for (int n = 0; n < floorMaterial.model.model.Meshes[i].Effects.Count; n++) {
							floorMaterial.mesh[i].effect[n].View.SetValue(view);
							floorMaterial.mesh[i].effect[n].Projection.SetValue(projection);
							floorMaterial.mesh[i].effect[n].FocalPlane.SetValue(screen.bloom.FocalPlane);
							floorMaterial.mesh[i].effect[n].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
						}
					}
				}
				DrawFloorUpdate(gameTime, pass);
				DrawHomeUpdate(gameTime, pass);
				DrawEditUpdate(gameTime, pass);
				DrawFloorDraw(gameTime, pass);
				DrawHomeDraw(gameTime, pass);
				DrawEditDraw(gameTime, pass);
			}
			else {
				DrawResult(gameTime, pass);
			}
		}
	}
}
