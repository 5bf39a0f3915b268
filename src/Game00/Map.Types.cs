/*
 * Declares the nested data types a partial Map class uses to build, draw and collide a course of
 * floating floors. Enums name the floor shapes, moving-part kinds, surface materials,
 * course-building modes and random-creation ratios. A Floor copies its bounding box from the
 * floorCollision table when it is built, and works out a height scale that can pulse with screen
 * time. MapModel wraps a loaded model: it can borrow effects from a material model, caches effect
 * parameter handles for each mesh, and owns a per-instance vertex buffer for instanced drawing.
 * FloorCollisionList holds a floor's collision triangles grouped into blocks, with a comparer that
 * orders them by their collision rectangle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AsLib;

namespace Main.Game00
{
    public partial class Map
    {
        // 浮島種類
        public enum FloorType
        {
            Floor00_00,
            Floor01_00, Floor01_01, Floor01_02, Floor01_03, Floor01_04,
            Floor01_10, Floor01_11, Floor01_12, Floor01_13, Floor01_14,
            Floor01_20, Floor01_21, Floor01_22, Floor01_23, Floor01_24,
            Floor01_30, Floor01_31, Floor01_32, Floor01_33, Floor01_34,
            Floor01_40, Floor01_41, Floor01_42, Floor01_43, Floor01_44,
            Floor01_50, Floor01_51, Floor01_52, Floor01_53, Floor01_54,
            Floor01_60, Floor01_61, Floor01_62, Floor01_63, Floor01_64,
            Floor02_00, Floor02_01, Floor02_02, Floor02_03, Floor02_04, Floor02_05,
            Floor03_00, Floor03_01, Floor03_02, Floor03_03, Floor03_04, Floor03_05, Floor03_06, Floor03_07,
            Floor04_00, Floor04_01, Floor04_02, Floor04_03,
            Floor04_10, Floor04_11, Floor04_12, Floor04_13,
            Floor05_00, Floor05_01, Floor05_02, Floor05_03, Floor05_04, Floor05_05,
            Floor06_00, Floor06_01, Floor06_02, Floor06_03, Floor06_04, Floor06_05,
            Floor06_06, Floor06_07, Floor06_08, Floor06_09, Floor06_10, Floor06_11,
            Floor80_00, Floor80_10, Floor80_20, Floor80_30,
            Floor91_00,     // チェックポイント
            Floor92_00,     // ゴール
            Floor99_00,     // スタート
            /// <summary>
            /// MAX sits last, so its integer value equals the number of floor types before it and
            /// can size tables indexed by FloorType.
            /// </summary>
            MAX
        }

        // 動く部品の種類（メッシュの親ボーン名）
        public enum ObjectType
        {
            Frame,
            RotateRightFloor,
            RotateLeftFloor,
            RoundTripRightFloor,
            RoundTripLeftFloor,
            RoundTripUpFloor,
            RoundTripDownFloor,
            InfinityRightFloor,
            InfinityLeftFloor,
            MAX
        }

        // 床の材質（メッシュパーツのTag名）
        public enum MaterialType
        {
            Mat_Normal,
            Mat_Slow,
            Mat_Down,
            Mat_Boost1,
            Mat_Boost3,
            Mat_Jump,
            Mat_ScroolUp,
            Mat_ScroolDown,
            MAX
        }

        // コース作成方法
        public enum CourseType
        {
            RandomCreate,
            CourseListCreate,
            FixedListCreate,
            Debug
        }

        // ランダム作成の割合パラメータ
        public enum RadomCreateParamType
        {
            TrapezoidNormal,
            TrapezoidInclined,
            SpeedDown,
            DownFloor,
            Boost,
            Jump,
            Scrool,
            Special,
            Max
        }

        // コース上の浮島
        public class Floor
        {
            // 膨らみ幅（拡大率に対する割合）
            public const float BulgeWidth = 0.25f;

            public FloorType type;
            public float editScaleY;
            public float editBulgeSpeed;
            public int count;
            public BoundingBox boundingBox;
            public Block[] block;
            public Matrix?[] objectTypeOffsetMatrix;
            public Matrix?[] objectTypeOffsetMatrixPrev;

            /// <summary>
            /// Defaults to scale 1 and bulge speed 0, so ScaleY returns a constant 1.
            /// </summary>
            public Floor(FloorType type)
                : this(type, 1.0f, 0)
            {
            }

            public Floor(FloorType type, float editScaleY, float editBulgeSpeed)
            {
                this.type = type;
                this.editScaleY = editScaleY;
                this.editBulgeSpeed = editBulgeSpeed;
                // BoundingBox is a struct, so this is a copy taken at construction. floorCollision
                // must already be filled for this type, and type must be a valid index into it;
                // later changes to the table do not reach this Floor.
                boundingBox = floorCollision[(int)type].boundingBox;
            }

            // 高さの拡大率（膨らみ速度が0でなければ伸縮する）
            public float ScaleY(TimeSpan screenTime)
            {
                // A speed of exactly 0 skips the sine and keeps the edited height fixed.
                if (editBulgeSpeed == 0)
                {
                    return editScaleY;
                }
                // The height swings between 0.75 and 1.25 times editScaleY, with a period of
                // 2π/editBulgeSpeed seconds. For example, with editScaleY 2 and speed π at 0.5 s,
                // sin(π/2) = 1 gives 2 × 1.25 = 2.5.
                return editScaleY * (1.0f + BulgeWidth * (float)Math.Sin(screenTime.TotalSeconds * editBulgeSpeed));
            }

            public class Block
            {
                public int index;
                /// <summary>
                /// Blocks start enabled. Their offset matrices start as identity, so they add no
                /// displacement until something sets them.
                /// </summary>
                public bool enable = true;
                public bool moveEnable;
                public Matrix moveOffsetMatrix = Matrix.Identity;
                public Matrix moveOffsetMatrixPrev = Matrix.Identity;
                public MoveEx moveEx;

                public class MoveEx
                {
                }
            }
        }

        // 描画・当たり判定用モデル
        public class MapModel
        {
            public AsModel model;
            public List<MaterialType[]> modelMeshPartsMaterial;
            public Mesh[] mesh;
            public Instance instance;

            public MapModel(AsModel model)
                : this(model, null)
            {
            }

            public MapModel(AsModel model, MapModel material)
            {
                this.model = model;

                // 材質名のメッシュを持つ材質モデルのエフェクトを共用する
                if (material != null)
                {
                    foreach (ModelMesh modelMesh in model.model.Meshes)
                    {
                        foreach (ModelMeshPart part in modelMesh.MeshParts)
                        {
                            foreach (ModelMesh materialMesh in material.model.model.Meshes)
                            {
                                // A part whose Tag is not a string yields null through the as
                                // cast. A part with no matching mesh keeps its own effect.
                                if (materialMesh.Name == part.Tag as string)
                                {
                                    // The first part of the first matching mesh supplies the
                                    // effect, and break ends the search. The Effect object is then
                                    // shared by both models, so a parameter set through one is
                                    // seen through the other.
                                    part.Effect = materialMesh.MeshParts[0].Effect;
                                    break;
                                }
                            }
                        }
                    }
                }

                // This runs after the effect swap, so the handles cached below come from the
                // effects now on the parts.
                mesh = new Mesh[model.model.Meshes.Count];
                for (int i = 0; i < mesh.Length; i++)
                {
                    ModelMesh modelMesh = model.model.Meshes[i];
                    mesh[i] = new Mesh();
                    // The mesh Tag is kept as an untyped object and is not interpreted here.
                    mesh[i].effectData = modelMesh.Tag;
                    mesh[i].effect = new MeshEffect[modelMesh.Effects.Count];
                    for (int j = 0; j < mesh[i].effect.Length; j++)
                    {
                        mesh[i].effect[j] = new MeshEffect(modelMesh.Effects[j]);
                    }
                }
            }

            public void CreateInstanceData(int capacity)
            {
                // Replaces any earlier Instance and its buffer. The capacity caps how many
                // instances a single SetData call can upload.
                instance = new Instance(capacity);
            }

            public class Mesh
            {
                /// <summary>
                /// The constructor never sets this field, so it stays Frame, the enum's first
                /// value, until other code assigns it.
                /// </summary>
                public ObjectType objectType;
                public object effectData;
                public MeshEffect[] effect;
            }

            public class MeshEffect
            {
                public EffectParameter View;
                public EffectParameter Projection;
                public EffectParameter FocalPlane;
                public EffectParameter HyperFocalDistance;
                public EffectParameter UVOffset;

                /// <summary>
                /// Each parameter is looked up by name once here, so drawing code can set values
                /// through the cached handles without a string lookup every frame.
                /// </summary>
                public MeshEffect(Effect effect)
                {
                    View = effect.Parameters["View"];
                    Projection = effect.Parameters["Projection"];
                    FocalPlane = effect.Parameters["FocalPlane"];
                    HyperFocalDistance = effect.Parameters["HyperFocalDistance"];
                    UVOffset = effect.Parameters["UVOffset"];
                }
            }

            public struct ObjectInstance : IVertexType
            {
                public Vector3 Position;
                public Quaternion Rotate;
                public float Scale;

                /// <summary>
                /// The offsets follow the struct's field layout: Position is 12 bytes at 0, Rotate
                /// is 16 bytes at 12, and Scale is 4 bytes at 28, making a 32-byte stride. Usage
                /// indices 1 to 3 leave TEXCOORD0 free. Reordering the fields without changing
                /// these offsets would feed the shader wrong data.
                /// </summary>
                public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 1),
                    new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),
                    new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 3));

                VertexDeclaration IVertexType.VertexDeclaration
                {
                    get { return VertexDeclaration; }
                }
            }

            public class Instance
            {
                public ObjectInstance[] objectInstances;
                /// <summary>
                /// Only the first ObjectCount entries of objectInstances are uploaded. ObjectCount
                /// must not exceed the capacity the arrays were made with.
                /// </summary>
                public int ObjectCount;
                public VertexBufferBinding instanceVB;
                public VertexBufferBinding[] vbBindings = new VertexBufferBinding[2];

                public Instance(int capacity)
                {
                    objectInstances = new ObjectInstance[capacity];
                    // An instance frequency of 1 advances this buffer by one element per drawn
                    // instance, not per vertex.
                    instanceVB = new VertexBufferBinding(new DynamicVertexBuffer(Program.game.GraphicsDevice, ObjectInstance.VertexDeclaration, capacity, BufferUsage.WriteOnly), 0, 1);
                }

                // 今回のインスタンスを転送し、その開始位置を返す
                public int SetData()
                {
                    ((DynamicVertexBuffer)instanceVB.VertexBuffer).SetData(objectInstances, 0, ObjectCount, SetDataOptions.Discard);
                    // Discard replaces the whole buffer on each upload, so this frame's instances
                    // always begin at element 0.
                    return 0;
                }
            }
        }

        // 描画範囲
        public class DrawFloorArea
        {
            public int floorBegin;
            public int floorEnd;
            public Vector3 offsetBegin;
            public Vector3 offsetEnd;
            public int sizeBegin;
            public int sizeEnd;

            public void Reset()
            {
                floorBegin = 0;
                floorEnd = 0;
                offsetBegin = Vector3.Zero;
                offsetEnd = Vector3.Zero;
                sizeBegin = 0;
                sizeEnd = 0;
            }

            // 先頭を変えたときtrue
            public bool ChangeBegin(int i)
            {
                // Returning false for an unchanged index lets a caller tell whether the start
                // actually moved. ChangeEnd, by contrast, always overwrites and reports nothing.
                if (i == floorBegin)
                {
                    return false;
                }
                floorBegin = i;
                return true;
            }

            public void ChangeEnd(int i)
            {
                floorEnd = i;
            }
        }

        // チェックポイント通過順
        public class CheckPointState
        {
            public CharacterBase[] index;

            public CheckPointState(int playerNum)
            {
                // Has one slot per player. Every slot starts null.
                index = new CharacterBase[playerNum];
            }
        }

        // 浮島の当たり判定
        public class FloorCollisionList
        {
            public Vector3[] pos;
            public Plane[] plane;
            public Block[] block;
            public BoundingBox boundingBox;

            public class Plane
            {
                public enum NormalType
                {
                    Up,
                    Down,
                    Left,
                    Right
                }

                public int meshIndex;
                public int meshPartsIndex;
                /// <summary>
                /// Three short indices describe one triangle, which limits any index to 32767.
                /// </summary>
                public short[] face = new short[3];
                public MaterialType material;
                /// <summary>
                /// Holds an integer priority stored next to the material; this type does not read
                /// it.
                /// </summary>
                public int materialAlgoPriority;
                public Vector3 normal;
                public BoundingSphere boundingSphere;
                public BoundingBox boundingBox;
                public Rectangle collisionArea;
                public NormalType normalType;
                public Block block;
            }

            public class Block
            {
                public string name;
                public List<Plane> plane;
                public int index;
                public BoundingSphere boundingSphere;
                public BoundingBox boundingBox;
                /// <summary>
                /// Stores start/end pairs built by the PlaneCollisionArea constructor; the
                /// constructor's first argument becomes rectLeftMin and its second becomes
                /// rectRightMax.
                /// </summary>
                public PlaneCollisionArea[] planeCollisionArea;

                public Block(string name, int capacity)
                {
                    this.name = name;
                    plane = new List<Plane>(capacity);
                }

                public struct PlaneCollisionArea
                {
                    public int rectLeftMin;
                    public int rectRightMax;

                    public PlaneCollisionArea(int start, int end)
                    {
                        rectLeftMin = start;
                        rectRightMax = end;
                    }
                }
            }

            public class CollisionAreaComparer : IComparer<Plane>
            {
                /// <summary>
                /// Sorts by the left edge and breaks ties by the right edge. For example,
                /// rectangles with left/right 10/30 and 10/20 come out as 10/20 first. Null planes
                /// are not handled and would throw.
                /// </summary>
                public int Compare(Plane x, Plane y)
                {
                    if (x.collisionArea.Left != y.collisionArea.Left)
                    {
                        return x.collisionArea.Left.CompareTo(y.collisionArea.Left);
                    }
                    return x.collisionArea.Right.CompareTo(y.collisionArea.Right);
                }
            }
        }

        // エディット用の浮島サムネイル
        public class CourseEditData
        {
            public RenderTarget2D floorRenderTexture;
            public Effect normalMapEffect;
        }
    }
}
