// XACT global settings (.xgs), sound bank (.xsb) and wave banks (.xwb) as MonoGame 3.8.3 reads them.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// Each method builds a whole XACT file in a MemoryStream and returns its bytes. Header offsets
    /// are computed before any writing, from fixed record sizes, so changing the width of a written
    /// field means changing those sums too.
    /// </summary>
    static class Xact
    {
        /// <summary>
        /// Volume byte written wherever a category, sound or clip is set to 0 dB.
        /// </summary>
        const byte ZeroDecibels = 0xB4;

        // Categories are written in order (index 0, 1, ...); each with no instance limit, at 0 dB.
        public static byte[] GlobalSettings(string[] categories)
        {
            // Each variable becomes a 13-byte record of a flags byte and the initial, min and max
            // floats; the names come later in the same order.
            var variables = new (string name, byte flags, float initial, float min, float max)[]
            {
                ("Distance", 0x05, 0f, 0f, 3.4e38f),
                ("OrientationAngle", 0x05, 0f, -180f, 180f),
                ("SpeedOfSound", 0x01, 343.5f, 0f, 1e6f),
            };
            // 77 is the byte count of the header written below, so the category records start
            // right after it.
            int categoriesOffset = 77;
            // Each category record takes 10 bytes and each variable record 13. For example, two
            // categories put the variables at 97 and the category names at 136.
            int variablesOffset = categoriesOffset + categories.Length * 10;
            int categoryNamesOffset = variablesOffset + variables.Length * 13;
            // Names are zero-terminated and take one byte per character plus one, so "Music" takes
            // 6 bytes.
            int variableNamesOffset = categoryNamesOffset + NamesLength(categories);

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46);
            w.Write((ushort)42);
            w.Write((ushort)0);
            w.Write(0L);
            w.Write((byte)1);
            w.Write((ushort)categories.Length);
            w.Write((ushort)variables.Length);
            w.Write(0);
            w.Write((ushort)0);     // RPC curves
            w.Write((ushort)0);     // DSP presets
            w.Write((ushort)0);     // DSP parameters
            // These offsets must match the order of the writes below: categories, variables,
            // category names, then variable names.
            w.Write(categoriesOffset);
            w.Write(variablesOffset);
            w.Write(new byte[16]);
            w.Write(categoryNamesOffset);
            w.Write(variableNamesOffset);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            foreach (string category in categories)
            {
                // Ten bytes per category, which matches the 10 used for variablesOffset.
                w.Write((byte)0xFF);
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((byte)0);
                w.Write((ushort)0);
                w.Write(ZeroDecibels);
                w.Write((byte)0);
            }
            foreach (var v in variables)
            {
                w.Write(v.flags);
                w.Write(v.initial);
                w.Write(v.min);
                w.Write(v.max);
            }
            // Category names come first and variable names after them, so both name offsets in the
            // header stay valid.
            WriteNames(w, categories);
            var names = new List<string>();
            foreach (var v in variables)
                names.Add(v.name);
            WriteNames(w, names.ToArray());
            return ms.ToArray();
        }

        // Each cue plays wave (track) i of wave bank 0 in category categories[i].
        // Looping cues are complex sounds whose one PlayWave loops forever; the others are simple sounds.
        public static byte[] SoundBank(string waveBankName, string[] cues, ushort[] categories, bool[] loops)
        {
            // Simple cues are listed before complex ones, and cue names and sound records follow
            // that order. Cue i still plays track i wherever it lands. For example, cues A
            // (looping), B and C (looping) are ordered B, A, C.
            var simple = new List<int>();
            var complex = new List<int>();
            for (int i = 0; i < cues.Length; i++)
                (loops[i] ? complex : simple).Add(i);
            var order = new List<int>(simple);
            order.AddRange(complex);
            var names = new List<string>();
            foreach (int i in order)
                names.Add(cues[i]);

            // The 74-byte header plus the 64-byte padded bank name puts the wave bank name at 138.
            // One 64-byte wave bank name then puts the simple cues at 202.
            int waveBankNamesOffset = 74 + 64;
            int simpleCuesOffset = waveBankNamesOffset + 64;
            // Simple cue entries are 5 bytes and complex entries 15, matching the two cue loops
            // below.
            int complexCuesOffset = simpleCuesOffset + simple.Count * 5;
            int cueNamesOffset = complexCuesOffset + complex.Count * 15;
            int cueNamesLength = NamesLength(names.ToArray());
            int soundsOffset = cueNamesOffset + cueNamesLength;
            // Sound records: simple 12 bytes; complex 19 bytes, then its 17-byte clip (one PlayWave event).
            var soundOffsets = new Dictionary<int, int>();
            int offset = soundsOffset;
            foreach (int i in order)
            {
                soundOffsets[i] = offset;
                // For B, A, C above, with soundsOffset S: B sits at S, A at S+12 and C at S+48.
                offset += loops[i] ? 19 + 17 : 12;
            }

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46);
            w.Write((ushort)43);
            w.Write((ushort)0);
            w.Write(0L);
            w.Write((byte)1);
            w.Write((ushort)simple.Count);
            w.Write((ushort)complex.Count);
            w.Write((ushort)0);
            w.Write((ushort)cues.Length);
            w.Write((byte)1);
            w.Write((ushort)cues.Length);
            w.Write((ushort)cueNamesLength);
            w.Write((ushort)0);
            w.Write(simpleCuesOffset);
            w.Write(complexCuesOffset);
            w.Write(cueNamesOffset);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(waveBankNamesOffset);
            w.Write(0);
            w.Write(0);
            w.Write(soundsOffset);
            // Padded throws if either name is longer than 64 ASCII bytes.
            w.Write(Padded("Sound Bank", 64));
            w.Write(Padded(waveBankName, 64));
            foreach (int i in simple)
            {
                w.Write((byte)0);
                w.Write(soundOffsets[i]);
            }
            foreach (int i in complex)
            {
                w.Write((byte)0x04);
                w.Write(soundOffsets[i]);
                w.Write(0);
                w.Write(new byte[6]);
            }
            WriteNames(w, names.ToArray());
            foreach (int i in order)
            {
                // Flag byte 1 marks a complex sound, which matches the 19+17 size used for
                // soundOffsets.
                w.Write((byte)(loops[i] ? 1 : 0));
                w.Write(categories[i]);
                w.Write(ZeroDecibels);
                w.Write((short)0);
                w.Write((byte)0);
                w.Write((ushort)0);
                if (!loops[i])
                {
                    // A simple sound names its wave directly: track i in wave bank 0.
                    w.Write((ushort)i);
                    w.Write((byte)0);
                    continue;
                }
                w.Write((byte)1);       // one clip
                w.Write(ZeroDecibels);
                // Position here is just past this offset field, so adding 8 skips the field and
                // the two ushorts and points at the 17-byte clip that follows.
                w.Write((int)ms.Position + 8);
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((byte)1);       // one event
                w.Write(1);             // PlayWave at 0 ms
                w.Write((ushort)0);
                w.Write((byte)0);
                w.Write((byte)0);
                // Track i of wave bank 0, the same wave the simple form would name.
                w.Write((ushort)i);
                w.Write((byte)0);
                w.Write((byte)255);     // loop forever
                w.Write((ushort)0);
                w.Write((ushort)0);
            }
            return ms.ToArray();
        }

        // count silent waves of 0.1 s, mono 22050 Hz 16-bit PCM.
        public static byte[] WaveBank(string name, int count, bool streaming)
        {
            const int rate = 22050;
            // 2205 samples of 2 bytes each, which is 4410 bytes per wave.
            const int length = rate / 10 * 2;
            // A 52-byte header, 96 bytes of bank data and 24 bytes per entry; for example, three
            // waves put the sample data at 220.
            int dataOffset = 52 + 96 + count * 24;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            // After the two leading ints come offset/length pairs for the segments: bank data,
            // entry table, two empty ones, then wave data.
            w.Write(46);
            w.Write(44);
            w.Write(52);
            w.Write(96);
            w.Write(52 + 96);
            w.Write(count * 24);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(dataOffset);
            w.Write(count * length);
            w.Write(streaming ? 1 : 0);
            w.Write(count);
            // The bank data block is 96 bytes: two ints, the 64-byte name, three ints and a long.
            w.Write(Padded(name, 64));
            w.Write(24);
            w.Write(64);
            w.Write(2048);
            w.Write(0);
            w.Write(0L);
            for (int i = 0; i < count; i++)
            {
                // The sample count 2205 is stored above the low four bits.
                w.Write((uint)(rate / 10) << 4);
                // Packs the format fields: channel count 1 at bit 2 and the rate 22050 from bit 5,
                // with the remaining fields at bits 23 and 31.
                w.Write(0u | 1u << 2 | (uint)rate << 5 | 2u << 23 | 1u << 31);
                // Waves lie back to back in the data segment, each 4410 bytes after the previous
                // one.
                w.Write(i * length);
                w.Write(length);
                w.Write(0);
                w.Write(0);
            }
            // All samples are zero, so every wave is silence.
            w.Write(new byte[count * length]);
            return ms.ToArray();
        }

        /// <summary>
        /// Fills with zeros up to size; a string longer than size makes CopyTo throw.
        /// </summary>
        static byte[] Padded(string s, int size)
        {
            var bytes = new byte[size];
            Encoding.ASCII.GetBytes(s).CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Counts characters, so it matches the bytes WriteNames emits only for ASCII text.
        /// </summary>
        static int NamesLength(string[] names)
        {
            int length = 0;
            foreach (string n in names)
                length += n.Length + 1;
            return length;
        }

        /// <summary>
        /// Writes each name followed by a zero byte, in array order.
        /// </summary>
        static void WriteNames(BinaryWriter w, string[] names)
        {
            foreach (string n in names)
            {
                w.Write(Encoding.ASCII.GetBytes(n));
                w.Write((byte)0);
            }
        }
    }
}
