/*
 * An axis-aligned float rectangle stored as two corners, with inclusive point and overlap tests
 * used by QuadTree and the camera bounds.
 */
using Microsoft.Xna.Framework;

namespace BeeStruction
{
    /// <summary>
    /// A float rectangle with Y growing downwards: Top is the smaller Y, Left the smaller X.
    /// </summary>
    public struct FRect
    {
        public Vector2 TopLeft;
        public Vector2 BottomRight;

        /// <summary>
        /// The argument order is top, left, bottom, right, so FRect(0, 5, 10, 20) spans X 5 to 20
        /// and Y 0 to 10.
        /// </summary>
        public FRect(float top, float left, float bottom, float right)
        {
            TopLeft = new Vector2(left, top);
            BottomRight = new Vector2(right, bottom);
        }

        public FRect(Vector2 topLeft, Vector2 bottomRight)
        {
            TopLeft = topLeft;
            BottomRight = bottomRight;
        }

        public float Top { get { return TopLeft.Y; } }
        public float Left { get { return TopLeft.X; } }
        public float Bottom { get { return BottomRight.Y; } }
        public float Right { get { return BottomRight.X; } }

        public bool Contains(Vector2 point)
        {
            // Points on any edge count as inside.
            return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
        }

        internal bool Intersects(FRect other)
        {
            // Inclusive, so rectangles that only touch at an edge or corner count as intersecting.
            return other.Left <= Right && other.Right >= Left && other.Top <= Bottom && other.Bottom >= Top;
        }
    }
}
