// MGFX effect bytes (version 10, OpenGL profile) as MonoGame 3.8.3's Effect reads them.
// Every pass uses one trivial shader pair: the vertex position as it comes, one flat colour.
using System.IO;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// The parameter types WriteParameter knows; Float has no case there and takes the default
    /// codes.
    /// </summary>
    enum Param { Matrix, Vector2, Vector3, Vector4, Float, Int, Texture }

    static class Mgfx
    {
        /// <summary>
        /// Passes the position through with a fix-up: y is scaled by posFixup.y, xy is shifted by
        /// posFixup.zw times w, and z is mapped from 0..w to -w..w, so z = 0.5 with w = 1 becomes
        /// 0.
        /// </summary>
        const string VertexShader =
            "uniform vec4 posFixup;\n" +
            "attribute vec4 vs_v0;\n" +
            "void main()\n" +
            "{\n" +
            "    gl_Position = vs_v0;\n" +
            "    gl_Position.y = gl_Position.y * posFixup.y;\n" +
            "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
            "    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n" +
            "}\n";

        /// <summary>
        /// All four output components are zero.
        /// </summary>
        const string PixelShader =
            "void main()\n" +
            "{\n" +
            "    gl_FragColor = vec4(0.0, 0.0, 0.0, 0.0);\n" +
            "}\n";

        // techniques: "Name" or "Name:passCount" (one pass when no count is given).
        public static byte[] Build(string[] techniques, params (string name, Param type)[] parameters)
        {
            // The body is built apart from the header because Key hashes exactly these bytes
            // before they are written out.
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            w.Write(0);     // constant buffers
            // Two shaders follow, pixel first and then vertex, so every pass below refers to the
            // vertex shader as 1 and the pixel shader as 0.
            w.Write(2);
            WriteShader(w, false, PixelShader);
            WriteShader(w, true, VertexShader);

            w.Write(parameters.Length);
            foreach (var (name, type) in parameters)
            {
                // "Name[N]" is an array of N elements.
                string[] split = name.Split('[', ']');
                WriteParameter(w, split[0], type, split.Length > 1 ? int.Parse(split[1]) : 0);
            }

            w.Write(techniques.Length);
            foreach (string technique in techniques)
            {
                string[] split = technique.Split(':');
                // "InstanceQuaternion_ScaleY:2" gives two passes, named "P0" and "P1".
                int passes = split.Length > 1 ? int.Parse(split[1]) : 1;
                // BinaryWriter.Write(string) puts the text's 7-bit encoded length before it, while
                // the "MGFX" markers below go out as raw bytes.
                w.Write(split[0]);
                w.Write(0);
                w.Write(passes);
                for (int p = 0; p < passes; p++)
                {
                    w.Write("P" + p);
                    w.Write(0);
                    w.Write(1);     // vertex shader
                    w.Write(0);     // pixel shader
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                }
            }

            byte[] bytes = body.ToArray();
            var ms = new MemoryStream();
            var o = new BinaryWriter(ms);
            o.Write(Encoding.ASCII.GetBytes("MGFX"));
            o.Write((byte)10);
            o.Write((byte)0);
            // The header is the tag, version 10 and profile 0, then the body's key and the body
            // itself, closed by the tag again.
            o.Write(Key(bytes));
            o.Write(bytes);
            o.Write(Encoding.ASCII.GetBytes("MGFX"));
            return ms.ToArray();
        }

        static void WriteParameter(BinaryWriter w, string name, Param type, int elements)
        {
            // The defaults serve Float: cls 0, kind 3, one row and one column; Vector3, for
            // example, becomes cls 1, kind 3, one row by three columns.
            int cls = 0, kind = 3, rows = 1, columns = 1;
            switch (type)
            {
                case Param.Matrix: cls = 2; rows = 4; columns = 4; break;
                case Param.Vector2: cls = 1; columns = 2; break;
                case Param.Vector3: cls = 1; columns = 3; break;
                case Param.Vector4: cls = 1; columns = 4; break;
                case Param.Int: kind = 2; break;
                case Param.Texture: cls = 3; kind = 7; rows = 0; columns = 0; break;
            }
            w.Write((byte)cls);
            w.Write((byte)kind);
            w.Write(name);
            w.Write("");
            w.Write(0);     // annotations
            w.Write((byte)rows);
            w.Write((byte)columns);
            w.Write(elements);
            // Each array element is written as its own nameless, non-array parameter carrying its
            // own default values, so the array itself writes none.
            for (int i = 0; i < elements; i++)
                WriteParameter(w, "", type, 0);
            w.Write(0);     // struct members
            if (elements == 0)
                for (int i = 0; i < rows * columns; i++)
                    w.Write(type == Param.Matrix && i % 5 == 0 ? 1f : 0f);
        }

        static void WriteShader(BinaryWriter w, bool vertex, string code)
        {
            // The ASCII text goes out as the vertex flag, a byte count and the bytes, with no
            // terminator.
            byte[] text = Encoding.ASCII.GetBytes(code);
            w.Write(vertex);
            w.Write(text.Length);
            w.Write(text);
            w.Write((byte)0);   // samplers
            w.Write((byte)0);   // constant buffers
            if (vertex)
            {
                // The vertex shader declares its single input, vs_v0, which the GLSL above reads.
                w.Write((byte)1);
                w.Write("vs_v0");
                w.Write((byte)0);   // VertexElementUsage.Position
                w.Write((byte)0);
                w.Write((short)0);
            }
            else
                w.Write((byte)0);
        }

        // The device caches effects by this key, so different effects need different keys (FNV-1a of the body).
        static int Key(byte[] bytes)
        {
            unchecked
            {
                // unchecked lets the multiply and the shifted adds wrap in 32 bits; the five steps
                // after the loop mix the FNV-1a result further.
                int h = (int)2166136261;
                foreach (byte b in bytes)
                    h = (h ^ b) * 16777619;
                h += h << 13;
                h ^= h >> 7;
                h += h << 3;
                h ^= h >> 17;
                h += h << 5;
                return h;
            }
        }
    }
}
