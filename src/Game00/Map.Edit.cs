/*
 * Draws floor models and other map models with hardware instancing, edits the course's floor list
 * for the editor, and builds and frees the editor's preview resources. Each edit changes
 * floorList, rebuilds the derived per-floor data through FloorListDataRefresh (which also
 * recomputes floorListEnd and floorListTotalSize), and then calls the camera's edit scroll update.
 * Drawing reads each model's instance buffer and keeps the last scroll UV offset in
 * UVOffsetSetParam, so it can be reset only when needed. CreateCourseEditDate runs once until
 * ReleaseCourseEditDate clears courseEditData.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AsLib;
using Main;

namespace Main.Game00
{
	public partial class Map
    {
        /// <summary>
        /// Draws every instance of one floor type, one draw call per mesh part. On pass 0 it also
        /// sets the scrolling UV offset that the part's material asks for. The method returns early
        /// when the type has no model, no instance data or zero instances.
        /// </summary>
        void DrawFloorInstance( FloorType type,int pass )
        {
            MapModel model = floorTypeList[(int)type];

            if (model == null || model.instance == null || model.instance.ObjectCount == 0)
            {
                return;
            }
            MapModel mapModel = floorTypeList[(int)type];
            List<MaterialType[]> materialType = floorTypeList[(int)type].modelMeshPartsMaterial;		// モデルメッシュ単位にマテリアルタイプがセットされている

            // SetData uploads the instance data and returns the element offset. Binding 1 below
            // starts reading the instance stream at that offset.
            int start = model.instance.SetData();

            for (int m = 0; m < model.model.model.Meshes.Count; m++)
            {
                ModelMesh mesh = model.model.model.Meshes[m];
                for (int part = 0; part < mesh.MeshParts.Count; part++)
                {
                    ModelMeshPart meshParts = mesh.MeshParts[part];
                    if (pass == 0)
                    {
                        // Material types are indexed by mesh and then by part, in the same order
                        // as the model's Meshes and MeshParts.
                        switch (materialType[m][part])
                        {
                        case MaterialType.Mat_ScroolUp:	// スクロール水平
                            for (int i = 0; i < mesh.Effects.Count; i++)
                            {
                                if (meshParts.Effect == mesh.Effects[i])
                                {
                                    mapModel.mesh[m].effect[i].UVOffset.SetValue(MaterialTypeMat_50_Scrool_UVOffset);
                                    // The offset just set is recorded, so the next non-scrolling
                                    // part knows it must clear it back to zero.
                                    UVOffsetSetParam = MaterialTypeMat_50_Scrool_UVOffset;
                                    break;
                                }
                            }
                            break;
                        case MaterialType.Mat_ScroolDown:	// スクロール垂直
                            for (int i = 0; i < mesh.Effects.Count; i++)
                            {
                                if (meshParts.Effect == mesh.Effects[i])
                                {
                                    mapModel.mesh[m].effect[i].UVOffset.SetValue(MaterialTypeMat_51_Scrool_UVOffset);
                                    UVOffsetSetParam = MaterialTypeMat_51_Scrool_UVOffset;
                                    break;
                                }
                            }
                            break;
                        default:
                            for (int i = 0; i < mesh.Effects.Count; i++)
                            {
                                if (meshParts.Effect == mesh.Effects[i])
                                {
                                    // The SetValue call is skipped when the last offset set was
                                    // already zero. Only parts that follow a scrolling part pay
                                    // for the reset.
                                    if (UVOffsetSetParam != Vector2.Zero)
                                    {
                                        mapModel.mesh[m].effect[i].UVOffset.SetValue(Vector2.Zero);
                                        UVOffsetSetParam = Vector2.Zero;
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    }
                    else
                    {
                        // Passes other than 0 never scroll, so any offset left from pass 0 is
                        // cleared here.
                        for (int i = 0; i < mesh.Effects.Count; i++)
                        {
                            if (meshParts.Effect == mesh.Effects[i])
                            {
                                if (UVOffsetSetParam != Vector2.Zero)
                                {
                                    mapModel.mesh[m].effect[i].UVOffset.SetValue(Vector2.Zero);
                                    UVOffsetSetParam = Vector2.Zero;
                                    break;
                                }
                            }
                        }
                    }

                    Program.game.GraphicsDevice.SetVertexBuffer(meshParts.VertexBuffer);
                    Program.game.GraphicsDevice.Indices = meshParts.IndexBuffer;
                    // Stream 0 holds the part's own vertices, starting at the part's VertexOffset,
                    // so the draw below uses base vertex 0.
                    model.instance.vbBindings[0] = new VertexBufferBinding(meshParts.VertexBuffer, meshParts.VertexOffset);
                    // Stream 1 is the per-instance data, with an instance frequency of 1: one
                    // element is consumed for each instance drawn.
                    model.instance.vbBindings[1] = new VertexBufferBinding(model.instance.instanceVB.VertexBuffer, start, 1);	// step 1
                    Program.game.GraphicsDevice.SetVertexBuffers(model.instance.vbBindings);
                    // The pass is applied after the UV offset is set, because effect parameter
                    // changes take effect on Apply.
                    meshParts.Effect.CurrentTechnique.Passes[pass].Apply();
                    // A single call draws ObjectCount copies of this part.
                    Program.game.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshParts.NumVertices, meshParts.StartIndex, meshParts.PrimitiveCount, model.instance.ObjectCount);
                }
            }
        }
        /// <summary>
        /// Works like DrawFloorInstance, but for any MapModel and without changing any UV offset.
        /// The method returns early when there are no instances.
        /// </summary>
        void DrawInstance(MapModel model, int pass)
        {
            if (model == null || model.instance == null || model.instance.ObjectCount == 0)
            {
                return;
            }

            int start = model.instance.SetData();
            for (int m = 0; m < model.model.model.Meshes.Count; m++)
            {
                ModelMesh mesh = model.model.model.Meshes[m];
                for (int part = 0; part < mesh.MeshParts.Count; part++)
                {
                    ModelMeshPart meshParts = mesh.MeshParts[part];
                    Program.game.GraphicsDevice.SetVertexBuffer(meshParts.VertexBuffer);
                    Program.game.GraphicsDevice.Indices = meshParts.IndexBuffer;
                    model.instance.vbBindings[0] = new VertexBufferBinding(meshParts.VertexBuffer, meshParts.VertexOffset);
                    model.instance.vbBindings[1] = new VertexBufferBinding(model.instance.instanceVB.VertexBuffer, start, 1);	// step 1
                    Program.game.GraphicsDevice.SetVertexBuffers(model.instance.vbBindings);
                    meshParts.Effect.CurrentTechnique.Passes[pass].Apply();
                    Program.game.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshParts.NumVertices, meshParts.StartIndex, meshParts.PrimitiveCount, model.instance.ObjectCount);
                }
            }
        }

        // 床リストへの挿入
        public bool InsertFloorList( int index,FloorType type,bool cameraAdd )
        {
            // Keeps a margin of 2 below capacity. For example, with FloorCapacityMax 100, a
            // current total of 95 and a floor of size 3, the sum is 100, which reaches the limit,
            // so the insert is refused.
            if ((floorListTotalSize + FloorSize[(int)type] + 2) >= FloorCapacityMax)
            {
                return false;
            }
            // The index must lie after the floorListBegin marker and at most at floorListEnd.
            // Inserting at floorListEnd puts the floor just before the end marker.
            if ((index <= floorListBegin) || (index > floorListEnd))
            {
                return false;
            }
            floorList.Insert(index, new Floor(type));
            // After the refresh, floorListEnd has moved one step to the right and the total size
            // includes the new floor.
            FloorListDataRefresh();

            if (cameraAdd == true )
            {
                // Shifting the scroll by the new floor's width keeps the view on the same floors
                // when the insert happens to the left of them.
                screen.camera.scrollPos.X += FloorSapalateSize * FloorSize[(int)type];
            }
            screen.camera.EditCameraScrollUpdate();

            return true;
        }
        /// <summary>
        /// Inserts several floors at one position, in list order, and stops at the first floor that
        /// would go over capacity. It returns true even when nothing was inserted.
        /// </summary>
        public bool InsertFloorList(int index, List<EditCourseData.Floor> typeList,bool cameraAdd)
        {
            List<Floor> inList = new List<Floor>(typeList.Count);

            foreach (EditCourseData.Floor item in typeList)
            {
                // There is no margin of 2 here. floorListTotalSize is raised inside the loop, so
                // each check counts the floors accepted before it. The index bounds do not change
                // inside the loop, so a bad index rejects every floor.
                if ((floorListTotalSize + FloorSize[item.floorType] >= FloorCapacityMax) ||
                    (index <= floorListBegin) || (index > floorListEnd))
                {
                    break;
                }
                inList.Add(new Floor((FloorType)item.floorType,item.editScaleY,item.editBulgeSpeed));
                floorListTotalSize += FloorSize[item.floorType];
                if (cameraAdd == true)
                {
                    screen.camera.scrollPos.X += FloorSapalateSize * FloorSize[item.floorType];
                }
            }

            // All accepted floors go in with one InsertRange, which keeps their order. The refresh
            // then recomputes the total that was raised by hand above.
            floorList.InsertRange(index,inList);
            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();

            return true;
        }

        // 床リストへの置換
        public bool ReplaseFloorList(int index, FloorType type )
        {
            // Both bounds are exclusive, so neither the begin marker nor the end marker can be
            // replaced.
            if ((index <= floorListBegin) || (index >= floorListEnd))
            {
                return false;
            }
            floorList[index] = new Floor(type);
            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();

            return true;
        }

        // 床リストからの削除
        public bool RemoveFloorList(int index)
        {
            // Both markers are protected as in ReplaseFloorList, so only floors strictly between
            // them can be removed.
            if ((index <= floorListBegin) || (index >= floorListEnd))
            {
                return false;
            }
            floorList.RemoveAt(index);
            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();

            return true;
        }

        // 床リストからの削除 カウント付き
        public bool RemoveFloorList(int index,int count)
        {
            // Removes up to count floors starting at index. A count of zero or less removes
            // nothing but still refreshes and returns true.
            if ((index <= floorListBegin) || (index >= floorListEnd))
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if ((index <= floorListBegin) || (index >= floorListEnd))
                {
                    break;
                }
                // Removing at the same index each time takes the next floor, because the later
                // floors shift down.
                floorList.RemoveAt(index);
                // The end marker shifts left after each removal. Lowering floorListEnd by hand
                // lets the loop check stop at the marker. For example, with end 5, index 3 and
                // count 5, only two floors are removed before 3 >= 3 stops the loop.
                floorListEnd--;
            }
            FloorListDataRefresh();
            screen.camera.EditCameraScrollUpdate();

            return true;
        }

        // 指定した床の開始Ｘ位置
        public float GetFloorPositionX(int index)
        {
            // Adds the sizes of all floors before index and scales the sum by FloorSapalateSize.
            // For example, preceding sizes 2 and 1 give 3 × FloorSapalateSize, and index 0 gives
            // 0.
            float wide = 0;

            for( int i = 0; i < index; i++ )
            {
                wide += FloorSize[(int)floorList[i].type];
            }

            return Map.FloorSapalateSize * wide;
        }
        // 指定した床の中心Ｘ位置
        public float GetFloorCenterX(int index)
        {
            // Works like GetFloorPositionX plus half the floor's own size. For example, preceding
            // sizes 2 and 1 with an own size of 3 give 4.5 × FloorSapalateSize. The index must
            // point to an existing floor.
            float wide = 0;

            for( int i = 0; i < index; i++ )
            {
                wide += FloorSize[(int)floorList[i].type];
            }
            wide += FloorSize[(int)floorList[index].type] / 2f; 
            return Map.FloorSapalateSize * wide;
        }


        // 床リストのデータを更新する
        public void FloorListDataRefresh()
        {
            // Rebuilds all data that is derived from the floor list. Every edit method calls it
            // after changing the list.
            drawFrontArea.Reset();
            drawBackArea.Reset();

            // The last Floor92_00 at or after floorListBegin becomes the end marker. If there is
            // none, floorListEnd keeps its previous value.
            for (int i = floorList.Count - 1; i >= floorListBegin; i--)
            {
                if (floorList[i].type == Map.FloorType.Floor92_00 )
                {
                    floorListEnd = i;
                    break;
                }
            }
            floorListTotalSize = 0;
            // The total counts only the floors strictly between the two markers, so the markers
            // themselves never use up capacity.
            for (int i = floorListBegin + 1; i < floorListEnd ; i++)
            {
                floorListTotalSize += Map.FloorSize[(int)floorList[i].type];
            }

            for (int i = 0; i < floorList.Count; i++)
            {
                // Per-floor runtime state is cleared, so every floor starts again from its base
                // state after an edit.
                floorList[i].count = 0;
                floorList[i].objectTypeOffsetMatrix = null;
                floorList[i].objectTypeOffsetMatrixPrev = null;

                FloorCollisionList cList = floorCollision[(int)floorList[i].type];

                for (int m = 0; m < floorTypeList[(int)floorList[i].type].mesh.Length; m++)
                {
                    ObjectType type = floorTypeList[(int)floorList[i].type].mesh[m].objectType;
                    switch (type)
                    {
                    case ObjectType.RotateRightFloor:
                    case ObjectType.RotateLeftFloor:
                    case ObjectType.RoundTripRightFloor:
                    case ObjectType.RoundTripLeftFloor:
                    case ObjectType.RoundTripUpFloor:
                    case ObjectType.RoundTripDownFloor:
                    case ObjectType.InfinityRightFloor:
                    case ObjectType.InfinityLeftFloor:
                        // The offset matrix arrays are created only for floors whose model has a
                        // moving mesh. Other floors keep null arrays.
                        if (floorList[i].objectTypeOffsetMatrix == null)
                        {
                            // The arrays are indexed by ObjectType. A nullable entry with HasValue
                            // false means the floor has no mesh of that type.
                            floorList[i].objectTypeOffsetMatrix = new Matrix?[(int)ObjectType.MAX];
                        }
                        if (floorList[i].objectTypeOffsetMatrixPrev == null)
                        {
                            floorList[i].objectTypeOffsetMatrixPrev = new Matrix?[(int)ObjectType.MAX];
                        }

                        if (floorList[i].objectTypeOffsetMatrix[(int)type].HasValue == false)
                        {
                            // Each moving type starts at Identity, so it has no offset, and the
                            // current and previous arrays agree.
                            floorList[i].objectTypeOffsetMatrix[(int)type] = Matrix.Identity; ;
                        }
                        if (floorList[i].objectTypeOffsetMatrixPrev[(int)type].HasValue == false)
                        {
                            floorList[i].objectTypeOffsetMatrixPrev[(int)type] = Matrix.Identity;
                        }
                        break;
                    }
                }

                MapModel mapModel = floorTypeList[(int)floorList[i].type];
                FloorCollisionList floorCollisionList = floorCollision[(int)floorList[i].type];
                // Each floor gets one block for each collision block of its type, and each block's
                // index is set to its position.
                floorList[i].block = new Floor.Block[floorCollisionList.block.Count()];

                for (int m = 0; m < floorList[i].block.Length; m++)
                {
                    floorList[i].block[m] = new Floor.Block();
                    floorList[i].block[m].index = m;

                    // The block index is also used as the mesh index, so a floor type's mesh array
                    // must be at least as long as its collision block list. A moveEx is created
                    // only for meshes that have effectData.
                    if (mapModel.mesh[m].effectData != null)
                    {
                        floorList[i].block[m].moveEx = new Floor.Block.MoveEx();
                    }
                }
            }
        }


        // エディット用の再コース作成用のデータ作成
        public void CreateCourseEditDate()
        {
            // Returns at once while the data exists. A second call makes nothing until
            // ReleaseCourseEditDate runs.
            if (courseEditData != null)
            { 
                return;
            }

            AsCamera camera = new AsCamera();

            courseEditData = new CourseEditData[(int)FloorEditMax];
            for (int i = 0; i < (int)FloorEditMax; i++)
            {
                courseEditData[i] = new CourseEditData();

                // Each floor type gets a 128×128 render target for its preview image.
                courseEditData[i].floorRenderTexture = new RenderTarget2D(Program.game.GraphicsDevice, 128, 128, false, SurfaceFormat.Color, DepthFormat.Depth24, Program.game.presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);	// スクロール制御用
                // The loaded effect is cloned, so each preview has its own parameter values. Only
                // the clone is disposed on release, while ContentManager keeps the shared loaded
                // instance.
                courseEditData[i].normalMapEffect = Program.game.Content.Load<Effect>("Shader/NormalMapping").Clone();

                Program.game.GraphicsDevice.SetRenderTarget(courseEditData[i].floorRenderTexture);

                // The target is cleared to black at half alpha before the floor is drawn.
                Program.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0.5f));
                Program.game.GraphicsDevice.BlendState = BlendState.Opaque;
                Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                // Wrap sampling is set and textures are unbound on all 16 slots before drawing.
                for (int s = 0; s < 16; s++)
                {
                    Program.game.GraphicsDevice.SamplerStates[s] = SamplerState.LinearWrap;
                    Program.game.GraphicsDevice.Textures[s] = null;
                }
                BoundingSphere bSphere = floorTypeList[i].model.BoundingSphere;

                camera.aspectRatio = (float)courseEditData[i].floorRenderTexture.Width / courseEditData[i].floorRenderTexture.Height;
                // The camera sits 5 radii from the bounding sphere's center along (0,1,1), looking
                // down at the center. The narrow 0.2 radian field of view frames the floor
                // tightly.
                camera.position = (bSphere.Center + (new Vector3(0, 1, 1) * (bSphere.Radius * 5)) );
                camera.target = (bSphere.Center);
                camera.fieldOfView = 0.2f;
                courseEditData[i].normalMapEffect.CurrentTechnique = courseEditData[i].normalMapEffect.Techniques["InstanceQuaternion_NormalMapping"];
                courseEditData[i].normalMapEffect.Parameters["View"].SetValue(camera.ViewMatrix());
                courseEditData[i].normalMapEffect.Parameters["ViewProjection"].SetValue(camera.ViewProjectionMatrix());
                courseEditData[i].normalMapEffect.Parameters["AmbientColor"].SetValue(Color.Black.ToVector4());
                courseEditData[i].normalMapEffect.Parameters["LightDirection"].SetValue(Vector3.Down);
                courseEditData[i].normalMapEffect.Parameters["DiffuseColor"].SetValue(Color.White.ToVector4());

                MapModel model = floorTypeList[i];
                AsModel asModel = floorTypeList[i].model;
                // The model's instance data is replaced by one instance at the origin. Whatever
                // instances the floor type held before are lost, so they must be rebuilt before
                // normal drawing.
                model.instance.ObjectCount = 0;
                model.instance.objectInstances[model.instance.ObjectCount].Position = Vector3.Zero;
                model.instance.objectInstances[model.instance.ObjectCount].Rotate = Quaternion.Identity;
                model.instance.objectInstances[model.instance.ObjectCount].Scale = 1.0f;
                model.instance.ObjectCount++;

                int start = model.instance.SetData();
                foreach (ModelMesh mesh in asModel.model.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        GraphicsDevice device = part.Effect.GraphicsDevice;
                        // The cloned effect takes its texture and normal map from the part's own
                        // effect, so the preview matches the floor's materials.
                        courseEditData[i].normalMapEffect.Parameters["Texture"].SetValue(part.Effect.Parameters["Texture"].GetValueTexture2D());
                        courseEditData[i].normalMapEffect.Parameters["NormalMap"].SetValue(part.Effect.Parameters["NormalMap"].GetValueTexture2D());
                        device.Indices = part.IndexBuffer;
                        model.instance.vbBindings[0] = new VertexBufferBinding(part.VertexBuffer, part.VertexOffset);
                        model.instance.vbBindings[1] = new VertexBufferBinding(model.instance.instanceVB.VertexBuffer, start, 1);	// step 1
                        Program.game.GraphicsDevice.SetVertexBuffers(model.instance.vbBindings);
                        // Every pass of the normal-mapping technique is drawn for each part.
                        foreach (EffectPass pass in courseEditData[i].normalMapEffect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            Program.game.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount, model.instance.ObjectCount);
                        }
                    }
                }
            }
            // Drawing goes back to the back buffer once all previews are rendered.
            Program.game.GraphicsDevice.SetRenderTarget(null);


            // エディット用カーソルを作成
            editFloorCursorModel = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game00/FloorEditCursor")), null);
            // Both the cursor model and the select model get instance data with capacity argument
            // 4. Every effect on them is switched to the instanced alpha technique.
            editFloorCursorModel.CreateInstanceData(4);
            for (int i = 0; i < editFloorCursorModel.model.model.Meshes.Count; i++)
            {
                foreach (Effect effect in editFloorCursorModel.model.model.Meshes[i].Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["InstanceQuaternion_AlphaModel"];
                }
            }

            editFloorSelectModel = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game00/FloorEditSelect")), null);
            editFloorSelectModel.CreateInstanceData(4);
            for (int i = 0; i < editFloorSelectModel.model.model.Meshes.Count; i++)
            {
                foreach (Effect effect in editFloorSelectModel.model.model.Meshes[i].Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["InstanceQuaternion_AlphaModel"];
                }
            }
            // The cursor's animation time restarts each time the data is created.
            editFloorCursorModelTime = 0;
        }

        // エディット用の再コース作成用のデータリリース
        public void ReleaseCourseEditDate()
        {
            // Does nothing if the data was never created or has already been released.
            if (courseEditData == null)
            {
                return;
            }
            for (int i = 0; i < (int)FloorEditMax; i++)
            {
                // Only the render targets and the cloned effects are disposed. The cloned effects
                // can be disposed without touching the shared loaded effect.
                courseEditData[i].floorRenderTexture.Dispose();
                courseEditData[i].normalMapEffect.Dispose();
            }
            // Setting the array to null lets a later CreateCourseEditDate build everything again.
            courseEditData = null;
        }
    }
}
