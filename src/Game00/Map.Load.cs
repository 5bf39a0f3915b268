using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
        using Microsoft.Xna.Framework.Content;
using System.Linq;
using Microsoft.Xna.Framework.Storage;
using AsLib;
using System.Threading;


// -------------------------------------------
// Game00
// -------------------------------------------

namespace Main.Game00 {
    /* マップ */
    /// <summary>
    /// マップ
    /// </summary>
    public partial class Map {
        /// --------------------------------------------------
        /// <summary>
        /// 読込
        /// </summary>
        /// <param name="loadStaticContent"></param>
        public static void LoadStaticDataThread( ContentManager loadStaticContent ) {
            // Cancellation is checked between stages and between floor types. A stage already in
            // progress always runs to the end.
            if ( GameMain.exitLoadThread ) return;

            // 地面：ホーム
            Map.floorHome                         = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorHome" ) ) );
            Map.floorHome.CreateInstanceData( 2 );
            foreach ( var mesh in Map.floorHome.model.model.Meshes ) {
                foreach( var effect in mesh.Effects ) {
                    effect.CurrentTechnique = effect.Techniques[ "InstanceQuaternion_ScaleY" ];
                }
            }

            // 地面：歯車床
            Map.floorCogwheel                         = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorCogwheel" ) ) );
            // Two instances are allocated per cogwheel position.
            Map.floorCogwheel.CreateInstanceData( FloorCogwheelPosX.Length * 2 );
            foreach ( var mesh in Map.floorCogwheel.model.model.Meshes ) {
                foreach( var effect in mesh.Effects ) {
                    effect.CurrentTechnique = effect.Techniques[ "InstanceQuaternion_ScaleY" ];
                }
            }
            Map.floorCogwheelRotY = new float[ FloorHomePosZ.Length ];

            // 地面：キャタピラ床
            Map.floorCaterpillar                         = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorCaterpillar" ) ) );
            Map.floorCaterpillar.CreateInstanceData( FloorCaterpillarPosZ.Length * 2 );
            foreach ( var mesh in Map.floorCaterpillar.model.model.Meshes ) {
                foreach( var effect in mesh.Effects ) {
                    effect.CurrentTechnique = effect.Techniques[ "InstanceQuaternion_ScaleY" ];
                }
            }
            Map.floorCaterpillarX = new float[ FloorCaterpillarPosZ.Length ];

            // リザルト背景の読込
            if ( GameMain.exitLoadThread ) return;
            // This second check is redundant but has no effect.
            if ( GameMain.exitLoadThread ) return;
            Map.resultBg = new AsModel( loadStaticContent.Load<Model>( @"Game00/ResultBg" ) );
            Map.resultBg.pos.Y = Map.ResultBgDispY;
            // リザルト床の読込
            Map.resultFloor = new AsModel( loadStaticContent.Load<Model>( @"Game00/ResultFloor" ) );
            Map.resultFloor.pos.Y = Map.ResultBgDispY;

            // 地面：マテリアルパーツ
            if ( GameMain.exitLoadThread ) return;
            Map.floorMaterial = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorMaterial" ) ) );

            // 地面：種類
            Map.floorTypeList = new MapModel[ ( int )FloorType.MAX ];
            for ( int i = 0; i < Map.floorTypeList.Length; i++ ) {
                // The asset name comes from each FloorType enum name, so every value below MAX
                // needs a matching content file.
                string assetNameString = string.Format( @"Game00/{0}", ( FloorType )i );
                var model             = new MapModel( new AsModel( loadStaticContent.Load<Model>( assetNameString ) ), Map.floorMaterial );
                model.CreateInstanceData( 128 );

                foreach ( var mesh in model.model.model.Meshes ) {
                    foreach( var effect in mesh.Effects ) {
                        effect.CurrentTechnique = effect.Techniques[ "InstanceQuaternion_ScaleY" ];
                    }
                }

                Map.floorTypeList[ i ]             = model;
            }

            // 地面：当たり判定
            if ( GameMain.exitLoadThread ) return;
            Map.floorCollision = new Map.FloorCollisionList[ Map.floorTypeList.Length ];
            for ( int k = 0; k < Map.floorTypeList.Length; k++ ) {
                if ( GameMain.exitLoadThread ) return;

                var model    = Map.floorTypeList[ k ];
                var collision = new Map.FloorCollisionList();

                model.modelMeshPartsMaterial = new List<MaterialType[]>( model.model.model.Meshes.Count );
                // 作成
                var model00 = model.model;
                int vertex = 0;
                int primitive = 0;
                // The first pass only counts vertices and indices of parts whose Tag contains
                // MaterialString, so pos and plane can be allocated once. The second pass must
                // skip exactly the same parts, or the running offsets will drift.
                for ( int l = 0; l < model00.model.Meshes.Count; l++ ) {
                    var mesh_1 = model00.model.Meshes[ l ];
                    for ( int m = 0; m < mesh_1.MeshParts.Count; m++ ) {
                        var part = mesh_1.MeshParts[ m ];
                        var name = ( string )part.Tag;
                        int matIndex = name.IndexOf( MaterialString );
                        if ( matIndex < 0 ) continue;
                        vertex    += part.NumVertices;
                        primitive += part.PrimitiveCount * 3;
                    }
                }
                collision.pos   = new Microsoft.Xna.Framework.Vector3[ vertex ];
                collision.plane = new Map.FloorCollisionList.Plane[ primitive / 3 ];

                for ( int m00 = 0; m00 < model.model.model.Meshes.Count; m00++ ) {
                    var mesh = model.model.model.Meshes[ m00 ];
                    model.mesh[ m00 ].objectType = ( ObjectType )( -1 );
                    var meshName = mesh.Name;
                    ModelBone modelBone;
                    // Walks up to the child of "#Root" and matches that bone's name against
                    // ObjectType. A mesh whose top bone matches no value keeps objectType at -1.
                    for ( modelBone = mesh.ParentBone.Parent; modelBone.Name != "#Root"; modelBone = modelBone.Parent ) meshName = modelBone.Name;
                    for ( int m00_6 = 0; m00_6 < ( int )ObjectType.MAX; m00_6++ ) {
                        if ( meshName == ( ( ObjectType )m00_6 ).ToString() ) {
                            model.mesh[ m00 ].objectType = ( ObjectType )m00_6;
                            break;
                        }
                    }
                }

                vertex    = 0;
                primitive = 0;

                for ( int m0 = 0; m0 < model.model.model.Meshes.Count; m0++ ) {
                    var model01   = model.model;
                    var mesh     = model.model.model.Meshes[ m0 ];
                    short[] array = null;
                    Vector3[] polygon   = new Vector3[ 3 ];
                    model.modelMeshPartsMaterial.Add( new MaterialType[ mesh.MeshParts.Count ] );
                    for ( int m1 = 0; m1 < mesh.MeshParts.Count; m1++ ) {
                        var part00 = mesh.MeshParts[ m1 ];
                        var name = ( string )part00.Tag;
                        int matIndex = name.IndexOf( MaterialString );
                        if ( matIndex < 0 ) {
                            model.modelMeshPartsMaterial[ m0 ][ m1 ] = ( MaterialType )( -1 );
                            continue;
                        }

                        MaterialType materialType = ( MaterialType )( -1 );
                        for ( var materialType2 = MaterialType.Mat_Normal; materialType2 < MaterialType.MAX; materialType2++ ) {
                            if ( name == materialType2.ToString() ) {
                                materialType = materialType2;
                                break;
                            }
                        }
                        // A tag that contains MaterialString but matches no MaterialType name
                        // stops the whole load. The exception type doesn't describe the fault, but
                        // callers may catch it.
                        if ( ( int )materialType < 0 ) throw new ArgumentNullException( @"マテリアル名が無効" );
                        model.modelMeshPartsMaterial[ m0 ][ m1 ] = materialType;

                        // The index buffer is reused across parts and only grown, so it must hold
                        // the whole buffer that GetData copies in.
                        if ( array == null || array.Length < part00.IndexBuffer.IndexCount ) {
                            array = new short[ part00.IndexBuffer.IndexCount ];
                        }
                        part00.IndexBuffer.GetData<short>( array, 0, part00.IndexBuffer.IndexCount );
                        var positionList = model01.GetVertexPositionList( part00 );
                        for ( int m2 = 0; m2 < part00.NumVertices; m2++ ) {
                            collision.pos[ vertex + m2 ] = positionList[ part00.VertexOffset + m2 ];
                        }

                        for ( int m3 = 0; m3 < part00.PrimitiveCount; m3++ ) {
                            // Face indices are stored as short and offset by the running vertex
                            // count across all material parts. If the total vertex count for one
                            // floor type goes above 32767, the index wraps negative.
                            collision.plane[ primitive + m3 ] = new Map.FloorCollisionList.Plane {
                                meshIndex       = m0,
                                meshPartsIndex = m1,
                                face           = {
                                    [ 0 ] = ( short )( vertex + ( int )array[ part00.StartIndex + m3 * 3 ] ),
                                    [ 1 ] = ( short )( vertex + ( int )array[ part00.StartIndex + m3 * 3 + 1 ] ),
                                    [ 2 ] = ( short )( vertex + ( int )array[ part00.StartIndex + m3 * 3 + 2 ] )
                                }
                            };
                            // Plane may be a class. If so, setting material through this local
                            // also updates the array entry, and the normal and bounds pass below
                            // relies on the same sharing.
                            var plane = collision.plane[ primitive + m3 ];
                            plane.material = model.modelMeshPartsMaterial[ m0 ][ m1 ];
                            plane.materialAlgoPriority = Map.MaterialPriority[ plane.material ];
                        }

                        for ( int m4 = 0; m4 < part00.PrimitiveCount; m4++ ) {
                            var plane2 = collision.plane[ primitive + m4 ];
                            AsLib.AsCollision.PlaneNormal( ref collision.pos[ ( int )plane2.face[ 0 ] ], ref collision.pos[ ( int )plane2.face[ 1 ] ], ref collision.pos[ ( int )plane2.face[ 2 ] ], ref plane2.normal );
                            polygon[ 0 ] = collision.pos[ ( int )plane2.face[ 0 ] ];
                            polygon[ 1 ] = collision.pos[ ( int )plane2.face[ 1 ] ];
                            polygon[ 2 ] = collision.pos[ ( int )plane2.face[ 2 ] ];
                            plane2.boundingSphere = Microsoft.Xna.Framework.BoundingSphere.CreateFromPoints( polygon );
                            plane2.boundingBox = Microsoft.Xna.Framework.BoundingBox.CreateFromPoints( polygon );
                            // This is the grid cell range covered by the triangle, in
                            // FloorSapalateSize units. The casts truncate toward zero, so negative
                            // coordinates round the wrong way. For example, with a size of 10 and
                            // X running from 25 to 43, Left is 2 and Width is 4 + 1 − 2 = 3.
                            plane2.collisionArea = new Microsoft.Xna.Framework.Rectangle(
                                ( int )( plane2.boundingBox.Min.X / FloorSapalateSize ),
                                ( int )( plane2.boundingBox.Min.Z / FloorSapalateSize ),
                                ( int )( plane2.boundingBox.Max.X / FloorSapalateSize ) + 1 - ( int )( plane2.boundingBox.Min.X / FloorSapalateSize ),
                                ( int )( plane2.boundingBox.Max.Z / FloorSapalateSize ) + 1 - ( int )( plane2.boundingBox.Min.Z / FloorSapalateSize )
                            );


                            // When busyLoadThread is false, the thread yields every 50 items so
                            // loading doesn't starve other threads. When it is true, the loop runs
                            // flat out.
                            if ( !GameMain.busyLoadThread )
                                if ( m4 != 0 && m4 % 50 == 0 ) Thread.Sleep( 1 );
                        }
                        vertex    += part00.NumVertices;
                        primitive += part00.PrimitiveCount;
                    }
                }

                // The sort must run before the normal filter and the block split. Each block then
                // receives its planes in sorted order, and the per-column start/end ranges built
                // at the end depend on that order.
                Array.Sort( collision.plane, new FloorCollisionList.CollisionAreaComparer() );

                var planeList = new List<Map.FloorCollisionList.Plane>( collision.plane.Length );
                for ( var planeIndex = 0; planeIndex < collision.plane.Length; planeIndex++ ) {
                    var plane3 = collision.plane[planeIndex];
                    // A normal with no Up component is a wall. The face's first vertex,
                    // normalized, is compared with the wall normal. A wall lined up with that
                    // direction, where |dot| > 0.9, is dropped, and any other wall is tagged Left
                    // or Right by the sign of the cross product's Y.
                    if ( Vector3.Dot( Vector3.Up, plane3.normal ) == 0f ) {
                        var vNormal = collision.pos[ ( int )plane3.face[ 0 ] ];
                        vNormal.Normalize();
                        float dot = Vector3.Dot( vNormal, plane3.normal );
                        if ( Math.Abs( dot ) > 0.9f ) continue; // キャラクターに直交するなら反射処理は不要
                        var cross  = Vector3.Cross( vNormal, plane3.normal );
                        if ( cross.Y > 0f ) plane3.normalType = Map.FloorCollisionList.Plane.NormalType.Right;
                        else plane3.normalType                = Map.FloorCollisionList.Plane.NormalType.Left;
                    } else if ( Vector3.Dot( Vector3.Right, plane3.normal ) == 0f ) {
                        float dot = Vector3.Dot( Vector3.Up, plane3.normal );
                        if ( Math.Abs( dot ) < 0.99f ) continue; // 中間は反射処理は不要
                        if ( dot > 0f ) plane3.normalType = Map.FloorCollisionList.Plane.NormalType.Up;
                        else plane3.normalType            = Map.FloorCollisionList.Plane.NormalType.Down;
                    }
                    planeList.Add( plane3 );

                    if ( !GameMain.busyLoadThread )
                        if ( planeIndex != 0 && planeIndex % 50 == 0 ) Thread.Sleep( 1 );
                }
                collision.plane = planeList.ToArray();

                collision.boundingBox = Microsoft.Xna.Framework.BoundingBox.CreateFromPoints( collision.pos );

                // ブロック分別
                var blockList = new List<Map.FloorCollisionList.Block>( model.model.model.Meshes.Count );
                for ( int planeIndex = 0; planeIndex < collision.plane.Length; planeIndex++ ) {
                    var mesh = model.model.model.Meshes[ collision.plane[ planeIndex ].meshIndex ];
                    Map.FloorCollisionList.Block block = null;
                    foreach ( Map.FloorCollisionList.Block block2 in blockList ) {
                        if ( block2.name == mesh.Name ) {
                            block = block2;
                            break;
                        }
                    }
                    if ( block == null ) {
                        int num = 0;
                        foreach ( ModelMeshPart modelMeshPart in mesh.MeshParts ) num += modelMeshPart.PrimitiveCount;
                        block = new Map.FloorCollisionList.Block( mesh.Name, num );
                        blockList.Add( block );
                    }
                    collision.plane[ planeIndex ].block = block;

                    block.plane.Add( collision.plane[ planeIndex ] );

                    if ( !GameMain.busyLoadThread )
                        if ( planeIndex != 0 && planeIndex % 50 == 0 ) Thread.Sleep( 1 );
                }
                // Meshes that kept no planes after filtering still get an empty block. That way
                // collision.block can be indexed by mesh index.
                if ( blockList.Count != model.model.model.Meshes.Count ) {
                    foreach ( var mesh2 in model.model.model.Meshes ) {
                        bool flag = false;
                        foreach ( Map.FloorCollisionList.Block block3 in blockList ) {
                            if ( mesh2.Name == block3.name ) {
                                flag = true;
                                break;
                            }
                        }
                        if ( !flag ) blockList.Add( new Map.FloorCollisionList.Block( mesh2.Name, 0 ) );
                    }
                }

                // The slot is filled by the block whose name matches mesh meshIndex. With
                // duplicate mesh names, one slot can stay null.
                collision.block = new Map.FloorCollisionList.Block[ blockList.Count ];
                for ( int meshIndex = 0; meshIndex < blockList.Count; meshIndex++ ) {
                    var mesh = model.model.model.Meshes[ meshIndex ];
                    foreach ( Map.FloorCollisionList.Block block4 in blockList ) {
                        if ( mesh.Name == block4.name ) {
                            collision.block[ meshIndex ]          = block4;
                            collision.block[ meshIndex ].index = meshIndex;
                            break;
                        }
                    }
                }
                foreach ( Map.FloorCollisionList.Block block5 in collision.block ) {
                    // Empty blocks keep their default bounds.
                    if ( block5.plane.Count <= 0 ) {
                        continue;
                    }
                    Vector3 vMin = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
                    Vector3 vMax = new Vector3( float.MinValue, float.MinValue, float.MinValue );
                    int num3 = 0;
                    foreach ( Map.FloorCollisionList.Plane plane4 in block5.plane ) {
                        for ( int faceIndex = 0; faceIndex < plane4.face.Length; faceIndex++ ) {
                            vMin.X = Math.Min( vMin.X, collision.pos[ ( int )plane4.face[ faceIndex ] ].X );
                            vMin.Y = Math.Min( vMin.Y, collision.pos[ ( int )plane4.face[ faceIndex ] ].Y );
                            vMin.Z = Math.Min( vMin.Z, collision.pos[ ( int )plane4.face[ faceIndex ] ].Z );
                            vMax.X = Math.Max( vMax.X, collision.pos[ ( int )plane4.face[ faceIndex ] ].X );
                            vMax.Y = Math.Max( vMax.Y, collision.pos[ ( int )plane4.face[ faceIndex ] ].Y );
                            vMax.Z = Math.Max( vMax.Z, collision.pos[ ( int )plane4.face[ faceIndex ] ].Z );
                        }

                        if ( !GameMain.busyLoadThread )
                            if ( num3 != 0 && num3 % 50 == 0 ) Thread.Sleep( 1 );
                        num3++;
                    }
                    // vCenter is half the extent, so the sphere's radius is half the box diagonal.
                    // For example, a box from (0,0,0) to (4,0,2) gives a center of (2,0,1) and a
                    // radius of about 2.24.
                    var vCenter = ( vMax - vMin ) / 2f;

                    // コリジョンブロックのサイズを再計算する
                    block5.boundingSphere.Center = vMin + vCenter;
                    block5.boundingSphere.Radius = vCenter.Length();
                    block5.boundingBox.Min = vMin;
                    block5.boundingBox.Max = vMax;
                }

                // コリジョンブロックごとの判定用配列をつくる
                foreach ( Map.FloorCollisionList.Block block6 in collision.block ) {
                    int num6 = int.MaxValue;
                    // At least one column, so a block with no planes gets one column with no
                    // planes in it.
                    int num7 = 1;
                    foreach ( Map.FloorCollisionList.Plane plane5 in block6.plane ) {
                        if ( num6 > plane5.collisionArea.Left ) num6 = plane5.collisionArea.Left;
                        if ( num7 < plane5.collisionArea.Right ) num7 = plane5.collisionArea.Right;
                    }

                    // The array is sized to the largest Right edge, and the loop below only fills
                    // columns below that value. Rectangle.Right is Left + Width, which is one past
                    // the last grid column a triangle covers.
                    block6.planeCollisionArea = new Map.FloorCollisionList.Block.PlaneCollisionArea[num7];
                    for ( int num8 = 0; num8 < num7; num8++ ) {
                        int start     = -1;
                        int end      = -1;
                        int num10 = 0;
                        for ( num10 = 0; num10 < block6.plane.Count; num10++ ) {
                            // Each column records the first and last matching plane index, not
                            // every plane between them. Planes in between that don't touch the
                            // column still fall inside the range. This lookup is only tight
                            // because the planes were sorted by collision area before the blocks
                            // were split. A column with no match keeps start and end at -1.
                            if ( num8 >= block6.plane[ num10 ].collisionArea.Left && 
                                 num8 <= block6.plane[ num10 ].collisionArea.Right ) {
                                if ( start < 0 ) start = num10;
                                end = num10;
                            }

                            if ( !GameMain.busyLoadThread )
                                if ( num10 != 0 && num10 % 50 == 0 ) Thread.Sleep( 1 );
                        }
                        block6.planeCollisionArea[ num8 ] = new Map.FloorCollisionList.Block.PlaneCollisionArea( start, end );
                    }
                }

                Map.floorCollision[ k ] = collision;

                if ( !GameMain.busyLoadThread ) Thread.Sleep( 1 );
            }

            return;
        }
    }
}
