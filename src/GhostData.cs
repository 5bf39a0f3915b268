/*
 * Holds one recorded ghost run, a header plus an array of Vector3 samples, and converts it to and
 * from bytes in matching field order. Samples are packed into four bytes each, so only whole
 * numbers within the ushort range for X and the byte range for Y and Z survive a round trip.
 * GetFileName builds the save file name from the mode, the type and either the course name or the
 * data index.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using AsLib;



namespace Main
{
    public struct GhostData
    {
        public static TimeSpan SaveTime = TimeSpan.FromSeconds(0.25);
        public const int SaveSecondMax = 300;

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
                return "ghost_{0}_{1}_{2}.bin";
            }
        }

        public enum Mode
        {
            System,
            Edit,
        }
        public enum Type
        {
            Local,
            Online,
        }

        public string courseName;
        public long uniqueKey;
        public int dataIndex;
        public Mode mode;
        public Type type;
        public string name;
        public long timeTick;

        public Vector3[] data;

        /// <summary>
        /// Enum values format as their names; System ghosts use courseName and all others use
        /// dataIndex. Example: Edit, Local and dataIndex 2 give "ghost_Edit_Local_2.bin".
        /// </summary>
        public static string GetFileName(GhostData ghostData)
        {
            return string.Format(
                FILE_NAME,
                ghostData.mode,
                ghostData.type,
                ghostData.mode == Mode.System ? ghostData.courseName : ghostData.dataIndex.ToString()
                );
        }

        public GhostData(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            BinaryReader br = new BinaryReader(ms);

            courseName = br.ReadString();
            uniqueKey = br.ReadInt64();
            dataIndex = br.ReadInt32();
            // Mode and Type are cast from raw Int32 values, so a number outside the enum stays in
            // the field as an unnamed value.
            mode = (Mode)br.ReadInt32();
            type = (Type)br.ReadInt32();
            name = br.ReadString();
            timeTick = br.ReadInt64();

            // 4 bytes per sample: one UInt16 and two bytes.
            int dataLength = ReadLength(br, 4);
            data = new Vector3[dataLength];
            for (int i = 0; i < dataLength; i++)
            {
                data[i] = new Vector3(
                    br.ReadUInt16(),
                    br.ReadByte(),
                    br.ReadByte());
            }

            br.Close();
        }
        private static int ReadLength(BinaryReader br, int entrySize)
        {
            int length = br.ReadInt32();
            Stream s = br.BaseStream;
            if (length < 0 || length > (s.Length - s.Position) / entrySize)
                throw new EndOfStreamException();
            return length;
        }
        public byte[] GetBuffer()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(courseName);
            bw.Write(uniqueKey);
            bw.Write(dataIndex);
            bw.Write((int)mode);
            bw.Write((int)type);
            bw.Write(name);
            bw.Write(timeTick);

            bw.Write(data.Length);
            foreach (var item in data)
            {
                // Clamping before the cast pins out-of-range values to the limits, and the cast
                // drops fractions: X = 70000.5 writes 65535, Y = -3 writes 0, and Z = 12.7 writes
                // 12.
                bw.Write((ushort)MathHelper.Clamp(item.X, ushort.MinValue, ushort.MaxValue));
                bw.Write((byte)MathHelper.Clamp(item.Y, byte.MinValue, byte.MaxValue));
                bw.Write((byte)MathHelper.Clamp(item.Z, byte.MinValue, byte.MaxValue));
            }

            bw.Flush();

            // After the flush, the whole stream is copied out from position 0 into an array of
            // exactly its length.
            byte[] ret = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(ret, 0, (int)ms.Length);
            bw.Close();

            return ret;
        }
    }
}
