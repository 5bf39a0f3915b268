/*
 * Fills, once per program run, the static tables that Map reads: a size for each floor type loaded
 * from an embedded text resource, a material priority table, a few fixed position arrays, and
 * twenty predefined courses. Each course is written as an ordered list of FloorType values.
 * FixedCourse turns that list into EditCourseData.Floor records with fixed edit values. Each
 * result is then paired with a name in FixedCourseList. Course selection counts
 * FixedCourseList.Length entries before its random course and its edit courses, so the order of
 * this array is the order in which they are offered.
 */
using System.Collections.Generic;
using System.IO;
using static Main.Game00.Map.FloorType;

namespace Main.Game00
{
    public partial class Map
    {
        /// <summary>
        /// The runtime runs this static constructor once, before Map is first used, so any
        /// exception here (a missing resource or a bad line) comes out as a
        /// TypeInitializationException and leaves Map unusable. The MaterialPriority table set
        /// below ranks Mat_Boost3 (30) above Mat_Boost1 (20), Mat_Jump (10), Mat_Normal (0), the
        /// two Scrool types tied at -10, Mat_Slow (-20) and Mat_Down (-30). Material types without
        /// an entry are not keys, so the dictionary indexer throws KeyNotFoundException for them.
        /// Listing one key twice in the initializer throws ArgumentException during this
        /// constructor.
        /// </summary>
        static Map()
        {
            // 浮島の長さ（コンテンツ生成と共用のデータ）
            FloorSize = new int[(int)FloorType.MAX];
            // The resource name must match the embedded resource exactly. If it does not,
            // GetManifestResourceStream returns null and the StreamReader constructor throws
            // ArgumentNullException. The using block disposes the reader, which also closes the
            // resource stream.
            using (StreamReader reader = new StreamReader(typeof(Map).Assembly.GetManifestResourceStream("Main.Game00.FloorSize.txt")))
            {
                // Reads exactly (int)FloorType.MAX lines, and line i gives the size for enum value
                // i, so the lines must follow the enum order. Extra lines after that are ignored.
                // A missing line makes ReadLine return null, and the Split call then throws
                // NullReferenceException.
                for (int i = 0; i < FloorSize.Length; i++)
                {
                    // Each line is split on single spaces and the second token is parsed. For
                    // example, a line "name 12" splits into "name" and "12" and stores 12. Two
                    // spaces, as in "name  12", give an empty second token and a FormatException.
                    // A line with no space throws IndexOutOfRangeException. Tokens after the
                    // second are ignored.
                    FloorSize[i] = int.Parse(reader.ReadLine().Split(' ')[1]);
                }
            }

            // COMが選ぶ材質の優先度
            MaterialPriority = new Dictionary<MaterialType, int>
            {
                { MaterialType.Mat_Normal, 0 },
                { MaterialType.Mat_Slow, -20 },
                { MaterialType.Mat_Down, -30 },
                { MaterialType.Mat_Boost1, 20 },
                { MaterialType.Mat_Boost3, 30 },
                { MaterialType.Mat_Jump, 10 },
                { MaterialType.Mat_ScroolUp, -10 },
                { MaterialType.Mat_ScroolDown, -10 },
            };

            // Four values in ascending order, symmetric about zero and 160 apart: -240, -80, 80
            // and 240. Index 0 is the most negative value.
            FloorCogwheelPosX = new float[] { -240.0f, -80.0f, 80.0f, 240.0f };
            // Two values: index 0 is positive (160) and index 1 is negative (-310). They are not
            // mirror images of each other.
            FloorHomePosZ = new float[] { 160.0f, -310.0f };
            // Each value is 40 closer to zero than the FloorHomePosZ entry at the same index: 160
            // becomes 120 and -310 becomes -270. If either array is changed, keep the two pairs
            // aligned by index.
            FloorCaterpillarPosZ = new float[] { 120.0f, -270.0f };

            // 固定マップ
            FixedCourse01 = FixedCourse(
                Floor01_00, Floor04_01, Floor04_10, Floor01_30, Floor04_03, Floor04_03, Floor04_01, Floor01_00,
                Floor01_50, Floor04_03, Floor04_01, Floor00_00, Floor01_00, Floor01_30, Floor01_04, Floor04_12,
                Floor01_00, Floor01_60, Floor01_20, Floor01_30, Floor01_60, Floor01_10, Floor01_40, Floor04_02,
                Floor91_00, Floor01_60, Floor04_13, Floor00_00, Floor01_00, Floor01_10, Floor04_00, Floor01_41,
                Floor04_10, Floor01_10, Floor01_20);
            // Course 02 has 36 floors, one more than Course 01's 35. The argument order is the
            // floor order: the first argument becomes floorList[0]. Repeated neighbours, such as
            // the two Floor04_03 entries in Course 01, become separate floors.
            FixedCourse02 = FixedCourse(
                Floor01_30, Floor00_00, Floor01_30, Floor01_40, Floor01_53, Floor00_00, Floor01_60, Floor01_00,
                Floor01_50, Floor01_40, Floor01_30, Floor04_02, Floor01_60, Floor05_04, Floor00_00, Floor01_53,
                Floor04_10, Floor01_00, Floor01_31, Floor91_00, Floor01_60, Floor01_11, Floor01_03, Floor00_00,
                Floor01_60, Floor01_60, Floor01_00, Floor01_30, Floor01_00, Floor01_60, Floor01_10, Floor01_60,
                Floor01_40, Floor00_00, Floor01_10, Floor01_60);
            // Course 03 has 50 floors. Each FixedCourse call allocates its own array, so no two
            // courses share floor storage.
            FixedCourse03 = FixedCourse(
                Floor01_20, Floor01_30, Floor01_30, Floor01_50, Floor01_30, Floor01_40, Floor01_20, Floor06_09,
                Floor00_00, Floor02_05, Floor01_00, Floor01_50, Floor01_01, Floor01_20, Floor01_10, Floor04_03,
                Floor01_30, Floor00_00, Floor01_10, Floor01_20, Floor01_60, Floor91_00, Floor01_50, Floor01_10,
                Floor01_44, Floor06_02, Floor01_30, Floor01_20, Floor01_20, Floor01_40, Floor05_03, Floor01_00,
                Floor04_01, Floor01_40, Floor01_30, Floor01_50, Floor04_02, Floor04_03, Floor01_11, Floor01_50,
                Floor04_03, Floor01_20, Floor91_00, Floor00_00, Floor01_40, Floor01_50, Floor01_50, Floor01_13,
                Floor04_12, Floor04_03);
            // Course 04 has 62 floors. Adding or removing an argument changes only this course's
            // length; nothing else in this constructor depends on it.
            FixedCourse04 = FixedCourse(
                Floor01_50, Floor01_53, Floor04_01, Floor04_11, Floor01_00, Floor04_01, Floor05_02, Floor01_10,
                Floor04_01, Floor04_01, Floor01_60, Floor01_30, Floor01_00, Floor01_30, Floor00_00, Floor06_04,
                Floor01_14, Floor00_00, Floor01_30, Floor01_60, Floor01_30, Floor05_03, Floor91_00, Floor01_30,
                Floor01_10, Floor01_10, Floor01_50, Floor01_30, Floor01_60, Floor01_42, Floor01_20, Floor01_30,
                Floor03_07, Floor01_10, Floor00_00, Floor00_00, Floor01_33, Floor01_10, Floor01_50, Floor04_01,
                Floor01_60, Floor01_00, Floor01_20, Floor01_00, Floor91_00, Floor04_03, Floor05_03, Floor01_60,
                Floor00_00, Floor01_00, Floor01_20, Floor01_21, Floor05_00, Floor01_50, Floor01_40, Floor04_00,
                Floor05_03, Floor04_02, Floor01_40, Floor01_50, Floor01_10, Floor01_50);
            // Course 05 has 76 floors. All of these lists are built inside the static constructor,
            // so their cost is paid once, on the first use of Map.
            FixedCourse05 = FixedCourse(
                Floor01_30, Floor01_43, Floor03_04, Floor01_50, Floor01_00, Floor01_23, Floor01_10, Floor05_05,
                Floor04_00, Floor01_00, Floor01_00, Floor01_00, Floor01_00, Floor06_03, Floor06_09, Floor00_00,
                Floor00_00, Floor01_50, Floor04_02, Floor01_30, Floor01_20, Floor01_22, Floor01_64, Floor05_00,
                Floor91_00, Floor01_30, Floor01_60, Floor01_40, Floor01_30, Floor01_63, Floor04_01, Floor01_00,
                Floor01_00, Floor01_30, Floor01_30, Floor01_10, Floor00_00, Floor01_20, Floor03_07, Floor01_50,
                Floor00_00, Floor01_40, Floor01_30, Floor01_10, Floor00_00, Floor01_10, Floor04_03, Floor91_00,
                Floor01_20, Floor04_03, Floor00_00, Floor01_23, Floor01_00, Floor01_50, Floor03_02, Floor00_00,
                Floor01_60, Floor01_20, Floor01_60, Floor04_13, Floor01_50, Floor04_12, Floor00_00, Floor01_40,
                Floor04_01, Floor01_00, Floor01_00, Floor01_20, Floor01_50, Floor91_00, Floor04_00, Floor01_30,
                Floor04_02, Floor01_30, Floor01_40, Floor05_00);
            // Course 06 has 79 floors. Any FloorType member can appear here because of the using
            // static directive; the enum value, cast to int, is what gets stored.
            FixedCourse06 = FixedCourse(
                Floor01_10, Floor01_10, Floor00_00, Floor04_01, Floor00_00, Floor03_01, Floor01_00, Floor01_20,
                Floor01_20, Floor04_10, Floor01_60, Floor01_60, Floor01_40, Floor01_00, Floor05_03, Floor01_23,
                Floor01_40, Floor05_05, Floor01_12, Floor04_03, Floor00_00, Floor01_41, Floor01_00, Floor91_00,
                Floor05_04, Floor01_60, Floor01_10, Floor01_00, Floor04_00, Floor01_00, Floor01_61, Floor01_20,
                Floor01_00, Floor01_00, Floor01_33, Floor05_02, Floor01_10, Floor06_06, Floor01_00, Floor01_60,
                Floor02_04, Floor03_07, Floor01_60, Floor01_00, Floor01_40, Floor91_00, Floor02_03, Floor01_20,
                Floor01_40, Floor04_11, Floor01_60, Floor80_20, Floor00_00, Floor01_40, Floor00_00, Floor01_11,
                Floor01_40, Floor03_04, Floor01_30, Floor06_00, Floor01_01, Floor01_60, Floor01_20, Floor01_20,
                Floor01_10, Floor03_07, Floor91_00, Floor01_50, Floor05_02, Floor01_30, Floor01_10, Floor01_10,
                Floor01_54, Floor01_50, Floor01_04, Floor01_60, Floor01_30, Floor01_60, Floor80_00);
            // Course 07 has 95 floors.
            FixedCourse07 = FixedCourse(
                Floor01_60, Floor06_02, Floor80_10, Floor01_00, Floor03_00, Floor01_22, Floor04_10, Floor01_60,
                Floor01_50, Floor00_00, Floor04_00, Floor00_00, Floor01_10, Floor03_05, Floor02_00, Floor01_00,
                Floor01_60, Floor01_30, Floor01_60, Floor01_60, Floor91_00, Floor01_20, Floor00_00, Floor01_10,
                Floor01_30, Floor01_62, Floor00_00, Floor01_10, Floor01_20, Floor01_10, Floor01_51, Floor00_00,
                Floor00_00, Floor80_20, Floor01_10, Floor01_50, Floor01_20, Floor05_04, Floor01_30, Floor05_02,
                Floor01_13, Floor02_00, Floor91_00, Floor01_50, Floor02_01, Floor06_00, Floor06_07, Floor01_30,
                Floor06_05, Floor04_13, Floor04_01, Floor01_60, Floor04_11, Floor05_00, Floor04_03, Floor01_21,
                Floor01_30, Floor01_30, Floor04_11, Floor04_11, Floor01_60, Floor01_04, Floor01_01, Floor04_03,
                Floor80_10, Floor91_00, Floor02_02, Floor01_30, Floor01_10, Floor00_00, Floor01_20, Floor01_01,
                Floor00_00, Floor02_02, Floor01_50, Floor01_01, Floor01_00, Floor04_02, Floor03_07, Floor01_60,
                Floor01_40, Floor05_02, Floor01_00, Floor01_00, Floor05_03, Floor01_20, Floor01_22, Floor05_00,
                Floor01_30, Floor01_61, Floor91_00, Floor06_01, Floor00_00, Floor04_10, Floor00_00);
            // Course 08 has 93 floors, slightly fewer than Course 07. Course lengths mostly grow
            // through the list but do not rise strictly.
            FixedCourse08 = FixedCourse(
                Floor01_30, Floor01_50, Floor05_00, Floor01_50, Floor04_01, Floor80_00, Floor02_05, Floor01_60,
                Floor80_20, Floor01_10, Floor01_13, Floor01_00, Floor00_00, Floor01_60, Floor01_60, Floor01_10,
                Floor80_00, Floor91_00, Floor01_33, Floor01_60, Floor00_00, Floor01_60, Floor02_05, Floor01_60,
                Floor00_00, Floor01_20, Floor01_40, Floor01_10, Floor01_10, Floor01_23, Floor01_52, Floor01_33,
                Floor01_50, Floor00_00, Floor01_60, Floor91_00, Floor01_02, Floor01_00, Floor01_34, Floor01_51,
                Floor01_50, Floor00_00, Floor04_01, Floor01_60, Floor01_30, Floor01_20, Floor03_02, Floor01_50,
                Floor01_60, Floor00_00, Floor04_12, Floor01_50, Floor00_00, Floor01_60, Floor91_00, Floor01_60,
                Floor00_00, Floor05_03, Floor01_30, Floor03_02, Floor01_04, Floor01_10, Floor04_02, Floor01_12,
                Floor01_20, Floor00_00, Floor04_01, Floor04_10, Floor00_00, Floor05_04, Floor01_00, Floor00_00,
                Floor01_00, Floor04_10, Floor01_20, Floor01_20, Floor03_07, Floor01_60, Floor05_00, Floor91_00,
                Floor01_40, Floor00_00, Floor03_01, Floor01_00, Floor02_00, Floor01_31, Floor01_40, Floor01_50,
                Floor01_20, Floor01_20, Floor01_60, Floor01_40, Floor05_01);
            // Course 09 has 103 floors, the first fixed course over one hundred.
            FixedCourse09 = FixedCourse(
                Floor01_30, Floor00_00, Floor00_00, Floor01_63, Floor05_01, Floor01_00, Floor01_10, Floor02_05,
                Floor01_41, Floor05_04, Floor01_00, Floor01_11, Floor80_20, Floor00_00, Floor01_50, Floor01_61,
                Floor01_00, Floor05_03, Floor01_22, Floor01_30, Floor91_00, Floor01_20, Floor01_30, Floor01_23,
                Floor01_60, Floor01_60, Floor02_05, Floor00_00, Floor01_60, Floor80_10, Floor00_00, Floor05_01,
                Floor01_50, Floor00_00, Floor01_40, Floor80_20, Floor91_00, Floor01_60, Floor02_03, Floor01_60,
                Floor01_30, Floor80_10, Floor01_10, Floor01_23, Floor05_04, Floor00_00, Floor05_02, Floor01_20,
                Floor01_40, Floor00_00, Floor01_00, Floor01_63, Floor01_42, Floor01_40, Floor01_34, Floor91_00,
                Floor04_00, Floor04_00, Floor00_00, Floor01_50, Floor03_00, Floor00_00, Floor01_40, Floor06_07,
                Floor06_03, Floor01_00, Floor06_08, Floor01_60, Floor04_00, Floor80_10, Floor04_00, Floor01_32,
                Floor01_60, Floor01_00, Floor01_30, Floor05_01, Floor01_20, Floor00_00, Floor03_00, Floor01_20,
                Floor91_00, Floor01_60, Floor06_08, Floor04_00, Floor01_10, Floor00_00, Floor01_10, Floor01_22,
                Floor01_50, Floor04_11, Floor01_52, Floor01_51, Floor01_22, Floor01_30, Floor00_00, Floor01_40,
                Floor01_10, Floor01_62, Floor04_02, Floor03_04, Floor01_30, Floor91_00, Floor05_02);
            // Course 10 has 108 floors.
            FixedCourse10 = FixedCourse(
                Floor01_60, Floor06_08, Floor01_30, Floor01_11, Floor01_54, Floor80_00, Floor06_08, Floor04_02,
                Floor00_00, Floor01_44, Floor05_02, Floor01_01, Floor02_04, Floor05_05, Floor04_11, Floor01_10,
                Floor00_00, Floor01_30, Floor01_60, Floor91_00, Floor01_60, Floor04_00, Floor01_00, Floor03_00,
                Floor01_10, Floor01_00, Floor01_20, Floor02_01, Floor06_03, Floor01_20, Floor00_00, Floor04_03,
                Floor00_00, Floor01_00, Floor03_07, Floor01_00, Floor01_30, Floor03_01, Floor00_00, Floor00_00,
                Floor00_00, Floor01_30, Floor80_20, Floor01_50, Floor00_00, Floor91_00, Floor01_60, Floor01_40,
                Floor02_05, Floor05_05, Floor01_01, Floor01_60, Floor01_50, Floor01_62, Floor00_00, Floor03_03,
                Floor01_30, Floor01_10, Floor01_51, Floor01_13, Floor01_12, Floor01_50, Floor91_00, Floor01_62,
                Floor01_40, Floor01_40, Floor06_03, Floor01_10, Floor00_00, Floor01_40, Floor01_50, Floor04_03,
                Floor05_04, Floor01_50, Floor05_03, Floor01_60, Floor04_03, Floor01_40, Floor06_04, Floor01_00,
                Floor91_00, Floor00_00, Floor05_03, Floor01_30, Floor05_02, Floor01_20, Floor01_51, Floor01_30,
                Floor01_52, Floor05_04, Floor00_00, Floor01_52, Floor01_60, Floor02_03, Floor04_13, Floor01_30,
                Floor04_00, Floor01_60, Floor80_20, Floor91_00, Floor01_40, Floor04_00, Floor01_23, Floor01_63,
                Floor05_04, Floor01_50, Floor01_40, Floor01_13);
            // Course 11 has 124 floors.
            FixedCourse11 = FixedCourse(
                Floor01_00, Floor01_52, Floor01_62, Floor04_02, Floor01_30, Floor04_03, Floor00_00, Floor01_00,
                Floor01_43, Floor01_00, Floor01_63, Floor06_08, Floor01_20, Floor02_01, Floor00_00, Floor01_30,
                Floor01_60, Floor01_61, Floor01_50, Floor91_00, Floor05_01, Floor01_21, Floor01_00, Floor01_64,
                Floor04_03, Floor01_10, Floor01_11, Floor01_10, Floor01_20, Floor02_02, Floor02_02, Floor80_00,
                Floor01_00, Floor01_60, Floor01_10, Floor01_30, Floor05_03, Floor01_20, Floor00_00, Floor05_00,
                Floor04_10, Floor05_05, Floor91_00, Floor01_40, Floor01_10, Floor05_04, Floor00_00, Floor01_40,
                Floor05_01, Floor01_50, Floor01_30, Floor04_03, Floor02_01, Floor05_03, Floor06_00, Floor01_60,
                Floor01_30, Floor01_20, Floor03_04, Floor01_00, Floor03_06, Floor02_04, Floor01_00, Floor01_10,
                Floor91_00, Floor04_12, Floor01_30, Floor01_40, Floor01_30, Floor05_00, Floor00_00, Floor04_02,
                Floor05_02, Floor01_40, Floor01_60, Floor04_01, Floor04_03, Floor06_11, Floor04_01, Floor80_30,
                Floor01_20, Floor06_10, Floor04_02, Floor01_50, Floor91_00, Floor01_60, Floor01_33, Floor80_20,
                Floor01_12, Floor80_20, Floor01_50, Floor05_04, Floor01_00, Floor03_03, Floor00_00, Floor05_03,
                Floor01_30, Floor00_00, Floor01_00, Floor01_20, Floor04_02, Floor01_63, Floor04_03, Floor91_00,
                Floor01_64, Floor00_00, Floor04_10, Floor01_54, Floor04_01, Floor04_00, Floor01_30, Floor05_01,
                Floor01_22, Floor01_43, Floor01_00, Floor01_40, Floor00_00, Floor80_00, Floor01_30, Floor01_00,
                Floor05_03, Floor01_50, Floor01_10, Floor00_00);
            // Course 12 has 143 floors.
            FixedCourse12 = FixedCourse(
                Floor01_10, Floor01_44, Floor01_20, Floor04_03, Floor02_01, Floor04_03, Floor01_31, Floor01_04,
                Floor01_14, Floor00_00, Floor05_01, Floor01_30, Floor80_10, Floor01_63, Floor02_01, Floor01_10,
                Floor00_00, Floor00_00, Floor02_01, Floor06_02, Floor01_13, Floor01_60, Floor00_00, Floor91_00,
                Floor05_04, Floor00_00, Floor02_04, Floor00_00, Floor02_04, Floor01_04, Floor01_52, Floor04_01,
                Floor01_02, Floor04_10, Floor01_10, Floor00_00, Floor01_00, Floor06_00, Floor01_20, Floor02_02,
                Floor04_00, Floor00_00, Floor01_40, Floor01_22, Floor04_03, Floor01_54, Floor01_10, Floor06_03,
                Floor91_00, Floor03_04, Floor04_11, Floor80_30, Floor01_10, Floor01_20, Floor01_11, Floor80_10,
                Floor04_01, Floor00_00, Floor03_06, Floor01_30, Floor01_20, Floor05_03, Floor01_10, Floor04_00,
                Floor01_10, Floor01_60, Floor04_02, Floor05_05, Floor01_00, Floor80_10, Floor01_20, Floor91_00,
                Floor01_54, Floor01_40, Floor01_60, Floor01_10, Floor04_02, Floor01_50, Floor01_10, Floor01_62,
                Floor01_10, Floor01_00, Floor01_60, Floor01_40, Floor00_00, Floor01_00, Floor05_03, Floor01_60,
                Floor04_01, Floor05_03, Floor91_00, Floor01_10, Floor01_60, Floor01_43, Floor01_13, Floor01_10,
                Floor05_04, Floor02_03, Floor03_03, Floor01_30, Floor01_02, Floor01_61, Floor80_20, Floor02_05,
                Floor01_50, Floor01_30, Floor01_01, Floor05_04, Floor91_00, Floor01_10, Floor01_40, Floor00_00,
                Floor02_01, Floor05_04, Floor01_50, Floor01_40, Floor01_10, Floor01_33, Floor01_20, Floor00_00,
                Floor04_00, Floor06_04, Floor01_40, Floor05_04, Floor06_00, Floor01_50, Floor06_00, Floor00_00,
                Floor00_00, Floor01_30, Floor03_01, Floor02_01, Floor91_00, Floor00_00, Floor05_01, Floor01_52,
                Floor01_20, Floor00_00, Floor01_00, Floor01_30, Floor01_44, Floor01_00, Floor06_07);
            // Course 13 has 141 floors, two fewer than Course 12.
            FixedCourse13 = FixedCourse(
                Floor01_60, Floor01_60, Floor05_05, Floor01_40, Floor01_60, Floor00_00, Floor01_20, Floor01_20,
                Floor01_30, Floor04_00, Floor01_20, Floor05_05, Floor01_20, Floor01_52, Floor05_01, Floor01_10,
                Floor01_32, Floor01_30, Floor91_00, Floor01_53, Floor01_60, Floor04_12, Floor01_44, Floor01_00,
                Floor01_50, Floor05_02, Floor02_03, Floor06_01, Floor01_21, Floor01_62, Floor01_03, Floor04_02,
                Floor01_20, Floor01_20, Floor01_40, Floor00_00, Floor01_03, Floor04_12, Floor01_00, Floor01_10,
                Floor91_00, Floor01_50, Floor01_52, Floor00_00, Floor00_00, Floor05_00, Floor04_01, Floor01_30,
                Floor01_23, Floor03_06, Floor00_00, Floor05_00, Floor04_01, Floor01_30, Floor01_40, Floor01_00,
                Floor01_50, Floor01_61, Floor06_00, Floor01_00, Floor01_20, Floor04_10, Floor80_20, Floor04_13,
                Floor91_00, Floor05_03, Floor01_61, Floor01_60, Floor01_20, Floor01_60, Floor01_50, Floor01_50,
                Floor04_02, Floor01_50, Floor01_41, Floor04_00, Floor01_02, Floor01_01, Floor01_03, Floor01_24,
                Floor06_05, Floor02_01, Floor01_30, Floor91_00, Floor01_10, Floor01_20, Floor01_40, Floor01_30,
                Floor05_05, Floor01_60, Floor02_05, Floor05_02, Floor01_00, Floor03_05, Floor00_00, Floor01_20,
                Floor01_43, Floor00_00, Floor01_00, Floor01_54, Floor01_30, Floor04_01, Floor00_00, Floor01_30,
                Floor04_12, Floor91_00, Floor01_52, Floor01_40, Floor01_00, Floor01_50, Floor04_03, Floor01_41,
                Floor04_03, Floor01_13, Floor00_00, Floor01_60, Floor01_53, Floor01_54, Floor01_30, Floor04_02,
                Floor01_40, Floor01_40, Floor02_01, Floor91_00, Floor06_09, Floor00_00, Floor01_10, Floor05_03,
                Floor01_40, Floor00_00, Floor01_40, Floor00_00, Floor01_10, Floor01_00, Floor03_01, Floor01_52,
                Floor01_52, Floor03_03, Floor04_12, Floor04_03, Floor80_30);
            // Course 14 has 159 floors.
            FixedCourse14 = FixedCourse(
                Floor01_10, Floor01_30, Floor01_44, Floor04_03, Floor00_00, Floor01_50, Floor01_34, Floor01_60,
                Floor01_40, Floor05_01, Floor02_01, Floor01_23, Floor02_04, Floor01_10, Floor01_20, Floor01_34,
                Floor01_32, Floor01_20, Floor00_00, Floor00_00, Floor01_04, Floor05_04, Floor91_00, Floor02_00,
                Floor80_30, Floor01_30, Floor01_10, Floor06_00, Floor03_07, Floor06_03, Floor04_00, Floor00_00,
                Floor00_00, Floor03_05, Floor01_10, Floor01_30, Floor01_20, Floor01_20, Floor06_00, Floor01_40,
                Floor01_02, Floor05_04, Floor01_10, Floor05_01, Floor01_50, Floor03_00, Floor01_61, Floor91_00,
                Floor01_30, Floor00_00, Floor01_10, Floor01_22, Floor01_30, Floor01_30, Floor01_50, Floor00_00,
                Floor01_53, Floor80_30, Floor01_10, Floor00_00, Floor05_02, Floor01_30, Floor01_02, Floor02_04,
                Floor00_00, Floor01_40, Floor00_00, Floor91_00, Floor01_10, Floor01_14, Floor01_60, Floor01_01,
                Floor80_30, Floor00_00, Floor03_05, Floor01_40, Floor00_00, Floor05_01, Floor01_10, Floor01_52,
                Floor01_20, Floor01_20, Floor02_04, Floor06_03, Floor06_02, Floor00_00, Floor00_00, Floor01_50,
                Floor01_34, Floor91_00, Floor80_10, Floor01_40, Floor01_21, Floor01_02, Floor01_41, Floor00_00,
                Floor03_03, Floor04_03, Floor01_03, Floor01_51, Floor80_30, Floor04_13, Floor01_42, Floor06_08,
                Floor01_30, Floor01_10, Floor06_05, Floor01_40, Floor03_07, Floor91_00, Floor01_20, Floor01_42,
                Floor06_00, Floor01_40, Floor01_00, Floor04_01, Floor06_10, Floor06_01, Floor01_12, Floor04_03,
                Floor01_50, Floor04_13, Floor02_05, Floor01_01, Floor01_33, Floor01_10, Floor01_14, Floor01_44,
                Floor00_00, Floor03_04, Floor01_60, Floor06_07, Floor91_00, Floor01_50, Floor01_13, Floor01_12,
                Floor01_10, Floor00_00, Floor01_60, Floor03_02, Floor00_00, Floor01_00, Floor01_12, Floor01_10,
                Floor02_04, Floor01_60, Floor01_10, Floor02_04, Floor02_02, Floor04_12, Floor00_00, Floor05_01,
                Floor01_20, Floor01_50, Floor91_00, Floor01_20, Floor02_01, Floor80_20, Floor01_50);
            // Course 15 has 162 floors.
            FixedCourse15 = FixedCourse(
                Floor01_20, Floor80_30, Floor02_05, Floor01_32, Floor03_04, Floor02_04, Floor06_09, Floor00_00,
                Floor80_30, Floor01_40, Floor01_51, Floor05_05, Floor01_00, Floor01_30, Floor03_01, Floor01_20,
                Floor03_04, Floor91_00, Floor01_13, Floor01_11, Floor01_10, Floor00_00, Floor01_01, Floor01_10,
                Floor01_60, Floor00_00, Floor00_00, Floor02_03, Floor02_04, Floor06_05, Floor01_30, Floor02_00,
                Floor04_03, Floor01_00, Floor00_00, Floor03_06, Floor01_44, Floor01_10, Floor80_10, Floor01_20,
                Floor01_20, Floor06_03, Floor91_00, Floor80_10, Floor01_50, Floor80_10, Floor06_11, Floor03_05,
                Floor06_07, Floor01_10, Floor01_20, Floor01_42, Floor05_03, Floor01_10, Floor04_03, Floor01_52,
                Floor03_04, Floor02_02, Floor03_00, Floor02_00, Floor00_00, Floor05_04, Floor01_20, Floor91_00,
                Floor00_00, Floor01_00, Floor05_04, Floor01_50, Floor04_03, Floor05_05, Floor01_10, Floor04_00,
                Floor04_01, Floor01_24, Floor01_61, Floor01_52, Floor01_43, Floor01_00, Floor03_04, Floor01_00,
                Floor01_30, Floor01_30, Floor00_00, Floor02_04, Floor01_30, Floor91_00, Floor04_01, Floor00_00,
                Floor04_02, Floor03_03, Floor01_50, Floor06_01, Floor03_05, Floor01_04, Floor01_12, Floor80_10,
                Floor01_13, Floor00_00, Floor01_21, Floor03_07, Floor01_40, Floor01_30, Floor01_20, Floor06_07,
                Floor01_02, Floor01_54, Floor01_20, Floor01_00, Floor01_44, Floor01_40, Floor91_00, Floor01_00,
                Floor80_20, Floor01_50, Floor05_00, Floor01_51, Floor01_30, Floor01_60, Floor01_30, Floor01_44,
                Floor01_20, Floor01_03, Floor06_02, Floor01_52, Floor01_54, Floor05_04, Floor01_10, Floor80_00,
                Floor91_00, Floor01_40, Floor06_07, Floor03_07, Floor00_00, Floor01_00, Floor06_11, Floor01_51,
                Floor06_00, Floor01_40, Floor00_00, Floor04_02, Floor01_54, Floor03_00, Floor01_64, Floor00_00,
                Floor01_20, Floor05_02, Floor01_00, Floor80_30, Floor01_30, Floor91_00, Floor01_61, Floor03_06,
                Floor01_30, Floor01_32, Floor04_02, Floor01_24, Floor01_20, Floor01_62, Floor01_60, Floor05_04,
                Floor06_09, Floor01_60);
            // Course 16 has 170 floors.
            FixedCourse16 = FixedCourse(
                Floor01_30, Floor03_02, Floor04_00, Floor01_34, Floor01_40, Floor00_00, Floor03_06, Floor04_03,
                Floor01_40, Floor01_23, Floor01_64, Floor01_22, Floor01_20, Floor06_11, Floor01_30, Floor01_10,
                Floor01_23, Floor01_61, Floor02_02, Floor01_62, Floor91_00, Floor05_00, Floor01_40, Floor05_03,
                Floor01_60, Floor01_20, Floor03_01, Floor01_20, Floor00_00, Floor01_33, Floor01_12, Floor80_30,
                Floor01_50, Floor01_51, Floor80_30, Floor01_10, Floor02_00, Floor01_30, Floor91_00, Floor03_06,
                Floor02_05, Floor01_30, Floor80_30, Floor01_53, Floor80_00, Floor01_10, Floor02_04, Floor06_11,
                Floor01_21, Floor01_50, Floor02_04, Floor02_01, Floor02_04, Floor03_07, Floor91_00, Floor06_10,
                Floor03_01, Floor01_50, Floor80_10, Floor04_01, Floor02_02, Floor04_03, Floor01_60, Floor80_30,
                Floor01_23, Floor80_20, Floor01_40, Floor01_40, Floor06_03, Floor01_30, Floor91_00, Floor01_30,
                Floor06_10, Floor01_40, Floor01_00, Floor03_01, Floor06_05, Floor02_03, Floor01_50, Floor01_20,
                Floor06_00, Floor05_02, Floor01_53, Floor01_14, Floor01_00, Floor04_00, Floor01_11, Floor01_40,
                Floor01_63, Floor03_03, Floor01_10, Floor80_00, Floor91_00, Floor01_21, Floor01_40, Floor04_00,
                Floor04_03, Floor02_04, Floor02_04, Floor01_00, Floor02_00, Floor05_04, Floor01_40, Floor01_13,
                Floor05_03, Floor01_00, Floor04_02, Floor04_10, Floor01_33, Floor01_20, Floor01_04, Floor01_00,
                Floor01_40, Floor05_00, Floor06_11, Floor04_02, Floor06_05, Floor91_00, Floor00_00, Floor01_00,
                Floor80_00, Floor01_30, Floor01_50, Floor01_10, Floor02_03, Floor01_20, Floor01_00, Floor04_00,
                Floor01_10, Floor01_31, Floor01_50, Floor04_01, Floor01_52, Floor01_02, Floor00_00, Floor80_00,
                Floor01_60, Floor03_03, Floor01_20, Floor91_00, Floor04_10, Floor00_00, Floor00_00, Floor01_00,
                Floor01_40, Floor06_05, Floor80_00, Floor02_02, Floor06_02, Floor01_62, Floor01_43, Floor01_12,
                Floor80_10, Floor01_40, Floor01_40, Floor02_00, Floor00_00, Floor01_31, Floor01_01, Floor06_02,
                Floor01_44, Floor01_50, Floor91_00, Floor01_04, Floor02_01, Floor00_00, Floor06_00, Floor01_00,
                Floor01_14, Floor04_00);
            // Course 17 has 167 floors, three fewer than Course 16.
            FixedCourse17 = FixedCourse(
                Floor01_50, Floor01_62, Floor01_20, Floor01_20, Floor06_00, Floor04_13, Floor80_30, Floor04_02,
                Floor01_54, Floor03_01, Floor02_00, Floor04_02, Floor02_04, Floor00_00, Floor01_10, Floor01_43,
                Floor01_30, Floor01_22, Floor01_50, Floor91_00, Floor06_04, Floor06_10, Floor03_00, Floor01_40,
                Floor01_20, Floor03_06, Floor01_02, Floor01_10, Floor02_04, Floor05_01, Floor02_04, Floor01_00,
                Floor05_05, Floor01_62, Floor01_51, Floor04_02, Floor01_50, Floor03_04, Floor01_64, Floor91_00,
                Floor01_10, Floor03_07, Floor01_60, Floor04_02, Floor01_24, Floor00_00, Floor03_07, Floor06_03,
                Floor02_04, Floor00_00, Floor06_01, Floor02_00, Floor01_30, Floor04_12, Floor01_20, Floor80_30,
                Floor01_00, Floor01_40, Floor01_40, Floor91_00, Floor01_50, Floor01_10, Floor01_60, Floor05_02,
                Floor01_30, Floor01_20, Floor01_04, Floor01_20, Floor03_03, Floor01_10, Floor06_01, Floor03_02,
                Floor00_00, Floor01_31, Floor80_30, Floor01_30, Floor03_01, Floor01_60, Floor01_44, Floor00_00,
                Floor91_00, Floor01_20, Floor01_00, Floor01_20, Floor04_02, Floor01_53, Floor01_01, Floor03_05,
                Floor01_53, Floor80_10, Floor02_05, Floor01_41, Floor00_00, Floor05_05, Floor01_60, Floor00_00,
                Floor02_00, Floor01_03, Floor01_40, Floor06_08, Floor91_00, Floor00_00, Floor01_64, Floor06_11,
                Floor04_01, Floor80_10, Floor00_00, Floor05_04, Floor06_11, Floor80_20, Floor01_50, Floor01_40,
                Floor01_40, Floor01_60, Floor01_42, Floor01_10, Floor01_41, Floor91_00, Floor01_60, Floor03_01,
                Floor01_13, Floor01_00, Floor00_00, Floor01_10, Floor01_12, Floor01_32, Floor02_00, Floor02_04,
                Floor02_02, Floor04_00, Floor01_40, Floor01_00, Floor06_00, Floor01_40, Floor01_20, Floor00_00,
                Floor80_30, Floor01_32, Floor05_02, Floor04_01, Floor91_00, Floor01_44, Floor05_05, Floor04_00,
                Floor06_10, Floor01_20, Floor01_32, Floor01_00, Floor03_07, Floor01_14, Floor03_01, Floor01_60,
                Floor01_54, Floor01_50, Floor01_62, Floor00_00, Floor01_60, Floor80_20, Floor91_00, Floor01_60,
                Floor01_64, Floor01_30, Floor01_20, Floor01_63, Floor80_20, Floor00_00, Floor02_00);
            // Course 18 has 176 floors; its last row is a full row of eight.
            FixedCourse18 = FixedCourse(
                Floor01_60, Floor01_04, Floor05_04, Floor01_54, Floor06_08, Floor05_03, Floor01_60, Floor06_11,
                Floor05_03, Floor06_10, Floor01_40, Floor01_43, Floor80_30, Floor00_00, Floor01_04, Floor01_20,
                Floor91_00, Floor04_02, Floor02_02, Floor01_20, Floor80_10, Floor01_20, Floor01_60, Floor01_30,
                Floor05_00, Floor01_40, Floor01_30, Floor01_10, Floor01_14, Floor01_10, Floor01_10, Floor06_07,
                Floor01_11, Floor01_50, Floor05_03, Floor01_00, Floor00_00, Floor01_50, Floor91_00, Floor80_20,
                Floor01_24, Floor01_61, Floor02_02, Floor01_00, Floor05_01, Floor01_34, Floor06_10, Floor01_00,
                Floor01_62, Floor03_04, Floor02_00, Floor02_02, Floor01_50, Floor01_54, Floor01_44, Floor01_62,
                Floor91_00, Floor05_00, Floor01_34, Floor01_32, Floor05_03, Floor01_40, Floor05_04, Floor04_10,
                Floor01_60, Floor02_00, Floor80_10, Floor01_60, Floor04_03, Floor80_20, Floor01_10, Floor06_10,
                Floor00_00, Floor01_60, Floor91_00, Floor01_00, Floor06_10, Floor01_13, Floor01_44, Floor03_07,
                Floor01_03, Floor01_63, Floor04_02, Floor01_40, Floor01_01, Floor02_03, Floor03_01, Floor06_06,
                Floor01_10, Floor01_10, Floor02_00, Floor04_10, Floor00_00, Floor02_02, Floor04_02, Floor80_10,
                Floor06_02, Floor06_11, Floor91_00, Floor80_20, Floor01_30, Floor05_01, Floor01_60, Floor80_00,
                Floor01_50, Floor02_01, Floor01_42, Floor06_08, Floor06_02, Floor04_00, Floor01_20, Floor00_00,
                Floor01_14, Floor01_50, Floor05_02, Floor02_03, Floor02_02, Floor91_00, Floor03_04, Floor02_04,
                Floor01_50, Floor06_08, Floor80_00, Floor02_02, Floor05_02, Floor01_40, Floor01_60, Floor02_01,
                Floor05_05, Floor01_40, Floor00_00, Floor01_51, Floor05_04, Floor01_50, Floor91_00, Floor01_24,
                Floor01_62, Floor01_00, Floor01_30, Floor01_20, Floor06_10, Floor05_03, Floor04_00, Floor80_00,
                Floor01_50, Floor02_05, Floor05_05, Floor01_30, Floor01_34, Floor80_00, Floor06_02, Floor02_05,
                Floor91_00, Floor06_03, Floor06_06, Floor06_09, Floor01_12, Floor02_04, Floor06_03, Floor01_50,
                Floor03_02, Floor01_30, Floor06_04, Floor05_01, Floor01_24, Floor01_10, Floor02_02, Floor01_20,
                Floor02_05, Floor03_06, Floor01_40, Floor00_00, Floor01_63, Floor91_00, Floor06_00, Floor05_02);
            // Course 19 has 195 floors.
            FixedCourse19 = FixedCourse(
                Floor01_10, Floor01_10, Floor02_04, Floor00_00, Floor80_20, Floor06_06, Floor01_14, Floor01_61,
                Floor04_13, Floor01_60, Floor02_03, Floor04_13, Floor01_00, Floor02_04, Floor00_00, Floor01_12,
                Floor02_00, Floor01_20, Floor80_30, Floor91_00, Floor01_63, Floor06_10, Floor00_00, Floor01_30,
                Floor01_51, Floor02_03, Floor01_10, Floor80_00, Floor01_20, Floor06_02, Floor01_40, Floor01_40,
                Floor04_03, Floor01_30, Floor05_02, Floor00_00, Floor01_33, Floor05_03, Floor91_00, Floor04_00,
                Floor06_10, Floor02_03, Floor01_54, Floor01_61, Floor06_00, Floor00_00, Floor01_34, Floor01_23,
                Floor04_11, Floor05_03, Floor00_00, Floor01_62, Floor01_60, Floor01_10, Floor05_02, Floor01_50,
                Floor01_20, Floor06_06, Floor91_00, Floor01_14, Floor80_20, Floor01_00, Floor02_00, Floor01_22,
                Floor80_20, Floor01_40, Floor01_13, Floor03_07, Floor06_09, Floor05_01, Floor01_40, Floor05_04,
                Floor06_11, Floor05_03, Floor02_05, Floor03_03, Floor01_54, Floor91_00, Floor80_10, Floor01_44,
                Floor05_02, Floor01_02, Floor01_52, Floor05_02, Floor01_60, Floor05_03, Floor06_10, Floor00_00,
                Floor03_00, Floor01_20, Floor04_02, Floor00_00, Floor01_10, Floor01_10, Floor01_40, Floor04_01,
                Floor01_60, Floor91_00, Floor01_30, Floor06_00, Floor01_54, Floor01_11, Floor01_64, Floor06_03,
                Floor01_50, Floor02_04, Floor06_03, Floor01_00, Floor02_01, Floor04_01, Floor01_20, Floor01_31,
                Floor01_00, Floor01_62, Floor05_00, Floor06_01, Floor05_04, Floor00_00, Floor06_09, Floor91_00,
                Floor06_08, Floor02_05, Floor00_00, Floor80_00, Floor01_00, Floor04_02, Floor01_14, Floor06_07,
                Floor03_06, Floor01_50, Floor01_53, Floor03_04, Floor02_01, Floor01_31, Floor02_00, Floor06_07,
                Floor03_01, Floor01_61, Floor00_00, Floor01_30, Floor91_00, Floor01_22, Floor01_30, Floor01_20,
                Floor01_12, Floor01_10, Floor06_02, Floor02_03, Floor06_01, Floor06_04, Floor05_05, Floor01_50,
                Floor01_51, Floor03_01, Floor06_06, Floor01_50, Floor03_02, Floor01_50, Floor01_50, Floor05_00,
                Floor02_02, Floor91_00, Floor05_00, Floor01_60, Floor05_02, Floor01_50, Floor01_11, Floor01_01,
                Floor80_30, Floor01_42, Floor05_00, Floor06_06, Floor80_10, Floor01_00, Floor05_05, Floor04_03,
                Floor00_00, Floor01_20, Floor06_00, Floor05_00, Floor01_30, Floor01_00, Floor01_50, Floor91_00,
                Floor01_60, Floor06_08, Floor01_20, Floor05_04, Floor01_10, Floor03_02, Floor01_44, Floor01_51,
                Floor02_00, Floor06_00, Floor01_00);
            // Course 20 has 222 floors, the longest fixed course, against 35 for Course 01.
            FixedCourse20 = FixedCourse(
                Floor01_30, Floor06_09, Floor01_60, Floor01_20, Floor01_41, Floor03_04, Floor00_00, Floor02_00,
                Floor04_03, Floor01_43, Floor05_00, Floor01_60, Floor01_03, Floor04_00, Floor01_14, Floor01_00,
                Floor06_02, Floor06_05, Floor01_24, Floor00_00, Floor03_03, Floor06_05, Floor03_06, Floor01_00,
                Floor91_00, Floor00_00, Floor00_00, Floor01_20, Floor06_05, Floor04_01, Floor01_00, Floor05_04,
                Floor06_11, Floor01_44, Floor01_12, Floor06_05, Floor02_05, Floor03_07, Floor01_40, Floor03_00,
                Floor01_20, Floor00_00, Floor80_20, Floor00_00, Floor01_30, Floor01_00, Floor04_01, Floor01_10,
                Floor91_00, Floor80_20, Floor01_40, Floor01_54, Floor06_11, Floor01_34, Floor01_13, Floor01_20,
                Floor03_06, Floor01_43, Floor00_00, Floor01_02, Floor02_03, Floor01_32, Floor01_34, Floor01_30,
                Floor01_04, Floor04_03, Floor03_00, Floor01_40, Floor01_02, Floor01_62, Floor91_00, Floor80_10,
                Floor00_00, Floor00_00, Floor01_40, Floor01_20, Floor01_31, Floor03_00, Floor01_04, Floor01_10,
                Floor05_03, Floor01_20, Floor01_10, Floor00_00, Floor04_03, Floor01_01, Floor02_00, Floor01_61,
                Floor02_02, Floor80_20, Floor01_30, Floor91_00, Floor05_01, Floor02_01, Floor02_05, Floor80_10,
                Floor01_14, Floor01_51, Floor03_03, Floor01_40, Floor01_24, Floor80_30, Floor01_40, Floor05_05,
                Floor02_03, Floor80_00, Floor01_00, Floor01_40, Floor00_00, Floor91_00, Floor01_41, Floor01_02,
                Floor02_00, Floor01_60, Floor05_04, Floor01_53, Floor80_00, Floor04_10, Floor01_61, Floor04_02,
                Floor01_40, Floor03_06, Floor01_43, Floor04_12, Floor80_20, Floor01_11, Floor01_04, Floor01_60,
                Floor91_00, Floor80_10, Floor02_01, Floor06_10, Floor05_02, Floor01_20, Floor06_06, Floor01_34,
                Floor00_00, Floor03_06, Floor06_02, Floor02_05, Floor01_50, Floor05_02, Floor01_20, Floor01_60,
                Floor05_04, Floor04_01, Floor01_32, Floor91_00, Floor05_00, Floor01_10, Floor01_34, Floor03_00,
                Floor01_11, Floor03_03, Floor06_01, Floor05_00, Floor06_11, Floor04_00, Floor01_10, Floor01_10,
                Floor00_00, Floor05_02, Floor01_30, Floor04_01, Floor00_00, Floor06_07, Floor01_63, Floor03_02,
                Floor01_50, Floor80_20, Floor01_50, Floor91_00, Floor03_06, Floor02_00, Floor01_60, Floor05_03,
                Floor01_20, Floor01_20, Floor00_00, Floor01_40, Floor01_61, Floor06_02, Floor06_00, Floor01_50,
                Floor01_14, Floor01_20, Floor06_00, Floor01_10, Floor04_00, Floor01_52, Floor01_50, Floor01_00,
                Floor02_05, Floor91_00, Floor01_31, Floor06_09, Floor06_06, Floor01_21, Floor01_22, Floor06_01,
                Floor05_04, Floor01_00, Floor01_53, Floor04_12, Floor04_00, Floor80_30, Floor01_00, Floor03_01,
                Floor01_30, Floor01_10, Floor80_30, Floor01_50, Floor91_00, Floor00_00);

            // This must come after all twenty FixedCourse assignments. A static field that has not
            // been assigned yet is still null, and it would be stored here as a null floorList.
            // Only name and floorList are set; every other EditCourseData field keeps its default
            // value. With 20 entries, course selection puts its random course at index 20 and edit
            // course 0 at index 21 (21 - 20 - 1). A course added to this array moves both along by
            // one.
            FixedCourseList = new EditCourseData[]
            {
                new EditCourseData { name = "Course 01", floorList = FixedCourse01 },
                new EditCourseData { name = "Course 02", floorList = FixedCourse02 },
                new EditCourseData { name = "Course 03", floorList = FixedCourse03 },
                new EditCourseData { name = "Course 04", floorList = FixedCourse04 },
                new EditCourseData { name = "Course 05", floorList = FixedCourse05 },
                new EditCourseData { name = "Course 06", floorList = FixedCourse06 },
                new EditCourseData { name = "Course 07", floorList = FixedCourse07 },
                new EditCourseData { name = "Course 08", floorList = FixedCourse08 },
                new EditCourseData { name = "Course 09", floorList = FixedCourse09 },
                new EditCourseData { name = "Course 10", floorList = FixedCourse10 },
                new EditCourseData { name = "Course 11", floorList = FixedCourse11 },
                new EditCourseData { name = "Course 12", floorList = FixedCourse12 },
                new EditCourseData { name = "Course 13", floorList = FixedCourse13 },
                new EditCourseData { name = "Course 14", floorList = FixedCourse14 },
                new EditCourseData { name = "Course 15", floorList = FixedCourse15 },
                new EditCourseData { name = "Course 16", floorList = FixedCourse16 },
                new EditCourseData { name = "Course 17", floorList = FixedCourse17 },
                new EditCourseData { name = "Course 18", floorList = FixedCourse18 },
                new EditCourseData { name = "Course 19", floorList = FixedCourse19 },
                new EditCourseData { name = "Course 20", floorList = FixedCourse20 }
            };
        }

        /// <summary>
        /// Because of params, each course can be written inline as a list of FloorType arguments.
        /// Calling it with no arguments returns an empty array. The result always has one Floor for
        /// each argument, in argument order.
        /// </summary>
        private static EditCourseData.Floor[] FixedCourse(params FloorType[] typeList)
        {
            // A new array's elements start with default field values; the loop then sets every
            // field that this method controls.
            EditCourseData.Floor[] floorList = new EditCourseData.Floor[typeList.Length];
            for (int i = 0; i < typeList.Length; i++)
            {
                // Setting a field directly on floorList[i] compiles and works only because Floor
                // elements are value types held inside the array. The enum is stored as an int, in
                // the same form the edit pause menu writes when it saves edited floors.
                floorList[i].floorType = (int)typeList[i];
                // Every fixed floor gets an editScaleY of 1.0f. Saved edit courses instead take
                // this value from the edited map floors.
                floorList[i].editScaleY = 1.0f;
                // Every fixed floor gets an editBulgeSpeed of 0, in contrast to edit courses,
                // which carry the value set during editing.
                floorList[i].editBulgeSpeed = 0;
            }
            // A fresh array is returned on each call, so changing the floors of one course never
            // affects another.
            return floorList;
        }
    }
}
