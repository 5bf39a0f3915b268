/*
 * Holds one edited course with its floors, rankings, ghost times and evaluations, and converts it
 * to and from a byte array with BinaryReader and BinaryWriter. The constructor and GetBuffer walk
 * the fields in the same order, and their shared all flag chooses between the full record and a
 * shorter one. The shorter record leaves out the versions, newFlag, dataIndex, the sharing fields,
 * the local ranking and the three tick fields, so a buffer must be read with the same flag it was
 * written with. SetDefault fills a fresh course from the running game's version, random generator
 * and signed-in gamer, and two nested comparers order courses for listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using AsLib;



namespace Main
{
    public struct EditCourseData
    {
        public const int EditLocalRankingMax = 10;
        public const int EditOnlineRankingMax = 100;
        public const int EditEvaluationMax = 100;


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
                return "editcourse{0}.bin";
            }
        }
        /// <summary>
        /// FILE_NAME_L and FILE_NAME_R are the text before and after the {0} slot of FILE_NAME, so
        /// formatting FILE_NAME with 3 gives the same string as FILE_NAME_L + 3 + FILE_NAME_R,
        /// "editcourse3.bin".
        /// </summary>
        public static string FILE_NAME_L
        {
            get
            {
                return "editcourse";
            }
        }
        public static string FILE_NAME_R
        {
            get
            {
                return ".bin";
            }
        }


        public short majorVersion;
        public short minorVersion;
        public long uniqueKey;
        public bool newFlag;
        public int dataIndex;
        public string creatorName;
        public string courseSharingName;
        public bool courseSharingEnable;
        public string name;
        public Floor[] floorList;
        public List<SystemData.RankingList.Ranking> localRanking;
        public List<SystemData.RankingList.Ranking> onlineRanking;
        /// <summary>
        /// Tick fields hold DateTime tick counts; when the constructor reads the short format, the
        /// two ghost ticks become long.MaxValue, larger than any real tick count.
        /// </summary>
        public long lastUpdateTimeTick;
        public long ghostLocalTimeTick;
        public long ghostOnlineTimeTick;
        public List<Evaluation> evaluation;

        /// <summary>
        /// Sorts by lastUpdateTimeTick descending, so the most recently updated course comes first;
        /// equal ticks compare as 0.
        /// </summary>
        public class EditCourseDataLastUpdateComparer : IComparer<EditCourseData>
        {
            public int Compare(EditCourseData x, EditCourseData y)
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
        /// Sorts by evaluation total descending, highest first; each comparison sums both lists
        /// again, up to twice per call.
        /// </summary>
        public class EditCourseDataEvaluationComparer : IComparer<EditCourseData>
        {
            public int Compare(EditCourseData x, EditCourseData y)
            {
                if (x.GetEvaluationTotal() > y.GetEvaluationTotal())
                {
                    return -1;
                }
                else if (x.GetEvaluationTotal() < y.GetEvaluationTotal())
                {
                    return 1;
                }

                return 0;
            }
        }
        /// <summary>
        /// One course segment; on disk it takes exactly 12 bytes (an Int32 and two Singles), the
        /// entry size the constructor passes to ReadLength.
        /// </summary>
        public struct Floor
        {
            public int floorType;
            public float editScaleY;
            public float editBulgeSpeed;

            /// <summary>
            /// XOR of the three field hashes, so floors equal under == also share a hash code.
            /// </summary>
            public override int GetHashCode()
            {
                return
                    floorType.GetHashCode() ^
                    editScaleY.GetHashCode() ^
                    editBulgeSpeed.GetHashCode();
            }
            /// <summary>
            /// Defers to == after a type check, so null or a boxed value of any other type is never
            /// equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is Floor)) return false;

                Floor c = (Floor)obj;

                return this == c;
            }
            /// <summary>
            /// The floats are compared exactly, with no tolerance.
            /// </summary>
            public static bool operator ==(Floor c1, Floor c2)
            {
                return
                    c1.floorType == c2.floorType &&
                    c1.editScaleY == c2.editScaleY &&
                    c1.editBulgeSpeed == c2.editBulgeSpeed;
            }
            public static bool operator !=(Floor c1, Floor c2)
            {
                return
                    c1.floorType != c2.floorType ||
                    c1.editScaleY != c2.editScaleY ||
                    c1.editBulgeSpeed != c2.editBulgeSpeed;
            }
        }
        public struct Evaluation
        {
            public string name;
            public int evaluation;
        }

        /// <summary>
        /// Reads fields in exactly the order GetBuffer writes them. When all is false, the fields
        /// absent from the short format are filled instead: versions from the running game, newFlag
        /// false, dataIndex -1, an empty sharing name, sharing disabled, an empty local ranking,
        /// lastUpdateTimeTick set to now and both ghost ticks set to long.MaxValue. Data that ends
        /// early makes a BinaryReader call or ReadLength throw EndOfStreamException.
        /// </summary>
        public EditCourseData(byte[] buffer, bool all)
        {
            MemoryStream ms = new MemoryStream(buffer);
            BinaryReader br = new BinaryReader(ms);

            if (all) majorVersion = br.ReadInt16(); else majorVersion = GameStateManagementGame.majorVersion;
            if (all) minorVersion = br.ReadInt16(); else minorVersion = GameStateManagementGame.minorVersion;
            uniqueKey = br.ReadInt64();
            if (all) newFlag = br.ReadBoolean(); else newFlag = false;
            if (all) dataIndex = br.ReadInt32(); else dataIndex = -1;
            creatorName = br.ReadString();
            if (all) courseSharingName = br.ReadString(); else courseSharingName = "";
            if (all) courseSharingEnable = br.ReadBoolean(); else courseSharingEnable = false;
            name = br.ReadString();

            // 12 bytes per floor: one Int32 and two Singles.
            int floorLength = ReadLength(br, 12);
            floorList = new Floor[floorLength];
            for (int i = 0; i < floorLength; i++)
            {
                floorList[i].floorType = br.ReadInt32();
                floorList[i].editScaleY = br.ReadSingle();
                floorList[i].editBulgeSpeed = br.ReadSingle();
            }
            if (all)
            {
                // 9 bytes is the smallest ranking entry: a one-byte length prefix for an empty
                // name plus the 8-byte tick.
                int localRankingLength = ReadLength(br, 9);
                localRanking = new List<SystemData.RankingList.Ranking>(localRankingLength);
                for (int i = 0; i < localRankingLength; i++)
                {
                    SystemData.RankingList.Ranking ranking;
                    ranking = new SystemData.RankingList.Ranking();
                    ranking.name = br.ReadString();
                    ranking.timeTick = br.ReadInt64();

                    localRanking.Add(ranking);
                }
            }
            else
            {
                localRanking = new List<SystemData.RankingList.Ranking>();
            }

            int onlineRankingLength = ReadLength(br, 9);
            onlineRanking = new List<SystemData.RankingList.Ranking>(onlineRankingLength);
            for (int i = 0; i < onlineRankingLength; i++)
            {
                SystemData.RankingList.Ranking ranking;
                ranking = new SystemData.RankingList.Ranking();
                ranking.name = br.ReadString();
                ranking.timeTick = br.ReadInt64();

                onlineRanking.Add(ranking);
            }

            if (all) lastUpdateTimeTick = br.ReadInt64(); else lastUpdateTimeTick = DateTime.Now.Ticks;
            if (all) ghostLocalTimeTick = br.ReadInt64(); else ghostLocalTimeTick = long.MaxValue;
            if (all) ghostOnlineTimeTick = br.ReadInt64(); else ghostOnlineTimeTick = long.MaxValue;

            // 5 bytes is the smallest evaluation entry: a one-byte prefix for an empty name plus
            // the Int32 score.
            int evaluationLength = ReadLength(br, 5);
            evaluation = new List<Evaluation>(evaluationLength);
            for (int i = 0; i < evaluationLength; i++)
            {
                Evaluation entry;
                entry = new Evaluation();
                entry.name = br.ReadString();
                entry.evaluation = br.ReadInt32();

                evaluation.Add(entry);
            }

            // Closing the reader also closes the MemoryStream wrapped around buffer.
            br.Close();
        }
        /// <summary>
        /// Reads an Int32 count and accepts it only if that many entries of at least entrySize
        /// bytes could still fit in the unread bytes, so a corrupt count throws before any array or
        /// list is sized from it. Example: with 30 bytes left and entrySize 12, at most 30 / 12 = 2
        /// entries pass; a count of 3 or -1 throws EndOfStreamException.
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
        /// Writes the layout the constructor reads; each collection is preceded by its Int32 count
        /// and strings use BinaryWriter's length-prefixed form. BinaryWriter.Write(string) throws
        /// on null, so the written names must be non-null, as must floorList, onlineRanking,
        /// evaluation and, when all is true, localRanking.
        /// </summary>
        public byte[] GetBuffer(bool all)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            if (all) bw.Write(majorVersion);
            if (all) bw.Write(minorVersion);
            bw.Write(uniqueKey);
            if (all) bw.Write(newFlag);
            if (all) bw.Write(dataIndex);
            bw.Write(creatorName);
            if (all) bw.Write(courseSharingName);
            if (all) bw.Write(courseSharingEnable);
            bw.Write(name);

            bw.Write(floorList.Length);
            for (int i = 0; i < floorList.Length; i++)
            {
                bw.Write(floorList[i].floorType);
                bw.Write(floorList[i].editScaleY);
                bw.Write(floorList[i].editBulgeSpeed);
            }

            if (all)
            {
                bw.Write(localRanking.Count);
                for (int i = 0; i < localRanking.Count; i++)
                {
                    bw.Write(localRanking[i].name);
                    bw.Write(localRanking[i].timeTick);
                }
            }

            bw.Write(onlineRanking.Count);
            for (int i = 0; i < onlineRanking.Count; i++)
            {
                bw.Write(onlineRanking[i].name);
                bw.Write(onlineRanking[i].timeTick);
            }

            if (all) bw.Write(lastUpdateTimeTick);
            if (all) bw.Write(ghostLocalTimeTick);
            if (all) bw.Write(ghostOnlineTimeTick);

            bw.Write(evaluation.Count);
            for (int i = 0; i < evaluation.Count; i++)
            {
                bw.Write(evaluation[i].name);
                bw.Write(evaluation[i].evaluation);
            }

            // Flush pushes any buffered bytes into ms before its length is taken; the bytes are
            // then copied out from position 0 into an array of exactly that length.
            bw.Flush();

            byte[] ret = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(ret, 0, (int)ms.Length);
            bw.Close();

            return ret;
        }

        /// <summary>
        /// NextDouble lies in [0, 1), so uniqueKey is always zero or positive and below
        /// long.MaxValue. creatorName reads Program.game.currentGamer without a null check, so a
        /// gamer must be signed in when this runs.
        /// </summary>
        public void SetDefault()
        {
            majorVersion = GameStateManagementGame.majorVersion;
            minorVersion = GameStateManagementGame.minorVersion;
            uniqueKey = (long)(long.MaxValue * Program.game.random.NextDouble());
            dataIndex = -1;
            creatorName = Program.game.currentGamer.Gamertag;
            courseSharingName = "";
            name = "";
            floorList = new Floor[0];
            localRanking = new List<SystemData.RankingList.Ranking>();
            onlineRanking = new List<SystemData.RankingList.Ranking>();
            lastUpdateTimeTick = DateTime.Now.Ticks;
            ghostLocalTimeTick = long.MaxValue;
            ghostOnlineTimeTick = long.MaxValue;

            evaluation = new List<Evaluation>();
        }
        /// <summary>
        /// Sums every evaluation score; a null or empty list gives 0. Example: scores 1, 1 and -1
        /// total 1.
        /// </summary>
        public int GetEvaluationTotal()
        {
            int ret = 0;
            if (this.evaluation != null)
            {
                for (int i = 0; i < this.evaluation.Count; i++)
                {
                    ret += this.evaluation[i].evaluation;
                }
            }

            return ret;
        }
        /// <summary>
        /// Only positive totals get a "+" prefix: 3 gives "+3", 0 gives "0", and -2 gives "-2"
        /// through int.ToString's own minus sign.
        /// </summary>
        public string GetEvaluationTotalString()
        {
            int ret = GetEvaluationTotal();

            if (ret > 0) return "+" + ret.ToString();

            return ret.ToString();
        }
        /// <summary>
        /// True only when a gamer is signed in, that gamer's tag equals creatorName, and
        /// courseSharingName is null or empty; a course with any sharing name never counts as the
        /// viewer's own.
        /// </summary>
        public bool IsMyData()
        {
            if (Program.game.currentGamer == null) return false;
            return creatorName == Program.game.currentGamer.Gamertag && string.IsNullOrEmpty(courseSharingName);
        }
    }
}
