/*
 * Declares GameMain's nested data shapes and enums. It also holds a pooled point-light spawner, a
 * ranking comparer and two handlers that turn a departing player's slot into a computer slot.
 * GameDataList gathers the per-game character and course settings. The handlers rewrite its chara
 * entry and then call ChangeComPlayer on character at the same index, so chara and character must
 * share slot numbering. AddPointLightEffect reuses entries in pointLightList instead of growing
 * it, and CompareCharacterPoint breaks score ties using the goal order read from the first
 * character's map.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AsLib;
using Main;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    public partial class GameMain : GameplayScreen
    {
        #region プロパティ (クラス)

        /// <summary>
        /// Bundle for one game: player slots, the chosen course, and local and online ghost data,
        /// both nullable so either may be missing.
        /// </summary>
        public class GameDataList
        {
            public class CharacterData
            {
                public byte[] AvatarDescription;
                /// <summary>
                /// Fallback appearance: both leave handlers copy it into AvatarDescription when a
                /// slot becomes computer-controlled.
                /// </summary>
                public byte[] AvatarRandomDescription;
                public Gamer Gamer;
                public GamerProfile GamerProfile;
                public Texture2D GamerIcon;
                public string GamerTag;
                /// <summary>
                /// Set true by the leave handlers once the slot has been handed to the computer.
                /// </summary>
                public bool Com;
            }

            public class CourseData
            {
                public string name;
                public int dataIndex;
                public string creatorName;
                public long uniqueKey;
                public Map.CourseType type;
                public int[] randomParam;
                public int floorCapacityLength;
                public int floorCheckPointLength;
                public float floorEditBaseScaleYMin;
                public float floorEditBaseScaleYMax;
                public int floorEditBulgePercentage;
                public float floorEditBulgeSpeedMin;
                public float floorEditBulgeSpeedMax;
                public EditCourseData.Floor[] floorList;
            }

            public CharacterData[] chara;
            public CourseData course;
            public GhostData? ghostLocalData;
            public GhostData? ghostOnlineData;
        }

        #endregion

        #region フィールド (大域)

        /// <summary>
        /// Static, so the loaded shared data state, its loader thread and its ContentManager
        /// outlive any single GameMain instance.
        /// </summary>
        private static bool readyStaticData = false;
        private static Thread loadStaticDataThread = null;
        private static ContentManager loadStaticContent = null;

        /// <summary>
        /// Public static flags about the loader thread, shared by every GameMain instance and
        /// visible to outside code.
        /// </summary>
        public static bool busyLoadThread = false;
        public static bool exitLoadThread = false;

        #endregion

        /// <summary>
        /// Pool entry for a timed light. When enable is false, the slot is free for
        /// AddPointLightEffect. Elapsed timer over totalTimeSec gives how far through its life the
        /// light is.
        /// </summary>
        public class PointLight
        {
            public bool enable;
            public Vector3 Position;
            public float Radius;
            public Vector3 Color;
            public float Intensity;
            public float SpecularPower;
            public TimeSpan timer;
            public float totalTimeSec;
            public float moveLength;
        }

        /// <summary>
        /// Activates a light in the first free pool slot. If no slot is free, it overwrites the
        /// light furthest through its lifetime. It then fills in every field and restarts the
        /// timer.
        /// </summary>
        public void AddPointLightEffect(GameTime gameTime, float totalTimerSec, Vector3 position, float radius, Vector3 color, float intensity, float specularPower, float moveLength)
        {
            int index = -1;

            for (int n = 0; n < pointLightList.Count; n++)
            {
                if (pointLightList[n].enable == false)
                {
                    index = n;
                    break;
                }
            }

            // No slot is free, so this picks the largest timer/totalTimeSec ratio. Example: slot 0
            // at 1s of 2s (0.5) and slot 1 at 3s of 4s (0.75) gives index 1. When ratios are
            // equal, the lower index is kept because the comparison is strict.
            if (index < 0)
            {
                index = 0;
                float percentage = (float)(pointLightList[0].timer.TotalSeconds / pointLightList[0].totalTimeSec);

                for (int n = 1; n < pointLightList.Count; n++)
                {
                    float t = (float)(pointLightList[n].timer.TotalSeconds / pointLightList[n].totalTimeSec);
                    if (percentage < t)
                    {
                        index = n;
                        percentage = t;
                    }
                }
            }

            pointLightList[index].enable = true;
            pointLightList[index].Position = position;
            pointLightList[index].Radius = radius;
            pointLightList[index].Color = color;
            pointLightList[index].Intensity = intensity;
            pointLightList[index].SpecularPower = specularPower;
            // A zero timer gives this light a ratio of 0, which puts it among the last candidates
            // for the next overwrite.
            pointLightList[index].timer = TimeSpan.Zero;
            pointLightList[index].totalTimeSec = totalTimerSec;
            pointLightList[index].moveLength = moveLength;
        }

        /// <summary>
        /// Comparison for sorting characters best first: a higher point returns -1, so it sorts
        /// earlier. Example: a.point 10 and b.point 5 gives -1, so a comes before b.
        /// </summary>
        private static int CompareCharacterPoint(Character a, Character b)
        {
            if (a.point < b.point)
            {
                return 1;
            }
            else if (a.point > b.point)
            {
                return -1;
            }
            else
            {
                // On equal points, the lower position in goalPointState.index comes first.
                // Example: a at 2 and b at 0 returns 1, so b sorts ahead. A character not found in
                // the array keeps order -1 and so sorts ahead of any found one. A character
                // compared with itself returns 0.
                if (a != b)
                {
                    int aOrder = -1;
                    int bOrder = -1;

                    // Both positions are looked up in a's map alone.
                    for (int i = 0; i < a.screen.map.goalPointState.index.Length; i++)
                    {
                        if (a.screen.map.goalPointState.index[i] == a)
                        {
                            aOrder = i;
                        }

                        if (a.screen.map.goalPointState.index[i] == b)
                        {
                            bOrder = i;
                        }
                    }

                    if (aOrder > bOrder)
                    {
                        return 1;
                    }
                    else
                    {
                        if (aOrder < bOrder)
                        {
                            return -1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Turns a signed-out player's slot into a computer slot. The slot is the PlayerIndex cast
        /// to int, so PlayerIndex.One maps to slot 0 and the tag COM1.
        /// </summary>
        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            int index = (int)e.Gamer.PlayerIndex;

            gameDataList.chara[index].AvatarDescription = gameDataList.chara[index].AvatarRandomDescription;
            gameDataList.chara[index].Gamer = null;
            gameDataList.chara[index].GamerProfile = null;
            gameDataList.chara[index].GamerIcon = null;
            gameDataList.chara[index].GamerTag = "COM" + (index + 1).ToString();
            gameDataList.chara[index].Com = true;

            character[index].ChangeComPlayer();
        }

        /// <summary>
        /// Applies the same slot reset as sign-out, but for a gamer who leaves the network session.
        /// </summary>
        private void NetworkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Nothing is rewritten once the session is disposed.
            if (networkSession.IsDisposed == true)
            {
                return;
            }

            // The slot comes from Gamer.Tag, which must hold a boxed int slot number, or this cast
            // throws.
            int index = (int)e.Gamer.Tag;

            gameDataList.chara[index].AvatarDescription = gameDataList.chara[index].AvatarRandomDescription;
            gameDataList.chara[index].Gamer = null;
            gameDataList.chara[index].GamerProfile = null;
            gameDataList.chara[index].GamerIcon = null;
            gameDataList.chara[index].GamerTag = "COM" + (index + 1).ToString();
            gameDataList.chara[index].Com = true;

            character[index].ChangeComPlayer();
        }

        public enum EditMode
        {
            Floor,
            Edit,
            AddEdit,
        }

        public enum EditRun
        {
            None,
            Insert,
            Edit,
            Remove,
            Cut,
            Copy,
            Paste,
            Delete,
        }

        /// <summary>
        /// Phases of a game, declared in order from Init through Run and Goal to the result screens
        /// and Exit.
        /// </summary>
        public enum STATE
        {
            Init,
            Begin,
            Ready,
            Run,
            Goal,
            End,
            Result,
            ResultBoxtusyuto,
            ResultBoxtusyutoEnd,
            ResultWinner,
            ResultEnd,
            Exit,
        }

        public enum GhostDisp
        {
            None,
            Front,
            Back,
        }

        public enum HowToPlayState
        {
            Init,
            Run,
            ZMove,
            UpMove,
            Attack,
            JumpAttack,
            Boost,
            CourseOut,
            Slope,
            SpeedDown,
            DownFloor,
            BoostFloor,
            Jump,
            Scrool,
            CheckPoint,
            Goal,
            Ghost,
            Hint,
            End,
        }

        /// <summary>
        /// Members take implicit values from 0 in declaration order. Inserting or reordering one
        /// changes the value of every member after it.
        /// </summary>
        public enum PacketType
        {
            MapData,
            GlobalData,
            CharacterData,
            GameReadyData,
            GameStartData,
            ChangeStateData,
            CourseOutData,
            PointData,
            BoostPointData,
            CheckPointData,
            GoalData,
            BoostUseData,
            JumpUseData,
            DownUseData,
            GameResultData,
            ResultWinnerData,
        }
    }
}
