/*
 * Draws the shared backdrop behind the start and main menu screens: a full-screen texture chosen
 * by the static currentScreen, with a 3D avatar rendered over it. LoadContent builds the avatar
 * and its five animations, and other code reaches them through the static avatar, animations and
 * blendedAnimation fields. Each Update picks the camera and avatar height for the current screen,
 * keeps the menu song running and advances the avatar. Draw then uses the view and projection that
 * Update stored, so Update must run before the first useful Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Extensions;

namespace AvatarFind
{
    class BackgroundScreen : GameScreen
    {
        
        /// <summary>
        /// Selects what the backdrop shows; with None, Draw skips both the sprite pass and the
        /// avatar pass.
        /// </summary>
        public enum CurrentScreen
        {
            None, Start, MainMenu
        };

        /// <summary>
        /// The slots of animations; PressStart is the idle preset the blend starts from.
        /// </summary>
        public enum BackgroundAnimations
        {
            /// <summary>
            /// Order matters: each value equals the array index where LoadContent stores its
            /// animation, from 0 for PointUp to 4 for PressStart.
            /// </summary>
            PointUp, Disappointed, PointRight, DoublePointLeft, PressStart
        };

        /// <summary>
        /// Static, so every BackgroundScreen instance shares it and code outside this class can set
        /// it; Update and Draw branch on it every frame.
        /// </summary>
        public static CurrentScreen currentScreen = CurrentScreen.None;

        ContentManager content;

        Texture2D backgroundTexture;
        Texture2D radialBackground;
        Texture2D startBackground;
        Viewport viewport;
        Rectangle fullscreen;

        /// <summary>
        /// Set by Update; until Update has handled Start or MainMenu they are default zero
        /// matrices.
        /// </summary>
        Matrix world;
        Matrix view;
        Matrix projection;

        public static Avatar avatar;
        public static IAvatarAnimation[] animations;
        public static AvatarBlendedAnimation blendedAnimation;

        Song menuMusic;
        /// <summary>
        /// Set once this screen starts the song, so Play is not called again each frame while the
        /// flag stays set.
        /// </summary>
        bool isMusicPlaying;

        protected Utility.TimerCollection timers
            = new Utility.TimerCollection();

        public BackgroundScreen()
        {
        }
        public override void LoadContent()
        {
            // The manager is created once and reused if LoadContent runs again on this instance;
            // UnloadContent unloads everything loaded through it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            viewport = ScreenManager.GraphicsDevice.Viewport;
            fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            backgroundTexture = content.Load<Texture2D>("Textures/MainMenu");
            radialBackground = content.Load<Texture2D>("Textures/radialBackground");
            startBackground = content.Load<Texture2D>("Textures/StartScreen");
            menuMusic = content.Load<Song>("Sounds/Cherry Blossom");

            // Five slots, filled in BackgroundAnimations order; the first four are custom clips
            // built from loaded keyframe data, and the last is a built-in preset.
            animations = new IAvatarAnimation[5];

            CustomAvatarAnimation.CustomAvatarAnimationData
                pointUp = content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Animations/pointUp");
            animations[0] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(
                pointUp.Name, pointUp.Length, pointUp.Keyframes, pointUp.ExpressionKeyframes);

            CustomAvatarAnimation.CustomAvatarAnimationData
                disappointed = content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Animations/disappointed");
            animations[1] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(
                disappointed.Name, disappointed.Length, disappointed.Keyframes, disappointed.ExpressionKeyframes);

            CustomAvatarAnimation.CustomAvatarAnimationData
                pointRight = content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Animations/pointRight");
            animations[2] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(
                pointRight.Name, pointRight.Length, pointRight.Keyframes, pointRight.ExpressionKeyframes);

            CustomAvatarAnimation.CustomAvatarAnimationData
                doublePointLeft = content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("Animations/doublePointLeft");
            animations[3] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(
                doublePointLeft.Name, doublePointLeft.Length, doublePointLeft.Keyframes, doublePointLeft.ExpressionKeyframes);

            animations[4] = new AvatarAnimation(AvatarAnimationPreset.MaleIdleLookAround);

            // The blend starts from the idle preset in slot 4.
            blendedAnimation = new AvatarBlendedAnimation(animations[4]);

            Avatar.isMenu = true;
            avatar = new Avatar(true, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
            avatar.World = Matrix.Identity;
            avatar.Animation = blendedAnimation;

            // Looping starts off; the Start branch of Update turns it on when it first positions
            // the avatar.
            avatar.loopAnimation = false;

        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            timers.Update(gameTime);

            // Both screen branches handle music the same way. The song plays only when nothing is
            // playing, the game owns the player and this screen has not already started it. If the
            // user's own music has taken over and then stopped, the flag is cleared so the song
            // can start again later.
            if (currentScreen == CurrentScreen.Start)
            {
                if (MediaPlayer.State != MediaState.Playing && MediaPlayer.GameHasControl)
                {
                    if (!isMusicPlaying)
                    {
                        MediaPlayer.Play(menuMusic);
                        isMusicPlaying = true;
                    }
                }
                else if(!MediaPlayer.GameHasControl && MediaPlayer.State == MediaState.Stopped && isMusicPlaying)
                {
                    isMusicPlaying = false;
                }

                float y = -0.5f;

                // This is one-time setup, because Y is set to -0.5 inside, so the camera is built
                // only on the first Start frame. Example: MainMenu writes Y = 0 each frame, so
                // returning to Start finds 0 != -0.5 and rebuilds the camera once more.
                if (avatar.position.Y != y)
                {
                    view = Matrix.CreateLookAt(new Vector3(0.5f, 1.9f, -1.5f), new Vector3(0.5f, 1f, 0f), new Vector3(0, 1, 0));
                    projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                        ScreenManager.Game.GraphicsDevice.Viewport.AspectRatio, .01f, 40f);
                    world = Matrix.Identity;
                    avatar.position.Y = y;
                    avatar.loopAnimation = true;
                }
            }
            else if (currentScreen == CurrentScreen.MainMenu)
            {
                if (MediaPlayer.State != MediaState.Playing && MediaPlayer.GameHasControl)
                {
                    if (!isMusicPlaying)
                    {
                        MediaPlayer.Play(menuMusic);
                        isMusicPlaying = true;
                    }
                }
                else if (!MediaPlayer.GameHasControl && MediaPlayer.State == MediaState.Stopped && isMusicPlaying)
                {
                    isMusicPlaying = false;
                }

                float y = 0.75f;

                // Unlike Start, the camera is rebuilt every frame, with the eye at (0, 0.75, -4)
                // looking along +Z at the same height, and the avatar is held at Y = 0.
                view = Matrix.CreateLookAt(new Vector3(0f, y, -4f), new Vector3(0f, y, 0f), new Vector3(0, 1, 0));
                projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                    ScreenManager.Game.GraphicsDevice.Viewport.AspectRatio, .01f, 40f);
                world = Matrix.Identity;
                avatar.position.Y = 0;
            }

            if (avatar != null)
            {
                avatar.Update(gameTime.ElapsedGameTime);
            }

            // Passes false instead of coveredByOtherScreen, so the base class always treats this
            // screen as uncovered while menus sit on top of it.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            //Batch1
            if (currentScreen != CurrentScreen.None)
            {
                ScreenManager.SpriteBatch.Begin();
                // TransitionAlpha goes into all three colour channels with full opacity, so the
                // textures fade in from black rather than from transparent.
                ScreenManager.SpriteBatch.Draw(
                    backgroundTexture,
                    fullscreen,
                    new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha)
                    );

                // The base texture is always drawn; MainMenu and Start each add their own overlay
                // on top of it.
                if (currentScreen == CurrentScreen.MainMenu)
                {
                    ScreenManager.SpriteBatch.Draw(
                        radialBackground,
                        fullscreen,
                        new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha)
                        );
                }

                if (currentScreen == CurrentScreen.Start)
                {
                    ScreenManager.SpriteBatch.Draw(
                        startBackground,
                        fullscreen,
                        new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha)
                        );
                }
                ScreenManager.SpriteBatch.End();

                //Batch2
                //Setting up for 3d models
                ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
                // With the opaque blend state above, this restores the depth testing that
                // SpriteBatch switches off, so the avatar's 3D meshes sort correctly.
                ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                ScreenManager.SpriteBatch.Begin();

                if (currentScreen != CurrentScreen.None && avatar != null && avatar.Renderer != null)
                {
                    // The renderer's world comes only from avatar.position, so the Y values
                    // written in Update decide where the avatar stands; avatar.World is not read
                    // here.
                    avatar.Renderer.World = Matrix.CreateTranslation(avatar.position);
                    avatar.Renderer.View = view;
                    avatar.Renderer.Projection = projection;
                    avatar.Renderer.Draw(avatar.Animation);
                }

                ScreenManager.SpriteBatch.End();
            }
        }
    }
}
