/*
 * Builds the per-frame instance lists and shader parameters for the map's 3D scenery, then draws
 * them: the scrolling floor strip, the home-area caterpillars, cogwheels and bases, the edit-mode
 * cursors and the result-screen backdrop. Each *Update method does its work only on pass 0. It
 * resets a model's ObjectCount, fills objectInstances from the camera scroll and game state, and
 * pushes View, Projection and the bloom focus values into each mesh effect. The matching *Draw
 * method then hands those lists to DrawInstance or DrawFloorInstance. The Update call must come
 * first in a frame, and DrawFloorUpdate must run before DrawEditUpdate, because it fills the edit
 * cursor positions that DrawEditUpdate reads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AsLib;

namespace Main.Game00
{
    public partial class Map
    {
        /// <summary>
        /// Fills each floor type's instance list with the floors that fall inside the camera's
        /// horizontal window, once as the front strip and once as a mirrored back strip. Both
        /// strips write into the same per-type instance arrays, so one type's count holds its front
        /// instances followed by its back instances. Effect parameters are set only for types that
        /// got at least one instance.
        /// </summary>
        private void DrawFloorUpdate(GameTime gameTime, int pass)
        {
            // Only pass 0 rebuilds the lists; later passes reuse what pass 0 left in the instance
            // arrays.
            if (pass == 0)
            {
                Matrix v = screen.camera.ViewMatrix();
                Matrix p = screen.camera.ProjectionMatrix();

                // Counts are cleared here, before both strips, so the front and back loops below
                // append to the same lists.
                for (int i = 0; i < floorTypeList.Length; i++)
                {
                    floorTypeList[i].instance.ObjectCount = 0;
                }

                // Vector3.Zero means "cursor not on a drawn floor" to DrawEditUpdate. A cursor
                // whose floor lies exactly at the camera origin therefore reads as unset.
                editModelPos = Vector3.Zero;
                editStartModelPos = Vector3.Zero;
                editEndModelPos = Vector3.Zero;


                // The walk resumes from the floor index, world offset and cumulative size cached
                // in drawFrontArea, instead of from floor 0. Skipped floors are not rescanned each
                // frame.
                Vector3 offset_pos = drawFrontArea.offsetBegin;
                int offset_size = drawFrontArea.sizeBegin;
                bool dispFloor = false;
                // offset_size is the running sum of FloorSize over the floors already passed, in
                // floor units. offset_pos is the matching world position.
                for (int i = drawFrontArea.floorBegin; i < floorList.Count; i++)
                {
                    int n = (int)floorList[i].type;
                    Vector3 sc = screen.camera.scrollPos;
                    FloorCollisionList flc = floorCollision[n];
                    MapModel model = floorTypeList[n];
                    AsLib.AsModel m = floorTypeList[n].model;
                    var mp = floorTypeList[n].modelMeshPartsMaterial;

                    // f_x is the floor's left edge relative to the camera scroll. For example,
                    // with offset_size 10, a FloorSapalateSize of 64 and scroll X 600, f_x is 40.
                    float f_x = offset_size * FloorSapalateSize - sc.X;
                    // The floor is visible if its span [f_x, f_x + width] overlaps
                    // [-FloorDispWidth, FloorDispWidth]. The right edge is tested against the left
                    // bound and the left edge against the right bound.
                    if (f_x + FloorSapalateSize * FloorSize[n] >= -FloorDispWidth && f_x <= FloorDispWidth)
                    {//カメラ範囲内
                        dispFloor = true;
                        // The instance is placed relative to the camera by subtracting the scroll
                        // vector, so the camera itself stays near the origin.
                        model.instance.objectInstances[model.instance.ObjectCount].Position = offset_pos - sc;
                        model.instance.objectInstances[model.instance.ObjectCount].Rotate = Quaternion.Identity;
                        // Scale comes from the floor's own ScaleY at the screen's total time, so
                        // per-floor vertical animation is applied here.
                        model.instance.objectInstances[model.instance.ObjectCount].Scale =
                            floorList[i].ScaleY(screen.screenTimeTotal);
                        // The count is advanced only after all fields of the slot are written, so
                        // the next floor of this type takes the next slot.
                        model.instance.ObjectCount = model.instance.ObjectCount + 1;
                    }
                    else
                    {
                        // No visible floor has been reached yet, so this floor lies left of the
                        // window. The cached start may move up to it.
                        if (dispFloor == false)
                        {
                            //一つ前
                            if (drawFrontArea.ChangeBegin(i))
                            {
                                drawFrontArea.offsetBegin = offset_pos;
                                drawFrontArea.sizeBegin = offset_size;
                            }
                        }
                        else
                        {//最後
                            // The first invisible floor after a visible run marks the end of the
                            // window. Everything to its right is skipped, including cursor checks
                            // for later floors.
                            drawFrontArea.ChangeEnd(i);
                            drawFrontArea.offsetEnd = offset_pos;
                            drawFrontArea.sizeEnd = offset_size;
                            break;
                        }
                    }
                    
                    //カーソル
                    if (screen.editFloorInsertCursor == i)
                    {
                        editModelPos = offset_pos - sc;
                    }
                    if (screen.editFloorEditStartCursor == i)
                    {
                        editStartModelPos = offset_pos - sc;
                    }
                    if (screen.editFloorEditEndCursor == i)
                    {
                        editEndModelPos = offset_pos - sc;
                    }

                    //次
                    offset_pos.X = offset_pos.X + FloorSapalateSize * FloorSize[n];
                    offset_size += FloorSize[n];
                }


                // Back-strip floors are turned 180 degrees about Y, and the walk below lays them
                // out toward negative X, mirroring the front strip.
                Quaternion rotate_bd = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(180));
                // The back strip keeps its own cached start in drawBackArea, independent of the
                // front strip's window.
                Vector3 offset_pos_bd = drawBackArea.offsetBegin;
                offset_size = drawBackArea.sizeBegin;
                dispFloor = false;
                for (int i = drawBackArea.floorBegin; i < floorList.Count; i++)
                {
                    int n = (int)floorList[i].type;
                    Vector3 sc = screen.camera.scrollPos;
                    FloorCollisionList flc = floorCollision[n];
                    MapModel model = floorTypeList[n];
                    AsLib.AsModel m = floorTypeList[n].model;
                    var mp = floorTypeList[n].modelMeshPartsMaterial;

                    // Same overlap test as the front strip, but measured from a camera point
                    // shifted by FloorBackDispFrontX and against FloorBackDispWidth.
                    float f_x = offset_size * FloorSapalateSize - (sc.X + FloorBackDispFrontX);
                    if (f_x + FloorSapalateSize * FloorSize[n] >= -FloorBackDispWidth && f_x <= FloorBackDispWidth)
                    {//カメラ範囲内
                        dispFloor = true;
                        // Unlike the front strip, the scroll is added here. X is shifted by
                        // FloorBackDispFrontX and Z is pinned to FloorBackDispZ, so every back
                        // floor sits on one fixed depth plane.
                        Vector3 pos=offset_pos_bd + sc;
                        pos.X = pos.X + FloorBackDispFrontX;
                        pos.Z = FloorBackDispZ;
                        model.instance.objectInstances[model.instance.ObjectCount].Position = pos;
                        model.instance.objectInstances[model.instance.ObjectCount].Rotate = rotate_bd;
                        model.instance.objectInstances[model.instance.ObjectCount].Scale =
                            floorList[i].ScaleY(screen.screenTimeTotal);
                        model.instance.ObjectCount = model.instance.ObjectCount + 1;
                    }
                    else
                    {
                        // Same window tracking as the front strip, stored in drawBackArea.
                        if (dispFloor == false)
                        {
                            //一つ前
                            if (drawBackArea.ChangeBegin(i))
                            {
                                drawBackArea.offsetBegin = offset_pos_bd;
                                drawBackArea.sizeBegin = offset_size;
                            }
                        }
                        else
                        {//最後 
                            drawBackArea.ChangeEnd(i);
                            drawBackArea.offsetEnd = offset_pos_bd;
                            drawBackArea.sizeEnd = offset_size;
                            break;
                        }
                    }

                    //次
                    offset_pos_bd.X = offset_pos_bd.X - FloorSapalateSize * FloorSize[n];
                    offset_size += FloorSize[n];
                }


                // Shader setup runs after both strips so it can skip types with no instance in
                // either strip.
                for (int i = 0; i < floorTypeList.Length; i++)
                {
                    if (floorTypeList[i].instance.ObjectCount != 0)
                    {
                        for (int j = 0; j < floorTypeList[i].model.model.Meshes.Count; j++)
                        {
                            for (int k = 0; k < floorTypeList[i].model.model.Meshes[j].Effects.Count; k++)
                            {
                                // mesh[j].effect[k] is indexed in parallel with
                                // model.Meshes[j].Effects[k], so both structures must have
                                // matching shapes.
                                floorTypeList[i].mesh[j].effect[k].View.SetValue(v);
                                floorTypeList[i].mesh[j].effect[k].Projection.SetValue(p);
                                floorTypeList[i].mesh[j].effect[k].FocalPlane.SetValue(screen.bloom.FocalPlane);
                                floorTypeList[i].mesh[j].effect[k].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws every floor type in enum order for the given pass. It relies on the instance
        /// counts left by DrawFloorUpdate, including any type whose count is zero.
        /// </summary>
        private void DrawFloorDraw(GameTime gameTime, int pass)
        {
            for (int i = 0; i < floorTypeList.Length; i++)
            {
                DrawFloorInstance((FloorType)i, pass);
            }
        }

        /// <summary>
        /// Sets up the home-area props: two rows of caterpillars that scroll opposite to each
        /// other, cogwheels that turn with camera movement and emit sparks, and one base model per
        /// row.
        /// </summary>
        private void DrawHomeUpdate(GameTime gameTime, int pass)
        {
            if (pass == 0)
            {
                // Camera X movement is turned into rotation as move / RotSpeedState × 360 degrees,
                // one full turn per RotSpeedState units of scroll. RotSpeedMin is the angle step
                // that produces one spark.
                float RotSpeedState = 188.49556f;
                float RotSpeedMin = MathHelper.ToRadians(2f);

                Matrix v = screen.camera.ViewMatrix();
                Matrix p = screen.camera.ProjectionMatrix();

                // The caterpillar list is rebuilt each frame with one instance per
                // floorCaterpillarX entry.
                floorCaterpillar.instance.ObjectCount = 0;
                {
                    for (int i = 0; i < floorCaterpillar.model.model.Meshes.Count; i++)
                    {
                        for (int j = 0; j < floorCaterpillar.model.model.Meshes[i].Effects.Count; j++)
                        {
                            floorCaterpillar.mesh[i].effect[j].View.SetValue(v);
                            floorCaterpillar.mesh[i].effect[j].Projection.SetValue(p);
                            floorCaterpillar.mesh[i].effect[j].FocalPlane.SetValue(screen.bloom.FocalPlane);
                            floorCaterpillar.mesh[i].effect[j].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
                        }
                    }
                }
                for (int i = 0; i < floorCaterpillarX.Length; i++)
                {
                    // Scroll offsets change only while the game is active, so pausing freezes the
                    // caterpillars while they are still drawn.
                    if (screen.IsActiveGame)
                    {
                        switch (i)
                        {
                            case 0:
                                // Row 0 moves against the camera and row 1 with it. Only one ±320
                                // correction is applied per frame. For example, -318 with a camera
                                // move of +5 gives -323, which wraps to -3.
                                floorCaterpillarX[i] -= screen.camera.GetMove().X;
                                if (floorCaterpillarX[i] < -320)
                                {
                                    floorCaterpillarX[i] += 320;
                                }
                                else if (floorCaterpillarX[i] > 320)
                                {
                                    floorCaterpillarX[i] -= 320;
                                }
                                break;

                            case 1:
                                floorCaterpillarX[i] += screen.camera.GetMove().X;
                                if (floorCaterpillarX[i] > 320)
                                {
                                    floorCaterpillarX[i] -= 320;
                                }
                                else if (floorCaterpillarX[i] < -320)
                                {
                                    floorCaterpillarX[i] += 320;
                                }
                                break;
                        }
                    }

                    Vector3 pos = Vector3.Zero;
                    Vector3 posDrill = Vector3.Zero;
                    // Only rows 0 and 1 get a real position. Any further entry in
                    // floorCaterpillarX would stay at the origin.
                    switch (i)
                    {
                        case 0:
                            pos = new Vector3(floorCaterpillarX[i], 0, FloorCaterpillarPosZ[i]);
                            posDrill = new Vector3(floorCaterpillarX[i] + screen.camera.GetMove().X, 0, 0);
                            break;

                        case 1:
                            pos = new Vector3(floorCaterpillarX[i], 0, FloorCaterpillarPosZ[i]);
                            posDrill = new Vector3(floorCaterpillarX[i] - screen.camera.GetMove().X, 0, 0);
                            break;

                    }
                    floorCaterpillar.instance.objectInstances[floorCaterpillar.instance.ObjectCount].Position = pos;
                    floorCaterpillar.instance.objectInstances[floorCaterpillar.instance.ObjectCount].Rotate = Quaternion.Identity;
                    floorCaterpillar.instance.objectInstances[floorCaterpillar.instance.ObjectCount].Scale = 1;
                    floorCaterpillar.instance.ObjectCount = floorCaterpillar.instance.ObjectCount + 1;
                }


                // The cogwheel list holds FloorHomePosZ.Length × FloorCogwheelPosX.Length
                // instances, one per row and column.
                floorCogwheel.instance.ObjectCount = 0;
                {
                    for (int i = 0; i < floorCogwheel.model.model.Meshes.Count; i++)
                    {
                        for (int j = 0; j < floorCogwheel.model.model.Meshes[i].Effects.Count; j++)
                        {
                            floorCogwheel.mesh[i].effect[j].View.SetValue(v);
                            floorCogwheel.mesh[i].effect[j].Projection.SetValue(p);
                            floorCogwheel.mesh[i].effect[j].FocalPlane.SetValue(screen.bloom.FocalPlane);
                            floorCogwheel.mesh[i].effect[j].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
                        }
                    }
                }
                // rotCount is how many whole RotSpeedMin steps the cogwheels turned since the last
                // spark check. It drives how many sparks each cogwheel may emit this frame.
                int rotCount = 0;
                // The absolute value makes scrolling in either direction accumulate rotation. The
                // accumulator is in radians, like RotSpeedMin.
                HomeCogwheelRotY += Math.Abs(MathHelper.ToRadians(screen.camera.GetMove().X / RotSpeedState * 360f));
                // Whole steps are taken out and the remainder is kept. For example, 5 degrees
                // accumulated with a 2 degree step gives rotCount 2 and leaves 1 degree.
                if (HomeCogwheelRotY > RotSpeedMin)
                {
                    rotCount = (int)(HomeCogwheelRotY / RotSpeedMin);
                    HomeCogwheelRotY -= rotCount * RotSpeedMin;
                }

                for (int i = 0; i < FloorHomePosZ.Length; i++)
                {
                    float rot = 0;
                    // Row 0 turns opposite to row 1. Each row wraps only in the direction it
                    // turns, keeping its angle within one turn of zero.
                    if (pass == 0 && screen.IsActiveGame)
                    {
                        switch (i)
                        {
                            case 0:
                                rot = -MathHelper.ToRadians(screen.camera.GetMove().X / RotSpeedState * 360f);
                                floorCogwheelRotY[i] = floorCogwheelRotY[i] + rot;
                                if (floorCogwheelRotY[i] < -MathHelper.Pi * 2) floorCogwheelRotY[i] += MathHelper.Pi * 2;
                                break;

                            case 1:
                                rot = MathHelper.ToRadians(screen.camera.GetMove().X / RotSpeedState * 360f);
                                floorCogwheelRotY[i] = floorCogwheelRotY[i] + rot;
                                if (floorCogwheelRotY[i] > MathHelper.Pi * 2) floorCogwheelRotY[i] -= MathHelper.Pi * 2;
                                break;
                        }
                    }


                    // Every cogwheel in a row shares that row's angle, so the whole row turns in
                    // step.
                    for (int j = 0; j < FloorCogwheelPosX.Length; j++)
                    {
                        Vector3 pos = new Vector3(FloorCogwheelPosX[j], 0, FloorHomePosZ[i]);
                        //Rot
                        float rotY = floorCogwheelRotY[i] + MathHelper.ToRadians(135f);
                        //pos
                        floorCogwheel.instance.objectInstances[floorCogwheel.instance.ObjectCount].Position = pos;
                        floorCogwheel.instance.objectInstances[floorCogwheel.instance.ObjectCount].Rotate = Quaternion.CreateFromAxisAngle(Vector3.UnitY, rotY);
                        floorCogwheel.instance.objectInstances[floorCogwheel.instance.ObjectCount].Scale = 1;
                        floorCogwheel.instance.ObjectCount = floorCogwheel.instance.ObjectCount + 1;

                        //スパーク
                        if (screen.IsActiveGame && Program.game.random.Next(3) == 0)
                        {
                            for (int k = 0; k < rotCount; k++)
                            {
                                Vector3 mPos = pos;
                                // Next(2) returns 0 or 1, so sparks land 30 units in front of or
                                // behind the cogwheel in Z with equal odds.
                                if (Program.game.random.Next(2) != 1)
                                {
                                    mPos.Z = mPos.Z + 30f;
                                }
                                else
                                {
                                    mPos.Z = mPos.Z - 30f;
                                }

                                screen.sparkParticle.AddParticle(mPos, Vector3.Up);
                            }
                        }
                    }
                }

                // One base model is placed per home row at X 0 and that row's Z.
                floorHome.instance.ObjectCount = 0;
                {
                    for (int i = 0; i < floorHome.model.model.Meshes.Count; i++)
                    {
                        for (int j = 0; j < floorHome.model.model.Meshes[i].Effects.Count; j++)
                        {
                            floorHome.mesh[i].effect[j].View.SetValue(v);
                            floorHome.mesh[i].effect[j].Projection.SetValue(p);
                            floorHome.mesh[i].effect[j].FocalPlane.SetValue(screen.bloom.FocalPlane);
                            floorHome.mesh[i].effect[j].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
                        }
                    }
                }
                for (int i = 0; i < FloorHomePosZ.Length; i++)
                {
                    Vector3 pos = new Vector3(0, 0, FloorHomePosZ[i]);

                    floorHome.instance.objectInstances[floorHome.instance.ObjectCount].Position = pos;
                    floorHome.instance.objectInstances[floorHome.instance.ObjectCount].Rotate = Quaternion.Identity;
                    floorHome.instance.objectInstances[floorHome.instance.ObjectCount].Scale = 1;
                    floorHome.instance.ObjectCount = floorHome.instance.ObjectCount + 1;
                }
            }
        }

        /// <summary>
        /// Draws caterpillars, then cogwheels, then bases, using the instance lists from
        /// DrawHomeUpdate.
        /// </summary>
        private void DrawHomeDraw(GameTime gameTime, int pass)
        {
            DrawInstance(floorCaterpillar, pass);
            DrawInstance(floorCogwheel, pass);
            DrawInstance(floorHome, pass);
        }

        /// <summary>
        /// Builds the edit-mode marker instances. This happens only in Edit run mode and only when
        /// both marker models are loaded.
        /// </summary>
        private void DrawEditUpdate(GameTime gameTime, int pass)
        {
            //エディタ
            if (Program.game.runData.runMode == RunData.RunMode.Edit)
            {
                if (editFloorCursorModel != null && editFloorSelectModel != null)
                {
                    switch (screen.editMode)
                    {
                        // In floor edit mode, the select model marks the chosen range's start and
                        // end floors and the cursor model pulses at the insert position.
                        case GameMain.EditMode.Floor:
                            if (pass == 0)
                            {
                                editFloorCursorModel.instance.ObjectCount = 0;
                                editFloorSelectModel.instance.ObjectCount = 0;
                                Matrix v = screen.camera.ViewMatrix();
                                Matrix p = screen.camera.ProjectionMatrix();

                                for (int i = 0; i < editFloorCursorModel.model.model.Meshes.Count; i++)
                                {
                                    for (int j = 0; j < editFloorCursorModel.model.model.Meshes[i].Effects.Count; j++)
                                    {
                                        editFloorCursorModel.mesh[i].effect[j].View.SetValue(v);
                                        editFloorCursorModel.mesh[i].effect[j].Projection.SetValue(p);
                                        editFloorCursorModel.mesh[i].effect[j].FocalPlane.SetValue(screen.bloom.FocalPlane);
                                        editFloorCursorModel.mesh[i].effect[j].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
                                    }
                                }
                                for (int i = 0; i < editFloorSelectModel.model.model.Meshes.Count; i++)
                                {
                                    for (int j = 0; j < editFloorSelectModel.model.model.Meshes[i].Effects.Count; j++)
                                    {
                                        editFloorSelectModel.mesh[i].effect[j].View.SetValue(v);
                                        editFloorSelectModel.mesh[i].effect[j].Projection.SetValue(p);
                                        editFloorSelectModel.mesh[i].effect[j].FocalPlane.SetValue(screen.bloom.FocalPlane);
                                        editFloorSelectModel.mesh[i].effect[j].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
                                    }
                                }


                                // A marker is added only when DrawFloorUpdate found its floor this
                                // frame, since zero stands for "not found".
                                if (editStartModelPos != Vector3.Zero)
                                {
                                    editFloorSelectModel.instance.objectInstances[editFloorSelectModel.instance.ObjectCount].Position = editStartModelPos;
                                    editFloorSelectModel.instance.objectInstances[editFloorSelectModel.instance.ObjectCount].Rotate = Quaternion.Identity;
                                    editFloorSelectModel.instance.objectInstances[editFloorSelectModel.instance.ObjectCount].Scale = 1f;
                                    editFloorSelectModel.instance.ObjectCount = editFloorSelectModel.instance.ObjectCount + 1;
                                }
                                if (editEndModelPos != Vector3.Zero)
                                {
                                    editFloorSelectModel.instance.objectInstances[editFloorSelectModel.instance.ObjectCount].Position = editEndModelPos;
                                    editFloorSelectModel.instance.objectInstances[editFloorSelectModel.instance.ObjectCount].Rotate = Quaternion.Identity;
                                    // Scale -1 mirrors the same select model, so the end marker
                                    // faces the start marker.
                                    editFloorSelectModel.instance.objectInstances[editFloorSelectModel.instance.ObjectCount].Scale = -1f;
                                    editFloorSelectModel.instance.ObjectCount = editFloorSelectModel.instance.ObjectCount + 1;
                                }

                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Position = editModelPos;
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Rotate = Quaternion.Identity;

                                // The pulse phase moves 0.15 radians per update while active. The
                                // pulse is mapped from [-1, 1] into [0, 1], so the scale ranges
                                // from 0.7 to 0.7 + FloorBulgeSpeedMin. At phase 0 the pulse is
                                // 0.5.
                                if (screen.IsActiveGame) editFloorCursorModelTime += 0.15f;
                                float pulse = (float)Math.Sin(editFloorCursorModelTime) + 1f;
                                pulse /= 2f;
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Scale = 0.7f + FloorBulgeSpeedMin * pulse;
                                editFloorCursorModel.instance.ObjectCount = editFloorCursorModel.instance.ObjectCount + 1;
                            }
                            break;

                        // In every other edit mode, two cursor instances bracket the single floor
                        // at editFloorIndex.
                        default:
                            if (pass == 0)
                            {
                                editFloorCursorModel.instance.ObjectCount = 0;
                                editFloorSelectModel.instance.ObjectCount = 0;

                                Matrix v = screen.camera.ViewMatrix();
                                Matrix p = screen.camera.ProjectionMatrix();

                                for (int i = 0; i < editFloorCursorModel.model.model.Meshes.Count; i++)
                                {
                                    for (int j = 0; j < editFloorCursorModel.model.model.Meshes[i].Effects.Count; j++)
                                    {
                                        editFloorCursorModel.mesh[i].effect[j].View.SetValue(v);
                                        editFloorCursorModel.mesh[i].effect[j].Projection.SetValue(p);
                                        editFloorCursorModel.mesh[i].effect[j].FocalPlane.SetValue(screen.bloom.FocalPlane);
                                        editFloorCursorModel.mesh[i].effect[j].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
                                    }
                                }

                                Vector3 cursorModel_start = editModelPos;
                                // X is recomputed from the floor's world position minus scroll, so
                                // this cursor does not depend on the floor being in view. Y and Z
                                // still come from editModelPos.
                                cursorModel_start.X = GetFloorPositionX(screen.editFloorIndex) - screen.camera.scrollPos.X;
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Position = cursorModel_start;
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Rotate = Quaternion.Identity;
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Scale = 1f;
                                editFloorCursorModel.instance.ObjectCount = editFloorCursorModel.instance.ObjectCount + 1;

                                // The local FloorType shadows the enum type's name inside this
                                // block and holds the floor's type as an index into FloorSize.
                                int FloorType = (int)floorList[screen.editFloorIndex].type;
                                // The second cursor sits at the floor's right edge and is mirrored
                                // with scale -1, bracketing the floor's full width.
                                cursorModel_start.X = cursorModel_start.X + FloorSapalateSize * FloorSize[FloorType];
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Position = cursorModel_start;
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Rotate = Quaternion.Identity;
                                editFloorCursorModel.instance.objectInstances[editFloorCursorModel.instance.ObjectCount].Scale = -1f;
                                editFloorCursorModel.instance.ObjectCount = editFloorCursorModel.instance.ObjectCount + 1;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the edit markers additively with depth testing off, so they show through the
        /// floors. The device is then restored to opaque blending and default depth, which later
        /// draws in the frame rely on.
        /// </summary>
        private void DrawEditDraw(GameTime gameTime, int pass)
        {
            if (Program.game.runData.runMode == RunData.RunMode.Edit && pass == 0)
            {
                Program.game.graphics.GraphicsDevice.BlendState = BlendState.Additive;
                Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                // The select markers are drawn before the cursor, so the cursor's additive light
                // lands on top.
                if (editFloorSelectModel != null) DrawInstance(editFloorSelectModel, pass);
                if (editFloorCursorModel != null) DrawInstance(editFloorCursorModel, pass);
                Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        private void DrawGrass(GameTime gameTime, int pass)
        {

        }


        /// <summary>
        /// Draws the result-screen background and the per-character floor meshes directly, with the
        /// NormalMapping technique, on every pass it is called for.
        /// </summary>
        private void DrawResult(GameTime gameTime, int pass)
        {
            Matrix v = screen.camera.ViewMatrix();
            Matrix p = screen.camera.ProjectionMatrix();
            // The combined view-projection is computed once and shared by both models' effects.
            Matrix vp = v * p;

            Matrix world = resultBg.WorldMatrix();

            foreach (ModelMesh mesh in resultBg.model.Meshes)
            {
                // The bone's absolute transform is applied before the model's world matrix, so
                // each mesh keeps its place within the model.
                Matrix localWorld = resultBg.absoluteBoneTransforms[mesh.ParentBone.Index] * world;

                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                    effect.Parameters["World"].SetValue(localWorld);
                    effect.Parameters["View"].SetValue(v);
                    effect.Parameters["ViewProjection"].SetValue(vp);
                    effect.Parameters["LightDirection"].SetValue(screen.directionalLightVector);
                }

                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    resultBg.DrawMeshPart(meshPart);
                }
            }


            Matrix absoluteBoneTransformsWorldBg = resultFloor.WorldMatrix();

            for (int i = 0; i < resultFloor.model.Meshes.Count; i++)
            {
                // Mesh i of resultFloor follows character i. It is lifted by that character's Y
                // minus ResultBgDispY, so screen.character needs at least as many entries as the
                // model has meshes.
                Matrix bt = Matrix.CreateTranslation(0, (screen.character[i].pos.Y) - ResultBgDispY, 0);

                // The translation is multiplied last, so the lift is applied in world space after
                // the model's own placement.
                Matrix localWorld = resultFloor.absoluteBoneTransforms[resultFloor.model.Meshes[i].ParentBone.Index] *
                    absoluteBoneTransformsWorldBg * bt;

                foreach (Effect effect in resultFloor.model.Meshes[i].Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                    effect.Parameters["World"].SetValue(localWorld);
                    effect.Parameters["View"].SetValue(v);
                    effect.Parameters["ViewProjection"].SetValue(vp);
                    effect.Parameters["LightDirection"].SetValue(screen.directionalLightVector);
                }

                foreach (ModelMeshPart meshPart in resultFloor.model.Meshes[i].MeshParts)
                {
                    resultFloor.DrawMeshPart(meshPart);
                }
            }
        }
    }
}
