/*
 * Declares the tuning limits, layout constants and shared state for a course of floating islands,
 * and holds no logic of its own. Static fields such as the model, collision and position tables
 * and the twenty fixed courses are shared by every Map instance. Instance fields hold one course:
 * its edit data and cursor models, the live floor list with its begin and end window, the front
 * and back draw areas, checkpoint and goal state, a point light and the material UV scroll
 * offsets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AsLib;
using SkinnedModel;
using Main.Game00;

namespace Main.Game00
{
    public partial class Map 
    {
        // 浮島種類数定数
        public const int FloorCapacityMin = 100;
        /// <summary>
        /// Paired Min/Max constants bound each tunable value. Here the number of floor entries a
        /// course may hold runs from 100 to 3000.
        /// </summary>
        public const int FloorCapacityMax = 3000;
        // 浮島寸法定数
        public const float FloorScaleYMin = 0.5f;
        /// <summary>
        /// Vertical scale bounds, so an island can be squashed to half height or stretched to
        /// double.
        /// </summary>
        public const float FloorScaleYMax = 2.0f;
        // 浮島膨らみ幅定数
        public const float FloorBulgeSpeedMin = 0.3f;
        public const float FloorBulgeSpeedMax = 10.0f;
        // 位置分割敷定数
        public const int FloorBeginSepalate = 10;
        public const int FloorEndSepalate = 30;
        public const float FloorSapalateSize = 20.0f;
        // 手前描画幅定数
        public const float FloorDispWidth = 280.0f;
        // 背景描画幅定数
        public const float FloorBackDispWidth = 330.0f;
        // 背景描画位置定数
        public const float FloorBackDispZ = -150.0f;
        // 背景描画手前定数
        public const float FloorBackDispFrontX = 1024.0f - 234.0f;
        // 草生成量定数
        public const int FloorTotalGrassMax = 2048;
        public const int FloorSepalateGrassMax = 2;
        public const float FloorGrassWidth = 50.0f;
        public const float FloorGrassHeight = 50.0f;
        // チェックポイント長さ
        public const int FloorCheckPointLengthMin = 10;
        public const int FloorCheckPointLengthMax = 1000;
        // リザルトの背景表示
        public const float ResultBgDispY = 1000.0f;
        // マテリアルタイプ流れ速度（Z方向スクロール
        public const float MaterialTypeMat_50_Scrool_Z = -1.0f;
        public const float MaterialTypeMat_51_Scrool_Z = 1.0f;
        /// <summary>
        /// Prefix shared by the material names, as seen in the Mat_50 and Mat_51 constants above.
        /// </summary>
        public const String MaterialString = "Mat_";

        /// <summary>
        /// Static position tables shared by all instances: cogwheels by X, homes and drifting
        /// objects by Z.
        /// </summary>
        private static float[] FloorCogwheelPosX; // 歯車の位置X
        private static float[] FloorHomePosZ;     // 家の位置Z
        private static float[] FloorCaterpillarPosZ; // 流れ物の位置Z

        public static Dictionary<MaterialType, int> MaterialPriority;

        // 浮島の高さ

        public static int[] FloorSize;

        /// <summary>
        /// Number of floor types offered in the editor: every type before Floor92_00 (the goal)
        /// is listed.
        /// </summary>
        public const FloorType FloorEditMax = FloorType.Floor92_00;

        // １マップデータ
        public CourseEditData[] courseEditData;

        //  非固定カーソルモデル
        public MapModel editFloorCursorModel;
        //  選択中浮島モデル
        public MapModel editFloorSelectModel;
        //  浮島カーソル時間動作ごと初期化
        public float editFloorCursorModelTime;

        // 浮島上下テクスチャ
        private static MapModel floorMaterial;
        // 浮島パラメータ
        public static MapModel[] floorTypeList;
        // 浮島あたり判定
        public static FloorCollisionList[] floorCollision;
        // 家
        private static MapModel floorHome;
        // 歯車
        private static MapModel floorCogwheel;
        /// <summary>
        /// One rotation angle per home row, kept in step with FloorHomePosZ.
        /// </summary>
        private static float[] floorCogwheelRotY; // 歯車回転角度
        // 流れ物
        private static MapModel floorCaterpillar;
        /// <summary>
        /// One X coordinate per drifting object, alongside the Z values in FloorCaterpillarPosZ.
        /// </summary>
        private static float[] floorCaterpillarX; // 流れ物位置座標
        // 背景
        private static AsModel resultBg;            // リザルト画面背景
        private static AsModel resultFloor;            // リザルト画面足場




        // ゲーム画面参照
        private GameMain screen;

        /// <summary>
        /// Floors currently built for this course. floorListBegin and floorListEnd mark the part
        /// still in use.
        /// </summary>
        public List<Floor> floorList;
        public int floorListBegin;              // 浮島リストのペンデイグ。地面より先の浮島を削除。
        public int floorListEnd;
        public int floorListTotalSize;

        /// <summary>
        /// Separate draw areas for the near row of islands and the background row behind it.
        /// </summary>
        public DrawFloorArea drawFrontArea;
        public DrawFloorArea drawBackArea;

        /// <summary>
        /// One state per checkpoint, with the goal held apart in goalPointState.
        /// </summary>
        public CheckPointState[] checkPointState;
        public CheckPointState goalPointState;

        /// <summary>
        /// Instance field, so each Map keeps its own light rather than sharing one through the
        /// statics.
        /// </summary>
        AsPointLight pointLightShader;

        // UV値は操作ごとに初期される。
        private Vector2 MaterialTypeMat_50_Scrool_UVOffset;
        private Vector2 MaterialTypeMat_51_Scrool_UVOffset;
        private Vector2 UVOffsetSetParam;                         // 内部の計算パラメータ
        private float HomeCogwheelRotY;



        #region 固定マップ

        /// <summary>
        /// Built-in course layouts, one floor array per fixed course, numbered 01 to 20.
        /// </summary>
        private static EditCourseData.Floor[] FixedCourse01;
        private static EditCourseData.Floor[] FixedCourse02;
        private static EditCourseData.Floor[] FixedCourse03;
        private static EditCourseData.Floor[] FixedCourse04;
        private static EditCourseData.Floor[] FixedCourse05;
        private static EditCourseData.Floor[] FixedCourse06;
        private static EditCourseData.Floor[] FixedCourse07;
        private static EditCourseData.Floor[] FixedCourse08;
        private static EditCourseData.Floor[] FixedCourse09;
        private static EditCourseData.Floor[] FixedCourse10;
        private static EditCourseData.Floor[] FixedCourse11;
        private static EditCourseData.Floor[] FixedCourse12;
        private static EditCourseData.Floor[] FixedCourse13;
        private static EditCourseData.Floor[] FixedCourse14;
        private static EditCourseData.Floor[] FixedCourse15;
        private static EditCourseData.Floor[] FixedCourse16;
        private static EditCourseData.Floor[] FixedCourse17;
        private static EditCourseData.Floor[] FixedCourse18;
        private static EditCourseData.Floor[] FixedCourse19;
        private static EditCourseData.Floor[] FixedCourse20;


        /// <summary>
        /// The fixed courses wrapped as EditCourseData, static so all instances share them.
        /// </summary>
        public static EditCourseData[] FixedCourseList;

        #endregion
    }

}
