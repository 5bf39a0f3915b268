/*
 * Loads the static floor and result-screen models for Game00 and builds per-floor-type collision
 * data from the floor meshes. One static method loads each model through the given ContentManager,
 * reserves instance slots and sets every effect to the "InstanceQuaternion_ScaleY" technique. For
 * each FloorType it then turns the mesh parts tagged with a material name into a triangle list
 * with normals, bounds, grid rectangles and per-mesh blocks. Everything is written to static Map
 * fields. GameMain.exitLoadThread is checked between stages so the load can stop early, and
 * GameMain.busyLoadThread decides whether the loops pause with Thread.Sleep(1).
 */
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
            // Checked before any content is loaded; this and each later check return at once,
            // leaving the fields assigned so far in place and the rest untouched.
            if ( GameMain.exitLoadThread ) return;

            // 地面：ホーム
            Map.floorHome                         = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorHome" ) ) );
            // Two instance slots are reserved for the home floor.
            Map.floorHome.CreateInstanceData( 2 );
            foreach ( var mesh in Map.floorHome.model.model.Meshes ) {
                foreach( var effect in mesh.Effects ) {
                    // Every effect of every mesh gets the same named technique; each instanced
                    // floor model below does the same.
                    effect.CurrentTechnique = effect.Techniques[ "InstanceQuaternion_ScaleY" ];
                }
            }

            // 地面：歯車床
            Map.floorCogwheel                         = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorCogwheel" ) ) );
            // The instance count is twice the length of FloorCogwheelPosX, so six positions give
            // twelve slots.
            Map.floorCogwheel.CreateInstanceData( FloorCogwheelPosX.Length * 2 );
            foreach ( var mesh in Map.floorCogwheel.model.model.Meshes ) {
                foreach( var effect in mesh.Effects ) {
                    effect.CurrentTechnique = effect.Techniques[ "InstanceQuaternion_ScaleY" ];
                }
            }
            // floorCogwheelRotY gets one float per element of FloorHomePosZ.
            Map.floorCogwheelRotY = new float[ FloorHomePosZ.Length ];

            // 地面：キャタピラ床
            Map.floorCaterpillar                         = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorCaterpillar" ) ) );
            // Two instance slots per entry of FloorCaterpillarPosZ; floorCaterpillarX below gets
            // one float per entry.
            Map.floorCaterpillar.CreateInstanceData( FloorCaterpillarPosZ.Length * 2 );
            foreach ( var mesh in Map.floorCaterpillar.model.model.Meshes ) {
                foreach( var effect in mesh.Effects ) {
                    effect.CurrentTechnique = effect.Techniques[ "InstanceQuaternion_ScaleY" ];
                }
            }
            Map.floorCaterpillarX = new float[ FloorCaterpillarPosZ.Length ];

            // リザルト背景の読込
            if ( GameMain.exitLoadThread ) return;
            Map.resultBg = new AsModel( loadStaticContent.Load<Model>( @"Game00/ResultBg" ) );
            // The result background and the result floor both take the height ResultBgDispY.
            Map.resultBg.pos.Y = Map.ResultBgDispY;
            // リザルト床の読込
            Map.resultFloor = new AsModel( loadStaticContent.Load<Model>( @"Game00/ResultFloor" ) );
            Map.resultFloor.pos.Y = Map.ResultBgDispY;

            // 地面：マテリアルパーツ
            if ( GameMain.exitLoadThread ) return;
            // Loaded before the floor types because each floor-type MapModel is built with it as
            // its material model.
            Map.floorMaterial = new MapModel( new AsModel( loadStaticContent.Load<Model>( @"Game00/FloorMaterial" ) ) );

            // 地面：種類
            Map.floorTypeList = new MapModel[ ( int )FloorType.MAX ];
            for ( int i = 0; i < Map.floorTypeList.Length; i++ ) {
                // The asset name is "Game00/" plus the enum name of each FloorType below MAX, so
                // each of those values needs an asset of that name.
                string assetNameString = string.Format( @"Game00/{0}", ( FloorType )i );
                var model             = new MapModel( new AsModel( loadStaticContent.Load<Model>( assetNameString ) ), Map.floorMaterial );
                // Every floor type gets 128 instance slots.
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
            // One collision list per floor type, indexed the same way as floorTypeList.
            Map.floorCollision = new Map.FloorCollisionList[ Map.floorTypeList.Length ];
            for ( int k = 0; k < Map.floorTypeList.Length; k++ ) {
                if ( GameMain.exitLoadThread ) return;

                var model    = Map.floorTypeList[ k ];
                var collision = new Map.FloorCollisionList();

                model.modelMeshPartsMaterial = new List<MaterialType[]>( model.model.model.Meshes.Count );
                // 作成
                var asModel = model.model;
                // The first pass sizes the arrays. Only parts whose Tag string contains
                // MaterialString are counted, and primitive counts three indices per triangle
                // before it is divided by 3. For example, parts with 10 and 4 triangles give 42,
                // so 14 planes are allocated.
                int vertex = 0;
                int primitive = 0;
                for ( int l = 0; l < asModel.model.Meshes.Count; l++ ) {
                    var mesh = asModel.model.Meshes[ l ];
                    for ( int m = 0; m < mesh.MeshParts.Count; m++ ) {
                        var part = mesh.MeshParts[ m ];
                        // Tag is cast to string, so every mesh part of a floor model needs a
                        // string Tag.
                        var name = ( string )part.Tag;
                        int matIndex = name.IndexOf( MaterialString );
                        if ( matIndex < 0 ) continue;
                        vertex    += part.NumVertices;
                        primitive += part.PrimitiveCount * 3;
                    }
                }
                collision.pos   = new Vector3[ vertex ];
                collision.plane = new Map.FloorCollisionList.Plane[ primitive / 3 ];

                for ( int meshIndex = 0; meshIndex < model.model.model.Meshes.Count; meshIndex++ ) {
                    var mesh = model.model.model.Meshes[ meshIndex ];
                    // A value of -1 marks a mesh whose top bone name matches no ObjectType.
                    model.mesh[ meshIndex ].objectType = ( ObjectType )( -1 );
                    var meshName = mesh.Name;
                    ModelBone modelBone;
                    // Walks up from the parent of the mesh's bone and stops at "#Root", keeping
                    // the name of the last bone before the root. For the chain #Root, A, B, mesh
                    // bone, the result is A. If the parent is already "#Root", the mesh's own name
                    // is kept.
                    for ( modelBone = mesh.ParentBone.Parent; modelBone.Name != "#Root"; modelBone = modelBone.Parent ) meshName = modelBone.Name;
                    // The first ObjectType whose enum name equals the name exactly is taken.
                    for ( int typeIndex = 0; typeIndex < ( int )ObjectType.MAX; typeIndex++ ) {
                        if ( meshName == ( ( ObjectType )typeIndex ).ToString() ) {
                            model.mesh[ meshIndex ].objectType = ( ObjectType )typeIndex;
                            break;
                        }
                    }
                }

                // Reset to act as running offsets, vertex into collision.pos and primitive into
                // collision.plane, which now counts triangles rather than indices.
                vertex    = 0;
                primitive = 0;

                for ( int meshIndex = 0; meshIndex < model.model.model.Meshes.Count; meshIndex++ ) {
                    var mesh     = model.model.model.Meshes[ meshIndex ];
                    short[] indices = null;
                    Vector3[] polygon   = new Vector3[ 3 ];
                    // One material array per mesh, added in mesh order so
                    // modelMeshPartsMaterial[meshIndex] matches the mesh.
                    model.modelMeshPartsMaterial.Add( new MaterialType[ mesh.MeshParts.Count ] );
                    for ( int partIndex = 0; partIndex < mesh.MeshParts.Count; partIndex++ ) {
                        var part = mesh.MeshParts[ partIndex ];
                        var name = ( string )part.Tag;
                        int matIndex = name.IndexOf( MaterialString );
                        if ( matIndex < 0 ) {
                            // Parts without the marker are recorded as -1 and add no vertices or
                            // planes.
                            model.modelMeshPartsMaterial[ meshIndex ][ partIndex ] = ( MaterialType )( -1 );
                            continue;
                        }

                        MaterialType materialType = ( MaterialType )( -1 );
                        // The Tag must equal a MaterialType name exactly, not just contain
                        // MaterialString. Otherwise the exception below ends the whole load.
                        for ( var type = MaterialType.Mat_Normal; type < MaterialType.MAX; type++ ) {
                            if ( name == type.ToString() ) {
                                materialType = type;
                                break;
                            }
                        }
                        if ( ( int )materialType < 0 ) throw new ArgumentNullException( @"マテリアル名が無効" );
                        model.modelMeshPartsMaterial[ meshIndex ][ partIndex ] = materialType;

                        // The index scratch buffer is kept across the parts of one mesh and is
                        // only replaced when a part's index buffer is larger.
                        if ( indices == null || indices.Length < part.IndexBuffer.IndexCount ) {
                            indices = new short[ part.IndexBuffer.IndexCount ];
                        }
                        // Reads the whole index buffer from its start; StartIndex is applied when
                        // the triangle corners are picked below.
                        part.IndexBuffer.GetData<short>( indices, 0, part.IndexBuffer.IndexCount );
                        var positionList = asModel.GetVertexPositionList( part );
                        for ( int i = 0; i < part.NumVertices; i++ ) {
                            // Copies the part's NumVertices positions from VertexOffset to the
                            // running vertex offset, so all parts share one position array.
                            collision.pos[ vertex + i ] = positionList[ part.VertexOffset + i ];
                        }

                        for ( int primitiveIndex = 0; primitiveIndex < part.PrimitiveCount; primitiveIndex++ ) {
                            // Each triangle reads three indices at StartIndex + 3 × primitiveIndex
                            // and adds the running vertex offset to point into collision.pos. With
                            // vertex 100 and indices 0, 1, 2, the faces are 100, 101, 102.
                            collision.plane[ primitive + primitiveIndex ] = new Map.FloorCollisionList.Plane {
                                meshIndex       = meshIndex,
                                meshPartsIndex = partIndex,
                                face           = {
                                    [ 0 ] = ( short )( vertex + indices[ part.StartIndex + primitiveIndex * 3 ] ),
                                    [ 1 ] = ( short )( vertex + indices[ part.StartIndex + primitiveIndex * 3 + 1 ] ),
                                    [ 2 ] = ( short )( vertex + indices[ part.StartIndex + primitiveIndex * 3 + 2 ] )
                                }
                            };
                            var plane = collision.plane[ primitive + primitiveIndex ];
                            plane.material = model.modelMeshPartsMaterial[ meshIndex ][ partIndex ];
                            // The priority is looked up in Map.MaterialPriority using the plane's
                            // material.
                            plane.materialAlgoPriority = Map.MaterialPriority[ plane.material ];
                        }

                        for ( int primitiveIndex = 0; primitiveIndex < part.PrimitiveCount; primitiveIndex++ ) {
                            var plane = collision.plane[ primitive + primitiveIndex ];
                            // Runs as a second loop, so every corner position of this part is
                            // already in collision.pos.
                            AsLib.AsCollision.PlaneNormal( ref collision.pos[ plane.face[ 0 ] ], ref collision.pos[ plane.face[ 1 ] ], ref collision.pos[ plane.face[ 2 ] ], ref plane.normal );
                            polygon[ 0 ] = collision.pos[ plane.face[ 0 ] ];
                            polygon[ 1 ] = collision.pos[ plane.face[ 1 ] ];
                            polygon[ 2 ] = collision.pos[ plane.face[ 2 ] ];
                            plane.boundingSphere = BoundingSphere.CreateFromPoints( polygon );
                            plane.boundingBox = BoundingBox.CreateFromPoints( polygon );
                            // Grid cells of FloorSapalateSize on X and Z, with (int) truncating
                            // toward zero. Width is set so that Right is one past the last cell.
                            // With size 10 and X from 12 to 37, Left is 1, Width is 3 and Right is
                            // 4.
                            plane.collisionArea = new Rectangle(
                                ( int )( plane.boundingBox.Min.X / FloorSapalateSize ),
                                ( int )( plane.boundingBox.Min.Z / FloorSapalateSize ),
                                ( int )( plane.boundingBox.Max.X / FloorSapalateSize ) + 1 - ( int )( plane.boundingBox.Min.X / FloorSapalateSize ),
                                ( int )( plane.boundingBox.Max.Z / FloorSapalateSize ) + 1 - ( int )( plane.boundingBox.Min.Z / FloorSapalateSize )
                            );


                            // When the load is not marked busy, sleeps 1 ms every 50 triangles so
                            // this thread yields; the later loops do the same.
                            if ( !GameMain.busyLoadThread )
                                if ( primitiveIndex != 0 && primitiveIndex % 50 == 0 ) Thread.Sleep( 1 );
                        }
                        vertex    += part.NumVertices;
                        primitive += part.PrimitiveCount;
                    }
                }

                // Sorted with CollisionAreaComparer before filtering. This order carries into each
                // block's plane list and into the start/end ranges built at the end.
                Array.Sort( collision.plane, new FloorCollisionList.CollisionAreaComparer() );

                var planeList = new List<Map.FloorCollisionList.Plane>( collision.plane.Length );
                for ( var planeIndex = 0; planeIndex < collision.plane.Length; planeIndex++ ) {
                    var plane = collision.plane[planeIndex];
                    // A normal with Y exactly zero is a vertical face. The direction from the
                    // model origin to the first corner is compared with the normal. Faces with
                    // |dot| above 0.9 are dropped, and the rest are marked Right or Left by the
                    // sign of the cross product's Y.
                    if ( Vector3.Dot( Vector3.Up, plane.normal ) == 0f ) {
                        var vNormal = collision.pos[ plane.face[ 0 ] ];
                        vNormal.Normalize();
                        float dot = Vector3.Dot( vNormal, plane.normal );
                        if ( Math.Abs( dot ) > 0.9f ) continue; // キャラクターに直交するなら反射処理は不要
                        var cross  = Vector3.Cross( vNormal, plane.normal );
                        if ( cross.Y > 0f ) plane.normalType = Map.FloorCollisionList.Plane.NormalType.Right;
                        else plane.normalType                = Map.FloorCollisionList.Plane.NormalType.Left;
                    } else if ( Vector3.Dot( Vector3.Right, plane.normal ) == 0f ) {
                        float dot = Vector3.Dot( Vector3.Up, plane.normal );
                        // A face with a normal X of exactly zero is kept only if nearly level,
                        // with |Y| at least 0.99, and is marked Up or Down. A normal of (0, 0.6,
                        // 0.8) is dropped.
                        if ( Math.Abs( dot ) < 0.99f ) continue; // 中間は反射処理は不要
                        if ( dot > 0f ) plane.normalType = Map.FloorCollisionList.Plane.NormalType.Up;
                        else plane.normalType            = Map.FloorCollisionList.Plane.NormalType.Down;
                    }
                    // Faces whose normal has neither an exact zero Y nor an exact zero X pass both
                    // tests unchanged and are kept with no normalType set here.
                    planeList.Add( plane );

                    if ( !GameMain.busyLoadThread )
                        if ( planeIndex != 0 && planeIndex % 50 == 0 ) Thread.Sleep( 1 );
                }
                // From here collision.plane holds only the kept triangles, in sorted order.
                collision.plane = planeList.ToArray();

                // Built from every position, including the corners of dropped triangles.
                collision.boundingBox = BoundingBox.CreateFromPoints( collision.pos );

                // ブロック分別
                var blockList = new List<Map.FloorCollisionList.Block>( model.model.model.Meshes.Count );
                for ( int planeIndex = 0; planeIndex < collision.plane.Length; planeIndex++ ) {
                    var mesh = model.model.model.Meshes[ collision.plane[ planeIndex ].meshIndex ];
                    Map.FloorCollisionList.Block block = null;
                    foreach ( Map.FloorCollisionList.Block candidate in blockList ) {
                        if ( candidate.name == mesh.Name ) {
                            block = candidate;
                            break;
                        }
                    }
                    if ( block == null ) {
                        int primitiveCount = 0;
                        foreach ( ModelMeshPart modelMeshPart in mesh.MeshParts ) primitiveCount += modelMeshPart.PrimitiveCount;
                        block = new Map.FloorCollisionList.Block( mesh.Name, primitiveCount );
                        blockList.Add( block );
                    }
                    // The plane and its block reference each other, and the block gets its planes
                    // in the sorted order.
                    collision.plane[ planeIndex ].block = block;

                    block.plane.Add( collision.plane[ planeIndex ] );

                    if ( !GameMain.busyLoadThread )
                        if ( planeIndex != 0 && planeIndex % 50 == 0 ) Thread.Sleep( 1 );
                }
                // Meshes left with no kept plane still get an empty block, so every mesh name has
                // one.
                if ( blockList.Count != model.model.model.Meshes.Count ) {
                    foreach ( var mesh in model.model.model.Meshes ) {
                        bool found = false;
                        foreach ( Map.FloorCollisionList.Block block in blockList ) {
                            if ( mesh.Name == block.name ) {
                                found = true;
                                break;
                            }
                        }
                        if ( !found ) blockList.Add( new Map.FloorCollisionList.Block( mesh.Name, 0 ) );
                    }
                }

                // collision.block follows mesh order: entry i is the block named after mesh i, and
                // its index is set to i.
                collision.block = new Map.FloorCollisionList.Block[ blockList.Count ];
                for ( int meshIndex = 0; meshIndex < blockList.Count; meshIndex++ ) {
                    var mesh = model.model.model.Meshes[ meshIndex ];
                    foreach ( Map.FloorCollisionList.Block block in blockList ) {
                        if ( mesh.Name == block.name ) {
                            collision.block[ meshIndex ]          = block;
                            collision.block[ meshIndex ].index = meshIndex;
                            break;
                        }
                    }
                }
                foreach ( Map.FloorCollisionList.Block block in collision.block ) {
                    // Blocks with no planes keep their default sphere and box.
                    if ( block.plane.Count <= 0 ) {
                        continue;
                    }
                    Vector3 vMin = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
                    Vector3 vMax = new Vector3( float.MinValue, float.MinValue, float.MinValue );
                    int planeIndex = 0;
                    foreach ( Map.FloorCollisionList.Plane plane in block.plane ) {
                        for ( int faceIndex = 0; faceIndex < plane.face.Length; faceIndex++ ) {
                            vMin.X = Math.Min( vMin.X, collision.pos[ plane.face[ faceIndex ] ].X );
                            vMin.Y = Math.Min( vMin.Y, collision.pos[ plane.face[ faceIndex ] ].Y );
                            vMin.Z = Math.Min( vMin.Z, collision.pos[ plane.face[ faceIndex ] ].Z );
                            vMax.X = Math.Max( vMax.X, collision.pos[ plane.face[ faceIndex ] ].X );
                            vMax.Y = Math.Max( vMax.Y, collision.pos[ plane.face[ faceIndex ] ].Y );
                            vMax.Z = Math.Max( vMax.Z, collision.pos[ plane.face[ faceIndex ] ].Z );
                        }

                        if ( !GameMain.busyLoadThread )
                            if ( planeIndex != 0 && planeIndex % 50 == 0 ) Thread.Sleep( 1 );
                        planeIndex++;
                    }
                    // Half the extent. For min (0,0,0) and max (4,2,4), the half extent is
                    // (2,1,2), the centre is (2,1,2) and the radius is 3.
                    var vCenter = ( vMax - vMin ) / 2f;

                    // コリジョンブロックのサイズを再計算する
                    block.boundingSphere.Center = vMin + vCenter;
                    block.boundingSphere.Radius = vCenter.Length();
                    block.boundingBox.Min = vMin;
                    block.boundingBox.Max = vMax;
                }

                // コリジョンブロックごとの判定用配列をつくる
                foreach ( Map.FloorCollisionList.Block block in collision.block ) {
                    int leftMin = int.MaxValue;
                    // At least one column, so a block with no planes gets one column with no
                    // planes in it.
                    int rightMax = 1;
                    foreach ( Map.FloorCollisionList.Plane plane in block.plane ) {
                        if ( leftMin > plane.collisionArea.Left ) leftMin = plane.collisionArea.Left;
                        if ( rightMax < plane.collisionArea.Right ) rightMax = plane.collisionArea.Right;
                    }

                    // The array is sized to the largest Right edge, and the loop below only fills
                    // columns below that value. Rectangle.Right is Left + Width, which is one past
                    // the last grid column a triangle covers.
                    block.planeCollisionArea = new Map.FloorCollisionList.Block.PlaneCollisionArea[rightMax];
                    // For each column from 0, start and end are the first and last positions in
                    // block.plane whose area holds the column, counting Right inclusively. Planes
                    // in between are not tested, so the range can include planes that miss the
                    // column, and an empty column stays (-1, -1). For areas Left 1/Right 4 at
                    // position 0 and Left 2/Right 5 at position 1: column 0 gives (-1,-1), column
                    // 1 gives (0,0), and columns 2 to 4 give (0,1). Negative columns get no entry.
                    for ( int column = 0; column < rightMax; column++ ) {
                        int start     = -1;
                        int end      = -1;
                        int planeIndex = 0;
                        for ( planeIndex = 0; planeIndex < block.plane.Count; planeIndex++ ) {
                            if ( column >= block.plane[ planeIndex ].collisionArea.Left && 
                                 column <= block.plane[ planeIndex ].collisionArea.Right ) {
                                if ( start < 0 ) start = planeIndex;
                                end = planeIndex;
                            }

                            if ( !GameMain.busyLoadThread )
                                if ( planeIndex != 0 && planeIndex % 50 == 0 ) Thread.Sleep( 1 );
                        }
                        block.planeCollisionArea[ column ] = new Map.FloorCollisionList.Block.PlaneCollisionArea( start, end );
                    }
                }

                // Stored only after this floor type is complete, so an early return inside the
                // loop leaves this entry unset.
                Map.floorCollision[ k ] = collision;

                // A short pause after each floor type when the load is not marked busy.
                if ( !GameMain.busyLoadThread ) Thread.Sleep( 1 );
            }

            return;
        }
    }
}
