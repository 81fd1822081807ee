using System;
using System.Linq;
using Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace AvatarFind.Tests
{
    public class HelperTests
    {
        [Fact]
        public void TimersFireOnceAndAreTakenBackOrRepeat()
        {
            // With four quarter-second updates, the half-second one-shot fires once, at the second
            // update, and the repeating timer fires at every update.
            Utility.TimerCollection timers = new Utility.TimerCollection();
            int once = 0, repeated = 0;
            timers.Create(0.5f, false, timer => once++);
            timers.Create(0.25f, true, timer => repeated++);
            GameTime quarter = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25));
            for (int i = 0; i < 4; i++)
                timers.Update(quarter);

            Assert.Equal(1, once);
            Assert.Equal(4, repeated);
            // Only the repeating timer stays valid in the pool; the one-shot has been returned.
            Assert.Equal(1, ((Utility.Pool<Utility.Timer>)TestGame.Get(timers, "timers")).ValidCount);
        }

        [Fact]
        public void AControllerCountsAsActiveForTheLogicalGamerMappedToIt()
        {
            // The mapping and activation are static, so the finally block puts them back for other
            // tests.
            LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, PlayerIndex.Two);
            LogicalGamer.ActivateController(PlayerIndex.Two, true);
            try
            {
                Assert.True(LogicalGamer.IsControllerActive(LogicalGamerIndex.One));
            }
            finally
            {
                LogicalGamer.ActivateController(PlayerIndex.Two, false);
                LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, PlayerIndex.One);
            }
        }

        [Fact]
        public void TheFrameRateOverlayLeavesTheGamesContentLoadedWhenItGoes()
        {
            TestGame.Run(game =>
            {
                // Loaded through the game's shared ContentManager before the counter goes, so
                // disposing the counter must leave shared content alone.
                Texture2D background = game.Game.Content.Load<Texture2D>("Backgrounds/pauseScreen");
                FrameRateCounter counter = game.Game.Components.OfType<FrameRateCounter>().Single();
                game.Game.Components.Remove(counter);
                counter.Dispose();
                Assert.False(background.IsDisposed);
            });
        }

        /// <summary>
        /// Counts only exact colour matches across the whole target.
        /// </summary>
        static int Pixels(RenderTarget2D target, Func<Color, bool> match)
        {
            Color[] pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return Array.FindAll(pixels, c => match(c)).Length;
        }

        [Fact]
        public void DebugRenderersDrawWireframesWithTheGivenCamera()
        {
            TestGame.Run(game =>
            {
                GraphicsDevice device = game.Game.GraphicsDevice;
                RenderTarget2D target = new RenderTarget2D(device, 200, 200);
                Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.Up);
                Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 0.1f, 100f);
                // The box renderer takes no camera, so the static matrices are set first. They
                // stay changed after this test.
                GameplayScreen.viewMatrix = view;
                GameplayScreen.projectionMatrix = projection;

                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                BoundingBoxRenderer.Render(new BoundingBox(new Vector3(-1), new Vector3(1)), Color.Red);
                BoundingSphereRenderer.Render(new BoundingSphere(Vector3.Zero, 0.5f), device, view, projection, Color.Lime);
                device.SetRenderTarget(null);
                Assert.True(Pixels(target, c => c == Color.Red) > 100);
                Assert.True(Pixels(target, c => c == Color.Lime) > 50);
                // Wireframes: the middle stays clear.
                Color[] middle = new Color[1];
                // The centre pixel, (100, 100) of 200 by 200, must stay black, because only
                // outlines are drawn.
                target.GetData(0, new Rectangle(100, 100, 1, 1), middle, 0, 1);
                Assert.Equal(Color.Black, middle[0]);

                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                // The three-colour overload; the red and blue outlines are the ones checked.
                BoundingSphereRenderer.Render(new BoundingSphere(Vector3.Zero, 1f), device, view, projection, Color.Red, Color.Lime, Color.Blue);
                device.SetRenderTarget(null);
                Assert.True(Pixels(target, c => c == Color.Red) > 50);
                Assert.True(Pixels(target, c => c == Color.Blue) > 50);
            });
        }
    }
}
