using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AvatarFind;
using EasyStorage;
using Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarFind.Tests
{
    /// <summary>
    /// Runs the real game on a real graphics device (the tests run under Xvfb), one frame at a
    /// time with a fixed 1/60 s step, with the keys of each frame handed to the controller
    /// stand-in. Everything runs on one thread, which owns the GL context.
    /// </summary>
    internal sealed class TestGame : IDisposable
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static TestGame()
        {
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Start();
        }

        public static readonly TimeSpan Frame = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        public AvatarFindGame Game { get; private set; }
        public string SaveFolder { get; private set; }
        TimeSpan total;

        /// <summary>
        /// Starts a fresh game, as the program does, and runs the test body with it.
        /// </summary>
        public static void Run(Action<TestGame> body, bool trial = true)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        using (TestGame game = new TestGame(trial))
                            body(game);
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        TestGame(bool trial)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            SaveFolder = Path.Combine(Path.GetTempPath(), "avatarfind-tests", Guid.NewGuid().ToString("N"));
            EasyStorageSettings.RootFolder = SaveFolder;
            Guide.SimulateTrialMode = trial;
            Stubs.Controller.ReadKeyboard = () => new KeyboardState();

            Engine.NoProfile = false;
            Engine.SaveDevice = null;
            Engine.highscoresEnabled = false;
            Engine.mScores = null;
            Engine.attemptedFullGameSetup = false;
            Engine.settingUpFullGame = false;
            Engine.wasTrialMode = false;
            Engine.wantsToBuyGame = false;
            Avatar.isMenu = false;
            Avatar.isPremadeAvatar = false;
            Avatar.menuPlayerIndex = null;
            LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, PlayerIndex.One);
            MainMenuScreen.hasShowedPriviledgesWarning = false;
            OptionsMenuScreen.sfxVolume = 1f;
            OptionsMenuScreen.musicVolume = 1f;
            OptionsMenuScreen.showTutorial = true;
            PauseMenuScreen.IsPaused = false;

            Game = new AvatarFindGame();
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
            Guide.SimulateTrialMode = true;
            if (Directory.Exists(SaveFolder))
                Directory.Delete(SaveFolder, true);
        }

        public ScreenManager Screens
        {
            get { return Game.Components.OfType<ScreenManager>().Single(); }
        }

        /// <summary>
        /// Runs frames as the game loop does: every component updates, then draws.
        /// </summary>
        public void Step(int frames = 1, params Keys[] keys)
        {
            Stubs.Controller.ReadKeyboard = () => new KeyboardState(keys);
            for (int i = 0; i < frames; i++)
            {
                total += Frame;
                GameTime time = new GameTime(total, Frame);
                foreach (IUpdateable component in Game.Components.OfType<IUpdateable>().Where(c => c.Enabled).OrderBy(c => c.UpdateOrder).ToArray())
                    component.Update(time);
                Game.GraphicsDevice.Clear(Color.Black);
                foreach (IDrawable component in Game.Components.OfType<IDrawable>().Where(c => c.Visible).OrderBy(c => c.DrawOrder).ToArray())
                    component.Draw(time);
            }
            Stubs.Controller.ReadKeyboard = () => new KeyboardState();
        }

        public void Seconds(double seconds, params Keys[] keys)
        {
            Step((int)Math.Ceiling(seconds * 60), keys);
        }

        /// <summary>
        /// A key pressed for one frame, then let go for another.
        /// </summary>
        public void Press(Keys key)
        {
            Step(1, key);
            Step(1);
        }

        /// <summary>
        /// From the press-start screen to the main menu as a player does it: past the premade-
        /// avatar message, then A, then either signing in and choosing storage, or going on
        /// without a profile.
        /// </summary>
        public MainMenuScreen ToMainMenu(bool signIn = true)
        {
            Step(5);
            Press(Keys.Enter);
            Step(15);
            Press(Keys.Enter);
            Step(2);
            Press(Keys.Enter);
            Step(15);
            Press(signIn ? Keys.Enter : Keys.Escape);
            Step(15);
            if (signIn)
            {
                Press(Keys.Enter);
                Step(30);
            }
            return Find<MainMenuScreen>();
        }

        /// <summary>
        /// Play from the main menu: up, then A, until the round has loaded.
        /// </summary>
        public GameplayScreen Play()
        {
            OptionsMenuScreen.showTutorial = false;
            Step(1, Keys.Up);
            Step(1, Keys.Up, Keys.Enter);
            for (int i = 0; i < 120 && Find<GameplayScreen>() == null; i++)
                Step();
            return Find<GameplayScreen>();
        }

        /// <summary>
        /// Sets the next round up in the given mode, as the game does with the mode it draws, and
        /// waits until the round is open for input.
        /// </summary>
        public GameplayScreen Round(GameplayScreen gameplay, GameMode mode)
        {
            GameplayScreen.mode = mode;
            Call(gameplay, "SetupGametype", mode);
            for (int i = 0; i < 200 && (bool)Get(gameplay, "showRoundPopup"); i++)
                Step();
            Step();
            return gameplay;
        }

        /// <summary>
        /// The message box on the stack that the key names.
        /// </summary>
        public MessageBoxScreen Box(string from)
        {
            return Screens.GetScreens().OfType<MessageBoxScreen>().LastOrDefault(box => !box.IsExiting && (string)Get(box, "screenThatWereFrom") == from);
        }

        public T Top<T>() where T : GameScreen
        {
            return Screens.GetScreens().Last(s => !s.IsExiting) as T;
        }

        public T Find<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault(s => !s.IsExiting);
        }

        static FieldInfo Field(object target, string field)
        {
            for (Type type = target.GetType(); ; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                if (info != null)
                    return info;
            }
        }

        public static object Get(object target, string field)
        {
            return Field(target, field).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }
    }
}
