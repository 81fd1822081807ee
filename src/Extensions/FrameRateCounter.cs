/*
 * Counts frames drawn per second and draws that count, along with update and draw timings read
 * from static Stopwatches that other code can drive. Update adds up game time and, once more than
 * a second has built up, copies the frame counter into frameRate and resets it. Draw counts the
 * frame, draws the numbers, stops swDraw, then refreshes the millisecond fields. The timing text
 * therefore shows values captured on the previous Draw.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Extensions
{
    public class FrameRateCounter : DrawableGameComponent
    {
        //for analyzing speed-
        public static Stopwatch swUpdate = new Stopwatch();
        /// <summary>
        /// Static, so the whole program shares one instance of each; only swDraw is stopped here,
        /// and swUpdate is only read.
        /// </summary>
        public static Stopwatch swDraw = new Stopwatch();
        public static Stopwatch swGPU = new Stopwatch();

        /// <summary>
        /// Drawn before being refreshed later in Draw, so the on-screen timings lag by one frame.
        /// </summary>
        public static double updateMs = 0.0;
        public static double drawMs = 0.0;

        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;

        public FrameRateCounter(Game game) : base(game)
        {
            // A separate manager at the game's content root lets UnloadContent release just this
            // component's font.
            content = new ContentManager(game.Services, game.Content.RootDirectory);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = content.Load<SpriteFont>("gamefont");
        }

        protected override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            // Subtracting one second instead of zeroing keeps the leftover, e.g. 1.016 s becomes
            // 0.016 s toward the next window.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            frameCounter++;

            spriteBatch.Begin();

            // The same number is drawn twice, one pixel apart, black then white, giving it a drop
            // shadow.
            spriteBatch.DrawInt32(spriteFont, frameRate, new Vector2(132, 20), Color.Black);
            spriteBatch.DrawInt32(spriteFont, frameRate, new Vector2(132, 21), Color.White);

            //for analyzing speed-
            swDraw.Stop();

            spriteBatch.DrawString(spriteFont, string.Format("Update: {0}", updateMs), new Vector2(200, 5), Color.Orange);
            spriteBatch.DrawString(spriteFont, string.Format("Draw: {0}", drawMs), new Vector2(200, 35), Color.Orange);
            spriteBatch.DrawString(spriteFont, string.Format("Total: {0}", updateMs + drawMs), new Vector2(200, 65), Color.Orange);
            
            // These values are read after the strings are drawn and are shown on the next Draw.
            updateMs = swUpdate.Elapsed.TotalMilliseconds;
            drawMs = swDraw.Elapsed.TotalMilliseconds;
            // swGPU is restarted each frame and is never read in this class.
            swGPU.Reset();
            swGPU.Start();

            spriteBatch.End();
        }
    }
}
