#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Extensions;
#endregion
namespace AvatarFind
{
    /// <summary>
    /// Cursor is a pretty straight forward class that keeps track of
    /// where a point to be used with collisions.  This collision points
    /// can be a cursor, flash light, mouse or touch.  It provides all
    /// functionality such as mouse/touch look, drawing a texture to the 
    /// screen and so on.
    /// </summary>
    public class Cursor
    {
        #region Fields

        float cursorSpeed = 250f;
        /// <summary>
        /// Index 0 is the plain cursor, 1 and 2 are moving spotlights and 3 and 4 are static
        /// spotlights.
        /// </summary>
        Texture2D[] cursorTexture = new Texture2D[5];
        Vector2 textureCenter;
        public CursorMode cursorMode;
        public Vector2 position;

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets speed of the cursor to rate at which
        /// it will move on joypad movement.
        /// </summary>
        public float CursorSpeed
        {
            get { return cursorSpeed; }
            set { cursorSpeed = value; }
        }

        public enum CursorMode
        {
            Cursor,
            Flashlight
        }
        #endregion

        #region Initialization

        public Cursor()
        {
        }

        /// <summary>
        /// Reads texture sizes, so it must run after LoadContent, and again whenever cursorMode or
        /// GameplayScreen.mode changes. A mode with no case keeps the previous centre.
        /// </summary>
        public void Reset()
        {
            switch (cursorMode)
            {
                case CursorMode.Cursor:
                    // Integer division happens before the conversion to float, so a 33-pixel-wide
                    // texture gives 16, not 16.5.
                    textureCenter =
                    new Vector2(cursorTexture[0].Width / 2, cursorTexture[0].Height / 2);
                    break;
                case CursorMode.Flashlight:
                    switch (GameplayScreen.mode)
                    {
                        case GameMode.Rows:
                        case GameMode.Stampede:
                        case GameMode.JailLineup:
                            textureCenter = new Vector2(cursorTexture[1].Width / 2, cursorTexture[1].Height / 2);
                            break;

                        case GameMode.Pong:
                        case GameMode.Sliders:
                            textureCenter = new Vector2(cursorTexture[2].Width / 2, cursorTexture[2].Height / 2);
                            break;

                        case GameMode.AroundTheWorld:
                        case GameMode.DNA:
                            textureCenter = new Vector2(cursorTexture[3].Width / 2, cursorTexture[3].Height / 2);
                            break;
                        case GameMode.CircleTime:
                            textureCenter = new Vector2(cursorTexture[4].Width / 2, cursorTexture[4].Height / 2);
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Can be used to reset the position of the cursor to 
        /// the middle of the screen.
        /// </summary>
        public void Initialize()
        {
            // Adding the viewport origin keeps the cursor centred in offset viewports. A 1280x720
            // viewport at (0,0) gives (640,360).
            Viewport viewport = Engine.GraphicsDevice.Viewport;
            position.X = viewport.X + viewport.Width / 2;
            position.Y = viewport.Y + viewport.Height / 2;
        }


        /// <summary>
        /// Load cursor resources.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            cursorTexture[0] = content.Load<Texture2D>("cursor");
            cursorTexture[1] = content.Load<Texture2D>("Textures/spotlightMoveSmall");
            cursorTexture[2] = content.Load<Texture2D>("Textures/spotlightMoveBig");
            cursorTexture[3] = content.Load<Texture2D>("Textures/spotlightStaticBig");
            cursorTexture[4] = content.Load<Texture2D>("Textures/spotlightStaticBig2");

            // calculate the center of cursor
            textureCenter =
                new Vector2(cursorTexture[0].Width / 2, cursorTexture[0].Height / 2);
        }


        /// <summary>
        /// Draw the texture that represents the cursor.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The caller must have called Begin on spriteBatch. Position is the sprite origin, so
            // the texture centres on the point used for collisions.
            switch (cursorMode)
            {
                case CursorMode.Cursor:
                    spriteBatch.Draw(cursorTexture[0], position, null, Color.White, 0f,
                                     textureCenter, 1.0f, SpriteEffects.None, 0f);
                    break;
                case CursorMode.Flashlight:
                    switch (GameplayScreen.mode)
                    {
                        case GameMode.Rows:
                        case GameMode.Stampede:
                        case GameMode.JailLineup:
                            spriteBatch.Draw(cursorTexture[1], position, null, Color.White, 0f,
                                     textureCenter, 1.0f, SpriteEffects.None, 0f);

                            break;

                        case GameMode.Pong:
                        case GameMode.Sliders:
                            spriteBatch.Draw(cursorTexture[2], position, null, Color.White, 0f,
                                     textureCenter, 1.0f, SpriteEffects.None, 0f);
                            break;

                        case GameMode.AroundTheWorld:
                            // Static spotlights are drawn from the screen's top-left corner with
                            // no origin, so position and textureCenter have no effect on them.
                            spriteBatch.Draw(cursorTexture[3], Vector2.Zero, Color.White);
                            break;
                        case GameMode.CircleTime:
                        case GameMode.DNA:
                            spriteBatch.Draw(cursorTexture[4], Vector2.Zero, Color.White);
                            break;
                    }
                    break;
            }
        }
        #endregion

        #region Update and Collision Logic

        /// <summary>
        /// Used almost exclusively for mouse or touch collision determination,
        /// and convery the 2D screen position into a 3D ray that will be used
        /// used in collision calculations.
        /// </summary>
        public Ray CalculateCursorRay(Matrix projectionMatrix, Matrix viewMatrix)
        {
            // create 2 positions in screenspace using the cursor position. 0 is as
            // close as possible to the camera, 1 is as far away as possible.
            Vector3 nearSource = new Vector3(position, 0f);
            // Depth 0 maps to the near clip plane and depth 1 to the far clip plane.
            Vector3 farSource = new Vector3(position, 1f);

            // use Viewport.Unproject to tell what those two screen space positions
            // would be in world space. we'll need the projection matrix and view
            // matrix, which are passed in.  We also need a world
            // matrix, which can just be identity.
            Vector3 nearPoint, farPoint;

            Viewport vp = Engine.GraphicsDevice.Viewport;
            // An identity world matrix returns points in world space, the space the view and
            // projection expect.
            nearPoint = vp.Unproject(nearSource, projectionMatrix, viewMatrix, Matrix.Identity);
            farPoint = Engine.GraphicsDevice.Viewport.Unproject(farSource, projectionMatrix, viewMatrix, Matrix.Identity);
            // find the direction vector that goes from the nearPoint to the farPoint
            // and normalize it....
            Vector3 direction = farPoint - nearPoint;
            // A unit direction makes Ray.Intersects distances come out in world units. Identical
            // near and far points would leave a zero-length vector.
            direction.Normalize();
            // and then create a new ray using nearPoint as the source.
            return new Ray(nearPoint, direction);
        }

        #endregion
    }
}
