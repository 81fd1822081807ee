/*
 * Draws a BoundingBox as twelve colored wireframe edges using GameplayScreen's current view and
 * projection matrices. The corners are refilled on every call, and a single effect is created on
 * first use and then kept.
 */
using Microsoft.Xna.Framework;
using AvatarFind;
using Microsoft.Xna.Framework.Graphics;

namespace Extensions
{
    public static class BoundingBoxRenderer
    {
        static BasicEffect mBBEffect;
        static VertexPositionColor[] mVerts = new VertexPositionColor[8];
        /// <summary>
        /// Twelve corner pairs, one per edge. The first four pairs close the face of corners 0 to
        /// 3, the next four join each of those corners to 4 to 7, and the last four close the face
        /// of 4 to 7. This depends on the corner order that GetCorners returns.
        /// </summary>
        static int[] mIndices =
        new int[] { 0, 1, 1, 2, 2, 3, 3, 0,
                    0, 4, 1, 5, 2, 6, 3, 7,
                    4, 5, 5, 6, 6, 7, 7, 4, };

        public static void Render(BoundingBox box, Color color)
        {
            if (mBBEffect == null)
            {
                mBBEffect = new BasicEffect(Engine.GraphicsDevice);
                mBBEffect.VertexColorEnabled = true;
                mBBEffect.LightingEnabled = false;

                var vb = new VertexBuffer(Engine.GraphicsDevice, typeof(VertexPositionColor), mVerts.Length, BufferUsage.None);
                Engine.GraphicsDevice.SetVertexBuffer(vb);
            }

            // The eight corners overwrite the shared vertex array and take the requested color, so
            // each call redraws with fresh data.
            Vector3[] corners = box.GetCorners();
            for (int i = 0; i < 8; i++)
            {
                mVerts[i].Position = corners[i];
                mVerts[i].Color = color;
            }

            mBBEffect.View = GameplayScreen.viewMatrix;
            mBBEffect.Projection = GameplayScreen.projectionMatrix;
            EffectTechnique effectTechnique = mBBEffect.CurrentTechnique;
            foreach (EffectPass pass in effectTechnique.Passes)
            {
                pass.Apply();
                // 24 indices divided by 2 gives 12 line primitives.
                Engine.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, mVerts, 0, 8, mIndices, 0, mIndices.Length / 2);
            }
        }
    }
}
