using Microsoft.Xna.Framework;

namespace BeeStruction
{
    /// <summary>
    /// A 2D view onto the world. Position is the centre of the view in world pixels; the view
    /// matrix maps world pixels to the screen.
    /// </summary>
    public class XNA2dCamera
    {
        public Vector2 Position;
        public Vector2 Zoom = Vector2.One;
        public float Rotation;
        private float width, height;

        public XNA2dCamera(float x, float y, float width, float height, Microsoft.Xna.Framework.Game game)
        {
            Position = new Vector2(x, y);
            this.width = width;
            this.height = height;
        }

        public Matrix ViewTransformationMatrix()
        {
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0) * Matrix.CreateRotationZ(Rotation) *
                Matrix.CreateScale(Zoom.X, Zoom.Y, 1) * Matrix.CreateTranslation(width / 2, height / 2, 0);
        }

        /// <summary>
        /// The size of the view in world pixels at the current zoom.
        /// </summary>
        public Vector2 screenSize()
        {
            return new Vector2(width / Zoom.X, height / Zoom.Y);
        }
    }
}
