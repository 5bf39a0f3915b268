/*
 * Ends a time-attack run, edits a course's floor list in edit mode, records and replays ghosts,
 * and drives the particle systems. When a run exits, the finish time goes into ranking lists and
 * best ghost times, and new ghost replays are built from ghostReplayData for each stored ghost the
 * run beats. Save screens are then chained through completion callbacks before the course select
 * screen loads. In edit mode one queued editRun command changes the map's floors, then the run
 * timers are reset. UpdateGhostReplay sets the ghost*ParticleDisp flags, and UpdateParticle reads
 * them to decide which way to shift the ghost particles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Main.Game00;
using DorvaBex.Main.Localization;

///////////////////////////////////////////////////////////////////////////////////////////////////
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using AsLib;
///////////////////////////////////////////////////////////////////////////////////////////////////
namespace Main.Game00
{
    public partial class GameMain : GameplayScreen
    {
        /// <summary>
        /// Picks one of three paths by course type: fixed-list courses update the shared system
        /// rankings, edit-list courses update their own EditCourseData entry, and any other type
        /// only saves system data. Each path ends by loading the course select screen, either at
        /// once or from the last save callback.
        /// </summary>
        private void ExitTimeAttackGame()
        {
            // ランキングの更新 //
            if (gameDataList.course.type == Map.CourseType.FixedListCreate)
            {
                // AddRanking below is given these lists directly, so each one must exist first. A
                // missing list is created empty, with room for one entry per fixed course.
                if (Program.game.systemData.localRanking == null)
                {
                    Program.game.systemData.localRanking = new List<SystemData.RankingList>(Map.FixedCourseList.Length);
                }
                if (Program.game.systemData.onlineRanking == null)
                {
                    Program.game.systemData.onlineRanking = new List<SystemData.RankingList>(Map.FixedCourseList.Length);
                }
                // The same finish time is offered to both lists. The local list is capped at
                // FixedLocalRankingMax and the online list at FixedOnlineRankingMax.
                Program.game.AddRanking(Program.game.systemData.localRanking
                    , gameDataList.course.name, Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, true, SystemData.FixedLocalRankingMax);
                Program.game.AddRanking(Program.game.systemData.onlineRanking
                    , gameDataList.course.name, Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, false, SystemData.FixedOnlineRankingMax);


                // Finds the first ranking entry for this course by name, with -1 meaning none.
                // With no entry, the course's ghost time is left alone.
                int indexLocal = -1;
                for (int i = 0; i < Program.game.systemData.localRanking.Count; i++)
                {
                    if (Program.game.systemData.localRanking[i].courseName == gameDataList.course.name)
                    {
                        indexLocal = i; break;
                    }
                }
                // The ghost time only drops when the run is strictly faster, for example from a
                // stored 9000000 ticks to a run of 8500000. A tie leaves the stored value as it
                // is.
                if (indexLocal >= 0 && gameTimeTotal.Ticks < Program.game.systemData.localRanking[indexLocal].ghostTimeTick)
                {
                    // The entry is read into a local, changed and written back. If RankingList is
                    // a struct, changing only the local would leave the list untouched.
                    SystemData.RankingList ranking = Program.game.systemData.localRanking[indexLocal];
                    ranking.ghostTimeTick = gameTimeTotal.Ticks;
                    Program.game.systemData.localRanking[indexLocal] = ranking;
                }

                // Same search and strictly-faster ghost-time update as for the local list, applied
                // to the online list.
                int indexOnline = -1;
                for (int i = 0; i < Program.game.systemData.onlineRanking.Count; i++)
                {
                    if (Program.game.systemData.onlineRanking[i].courseName == gameDataList.course.name)
                    {
                        indexOnline = i; break;
                    }
                }
                if (indexOnline >= 0 && gameTimeTotal.Ticks < Program.game.systemData.onlineRanking[indexOnline].ghostTimeTick)
                {
                    SystemData.RankingList ranking = Program.game.systemData.onlineRanking[indexOnline];
                    ranking.ghostTimeTick = gameTimeTotal.Ticks;
                    Program.game.systemData.onlineRanking[indexOnline] = ranking;
                }

                // とりあえず保存してみるコーナー //
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    // A new local ghost is made when no local ghost was loaded, or when this run
                    // beats the loaded ghost's timeTick. Otherwise it stays null and
                    // GhostDataAutoSaveScreen gets null for it.
                    GhostData? ghostLocalData = null;
                    if (!gameDataList.ghostLocalData.HasValue || gameDataList.ghostLocalData.HasValue && gameTimeTotal.Ticks < gameDataList.ghostLocalData.Value.timeTick)
                    {
                        // Fixed-course ghosts use uniqueKey 0, dataIndex -1 and Mode.System.
                        // ToArray takes a snapshot of the position samples recorded by
                        // UpdateGhostReplay.
                        ghostLocalData = new GhostData()
                        {
                            courseName = gameDataList.course.name,
                            uniqueKey = 0,
                            dataIndex = -1,
                            mode = GhostData.Mode.System,
                            type = GhostData.Type.Local,
                            name = Program.game.currentGamer.Gamertag,
                            timeTick = gameTimeTotal.Ticks,
                            data = ghostReplayData.ToArray(),
                        };
                    }

                    // The online ghost is judged on its own against the loaded online ghost. When
                    // both are beaten, both get the same samples and differ only in type.
                    GhostData? ghostOnlineData = null;
                    if (!gameDataList.ghostOnlineData.HasValue || gameDataList.ghostOnlineData.HasValue && gameTimeTotal.Ticks < gameDataList.ghostOnlineData.Value.timeTick)
                    {
                        ghostOnlineData = new GhostData()
                        {
                            courseName = gameDataList.course.name,
                            uniqueKey = 0,
                            dataIndex = -1,
                            mode = GhostData.Mode.System,
                            type = GhostData.Type.Online,
                            name = Program.game.currentGamer.Gamertag,
                            timeTick = gameTimeTotal.Ticks,
                            data = ghostReplayData.ToArray(),
                        };
                    }

                    // The saves run one after another. Each save screen's callback starts the next
                    // step, so the ghost save starts only after the system data save completes,
                    // and course select loads last.
                    if (ghostLocalData.HasValue || ghostOnlineData.HasValue)
                    {
                        // はい //
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                        , new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (c, d) =>
                        {
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                            , new GhostDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, ghostLocalData, ghostOnlineData, (e, m) =>
                            {
                                // The last step of every chain: loads the background and the
                                // course select screen, with no saving message.
                                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                            }
                            ));
                        }
                        ));
                    }
                    else
                    {
                        // いいえ //
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                        , new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (c, d) =>
                        {
                            LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                        }
                        ));
                    }
                }
                else
                {
                    // With no connected storage device, nothing is saved. The ranking and
                    // ghost-time changes above stay in memory only.
                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                }
            }
            else if (gameDataList.course.type == Map.CourseType.CourseListCreate)
            {
                // An edit course matches only when name, dataIndex, creatorName and uniqueKey are
                // all equal. Courses that share a name but have a different key or creator are not
                // matched.
                int editIndex = -1;
                for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
                {
                    if (Program.game.editCourseDataAll[i].name == gameDataList.course.name
                        && Program.game.editCourseDataAll[i].dataIndex == gameDataList.course.dataIndex
                        && Program.game.editCourseDataAll[i].creatorName == gameDataList.course.creatorName
                        && Program.game.editCourseDataAll[i].uniqueKey == gameDataList.course.uniqueKey)
                    {
                        editIndex = i; break;
                    }
                }
                // When no course matches, nothing is updated, and the save step below is skipped
                // as well.
                if (editIndex >= 0)
                {
                    // Copy, change, then write back at the end. Clearing newFlag marks the course
                    // as played.
                    EditCourseData course = Program.game.editCourseDataAll[editIndex];
                    course.newFlag = false;
                    // This AddRanking overload takes no course name and works on the course's own
                    // ranking lists. The result of the local call is not used.
                    Program.game.AddRanking(course.localRanking
                        , Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, true, EditCourseData.EditLocalRankingMax);
                    // Only a change to the online ranking, shown by AddRanking returning true,
                    // stamps lastUpdateTimeTick with the current local time.
                    if (Program.game.AddRanking(course.onlineRanking
                        , Program.game.currentGamer.Gamertag, gameTimeTotal.Ticks, false, EditCourseData.EditOnlineRankingMax))
                    {
                        course.lastUpdateTimeTick = DateTime.Now.Ticks;
                    }
                    // Each ghost time drops only on a strictly faster run, the same rule as for
                    // fixed courses.
                    if (gameTimeTotal.Ticks < course.ghostLocalTimeTick)
                    {
                        course.ghostLocalTimeTick = gameTimeTotal.Ticks;
                    }
                    if (gameTimeTotal.Ticks < course.ghostOnlineTimeTick)
                    {
                        course.ghostOnlineTimeTick = gameTimeTotal.Ticks;
                    }
                    // Must come before the save chain below, which reads this list entry when it
                    // builds EditCourseDataAutoSaveScreen.
                    Program.game.editCourseDataAll[editIndex] = course;
                }

                // とりあえず保存してみるコーナー //
                if (editIndex >= 0 && Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    GhostData? ghostLocalData = null;
                    if (!gameDataList.ghostLocalData.HasValue || gameDataList.ghostLocalData.HasValue && gameTimeTotal.Ticks < gameDataList.ghostLocalData.Value.timeTick)
                    {
                        // Edit-course ghosts carry the course's own uniqueKey and dataIndex with
                        // Mode.Edit. This sets them apart from fixed-course ghosts, which use 0,
                        // -1 and Mode.System.
                        ghostLocalData = new GhostData()
                        {
                            courseName = gameDataList.course.name,
                            uniqueKey = gameDataList.course.uniqueKey,
                            dataIndex = gameDataList.course.dataIndex,
                            mode = GhostData.Mode.Edit,
                            type = GhostData.Type.Local,
                            name = Program.game.currentGamer.Gamertag,
                            timeTick = gameTimeTotal.Ticks,
                            data = ghostReplayData.ToArray(),
                        };
                    }

                    GhostData? ghostOnlineData = null;
                    if (!gameDataList.ghostOnlineData.HasValue || gameDataList.ghostOnlineData.HasValue && gameTimeTotal.Ticks < gameDataList.ghostOnlineData.Value.timeTick)
                    {
                        ghostOnlineData = new GhostData()
                        {
                            courseName = gameDataList.course.name,
                            uniqueKey = gameDataList.course.uniqueKey,
                            dataIndex = gameDataList.course.dataIndex,
                            mode = GhostData.Mode.Edit,
                            type = GhostData.Type.Online,
                            name = Program.game.currentGamer.Gamertag,
                            timeTick = gameTimeTotal.Ticks,
                            data = ghostReplayData.ToArray(),
                        };
                    }

                    // Saves in three steps, each started from the previous callback: the edit
                    // course entry, then system data, then the ghost data. Course select loads
                    // after the last one.
                    if (ghostLocalData.HasValue || ghostOnlineData.HasValue)
                    {
                        // はい //
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                        , new EditCourseDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, Program.game.editCourseDataAll[editIndex], (c, d) =>
                        {
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                            , new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (p, s) =>
                            {
                                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                                , new GhostDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, ghostLocalData, ghostOnlineData, (e, m) =>
                                {
                                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                                }
                                ));
                            }
                            ));
                        }
                        ));
                    }
                    else
                    {
                        // いいえ //
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                        , new EditCourseDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, Program.game.editCourseDataAll[editIndex], (c, d) =>
                        {
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                            , new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, (e, m) =>
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                            }
                            ));
                        }
                        ));
                    }
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                }
            }
            else
            {
                // Any other course type gets no ranking or ghost handling. System data is saved if
                // storage is connected, and course select loads either way.
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    EventHandler<PlayerIndexEventArgs> handler = (a, b) =>
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                    };

                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null
                        , new SystemDataAutoSaveScreen(Program.game.currentGamer.PlayerIndex, handler));
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new CourseSelectScreen(null));
                }
            }
        }

        /// <summary>
        /// Runs one queued edit command per call, and only in edit run mode. Commands that change
        /// the floor list also reset the timers, the characters' floor data, the camera scroll and
        /// the front draw area.
        /// </summary>
        private void UpdateEditRun(GameTime gameTime)
        {
            if (Program.game.runData.runMode != RunData.RunMode.Edit) return;
            if (editRun == EditRun.None) return;

            // 検証用処理 //
            bool verifyRequestFlag = false;

            switch (editRun)
            {
                case EditRun.Insert:
                    // The value of editFloorListCursor is used as the floor type to insert. A
                    // false result means the map refused the insert, which plays the NG sound and
                    // changes nothing.
                    if (map.InsertFloorList(editFloorIndex, (Map.FloorType)editFloorListCursor, false))
                    {
                        Program.game.SE_PlayCursor();
                        // Cursors past the inserted floor shift right by one so the marked range
                        // still covers the same floors. The start, the first floor of the range,
                        // also shifts when the floor goes in just before it.
                        if (editFloorIndex <= editFloorEditStartCursor) editFloorEditStartCursor++;
                        if (editFloorIndex < editFloorEditEndCursor) editFloorEditEndCursor++;
                        // Switches to AddEdit and keeps the new floor's editScaleY and
                        // editBulgeSpeed in the backup fields before it is edited further.
                        editMode = EditMode.AddEdit;
                        editScaleYBackup = map.floorList[editFloorIndex].editScaleY;
                        editBulgeSpeedBackup = map.floorList[editFloorIndex].editBulgeSpeed;
                        verifyRequestFlag = true;

                        // 移動 //
                        camera.scrollPos.X = map.GetFloorCenterX(editFloorIndex);
                    }
                    else Program.game.SE_PlayNG();
                    break;
                case EditRun.Edit:
                    // Only floors strictly inside the list can be edited. For example, with
                    // floorListBegin 0 and floorListEnd 10, indices 1 to 9 qualify. Editing does
                    // not change the map yet, so no re-verification is queued.
                    if (editFloorIndex > map.floorListBegin && editFloorIndex < map.floorListEnd)
                    {
                        Program.game.SE_PlayCursor();
                        editMode = EditMode.Edit;
                        editScaleYBackup = map.floorList[editFloorIndex].editScaleY;
                        editBulgeSpeedBackup = map.floorList[editFloorIndex].editBulgeSpeed;

                        // 移動 //
                        camera.scrollPos.X = map.GetFloorCenterX(editFloorIndex);
                    }
                    else Program.game.SE_PlayNG();
                    break;
                case EditRun.Remove:
                    // After a removal, cursors past the removed floor move left by one. For
                    // example, a range of 5 to 8 with floor 3 removed becomes 4 to 7.
                    if (map.RemoveFloorList(editFloorIndex))
                    {
                        Program.game.SE_PlayCancel();
                        if (editFloorIndex < editFloorEditStartCursor) editFloorEditStartCursor--;
                        if (editFloorIndex < editFloorEditEndCursor) editFloorEditEndCursor--;
                        verifyRequestFlag = true;
                    }
                    else Program.game.SE_PlayNG();
                    break;
                case EditRun.Cut:
                    // Copies the half-open range from start to end into plain Floor records, then
                    // removes the same count. For example, start 2 and end 5 copies floors 2, 3
                    // and 4 and removes 3 floors from index 2.
                    editFloorEditCopyList = new List<EditCourseData.Floor>(editFloorEditEndCursor - editFloorEditStartCursor);
                    for (int i = editFloorEditStartCursor; i < editFloorEditEndCursor; i++)
                    {
                        EditCourseData.Floor floor = new EditCourseData.Floor();
                        floor.floorType = (int)map.floorList[i].type;
                        floor.editScaleY = map.floorList[i].editScaleY;
                        floor.editBulgeSpeed = map.floorList[i].editBulgeSpeed;
                        editFloorEditCopyList.Add(floor);
                    }
                    map.RemoveFloorList(editFloorEditStartCursor, editFloorEditEndCursor - editFloorEditStartCursor);
                    // The marked range is cleared to -1 after the floors it covered are gone.
                    editFloorEditStartCursor = editFloorEditEndCursor = -1;
                    verifyRequestFlag = true;
                    break;
                case EditRun.Copy:
                    // Same snapshot as Cut, but the map is left as it is, so no re-verification is
                    // queued.
                    editFloorEditCopyList = new List<EditCourseData.Floor>(editFloorEditEndCursor - editFloorEditStartCursor);
                    for (int i = editFloorEditStartCursor; i < editFloorEditEndCursor; i++)
                    {
                        EditCourseData.Floor floor = new EditCourseData.Floor();
                        floor.floorType = (int)map.floorList[i].type;
                        floor.editScaleY = map.floorList[i].editScaleY;
                        floor.editBulgeSpeed = map.floorList[i].editBulgeSpeed;
                        editFloorEditCopyList.Add(floor);
                    }
                    editFloorEditStartCursor = editFloorEditEndCursor = -1;
                    break;
                case EditRun.Paste:
                    // Inserts the copied floors at the insert cursor. The copy list is not
                    // cleared, so the same floors can be pasted again.
                    map.InsertFloorList(editFloorInsertCursor, editFloorEditCopyList, true);
                    verifyRequestFlag = true;
                    break;
                case EditRun.Delete:
                    // Removes the marked range without copying it, so the copy list keeps its
                    // earlier contents.
                    map.RemoveFloorList(editFloorEditStartCursor, editFloorEditEndCursor - editFloorEditStartCursor);
                    editFloorEditStartCursor = editFloorEditEndCursor = -1;
                    verifyRequestFlag = true;
                    break;
            }

            // Cleared on every path, including refused commands, so each command runs at most
            // once.
            editRun = EditRun.None;

            // 検証実行 //
            if (verifyRequestFlag)
            {
                // After floors are removed, the insert cursor is clamped to the last valid index.
                // For example, a cursor of 12 with floorListEnd 10 becomes 9.
                if (editFloorInsertCursor >= map.floorListEnd) editFloorInsertCursor = map.floorListEnd - 1;

                // Characters reload floor data from the changed map, and both the screen and game
                // timers restart from zero, so the course is run again from the start.
                foreach (CharacterBase chara in character)
                {
                    chara.FloorListDataRefresh();
                }
                screenTimeTotal = screenTimeTotalBefore = TimeSpan.Zero;
                gameTimeTotal = gameTimeTotalBefore = TimeSpan.Zero;

                camera.EditCameraScrollUpdate();

                map.drawFrontArea.Reset();
            }
        }

        /// <summary>
        /// Runs only during a time-attack game in the Run or Goal state. It first records the
        /// player's position into ghostReplayData, then places each loaded ghost by interpolating
        /// its samples at gameTimeTotalGhost.
        /// </summary>
        private void UpdateGhostReplay(GameTime gameTime)
        {
            if (Program.game.runData.runMode != RunData.RunMode.Game) return;
            if (Program.game.runData.gameMode != RunData.GameMode.TimeAttack) return;
            if (state != STATE.Run && state != STATE.Goal) return;

            // A zero accumulator, as on the first call, takes a sample at once. Later samples are
            // taken when at least SaveTime has built up. Only SaveTime is subtracted, so the
            // leftover carries into the next interval. At most one sample is taken per frame.
            if (ghostReplaySaved == TimeSpan.Zero)
            {
                // Samples stop once Count reaches Capacity minus 1. For example, with a capacity
                // of 100 at most 99 positions are stored, so the list never grows past its
                // starting capacity.
                if (ghostReplayData.Count + 1 < ghostReplayData.Capacity)
                {
                    ghostReplayData.Add(character[0].pos);
                }
            }
            else if (ghostReplaySaved >= GhostData.SaveTime)
            {
                ghostReplaySaved -= GhostData.SaveTime;
                if (ghostReplayData.Count + 1 < ghostReplayData.Capacity)
                {
                    ghostReplayData.Add(character[0].pos);
                }
            }

            // Elapsed time is added after the sampling check, which is why the first sample is
            // taken at time zero.
            ghostReplaySaved += gameTime.ElapsedGameTime;


            // Turns playback time into a fractional sample index. For example, with a SaveTime of
            // 0.1 s and 1.25 s played, point is 12.5 and indexBegin is 12.
            double point = gameTimeTotalGhost.TotalSeconds / GhostData.SaveTime.TotalSeconds;
            int indexBegin = (int)point;
            // A ghost is shown only if it is loaded, has a nonzero timeTick and has a sample at
            // indexBegin. After its last sample nothing is emitted, and ghostBlueParticleDisp
            // keeps its last value.
            if (gameDataList.ghostLocalData.HasValue && gameDataList.ghostLocalData.Value.timeTick != 0 && point >= 0.0 && indexBegin >= 0 && indexBegin < gameDataList.ghostLocalData.Value.data.Length)
            {
                Vector3 posTemp = gameDataList.ghostLocalData.Value.data[indexBegin];
                // Between two samples the position is blended by the fractional part, so 12.5
                // lands halfway between samples 12 and 13. The last sample is used as it is.
                if (indexBegin + 1 < gameDataList.ghostLocalData.Value.data.Length)
                {
                    Vector3 nextPos = gameDataList.ghostLocalData.Value.data[indexBegin + 1];
                    Vector3.Lerp(ref posTemp, ref nextPos, (float)(point - (int)point), out posTemp);
                }
                // Raises the ghost by half of the player character's mapCollsion.pos.Y.
                posTemp.Y += character[0].mapCollsion.pos.Y / 2;

                // ゴーストの表示 //
                if (posTemp.X >= map.drawFrontArea.offsetBegin.X && posTemp.X <= map.drawFrontArea.offsetEnd.X)
                {
                    // Front-area ghost: the particle is emitted relative to the camera scroll, and
                    // its depth-of-field values are set to zero.
                    ghostBlueParticleDisp = GhostDisp.Front;
                    ghostBlueParticle.effectFocalPlane.SetValue(0.0f);
                    ghostBlueParticle.effectHyperFocalDistance.SetValue(0.0f);
                    ghostBlueParticle.AddParticle(posTemp - camera.scrollPos, Vector3.Zero, 4);
                }
                else if (posTemp.X >= -map.drawBackArea.offsetBegin.X && posTemp.X <= -map.drawBackArea.offsetEnd.X)
                {
                    // Back-area ghost, matched against the negated back-area offsets. The position
                    // is shifted by offsetBegin.X, turned 180 degrees about Y, which negates X and
                    // Z, and then moved by the back area's start plus the scroll, with fixed X and
                    // Z adjustments.
                    ghostBlueParticleDisp = GhostDisp.Back;

                    posTemp.X += map.drawBackArea.offsetBegin.X;
                    Quaternion halfTurn = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(180.0f));
                    Vector3.Transform(ref posTemp, ref halfTurn, out posTemp);
                    Vector3 backOffset = map.drawBackArea.offsetBegin + camera.scrollPos;
                    backOffset.X += 790;
                    backOffset.Z = -150;
                    posTemp += backOffset;

                    // Back-area ghosts take the bloom focal plane and hyper-focal distance, where
                    // front ghosts use zero.
                    ghostBlueParticle.effectFocalPlane.SetValue(bloom.FocalPlane);
                    ghostBlueParticle.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);
                    ghostBlueParticle.AddParticle(posTemp, Vector3.Zero, 4);
                }
                else
                {
                    // Outside both areas no particle is emitted, and UpdateParticle will not shift
                    // this ghost's particles.
                    ghostBlueParticleDisp = GhostDisp.None;
                }
            }
            // Same playback as the local ghost, using the online ghost's samples and the red
            // particle system.
            if (gameDataList.ghostOnlineData.HasValue && gameDataList.ghostOnlineData.Value.timeTick != 0 && point >= 0.0 && indexBegin >= 0 && indexBegin < gameDataList.ghostOnlineData.Value.data.Length)
            {
                Vector3 posTemp = gameDataList.ghostOnlineData.Value.data[indexBegin];
                if (indexBegin + 1 < gameDataList.ghostOnlineData.Value.data.Length)
                {
                    Vector3 nextPos = gameDataList.ghostOnlineData.Value.data[indexBegin + 1];
                    Vector3.Lerp(ref posTemp, ref nextPos, (float)(point - (int)point), out posTemp);
                }
                posTemp.Y += character[0].mapCollsion.pos.Y / 2;

                // ゴーストの表示 //
                if (posTemp.X >= map.drawFrontArea.offsetBegin.X && posTemp.X <= map.drawFrontArea.offsetEnd.X)
                {
                    ghostRedParticleDisp = GhostDisp.Front;
                    ghostRedParticle.effectFocalPlane.SetValue(0.0f);
                    ghostRedParticle.effectHyperFocalDistance.SetValue(0.0f);
                    ghostRedParticle.AddParticle(posTemp - camera.scrollPos, Vector3.Zero, 4);
                }
                else if (posTemp.X >= -map.drawBackArea.offsetBegin.X && posTemp.X <= -map.drawBackArea.offsetEnd.X)
                {
                    ghostRedParticleDisp = GhostDisp.Back;

                    posTemp.X += map.drawBackArea.offsetBegin.X;
                    Quaternion halfTurn = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(180.0f));
                    Vector3.Transform(ref posTemp, ref halfTurn, out posTemp);
                    Vector3 backOffset = map.drawBackArea.offsetBegin + camera.scrollPos;
                    backOffset.X += 790;
                    backOffset.Z = -150;
                    posTemp += backOffset;

                    ghostRedParticle.effectFocalPlane.SetValue(bloom.FocalPlane);
                    ghostRedParticle.effectHyperFocalDistance.SetValue(bloom.HyperFocalDistance);
                    ghostRedParticle.AddParticle(posTemp, Vector3.Zero, 4);
                }
                else
                {
                    ghostRedParticleDisp = GhostDisp.None;
                }
            }
        }

        /// <summary>
        /// While the game is active, each particle system is unpaused and given this frame's view
        /// and projection. Selected offsets are then shifted by the camera's movement. When the
        /// game is not active, every system is paused. Every system gets Update in both cases.
        /// </summary>
        private void UpdateParticle(GameTime gameTime)
        {
            Matrix view = camera.ViewMatrix();
            Matrix proj = camera.ProjectionMatrix();

            if (IsActiveGame)
            {
                foreach (ParticleSystem_DeferredShading particle in listParticle)
                {
                    particle.Pause = false;
                    particle.SetCamera(view, proj);
                }

                // These systems' offsets move against the camera's movement for the frame.
                smokeParticle.PositionOffset -= camera.GetMove();
                landingParticle.PositionOffset -= camera.GetMove();
                starParticle.PositionOffset -= camera.GetMove();
                hitParticle.PositionOffset -= camera.GetMove();

                // The ghost's offset moves against the camera in the front area and with it in the
                // back area, in line with the 180-degree turn given to back-area positions. With
                // None the offset is left as it is.
                switch (ghostBlueParticleDisp)
                {
                    case GhostDisp.Front:
                        ghostBlueParticle.PositionOffset -= camera.GetMove();
                        break;
                    case GhostDisp.Back:
                        ghostBlueParticle.PositionOffset += camera.GetMove();
                        break;
                }
                switch (ghostRedParticleDisp)
                {
                    case GhostDisp.Front:
                        ghostRedParticle.PositionOffset -= camera.GetMove();
                        break;
                    case GhostDisp.Back:
                        ghostRedParticle.PositionOffset += camera.GetMove();
                        break;
                }
            }
            else
            {
                foreach (ParticleSystem_DeferredShading particle in listParticle)
                {
                    particle.Pause = true;
                }
            }


            // Update runs for every system, paused or not.
            foreach (ParticleSystem_DeferredShading particle in listParticle)
            {
                particle.Update(gameTime);
            }
        }
    }
}
