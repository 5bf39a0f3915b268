/*
 * Wraps an XNA Model for drawing at a translation and for CPU-side access to its geometry. The
 * constructor caches absolute bone transforms once, which the bounding-sphere property uses to
 * move each mesh sphere into model space. GetVertexPositionList reads positions back from a part's
 * vertex buffer and caches the array for the last buffer read. DrawMeshPart draws one part with
 * whatever effect state the caller has set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// Model with its absolute bone transforms, placed at pos.
    /// </summary>
    public class AsModel
    {
        public Model model;
        public Vector3 pos;
        /// <summary>
        /// Filled once at construction, so later bone changes on the model are not seen here.
        /// </summary>
        public Matrix[] absoluteBoneTransforms;

        VertexBuffer positionListBuffer;
        /// <summary>
        /// Cached for positionListBuffer only; reading another buffer replaces it, and callers
        /// share this same array.
        /// </summary>
        Vector3[] positionList;

        public AsModel(Model m)
        {
            model = m;
            absoluteBoneTransforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
        }

        /// <summary>
        /// Sphere around every mesh, in model space.
        /// </summary>
        public BoundingSphere BoundingSphere
        {
            get
            {
                BoundingSphere sphere = new BoundingSphere();
                for (int i = 0; i < model.Meshes.Count; i++)
                {
                    ModelMesh mesh = model.Meshes[i];
                    BoundingSphere meshSphere = mesh.BoundingSphere.Transform(absoluteBoneTransforms[mesh.ParentBone.Index]);
                    // The first mesh seeds the result, so the empty default sphere is not merged
                    // in; a model with no meshes gives that default.
                    sphere = (i == 0) ? meshSphere : BoundingSphere.CreateMerged(sphere, meshSphere);
                }
                return sphere;
            }
        }

        public Matrix WorldMatrix()
        {
            return Matrix.CreateTranslation(pos);
        }

        /// <summary>
        /// Positions of every vertex of the part's vertex buffer (index them with VertexOffset + i).
        /// </summary>
        public Vector3[] GetVertexPositionList(ModelMeshPart part)
        {
            VertexBuffer vb = part.VertexBuffer;
            if (vb != positionListBuffer)
            {
                // Stays zero if no position element with usage index 0 is found.
                int offset = 0;
                foreach (VertexElement element in vb.VertexDeclaration.GetVertexElements())
                {
                    if (element.VertexElementUsage == VertexElementUsage.Position && element.UsageIndex == 0)
                    {
                        offset = element.Offset;
                        break;
                    }
                }
                positionList = new Vector3[vb.VertexCount];
                // Reads one Vector3 at offset within each vertex, stepping by the vertex stride.
                vb.GetData(offset, positionList, 0, vb.VertexCount, vb.VertexDeclaration.VertexStride);
                positionListBuffer = vb;
            }
            return positionList;
        }

        /// <summary>
        /// Draws one part with every pass of its effect's current technique.
        /// </summary>
        public void DrawMeshPart(ModelMeshPart part)
        {
            // Draw calls with no primitives are skipped.
            if (part.PrimitiveCount <= 0)
            {
                return;
            }
            GraphicsDevice device = part.VertexBuffer.GraphicsDevice;
            device.SetVertexBuffer(part.VertexBuffer);
            device.Indices = part.IndexBuffer;
            foreach (EffectPass pass in part.Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, part.StartIndex, part.PrimitiveCount);
            }
        }

        public void Draw(Matrix view, Matrix projection)
        {
            // Uses only the translation from WorldMatrix, with no rotation or scale.
            model.Draw(WorldMatrix(), view, projection);
        }
    }
}
