using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Extensions;
using SpynDoctor;

namespace AvatarFind
{
    /// <summary>
    /// The game: a 1280x720 back buffer, the gamer services, the screen stack starting on the
    /// press-start screen over its backdrop, and in Debug builds the frame-rate counter.
    /// </summary>
    public class AvatarFindGame : Game
    {
        GraphicsDeviceManager graphics;
        ScreenManager screenManager;

        public AvatarFindGame()
        {
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Components.Add(new GamerServicesComponent(this));

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
#if DEBUG
            Components.Add(new FrameRateCounter(this));
#endif
            Engine.mSyncManager = new OnlineDataSyncManager();

            BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.Start;
            screenManager.AddScreen(new BackgroundScreen(), null);
            screenManager.AddScreen(new PressStartScreen(), null);
        }

        protected override void Initialize()
        {
            Engine.GraphicsDevice = GraphicsDevice;
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            FrameRateCounter.swUpdate.Restart();
            base.Update(gameTime);
            FrameRateCounter.swUpdate.Stop();
        }

        protected override void Draw(GameTime gameTime)
        {
            // The frame-rate counter, drawn last, stops this stopwatch.
            FrameRateCounter.swDraw.Restart();
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }

    static class Program
    {
        /// <summary>
        /// The game opens DefaultAvatar.txt from the current directory, so it runs in its own folder.
        /// </summary>
        static void Main(string[] args)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using (AvatarFindGame game = new AvatarFindGame())
                game.Run();
        }
    }
}
