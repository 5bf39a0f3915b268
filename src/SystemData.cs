/*
 * Holds the saved system record: version, two done flags, per-player key configurations, volumes,
 * comAlgorithm settings, randomParam, floor limits, and per-course local and online ranking lists.
 * The constructor and GetBuffer read and write the fields in the same fixed order, with each array
 * or list preceded by its Int32 count. ReadLength rejects any count that cannot fit in the bytes
 * still unread. SetDefault builds a fresh record with four key configurations, eight randomParam
 * values and empty rankings, and the nested comparers order ranking lists by latest update and
 * single rankings by shortest time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using AsLib;



namespace Main
{
    public struct SystemData
    {
        public const int FixedLocalRankingMax = 10;
        public const int FixedOnlineRankingMax = 1000;


        public static string DISPLAY_NAME
        {
            get
            {
                return "Avatar Running 2";
            }
        }
        public static string FILE_NAME
        {
            get
            {
                return "system.bin";
            }
        }

        public short majorVersion;
        public short minorVersion;
        public bool playGameDone;
        public bool sharedCourseDone;
        public KeyConfig[] keyConfig;
        public int bgmVolume;
        public int seVolume;
        public bool comAlgorithmAuto;
        public int comAlgorithm;
        public bool p2pShare;

        public int[] randomParam;
        public int floorCapacityLength;
        public int floorCheckPointLength;
        public float floorEditBaseScaleYMin;
        public float floorEditBaseScaleYMax;
        public int floorEditBulgePercentage;
        public float floorEditBulgeSpeedMin;
        public float floorEditBulgeSpeedMax;

        /// <summary>
        /// Local and online lists share one on-disk layout, and the constructor and GetBuffer
        /// handle both with identical loops.
        /// </summary>
        public List<RankingList> localRanking;
        public List<RankingList> onlineRanking;

        /// <summary>
        /// One course's ranking; on disk it is a course name string, a counted list of entries,
        /// then ghostTimeTick and lastUpdateTimeTick.
        /// </summary>
        public struct RankingList
        {
            public class RankingListLastUpdateComparer : IComparer<RankingList>
            {
                /// <summary>
                /// Sorts by lastUpdateTimeTick descending, so the most recently updated list comes
                /// first.
                /// </summary>
                public int Compare(RankingList x, RankingList y)
                {
                    if (x.lastUpdateTimeTick > y.lastUpdateTimeTick)
                    {
                        return -1;
                    }
                    else if (x.lastUpdateTimeTick < y.lastUpdateTimeTick)
                    {
                        return 1;
                    }

                    return 0;
                }
            }
            /// <summary>
            /// Sorts by timeTick ascending, so the shortest time comes first; List.Sort is not
            /// stable, so entries with equal times can come out in either order.
            /// </summary>
            public class RankingComparer : IComparer<Ranking>
            {
                public int Compare(Ranking x, Ranking y)
                {
                    if (x.timeTick > y.timeTick)
                    {
                        return 1;
                    }
                    else if (x.timeTick < y.timeTick)
                    {
                        return -1;
                    }
                    return 0;
                }
            }
            public struct Ranking
            {
                public string name;
                public long timeTick;
            }

            public string courseName;
            public List<Ranking> ranking;
            public long ghostTimeTick;
            public long lastUpdateTimeTick;
        }
        /// <summary>
        /// On disk it takes 13 bytes: three UInt32 values and one bool.
        /// </summary>
        public struct KeyConfig
        {
            public uint buttomRun;
            public uint buttomBoost;
            public uint buttomAttack;
            public bool vibration;
        }

        /// <summary>
        /// Reads every field in GetBuffer's order; unlike EditCourseData, there is only one format.
        /// Data that ends early throws EndOfStreamException from the reader or from ReadLength.
        /// </summary>
        public SystemData(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            BinaryReader br = new BinaryReader(ms);

            majorVersion = br.ReadInt16();
            minorVersion = br.ReadInt16();
            playGameDone = br.ReadBoolean();
            sharedCourseDone = br.ReadBoolean();

            // 13 bytes per key configuration: three UInt32 values and one bool.
            int keyConfigLength = ReadLength(br, 13);
            keyConfig = new KeyConfig[keyConfigLength];
            for (int i = 0; i < keyConfigLength; i++)
            {
                keyConfig[i].buttomRun = br.ReadUInt32();
                keyConfig[i].buttomBoost = br.ReadUInt32();
                keyConfig[i].buttomAttack = br.ReadUInt32();
                keyConfig[i].vibration = br.ReadBoolean();
            }
            bgmVolume = br.ReadInt32();
            seVolume = br.ReadInt32();
            comAlgorithmAuto = br.ReadBoolean();
            comAlgorithm = br.ReadInt32();
            p2pShare = br.ReadBoolean();

            // 4 bytes per randomParam entry, one Int32 each.
            int randomParamLength = ReadLength(br, 4);
            randomParam = new int[randomParamLength];
            for (int i = 0; i < randomParamLength; i++)
            {
                randomParam[i] = br.ReadInt32();
            }
            floorCapacityLength = br.ReadInt32();
            floorCheckPointLength = br.ReadInt32();
            floorEditBaseScaleYMin = br.ReadSingle();
            floorEditBaseScaleYMax = br.ReadSingle();
            floorEditBulgePercentage = br.ReadInt32();
            floorEditBulgeSpeedMin = br.ReadSingle();
            floorEditBulgeSpeedMax = br.ReadSingle();

            // 21 bytes is the smallest ranking list: a one-byte prefix for an empty course name,
            // the Int32 entry count and two Int64 ticks.
            int localRankingLength = ReadLength(br, 21);
            localRanking = new List<RankingList>(localRankingLength);
            for (int i = 0; i < localRankingLength; i++)
            {
                RankingList rankingList;
                rankingList = new RankingList();
                rankingList.courseName = br.ReadString();
                // The nested count is checked against the bytes left at this point, using the same
                // 9-byte minimum entry as EditCourseData.
                int rankingLength = ReadLength(br, 9);
                rankingList.ranking = new List<RankingList.Ranking>(rankingLength);
                for (int k = 0; k < rankingLength; k++)
                {
                    RankingList.Ranking ranking = new RankingList.Ranking();
                    ranking.name = br.ReadString();
                    ranking.timeTick = br.ReadInt64();
                    rankingList.ranking.Add(ranking);
                }
                rankingList.ghostTimeTick = br.ReadInt64();
                rankingList.lastUpdateTimeTick = br.ReadInt64();
                localRanking.Add(rankingList);
            }

            // Same layout and checks as the local lists above.
            int onlineRankingLength = ReadLength(br, 21);
            onlineRanking = new List<RankingList>(onlineRankingLength);
            for (int i = 0; i < onlineRankingLength; i++)
            {
                RankingList rankingList;
                rankingList = new RankingList();
                rankingList.courseName = br.ReadString();
                int rankingLength = ReadLength(br, 9);
                rankingList.ranking = new List<RankingList.Ranking>(rankingLength);
                for (int k = 0; k < rankingLength; k++)
                {
                    RankingList.Ranking ranking = new RankingList.Ranking();
                    ranking.name = br.ReadString();
                    ranking.timeTick = br.ReadInt64();
                    rankingList.ranking.Add(ranking);
                }
                rankingList.ghostTimeTick = br.ReadInt64();
                rankingList.lastUpdateTimeTick = br.ReadInt64();
                onlineRanking.Add(rankingList);
            }

            br.Close();
        }
        /// <summary>
        /// Accepts a count only if that many entries of at least entrySize bytes could still
        /// remain. Example: with 40 bytes left and entrySize 21, 40 / 21 = 1 list passes; a count
        /// of 2 or any negative count throws EndOfStreamException.
        /// </summary>
        private static int ReadLength(BinaryReader br, int entrySize)
        {
            int length = br.ReadInt32();
            Stream s = br.BaseStream;
            if (length < 0 || length > (s.Length - s.Position) / entrySize)
                throw new EndOfStreamException();
            return length;
        }
        /// <summary>
        /// Writes the layout the constructor reads. keyConfig, randomParam, both ranking lists,
        /// every nested ranking list and every string must be non-null, or the writes throw.
        /// </summary>
        public byte[] GetBuffer()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(majorVersion);
            bw.Write(minorVersion);
            bw.Write(playGameDone);
            bw.Write(sharedCourseDone);
            // The count comes first and each entry is written as four values, matching the 13-byte
            // entry size the reader checks.
            bw.Write(keyConfig.Length);

            foreach (var item in keyConfig)
            {
                bw.Write(item.buttomRun);
                bw.Write(item.buttomBoost);
                bw.Write(item.buttomAttack);
                bw.Write(item.vibration);
            }

            bw.Write(bgmVolume);
            bw.Write(seVolume);
            bw.Write(comAlgorithmAuto);
            bw.Write(comAlgorithm);
            bw.Write(p2pShare);

            bw.Write(randomParam.Length);
            foreach (var item in randomParam)
            {
                bw.Write(item);
            }
            bw.Write(floorCapacityLength);
            bw.Write(floorCheckPointLength);
            bw.Write(floorEditBaseScaleYMin);
            bw.Write(floorEditBaseScaleYMax);
            bw.Write(floorEditBulgePercentage);
            bw.Write(floorEditBulgeSpeedMin);
            bw.Write(floorEditBulgeSpeedMax);

            bw.Write(localRanking.Count);
            foreach (var item in localRanking)
            {
                bw.Write(item.courseName);
                bw.Write(item.ranking.Count);
                foreach (var ranking in item.ranking)
                {
                    bw.Write(ranking.name);
                    bw.Write(ranking.timeTick);
                }
                bw.Write(item.ghostTimeTick);
                bw.Write(item.lastUpdateTimeTick);
            }

            bw.Write(onlineRanking.Count);
            foreach (var item in onlineRanking)
            {
                bw.Write(item.courseName);
                bw.Write(item.ranking.Count);
                foreach (var ranking in item.ranking)
                {
                    bw.Write(ranking.name);
                    bw.Write(ranking.timeTick);
                }
                bw.Write(item.ghostTimeTick);
                bw.Write(item.lastUpdateTimeTick);
            }

            // Flush pushes buffered bytes into ms so its length covers everything written before
            // the copy.
            bw.Flush();

            byte[] ret = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(ret, 0, (int)ms.Length);
            bw.Close();

            return ret;
        }

        /// <summary>
        /// Fills four identical key configurations with fixed button values and vibration on, sets
        /// both volumes to 80, turns comAlgorithmAuto on, and sets p2pShare to false.
        /// </summary>
        public void SetDefault()
        {
            majorVersion = GameStateManagementGame.majorVersion;
            minorVersion = GameStateManagementGame.minorVersion;

            keyConfig = new KeyConfig[4];
            for (int i = 0; i < keyConfig.Length; i++)
            {
                keyConfig[i].buttomRun = 64u;
                keyConfig[i].buttomBoost = 32u;
                keyConfig[i].buttomAttack = 2048u;
                keyConfig[i].vibration = true;
            }

            bgmVolume = 80;
            seVolume = 80;

            comAlgorithmAuto = true;
            comAlgorithm = 0;

            p2pShare = false;

            Random random = new Random();
            randomParam = new int[8];
            randomParam[0] = 30;
            randomParam[1] = 20;
            randomParam[2] = 5;
            randomParam[3] = 5;
            randomParam[4] = 3;
            randomParam[5] = 3;
            randomParam[6] = 2;
            randomParam[7] = 5;

            // Default floor limits: base scale Y from 0.75 to 1.25 and bulge speed from 1.0 to
            // 3.0, with each minimum below its maximum.
            floorCapacityLength = 1500;
            floorCheckPointLength = 100;
            floorEditBaseScaleYMin = 0.75f;
            floorEditBaseScaleYMax = 1.25f;
            floorEditBulgePercentage = 10;
            floorEditBulgeSpeedMin = 1.0f;
            floorEditBulgeSpeedMax = 3.0f;

            // Empty lists rather than null, so GetBuffer can write a zero count straight away.
            localRanking = new List<RankingList>();
            onlineRanking = new List<RankingList>();
        }
    }
}
