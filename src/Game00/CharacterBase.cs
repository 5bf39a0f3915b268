/*
 * Drives one racing character: it owns the avatar model and its animation clips, a velocity model
 * with friction and gravity, a state machine that picks clips, and the map collision that grounds
 * the character and, for computer-run characters, casts look-ahead rays. Each frame, UpdateBefore
 * commits the pending state and snapshots the old position, then Update runs the grounding
 * counter, state checks, the input hooks, movement and display smoothing. Update reads
 * groundEnable in UngroundCheck and MoveUpdate and then clears it, so only a CollisionMap or
 * SetGroundState call made after Update can mark the character grounded for the next frame.
 * ChangeState writes only stateNext, so a new state takes effect at the next UpdateBefore. The
 * render resources let the model be drawn into its own texture and shown as a billboard in two
 * alpha-tested passes, and derived classes supply input, material effects, course-out, attacks and
 * scoring through the abstract and virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using AsLib;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using System.Runtime.CompilerServices;

namespace Main.Game00
{
    /// <summary>
    /// Derived classes must implement the six abstract hooks; Update and UpdateEnd call them at
    /// fixed points in the frame, so each hook sees the state left by the steps before it.
    /// </summary>
    public abstract class CharacterBase
    {
        #region Field

        // 基本ステータス
        protected const float MetreSize = 30f;          // 1mを何ドット単位にするか
        /// <summary>
        /// Both point tables have four entries, one per finishing position; any code that indexes
        /// them by a place number must keep that number between 0 and 3.
        /// </summary>
        public readonly int[] PointCheckPointRank = new int[] { 400, 200, 100, 50 };        // チェックポイントを順位ごとに通過したときのポイント
        public readonly int[] PointGoalRank = new int[] { 2000, 1000, 500, 250 };            // ゴールを順位ごとに通過したときのポイント

        // 定数
        protected const float Gravity = -0.08172209f;                           // 重力
        protected const float CourseOutX = -275f;       // これより手前には下がっていかない
        protected const float CourseReturnX = -260f;    // 復帰ポイントX
        protected const float CourseReturnY = 150f;     // 復帰ポイントY
        protected const float CourseReturnVecX = 8f;    // 復帰移動ベクトルX
        protected const float CourseReturnVecY = 2f;    // 復帰移動ベクトルY

        protected const float BoostGageAutoAdd = 0.0005f;                       // 走ってるだけでゲージ増える
        protected const float BoostGageCourseOutAdd = 0.5f;                     // コースアウトで加算されるゲージ量

        public const int BoostStartNum = 1;                                     // ブースト開始に必要なゲージ数

        protected const float RunSpeed = 4f * 0.1f;                             // 走り時のデフォ加速度
        protected const float RunAddSpeed = 4f * 0.075f;                        // 走り時に加算する加速度（前へ)
        /// <summary>
        /// MoveUpdate caps forward speed at RunMaxSpeed + RunMaxAddSpeed × addMax, which is 4 + 2 ×
        /// addMax; with addMax = 0.5 the cap is 5, and during an attack addMax is 0, so the cap is
        /// 4.
        /// </summary>
        protected const float RunMaxSpeed = 4f * 1f;                            // 走りの最大速度
        protected const float RunMaxAddSpeed = 4f * 0.5f;                       // 走りの追加最大速度
        protected const float MoveZSpeed = 4f * 0.5f;                           // Z軸の移動速度(レーン変更した後の移動速度)
        protected const float JumpAddSpeed = 4f * 0.0075f;                      // ジャンプの初速(上へ)
        protected const float JumpZSpeed = 4f * 0.0125f;                        // ジャンプの初速(真っ直ぐ飛ぶと滑るのでほんの少しだけ下に下がっていくようにする)

        /// <summary>
        /// MoveUpdate multiplies vec.X by this every grounded frame, so a forward speed of 4 drops
        /// to 3.6 after one frame with no input pushing it back up.
        /// </summary>
        protected const float SlowDownSpeed = 0.9f;                             // 減速する要因が発生した時の減速率
        /// <summary>
        /// Applied to vec.X only outside the 0.2 s to 0.333 s part of an attack clip, so the
        /// character slides almost freely during the strike and loses 1% per frame around it.
        /// </summary>
        protected const float AttackSlowDownSpeed = 0.99f;                      // 攻撃モーション中の減速率
        /// <summary>
        /// Multiplied into the normal rate on Mat_Slow floors: on the ground 0.9 × 0.8 = 0.72, so a
        /// speed of 4 becomes 2.88 after one frame.
        /// </summary>
        protected const float SlowMaterialSlowDownSpeedAdd = 0.8f;              // 減速床で通常減速率に乗算する値

        protected const float BoostRateSpeed = 2f;                              // ブースト時の移動速度倍率
        protected const float BoostJumpRateSpeed = 1.25f;                       // ブースト時のジャンプ初速倍率

        /// <summary>
        /// IsGround stays true while ungroundCount is below this value, so a character must miss
        /// floor contact for six updates in a row before it counts as airborne; this absorbs
        /// single-frame gaps at floor seams.
        /// </summary>
        protected const int UnGroundCountNum = 6;       // この数値以上フレーム床に触れてなかったら、床から離れたことにする

        /// <summary>
        /// Window size of the RollingAverage in clockDelta, which is created only when a network
        /// session exists.
        /// </summary>
        protected const int PacketClockDeltaNum = 100;  // パケットの時刻差の平均を出すために、いくつのデータを用意するか

        /// <summary>
        /// Side length of the square render target and the billboard width and height passed to the
        /// sprite effect; changing it resizes both together.
        /// </summary>
        protected const int RenderTextureSize = 256;        // テクスチャアイコンを描画する時のテクスチャのサイズ
        protected const int RenderSpriteSize = 256;        // テクスチャアイコンを描画する時のテクスチャのサイズ

        #region ポイント

        public const int PointCourseOut = -100;         // コースアウト時にマイナスされるポイント
        public const int PointAttack = 100;             // 攻撃を当てた時に加算されるポイント
        public const int PointDown = -100;              // ダウン時にマイナスされるポイント
        public const int PointDownFloor = -20;          // 床が崩れることによってマイナスされるポイント

        #endregion
        #region モデル用

        /// <summary>
        /// Shared by every instance. LoadStaticDataThread must have filled it before any
        /// CreateModel call, because SetMotionModel builds the motion model from it.
        /// </summary>
        private static Model loadStaticModel;

        #endregion
        #region 状態を示すフィールド

        public GameMain screen;                             // ゲーム進行を管理するインスタンス
        public int index;                                   // 自分がどのキャラであるかを示すインデックス番号（ローカルのネットワーク番号？）
        public bool com;                                    // コンピューターがゲームを進行しているキャラならtrue

        public enum AlgoType
        {
            Player,                                           // プレイヤー側から動かす
            Com,                                        // コンピューターが計算する

            // ネットワーク通信で
            Enemy,                                      // リモートで入力を受け取る
        }
        /// <summary>
        /// In this class only AlgoType.Com changes behaviour: it enables the look-ahead rays in
        /// CollisionMap. The other values are not distinguished here.
        /// </summary>
        public AlgoType algoType;                           // 計算方法が異なるが...

        #endregion
        #region モデル

        public AsAvatarModel model;                         // キャラが動かすモデル
        /// <summary>
        /// Copied from the renderer's ambient colour in CreateModel, so it keeps the value in force
        /// at creation.
        /// </summary>
        public Vector3 AvatarAmbientLightColor;             // アバターの環境ライト(影の濃さ調整に使用する)

        #endregion
        #region 移動関係

        public Vector3 pos;                                 // 位置
        public Vector3 rot;                                 // 回転
        public Vector3 vec;                                 // 移動ベクトル
        /// <summary>
        /// MoveUpdate takes its dot product with +X to raise or lower the speed cap, and
        /// CollisionMap takes its dot product with the contact normal to decide whether a hit
        /// counts as ground.
        /// </summary>
        public Vector3 up;                                  // 移動先算出用の上方向（フィールドに対する垂直方向とは限らない）

        /// <summary>
        /// Snapshot taken in UpdateBefore; CollisionMap uses pos - posbef as this frame's motion
        /// direction when it pushes velocity out of a surface.
        /// </summary>
        public Vector3 posbef;                              // 前のフレームの位置

        /// <summary>
        /// Passed to the model as SynthesisInterpolationRate in SetStateModel, so it selects the
        /// blend between the two synthesis clips of the current state.
        /// </summary>
        public float swayX;                                 // ブレをX軸に加える

        // 移動補間用
        public float currentSmoothing;                      // 現在の移動補間タイム(0 - 1)
        public Vector3 smoothingPos;                        // 描画時利用する位置情報
        public Vector3 smoothingPosPrev;                    // 描画時利用する位置情報(1フレーム前Ver)
        public float smoothingSwayX;                        // 描画時利用するSwayX情報
        public float smoothingSwayXPrev;                    // 描画時利用するSwayX情報(1フレーム前Ver)

        // ネットプレイ用
        public Vector3? posAddNext;                         // 次のフレームに加算する座標
        public Vector3? vecNext;                            // 次のフレームに代入する移動ベクトル

        /// <summary>
        /// GetOffsetMatrixOne measures the motion a standing character passes on as the model's
        /// current world translation minus this translation.
        /// </summary>
        public Matrix worldPrev;                            // 前回の座標
        /// <summary>
        /// Set by collision and cleared near the end of Update; while it is false, MoveUpdate
        /// applies gravity and UngroundCheck counts up.
        /// </summary>
        public bool groundEnable;                           // 地面に触れてると判定していい状態
        protected bool collisionEnable;                     // 地面と衝突したと判定していい状態
        /// <summary>
        /// Holds the world-space triangle of the pass-0 contact that CollisionMap kept, meaning the
        /// one with the smallest penetration.
        /// </summary>
        protected Vector3[] mapCollsionPrimitive;           // 触れた地面の床壁を構成する三角
        protected Vector3 mapCollsionNormal;                // 法線ベクトル
        /// <summary>
        /// Holds the highest-valued material among every triangle touched in pass 0, which is not
        /// always the material of the kept triangle. MoveUpdate reads it to choose friction.
        /// </summary>
        protected Map.MaterialType mapCollsionMaterial;     // 乗っている床の材質

        /// <summary>
        /// Together with mapCollsionFloorIndex, lets GroundOffsetUpdate ask the map how this plane
        /// moved, so the character rides moving floors.
        /// </summary>
        protected Map.FloorCollisionList.Plane mapCollsionPlane;            // 衝突している床ブロックの材質
        /// <summary>
        /// The other character being stood on. GroundOffsetUpdate uses it only when no map plane is
        /// recorded, and CollisionMap clears it whenever it records a map contact.
        /// </summary>
        protected CharacterBase mapCollsionCharBase;        // 衝突しているキャラ
        /// <summary>
        /// Counts consecutive updates without floor contact; it is compared with UnGroundCountNum
        /// by IsGround.
        /// </summary>
        protected int ungroundCount;                        // 床に触れてない状態が続いている時に使う判定用カウント

        /// <summary>
        /// Ten slots, of which only indices 2, 4, 6 and 8 hold spheres (front, left, right, back);
        /// any code reading it must expect null in the other slots.
        /// </summary>
        public AsCollision.Sphere[] attackCollsion;         // 通常攻撃の判定
        public AsCollision.Sphere jumpAttackCollsion;       // ジャンプ攻撃の判定
        public AsCollision.Capsule charCollsion;            // キャラ同士の判定
        /// <summary>
        /// Base box in character space. UpdateMapCollisionCalc copies it into mapCollsionCalc, then
        /// rotates, offsets and updates that copy for each collision pass.
        /// </summary>
        public AsCollision.OBB mapCollsion;                 // マップ判定
        /// <summary>
        /// -1 means the character is not resting on a map plane, and GroundOffsetUpdate then falls
        /// back to mapCollsionCharBase.
        /// </summary>
        protected int mapCollsionFloorIndex = -1;           // 接触している床のインデックス
        /// <summary>
        /// Written by MapCharAreaFloorUpdate; CollisionMap tests the downward ray against this
        /// floor and its two neighbours.
        /// </summary>
        public int mapCharAreaFloorIndex;                   // キャラの周辺付近の床タイプ
        public bool goalDone;                               // ゴールしたか否か

        // 計算用
        protected AsCollision.Sphere attackCollsionCalc = new AsCollision.Sphere();
        protected AsCollision.Capsule charCollsionCalc = new AsCollision.Capsule();
        protected AsCollision.Capsule enemyCollsionCalc = new AsCollision.Capsule();
        protected AsCollision.OBB mapCollsionCalc = new AsCollision.OBB();
        protected Vector3[] mapCollsionTriV = new Vector3[3];

        /// <summary>
        /// Per-character candidate flags for the broad phase of CollisionMap, sized from the map
        /// when it is built.
        /// </summary>
        public class MapCollisionCalcData
        {
            /// <summary>
            /// One flag per floor. In pass 0 it becomes true only if at least one block flag for
            /// that floor is true, and pass 1 reuses the result.
            /// </summary>
            public bool[] floorCalcEnableFlag;
            /// <summary>
            /// Indexed as [floor][block.index]; every inner array length equals that floor's block
            /// count.
            /// </summary>
            public List<bool[]> blockCalcEnableFlag;

            /// <summary>
            /// Scratch triangle that receives a floor triangle after it is moved into world space
            /// for the OBB test.
            /// </summary>
            public Vector3[] triV;
            public MapCollisionCalcData(Map map)
            {
                // Array sizes follow map.floorList, so FloorListDataRefresh must run again
                // whenever that list changes, or CollisionMap will index past the end.
                floorCalcEnableFlag = new bool[map.floorList.Count];
                blockCalcEnableFlag = new List<bool[]>(map.floorList.Count);
                for (int i = 0; i < map.floorList.Count; i++)
                {
                    blockCalcEnableFlag.Add(new bool[map.floorList[i].block.Length]);
                }
                triV = new Vector3[3];
            }
        }
        public MapCollisionCalcData mapCollsionCalcData;

        #endregion
        #region ゲーム進行

        /// <summary>
        /// Reset to 0 by RetryGame.
        /// </summary>
        protected int checkPointIndex;                          // チェックポイントを通ったか否か判定用のインデックス(0-)
        /// <summary>
        /// -1 means no item floor has been recorded yet; RetryGame restores it.
        /// </summary>
        public int itemFloorLastGetFloorIndex = -1;             // 最後にアイテムを取った床のインデックス

        #endregion
        #region 影

        /// <summary>
        /// UpdateBefore copies shadowPosNext into this field, so the shadow uses the downward-ray
        /// hit from the previous CollisionMap.
        /// </summary>
        public Vector3 shadowPos;                               // 影を描画する位置
        /// <summary>
        /// Set at the end of CollisionMap to the downward-ray hit point, lowered by 0.001; it
        /// becomes Vector3.Zero when that ray hit nothing.
        /// </summary>
        public Vector3 shadowPosNext;                           // 影を次に描画する位置

        #endregion
        #region キャラ同士の位置感知判定

        /// <summary>
        /// World matrix of the neck bone, refreshed in UpdateBefore. It lies in scrolled render
        /// space, so CollisionMap adds the scroll offset back before using it.
        /// </summary>
        public Matrix avatarRootMatrix;                         // アバターの座標

        #endregion
        #region モーションブラー

        /// <summary>
        /// Update advances the start time by each frame's elapsed time until it reaches the end
        /// time, so the effect runs for the gap between the two values.
        /// </summary>
        protected TimeSpan motionBlurStartTime;
        protected TimeSpan motionBlurEndTime;

        #endregion
        #region 当るかな判定(あたるかな？)

        /// <summary>
        /// Incremented at the end of every CollisionMap call; the look-ahead rays for Com
        /// characters run only when it is even, so they run every other call.
        /// </summary>
        public int algoCollsionCount;

		/// <summary>
		/// Result of one look-ahead ray: the nearest plane found, its floor, its normal and its
		/// distance along the ray.
		/// </summary>
		protected struct AlgoCollisionResult
		{
			public int floorIndex;
			public Map.FloorCollisionList.Plane plane;
			public Vector3 planeNormal;
			public float length;
			/// <summary>
			/// Sets the no-hit sentinels. Length is set to float.MaxValue so that any real hit is
			/// shorter, and the normal defaults to straight up.
			/// </summary>
			public void Init()
			{
				floorIndex = -1;
				plane = null;
				planeNormal = Vector3.UnitY;
				length = float.MaxValue;
			}
			/// <summary>
			/// True only after a ray has actually recorded a plane.
			/// </summary>
			public bool IsEnable()
			{
				return floorIndex >= 0 && plane != null;
			}
            /// <summary>
            /// Returns int.MinValue without a plane, so any real plane's priority ranks above an
            /// empty result.
            /// </summary>
            public int MaterialPriority()
            {
                if (plane == null)
                {
                    return int.MinValue;
                }
                return plane.materialAlgoPriority;
            }
		}
		/// <summary>
		/// The three horizontal rays: straight along +X and 45° to either side in the XZ plane.
		/// Each value indexes algoCollsionFront and the matching ray arrays.
		/// </summary>
		protected enum AlgoFrontSearchType
		{
			Front,
			FrontRight,
			FrontLeft,
			Total,
		}
		protected AlgoCollisionResult[] algoCollsionFront;
		/// <summary>
		/// Five rays that probe the floor ahead and to the sides. The first three slope downward
		/// along +X and the last two point straight down; each value indexes algoCollsionFloor.
		/// </summary>
		protected enum AlgoFloorSearchType
		{
			Front,
			FarRight,
			FarLeft,
			DownRight,
			DownLeft,
			Total,
		}
		protected AlgoCollisionResult[] algoCollsionFloor;
		protected bool algoCollsionEffectUp;
		protected bool algoCollsionEffectDown;

        /// <summary>
        /// Each ray passes through three stages: Base in world space, FloorLocal after subtracting
        /// the floor origin and dividing Y by the floor scale, and BlockLocal after the inverse
        /// block transform. Lengths 3 and 5 must equal the Total members of the search enums.
        /// </summary>
        protected Ray[] mapCollisionAlgoFrontRayBaseCalc = new Ray[3];
        protected Ray[] mapCollisionAlgoFrontRayFloorLocalCalc = new Ray[3];
        protected Ray[] mapCollisionAlgoFrontRayBlockLocalCalc = new Ray[3];
        protected Ray[] mapCollisionAlgoFloorRayBaseCalc = new Ray[5];
        protected Ray[] mapCollisionAlgoFloorRayFloorLocalCalc = new Ray[5];
        protected Ray[] mapCollisionAlgoFloorRayBlockLocalCalc = new Ray[5];

        #endregion
        #region ウニョウニョさせるために「ひとまず描画しちゃう」ように

        /// <summary>
        /// The model is drawn into this 256×256 target by DrawRenderTexture, and the sprite effect
        /// samples it as Texture1.
        /// </summary>
        public RenderTarget2D render1RT;
        protected AsLib.AsCamera renderCamera;
        /// <summary>
        /// Four corners in triangle-strip order. ChangeSpriteColor rewrites their colour and
        /// uploads them again.
        /// </summary>
        protected VertexBuffer renderVertexBuffer;
        protected VertexPositionColorTexture[] renderVertices;
        /// <summary>
        /// A clone, so the per-character parameters set here (Texture1, matrices,
        /// AlphaTestDirection) do not overwrite those of other characters that load the same
        /// effect.
        /// </summary>
        protected Effect charPrimitiveEffect;

        #endregion
        #region 状態を示すフィールド

        /// <summary>
        /// The member order defines the ranges in STATE_SEPALETE, and each name must match an
        /// animation clip, because CreateModel looks clips up by ToString().
        /// </summary>
        public enum STATE
        {
            Stand,             // 待機状態
            Run,               // 地上をはしっている状態
            Landing,           // 着地した直後
            Jump,              // ジャンプ可能な状態（空中をはしってる状態）
            AttackFront,       // 地上で攻撃中
            AttackLeft,        // 地上で攻撃中
            AttackRight,       // 地上で攻撃中
            AttackBack,        // 地上で攻撃中
            JumpAttack,        // 空中で攻撃中
            DownFront,         // ダウン中（正面）
            DownBack,          // ダウン中（背面）
            DownLoopFront,     // ダウン中（正面）
            DownLoopBack,      // ダウン中（背面）
            DownNowFront,      // ダウン中（正面）
            DownNowBack,       // ダウン中（背面）
            DownUpFront,       // ダウン中（正面）
            DownUpBack,        // ダウン中（背面）
            Total,             // 状態数
        }

        /// <summary>
        /// 状態をグループごとに区切るための列挙
        /// </summary>
        public enum STATE_SEPALETE
        {
            /// <summary>
            /// Each group is the half-open range Begin &lt;= state &lt; End in STATE's numeric
            /// order. Ground covers Stand, Run and Landing, and Jump covers only Jump; inserting or
            /// reordering STATE members shifts these groups.
            /// </summary>
            GroundBegin = (int)STATE.Stand,
            GroundEnd = (int)STATE.Jump,

            JumpBegin = (int)STATE.Jump,
            JumpEnd = (int)STATE.AttackFront,

            AttackBegin = (int)STATE.AttackFront,
            AttackEnd = (int)STATE.JumpAttack,

            JumpAttackBegin = (int)STATE.JumpAttack,
            JumpAttackEnd = (int)STATE.DownFront,

            DownBegin = (int)STATE.DownFront,
            /// <summary>
            /// Down covers DownFront, DownBack, DownLoopFront and DownLoopBack; DownNow covers the
            /// two DownNow states, and DownUp covers the two DownUp states.
            /// </summary>
            DownEnd = (int)STATE.DownNowFront,

            DownNowBegin = (int)STATE.DownNowFront,
            DownNowEnd = (int)STATE.DownUpFront,

            DownUpBegin = (int)STATE.DownUpFront,
            DownUpEnd = (int)STATE.Total,
        }

        /// <summary>
        /// Changed only in UpdateBefore, when it takes the value of stateNext and starts the
        /// matching clip.
        /// </summary>
        public STATE state;                 // 現在の状態
        /// <summary>
        /// Written by ChangeState; all transitions chosen during one update are committed together
        /// at the next UpdateBefore, and the last one written wins.
        /// </summary>
        public STATE stateNext;             // 次に移行する状態
        /// <summary>
        /// Indexed by (int)STATE, one clip per state.
        /// </summary>
        public AnimationClip[] animClip;    // アニメ再生データ配列
        /// <summary>
        /// Each pair holds the two clips that the model blends by swayX while in Stand, Run or
        /// Jump.
        /// </summary>
        public AnimationClip[] animClipStandSynthesis;
        public AnimationClip[] animClipRunSynthesis;
        public AnimationClip[] animClipJumpSynthesis;
        public AsLib.AsAvatarModel.DominantArm dominantArm;
        /// <summary>
        /// ChangeDominantArm writes only this Next value, in the same way ChangeState writes only
        /// stateNext.
        /// </summary>
        public AsLib.AsAvatarModel.DominantArm dominantArmNext;

        public TimeSpan stateTime;            // その状態になって何秒たったかを数えるカウンター

        #endregion
        #region 演出

        /// <summary>
        /// Counts calls to AddSmokeParticle so that only every third call emits smoke.
        /// </summary>
        protected int smokeParticleCount;

        #endregion
        #region ネットワーク処理

        public float packetSendTime;                // 最後にパケットを送信してからの秒数を記録

        public TimeSpan latency;                    // 通信遅延時間

        /// <summary>
        /// Null when the character was created without a network session.
        /// </summary>
        public RollingAverage clockDelta;           // ローカルとリモートのPC時刻差を

        // キャラが持つ状態のデータ
        public struct CharacterState
        {
            public Vector3 pos;
            public Vector3 vec;
            public float swayX;
            public byte state;
            public byte dominantArm;
            // パッド入力
            public bool padRun;
            public Vector2 padLs;
        }
        /// <summary>
        /// The constructor fills it from the starting pos, vec and swayX.
        /// </summary>
        public CharacterState sendState;

        #endregion
        #endregion
        #region Method

        #region 派生クラスで実装する処理

        /// <summary>
        /// Called from Update after CollisionMaterialUpdate, so it sees this frame's moved
        /// position.
        /// </summary>
        protected abstract void CourseOutCheck(GameTime gameTime);
        protected abstract void HandleInput(GameTime gameTime);
        /// <summary>
        /// Runs after UpdateComAlgorithm and before MoveUpdate, so any velocity change it makes is
        /// applied in the same frame.
        /// </summary>
        protected abstract void InputUpdate(GameTime gameTime);
        /// <summary>
        /// Runs right after MoveUpdate and reads the material recorded by the last CollisionMap
        /// pass.
        /// </summary>
        protected abstract void CollisionMaterialUpdate(GameTime gameTime);
        /// <summary>
        /// Called first in UpdateEnd, before the ground offset moves the character.
        /// </summary>
        public abstract void CollisionAttack(GameTime gameTime);
        public abstract void CollisionCharEffect(GameTime gameTime);

        #endregion
        #region インスタンス作成・初期化関係

        /// <summary>
        /// キャラクター生成時に共通で生成するモデルやモーション等を非同期で生成する
        /// </summary>
        /// <param name="loadStaticContent"></param>
        public static void LoadStaticDataThread(Microsoft.Xna.Framework.Content.ContentManager loadStaticContent)
        {
            // Must finish before any CreateModel call, since that method hands this model to
            // SetMotionModel.
            loadStaticModel = loadStaticContent.Load<Model>("Game00/AvatarBone");
        }

        /// <summary>
        /// Expects s.map to be loaded and Program.game's graphics device to exist, because it sizes
        /// the collision flags from the map and creates GPU resources.
        /// </summary>
        public CharacterBase(GameMain s, int ix)
        {
            this.screen = s;
            this.index = ix;

            this.pos = Vector3.Zero;
            this.rot = Vector3.Zero;
            this.vec = Vector3.Zero;
            this.up = Vector3.Up;
            this.smoothingPos = pos;
            this.smoothingPosPrev = pos;

            this.groundEnable = false;
            this.collisionEnable = false;

            this.mapCollsionPrimitive = new Vector3[3];
            this.mapCollsionNormal = Vector3.Up;
            this.mapCollsionMaterial = Map.MaterialType.Mat_Normal;

            this.ungroundCount = 0;
            // Spheres are offsets in character space with radii 12, 8, 10 and 12; the null slots
            // are part of the layout.
            this.attackCollsion = new AsCollision.Sphere[]
            {
                null,
                null,
                new AsCollision.Sphere(new Vector3( -0f,   0f,  7f), 12f),  // Front
                null,
                new AsCollision.Sphere(new Vector3(-12f,   0f,  0f),  8f),  // Left
                null,
                new AsCollision.Sphere(new Vector3( 14f,   0f,  0f), 10f),  // Right
                null,
                new AsCollision.Sphere(new Vector3( -0f,   0f, -7f), 12f),  // Back
                null,
            };

            // Sits 10 forward and 18 below the centre with radius 6.
            this.jumpAttackCollsion = new AsCollision.Sphere(new Vector3(10f, -18f, 0f), 6f);

            // The capsule spans Y -18 to 18, a height of 36; CollisionMap raises its floor rays by
            // half of that, 18.
            charCollsion = new AsCollision.Capsule();
            charCollsion.posA = new Vector3(0f, -18f, 0f);
            charCollsion.posB = new Vector3(0f, 18f, 0f);
            charCollsion.radius = 6f;

            // The box centre sits 18 above the character origin.
            this.mapCollsion = new AsCollision.OBB();
            this.mapCollsion.pos.Y = 18f;
            this.mapCollsion.length[0] = 7f;
            // The vertical length is copied from the centre height, so changing pos.Y here also
            // changes the box height.
            this.mapCollsion.length[1] = this.mapCollsion.pos.Y;
            this.mapCollsion.length[2] = 6f;
            this.mapCollsion.Update();

            // Must run after screen is assigned, because it reads screen.map.
            FloorListDataRefresh();


            // Struct arrays start zeroed; a zero length would reject every hit in the "length > t"
            // tests, so each entry is given its sentinels with Init.
            this.algoCollsionFront = new AlgoCollisionResult[(int)AlgoFrontSearchType.Total];
            for (int i = 0; i < algoCollsionFront.Length; i++)
			{
                algoCollsionFront[i].Init();
            }
            this.algoCollsionFloor = new AlgoCollisionResult[(int)AlgoFloorSearchType.Total];
            for (int i = 0; i < algoCollsionFloor.Length; i++)
			{
                algoCollsionFloor[i].Init();
            }


            // The render target, the vertex buffer and the cloned effect are disposed in
            // UnloadContent.
            render1RT = new RenderTarget2D(Program.game.GraphicsDevice, RenderTextureSize, RenderTextureSize,
            false, SurfaceFormat.Color, DepthFormat.Depth24, Program.game.presentationParameters.MultiSampleCount,
            RenderTargetUsage.DiscardContents);
            // Separate camera for the texture render; DrawRenderTexture copies the main camera
            // into it each time and then moves it.
            renderCamera = new AsLib.AsCamera();
            renderVertexBuffer = new VertexBuffer(Program.game.GraphicsDevice, typeof(VertexPositionColorTexture), 4, BufferUsage.None);
            renderVertices = new VertexPositionColorTexture[4];
            // Corner positions stay at zero, and only the texture coordinates differ: (0,0),
            // (1,0), (0,1), (1,1) is the triangle-strip order of one quad.
            renderVertices[0] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0, 0));
            renderVertices[1] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1, 0));
            renderVertices[2] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(0, 1));
            renderVertices[3] = new VertexPositionColorTexture(Vector3.Zero, Color.White, new Vector2(1, 1));
            renderVertexBuffer.SetData(renderVertices);
            // ContentManager returns one shared Effect instance per asset name, so Clone gives
            // this character its own parameter set.
            this.charPrimitiveEffect = Program.game.Content.Load<Effect>("Shader/DeferredShading/CharPrimitive").Clone();
            this.charPrimitiveEffect.Parameters["Texture1"].SetValue(render1RT);
            this.charPrimitiveEffect.Parameters["BillboardWidth"].SetValue(RenderTextureSize);
            this.charPrimitiveEffect.Parameters["BillboardHeight"].SetValue(RenderTextureSize);
            this.charPrimitiveEffect.CurrentTechnique = charPrimitiveEffect.Techniques["CharPrimitive"];

            // Networked games get a clock-delta window and start with half-weight smoothing;
            // offline games leave currentSmoothing at 0, so SetStateModel shows pos directly.
            if (screen.networkSession != null)
            {
                clockDelta = new RollingAverage(PacketClockDeltaNum);
                currentSmoothing = 0.5f;
            }

            // Starts the send snapshot and the smoothing history at the spawn values, so the first
            // smoothed frame does not slide in from the origin.
            sendState.pos = pos;
            sendState.vec = vec;
            sendState.swayX = swayX;
            smoothingPos = pos;
            smoothingPosPrev = pos;
            smoothingSwayX = swayX;
            smoothingSwayXPrev = swayX;
        }

        /// <summary>
        /// ゲームリトライを行う
        /// </summary>
        public virtual void RetryGame(Vector3 p)
        {
            // Places the character at p and clears the race progress fields; the Stand clip starts
            // only at the next UpdateBefore, because ChangeState writes only stateNext.
            pos = p;
            vec = Vector3.Zero;
            swayX = 0;
            ChangeState(STATE.Stand);
            goalDone = false;
            itemFloorLastGetFloorIndex = -1;
            checkPointIndex = 0;
            checkPointFloorIndex = -1;
        }

        /// <summary>
        /// キャラクター生成時に共通で生成するモデルやモーション等を生成する
        /// </summary>
        /// <param name="AvatarDescription">アバターの外見データ</param>
        protected void CreateModel(byte[] AvatarDescription)
        {
            // Requires loadStaticModel to be loaded already; every clip lookup below throws
            // KeyNotFoundException if the skinning data lacks a clip with that name.
            model = new AsAvatarModel(AvatarDescription);

            model.SetMotionModel(loadStaticModel);

            model.Renderer.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f);

            model.Renderer.LightColor = new Vector3(0.9f, 0.9f, 0.9f);

            AvatarAmbientLightColor = model.Renderer.AmbientLightColor;

            model.Renderer.LightDirection = new Vector3(0f, -1f, 0f);

            // Scales the avatar to 2/7 of its size and copies the same scale to the motion model
            // so both skeletons match.
            model.scale = new Vector3(2f / 7, 2f / 7, 2f / 7); // 縮める
            model.motionModel.scale = model.scale;

            model.StartClip("Stand");

            animClip = new AnimationClip[(int)STATE.Total];
            animClipStandSynthesis = new AnimationClip[2];
            animClipRunSynthesis = new AnimationClip[2];
            animClipJumpSynthesis = new AnimationClip[2];

            // Looks up one clip for each STATE member by its name, so the clip set must include
            // every name from Stand to DownUpBack.
            for (int i = 0; i < (int)STATE.Total; i++)
            {
                animClip[i] = model.motionModel.skinningData.AnimationClips[((STATE)i).ToString()];
            }

            // Index 0 holds the "4" clip and index 1 the "6" clip of each pair, and UpdateBefore
            // passes them in that order.
            animClipStandSynthesis[0] = model.motionModel.skinningData.AnimationClips["Stand4"];
            animClipStandSynthesis[1] = model.motionModel.skinningData.AnimationClips["Stand6"];

            animClipRunSynthesis[0] = model.motionModel.skinningData.AnimationClips["Run4"];
            animClipRunSynthesis[1] = model.motionModel.skinningData.AnimationClips["Run6"];

            animClipJumpSynthesis[0] = model.motionModel.skinningData.AnimationClips["Jump4"];
            animClipJumpSynthesis[1] = model.motionModel.skinningData.AnimationClips["Jump6"];

            // stateNext keeps its default value Stand (0), so the first UpdateBefore sees no
            // change and does not restart this clip.
            state = STATE.Stand;
            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(0.2), animClipStandSynthesis[0], animClipStandSynthesis[1]);

            // モーションモデル用表情の追加
            model.CreateDefaultMotionExpressionData();
            // Each entry binds one expression at time zero to the clip of the same name; clips not
            // named in these calls keep whatever CreateDefaultMotionExpressionData set.
            model.SetMotionExpressionData("Run", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.PhoneticFv,
                }),
            });
            // The 4 and 6 variants repeat the base clip's expression, so the face stays the same
            // whichever way swayX blends.
            model.SetMotionExpressionData("Run4", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.PhoneticFv,
                }),
            });
            model.SetMotionExpressionData("Run6", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.PhoneticFv,
                }),
            });
            model.SetMotionExpressionData("Jump", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.LookRight,
                    RightEye = AvatarEye.LookRight,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            model.SetMotionExpressionData("Jump4", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.LookRight,
                    RightEye = AvatarEye.LookRight,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            model.SetMotionExpressionData("Jump6", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.LookRight,
                    RightEye = AvatarEye.LookRight,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            // Landing uses fully angry eyes, brows and mouth, unlike the confused brows of the
            // attack clips.
            model.SetMotionExpressionData("Landing", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Angry,
                    RightEyebrow = AvatarEyebrow.Angry,
                    Mouth = AvatarMouth.Angry,
                }),
            });
            model.SetMotionExpressionData("AttackFront", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Angry,
                }),
            });
            model.SetMotionExpressionData("AttackLeft", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Angry,
                }),
            });
            model.SetMotionExpressionData("AttackRight", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Angry,
                }),
            });
            model.SetMotionExpressionData("AttackBack", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Angry,
                }),
            });
            model.SetMotionExpressionData("JumpAttack", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Angry,
                    RightEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Angry,
                }),
            });

            // All four knock-down clips (Down, DownNow, DownLoop) share one shocked expression.
            model.SetMotionExpressionData("DownFront", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Shocked,
                    RightEye = AvatarEye.Shocked,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            model.SetMotionExpressionData("DownBack", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Shocked,
                    RightEye = AvatarEye.Shocked,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            model.SetMotionExpressionData("DownNowFront", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Shocked,
                    RightEye = AvatarEye.Shocked,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            model.SetMotionExpressionData("DownNowBack", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Shocked,
                    RightEye = AvatarEye.Shocked,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            model.SetMotionExpressionData("DownLoopFront", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Shocked,
                    RightEye = AvatarEye.Shocked,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            model.SetMotionExpressionData("DownLoopBack", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Shocked,
                    RightEye = AvatarEye.Shocked,
                    LeftEyebrow = AvatarEyebrow.Confused,
                    RightEyebrow = AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Shocked,
                }),
            });
            // The two recovery clips share a confused face with raised brows.
            model.SetMotionExpressionData("DownUpFront", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Confused,
                    RightEye = AvatarEye.Confused,
                    LeftEyebrow = AvatarEyebrow.Raised,
                    RightEyebrow = AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Confused,
                }),
            });
            model.SetMotionExpressionData("DownUpBack", new AsAvatarModel.ExpressionData[]
            {
                new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()
                {
                    LeftEye = AvatarEye.Confused,
                    RightEye = AvatarEye.Confused,
                    LeftEyebrow = AvatarEyebrow.Raised,
                    RightEyebrow = AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Confused,
                }),
            });
        }

        /// <summary>
        /// Releases the render target, vertex buffer and cloned effect; DrawRenderTexture,
        /// DrawSprite and ChangeSpriteColor must not be called afterwards.
        /// </summary>
        public virtual void UnloadContent()
        {
            render1RT.Dispose();
            renderVertexBuffer.Dispose();
            charPrimitiveEffect.Dispose();
        }

        #endregion
        #region 更新処理
        /// <summary>
        /// Does nothing once the game is inactive or has reached the Result state, so clips stop
        /// changing from that point on.
        /// </summary>
        public virtual void UpdateBefore(GameTime gameTime)
        {
            if (this.screen.IsActiveGame && this.screen.state < GameMain.STATE.Result)
            {
                // Must come before any movement in this frame, because CollisionMap compares the
                // moved pos with this snapshot.
                this.posbef = this.pos;
                #region モデルのステート変更

                // Commits the transition chosen by the previous update; clips start only here,
                // never inside ChangeState.
                if (stateNext != state)
                {
                    state = stateNext;
                    switch (state)
                    {
                        // Stand, Run and Jump loop and start with their synthesis pair, blending
                        // in over 0.2 s.
                        case STATE.Stand:
                            model.LoopEnable = true;
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(0.2), animClipStandSynthesis[0], animClipStandSynthesis[1]);
                            break;
                        case STATE.Run:
                            model.LoopEnable = true;
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(0.2), animClipRunSynthesis[0], animClipRunSynthesis[1]);
                            break;
                        case STATE.Jump:
                            model.LoopEnable = true;
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(0.2), animClipJumpSynthesis[0], animClipJumpSynthesis[1]);
                            break;
                        // The airborne down loops repeat until StateChangeCheck sees the character
                        // land.
                        case STATE.DownLoopFront:
                        case STATE.DownLoopBack:
                            model.LoopEnable = true;
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(0.2));
                            break;
                        // Short one-shot clips blend in over 0.05 s so the landing or strike
                        // starts almost at once; StateChangeCheck waits for EndMotion to leave
                        // them.
                        case STATE.Landing:
                        case STATE.AttackFront:
                        case STATE.JumpAttack:
                            model.LoopEnable = false;
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(0.05));
                            break;
                        // All other states are one-shot with a 0.2 s blend; the down and recovery
                        // chains advance when EndMotion turns true.
                        default:
                            model.LoopEnable = false;
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(0.2));
                            break;
                    }
                }
                #endregion

                // Takes the hit point stored by the last CollisionMap, so the drawn shadow lags
                // the collision by one step.
                shadowPos = shadowPosNext;
                // Refreshes the neck matrix that CollisionMap uses to shift its downward ray under
                // the visible body.
                model.BoneWorldMatrix(AvatarBone.Neck, ref avatarRootMatrix);
            }
        }

        /// <summary>
        /// モデルのアニメーションや状態設定を行う
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            // Only the motion-blur timer keeps running after the Result state begins; everything
            // else in the first block stops.
            if (this.screen.IsActiveGame)
            {
                if (this.screen.state < GameMain.STATE.Result)
                {
                    // The order matters: grounding is counted before the state check so that
                    // IsGround reflects the last collision, input comes before movement, and
                    // course-out and checkpoint checks see the moved position.
                    UngroundCheck();
                    BoostGageCheck();
                    StateChangeCheck(gameTime);
                    UpdateComAlgorithm();
                    InputUpdate(gameTime);
                    MoveUpdate(gameTime);
                    CollisionMaterialUpdate(gameTime);
                    CourseOutCheck(gameTime);
                    CheckPointCheck(gameTime);

                    // Cleared here so the next UngroundCheck finds them true only if a collision
                    // call after this point sets them again.
                    groundEnable = false;
                    collisionEnable = false;
                    // Runs after movement so the smoothed position and the model pose use this
                    // frame's pos.
                    SetStateModel(gameTime);
                    // Refreshes the floor index that the next CollisionMap uses to choose its ray
                    // floors.
                    MapCharAreaFloorUpdate();
                }

                // Advances the blur clock toward its end time without passing the check again once
                // it arrives.
                if (motionBlurStartTime < motionBlurEndTime)
                {
                    motionBlurStartTime += gameTime.ElapsedGameTime;
                }
            }
        }
        /// <summary>
        /// Resolves attacks, then carries the character with its floor, then emits smoke for the
        /// current state.
        /// </summary>
        public virtual void UpdateEnd(GameTime gameTime)
        {
            if (this.screen.IsActiveGame && this.screen.state < GameMain.STATE.Result)
            {
                CollisionAttack(gameTime);

                // Runs after CollisionAttack, so attack tests use the position before the floor
                // moves the character.
                GroundOffsetUpdate();

                // Only Run and Jump emit smoke; every other state falls to the empty cases.
                switch (state)
                {
                    case STATE.Landing:
                    case STATE.AttackFront:
                    case STATE.AttackLeft:
                    case STATE.AttackRight:
                    case STATE.AttackBack:
                    default:
                        break;
                    case STATE.Run:
                        AddSmokeParticle();
                        break;
                    case STATE.Jump:
                        // Smoke appears during a jump only while the character is rising by more
                        // than 0.4 units in this frame.
                        if (this.pos.Y - this.posbef.Y > 0.4f)
                        {
                            AddSmokeParticle();
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// モデルを描画する
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            // Draws with the main camera at the position last written by SetStateModel.
            model.Draw(this.screen.camera.ViewMatrix(), this.screen.camera.ProjectionMatrix());
        }

        /// <summary>
        /// Leaves render1RT bound as the render target; the caller must switch back before drawing
        /// the scene.
        /// </summary>
        public virtual void DrawRenderTexture(GameTime gameTime)
        {
            Program.game.GraphicsDevice.SetRenderTarget(render1RT);
            Program.game.GraphicsDevice.Clear(Color.Transparent);
            renderCamera.Copy(screen.camera);
            // Keeps the main camera's viewing direction so the texture shows the avatar from the
            // same angle as the scene.
            Vector3 directionNorm = renderCamera.target - renderCamera.position;
            directionNorm.Normalize();
            renderCamera.aspectRatio = 1f;
            renderCamera.target = new Vector3(0, 25, 0);
            // Places the camera 360 units back along that direction, aimed 25 units above the
            // model's feet, with a 1:1 aspect for the square target.
            renderCamera.position = -directionNorm * 360f;
            renderCamera.position.Y += 25;
            renderCamera.nearPlaneDistance = 1f;
            renderCamera.farPlaneDistance = 1000f;
            Vector3 directionNormPer = renderCamera.target - renderCamera.position;
            directionNormPer.Normalize();
            // Lights the avatar from halfway between the view direction and straight down; this
            // overwrites the light direction set in CreateModel.
            model.Renderer.LightDirection = Vector3.Lerp(directionNormPer, Vector3.Down, 0.5f);
            // The model is drawn at the origin for the texture, then restored, so the world
            // position used by Draw is unchanged.
            Vector3 posBEF = model.pos;
            model.pos = Vector3.Zero;
            model.Draw(renderCamera.ViewMatrix(), renderCamera.ProjectionMatrix());
            model.pos = posBEF;
        }

        /// <summary>
        /// Pass 0 sets the matrices and must come first, since pass 1 reuses them and changes only
        /// AlphaTestDirection.
        /// </summary>
        public virtual void DrawSprite(GameTime gameTime, int pass)
        {
            if (pass == 0)
            {
                Matrix world = model.WorldMatrix();
                // Raises the billboard 26 units above the model origin.
                world.Translation = new Vector3(world.Translation.X, world.Translation.Y + 26,  world.Translation.Z);
                Matrix view = screen.camera.ViewMatrix();
                Matrix projection = screen.camera.ProjectionMatrix();
                this.charPrimitiveEffect.Parameters["World"].SetValue(world);
                this.charPrimitiveEffect.Parameters["View"].SetValue(view);
                // Inverse of the model rotation combined with the view, passed as ViewInvert for
                // the shader's billboard orientation.
                Matrix viewInvert = Matrix.CreateFromYawPitchRoll(model.rot.Y, model.rot.X, model.rot.Z);
                this.charPrimitiveEffect.Parameters["ViewInvert"].SetValue(Matrix.Invert(viewInvert * view));
                this.charPrimitiveEffect.Parameters["Projection"].SetValue(projection);
                this.charPrimitiveEffect.Parameters["FocalPlane"].SetValue(0f);
                this.charPrimitiveEffect.Parameters["HyperFocalDistance"].SetValue(0f);
            }
            Program.game.GraphicsDevice.SetVertexBuffer(renderVertexBuffer);
            // Values of pass other than 0 and 1 keep the previous AlphaTestDirection.
            switch (pass)
            {
                case 0:
                    this.charPrimitiveEffect.Parameters["AlphaTestDirection"].SetValue(1f);
                    break;
                case 1:
                    this.charPrimitiveEffect.Parameters["AlphaTestDirection"].SetValue(-1f);
                    break;
            }
            this.charPrimitiveEffect.CurrentTechnique.Passes[0].Apply();
            // Four strip vertices form two triangles, one quad.
            Program.game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }

        /// <summary>
        /// Sets the same colour on all four corners and uploads the whole array again.
        /// </summary>
        protected void ChangeSpriteColor(Color color)
        {
            for (int i = 0; i < renderVertices.Length; i++)
            {
                renderVertices[i].Color = color;
            }
            renderVertexBuffer.SetData(renderVertices);
        }

        #endregion
        #region ゲーム進行処理

        // チェックポイントインデックス
        protected int checkPointFloorIndex = -1;

        #endregion
        #region エフェクト処理

        /// <summary>
        /// Pre-increments, so calls 1 and 2 emit nothing and call 3 emits one puff and resets the
        /// counter to 0.
        /// </summary>
        protected void AddSmokeParticle()
        {
            if (++smokeParticleCount > 2)
            {
                smokeParticleCount = 0;
                screen.smokeParticle.AddParticle(new Vector3(model.pos.X, model.pos.Y + 4f, model.pos.Z), Vector3.Zero);
            }
        }

        #endregion
        #region 移動アップデート

        /// <summary>
        /// Any update without contact adds one; a single contact resets the count to zero.
        /// </summary>
        protected void UngroundCheck()
        {
            if (!groundEnable)
            {
                ungroundCount++;
            }
            else
            {
                ungroundCount = 0;
            }
        }
        /// <summary>
        /// Picks the next state from IsGround and the current state group. Since ChangeState only
        /// writes stateNext, every test here sees the state committed in the last UpdateBefore.
        /// </summary>
        protected void StateChangeCheck(GameTime gameTime)
        {
            if (IsGround)
            {   // 地面

                // A ground attack returns to Stand only when its one-shot clip has finished.
                if (IsStateAttack)
                {   // 攻撃アニメーション中

                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Stand);
                    }
                    else
                    {
                        // 継続
                    }
                }
                else if (IsStateDown)
                {   // ダウンアニメーション中
                    // DownFront and DownBack wait for their clip; the airborne loops mean the
                    // character just landed, so they go straight to DownNow with a landing puff
                    // and sound.
                    switch (state)
                    {
                        case STATE.DownBack:
                            if (model.EndMotion)
                            {
                                ChangeState(STATE.DownNowBack);
                            }
                            break;
                        case STATE.DownFront:
                            if (model.EndMotion)
                            {
                                ChangeState(STATE.DownNowFront);
                            }
                            break;
                        case STATE.DownLoopBack:
                            screen.landingParticle.AddParticle(new Vector3(Pos().X, Pos().Y + 4f, Pos().Z), Vector3.Up, 10);
                            Program.game.SE_Play("se_down");
                            ChangeState(STATE.DownNowBack);
                            break;
                        case STATE.DownLoopFront:
                            screen.landingParticle.AddParticle(new Vector3(Pos().X, Pos().Y + 4f, Pos().Z), Vector3.Up, 10);
                            Program.game.SE_Play("se_down");
                            ChangeState(STATE.DownNowFront);
                            break;
                    }
                }
                else if (IsStateDownNow)
                {   // ダウン回復が始まったところ

                    // When the lying clip ends, the character starts getting up on the side it
                    // fell.
                    if (model.EndMotion)
                    {
                        switch (state)
                        {
                            case STATE.DownLoopFront:
                            case STATE.DownNowFront:
                                ChangeState(STATE.DownUpFront);
                                break;
                            case STATE.DownLoopBack:
                            case STATE.DownNowBack:
                                ChangeState(STATE.DownUpBack);
                                break;
                        }
                    }
                }
                else if (IsStateDownUp)
                {   // ダウンからの復帰

                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Stand);
                    }
                }
                else if (IsStateJump || IsStateJumpAttack)
                {   // 空中にいたらジャンプアニメーション中

                    // Landing from Jump or JumpAttack switches to Landing at once, with a puff at
                    // the feet and the landing sound.
                    screen.landingParticle.AddParticle(new Vector3(model.pos.X, model.pos.Y + 4f, model.pos.Z), Vector3.Up, 10);
                    Program.game.SE_Play("se_landing");
                    ChangeState(STATE.Landing);
                }
                else if (state == STATE.Landing)
                {   // 着地中
                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Stand);
                    }
                }
                else
                {
                    // Switches to Run once horizontal speed reaches 0.1; for example vec (0.06, 0,
                    // 0.08) has length 0.1 and runs.
                    if (new Vector2(vec.X, vec.Z).Length() >= 0.1f)
                    {
                        // 移動中
                        ChangeState(STATE.Run);
                    }
                    else
                    {
                        // 通常
                        ChangeState(STATE.Stand);
                    }
                }
            }
            else
            {   // 空中

                // An attack that ends in the air changes to Jump rather than Stand.
                if (IsStateAttack)
                {   // 攻撃アニメーション中 

                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Jump);
                    }
                    else
                    {
                        // 継続
                    }
                }
                else if (IsStateJumpAttack)
                {   // 空中攻撃中

                }
                else if (IsStateDown)
                {   // ダウンアニメーション中

                    // A fall clip that ends before touching the ground changes to the matching
                    // loop until landing.
                    if (model.EndMotion)
                    {
                        if (state == STATE.DownBack)
                        {
                            ChangeState(STATE.DownLoopBack);
                        }
                        else if (state == STATE.DownFront)
                        {
                            ChangeState(STATE.DownLoopFront);
                        }
                    }
                }
                else if (IsStateDownNow)
                {   // ダウン回復アニメーション中

                    // A character knocked off while lying down goes back to the airborne loop at
                    // once, without waiting for the clip.
                    if (state == STATE.DownNowBack)
                    {
                        ChangeState(STATE.DownLoopBack);
                    }
                    else if (state == STATE.DownNowFront)
                    {
                        ChangeState(STATE.DownLoopFront);
                    }
                }
                else if (!IsStateJump)
                {
                    // ジャンプしてないのにいきなり空中（足場から落ちたとか）
                    ChangeState(STATE.Jump);
                    // Leaving the ground without jumping, such as walking off an edge, switches to
                    // Jump and plays the jump sound.
                    Program.game.SE_Play("se_jump");
                }
                else
                {
                    // 継続
                }
            }
        }
        /// <summary>
        /// Called every active update before the Result state; the base versions do nothing.
        /// </summary>
        protected virtual void CheckPointCheck(GameTime gameTime)
        {
        }
        protected virtual void BoostGageCheck()
        {
        }
        protected virtual void UpdateComAlgorithm()
        {
        }
        /// <summary>
        /// Applies friction, the speed cap and gravity to vec, then moves pos by vec; forward speed
        /// never becomes negative.
        /// </summary>
        protected void MoveUpdate(GameTime gameTime)
        {
            #region 最大速度の補正
            float addMax;
            // Attack states use an uphill bonus of 0, so the cap stays at the base speed.
            if (state >= STATE.AttackFront && state < STATE.JumpAttack)
            {   // 攻撃中
                addMax = 0f;
            }
            else
            {   // 普通
                // addMax is the +X part of the up vector; negative values are cut to a tenth, so a
                // slope of -0.5 gives -0.05 and a cap of 3.9.
                addMax = Vector3.Dot(up, Vector3.Right);
                if (addMax < 0f)
                {   // うえー
                    addMax *= 0.1f;
                }
            }
            float maxSpeed = RunMaxSpeed + RunMaxAddSpeed * addMax;
            #endregion
            if (IsGround)
            {   // 地面 

                #region 地面摩擦
                // Friction applies only outside the 0.2 s to 0.333 s part of the attack clip;
                // inside it the velocity is left as it is.
                if (IsStateAttack)
                {   // 攻撃モーション中は地面摩擦を変更する（攻撃の出ている間は減速しない）
                    if (model.currentTimeValue.TotalSeconds < 0.2 || model.currentTimeValue.TotalSeconds > 0.3333333333333333)
                    {
                        switch (mapCollsionMaterial)
                        {
                            case Map.MaterialType.Mat_Slow:
                                vec.X *= SlowMaterialSlowDownSpeedAdd * AttackSlowDownSpeed;
                                // Only attacks damp sideways speed; outside attacks vec.Z is not
                                // reduced here.
                                vec.Z *= SlowMaterialSlowDownSpeedAdd * SlowDownSpeed;
                                break;
                            default:
                                vec.X *= AttackSlowDownSpeed;
                                vec.Z *= SlowDownSpeed;
                                break;
                        }
                    }
                }
                else
                {   // 通常
                    // Normal ground friction affects only forward speed.
                    switch (mapCollsionMaterial)
                    {
                        case Map.MaterialType.Mat_Slow:
                            vec.X *= SlowDownSpeed * SlowMaterialSlowDownSpeedAdd;
                            break;
                        default:
                            vec.X *= SlowDownSpeed;
                            break;
                    }
                }
                #endregion

                // SmoothStep at 0.2 moves 0.2² × (3 − 0.4) = 10.4% of the way to the cap, so a
                // speed of 6 with a cap of 4 becomes 5.792.
                if (vec.X > maxSpeed)
                {
                    vec.X = MathHelper.SmoothStep(vec.X, maxSpeed, 0.2f);
                }
                // Forward speed is floored at zero, so the character never moves backward along X.
                vec.X = MathHelper.Max(vec.X, 0f);
            }
            else
            {   // 空中
                #region 空中摩擦
                if (vec.X > maxSpeed)
                {
                    // In the air the pull toward the cap is 0.1² × 2.8 = 2.8% per frame, so 6
                    // becomes 5.944.
                    vec.X = MathHelper.SmoothStep(vec.X, maxSpeed, 0.1f);
                }
                vec.X = MathHelper.Max(vec.X, 0f);
                #endregion
            }

            if (!groundEnable)
            {
                // Gravity scales with the frame-time ratio, so a frame twice as long adds twice
                // the fall.
                vec.Y += Gravity * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / Program.game.TargetElapsedTime.TotalMilliseconds);
            }

            pos += vec;
        }
        /// <summary>
        /// Moves a grounded character by however far its floor moved, so it rides moving platforms
        /// and other characters.
        /// </summary>
        protected void GroundOffsetUpdate()
        {
            if (IsGround)
            {
                Matrix offset = Matrix.Identity;
                bool changed = false;
                // A recorded map plane takes priority over a character being stood on; if neither
                // is set, nothing moves.
                if (mapCollsionFloorIndex >= 0 && this.mapCollsionPlane != null)
                {
                    changed = this.screen.map.GetPlaneOffsetMatrixOne(mapCollsionFloorIndex, this.mapCollsionPlane, out offset);
                }
                else if (this.mapCollsionCharBase != null)
                {
                    changed = this.mapCollsionCharBase.GetOffsetMatrixOne(out offset);
                }

                if (changed)
                {
                    // Applies the offset to pos in place; a carrying character passes a
                    // translation only.
                    Vector3.Transform(ref pos, ref offset, out pos);
                }
            }
        }
        /// <summary>
        /// プレイヤーの位置付近にある床をデータとして上に渡すので、現在の床番号を参照できるように更新するやつ
        /// </summary>
        protected void MapCharAreaFloorUpdate()
        {
            // Defaults to the first drawn floor, so a position before that floor's start still
            // gets a valid index.
            this.mapCharAreaFloorIndex = this.screen.map.drawFrontArea.floorBegin;
            Vector3 offset = Vector3.Zero;
            Vector3 offsetBegin = this.screen.map.drawFrontArea.offsetBegin;
            int sizeBegin = this.screen.map.drawFrontArea.sizeBegin;

            // Floor starts step by 20 × FloorSize; with sizes 10 and 10 starting at X 0, the
            // starts are 0 and 200, so pos.X 250 selects the second floor.
            for (int i = this.screen.map.drawFrontArea.floorBegin; i <= this.screen.map.drawFrontArea.floorEnd; i++)
            {
                int mapTypeIndex = (int)this.screen.map.floorList[i].type;

                if (pos.X >= offsetBegin.X)
                {
                    this.mapCharAreaFloorIndex = i;
                }

                offsetBegin.X += 20f * Map.FloorSize[mapTypeIndex];
                sizeBegin += Map.FloorSize[mapTypeIndex];
            }
        }
        protected virtual void GroundMoveUpdate(GameTime gameTime)
        {
        }
        #endregion
        #region 当たり判定処理

        /// <summary>
        /// Returns a pure translation from worldPrev to the current model world position; false
        /// means nothing moved.
        /// </summary>
        protected bool GetOffsetMatrixOne(out Matrix result)
        {
            bool ret = true;

            result = Matrix.Identity;
            Matrix newMtx = model.WorldMatrix();
            result.Translation = newMtx.Translation - worldPrev.Translation;

            // Zero movement leaves the identity matrix, which tells the caller to skip the
            // transform.
            if (result == Matrix.Identity)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 足場との衝突判定をした結果、足場に触れたと判断された時に移動などの処理を変更する
        /// </summary>
        public void SetGroundState()
        {
            // Forces the grounded state at once: ungroundCount 0 makes IsGround true immediately,
            // all contact records are cleared, and Stand is queued.
            groundEnable = true;
            collisionEnable = true;
            mapCollsionNormal = Vector3.Up;
            mapCollsionFloorIndex = -1;
            mapCollsionPlane = null;
            mapCollsionCharBase = null;

            ungroundCount = 0;
            ChangeState(STATE.Stand);
        }
        /// <summary>
        /// 足場との衝突判定をした結果、足場に触れてないと判断された時に移動などの処理を変更する
        /// </summary>
        public void SetUngroundState()
        {
            // Forces the airborne state at once: ungroundCount equal to UnGroundCountNum makes
            // IsGround false without waiting six updates, and Jump is queued.
            groundEnable = false;
            collisionEnable = false;
            mapCollsionNormal = Vector3.Up;
            mapCollsionFloorIndex = -1;
            mapCollsionPlane = null;
            mapCollsionCharBase = null;

            ungroundCount = UnGroundCountNum;
            ChangeState(STATE.Jump);
        }
        #endregion
        #region ステート・モデルアップデート

        /// <summary>
        /// モデルを更新する
        /// </summary>
        public virtual void ModelUpdate(GameTime gameTime)
        {
            // Advances the skinned animation; it is separate from Update, so the caller decides
            // when the pose moves forward.
            model.Update(gameTime);
        }


        protected virtual int GetMapCollisionTypeNum()
        {
            // With 1, CollisionMap calls UpdateMapCollisionCalc(true).
            return 1;
        }

        /// <summary>
        /// ソートをやめたので、これらの区分けは必要ないかも
        /// </summary>
        protected enum MapCollisionType
        {
            Total,
        }

        protected virtual MapCollisionType GetMapCollisionType(int index, out AsCollision.OBB mapCol)
        {
            // Always hands back the scratch world box with the Total category.
            MapCollisionType ret = MapCollisionType.Total;
            mapCol = mapCollsionCalc;
            return ret;
        }

        /// <summary>
        /// Resolves the character box against the floor triangles of the drawn area in two passes
        /// and casts a downward ray for the shadow. For Com characters it also casts look-ahead
        /// rays on every other call. Pass 0 pushes out of the deepest hit; pass 1 only rechecks
        /// contact.
        /// </summary>
        public virtual void CollisionMap()
        {
            #region @C-3 判定床ブロック番号の算出

            int floorNumBegin = this.mapCharAreaFloorIndex;
            int floorNumEnd = this.mapCharAreaFloorIndex;
            // The downward ray is tested only against the current floor and its neighbours on each
            // side, three floors at most.
            floorNumBegin = Math.Min(this.mapCharAreaFloorIndex, this.mapCharAreaFloorIndex - 1);
            floorNumEnd = Math.Max(this.mapCharAreaFloorIndex, this.mapCharAreaFloorIndex + 1);
            #endregion
            Vector3 position = Vector3.Zero;
            float length = float.MaxValue;

            Vector3 triangle1 = Vector3.Zero;
            Vector3 triangle2 = Vector3.Zero;
            Vector3 triangle3 = Vector3.Zero;
            Vector3 triNormal = Vector3.Zero;
            float terr = 0f;

            // The ray points straight down from the smoothed position, so a floor-local distance
            // multiplied by the floor's Y scale gives the world distance.
            Ray mapCollsionRay = new Ray(Pos(), Vector3.Down);
            // Shifts the ray horizontally to sit under the neck bone rather than the logical
            // position; Y is dropped, so only X and Z follow the body.
            Vector3 avatarOffsetRoot = avatarRootMatrix.Translation - (Pos() - screen.camera.scrollPos);    //avatarRootMatrix.Translation は映像側の座標だから、補正してあげる
            avatarOffsetRoot.Y = 0f;
            mapCollsionRay.Position += avatarOffsetRoot;
            // Starts 200 units above the feet so that floors slightly higher than the character
            // are still found.
            mapCollsionRay.Position.Y += 200f;

            // COMの先読み用のレイは2フレームに1回だけ計算する
            if (algoCollsionCount % 2 == 0 && algoType == AlgoType.Com)
            {
                floorNumEnd = Math.Max(this.mapCharAreaFloorIndex, this.mapCharAreaFloorIndex + 1);
                // Each ray's result is reset before casting, so an entry that finds nothing reads
                // as not enabled.
                for (AlgoFrontSearchType j = AlgoFrontSearchType.Front; j < AlgoFrontSearchType.Total; ++j)
                {
                    algoCollsionFront[(int)j].Init();
                    switch (j)
                    {
                        case AlgoFrontSearchType.Front:
                            {
                                mapCollisionAlgoFrontRayBaseCalc[(int)j].Position = pos;
                                mapCollisionAlgoFrontRayBaseCalc[(int)j].Direction = Vector3.Right;
                            }
                            break;
                        case AlgoFrontSearchType.FrontRight:
                            {
                                mapCollisionAlgoFrontRayBaseCalc[(int)j].Position = pos;
                                // (1, 0, 1) normalised points 45° between +X and +Z.
                                Vector3 rot = new Vector3(1f, 0, 1f);
                                rot.Normalize();
                                mapCollisionAlgoFrontRayBaseCalc[(int)j].Direction = rot;
                            }
                            break;
                        case AlgoFrontSearchType.FrontLeft:
                            {
                                mapCollisionAlgoFrontRayBaseCalc[(int)j].Position = pos;
                                Vector3 rot = new Vector3(1f, 0, -1f);
                                rot.Normalize();
                                mapCollisionAlgoFrontRayBaseCalc[(int)j].Direction = rot;
                            }
                            break;
                    }
                    // Raised by 1 so a ray at foot height does not run exactly along a floor edge.
                    mapCollisionAlgoFrontRayBaseCalc[(int)j].Position.Y += 1;   // 床の境界線に引っかかると焦るので補正
                }
                for (AlgoFloorSearchType j = AlgoFloorSearchType.Front; j < AlgoFloorSearchType.Total; ++j)
                {
                    algoCollsionFloor[(int)j].Init();
                    switch (j)
                    {
                        case AlgoFloorSearchType.Front:
                            {
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Position = pos;
                                // (3, −1, 0) slopes down about 18.4° from +X, probing the floor
                                // ahead.
                                Vector3 rot = new Vector3(3f, -1, 0f);
                                rot.Normalize();
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Direction = rot;
                            }
                            break;
                        case AlgoFloorSearchType.FarRight:
                            {
                                // The side probes start 20 units to each side in Z; the DownRight
                                // and DownLeft probes start 10 units out and point straight down.
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Position = pos + new Vector3(0, 0, 20);
                                Vector3 rot = new Vector3(3f, -1, 0f);
                                rot.Normalize();
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Direction = rot;
                            }
                            break;
                        case AlgoFloorSearchType.FarLeft:
                            {
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Position = pos + new Vector3(0, 0, -20);
                                Vector3 rot = new Vector3(3f, -1, 0f);
                                rot.Normalize();
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Direction = rot;
                            }
                            break;
                        case AlgoFloorSearchType.DownRight:
                            {
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Position = pos + new Vector3(0, 0, 10);
                                Vector3 rot = new Vector3(0f, -1, 0f);
                                rot.Normalize();
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Direction = rot;
                            }
                            break;
                        case AlgoFloorSearchType.DownLeft:
                            {
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Position = pos + new Vector3(0, 0, -10);
                                Vector3 rot = new Vector3(0f, -1, 0f);
                                rot.Normalize();
                                mapCollisionAlgoFloorRayBaseCalc[(int)j].Direction = rot;
                            }
                            break;
                    }
                    // Raised by half the capsule height (18), so the probes start at mid-body.
                    mapCollisionAlgoFloorRayBaseCalc[(int)j].Position.Y += (charCollsion.posB.Y - charCollsion.posA.Y) / 2f;	// キャラの頭や足から調べると引っかかりしょぼくなるので面積を大きめにしておく
                }
            }

            // The second pass runs only if the first found a hit, and it reuses the candidate
            // flags from pass 0.
            for (int pass = 0; pass < 2; ++pass)
            {
                // Rebuilds the world box from the current pos, so pass 1 tests the position after
                // the pass-0 push.
                UpdateMapCollisionCalc(GetMapCollisionTypeNum() == 1);

                bool isHit = false;
                float hitLength = float.MaxValue;
                Vector3 hitNormal = Vector3.Up;
                Vector3 hitPos1 = Vector3.Zero;
                Vector3 hitPos2 = Vector3.Zero;
                Vector3 hitPos3 = Vector3.Zero;
                int hitFloorNum = 0;
                Map.FloorCollisionList.Plane hitPlane = null;
                Map.MaterialType hitMaterial = Map.MaterialType.Mat_Normal;

                Vector3 yHitPos = Vector3.Zero;
                Vector3 yPlane = Vector3.Zero;
                Vector3 yOffsetBeginPos = screen.map.drawFrontArea.offsetBegin;
                // A running size counter; multiplied by 20 it gives the X origin of each floor as
                // the loop walks along.
                float yScaleSizeX = screen.map.drawFrontArea.sizeBegin;

                for (int i = screen.map.drawFrontArea.floorBegin; i <= screen.map.drawFrontArea.floorEnd; i++)
                {
                    // floorIndex holds the floor's type and selects the shared collision mesh and
                    // its size, not the floor's position in the list.
                    int floorIndex = (int)screen.map.floorList[i].type;
                    Map.FloorCollisionList floorCollision = Map.floorCollision[floorIndex];

                    // マップ当り判定を行う
                    // 当り判定のための位置座標。相手には乗算しない
                    yPlane.X = yScaleSizeX * 20f;

                    // The floor's current vertical scale; floor-local space divides Y by it and
                    // world space multiplies it back.
                    float planeScaleY = screen.map.floorList[i].ScaleY(screen.screenTimeTotal);

                    //------自分のキャラは相手にすりあわせるので位置と移動量を相手オブジェクトのサイズに合わせる
                    Ray sphereRayLocal = new Ray();
                    Ray spherePolyLocal = sphereRayLocal;
                    if (pass == 0)
                    {
                        // Moves the downward ray into this floor's local space by subtracting its
                        // origin, dividing Y by the scale and renormalising the direction.
                        if (floorNumBegin <= i && i <= floorNumEnd)
                        {
                            sphereRayLocal = mapCollsionRay;
                            sphereRayLocal.Position -= yPlane;
                            sphereRayLocal.Position.Y *= 1f / planeScaleY;
                            sphereRayLocal.Direction.Y *= 1f / planeScaleY;
                            sphereRayLocal.Direction.Normalize();
                        }
                        // The look-ahead rays are converted only for the current floor and the
                        // next one.
                        if (algoCollsionCount % 2 == 0 && algoType == AlgoType.Com)
                        {
                            if (this.mapCharAreaFloorIndex <= i && i <= this.mapCharAreaFloorIndex + 1)
                            {
                                for (int j = 0; j < this.mapCollisionAlgoFrontRayFloorLocalCalc.Length; j++)
                                {
                                    this.mapCollisionAlgoFrontRayFloorLocalCalc[j] = this.mapCollisionAlgoFrontRayBaseCalc[j];
                                    this.mapCollisionAlgoFrontRayFloorLocalCalc[j].Position -= yPlane;
                                    this.mapCollisionAlgoFrontRayFloorLocalCalc[j].Position.Y *= 1f / planeScaleY;
                                    this.mapCollisionAlgoFrontRayFloorLocalCalc[j].Direction.Y *= 1f / planeScaleY;
                                    this.mapCollisionAlgoFrontRayFloorLocalCalc[j].Direction.Normalize();
                                }

                                for (int j = 0; j < this.mapCollisionAlgoFloorRayFloorLocalCalc.Length; j++)
                                {
                                    this.mapCollisionAlgoFloorRayFloorLocalCalc[j] = this.mapCollisionAlgoFloorRayBaseCalc[j];
                                    this.mapCollisionAlgoFloorRayFloorLocalCalc[j].Position -= yPlane;
                                    this.mapCollisionAlgoFloorRayFloorLocalCalc[j].Position.Y *= 1f / planeScaleY;
                                    this.mapCollisionAlgoFloorRayFloorLocalCalc[j].Direction.Y *= 1f / planeScaleY;
                                    this.mapCollisionAlgoFloorRayFloorLocalCalc[j].Direction.Normalize();
                                }
                            }
                        }
                    }

                    // Converts the world box into floor-local space in the same way as the rays.
                    BoundingBox boundingBox = mapCollsionCalc.boundingBox;
                    //減算する
                    Vector3.Subtract(ref boundingBox.Min, ref yPlane, out boundingBox.Min);
                    Vector3.Subtract(ref boundingBox.Max, ref yPlane, out boundingBox.Max);
                    //Yを床のスケールで割る
                    boundingBox.Min.Y *= 1f / planeScaleY;
                    boundingBox.Max.Y *= 1f / planeScaleY;
                    //枠組みの決定
                    Vector3 boxMin = boundingBox.Min;
                    Vector3 boxMax = boundingBox.Max;
                    // Divides local X and Z into 20-unit cells; a box from X 35 to 58 gives Left 1
                    // and Width 2, so cells 1 and 2.
                    int boxMinX = (int)(boxMin.X / 20f);
                    int boxMinZ = (int)(boxMin.Z / 20f);
                    Rectangle animationCharCollision = new Rectangle(boxMinX, boxMinZ, (int)(boxMax.X / 20f) + 1 - boxMinX, (int)(boxMax.Z / 20f) + 1 - boxMinZ);
                    //1より小さかったら補正してあげる
                    if (animationCharCollision.Left < 0)
                    {
                        // Clips a negative start to column 0 and shrinks the width to match, never
                        // below zero.
                        animationCharCollision.Width += animationCharCollision.Left;
                        animationCharCollision.X = 0;
                        if (animationCharCollision.Width < 0)
                        {
                            animationCharCollision.Width = 0;
                        }
                    }



                    // Only pass 0 rebuilds the broad-phase flags; pass 1 keeps them.
                    if (pass == 0)
                    {
                        //床全体のバウンディングボックスで大まかに判定する
                        mapCollsionCalcData.floorCalcEnableFlag[i] = screen.map.floorList[i].boundingBox.Intersects(boundingBox);
                        // A floor counts only if its bounding box meets the character box and the
                        // clipped cell range is not empty.
                        if (mapCollsionCalcData.floorCalcEnableFlag[i] && animationCharCollision.Width <= 0)
                        {
                            mapCollsionCalcData.floorCalcEnableFlag[i] = false;
                        }
                        // Floors near the character are walked even without a box hit, because the
                        // downward ray must still test them.
                        if (mapCollsionCalcData.floorCalcEnableFlag[i] || (floorNumBegin <= i && i <= floorNumEnd))
                        {
                            for (int blockIndex = 0; blockIndex < floorCollision.block.Length; blockIndex++)
                            {
                                Map.FloorCollisionList.Block block = floorCollision.block[blockIndex];
                                // 当り判定をできるだけしない方向性で探します
                                //範囲の切り抜きを行なう
                                int areaMinIndex = Math.Min(animationCharCollision.Left, block.planeCollisionArea.Length - 1);
                                // Right is exclusive (Left + Width); both ends are clamped to the
                                // last column, and the plane range is taken from those two end
                                // columns only.
                                int areaMaxIndex = Math.Min(animationCharCollision.Right, block.planeCollisionArea.Length - 1);
                                int areaIndexBegin = Math.Min(block.planeCollisionArea[areaMinIndex].rectLeftMin, block.planeCollisionArea[areaMaxIndex].rectLeftMin);
                                int areaIndexEnd = Math.Max(block.planeCollisionArea[areaMinIndex].rectRightMax, block.planeCollisionArea[areaMaxIndex].rectRightMax);

                                // The two indices are equal only when the range is empty or both
                                // ends were clamped to the last column, and then the whole block
                                // is skipped.
                                if (areaMinIndex != areaMaxIndex)
                                {
                                    //------自分も相手が回転するように、回す
                                    Matrix newMtx;
                                    Matrix newMtxInv;
                                    Quaternion q;
                                    Quaternion qinv;
                                    // For moving blocks, q turns local normals into current ones,
                                    // and the inverse matrix and qinv carry rays into the block's
                                    // rest pose.
                                    bool isOffset = screen.map.GetBlockOffsetMatrix(i, block.index, out newMtx);
                                    if (isOffset)
                                    {
                                        Quaternion.CreateFromRotationMatrix(ref newMtx, out q);
                                        q.Normalize();
                                        Matrix.Invert(ref newMtx, out newMtxInv);
                                        Quaternion.CreateFromRotationMatrix(ref newMtxInv, out qinv);
                                        qinv.Normalize();
                                    }
                                    else
                                    {
                                        newMtxInv = Matrix.Identity;
                                        q = Quaternion.Identity;
                                        qinv = Quaternion.Identity;
                                    }
                                    //大まかな判定
                                    if (mapCollsionCalcData.floorCalcEnableFlag[i])
                                    {
                                        // Moving blocks use their transformed bounding sphere,
                                        // static blocks their box; the flag is rewritten only
                                        // while the floor's coarse test passed.
                                        if (isOffset)
                                        {
                                            BoundingSphere tempSphere = block.boundingSphere;
                                            Vector3.Transform(ref tempSphere.Center, ref newMtx, out tempSphere.Center);
                                            mapCollsionCalcData.blockCalcEnableFlag[i][block.index] = tempSphere.Intersects(boundingBox);
                                        }
                                        else
                                        {
                                            mapCollsionCalcData.blockCalcEnableFlag[i][block.index] = block.boundingBox.Intersects(boundingBox);
                                        }
                                    }

                                    // The downward ray is tested against blocks of the three
                                    // nearby floors only.
                                    if (floorNumBegin <= i && i <= floorNumEnd)
                                    {
                                        Map.Floor.Block blockRaw = screen.map.floorList[i].block[block.index];
                                        BoundingBox blockBox = block.boundingBox;
                                        float blcokyoffset = 0.0f;
                                        // The box is raised by the block's vertical motion before
                                        // the coarse ray test.
                                        if (screen.map.GetBlockUpDownOffsetMatrix(i, block.index, out blcokyoffset))
                                        {
                                            blockBox.Min.Y += blcokyoffset;
                                            blockBox.Max.Y += blcokyoffset;
                                        }

                                        //後の処理で変わっちゃうのでこのタイミングでこれかな
                                        if (floorNumBegin <= i && i <= floorNumEnd)
                                        {
                                            // Copied again for each block, since the transform
                                            // below changes the copy.
                                            spherePolyLocal = sphereRayLocal;
                                        }
                                        // The look-ahead rays are copied into per-block scratch
                                        // for the same reason.
                                        if (algoCollsionCount % 2 == 0 && algoType == AlgoType.Com && this.mapCharAreaFloorIndex <= i && i <= this.mapCharAreaFloorIndex + 1)
                                        {
                                            for (int j = 0; j < this.mapCollisionAlgoFrontRayBlockLocalCalc.Length; j++)
                                            {
                                                this.mapCollisionAlgoFrontRayBlockLocalCalc[j] = this.mapCollisionAlgoFrontRayFloorLocalCalc[j];
                                            }
                                            for (int j = 0; j < this.mapCollisionAlgoFloorRayBlockLocalCalc.Length; j++)
                                            {
                                                this.mapCollisionAlgoFloorRayBlockLocalCalc[j] = this.mapCollisionAlgoFloorRayFloorLocalCalc[j];
                                            }
                                        }

                                        #region @C-5-2 プレイヤー位置レイ検索
                                        // Rays go into the block's rest pose, so they can be
                                        // tested against the untransformed mesh.
                                        if (isOffset)
                                        {
                                            if (floorNumBegin <= i && i <= floorNumEnd)
                                            {
                                                Vector3.Transform(ref spherePolyLocal.Position, ref newMtxInv, out spherePolyLocal.Position);
                                                Vector3.Transform(ref spherePolyLocal.Direction, ref qinv, out spherePolyLocal.Direction);
                                            }
                                            if (this.mapCharAreaFloorIndex <= i && i <= this.mapCharAreaFloorIndex + 1 && algoType == AlgoType.Com)
                                            {
                                                for (int j = 0; j < this.mapCollisionAlgoFrontRayBlockLocalCalc.Length; j++)
                                                {
                                                    Vector3.Transform(ref this.mapCollisionAlgoFrontRayBlockLocalCalc[j].Position, ref newMtxInv, out this.mapCollisionAlgoFrontRayBlockLocalCalc[j].Position);
                                                    Vector3.Transform(ref this.mapCollisionAlgoFrontRayBlockLocalCalc[j].Direction, ref qinv, out this.mapCollisionAlgoFrontRayBlockLocalCalc[j].Direction);
                                                }
                                                for (int j = 0; j < this.mapCollisionAlgoFloorRayBlockLocalCalc.Length; j++)
                                                {
                                                    Vector3.Transform(ref this.mapCollisionAlgoFloorRayBlockLocalCalc[j].Position, ref newMtxInv, out this.mapCollisionAlgoFloorRayBlockLocalCalc[j].Position);
                                                    Vector3.Transform(ref this.mapCollisionAlgoFloorRayBlockLocalCalc[j].Direction, ref qinv, out this.mapCollisionAlgoFloorRayBlockLocalCalc[j].Direction);
                                                }
                                            }
                                        }
                                        #endregion
                                        #region @C-2 床とプレイヤー位置レイ面衝突判定
                                        // Only enabled blocks can stop the downward ray.
                                        if (floorNumBegin <= i && i <= floorNumEnd && blockRaw.enable)
                                        {
                                            //大まかな判定
                                            float? blockDistance = blockBox.Intersects(spherePolyLocal);
                                            if (blockDistance.HasValue)
                                            {
                                                for (int j = areaIndexBegin; j <= areaIndexEnd; j++)
                                                {
                                                    Map.FloorCollisionList.Plane plane = block.plane[j];
                                                    #region @C-5-3 使用し領域切り抜き
                                                    //どこかで当り判定に使われる領域をかぶせてテストする
                                                    Rectangle planeArea;
                                                    Rectangle.Intersect(ref animationCharCollision, ref plane.collisionArea, out planeArea);
                                                    #endregion
                                                    if (!planeArea.IsEmpty)
                                                    {
                                                        if (isOffset)
                                                        {
                                                            Vector3 normalLocal;
                                                            Vector3.Transform(ref plane.normal, ref q, out normalLocal);
                                                            // Skips planes whose current normal does not point
                                                            // upward, so the ray lands only on walkable tops.
                                                            if (Vector3.Dot(normalLocal, Vector3.Up) <= 0f)
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                        else if (Vector3.Dot(plane.normal, Vector3.Up) <= 0f)
                                                        {
                                                            continue;
                                                        }

                                                        //---------精密に当り判定--------------
                                                        //スフィアに限定させてもうちょっと、、、
                                                        if (plane.boundingSphere.Intersects(spherePolyLocal).HasValue)
                                                        {
                                                            float triT = 0f, triU = 0f, triV = 0f;
                                                            // Local distance × floor scale gives the world
                                                            // distance along the vertical ray; for example,
                                                            // local 50 at scale 2 is 100, and only hits closer
                                                            // than the best so far are kept.
                                                            if (AsCollision.Line_Triangle(ref spherePolyLocal.Position, ref spherePolyLocal.Direction, ref floorCollision.pos[plane.face[0]], ref floorCollision.pos[plane.face[1]], ref floorCollision.pos[plane.face[2]], ref triT, ref triU, ref triV) && triT * planeScaleY < length)
                                                            {
                                                                triT *= planeScaleY;
                                                                Vector3 rayHitPos = mapCollsionRay.Position + mapCollsionRay.Direction * triT;
                                                                // Ignores surfaces more than a capsule radius (6)
                                                                // above the feet, so the shadow does not land on a
                                                                // ceiling.
                                                                if (rayHitPos.Y <= pos.Y + charCollsion.radius)
                                                                {
                                                                    position = rayHitPos;
                                                                    //めり込まないように少し下げておく
                                                                    position.Y -= 0.001f;
                                                                    // length stays the best world distance, so later
                                                                    // floors and blocks must beat it.
                                                                    length = triT;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion

                                        // Look-ahead casts run only on even calls, only for Com
                                        // characters and only on the current and next floor.
                                        if (algoCollsionCount % 2 == 0 && algoType == AlgoType.Com && this.mapCharAreaFloorIndex <= i && i <= this.mapCharAreaFloorIndex + 1)
                                        {
                                            if (blockRaw.enable)
                                            {
                                                // 正面
                                                for (int j = 0; j < this.mapCollisionAlgoFrontRayBlockLocalCalc.Length; j++)
                                                {
                                                    float? tryHit = blockBox.Intersects(this.mapCollisionAlgoFrontRayBlockLocalCalc[j]);
                                                    // The block box gives a quick bound; the block is
                                                    // tested only if it could beat the nearest hit so
                                                    // far.
                                                    if (tryHit.HasValue && this.algoCollsionFront[j].length > tryHit.Value)
                                                    {
                                                        for (int k = areaIndexBegin; k <= areaIndexEnd; k++)
                                                        {
                                                            Map.FloorCollisionList.Plane plane = block.plane[k];
                                                            #region @C-5-3 使用し領域切り抜き
                                                            //どこかで当り判定に使われる領域をかぶせてテストする
                                                            Rectangle planeArea;
                                                            Rectangle.Intersect(ref animationCharCollision, ref plane.collisionArea, out planeArea);
                                                            #endregion
                                                            if (!planeArea.IsEmpty)
                                                            {
                                                                // Planes facing the same way as the ray are back
                                                                // faces and are skipped.
                                                                if (Vector3.Dot(this.mapCollisionAlgoFrontRayBlockLocalCalc[j].Direction, plane.normal) > 0f)
                                                                {
                                                                    continue;
                                                                }

                                                                //---------精密に当り判定--------------
                                                                //スフィアに限定させてもうちょっと、、、
                                                                if (plane.boundingSphere.Intersects(this.mapCollisionAlgoFrontRayBlockLocalCalc[j]).HasValue)
                                                                {
                                                                    float t = 0f, u = 0f, v = 0f;
                                                                    if (AsCollision.Line_Triangle(ref this.mapCollisionAlgoFrontRayBlockLocalCalc[j].Position, ref this.mapCollisionAlgoFrontRayBlockLocalCalc[j].Direction, ref floorCollision.pos[plane.face[0]], ref floorCollision.pos[plane.face[1]], ref floorCollision.pos[plane.face[2]], ref t, ref u, ref v))
                                                                    {
                                                                        // Keeps the nearest plane. These distances stay in
                                                                        // floor-local units, unlike the downward ray.
                                                                        if (this.algoCollsionFront[j].length > t)
                                                                        {
                                                                            this.algoCollsionFront[j].floorIndex = i;
                                                                            this.algoCollsionFront[j].plane = plane;
                                                                            this.algoCollsionFront[j].length = t;
                                                                            Vector3 p1 = floorCollision.pos[plane.face[0]];
                                                                            Vector3 p2 = floorCollision.pos[plane.face[1]];
                                                                            Vector3 p3 = floorCollision.pos[plane.face[2]];
                                                                            // The stored normal is built from the vertices after
                                                                            // restoring the floor's Y scale, so slope angles
                                                                            // match the scaled floor.
                                                                            p1.Y *= planeScaleY;
                                                                            p2.Y *= planeScaleY;
                                                                            p3.Y *= planeScaleY;
                                                                            AsCollision.PlaneNormal(ref p1, ref p2, ref p3, ref this.algoCollsionFront[j].planeNormal);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (blockRaw.enable)
                                            {
                                                // 地上
                                                for (int j = 0; j < this.mapCollisionAlgoFloorRayBlockLocalCalc.Length; j++)
                                                {
                                                    // Same search for the five floor probes, kept by the
                                                    // nearest distance.
                                                    float? tryHit = blockBox.Intersects(this.mapCollisionAlgoFloorRayBlockLocalCalc[j]);
                                                    if (tryHit.HasValue && this.algoCollsionFloor[j].length > tryHit.Value)
                                                    {
                                                        for (int k = areaIndexBegin; k <= areaIndexEnd; k++)
                                                        {
                                                            Map.FloorCollisionList.Plane plane = block.plane[k];
                                                            #region @C-5-3 使用し領域切り抜き
                                                            //どこかで当り判定に使われる領域をかぶせてテストする
                                                            Rectangle planeArea;
                                                            Rectangle.Intersect(ref animationCharCollision, ref plane.collisionArea, out planeArea);
                                                            #endregion
                                                            if (!planeArea.IsEmpty)
                                                            {
                                                                if (Vector3.Dot(this.mapCollisionAlgoFloorRayBlockLocalCalc[j].Direction, plane.normal) > 0f)
                                                                {
                                                                    continue;
                                                                }

                                                                //---------精密に当り判定--------------
                                                                //スフィアに限定させてもうちょっと、、、
                                                                if (plane.boundingSphere.Intersects(this.mapCollisionAlgoFloorRayBlockLocalCalc[j]).HasValue)
                                                                {
                                                                    float t = 0f, u = 0f, v = 0f;
                                                                    if (AsCollision.Line_Triangle(ref this.mapCollisionAlgoFloorRayBlockLocalCalc[j].Position, ref this.mapCollisionAlgoFloorRayBlockLocalCalc[j].Direction, ref floorCollision.pos[plane.face[0]], ref floorCollision.pos[plane.face[1]], ref floorCollision.pos[plane.face[2]], ref t, ref u, ref v))
                                                                    {
                                                                        if (this.algoCollsionFloor[j].length > t)
                                                                        {
                                                                            this.algoCollsionFloor[j].floorIndex = i;
                                                                            this.algoCollsionFloor[j].plane = plane;
                                                                            this.algoCollsionFloor[j].length = t;
                                                                            Vector3 p1 = floorCollision.pos[plane.face[0]];
                                                                            Vector3 p2 = floorCollision.pos[plane.face[1]];
                                                                            Vector3 p3 = floorCollision.pos[plane.face[2]];
                                                                            p1.Y *= planeScaleY;
                                                                            p2.Y *= planeScaleY;
                                                                            p3.Y *= planeScaleY;
                                                                            AsCollision.PlaneNormal(ref p1, ref p2, ref p3, ref this.algoCollsionFloor[j].planeNormal);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The floor stays a candidate only if at least one of its block flags
                            // is set; this is what pass 1 and the precise test below rely on.
                            mapCollsionCalcData.floorCalcEnableFlag[i] = false;
                            foreach (bool bl in mapCollsionCalcData.blockCalcEnableFlag[i])
                            {
                                if (bl)
                                {
                                    mapCollsionCalcData.floorCalcEnableFlag[i] = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Precise phase: each flagged block is tested triangle by triangle against the
                    // world box.
                    if (mapCollsionCalcData.floorCalcEnableFlag[i])
                    {
                        for (int blockIndex = 0; blockIndex < floorCollision.block.Length; blockIndex++)
                        {
                            Map.FloorCollisionList.Block block = floorCollision.block[blockIndex];
                            if (mapCollsionCalcData.blockCalcEnableFlag[i][block.index])
                            {
                                #region @C-5-1 当り判定をできるだけしない方向性で探します
                                //範囲の切り抜きを行なう
                                int areaMinIndex = Math.Min(animationCharCollision.Left, block.planeCollisionArea.Length - 1);
                                // Same column clipping as the broad phase, computed again for this
                                // block.
                                int areaMaxIndex = Math.Min(animationCharCollision.Right, block.planeCollisionArea.Length - 1);
                                int areaIndexBegin = Math.Min(block.planeCollisionArea[areaMinIndex].rectLeftMin, block.planeCollisionArea[areaMaxIndex].rectLeftMin);
                                int areaIndexEnd = Math.Max(block.planeCollisionArea[areaMinIndex].rectRightMax, block.planeCollisionArea[areaMaxIndex].rectRightMax);
                                #endregion

                                if (areaMinIndex != areaMaxIndex)
                                {
                                    Map.Floor.Block blockRaw = screen.map.floorList[i].block[block.index];
                                    // Disabled blocks never collide.
                                    if (blockRaw.enable)
                                    {
                                        Matrix newMtx;
                                        bool isOffset = screen.map.GetBlockOffsetMatrix(i, block.index, out newMtx);

                                        #region @C-2 床とキャラクター胸板判定
                                        for (int j = areaIndexBegin; j <= areaIndexEnd; j++)
                                        {
                                            Map.FloorCollisionList.Plane plane = block.plane[j];
                                            #region @C-5-3 使用し領域切り抜き
                                            //どこかで当り判定に使われる領域をかぶせてテストする
                                            Rectangle planeArea;
                                            Rectangle.Intersect(ref animationCharCollision, ref plane.collisionArea, out planeArea);
                                            #endregion
                                            if (!planeArea.IsEmpty)
                                            {
                                                // Moving planes are checked with a transformed
                                                // sphere and then moved to world space with the
                                                // floor origin added.
                                                if (isOffset)
                                                {
                                                    BoundingSphere tempSphere = plane.boundingSphere;
                                                    Vector3.Transform(ref tempSphere.Center, ref newMtx, out tempSphere.Center);
                                                    if (!tempSphere.Intersects(boundingBox))
                                                    {
                                                        continue;
                                                    }
                                                    Vector3.Transform(ref floorCollision.pos[plane.face[0]], ref newMtx, out mapCollsionCalcData.triV[0]);
                                                    Vector3.Add(ref yPlane, ref mapCollsionCalcData.triV[0], out mapCollsionCalcData.triV[0]);
                                                    Vector3.Transform(ref floorCollision.pos[plane.face[1]], ref newMtx, out mapCollsionCalcData.triV[1]);
                                                    Vector3.Add(ref yPlane, ref mapCollsionCalcData.triV[1], out mapCollsionCalcData.triV[1]);
                                                    Vector3.Transform(ref floorCollision.pos[plane.face[2]], ref newMtx, out mapCollsionCalcData.triV[2]);
                                                    Vector3.Add(ref yPlane, ref mapCollsionCalcData.triV[2], out mapCollsionCalcData.triV[2]);
                                                }
                                                else
                                                {
                                                    // Static planes are checked with their box and only
                                                    // shifted by the floor origin.
                                                    if (!plane.boundingBox.Intersects(boundingBox))
                                                    {
                                                        continue;
                                                    }
                                                    Vector3.Add(ref yPlane, ref floorCollision.pos[plane.face[0]], out mapCollsionCalcData.triV[0]);
                                                    Vector3.Add(ref yPlane, ref floorCollision.pos[plane.face[1]], out mapCollsionCalcData.triV[1]);
                                                    Vector3.Add(ref yPlane, ref floorCollision.pos[plane.face[2]], out mapCollsionCalcData.triV[2]);
                                                }

                                                //スケーリング
                                                mapCollsionCalcData.triV[0].Y *= planeScaleY;
                                                // Restores the floor's vertical scale, so the
                                                // triangle is now in the same space as
                                                // mapCollsionCalc.
                                                mapCollsionCalcData.triV[1].Y *= planeScaleY;
                                                mapCollsionCalcData.triV[2].Y *= planeScaleY;

                                                // The box has 6 faces of 2 triangles, 12 in all, and
                                                // the loop stops at the first one that crosses the
                                                // floor triangle.
                                                for (int k = 0; k < 12; k++)
                                                {
                                                    mapCollsionCalc.GetTriangle(k, ref triangle1, ref triangle2, ref triangle3);
                                                    if (AsCollision.Triangle_Triangle(ref triangle1, ref triangle2, ref triangle3, ref mapCollsionCalcData.triV[0], ref mapCollsionCalcData.triV[1], ref mapCollsionCalcData.triV[2]))
                                                    {
                                                        AsCollision.PlaneNormal(ref mapCollsionCalcData.triV[0], ref mapCollsionCalcData.triV[1], ref mapCollsionCalcData.triV[2], ref triNormal);

                                                        // terr receives the box's penetration depth along
                                                        // the triangle's normal.
                                                        AsCollision.OBB_Plane(ref this.mapCollsionCalc, ref mapCollsionCalcData.triV[0], ref triNormal, ref terr);

                                                        // Keeps the shallowest penetration among all hits,
                                                        // along with its normal, triangle, floor and plane.
                                                        if (!isHit || terr < hitLength)
                                                        {
                                                            isHit = true;
                                                            hitLength = terr;
                                                            hitNormal = triNormal;
                                                            hitPos1 = mapCollsionCalcData.triV[0];
                                                            hitPos2 = mapCollsionCalcData.triV[1];
                                                            hitPos3 = mapCollsionCalcData.triV[2];
                                                            hitFloorNum = i;
                                                            hitPlane = plane;
                                                        }
                                                        // The material ranking counts every touched
                                                        // triangle, not only the kept one.
                                                        if ((int)hitMaterial < (int)plane.material)
                                                        {
                                                            hitMaterial = plane.material;
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                    // Advances to the next floor's origin by its size.
                    yOffsetBeginPos.X += 20f * Map.FloorSize[floorIndex];
                    yScaleSizeX += Map.FloorSize[floorIndex];
                }
                // With no hit, pass 1 is skipped and the flags set in this call stay false.
                if (!isHit)
                {
                    break;
                }


                float groundDot;
                // Uses the character's up vector: a positive dot counts as ground, and walls and
                // ceilings give only collisionEnable.
                Vector3.Dot(ref up, ref hitNormal, out groundDot);
                collisionEnable = true;
                if (groundDot > 0)
                {
                    groundEnable = true;
                }

                // Only pass 0 moves the character; pass 1 just confirms contact after the push.
                if (pass == 0)
                {
                    #region @C-3 当っているのなら移動ベクトルへの影響を加算する
                    //　壁面に対して水平方向の移動をしようとしている場合に床に対して垂直方向へ押し戻す量を調べる

                    Vector3 posDir = (pos - posbef);
                    // A frame without motion has no direction, so the push-back step is skipped.
                    if (posDir.LengthSquared() > 0)
                    {
                        posDir.Normalize();
                        float vecLen = vec.Length();
                        float yVec;
                        Vector3.Dot(ref posDir, ref hitNormal, out yVec);
                        if (yVec < 0)
                        {
                            yVec *= -1f;
                            yVec = MathHelper.Clamp(yVec, 0f, 1f);
                            // Cancels the part of velocity aimed into the surface: vec (0, −2, 0)
                            // onto a flat floor gives yVec 1 and adds (0, 2, 0), leaving zero.
                            vec += hitNormal * vecLen * yVec;
                        }
                    }						//XとZ軸の移動ベクトルを算出する
                    //sin関数は引数を0から 1 / 2π に変化させたら 0.0 から1.0 までの値に戻る
                    yScaleSizeX = (float)Math.Sin((Math.PI / 2) * groundDot);
                    // sin(π/2 × groundDot) keeps full speed on flat ground (1), about 0.896 on a
                    // 45° slope (0.707), and zero against walls or overhangs.
                    yScaleSizeX = MathHelper.Clamp(yScaleSizeX, 0f, 1f);
                    vec *= yScaleSizeX;
                    // Pushes out by the penetration plus 0.001 along the normal.
                    pos += hitNormal * (hitLength + 0.001f);
                    #endregion

                    // Records the pass-0 contact that friction, the moving-floor offset and
                    // derived classes read later.
                    mapCollsionPrimitive[0] = hitPos1;
                    mapCollsionPrimitive[1] = hitPos2;
                    mapCollsionPrimitive[2] = hitPos3;
                    mapCollsionNormal = hitNormal;
                    mapCollsionMaterial = hitMaterial;
                    mapCollsionFloorIndex = hitFloorNum;
                    mapCollsionPlane = hitPlane;
                    mapCollsionCharBase = null;
                }
            }

            #region @C-2 当たり判定後に画面外に向かわないように補正する
            // Clamps apply only before the Result state.
            if (screen.state < GameMain.STATE.Result)
            {
                // Falling below Y 0 counts as landing on a floor at 0.0001.
                if (pos.Y < 0f)
                {
                    pos.Y = 0.0001f;
                    vec.Y = 0;
                    groundEnable = true;
                }
                else if (pos.Y > 10000f)
                {
                    pos.Y = 10000f;
                    vec.Y = 0;
                }

                // Z stays between 6 and 74, the box's Z length in from each side of an 80-wide
                // lane.
                if (pos.Z < mapCollsion.length[2])
                {
                    pos.Z = mapCollsion.length[2];
                    vec.Z = 0;
                }
                else if (pos.Z > 80f - mapCollsion.length[2])
                {
                    pos.Z = 80f - mapCollsion.length[2];
                    vec.Z = 0;
                }
            }
            #endregion
            // モデルに乗るときの影を出す場合に用いる
            shadowPosNext = position;

            // The shadow target becomes the ray hit, or zero if none; the counter then flips
            // parity for the next look-ahead cycle.
            algoCollsionCount++;
        }

        /// <summary>
        /// マップ当り判定用の回転後OBB位置を更新する
        /// </summary>
        protected void UpdateMapCollisionCalc(bool totalOnly)
        {
            #region 回り判定をだす処理
            // Rotates the box's centre offset by RotateVec, then applies the character's own
            // rotation; totalOnly does not change the result.
            Quaternion quaternionBall = Quaternion.Identity;
            Quaternion.CreateFromYawPitchRoll(this.rot.Y, this.rot.X, this.rot.Z, out quaternionBall);
            this.mapCollsionCalc.Copy(ref this.mapCollsion);
            this.mapCollsionCalc.pos = RotateVec(mapCollsionCalc.pos);
            Vector3.Add(ref mapCollsionCalc.pos, ref pos, out mapCollsionCalc.pos);
            this.mapCollsionCalc.rot = quaternionBall;
            this.mapCollsionCalc.Update();
            #endregion
        }

        protected void UpdateMapCollisionPlane()
        {
        }

        #endregion
        #region 状態判定プロパティ

        /// <summary>
        /// True until UnGroundCountNum updates pass in a row without contact, so it lags
        /// groundEnable by up to six updates.
        /// </summary>
        public bool IsGround
        {
            get { return ungroundCount < UnGroundCountNum; }
        }
        /// <summary>
        /// Every down and recovery state, and any character that has reached the goal, is
        /// invincible.
        /// </summary>
        public bool IsInvincible
        {
            get { return IsStateDownAll || goalDone; }
        }
        public bool IsStateGround
        {
            // The state group properties compare (int)state against the half-open ranges in
            // STATE_SEPALETE.
            get { return (int)state >= (int)STATE_SEPALETE.GroundBegin && (int)state < (int)STATE_SEPALETE.GroundEnd; }
        }
        public bool IsStateJump
        {
            get { return (int)state >= (int)STATE_SEPALETE.JumpBegin && (int)state < (int)STATE_SEPALETE.JumpEnd; }
        }
        public bool IsStateAttack
        {
            get { return (int)state >= (int)STATE_SEPALETE.AttackBegin && (int)state < (int)STATE_SEPALETE.AttackEnd; }
        }
        public bool IsStateJumpAttack
        {
            get { return (int)state >= (int)STATE_SEPALETE.JumpAttackBegin && (int)state < (int)STATE_SEPALETE.JumpAttackEnd; }
        }
        public bool IsStateDown
        {
            get { return (int)state >= (int)STATE_SEPALETE.DownBegin && (int)state < (int)STATE_SEPALETE.DownEnd; }
        }
        public bool IsStateDownNow
        {
            get { return (int)state >= (int)STATE_SEPALETE.DownNowBegin && (int)state < (int)STATE_SEPALETE.DownNowEnd; }
        }
        public bool IsStateDownUp
        {
            get { return (int)state >= (int)STATE_SEPALETE.DownUpBegin && (int)state < (int)STATE_SEPALETE.DownUpEnd; }
        }
        public bool IsStateDownAll
        {
            // Spans DownFront through DownUpBack, all eight knock-down and recovery states.
            get { return (int)state >= (int)STATE_SEPALETE.DownBegin && (int)state < (int)STATE_SEPALETE.DownUpEnd; }
        }

        #endregion
        #region 座標・入力・値取得系補助メソッド

        /// <summary>
        /// 描画用にスムージング済みの位置情報を返す（リザルト以降は実際の位置）
        /// ゲーム進行側からは直に触られないようこの関数を用意
        /// </summary>
        public Vector3 Pos()
        {
            // Returns the smoothed position during play and the true pos from Result on.
            if (screen.state < GameMain.STATE.Result)
            {
                return smoothingPos;
            }
            else
            {
                return pos;
            }
        }
        /// <summary>
        /// Sets all four position fields, so there is no smoothing slide and no push-back from an
        /// old posbef.
        /// </summary>
        public void SetPos(Vector3 p)
        {
            smoothingPos = p;
            smoothingPosPrev = p;

            pos = p;
            posbef = p;
        }
        /// <summary>
        /// 描画用にスムージング済みのSwayX情報を返す（リザルト以降は実際の値）
        /// ゲーム進行側からは直に触られないようこの関数を用意
        /// </summary>
        public float SwayX()
        {
            // Returns the smoothed sway during play, like Pos does for position.
            if (screen.state < GameMain.STATE.Result)
            {
                return smoothingSwayX;
            }
            else
            {
                return swayX;
            }
        }
        /// <summary>
        /// Sets both smoothed values and the true value together, so there is no blend.
        /// </summary>
        public void SetSwayX(float s)
        {
            smoothingSwayX = s;
            smoothingSwayXPrev = s;

            swayX = s;
        }
        /// <summary>
        /// プレイヤー側から見た移動ベクトルを算出する
        /// </summary>
        public Vector3 RealVec()
        {
            // Rotates vec about Y by the angle that pos makes around the world origin.
            return RotateVec(vec);
        }
        public Vector3 RotateVec(Vector3 src)
        {
            // The angle comes from the character's own position, not from rot.
            return Vector3.Transform(src, Matrix.CreateRotationY(GetPos2RotY(pos)));
        }
        public Vector3 RotateInvVec(Vector3 src)
        {
            // Inverse of RotateVec for the same pos.
            return Vector3.Transform(src, Matrix.Invert(Matrix.CreateRotationY(GetPos2RotY(pos))));
        }

        /// <summary>
        /// プレイヤー側へ向く回転を算出する
        /// </summary>
        /// <param name="src">この座標へ向かう回転。y軸の値はつかわれない</param>
        public float GetPos2RotY(Vector3 src)
        {
            // Angle of (X, Z) measured from +Z: (1, 0, 0) gives asin 1 = π/2, (0, 0, −1) gives π −
            // 0 = π, and a zero vector gives 0.
            float rotY = 0;
            Vector2 src2 = new Vector2(src.X, src.Z);

            if (src2.LengthSquared() > 0)
            {
                src2.Normalize();
                if (src.Z >= 0)
                {
                    rotY = (float)Math.Asin(src2.X);
                }
                else
                {
                    rotY = (float)(Math.PI - Math.Asin(src2.X));
                }
                return rotY;
            }
            return 0;
        }

        #endregion
        #region 汎用メソッド

        /// <summary>
        /// アニメーション状態を変更できるように次の状態を設定する
        /// </summary>
        public void ChangeState(STATE s)
        {
            // A repeated request is ignored; a different request before UpdateBefore replaces the
            // earlier one.
            if (stateNext == s) return;
            stateNext = s;
        }
        public void ChangeDominantArm(AsLib.AsAvatarModel.DominantArm s)
        {
            // Same pattern as ChangeState, but for the arm.
            if (dominantArmNext == s) return;
            dominantArmNext = s;
        }
        #endregion
        #region 汎用メソッド

        /// <summary>
        /// Counts characters strictly ahead on X, so the leader gets 0 and tied characters share a
        /// rank.
        /// </summary>
        protected int GetRank()
        {
            int sameRank = 0;

            for (int i = 0; i < screen.character.Length; ++i)
            {
                if (screen.character[i].pos.X > pos.X)
                {
                    sameRank++;
                }
            }

            return sameRank;
        }

        #endregion
        #region ポイント

        /// <summary>
        /// 一位を取得する
        /// </summary>
        protected int GetTopCharacter()
        {
            // The first index with the largest X wins, so ties go to the lower index; the array
            // must not be empty.
            int windex = 0;
            float maxpos = screen.character[0].pos.X;
            for (int i = 1; i < screen.character.Length; ++i)
            {
                if (screen.character[i].pos.X > maxpos)
                {
                    windex = i;
                    maxpos = screen.character[i].pos.X;
                }
            }
            return windex;
        }

        /// <summary>
        /// モデルの位置や姿勢を状態適応と補完処理を行い再設定
        /// </summary>
        public void SetStateModel(GameTime gameTime)
        {
            // Blends pos toward the previous smoothed value by currentSmoothing; at 0.5 with
            // previous 0 and pos 10 the results are 5, then 7.5, then 8.75.
            smoothingPosPrev = smoothingPos;
            smoothingSwayXPrev = smoothingSwayX;
            if (currentSmoothing > 0)
            {
                Vector3.Lerp(ref pos, ref smoothingPosPrev, currentSmoothing, out smoothingPos);
                smoothingSwayX = MathHelper.Lerp(swayX, smoothingSwayXPrev, currentSmoothing);
            }
            else
            {
                smoothingPos = pos;
                smoothingSwayX = swayX;
            }

            // Model positions are stored relative to the camera scroll, so they must be recomputed
            // every time the camera scrolls.
            model.pos = Pos() - screen.camera.scrollPos;
            model.rot = rot;
            // Sway selects the blend between the current state's two synthesis clips.
            model.SynthesisInterpolationRate = SwayX();
            // Mirrors the pose onto the motion model, so both models stay aligned.
            model.motionModel.pos = model.pos;
            model.motionModel.rot = model.rot;
            model.motionModel.scale = model.scale;
            model.motionModel.SynthesisInterpolationRate = model.SynthesisInterpolationRate;
        }

        /// <summary>
        /// パッドを振動させる。0～1の範囲でパワーを指定する
        /// left=初期値,leftAdd=なめらかに遷移するように指定,right/rightAddも
        /// </summary>
        protected virtual void SetVibration(float left, float leftAdd, float right, float rightAdd)
        {
        }

        public virtual void PointAdd(int add)
        {
        }

        public virtual void PointAddAction(int add)
        {
        }

        public virtual void PointDisp(int disp)
        {
        }

        #endregion
        #region 演出

        /// <summary>
        /// 倒された時の演出
        /// </summary>
        public void KillAction(GameTime gameTime)
        {
        }

        /// <summary>
        /// ブーストした時の演出
        /// </summary>
        public void BoostEffect(GameTime gameTime)
        {
            // The flash uses the model's world translation raised by 20; the local pos shadows the
            // field.
            Vector3 pos = model.WorldMatrix().Translation;
            pos.Y += 20f;
            screen.AddPointLightEffect(gameTime, 1f, pos, 60f, new Vector3(0.2f, 0.8f, 0.8f), 0.8f, 1f, 0f);
            Program.game.SE_Play("se_boost");
        }
        /// <summary>
        /// 攻撃を当てた時の演出
        /// </summary>
        public void HitAction(GameTime gameTime)
        {
            // Converts to scroll-relative space and raises by 20 before adding the light and 30
            // hit particles.
            Vector3 pos = Pos() - screen.camera.scrollPos;
            pos.Y += 20f;
            screen.AddPointLightEffect(gameTime, 1f, pos, 60f, new Vector3(1f, 0.5f, 0.5f), 0.8f, 1f, 0f);
            Program.game.SE_Play("se_attack");
            screen.hitParticle.AddParticle(pos, Vector3.Zero, 30);
        }
        /// <summary>
        /// コースアウトした時の演出
        /// </summary>
        public void CourseOutAction(GameTime gameTime)
        {
            // Uses the same light, particles and offset as HitAction, but plays a different sound.
            Vector3 pos = Pos() - screen.camera.scrollPos;
            pos.Y += 20f;
            screen.AddPointLightEffect(gameTime, 1f, pos, 60f, new Vector3(1f, 0.5f, 0.5f), 0.8f, 1f, 0f);
            Program.game.SE_Play("se_courseout");
            screen.hitParticle.AddParticle(pos, Vector3.Zero, 30);
        }

        /// <summary>
        /// アイテムブロックを壊した時の演出
        /// </summary>
        /// <param name="floorIndex">アイテムブロックを含む床のインデックス</param>
        /// <param name="blockIndex">アイテムブロックのインデックス</param>
        public void BlockBreakAction(GameTime gameTime, int floorIndex, int blockIndex)
        {
        }
        /// <summary>
        /// アイテムブロックを復活させた時の演出
        /// </summary>
        /// <param name="floorIndex">アイテムブロックを含む床のインデックス</param>
        /// <param name="blockIndex">アイテムブロックのインデックス</param>
        public void BlockRepairAction(GameTime gameTime, int floorIndex, int blockIndex)
        {
        }

        #endregion

        public void FloorListDataRefresh()
        {
            // Replaces the candidate flags with arrays sized to the current map; needed after any
            // change to map.floorList.
            mapCollsionCalcData = new MapCollisionCalcData(screen.map);
        }
        #endregion
    }
}
