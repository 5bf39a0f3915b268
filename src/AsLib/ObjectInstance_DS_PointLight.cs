/*
 * Holds per-instance data for point lights drawn with instancing: callers fill objectInstances,
 * set ObjectCount and call SetData, which copies that many entries into a dynamic vertex buffer.
 * The buffer is created with room for the constructor's capacity, so ObjectCount must not exceed
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// Per-instance data of the deferred-shading point-light spheres, uploaded as vertex stream 1.
    /// </summary>
    public class ObjectInstance_DS_PointLight
    {
        public struct ObjectInstance : IVertexType
        {
            public Vector3 Position;
            public Vector3 Color;
            public float Radius;
            public float Intensity;
            public float SpecularPower;

            /// <summary>
            /// Offsets 0, 12, 24, 28 and 32 follow the field order and sizes: two 12-byte vectors,
            /// then three 4-byte floats, 36 bytes per instance, as texture coordinates 1 to 5.
            /// </summary>
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 2),
                new VertexElement(24, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 3),
                new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 4),
                new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 5));

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }
        }

        public ObjectInstance[] objectInstances;
        public int ObjectCount;
        public VertexBufferBinding instanceVB;
        public VertexBufferBinding[] vbBindings = new VertexBufferBinding[2];

        public ObjectInstance_DS_PointLight(int capacity)
        {
            objectInstances = new ObjectInstance[capacity];
            instanceVB = new VertexBufferBinding(new DynamicVertexBuffer(AsLib.graphics.GraphicsDevice,
                ObjectInstance.VertexDeclaration, capacity, BufferUsage.WriteOnly));
        }

        /// <summary>
        /// Uploads the first ObjectCount instances and returns the vertex offset they start at.
        /// </summary>
        public int SetData()
        {
            ((DynamicVertexBuffer)instanceVB.VertexBuffer).SetData(objectInstances, 0, ObjectCount, SetDataOptions.Discard);
            // Discard replaces the whole buffer's contents, so the uploaded instances always begin
            // at vertex 0.
            return 0;
        }
    }
}
