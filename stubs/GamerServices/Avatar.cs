// Stand-in for the console's avatar services: avatar descriptions, the avatar renderer and
// the preset animations. The console draws a skinned avatar; this renderer draws a plain box of
// the description's height at World, coloured from the description, so that each avatar can be
// told from the others.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        const int DescriptionSize = 1021;
        static readonly Random random = new Random();

        readonly byte[] description;

        public AvatarDescription(byte[] data)
        {
            description = data;
        }

        public bool IsValid
        {
            get { return description != null && description.Length == DescriptionSize; }
        }

        /// <summary>
        /// Height and colour are taken from a hash of the description, so the same description
        /// always looks the same.
        /// </summary>
        public float Height
        {
            get { return 1.3f + (Hash() >> 24) / 255f * 0.5f; }
        }

        internal Color Color
        {
            get
            {
                uint hash = Hash();
                return new Color((byte)hash, (byte)(hash >> 8), (byte)(hash >> 16));
            }
        }

        uint Hash()
        {
            uint hash = 2166136261;
            foreach (byte b in description)
                hash = (hash ^ b) * 16777619;
            return hash;
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[DescriptionSize];
            random.NextBytes(data);
            return new AvatarDescription(data);
        }

        /// <summary>
        /// Completes at once with a description made from the gamer's gamertag.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            byte[] data = new byte[DescriptionSize];
            // The same gamertag always seeds the same bytes, so each gamer keeps one look. XNA
            // instead fetches the gamer's own avatar description.
            new Random(gamer.Gamertag.Aggregate(17, (seed, c) => seed * 31 + c)).NextBytes(data);
            Task<AvatarDescription> result = Task.FromResult(new AvatarDescription(data));
            if (callback != null)
                callback(result);
            return result;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return ((Task<AvatarDescription>)result).Result;
        }
    }

    public enum AvatarRendererState
    {
        Loading,
        Ready
    }

    public class AvatarRenderer
    {
        public const int BoneCount = 71;

        /// <summary>
        /// Given by the gamer-services component.
        /// </summary>
        internal static GraphicsDevice GraphicsDevice;

        static BasicEffect effect;
        static VertexBuffer vertexBuffer;
        static IndexBuffer indexBuffer;

        readonly AvatarDescription description;

        /// <summary>
        /// useLoadingEffect is ignored, and State is always Ready. An XNA renderer instead reports
        /// Loading until its avatar has loaded.
        /// </summary>
        public AvatarRenderer(AvatarDescription description, bool useLoadingEffect)
        {
            this.description = description;
            World = View = Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        public void Draw(IAvatarAnimation animation)
        {
            if (effect == null || effect.GraphicsDevice != GraphicsDevice)
                CreateBox();

            effect.World = Matrix.CreateScale(1f, description.Height, 1f) * World;
            effect.View = View;
            effect.Projection = Projection;
            effect.DiffuseColor = description.Color.ToVector3();

            GraphicsDevice.SetVertexBuffer(vertexBuffer);
            GraphicsDevice.Indices = indexBuffer;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 12);
            }
        }

        /// <summary>
        /// A box 0.5 wide and deep and 1 tall, standing on the origin; Draw scales it to the
        /// avatar's height.
        /// </summary>
        static void CreateBox()
        {
            Vector3[] normals = { Vector3.Forward, Vector3.Backward, Vector3.Left, Vector3.Right, Vector3.Up, Vector3.Down };
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[24];
            short[] indices = new short[36];
            Vector3 size = new Vector3(0.5f, 1f, 0.5f);
            for (int face = 0; face < 6; face++)
            {
                Vector3 normal = normals[face];
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);
                Vector3[] corners = { normal - side1 - side2, normal - side1 + side2, normal + side1 + side2, normal + side1 - side2 };
                for (int i = 0; i < 4; i++)
                    vertices[face * 4 + i] = new VertexPositionNormalTexture(corners[i] / 2f * size + new Vector3(0, 0.5f, 0), normal, Vector2.Zero);
                short first = (short)(face * 4);
                short[] faceIndices = { first, (short)(first + 1), (short)(first + 2), first, (short)(first + 2), (short)(first + 3) };
                faceIndices.CopyTo(indices, face * 6);
            }

            effect = new BasicEffect(GraphicsDevice);
            effect.EnableDefaultLighting();
            vertexBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices);
            indexBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }
    }

    /// <summary>
    /// The face an avatar shows; the stand-in renderer draws no face.
    /// </summary>
    public struct AvatarExpression
    {
        public int LeftEye;
        public int LeftEyebrow;
        public int Mouth;
        public int RightEye;
        public int RightEyebrow;
    }

    public interface IAvatarAnimation
    {
        ReadOnlyCollection<Matrix> BoneTransforms { get; }
        TimeSpan CurrentPosition { get; set; }
        AvatarExpression Expression { get; }
        TimeSpan Length { get; }
        void Update(TimeSpan elapsedAnimationTime, bool loop);
    }

    public enum AvatarAnimationPreset
    {
        Celebrate,
        MaleIdleLookAround
    }

    /// <summary>
    /// A preset animation of fixed length, holding the rest pose; its position advances, and
    /// loops when asked to.
    /// </summary>
    public class AvatarAnimation : IAvatarAnimation
    {
        static readonly ReadOnlyCollection<Matrix> restPose =
            Enumerable.Repeat(Matrix.Identity, AvatarRenderer.BoneCount).ToList().AsReadOnly();

        TimeSpan currentPosition;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            // The preset is ignored, so every preset lasts three seconds. XNA instead plays the
            // chosen preset's own animation, with its own length.
            Length = TimeSpan.FromSeconds(3);
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return restPose; }
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        public AvatarExpression Expression
        {
            // This always gives the default, all-zero face, whereas XNA gives the animation's
            // current face.
            get { return new AvatarExpression(); }
        }

        public TimeSpan Length { get; private set; }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            currentPosition += elapsedAnimationTime;
            if (currentPosition >= Length)
                currentPosition = loop ? TimeSpan.FromTicks(currentPosition.Ticks % Length.Ticks) : Length;
        }
    }
}
