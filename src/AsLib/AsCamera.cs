using Microsoft.Xna.Framework;

namespace AsLib
{
    /// <summary>
    /// Look-at camera with a perspective projection. The matrices are worked out from the fields
    /// on every call, so a field changed just before drawing takes effect at once.
    /// </summary>
    public class AsCamera
    {
        public Vector3 position;
        public Vector3 target;
        public float fieldOfView = MathHelper.PiOver4;
        public float aspectRatio;
        public float nearPlaneDistance = 1.0f;
        public float farPlaneDistance = 10000.0f;

        public AsCamera()
        {
            aspectRatio = AsLib.viewport.AspectRatio;
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Copy(AsCamera src)
        {
            position = src.position;
            target = src.target;
            fieldOfView = src.fieldOfView;
            aspectRatio = src.aspectRatio;
            nearPlaneDistance = src.nearPlaneDistance;
            farPlaneDistance = src.farPlaneDistance;
        }

        public Matrix ViewMatrix()
        {
            return Matrix.CreateLookAt(position, target, Vector3.Up);
        }

        public Matrix ProjectionMatrix()
        {
            return Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance);
        }

        public Matrix ViewProjectionMatrix()
        {
            return ViewMatrix() * ProjectionMatrix();
        }

        /// <summary>
        /// Screen position in pixels of a world position.
        /// </summary>
        public Vector2 GetScreenPosition(Vector3 worldPosition)
        {
            Vector3 p = AsLib.viewport.Project(worldPosition, ProjectionMatrix(), ViewMatrix(), Matrix.Identity);
            return new Vector2(p.X, p.Y);
        }
    }
}
