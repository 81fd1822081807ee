/*
 * Draws wireframe spheres as three circles in the XY, XZ and YZ planes. InitializeGraphics stores
 * unit-radius circles one after another in a single vertex buffer. Render scales and moves them
 * onto a given sphere with the world matrix and draws each circle as a line strip. If the buffer
 * has not been built yet, either Render overload builds it with a resolution of 30.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Extensions
{
    /// <summary>
    /// This is a helper class for debug rendering.
    /// It draws bounding meshes to represent BoundingSpheres.
    /// </summary>
    public static class BoundingSphereRenderer
    {
        static VertexBuffer vertBuffer;
        static BasicEffect effect;
        /// <summary>
        /// Line segments per circle. Each circle is stored with this many vertices plus one, so
        /// that its last point returns to its first.
        /// </summary>
        static int sphereResolution;

        /// <summary>
        /// Initialize and compute vertices for a new
        /// bounding sphere.
        /// </summary>
        /// <param name="sphereResolution">Number of lines with which to draw the sphere; higher numbers means more detail, but more computation.</param>
        public static void InitializeGraphics(GraphicsDevice graphicsDevice, int sphereResolution)
        {
            BoundingSphereRenderer.sphereResolution = sphereResolution;
            effect = new BasicEffect(graphicsDevice);
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = false;

            //now compute our vertices
            VertexPositionColor[] verticesUntransformed = new VertexPositionColor[(sphereResolution + 1) * 3];
            int currentVert = 0;
            // With resolution 30, the step is 2π/30, about 0.209 radians. That gives 31 points per
            // circle running from 0 to 2π, and 93 vertices in all.
            float stepAngle = MathHelper.TwoPi / (float)sphereResolution;
            for (float angle = 0; angle <= MathHelper.TwoPi; angle += stepAngle)
            {
                // The XY circle fills the first block of vertices, followed by the XZ and YZ
                // circles.
                verticesUntransformed[currentVert++] = new VertexPositionColor(new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0), Color.White);
            }
            for (float angle = 0; angle <= MathHelper.TwoPi; angle += stepAngle)
            {
                verticesUntransformed[currentVert++] = new VertexPositionColor(new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle)), Color.White);
            }
            for (float angle = 0; angle <= MathHelper.TwoPi; angle += stepAngle)
            {
                verticesUntransformed[currentVert++] = new VertexPositionColor(new Vector3(0, (float)Math.Cos(angle), (float)Math.Sin(angle)), Color.White);
            }
            vertBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionColor), verticesUntransformed.Length, BufferUsage.None);
            vertBuffer.SetData<VertexPositionColor>(verticesUntransformed);
        }

        /// <summary>
        /// Render a BoundingSphere.
        /// Draws 3 lines in different colors corresponding to the 
        /// different axes of the sphere.
        /// </summary>
        public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice, Matrix view, Matrix projection, Color xyColor, Color xzColor, Color yzColor)
        {
            if (vertBuffer == null)
            {
                BoundingSphereRenderer.InitializeGraphics(graphicsDevice, 30);
            }
            graphicsDevice.SetVertexBuffer(vertBuffer);
            // Scaling comes before translation, so the unit circles first grow to the sphere's
            // radius and are then moved to its center. In the other order, the scale would also
            // stretch the offset.
            effect.World = Matrix.CreateScale(sphere.Radius) * Matrix.CreateTranslation(sphere.Center);
            effect.View = view;
            effect.Projection = projection;
            // Vertex colors are disabled, so DiffuseColor alone sets the line color.
            effect.DiffuseColor = xyColor.ToVector3();

            EffectTechnique effectTechnique = effect.CurrentTechnique;
            foreach (EffectPass pass in effectTechnique.Passes)
            {
                pass.Apply();
                // Each strip draws sphereResolution lines from sphereResolution plus one vertices.
                // The three circles start at 0, resolution+1 and 2(resolution+1), which is 0, 31
                // and 62 for a resolution of 30.
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, sphereResolution);
                // Apply is called again after each color change so the new DiffuseColor is used
                // for the next circle.
                effect.DiffuseColor = xzColor.ToVector3();
                pass.Apply();
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, sphereResolution + 1, sphereResolution);
                effect.DiffuseColor = yzColor.ToVector3();
                pass.Apply();
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, (sphereResolution + 1) * 2, sphereResolution);
            }
        }

        /// <summary>
        /// Same drawing as the overload above, with one color for all three circles, so a single
        /// Apply covers them.
        /// </summary>
        public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice, Matrix view, Matrix projection, Color color)
        {
            if (vertBuffer == null)
            {
                BoundingSphereRenderer.InitializeGraphics(graphicsDevice, 30);
            }
            graphicsDevice.SetVertexBuffer(vertBuffer);
            effect.World = Matrix.CreateScale(sphere.Radius) * Matrix.CreateTranslation(sphere.Center);
            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = color.ToVector3();

            EffectTechnique effectTechnique = effect.CurrentTechnique;
            foreach (EffectPass pass in effectTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, sphereResolution);
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, sphereResolution + 1, sphereResolution);
                graphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, (sphereResolution + 1) * 2, sphereResolution);
            }
        }
    }
}
