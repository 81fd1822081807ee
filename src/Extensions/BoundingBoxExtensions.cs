/*
 * Reads one face coordinate of a box from XNA's GetCorners order: Top is Max.Y from corner 0,
 * Right is Max.X from corner 1, Bottom is Min.Y from corner 2, and Left is Min.X from corner 3.
 */
using Microsoft.Xna.Framework;

namespace Extensions
{
    public static class BoundingBoxExtensions
    {
        public static float Top(this BoundingBox boundingBox)
        {
            return boundingBox.GetCorners()[0].Y;
        }

        public static float Right(this BoundingBox boundingBox)
        {
            return boundingBox.GetCorners()[1].X;
        }

        public static float Bottom(this BoundingBox boundingBox)
        {
            return boundingBox.GetCorners()[2].Y;
        }

        public static float Left(this BoundingBox boundingBox)
        {
            return boundingBox.GetCorners()[3].X;
        }
    }
}
