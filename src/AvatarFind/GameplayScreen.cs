/*
 * Runs a timed find-the-avatar game. LoadContent builds 16 avatars, one of them created as the
 * target, and each round SetupGametype shuffles them and lays them out for one of eight randomly
 * chosen modes. Update moves the avatars, counts down timeLeft and starts the next round.
 * HandleInput moves a column or ring selection, or calls CheckForWinner, which either starts
 * CalculateScore or takes 5 seconds off. A pick sets roundComplete and scoring holds
 * isAddingScore; Update then sets up the next round once, guarded by isSettingUpNewGame, and
 * SetupGametype's delayed callback clears all three flags. Every fifth round raises speed and
 * modifier chances, and per-mode results are saved as text lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CustomAvatarAnimation;
using EasyStorage;
using SpynDoctor;
using Extensions;
using Utility;

namespace AvatarFind
{
    class GameplayScreen : GameScreen
    {
        #region Vars
        //GAME SCREEN VARS
        private const float CameraRotateSpeed = 0.1f;
        /// <summary>
        /// Of these camera constants, only this value is read in the shown code: LoadContent passes
        /// it as the near clip distance (0.01) of the projection matrix.
        /// </summary>
        private const float CameraZoomSpeed = 0.01f;
        private const float CameraMaxDistance = 10f;
        private const float CameraMinDistance = 1.2f;

        /// <summary>
        /// Seconds on the countdown when a session starts. The constructor copies it into timeLeft,
        /// and right answers add to it later.
        /// </summary>
        private const float timeLeftStart = 20f;
        /// <summary>
        /// Length of the speed-bonus window in seconds. SetupGametype resets scoreTimer to this
        /// when a round's popup clears, and Update counts it down. CalculateScore adds 20 points
        /// per remaining second, rounded up, so an instant pick earns 400 + 5 * 20 = 500.
        /// </summary>
        private const float scoreTimerMax = 5f;

        private const float waitTimeAfterLoadComplete = 1f;
        private const float waitTimeAfterRound = 1.5f;

        /// <summary>
        /// On every round number divisible by 5, SetupGametype raises mDifficultyMod and
        /// speedModifier and shows the difficulty popup.
        /// </summary>
        private const int numRoundsToIncreaseSpeedMod = 5;
        /// <summary>
        /// On every round number divisible by 10, the time reward for a right answer drops by one
        /// second, but not below 2.
        /// </summary>
        private const int numRoundsToDecreaseTimeMod = 10;

        /// <summary>
        /// Starting value of the time reward. It is also the fixed amount that CheckForWinner
        /// subtracts from timeLeft on every wrong pick, whatever the current reward has shrunk to.
        /// </summary>
        private const float extraTimeForRightAnswerMax = 5f;

        private const int mRoundsToIncreaseDiffMod = 5;

        //TEXTURES
        Texture2D blankTexture;
        Texture2D swirlTexture;
        Texture2D hudBackground;
        Vector2 spotlightPosition;

        //CONTENT
        ContentManager content;
        SpriteFont gameFont;

        //TEXT
        Extensions.TextGlyphs textGlyphSpeed = new Extensions.TextGlyphs();
        /// <summary>
        /// Bottom-center HUD text, beside textGlyphSpeed at bottom-left. DrawHUDText rewrites both
        /// texts, and the speed text's color, on every draw, so the values set in LoadContent only
        /// show before the first frame.
        /// </summary>
        Extensions.TextGlyphs textGlyphMovement = new Extensions.TextGlyphs();

        //FONTS
        private readonly Extensions.SpriteFontFloatScore floatingScoreSource = new Extensions.SpriteFontFloatScore();
        Extensions.SpriteFontFloatScores floatingScores = new Extensions.SpriteFontFloatScores();

        /// <summary>
        /// One shared generator for mode choice, shuffles, modifier rolls, Pong speeds and Stampede
        /// offsets, and for picking which sound plays.
        /// </summary>
        Random random = new Random();

        Rectangle titleSafeRect;
        /// <summary>
        /// Set to 2 while another screen covers this one, then reduced by 1/32 on each uncovered
        /// update. Draw uses pauseAlpha / 2, so the fade goes from full to none over 64 updates.
        /// </summary>
        private float pauseAlpha;
        /// <summary>
        /// Captured in HandleInput and read by Update, HandleCursorInput and DrawHUDText. Trigger
        /// and stick checks in those methods therefore see the state from the latest HandleInput
        /// call.
        /// </summary>
        private GamePadState gamePadState;

        /// <summary>
        /// Eight backgrounds, one per GameMode. Draw picks the index through a switch on mode, so
        /// the order here must match that switch.
        /// </summary>
        Texture2D[] backgroundTexture;

        Song music;
        bool isMusicPlaying = false;

        SoundEffect[] correctSound;
        SoundEffect[] incorrectSound;
        SoundEffect lowTimeSound;

        /// <summary>
        /// True while a Rows step interpolation is running. Update skips starting another step
        /// until the step's end callback clears it.
        /// </summary>
        bool isZoomingIn = false;
        /// <summary>
        /// Target Z for each of the four rows in Rows mode. Each step subtracts 3, and a row whose
        /// avatars reach Z -4.5 has its target reset to 7.5, so rows cycle from front to back.
        /// </summary>
        float futurePositionRow1;
        float futurePositionRow2;
        float futurePositionRow3;
        float futurePositionRow4;

        /// <summary>
        /// Seconds between Rows steps: 2 normally and 1 while a trigger is held. rowTimer counts
        /// down, scaled by the clamped speed factor.
        /// </summary>
        float rowTimerMax = 2f;
        float rowTimer = 2f;

        /// <summary>
        /// Column under the ground cursor: 0..3 in Rows and Stampede, where column 0 sits at X 1.5
        /// and column 3 at X -1.5, and 0..5 in JailLineup, where it is the lineup slot and list
        /// index.
        /// </summary>
        int selectedColumn = 0;
        int selectedRow = 0;

        /// <summary>
        /// Ring slot facing the player in AroundTheWorld and CircleTime, 0..15. CheckForWinner
        /// compares it with winnerIndex. DNA steps also advance it modulo 16.
        /// </summary>
        int selectedIndex = 0;

        /// <summary>
        /// List index of the target avatar. LoadContent picks it before creating the avatars, and
        /// each SetupGametype layout re-finds it by scanning for IsUser after the shuffle.
        /// </summary>
        int winnerIndex = 0;
        /// <summary>
        /// True while a ring or DNA rotation interpolation is running. It blocks new ring moves and
        /// blocks picks in AroundTheWorld and CircleTime, and in DNA it keeps Update from starting
        /// the next step.
        /// </summary>
        bool isRotating = false;

        /// <summary>
        /// Four thin boxes around the Pong field: left (x -3.25..-3), right (x 3..3.25), top (y
        /// about 1.75..2) and bottom (y about -1.75..-2). Avatars touching one get their velocity
        /// turned back inward.
        /// </summary>
        BoundingBox[] pongWalls = new BoundingBox[4];

        //INTERPOLATORS
        Utility.InterpolatorCollection interpolators = new Utility.InterpolatorCollection();

        //TIMERS
        Utility.TimerCollection timers = new Utility.TimerCollection();

        //MODELS
        Model cursorModel;
        /// <summary>
        /// Ground model drawn under the avatars in Rows mode. It follows the Z of the first avatar
        /// in the list.
        /// </summary>
        Model roadModel;

        //AVATAR VARS
        CustomAvatarAnimation.CustomAvatarAnimationData animationData;
        /// <summary>
        /// Always 16 avatars, created once in LoadContent. SetupGametype reshuffles their order
        /// each round, and list index doubles as layout slot, row or ring position, depending on
        /// the mode.
        /// </summary>
        List<Avatar> avatars = new List<Avatar>();

        //CAMERA VARS
        float cameraArc = 0;
        /// <summary>
        /// Camera arc and rotation are in degrees, and distance is along -Z from the origin.
        /// SetupGametype sets all three per mode, and UpdateCamera turns them into viewMatrix each
        /// update.
        /// </summary>
        float cameraRotation = 0;
        float cameraDistance = 0;

        /// <summary>
        /// Shared as statics, presumably so other classes such as the cursor ray code can read
        /// them. viewMatrix is rebuilt in every active Update, and projectionMatrix is set once in
        /// LoadContent.
        /// </summary>
        public static Matrix viewMatrix;
        public static Matrix projectionMatrix;

        //CURSOR
        Cursor cursor;

        //SCORE SYSTEM VARS
        int score = 0;
        /// <summary>
        /// Value that score is interpolated toward after a correct pick. The difference from score
        /// is shown as the floating "+N".
        /// </summary>
        int futureScore = 0;
        /// <summary>
        /// True from a correct pick until the time-bonus interpolation ends. While set, A presses
        /// are ignored and Update does not start the next round.
        /// </summary>
        bool isAddingScore = false;
        /// <summary>
        /// -1 makes the HUD show a red "--". UpdateTargetScore replaces it with the score-table
        /// target, or with 0 when no storage or score table exists.
        /// </summary>
        int targetScore = -1;
        Vector2 targetScoreSize;
        float timeLeft;
        float scoreTimer = 0f;
        /// <summary>
        /// Countdown color. It flashes red for one second at each low-time threshold, after which a
        /// timer sets it back to black.
        /// </summary>
        Color timerColor = Color.Black;

        //ROUND SPECIFIC VARS
        public static GameMode mode = GameMode.Rows;
        /// <summary>
        /// Set by CheckForWinner on any pick, right or wrong. It stops the countdown, input and
        /// most avatar motion until SetupGametype's delayed callback clears it.
        /// </summary>
        bool roundComplete = false;
        /// <summary>
        /// Set when timeLeft reaches 0. Update then stops music, records the score when possible
        /// and pushes the lose screen.
        /// </summary>
        bool gameFailed = false;
        /// <summary>
        /// One flag per warning threshold (10, 7, 5, 3, 2 and 1 seconds). A flag is cleared when
        /// its sound plays and re-armed once timeLeft rises above that threshold again, for example
        /// after a time bonus.
        /// </summary>
        bool playLowTimeSound10 = true;
        bool playLowTimeSound7 = true;
        bool playLowTimeSound5 = true;
        bool playLowTimeSound3 = true;
        bool playLowTimeSound2 = true;
        bool playLowTimeSound1 = true;
        /// <summary>
        /// True while the full-screen swirl popup is shown at the start of a round. Rows and DNA
        /// stepping pause during it.
        /// </summary>
        bool showRoundPopup = false;
        /// <summary>
        /// Makes the round-end branch in Update choose and set up the next mode only once per
        /// finished round. SetupGametype's callback clears it.
        /// </summary>
        bool isSettingUpNewGame = false;
        float logoRotation = 0;
        float logoScale = 0;
        Color roundPopupColor = Color.White;
        /// <summary>
        /// Set by CheckForWinner on a wrong pick. It makes Update set up the next round
        /// immediately, without the post-round wait, and turns the next popup red.
        /// </summary>
        bool answeredWrong = false;
        int currentRound = 0;
        /// <summary>
        /// Grows on every fifth round, by 0.5 in trial mode and 0.25 otherwise, clamped to 1..15.
        /// Each mode clamps it further when turning it into movement speed.
        /// </summary>
        float speedModifier = 1f;
        /// <summary>
        /// Per-round speed factor: 1 normally, or 2 or 0.5 with equal odds when the speed-change
        /// modifier is rolled. It multiplies speedModifier in the motion code and alone drives the
        /// HUD speed label.
        /// </summary>
        float speedChange = 1f;
        float extraTimeForRightAnswer = extraTimeForRightAnswerMax;

        /// <summary>
        /// mDifficultyMod counts the difficulty steps taken, and the three percentages are the
        /// per-round chances of each modifier. SetupGametype rolls random.Next(100) &lt;= p, so p =
        /// 10 gives 11 chances in 100.
        /// </summary>
        int mDifficultyMod = 0;
        int mFlashlightPercentage = 0;
        int mRotationPercentage = 0;
        int mSpeedChangePercentage = 0;
        /// <summary>
        /// Modifiers rolled for the current round. SetupGametype clears all three before rerolling,
        /// and UpdateStats counts a result under each one that is active.
        /// </summary>
        bool mIsFlashlightMode = false;
        bool mIsSpeedChangeMode = false;
        bool mIsRotatingMode = false;

        /// <summary>
        /// Persistent statistics. SaveStats writes these 24 values one per line and LoadStats reads
        /// them back in the same order, so adding or reordering a field must change both methods.
        /// </summary>
        int highestScore = 0;
        int gamesPlayed = 0;
        int speedRight = 0;
        int speedTotal = 0;
        int rotationRight = 0;
        int rotationTotal = 0;
        int flashlightRight = 0;
        int flashlightTotal = 0;
        int rowsRight = 0;
        int rowsTotal = 0;
        int pongRight = 0;
        int pongTotal = 0;
        int stampedeRight = 0;
        int stampedeTotal = 0;
        int jailRight = 0;
        int jailTotal = 0;
        int spinnerRight = 0;
        int spinnerTotal = 0;
        int slidersRight = 0;
        int slidersTotal = 0;
        int circleRight = 0;
        int circleTotal = 0;
        int dnaRight = 0;
        int dnaTotal = 0;

        /// <summary>
        /// Correct picks since the last difficulty popup. SetupGametype passes the count to the
        /// popup and then resets it to 0.
        /// </summary>
        int correctAnswersLast5Rounds = 0;
        /// <summary>
        /// Column of the target in Rows and Stampede, derived in Update from the target's exact X.
        /// Draw and CheckForWinner compare selectedColumn against it.
        /// </summary>
        int winnerColumn = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Only sets transition times and resets session counters. Assets, avatars and the first
        /// round layout come from LoadContent.
        /// </summary>
        public GameplayScreen()
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(1.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);

            timeLeft = timeLeftStart;
            score = 0;

            speedModifier = 1f;
            extraTimeForRightAnswer = extraTimeForRightAnswerMax;

            currentRound = 0;
            roundComplete = false;
            gameFailed = false;

            mDifficultyMod = 0;
            mFlashlightPercentage = 0;
            mRotationPercentage = 0;
            mSpeedChangePercentage = 0;
            mIsFlashlightMode = false;
            mIsSpeedChangeMode = false;
            mIsRotatingMode = false;
        }
        #endregion

        #region Load / Unload Content
        /// <summary>
        /// Loads every asset once, builds the 16 avatars, picks the first mode and lays out round
        /// 1. SetupGametype must stay last, because it uses the cursor, the font, the avatar list
        /// and the floating-score template set up above.
        /// </summary>
        public override void LoadContent()
        {
            // Keeps an existing content manager if LoadContent runs again, so assets already
            // loaded are not loaded twice.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            // Starts reading saved statistics. The fields are filled whenever the save device's
            // load callback runs, not necessarily before the code below.
            LoadStats();

            Thread.Sleep(150);

            music = content.Load<Song>("Sounds/Riptide");

            // Music starts only when the game, and not user-chosen media, controls the player.
            // Update retries later if playback is not running.
            if (MediaPlayer.GameHasControl)
            {
                MediaPlayer.Volume = OptionsMenuScreen.musicVolume;
                MediaPlayer.Play(music);
            }

            // Asset names are built from a suffix counter: "Sounds/CorrectAnswer01" through "04",
            // and "Sounds/IncorrectAnswer01" through "03". Adding a sound means growing the array
            // length to match.
            correctSound = new SoundEffect[4];
            for (int i = 0; i < correctSound.Length; i++)
                correctSound[i] = content.Load<SoundEffect>("Sounds/CorrectAnswer0" + (i + 1));

            incorrectSound = new SoundEffect[3];
            for (int i = 0; i < incorrectSound.Length; i++)
                incorrectSound[i] = content.Load<SoundEffect>("Sounds/IncorrectAnswer0" + (i + 1));

            lowTimeSound = content.Load<SoundEffect>("Sounds/LowTime");

            blankTexture = content.Load<Texture2D>("blank");
            swirlTexture = content.Load<Texture2D>("Textures/swirl");
            hudBackground = content.Load<Texture2D>("Textures/gameHUD");

            gameFont = content.Load<SpriteFont>("gamefont");

            titleSafeRect = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            
            textGlyphSpeed.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphSpeed.Color = Color.White;
            textGlyphSpeed.Text = "[LT][RT] Speed modifier: 1x";
            textGlyphSpeed.Position = new Vector2(titleSafeRect.Left, titleSafeRect.Bottom - 20);

            textGlyphMovement.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphMovement.Color = Color.White;
            textGlyphMovement.Text = "Movement: [LTHUMB][DPAD]";
            textGlyphMovement.Position = new Vector2(titleSafeRect.Center.X, titleSafeRect.Bottom - 20);

            cursorModel = content.Load<Model>("Models/groundCursor");
            roadModel = content.Load<Model>("ground");

            backgroundTexture = new Texture2D[8];
            backgroundTexture[0] = content.Load<Texture2D>("Backgrounds/rowsBackground");
            backgroundTexture[1] = content.Load<Texture2D>("Backgrounds/space_back");
            backgroundTexture[2] = content.Load<Texture2D>("Backgrounds/stampedeBackground");
            backgroundTexture[3] = content.Load<Texture2D>("Backgrounds/jail_wall");
            backgroundTexture[4] = content.Load<Texture2D>("Backgrounds/around_back");
            backgroundTexture[5] = content.Load<Texture2D>("Backgrounds/slidersBack");
            backgroundTexture[6] = content.Load<Texture2D>("Backgrounds/DNABackground");
            backgroundTexture[7] = content.Load<Texture2D>("Backgrounds/circleTimeBack");

            // Walls bound a field of roughly x -3..3 by y -1.75..1.75 around the origin, in the Z
            // = 0 plane where Pong avatars move. Update bounces avatars whose bounding sphere
            // intersects a wall.
            pongWalls[0] = new BoundingBox(new Vector3(-3.25f, -1.6f, -1f), new Vector3(-3f, 1.6f, 1f));
            pongWalls[1] = new BoundingBox(new Vector3(3f, -1.6f, -1f), new Vector3(3.25f, 1.6f, 1f));
            pongWalls[2] = new BoundingBox(new Vector3(-2.75f, 1.75f, -1f), new Vector3(2.75f, 2f, 1f));
            pongWalls[3] = new BoundingBox(new Vector3(-2.75f, -1.75f, -1f), new Vector3(2.75f, -2f, 1f));

            cursor = new Cursor();
            // Center of the 1280x720 layout that the rest of the screen assumes, for example the
            // 720-pixel-tall flashlight bars in Draw.
            cursor.position = new Vector2(640f, 360f);
            cursor.LoadContent(content);

            // Chooses which avatar is created as the target, from indices 0..5 only. The shuffle
            // in SetupGametype moves it anyway, and every layout re-finds it through IsUser.
            winnerIndex = random.Next(6);

            // All 16 avatars get their own run-animation player built from the same data.
            // ContentManager caches by asset name, so repeated loads inside the loop return the
            // already-loaded animation.
            for (int i = 0; i < 16; i++)
            {
                Avatar avatar = new Avatar(i == winnerIndex, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));

                animationData = content.Load<CustomAvatarAnimationData>("Animations/run");

                avatar.RunAnimation = new CustomAvatarAnimationPlayer(
                            animationData.Name,
                            animationData.Length,
                            animationData.Keyframes,
                            animationData.ExpressionKeyframes);

                avatars.Add(avatar);
            }

            // Trial mode draws from 0..5 only, so Rows (6) and JailLineup (7) appear only in the
            // full game. The default branch cannot be reached with these ranges.
            int nextMode = random.Next(Guide.IsTrialMode ? 6 : 8);
            switch (nextMode)
            {
                case 0: mode = GameMode.CircleTime; break;
                case 1: mode = GameMode.Pong; break;
                case 2: mode = GameMode.Stampede; break;
                case 3: mode = GameMode.DNA; break;
                case 4: mode = GameMode.AroundTheWorld; break;
                case 5: mode = GameMode.Sliders; break;
                case 6: mode = GameMode.Rows; break;
                case 7: mode = GameMode.JailLineup; break;
                default: mode = GameMode.JailLineup; break;
            }

            // Needs gameFont, because it measures the target score's text width for right
            // alignment on the HUD.
            UpdateTargetScore();

            // LifeSpan 1000 is read by CalculateScore as LifeSpan / 1000, giving a one-second
            // delay before points are added. "ERROR" is only a placeholder, since each copy gets
            // its own text.
            floatingScoreSource.Alive = true;
            floatingScoreSource.Color = Color.Gold;
            floatingScoreSource.LifeSpan = 1000;
            floatingScoreSource.Score = "ERROR";
            floatingScoreSource.SpriteFont = gameFont;
            floatingScoreSource.StartPosition = Vector2.Zero;
            floatingScoreSource.EndPosition = Vector2.Zero;
            floatingScoreSource.SizeTime = 500;

            // 45-degree perspective with a near plane at 0.01 and a far plane at 1000. The view
            // matrix is rebuilt separately each update.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), ScreenManager.GraphicsDevice.Viewport.AspectRatio, CameraZoomSpeed, 1000f);

            // Collecting garbage and resetting elapsed time keep the long load from showing up as
            // one huge frame step in the first Update, which would otherwise drain timeLeft or
            // jump timers.
            GC.Collect();
            ScreenManager.Game.ResetElapsedTime();

            // Lays out the first round. Its round counter increment makes this round 1, which
            // triggers the round-1 trial message and tutorial.
            SetupGametype(mode);
        }

        /// <summary>
        /// Releases everything loaded through this screen's own content manager.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }
        #endregion

        #region Update / HandleInput
        /// <summary>
        /// Runs each frame. It handles the pause fade and music, then game over, the countdown and
        /// warnings, mode-specific stepping, the round-end transition, and finally per-avatar
        /// updates and per-mode wrapping. Nothing past the fade runs while the screen is inactive.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen, so the base transition logic treats the
            // screen as uncovered. The real covered state only drives pauseAlpha below.
            base.Update(gameTime, otherScreenHasFocus, false);
            if (coveredByOtherScreen)
            {
                pauseAlpha = 2f;
            }
            else
            {
                this.pauseAlpha = Math.Max(pauseAlpha - (1f / 32), 0f);
            }

            // Inactive (paused or covered): music pauses and vibration stops. Timers,
            // interpolators and the countdown are not advanced, so their callbacks cannot fire
            // while paused.
            if (!IsActive)
            {
                if (MediaPlayer.GameHasControl && MediaPlayer.State == MediaState.Playing)
                {
                    MediaPlayer.Pause();
                    isMusicPlaying = false;
                }

                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
            }
            else
            {
                // Timers and interpolators advance before the game logic, so a callback that sets
                // a flag such as isRotating takes effect within the same update.
                timers.Update(gameTime);
                interpolators.Update(gameTime);

                // Runs once when the game is neither in trial mode now nor was in the previous
                // update (Engine.wasTrialMode is stored at the end of Update). Setting
                // attemptedFullGameSetup first prevents the message box from being pushed again.
                if (!Engine.attemptedFullGameSetup && !Guide.IsTrialMode && !Engine.wasTrialMode)
                {
                    Engine.attemptedFullGameSetup = true;
                    Engine.settingUpFullGame = true;
                    ScreenManager.AddScreen(new MessageBoxScreen("Enabling highscores...", false, "settingUpFullGame"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                }

                // Music restarts only between picks. A paused track resumes, and otherwise it
                // plays from the start and isMusicPlaying is set.
                if (MediaPlayer.State != MediaState.Playing && MediaPlayer.GameHasControl)
                {
                    if (!isMusicPlaying && !roundComplete)
                    {
                        if (MediaPlayer.State == MediaState.Paused)
                            MediaPlayer.Resume();
                        else
                        {
                            MediaPlayer.Play(music);
                            isMusicPlaying = true;
                        }
                    }
                }
                else
                {
                    // When the player has taken over the media player and playback has stopped,
                    // the flag is cleared so the game restarts its track once it regains control.
                    if (!MediaPlayer.GameHasControl &&
                        MediaPlayer.State == MediaState.Stopped &&
                        isMusicPlaying)
                        isMusicPlaying = false;
                }


                // Time ran out. Music stops, the score is recorded when storage, a score table and
                // a Live-enabled gamer with online privileges are all present, and the lose screen
                // is pushed.
                if (gameFailed)
                {
                    if (MediaPlayer.GameHasControl)
                    {
                        MediaPlayer.Stop();
                        isMusicPlaying = false;
                    }
                    
                    SignedInGamer gamer = Gamer.SignedInGamers[LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)];

                    if (Engine.SaveDevice != null && Engine.mScores != null && gamer != null && gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions)
                    {
                        TopScoreEntry entry = new TopScoreEntry(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag(), score, currentRound);
                        Engine.mScores.addEntry(0, entry, Engine.mSyncManager);
                        Save();

                        // After the new entry is added, the stored best for this gamertag is read
                        // back from the score table rather than computed locally.
                        highestScore = Engine.mScores.currentScoreForGamertag(0, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag());
                        gamesPlayed++;
                        SaveStats();
                    }

                    ScreenManager.AddScreen(new LoseScreen(score, currentRound), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                }

                UpdateCamera(gameTime);

                // Countdown and input-driven stepping run only while no pick is pending.
                if (!roundComplete)
                {
                    // Undoes the halving applied at the end of a round, but only if the volume is
                    // still exactly half the option value.
                    if (MediaPlayer.Volume == OptionsMenuScreen.musicVolume / 2f)
                        MediaPlayer.Volume = OptionsMenuScreen.musicVolume;

                    // Elapsed game time drains the clock. The clock only stops while a pick is
                    // pending, so the popup time at round start also counts down.
                    timeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (timeLeft <= 0)
                        gameFailed = true;


                    // Six identical threshold blocks follow. Each plays the low-time sound once
                    // and flashes the timer red as timeLeft falls past its value. Example: a bonus
                    // taking 4 s to 9 s re-arms the 5 and 7 flags but not the 10 flag, so warnings
                    // repeat at 7 and 5.
                    if (timeLeft <= 10)
                    {
                        if (playLowTimeSound10)
                        {
                            lowTimeSound.Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            playLowTimeSound10 = false;
                            timerColor = Color.Red;
                            // One-shot timer returning the countdown color to black after one
                            // second. Overlapping warnings each create their own timer.
                            timers.Create(1f, false, timer => timerColor = Color.Black);
                        }
                    }
                    else if (timeLeft > 10)
                    {
                        if (!playLowTimeSound10)
                            playLowTimeSound10 = true;
                    }

                    if (timeLeft <= 7)
                    {
                        if (playLowTimeSound7)
                        {
                            lowTimeSound.Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            playLowTimeSound7 = false;
                            timerColor = Color.Red;
                            timers.Create(1f, false, timer => timerColor = Color.Black);
                        }
                    }
                    else if (timeLeft > 7)
                    {
                        if (!playLowTimeSound7)
                            playLowTimeSound7 = true;
                    }

                    if (timeLeft <= 5)
                    {
                        if (playLowTimeSound5)
                        {
                            lowTimeSound.Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            playLowTimeSound5 = false;
                            timerColor = Color.Red;
                            timers.Create(1f, false, timer => timerColor = Color.Black);
                        }
                    }
                    else if (timeLeft > 5)
                    {
                        if (!playLowTimeSound5)
                            playLowTimeSound5 = true;
                    }

                    if (timeLeft <= 3)
                    {
                        if (playLowTimeSound3)
                        {
                            lowTimeSound.Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            playLowTimeSound3 = false;
                            timerColor = Color.Red;
                            timers.Create(1f, false, timer => timerColor = Color.Black);
                        }
                    }
                    else if (timeLeft > 3)
                    {
                        if (!playLowTimeSound3)
                            playLowTimeSound3 = true;
                    }

                    if (timeLeft <= 2)
                    {
                        if (playLowTimeSound2)
                        {
                            lowTimeSound.Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            playLowTimeSound2 = false;
                            timerColor = Color.Red;
                            timers.Create(1f, false, timer => timerColor = Color.Black);
                        }
                    }
                    else if (timeLeft > 2)
                    {
                        if (!playLowTimeSound2)
                            playLowTimeSound2 = true;
                    }

                    if (timeLeft <= 1)
                    {
                        if (playLowTimeSound1)
                        {
                            lowTimeSound.Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            playLowTimeSound1 = false;
                            timerColor = Color.Red;
                            timers.Create(1f, false, timer => timerColor = Color.Black);
                        }
                    }
                    else if (timeLeft > 1)
                    {
                        if (!playLowTimeSound1)
                            playLowTimeSound1 = true;
                    }

                    // The speed bonus only decreases while it is positive, so it stops just at or
                    // below zero. Math.Ceiling then yields 0 for small negatives, and the bonus is
                    // 0.
                    if (scoreTimer > 0f)
                        scoreTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // The 2D cursor moves only in Pong and Sliders, or in a flashlight round of a
                    // grid or lineup mode. Ring and DNA modes never move it.
                    if (mode != GameMode.AroundTheWorld && mode != GameMode.CircleTime && mode != GameMode.DNA)
                    {
                        if (mode == GameMode.Pong || mode == GameMode.Sliders || mIsFlashlightMode)
                            HandleCursorInput(gameTime);
                    }

                    // In Rows and Stampede without flashlight, the target's column is read from
                    // its exact X. The layout writes exactly 1.5, 0.5, -0.5 or -1.5 (1.5 minus the
                    // column number), and any other X leaves winnerColumn unchanged.
                    if (mode == GameMode.Rows || mode == GameMode.Stampede)
                    {
                        if (!mIsFlashlightMode)
                        {
                            if (avatars[winnerIndex].position.X == 1.5f)
                                winnerColumn = 0;
                            else if (avatars[winnerIndex].position.X == 0.5f)
                                winnerColumn = 1;
                            else if (avatars[winnerIndex].position.X == -0.5f)
                                winnerColumn = 2;
                            else if (avatars[winnerIndex].position.X == -1.5f)
                                winnerColumn = 3;
                        }
                    }

                    if (mode == GameMode.Rows && !showRoundPopup)
                    {
                        // Holding either trigger past 0.35 halves the step interval to 1 second
                        // and cuts a longer pending wait down to 1 second at once.
                        if (gamePadState.Triggers.Right >= 0.35f || gamePadState.Triggers.Left >= 0.35f)
                        {
                            rowTimerMax = 1f;
                            if (rowTimer > 1f)
                                rowTimer = 1f;
                        }
                        else
                            rowTimerMax = 2f;

                        // Stepping speed factor, clamped to 1..4. Example: speedModifier 1.5 with
                        // speedChange 0.5 gives 0.75, which clamps to 1, so a slowdown roll never
                        // makes rows slower than the base rate.
                        float raceMod = speedModifier * speedChange;
                        raceMod = MathHelper.Clamp(raceMod, 1f, 4f);

                        // With raceMod 2 and the 2-second interval, a step happens every second of
                        // game time.
                        rowTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds * raceMod;
                        if (rowTimer <= 0)
                        {
                            // A step is skipped if the previous zoom is still running, but the
                            // timer is still reset, so the next attempt waits a full interval.
                            if (!isZoomingIn)
                            {
                                selectedRow++;
                                if (selectedRow > 3)
                                    selectedRow = 0;

                                // Each step pulls all four rows 3 units toward -Z (the spacing
                                // between rows), so the row at the front pick line Z -1.5 moves
                                // out to -4.5 and is recycled by the wrap code below.
                                float MoveZ = 3f;

                                futurePositionRow1 -= MoveZ;
                                futurePositionRow2 -= MoveZ;
                                futurePositionRow3 -= MoveZ;
                                futurePositionRow4 -= MoveZ;

                                // Animates the step over 0.2 seconds through ZoomInterpolation.
                                // The end callback clears isZoomingIn so the next step may start.
                                interpolators.Create(0, 1, .2f,
                                    ZoomInterpolation,
                                    i =>
                                    {
                                        isZoomingIn = false;
                                    });
                            }
                            rowTimer = rowTimerMax;
                        }
                    }
                    else if (mode == GameMode.DNA && !showRoundPopup && !isRotating)
                    {
                        // DNA advances one slot whenever no rotation is running and no popup is
                        // shown, so it steps continuously with no timer. selectedIndex only tracks
                        // the step count here, since DNA picks go by Z.
                        selectedIndex++;
                        selectedIndex %= 16;

                        foreach (Avatar avatar in avatars)
                        {
                            // Snaps each avatar to the previous step's targets before moving the
                            // targets on by 22.5 degrees (360/16) of rotation and 0.5 toward -Z.
                            // Each step therefore starts exactly where the last was meant to end.
                            avatar.rotation = avatar.futureRotation;
                            avatar.futureRotation -= MathHelper.ToRadians(360f / 16);

                            avatar.position.Z = avatar.futurePositionZ;
                            avatar.futurePositionZ -= 0.5f;
                        }

                        // Step duration: speedModifier 1 gives 1/0.55 ≈ 1.82, clamped to 1 second;
                        // speedModifier 2.5 gives about 0.73 s; the 0.35 s floor is reached near
                        // speedModifier 5.2. Holding a trigger then halves it.
                        float time = MathHelper.Clamp(1f / (0.55f * speedModifier), 0.35f, 1f);
                        if (gamePadState.Triggers.Right >= 0.35f || gamePadState.Triggers.Left >= 0.35f)
                            time /= 2f;

                        // Each tick lerps from the current value toward the target by the
                        // interpolator's value, so the motion eases in rather than running
                        // linearly. The callback skips movement once a popup is shown, and
                        // isRotating is held until the end callback.
                        interpolators.Create(0, 1, time,
                            i =>
                            {
                                isRotating = true;
                                if (!showRoundPopup)
                                {
                                    foreach (Avatar avatar in avatars)
                                    {
                                        avatar.rotation = MathHelper.Lerp(avatar.rotation, avatar.futureRotation, i.Value);
                                        avatar.position.Z = MathHelper.Lerp(avatar.position.Z, avatar.futurePositionZ, i.Value);
                                    }
                                }
                            }, i =>
                            {
                                isRotating = false;
                            });
                    }
                }
                else             
                {
                    // At round end the volume is halved once while playing. The check against half
                    // prevents halving again on every update.
                    if (MediaPlayer.GameHasControl && MediaPlayer.State == MediaState.Playing &&
                        MediaPlayer.Volume != OptionsMenuScreen.musicVolume / 2f)
                        MediaPlayer.Volume /= 2f;

                    floatingScores.UpdateAllAnimatedPositions(gameTime);
                    // The round-end branch waits until scoring has finished and then runs once per
                    // round, guarded by isSettingUpNewGame.
                    if (!isAddingScore && !isSettingUpNewGame)
                    {
                        isSettingUpNewGame = true;
                        // On a wrong pick the loss is recorded and the next mode is set up
                        // immediately. On a right pick the win is recorded and setup waits
                        // waitTimeAfterRound (1.5 s) so the celebration can play.
                        if (answeredWrong)
                        {
                            UpdateStats(false);

                            // Same selection as in LoadContent: trial mode limits the draw to the
                            // six modes 0..5.
                            int randomNextGame = random.Next(Guide.IsTrialMode ? 6 : 8);
                            switch (randomNextGame)
                            {
                                case 0: mode = GameMode.CircleTime; break;
                                case 1: mode = GameMode.Pong; break;
                                case 2: mode = GameMode.Stampede; break;
                                case 3: mode = GameMode.DNA; break;
                                case 4: mode = GameMode.AroundTheWorld; break;
                                case 5: mode = GameMode.Sliders; break;
                                case 6: mode = GameMode.Rows; break;
                                case 7: mode = GameMode.JailLineup; break;
                                default: mode = GameMode.CircleTime; break;
                            }

                            SetupGametype(mode);
                        }
                        else
                        {
                            UpdateStats(true);

                            correctAnswersLast5Rounds++;

                            // The mode is chosen inside the timer callback, so mode stays on the
                            // finished round (and Draw keeps its background) until the delay ends.
                            timers.Create(waitTimeAfterRound, false, timer =>
                            {
                                int nextMode = random.Next(Guide.IsTrialMode ? 6 : 8);
                                switch (nextMode)
                                {
                                    case 0: mode = GameMode.CircleTime; break;
                                    case 1: mode = GameMode.Pong; break;
                                    case 2: mode = GameMode.Stampede; break;
                                    case 3: mode = GameMode.DNA; break;
                                    case 4: mode = GameMode.AroundTheWorld; break;
                                    case 5: mode = GameMode.Sliders; break;
                                    case 6: mode = GameMode.Rows; break;
                                    case 7: mode = GameMode.JailLineup; break;
                                    default: mode = GameMode.CircleTime; break;
                                }

                                SetupGametype(mode);
                            });
                        }
                    }
                }

                // Per-avatar animation and movement. After a pick only the target celebrates, and
                // the others freeze, except in JailLineup, where they keep updating once scoring
                // is done.
                foreach (Avatar avatar in avatars)
                {
                    // The target switches to the celebrate animation once, with motion and spin
                    // zeroed, and keeps updating only while no popup is shown.
                    if (roundComplete && avatar.IsUser)
                    {
                        if (!showRoundPopup)
                        {
                            if (!avatar.celebrateAnimation)
                            {
                                avatar.celebrateAnimation = true;
                                avatar.Velocity = Vector3.Zero;
                                avatar.rotation = 0f;
                                avatar.rotationSpeed = 0f;
                                avatar.Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            }

                            avatar.Update(gameTime.ElapsedGameTime);
                        }
                    }
                    else
                    {
                        // After a pick in JailLineup, the non-target avatars resume updating only
                        // after isAddingScore clears. In other modes they stop until the next
                        // round.
                        if (roundComplete && mode == GameMode.JailLineup)
                        {
                            if(!isAddingScore)
                                avatar.Update(gameTime.ElapsedGameTime);
                        }
                        else if (!roundComplete)
                        {
                            // Every mode except Stampede updates with real elapsed time. Stampede
                            // recomputes the forward speed each frame so trigger presses and speed
                            // rolls apply at once.
                            if (mode != GameMode.Stampede)
                                avatar.Update(gameTime.ElapsedGameTime);
                            else
                            {
                                // While a trigger is held, Stampede runs doubled speed and a fixed
                                // 1/30-second step per update instead of elapsed time. At 60
                                // updates per second, that moves avatars twice as far per second
                                // on top of the doubled speed.
                                if (gamePadState.Triggers.Right >= 0.35f || gamePadState.Triggers.Left >= 0.35f)
                                {
                                    // zMod is -3 times the combined speed factor, clamped to
                                    // -7.5..-3. Example: speedModifier 1 with speedChange 0.5
                                    // gives -1.5, which clamps to -3; speedModifier 3 with
                                    // speedChange 2 gives -18, which clamps to -7.5.
                                    float zMod = -3f * (speedModifier * speedChange);
                                    zMod = MathHelper.Clamp(zMod, -7.5f, -3f);
                                    avatar.Velocity = new Vector3(avatar.Velocity.X, avatar.Velocity.Y, zMod * 2f);
                                    avatar.Update(TimeSpan.FromSeconds(1f / 30f));
                                }
                                else
                                {
                                    // Only avatars that are moving get their speed refreshed. An
                                    // avatar with zero velocity stays still.
                                    if (avatar.Velocity != Vector3.Zero)
                                    {
                                        float zMod = -3f * (speedModifier * speedChange);
                                        zMod = MathHelper.Clamp(zMod, -7.5f, -3f);
                                        avatar.Velocity = new Vector3(avatar.Velocity.X, avatar.Velocity.Y, zMod);
                                    }

                                    avatar.Update(gameTime.ElapsedGameTime);
                                }
                            }
                        }
                    }
                }

                // Mode-specific motion and wrapping, applied only while no pick is pending.
                foreach (Avatar avatar in avatars)
                {
                    if (!roundComplete)
                    {
                        if (mode == GameMode.Rows)
                        {
                            // Rotation modifier: avatars spin at one radian per second on top of
                            // whatever Avatar.Update does with rotationSpeed.
                            if (mIsRotatingMode)
                                avatar.rotation += (float)gameTime.ElapsedGameTime.TotalSeconds;

                            // After a step lands a row exactly on Z -4.5, the row jumps to the
                            // back at 7.5 and its target follows. Rows start at -1.5, 1.5, 4.5 and
                            // 7.5, so the check relies on the zoom interpolation ending exactly on
                            // multiples of 3.
                            if (avatar.position.Z == -4.5f)
                            {
                                switch (avatar.Row)
                                {
                                    case 1: futurePositionRow1 = 7.5f; break;
                                    case 2: futurePositionRow2 = 7.5f; break;
                                    case 3: futurePositionRow3 = 7.5f; break;
                                    case 4: futurePositionRow4 = 7.5f; break;
                                }

                                avatar.position = new Vector3(avatar.position.X, avatar.position.Y, 7.5f);
                            }
                        }
                        else
                        {
                            if (mode == GameMode.Pong)
                            {
                                // Pong avatars spin with total game time, so every Pong avatar
                                // shares the same angle in a given frame.
                                avatar.rotation = (float)gameTime.TotalGameTime.TotalSeconds;

                                for (int i = 0; i < 4; i++)
                                {
                                    // A wall hit turns the velocity component inward with
                                    // magnitude (1 + speed) times pongMod, where pongMod is
                                    // clamped to 1..4. Example: speed 0.5 with speedModifier 3 and
                                    // speedChange 2 gives 6, which clamps to 4, so X becomes ±6.
                                    if (pongWalls[i].Contains(avatar.BoundingSphere) == ContainmentType.Intersects)
                                    {
                                        float pongMod = speedModifier * speedChange;
                                        pongMod = MathHelper.Clamp(pongMod, 1f, 4f);

                                        // Walls 0 and 1 set X away from the left or right edge;
                                        // walls 2 and 3 set Y away from the top or bottom edge.
                                        // The other component keeps its value and Z is set to 0.
                                        switch (i)
                                        {
                                            case 0: avatar.Velocity = new Vector3((1f + avatar.speed) * pongMod, avatar.Velocity.Y, 0); break;
                                            case 1: avatar.Velocity = new Vector3((-1f - avatar.speed) * pongMod, avatar.Velocity.Y, 0); break;
                                            case 2: avatar.Velocity = new Vector3(avatar.Velocity.X, (-1f - avatar.speed) * pongMod, 0); break;
                                            case 3: avatar.Velocity = new Vector3(avatar.Velocity.X, (1f + avatar.speed) * pongMod, 0); break;
                                        }
                                    }
                                }
                            }
                            else if (mode == GameMode.Stampede)
                            {
                                // Stampede recycles runners that pass Z -4.5 to 7.5, a 12-unit
                                // loop matching four rows spaced 3 apart.
                                if (avatar.position.Z <= -4.5f)
                                    avatar.position = new Vector3(avatar.position.X, avatar.position.Y, 7.5f);
                            }
                            else if (mode == GameMode.JailLineup)
                            {
                                if (mIsRotatingMode)
                                    avatar.rotation += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            }
                            else if (mode == GameMode.Sliders)
                            {
                                if (mIsRotatingMode)
                                    avatar.rotation += (float)gameTime.ElapsedGameTime.TotalSeconds;

                                // Sliders wrap on an 8-unit track: left movers passing -3.5
                                // reappear at 4.5, and right movers passing 4.5 reappear at -3.5.
                                // This matches eight avatars spaced 1 unit per row.
                                if (avatar.Velocity.X < 0f)
                                {
                                    if (avatar.position.X <= -3.5f)
                                        avatar.position = new Vector3(4.5f, avatar.position.Y, avatar.position.Z);
                                }
                                else
                                {
                                    if (avatar.position.X >= 4.5f)
                                        avatar.position = new Vector3(-3.5f, avatar.position.Y, avatar.position.Z);
                                }
                            }
                            else if (mode == GameMode.DNA)
                            {
                                // A DNA avatar that moves past Z -1.5 jumps to the tail at Z 6.5
                                // with rotation 292.5 degrees, the slot the last avatar (i = 15)
                                // gets in SetupGametype, so the helix loops.
                                if (avatar.position.Z <= -1.5f)
                                {
                                    avatar.position.Z = 6.5f;
                                    avatar.futurePositionZ = 6.5f;
                                    avatar.futureRotation = MathHelper.ToRadians(292.5f);
                                }
                            }
                        }
                    }
                }
            }

            // Stored every update, so the full-game message check above can tell whether trial
            // mode was active in the previous frame.
            Engine.wasTrialMode = Guide.IsTrialMode;
        }
        /// <summary>
        /// Builds the view from a camera on the -Z axis at cameraDistance looking at the origin.
        /// The scene is first rotated about Y by cameraRotation and then about X by cameraArc, both
        /// in degrees.
        /// </summary>
        private void UpdateCamera(GameTime gameTime)
        {
            Matrix translation = Matrix.CreateLookAt(new Vector3(0, 0, -cameraDistance), Vector3.Zero, Vector3.Up);

            viewMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(cameraRotation)) //rotation left/right on the y axis
                * Matrix.CreateRotationX(MathHelper.ToRadians(cameraArc)) //rotation up/down on the x axis
                * translation; //result of position calculations.
        }

        /// <summary>
        /// Pause and disconnect handling, then, only while no pick is pending, A to pick, triggers
        /// to jump three ring slots, and left or right to move the column or step the ring.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            int playerIndex = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
            gamePadState = input.CurrentGamePadStates[playerIndex];
            // A disconnect is detected only when the pad was connected before and is not connected
            // now. It pauses the game the same way the pause button does.
            bool gamePadDisconnected = !gamePadState.IsConnected && input.GamePadWasConnected[playerIndex];

            // Statistics are saved before the pause menu opens.
            if (input.IsPauseGame(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)) || gamePadDisconnected)
            {
                SaveStats();
                ScreenManager.AddScreen(new PauseMenuScreen(score, currentRound), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
            }
            else
            {
                if (!roundComplete)
                {
                    // A picks in every mode. Presses are ignored while scoring is still running,
                    // and the two ring modes also ignore them mid-rotation, so selectedIndex
                    // matches what is shown.
                    if (input.IsNewButtonPress(Buttons.A, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out PlayerIndex p) && !isAddingScore)
                    {
                        if (mode == GameMode.Rows)
                        {
                            CheckForWinner();
                        }
                        else if (mode == GameMode.Pong)
                        {
                            CheckForWinner();
                        }
                        else if (mode == GameMode.Stampede)
                        {
                            CheckForWinner();
                        }
                        else if (mode == GameMode.JailLineup)
                        {
                            CheckForWinner();
                        }
                        else if (mode == GameMode.AroundTheWorld)
                        {
                            if (!isRotating)
                                CheckForWinner();
                        }
                        else if (mode == GameMode.Sliders)
                        {
                            CheckForWinner();
                        }
                        else if (mode == GameMode.CircleTime)
                        {
                            if (!isRotating)
                                CheckForWinner();
                        }
                        else if (mode == GameMode.DNA)
                        {
                            CheckForWinner();
                        }
                    }

                    // In the ring modes, the right trigger advances the selection by 3 slots and
                    // rotates the ring by 3 × 22.5 = 67.5 degrees, both modulo a full turn of 16
                    // slots.
                    if (input.IsNewButtonPress(Buttons.RightTrigger, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out p))
                    {
                        if (mode == GameMode.AroundTheWorld || mode == GameMode.CircleTime)
                        {
                            if (!isRotating)
                            {
                                // Example: slot 14 + 3 = 17, modulo 16 gives 1.
                                selectedIndex += 3;
                                selectedIndex %= 16;

                                foreach (Avatar avatar in avatars)
                                {
                                    avatar.rotation = avatar.futureRotation;
                                    avatar.futureRotation -= MathHelper.ToRadians(67.5f);
                                }

                                interpolators.Create(0, 1, 0.25f, i =>
                                {
                                    isRotating = true;
                                    foreach (Avatar avatar in avatars)
                                    {
                                        avatar.rotation = MathHelper.Lerp(avatar.rotation, avatar.futureRotation, i.Value);
                                    }
                                },
                                    interpolator => isRotating = false);
                            }
                        }
                    }
                    else if (input.IsNewButtonPress(Buttons.LeftTrigger, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out p))
                    {
                        if (mode == GameMode.AroundTheWorld || mode == GameMode.CircleTime)
                        {
                            if (!isRotating)
                            {
                                // Left trigger goes 3 slots back. Example: slot 1 - 3 = -2, plus
                                // 16 gives 14, and the ring turns +67.5 degrees.
                                selectedIndex -= 3;
                                if (selectedIndex < 0)
                                    selectedIndex += 16;

                                foreach (Avatar avatar in avatars)
                                {
                                    avatar.rotation = avatar.futureRotation;
                                    avatar.futureRotation += MathHelper.ToRadians(67.5f);
                                }

                                interpolators.Create(0, 1, 0.25f, i =>
                                {
                                    isRotating = true;
                                    foreach (Avatar avatar in avatars)
                                    {
                                        avatar.rotation = MathHelper.Lerp(avatar.rotation, avatar.futureRotation, i.Value);
                                    }
                                },
                                    interpolator => isRotating = false);
                            }
                        }
                    }

                    // In the grid and lineup modes without flashlight, left moves the column and
                    // returns early. In flashlight rounds the cursor handles movement instead, and
                    // the only code reached is the ring code, which applies only to the ring
                    // modes.
                    if (input.IsNewButtonPress(Buttons.DPadLeft, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out p) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out p))
                    {
                        if (!mIsFlashlightMode)
                        {
                            if (mode == GameMode.Rows || mode == GameMode.Stampede || mode == GameMode.JailLineup)
                            {
                                if (selectedColumn > 0)
                                    selectedColumn--;
                                // The early return keeps the ring code below from running in
                                // column modes.
                                return;
                            }
                        }

                        if (mode == GameMode.AroundTheWorld || mode == GameMode.CircleTime)
                        {
                            if (!isRotating)
                            {
                                // One ring slot back, wrapping 0 to 15, with the ring turning
                                // +22.5 degrees (360/16). Right does the opposite, so a slot step
                                // and a rotation always pair up.
                                selectedIndex--;
                                if (selectedIndex < 0)
                                    selectedIndex = 15;

                                foreach (Avatar avatar in avatars)
                                {
                                    avatar.rotation = avatar.futureRotation;
                                    avatar.futureRotation += MathHelper.ToRadians(360f / 16);
                                }

                                interpolators.Create(0, 1, 0.25f, i =>
                                {
                                    isRotating = true;
                                    foreach (Avatar avatar in avatars)
                                    {
                                        avatar.rotation = MathHelper.Lerp(avatar.rotation, avatar.futureRotation, i.Value);
                                    }
                                },
                                    interpolator => isRotating = false);
                            }
                        }
                    }
                    else if (input.IsNewButtonPress(Buttons.DPadRight, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out p) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out p))
                    {
                        if (!mIsFlashlightMode)
                        {
                            if (mode == GameMode.Rows || mode == GameMode.Stampede || mode == GameMode.JailLineup)
                            {
                                // JailLineup has six slots (0..5); Rows and Stampede have four
                                // columns (0..3).
                                if (mode == GameMode.JailLineup)
                                {
                                    if (selectedColumn < 5)
                                        selectedColumn++;
                                }
                                else
                                {
                                    if (selectedColumn < 3)
                                        selectedColumn++;
                                }
                                return;
                            }
                        }

                        if (mode == GameMode.AroundTheWorld || mode == GameMode.CircleTime)
                        {
                            if (!isRotating)
                            {
                                selectedIndex++;
                                selectedIndex %= 16;

                                foreach (Avatar avatar in avatars)
                                {
                                    avatar.rotation = avatar.futureRotation;
                                    // The same 22.5 degrees as the 360/16 used for the left step,
                                    // written as a literal.
                                    avatar.futureRotation -= MathHelper.ToRadians(22.5f);
                                }

                                interpolators.Create(0, 1, 0.25f, i =>
                                {
                                    isRotating = true;
                                    foreach (Avatar avatar in avatars)
                                    {
                                        avatar.rotation = MathHelper.Lerp(avatar.rotation, avatar.futureRotation, i.Value);
                                    }
                                },
                                    interpolator => isRotating = false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the 2D cursor from the left stick or D-pad at 250 pixels per second, or 500 with a
        /// trigger held, and keeps it inside the viewport's TitleSafeArea. Example: holding right
        /// for 0.5 s at normal speed moves it 125 pixels.
        /// </summary>
        private void HandleCursorInput(GameTime gameTime)
        {
            Vector2 direction;

            // Stick input below 0.35 in length counts as zero, which acts as a dead zone.
            if (gamePadState.ThumbSticks.Left.Length() > 0.35f)
                direction = gamePadState.ThumbSticks.Left;
            else
                direction = Vector2.Zero;

            // Stick Y points up, while screen Y grows downward, so it is flipped.
            direction.Y = direction.Y * -1;

            // D-pad presses override the stick on their axis with a full-strength value.
            if (gamePadState.DPad.Up == ButtonState.Pressed)
                direction.Y = -1;

            if (gamePadState.DPad.Down == ButtonState.Pressed)
                direction.Y = 1;

            if (gamePadState.DPad.Left == ButtonState.Pressed)
                direction.X = -1;

            if (gamePadState.DPad.Right == ButtonState.Pressed)
                direction.X = 1;

            // The trigger threshold here is strictly greater than 0.35, while the other trigger
            // checks use greater-or-equal.
            if (gamePadState.Triggers.Right > 0.35f || gamePadState.Triggers.Left > 0.35f)
                cursor.CursorSpeed = 500;
            else
                cursor.CursorSpeed = 250;

            // Normalizing gives diagonal and partial-stick input the same speed as a full push. A
            // zero vector is skipped, since it cannot be normalized.
            if (direction != Vector2.Zero)
                direction.Normalize();

            cursor.position += direction * cursor.CursorSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;

            Viewport viewport = Engine.GraphicsDevice.Viewport;
            // The clamp uses the TitleSafeArea edges, so the cursor's position can rest exactly on
            // the right and bottom edge values.
            cursor.position.X = MathHelper.Clamp(cursor.position.X, viewport.TitleSafeArea.X, viewport.TitleSafeArea.X + viewport.TitleSafeArea.Width);
            cursor.position.Y = MathHelper.Clamp(cursor.position.Y, viewport.TitleSafeArea.Y, viewport.TitleSafeArea.Y + viewport.TitleSafeArea.Height);
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the mode background, then the 3D ground and cursor ring and the avatars, then the
        /// 2D cursor or flashlight, then the HUD, and finally the transition or pause fade.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // The clear uses a fixed color, but each mode's background sprite then covers the
            // screen.
            ScreenManager.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target,
                                               Color.CornflowerBlue, 0f, 0);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            // Mode-to-background mapping. It must stay in step with the load order of
            // backgroundTexture in LoadContent.
            switch(mode)
            {
                case GameMode.Rows:
                    spriteBatch.Draw(backgroundTexture[0], Vector2.Zero, Color.White);
                    break;
                case GameMode.Pong:
                    spriteBatch.Draw(backgroundTexture[1], Vector2.Zero, Color.White);
                    break;
                case GameMode.Stampede:
                    spriteBatch.Draw(backgroundTexture[2], Vector2.Zero, Color.White);
                    break;
                case GameMode.JailLineup:
                    spriteBatch.Draw(backgroundTexture[3], Vector2.Zero, Color.White);
                    break;
                case GameMode.AroundTheWorld:
                    spriteBatch.Draw(backgroundTexture[4], Vector2.Zero, Color.White);
                    break;
                case GameMode.Sliders:
                    spriteBatch.Draw(backgroundTexture[5], Vector2.Zero, Color.White);
                    break;
                case GameMode.DNA:
                    spriteBatch.Draw(backgroundTexture[6], Vector2.Zero, Color.White);
                    break;
                case GameMode.CircleTime:
                    spriteBatch.Draw(backgroundTexture[7], Vector2.Zero, Color.White);
                    break;
            }

            spriteBatch.End();

            // With the default deferred sort mode, SpriteBatch applies its own device states only
            // when it flushes at End. The model and avatar draws below therefore run with the
            // opaque, depth-tested states set here, while the sprites queued later in this batch
            // are drawn at End.
            spriteBatch.Begin();
            ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
            ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            ScreenManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            if (mode == GameMode.Rows)
            {
                // The road sits just below Y 0 at the Z of the first avatar's world translation,
                // so it moves along with the rows.
                roadModel.Draw(Matrix.CreateTranslation(new Vector3(0,-0.01f,avatars[0].World.Translation.Z)), viewMatrix, projectionMatrix);
            }

            //draw track / cursor
            if (!mIsFlashlightMode)
            {
                if (mode == GameMode.Rows)
                {
                    if (!roundComplete)
                    {
                        // Ground cursor for Rows. It turns green or red depending on whether a
                        // pick now would match the target's column and position.
                        foreach (BasicEffect effect in cursorModel.Meshes[0].Effects)
                        {
                            effect.World = Matrix.CreateScale(1f);

                            effect.View = viewMatrix;
                            effect.Projection = projectionMatrix;

                            // Green means the selected column holds the winner and the winner's Z
                            // is within 0.5 of the pick line at -1.5. This is a tighter test than
                            // the -2.25..-0.75 window that CheckForWinner applies.
                            if (selectedColumn == winnerColumn && Math.Abs(avatars[winnerIndex].position.Z - -1.5f) <= 0.5f)
                                effect.DiffuseColor = Color.Green.ToVector3();
                            else
                                effect.DiffuseColor = Color.Red.ToVector3();

                            Vector3 translate = Vector3.Zero;
                            // Column to world X: column 0 at X 1.5 through column 3 at X -1.5,
                            // matching the Rows and Stampede layout, on the pick line at Z -1.5.
                            switch (selectedColumn)
                            {
                                case 0: translate = new Vector3(1.5f, 0, -1.5f); break;
                                case 1: translate = new Vector3(0.5f, 0, -1.5f); break;
                                case 2: translate = new Vector3(-0.5f, 0, -1.5f); break;
                                case 3: translate = new Vector3(-1.5f, 0, -1.5f); break;
                            }

                            // The ring model spins about its own axis with total game time, is
                            // laid flat by a -90 degree turn about X, and is then moved under the
                            // selected column.
                            effect.World = Matrix.CreateRotationZ((float)gameTime.TotalGameTime.TotalSeconds) * Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateTranslation(translate);
                        }

                        cursorModel.Meshes[0].Draw();
                    }
                }
                else if (mode == GameMode.Stampede)
                {
                    if (!roundComplete)
                    {
                        foreach (BasicEffect effect in cursorModel.Meshes[0].Effects)
                        {
                            effect.World = Matrix.CreateScale(1f);

                            effect.View = viewMatrix;
                            effect.Projection = projectionMatrix;

                            // Stampede uses the same Z window (-2.25..-0.75) that CheckForWinner
                            // applies, so green here means a press now would score.
                            if (selectedColumn == winnerColumn && avatars[winnerIndex].position.Z > -2.25f && avatars[winnerIndex].position.Z < -.75f)
                                effect.DiffuseColor = Color.Green.ToVector3();
                            else
                                effect.DiffuseColor = Color.Red.ToVector3();

                            Vector3 translate = Vector3.Zero;
                            switch (selectedColumn)
                            {
                                case 0: translate = new Vector3(1.5f, 0, -1.5f); break;
                                case 1: translate = new Vector3(0.5f, 0, -1.5f); break;
                                case 2: translate = new Vector3(-0.5f, 0, -1.5f); break;
                                case 3: translate = new Vector3(-1.5f, 0, -1.5f); break;
                            }

                            effect.World = Matrix.CreateRotationZ((float)gameTime.TotalGameTime.TotalSeconds) * Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateTranslation(translate);
                        }

                        cursorModel.Meshes[0].Draw();
                    }
                }
                else if (mode == GameMode.JailLineup)
                {
                    if (!roundComplete)
                    {
                        foreach (BasicEffect effect in cursorModel.Meshes[0].Effects)
                        {
                            effect.World = Matrix.CreateScale(1f);

                            effect.View = viewMatrix;
                            effect.Projection = projectionMatrix;

                            // In the lineup the slot number is the list index, so green means the
                            // cursor sits under the target.
                            if (selectedColumn == winnerIndex)
                                effect.DiffuseColor = Color.Green.ToVector3();
                            else
                                effect.DiffuseColor = Color.Red.ToVector3();

                            Vector3 translate = Vector3.Zero;
                            switch (selectedColumn)
                            {
                                // The ring is placed under each lineup avatar's current X, nudged
                                // 0.05 to the side, at the lineup height of -0.75.
                                case 0: translate = new Vector3(avatars[0].position.X + 0.05f, -0.75f, 0); break;
                                case 1: translate = new Vector3(avatars[1].position.X + 0.05f, -0.75f, 0); break;
                                case 2: translate = new Vector3(avatars[2].position.X + 0.05f, -0.75f, 0); break;
                                case 3: translate = new Vector3(avatars[3].position.X + 0.05f, -0.75f, 0); break;
                                case 4: translate = new Vector3(avatars[4].position.X + 0.05f, -0.75f, 0); break;
                                case 5: translate = new Vector3(avatars[5].position.X + 0.05f, -0.75f, 0); break;
                            }

                            effect.World = Matrix.CreateRotationZ((float)gameTime.TotalGameTime.TotalSeconds) * Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateTranslation(translate);
                        }

                        cursorModel.Meshes[0].Draw();
                    }
                }
            }
            
            //draw avatars
            foreach (Avatar avatar in avatars)
            {
                // Avatars whose renderer is missing or still loading are skipped rather than
                // drawn.
                if(avatar.Renderer != null)
                {
                    if (avatar.Renderer.State == AvatarRendererState.Ready)
                    {
                        avatar.Renderer.World = avatar.World;
                        avatar.Renderer.View = viewMatrix;
                        avatar.Renderer.Projection = projectionMatrix;
                        avatar.Renderer.Draw(avatar.Animation);
                    }
                }
            }

            if (!roundComplete)
            {
                if (mode == GameMode.Pong || mode == GameMode.Sliders || mIsFlashlightMode)
                {
                    // In flashlight rounds, black bars 128 pixels wide cover the far left and the
                    // area right of TitleSafeArea, full height for a 720-pixel screen. The
                    // cursor's own drawing handles the rest.
                    if (cursor.cursorMode == Cursor.CursorMode.Flashlight)
                    {
                        spriteBatch.Draw(blankTexture, new Rectangle(0, 0, 128, 720), Color.Black);
                        spriteBatch.Draw(blankTexture, new Rectangle(titleSafeRect.Right, 0, 128, 720), Color.Black);
                    }
                    cursor.Draw(gameTime, spriteBatch);
                }
            }
            else
            {
                if(roundComplete && mIsFlashlightMode)
                    cursor.Draw(gameTime, spriteBatch);
            }

            spriteBatch.End();

            DrawHUDText(spriteBatch);

            // Fades to black during screen transitions and while pauseAlpha decays. Example: with
            // the transition finished and pauseAlpha 1, alpha is Lerp(0, 1, 0.5) = 0.5.
            if (TransitionPosition > 0 || pauseAlpha > 0)
            {
                float alpha =
                    MathHelper.Lerp(1f - TransitionAlpha, 1f, pauseAlpha / 2f);

                ScreenManager.FadeBackBufferToColor(Color.Black, alpha);
            }
        }

        /// <summary>
        /// Draws the speed and movement hints, the HUD panel, round, score, countdown and target
        /// score, the floating scores after a pick, and the round popup, in its own sprite batch.
        /// </summary>
        public void DrawHUDText(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            // The displayed speed is speedChange only, doubled when a trigger is held in modes
            // where triggers speed things up. speedModifier is not shown. Example: speedChange 2
            // with a trigger held shows 4x, in green.
            float speedText = 1f;
            speedText *= speedChange;

            if (mode != GameMode.AroundTheWorld && mode != GameMode.CircleTime && mode != GameMode.JailLineup)
            {
                if (gamePadState.Triggers.Left >= 0.35f || gamePadState.Triggers.Right >= 0.35f)
                    speedText *= 2f;
            }

            // Rounding to one decimal place lets the exact comparisons below match 0.5, 1, 2 and
            // 4. Any other value keeps the previous color.
            speedText = (float)Math.Round(speedText, 1);

            if (speedText == 0.5f)
                textGlyphSpeed.Color = Color.Red;
            else if (speedText == 1f)
                textGlyphSpeed.Color = Color.Orange;
            else if (speedText == 2f)
                textGlyphSpeed.Color = Color.Yellow;
            else if (speedText == 4f)
                textGlyphSpeed.Color = Color.Green;

            // In the ring modes and JailLineup the triggers do not change speed, so the trigger
            // hint is left out of the label.
            if (mode == GameMode.AroundTheWorld || mode == GameMode.CircleTime || mode == GameMode.JailLineup)
                textGlyphSpeed.Text = String.Format("Speed: {0}x", speedText);
            else
                textGlyphSpeed.Text = String.Format("[LT][RT] Speed modifier: {0}x", speedText);
            textGlyphSpeed.Draw(spriteBatch);

            // Flashlight rounds always use the stick and D-pad hint, since the cursor is what
            // moves.
            if (mIsFlashlightMode)
                textGlyphMovement.Text = "Movement: [LTHUMB][DPAD]";
            else
            {
                if (mode == GameMode.AroundTheWorld || mode == GameMode.CircleTime)
                    textGlyphMovement.Text = "Movement: [LTHUMB][DPAD][LT][RT]";
                else if (mode == GameMode.DNA)
                    textGlyphMovement.Text = "Movement: --";
                else
                    textGlyphMovement.Text = "Movement: [LTHUMB][DPAD]";
            }
            textGlyphMovement.Draw(spriteBatch);

            // The HUD panel is drawn over the hint texts and under the numbers.
            spriteBatch.Draw(hudBackground, Vector2.Zero, Color.White);

            spriteBatch.DrawString(gameFont, String.Format("Round: {0}", currentRound),
                new Vector2(titleSafeRect.X + 10, titleSafeRect.Top), Color.Black, 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
            spriteBatch.DrawInt32(gameFont, score,
                new Vector2(titleSafeRect.X + 10, titleSafeRect.Top + 35), Color.Black);

            // The countdown shows whole seconds rounded up (4.2 shows as 5) and is centered by
            // measuring that same string.
            Vector2 timerSize = gameFont.MeasureString(((int)Math.Ceiling(timeLeft)).ToString());
            spriteBatch.DrawInt32(gameFont, (int)Math.Ceiling(timeLeft),
                new Vector2(titleSafeRect.Center.X - timerSize.X / 2, titleSafeRect.Top - 20), timerColor);

            spriteBatch.DrawString(gameFont, "Target Score",
                new Vector2(titleSafeRect.Right - 200, titleSafeRect.Top), Color.Black, 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
            // Right-aligned using the width measured in UpdateTargetScore when the target was set.
            if (targetScore != -1)
                spriteBatch.DrawInt32(gameFont, targetScore,
                    new Vector2(titleSafeRect.Right - targetScoreSize.X - 10, titleSafeRect.Top + 35), Color.Black);
            else
                spriteBatch.DrawString(gameFont, "--",
                    new Vector2(titleSafeRect.Right - gameFont.MeasureString("--").X, titleSafeRect.Top + 35), Color.Red);

            // Floating "+N" texts appear only after a pick. Update advances them only in that
            // state too.
            if (roundComplete)
                floatingScores.DrawAll(spriteBatch);

            // The round popup tints the whole viewport and draws the swirl centered, spinning and
            // growing toward scale 0.75. Its color fades to transparent when the popup ends.
            if (showRoundPopup)
            {
                spriteBatch.Draw(blankTexture, ScreenManager.GraphicsDevice.Viewport.Bounds, roundPopupColor);
                spriteBatch.Draw(swirlTexture, new Vector2(titleSafeRect.Center.X, titleSafeRect.Center.Y), null, roundPopupColor,
                    -logoRotation, new Vector2(swirlTexture.Width / 2, swirlTexture.Height / 2), logoScale, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }

        #endregion

        #region Miscellaneous
        /// <summary>
        /// Prepares the next round: popup, selection reset, round count, difficulty and modifier
        /// rolls, shuffle and the per-mode layout. A delayed callback then clears the round flags,
        /// which is the only place they are cleared in normal play.
        /// </summary>
        private void SetupGametype(GameMode mode)
        {
            // With no time left, only the round flags are cleared and no new round is built, so
            // currentRound stays at the last round played. Update's gameFailed path then ends the
            // game.
            if (timeLeft <= 0)
            {
                showRoundPopup = false;
                roundComplete = false;
                isSettingUpNewGame = false;
                answeredWrong = false;

                return;
            }

            // A red popup marks a round entered after a wrong answer.
            roundPopupColor = answeredWrong ? Color.Red : Color.White;

            showRoundPopup = true;

            logoRotation = 0;
            logoScale = 0;

            // Over half a second, the swirl spins toward a full turn and grows toward 0.75, each
            // tick lerping from its current value.
            interpolators.Create(0, 1, .5f, i =>
                {
                    logoRotation = MathHelper.Lerp(logoRotation, MathHelper.TwoPi, i.Value);
                    logoScale = MathHelper.Lerp(logoScale, 0.75f, i.Value);
                }, null);

            selectedColumn = 0;
            selectedRow = 0;
            selectedIndex = 0;

            // JailLineup parks the cursor higher on the screen than the other modes, at the
            // lineup's height.
            if (mode == GameMode.JailLineup)
                cursor.position = new Vector2(640f, 250f);
            else
                cursor.position = new Vector2(640f, 360f);

            // All modifiers are cleared before the rolls below, so each round starts unmodified
            // unless a roll hits.
            mIsFlashlightMode = mIsSpeedChangeMode = mIsRotatingMode = false;
            currentRound++;

            // Trial mode stops at round 25. After a message box and a 0.25 s delay, the game
            // returns to the main menu unless the player chose to buy, in which case the box is
            // shown again. Nothing happens if trial mode has ended by then.
            if (currentRound >= 25 && Guide.IsTrialMode)
            {
                string trialMode = "You've come to the end of the trial!\n" +
                                "If you unlock the full game you'll\n" +
                                "get access to 2 additional game\n" +
                                "modes. You'll also be able to\n" +
                                "access the highscores table so you\n" +
                                "can compete with friends and the World!";

                ScreenManager.AddScreen(new MessageBoxScreen(trialMode, true, "inGameBuy"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));

                timers.Create(0.25f, false, timer =>
                    {
                        if (Guide.IsTrialMode)
                        {
                            if (!Engine.wantsToBuyGame)
                            {
                                LoadingScreen.Load(ScreenManager, true, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
                                BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.MainMenu;
                            }
                            else
                                ScreenManager.AddScreen(new MessageBoxScreen(trialMode, true, "inGameBuy"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        }
                    });
            }

            // speedChange resets to 1 every round. It only differs when the speed-change roll
            // below hits.
            speedChange = 1f;
            // Every fifth round raises difficulty. In the full game: round 10 gives rotation 15%;
            // round 15 gives rotation 30% and speed change 10%; round 20 gives rotation 45%, speed
            // change 20% and flashlight 5%. Trial mode starts earlier and climbs faster.
            if (currentRound % numRoundsToIncreaseSpeedMod == 0)
            {
                mDifficultyMod++;
                // Trial schedule: rotation +20 and speed change +10 from the first step,
                // flashlight +10 from the second, each capped at 100.
                if (Guide.IsTrialMode)
                {
                    if (mDifficultyMod >= 1)
                    {
                        mRotationPercentage += 20;
                        mRotationPercentage = (int)MathHelper.Clamp(mRotationPercentage, 0f, 100f);

                        mSpeedChangePercentage += 10;
                        mSpeedChangePercentage = (int)MathHelper.Clamp(mSpeedChangePercentage, 0f, 100f);
                    }
                    if (mDifficultyMod >= 2)
                    {
                        mFlashlightPercentage += 10;
                        mFlashlightPercentage = (int)MathHelper.Clamp(mFlashlightPercentage, 0f, 100f);
                    }
                }
                else
                {
                    if (mDifficultyMod >= 2)
                    {
                        mRotationPercentage += 15;
                        mRotationPercentage = (int)MathHelper.Clamp(mRotationPercentage, 0f, 100f);
                    }
                    if (mDifficultyMod >= 3)
                    {
                        mSpeedChangePercentage += 10;
                        mSpeedChangePercentage = (int)MathHelper.Clamp(mSpeedChangePercentage, 0f, 100f);
                    }
                    if (mDifficultyMod >= 4)
                    {
                        mFlashlightPercentage += 5;
                        mFlashlightPercentage = (int)MathHelper.Clamp(mFlashlightPercentage, 0f, 100f);
                    }
                }

                // The popup receives the new levels and the number of correct answers since the
                // previous popup.
                ScreenManager.AddScreen(new DifficultyPopupScreen(mDifficultyMod, mFlashlightPercentage, mRotationPercentage, mSpeedChangePercentage, correctAnswersLast5Rounds), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));

                correctAnswersLast5Rounds = 0;
            }

            // Each roll succeeds when random.Next(100) is at most the percentage, so 5% gives 6
            // chances in 100. A zero percentage never rolls. A flashlight hit switches the cursor
            // to flashlight mode.
            if (mFlashlightPercentage > 0 && random.Next(100) <= mFlashlightPercentage)
            {
                mIsFlashlightMode = true;
                cursor.cursorMode = Cursor.CursorMode.Flashlight;
                cursor.Reset();
            }
            if (mSpeedChangePercentage > 0 && random.Next(100) <= mSpeedChangePercentage)
            {
                mIsSpeedChangeMode = true;
                // Equal odds of double or half speed for this round.
                speedChange = random.Next(2) == 0 ? 2f : 0.5f;
            }
            if (mRotationPercentage > 0 && random.Next(100) <= mRotationPercentage)
            {
                mIsRotatingMode = true;
            }

            // Same five-round step as the difficulty increase. Example, full game: speedModifier
            // is 1 + 4 × 0.25 = 2 at round 20, and the cap of 15 is reached only after many
            // rounds.
            if (currentRound % numRoundsToIncreaseSpeedMod == 0)
            {
                if (Guide.IsTrialMode)
                    speedModifier += 0.5f;
                else
                    speedModifier += 0.25f;

                speedModifier = MathHelper.Clamp(speedModifier, 1f, 15f);
            }
            // Shrinks the time reward by a second every tenth round, with a floor of 2: 5 s
            // becomes 4 at round 10, 3 at round 20, and 2 from round 30 on.
            if (currentRound % numRoundsToDecreaseTimeMod == 0)
                extraTimeForRightAnswer = Math.Max(extraTimeForRightAnswer -= 1f, 2f);

            // Every avatar is reset before the layout: stopped, centered, unrotated and no longer
            // celebrating. Pong uses sphere collision and all other modes use box collision.
            foreach (Avatar avatar in avatars)
            {
                avatar.Velocity = Vector3.Zero;
                avatar.position = new Vector3(0, -0.5f, 0);
                avatar.rotation = 0f;
                avatar.celebrateAnimation = false;
                // In rotation rounds each avatar gets its own spin speed, uniform in -4..4 with a
                // random sign.
                if (mIsRotatingMode)
                    avatar.rotationSpeed = random.Next(2) == 0 ? -((float)random.NextDouble() * 4) : ((float)random.NextDouble() * 4);
                avatar.collisionMode = (mode == GameMode.Pong) ? Avatar.CollisionMode.Sphere : Avatar.CollisionMode.Box;
            }

            // Both branches shuffle with Fisher-Yates: each slot swaps with a random slot at or
            // after it.
            if (mode == GameMode.JailLineup)
            {
                for (int i = 0; i < avatars.Count; i++)
                {
                    int index = random.Next(i, avatars.Count);
                    Avatar temp = avatars[i];
                    avatars[i] = avatars[index];
                    avatars[index] = temp;

                    // JailLineup shows only slots 0..5, so a target landing past slot 5 is swapped
                    // into a random visible slot. Later swaps only use indices at or after the
                    // current i (above 5), so the target is never moved out again.
                    if (avatars[i].IsUser)
                    {
                        if (i > 5)
                        {
                            int extraIndex = random.Next(6);
                            Avatar temp2 = avatars[i];
                            avatars[i] = avatars[extraIndex];
                            avatars[extraIndex] = temp2;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < avatars.Count; i++)
                {
                    int index = random.Next(i, avatars.Count);
                    Avatar temp = avatars[i];
                    avatars[i] = avatars[index];
                    avatars[index] = temp;
                }
            }

            // Rows: a 4×4 grid with camera tilted down 28.34 degrees, starting with the 2-second
            // step timer.
            if (mode == GameMode.Rows)
            {
                cameraArc = -28.34f;
                cameraRotation = 0;
                cameraDistance = 5.26f;
                rowTimer = 2f;
                rowTimerMax = 2f;

                int width = 4, height = 4;
                float padding = 1f;
                // startX is 1.5, so columns sit at X 1.5, 0.5, -0.5 and -1.5, and rows at Z -1.5,
                // 1.5, 4.5 and 7.5 (3 units apart). Example: list index 6 is x = 2, y = 1, giving
                // X -0.5, Z 1.5, Row 2.
                float startX = ((width - 1) / 2f) * padding;

                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        Vector3 pos = new Vector3(
                            startX - (x * padding),
                            0f,
                            -startX + ((y * padding * 3)));

                        avatars[x + (y * width)].position = pos;
                        avatars[x + (y * width)].World = Matrix.CreateTranslation(pos);
                        avatars[x+(y*width)].Animation = avatars[x+(y*width)].IdleAnimation;

                        avatars[x + (y * width)].Index = x + (y * width);

                        // Row is 1-based; ZoomInterpolation and the wrap code in Update use it to
                        // pick the row's target.
                        avatars[x + (y * width)].Row = (y + 1);
                        avatars[x + (y * width)].loopAnimation = true;

                        if (avatars[x + (y * width)].IsUser)
                            winnerIndex = x + (y * width);
                    }
                }

                // Row targets start at each row's current Z, read from its first avatar (indices
                // 0, 4, 8, 12).
                futurePositionRow1 = avatars[0].World.Translation.Z;
                futurePositionRow2 = avatars[4].World.Translation.Z;
                futurePositionRow3 = avatars[8].World.Translation.Z;
                futurePositionRow4 = avatars[12].World.Translation.Z;
            }
            else
            {
                if (mode == GameMode.Pong)
                {
                    // Without flashlight, Pong uses the plain pointer cursor, reset for the new
                    // round.
                    if (!mIsFlashlightMode)
                    {
                        cursor.cursorMode = Cursor.CursorMode.Cursor;
                        cursor.Reset();
                    }

                    cameraArc = 0f;
                    cameraRotation = 0;
                    cameraDistance = 5.2f;

                    // Positions are random within ranges read from the wall boxes through
                    // extension methods. The target is then pushed 0.25 toward -Z after its world
                    // matrix is set.
                    for (int i = 0; i < 16; i++)
                    {
                        Vector3 pos = new Vector3(
                            random.NextFloat(pongWalls[2].Right(), pongWalls[3].Left()),
                            random.NextFloat(pongWalls[0].Bottom(), pongWalls[1].Top()),
                            0f);

                        avatars[i].position = pos;
                        avatars[i].World = Matrix.CreateTranslation(pos);
                        if (avatars[i].IsUser)
                            avatars[i].position.Z -= .25f;
                        avatars[i].Animation = avatars[i].IdleAnimation;

                        // One random value sets both the avatar's speed bonus and its
                        // rotationSpeed.
                        float randomSpeed = (float)random.NextDouble();

                        avatars[i].speed = randomSpeed;
                        avatars[i].rotationSpeed = randomSpeed;
                        float raceMod = speedModifier;
                        raceMod = MathHelper.Clamp(raceMod, 1f, 5f);
                        // The starting X speed is (1 + speed) times speedModifier (clamped 1..5)
                        // times speedChange, with a random sign, and Y is ±1. Example: speed 0.4,
                        // speedModifier 2 and speedChange 0.5 give X ±1.4. The first wall bounce
                        // recomputes speed with the 1..4 clamp.
                        avatars[i].Velocity = new Vector3(random.Next(2) == 0 ? (-1f - avatars[i].speed) * (raceMod * speedChange) : (1f + avatars[i].speed) * (raceMod * speedChange), random.Next(2) == 0 ? -1 : 1, 0);
                        avatars[i].loopAnimation = true;

                        if (avatars[i].IsUser)
                            winnerIndex = i;
                    }
                }
                else if (mode == GameMode.Stampede)
                {
                    cameraArc = -30f;
                    cameraRotation = 0;
                    cameraDistance = 5.3f;

                    // Stampede uses the same 4×4 grid as Rows, with each avatar nudged by a random
                    // Z offset of ±0.5 or ±0.75. Example: x 0, y 0 with offset -0.75 starts at Z
                    // -2.25, already inside the pick window.
                    int width = 4, height = 4;
                    float padding = 1f;
                    float startX = ((width - 1) / 2f) * padding;

                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            int offsetIndex = random.Next(4);
                            float offset = 0f;
                            switch (offsetIndex)
                            {
                                case 0: offset = -.75f; break;
                                case 1: offset = -0.5f; break;
                                case 2: offset = 0.5f; break;
                                case 3: offset = 0.75f; break;
                                default: break;
                            }

                            Vector3 pos = new Vector3(
                            startX - (x * padding),
                            0f,
                            -startX + offset + ((y * padding * 3)));

                            avatars[x + (y * width)].position = pos;
                            avatars[x + (y * width)].World = Matrix.CreateTranslation(pos);
                            // Runners start with the run animation and a -Z speed of 3 times
                            // speedModifier times speedChange. Update clamps it to -7.5..-3 from
                            // the first frame on.
                            avatars[x + (y * width)].Animation = avatars[x + (y * width)].RunAnimation;
                            avatars[x + (y * width)].Velocity = new Vector3(0, 0, -3f * (speedModifier * speedChange));

                            avatars[x + (y * width)].Index = x + (y * width);
                            avatars[x + (y * width)].loopAnimation = true;

                            if (avatars[x + (y * width)].IsUser)
                                winnerIndex = x + (y * width);
                        }
                    }
                }
                else if (mode == GameMode.JailLineup)
                {
                    // Avatars 6..15 are parked far away at (10, 10, 10), leaving a lineup of six.
                    for (int i = 6; i < 16; i++)
                        avatars[i].position = new Vector3(10f);

                    cameraArc = -17.2f;
                    cameraRotation = 0;
                    cameraDistance = 4.83f;

                    spotlightPosition = new Vector2(640f, 300f);

                    // Six avatars 0.75 apart: startX is 1.875, giving X 1.875, 1.125, 0.375,
                    // -0.375, -1.125 and -1.875 at height -0.75.
                    int width = 6;
                    float padding = 0.75f;
                    float startX = ((width - 1) / 2f) * padding;

                    for (int x = 0; x < width; x++)
                    {
                        Vector3 pos = new Vector3(
                            startX - (x * padding),
                            -0.75f,
                            0f);
                        avatars[x].position = pos;
                        avatars[x].World = Matrix.CreateRotationY(0) *
                            Matrix.CreateTranslation(pos);

                        avatars[x].Animation = avatars[x].IdleAnimation;
                        avatars[x].loopAnimation = true;

                        if (avatars[x].IsUser)
                        {
                            winnerIndex = x;
                        }
                    }
                }
                else if (mode == GameMode.AroundTheWorld)
                {
                    cameraArc = 0;
                    cameraRotation = 0;
                    cameraDistance = 2.78f;

                    // AroundTheWorld places the 16 avatars 22.5 degrees apart around the Z axis.
                    // Each sits at (0, -1.75, 0) and is then pushed one unit along its own rotated
                    // up vector, fanning them out.
                    for (int i = 0; i < 16; i++)
                    {
                        float rotationOffset = i * 22.5f;
                        float radians = MathHelper.ToRadians(rotationOffset);
                        Vector3 position = new Vector3(
                            0,
                            -1.75f,
                            0);

                        avatars[i].position = position;

                        avatars[i].World = Matrix.CreateRotationZ(radians) *
                            Matrix.CreateTranslation(position);
                        // World.Up is read after the rotation, so each avatar moves outward along
                        // its own angle.
                        avatars[i].World *= Matrix.CreateTranslation(avatars[i].World.Up);

                        avatars[i].rotation = radians;
                        avatars[i].futureRotation = radians;

                        avatars[i].Animation = avatars[i].IdleAnimation;
                        avatars[i].Index = i;
                        avatars[i].loopAnimation = true;

                        if (avatars[i].IsUser)
                        {
                            winnerIndex = i;
                        }
                    }
                }
                else if (mode == GameMode.Sliders)
                {
                    if (!mIsFlashlightMode)
                    {
                        cursor.cursorMode = Cursor.CursorMode.Cursor;
                        cursor.Reset();
                    }

                    cameraArc = 0f;
                    cameraRotation = 0;
                    cameraDistance = 5.03f;

                    int index = 0;
                    float raceMod = speedModifier;
                    raceMod = MathHelper.Clamp(raceMod, 1f, 7.5f);
                    for (int i = 0; i < 8; i++)
                    {
                        for(int j = 0; j < 2; j++)
                        {
                            Vector3 pos = new Vector3(
                                4.5f - i,
                                0.25f - (j*1.75f),
                                0f);
                            avatars[index].position = pos;
                            avatars[index].World = Matrix.CreateRotationY(0) *
                                Matrix.CreateTranslation(pos);
                            avatars[index].Velocity = new Vector3(
                                    index % 2 == 0 ? 1 * (raceMod * speedChange) : -1 * (raceMod * speedChange), 0f, 0f);

                            avatars[index].Animation = avatars[index].IdleAnimation;
                            avatars[index].Index = index;
                            avatars[index].loopAnimation = true;

                            if (avatars[index].IsUser)
                                winnerIndex = index;

                            index++;
                        }
                    }
                }
                else if (mode == GameMode.CircleTime)
                {
                    cameraArc = 0;
                    cameraRotation = 0;
                    cameraDistance = 2.78f;

                    // CircleTime matches AroundTheWorld but turns about the Y axis and pushes each
                    // avatar along its rotated forward vector, giving a flat ring around the
                    // camera's axis.
                    for (int i = 0; i < 16; i++)
                    {
                        float rotationOffset = i * 22.5f;
                        float radians = MathHelper.ToRadians(rotationOffset);
                        Vector3 position = new Vector3(
                            0,
                            -1.75f,
                            0);

                        avatars[i].position = position;

                        avatars[i].World = Matrix.CreateRotationY(radians) *
                            Matrix.CreateTranslation(position);
                        avatars[i].World *= Matrix.CreateTranslation(avatars[i].World.Forward);

                        avatars[i].rotation = radians;
                        avatars[i].futureRotation = radians;

                        avatars[i].Animation = avatars[i].IdleAnimation;
                        avatars[i].Index = i;
                        avatars[i].loopAnimation = true;

                        if (avatars[i].IsUser)
                        {
                            winnerIndex = i;
                        }
                    }
                }
                else if (mode == GameMode.DNA)
                {
                    cameraArc = 0;
                    cameraRotation = 0;
                    cameraDistance = 2.78f;

                    for (int i = 0; i < 16; i++)
                    {
                        // The DNA helix starts at -45 degrees and steps 22.5 degrees per avatar,
                        // while Z runs from -1 to 6.5 in steps of 0.5. Example: i = 2 gives 0
                        // degrees at Z 0, inside the pick window of |Z| < 0.25.
                        float rotationOffset = i * 22.5f - 45f;
                        float radians = MathHelper.ToRadians(rotationOffset);
                        Vector3 position = new Vector3(
                            0,
                            -1.75f,
                            i / 2f - 1);

                        avatars[i].position = position;

                        avatars[i].World = Matrix.CreateRotationZ(radians) *
                            Matrix.CreateTranslation(position);
                        avatars[i].World *= Matrix.CreateTranslation(avatars[i].World.Up);

                        avatars[i].rotation = radians;
                        avatars[i].futureRotation = radians;

                        // futurePositionZ seeds the DNA step targets in Update, so each step moves
                        // every avatar 0.5 toward -Z from here.
                        avatars[i].futurePositionZ = position.Z;

                        avatars[i].Animation = avatars[i].IdleAnimation;
                        avatars[i].Index = i;
                        avatars[i].loopAnimation = true;

                        if (avatars[i].IsUser)
                        {
                            winnerIndex = i;
                        }
                    }
                }
            }

            // After one second the popup fades out over 0.25 s. Only then are the round flags
            // cleared and the speed bonus started, so popup time does not eat into the bonus.
            timers.Create(1f, false, timer =>
                {
                    interpolators.Create(0f, 1f, 0.25f, i =>
                        {
                            roundPopupColor = Color.Lerp(roundPopupColor, Color.Transparent, i.Value);
                        }, interpolator =>
                        {
                            // Round 1 in trial mode also shows the trial-rules message box.
                            if (Guide.IsTrialMode && currentRound == 1)
                            {
                                string text = "Welcome to trial mode! We've changed the\n" +
                                "gameplay a bit to give you the most\n" +
                                "awesomest experience ever. Here's a\n" +
                                "rundown of the trial mode restrictions:\n" +
                                "-Max round: 25 and 2 game modes locked.\n" +
                                "-Difficulty is increased.\n" +
                                "-No highscores support.";

                                ScreenManager.AddScreen(new MessageBoxScreen(text, true, "trialMode"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                            }

                            // The tutorial screen opens on round 1 when enabled in options.
                            if (currentRound == 1 && OptionsMenuScreen.showTutorial)
                                ScreenManager.AddScreen(new TutorialScreen(1), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));

                            showRoundPopup = false;
                            roundComplete = false;
                            isSettingUpNewGame = false;
                            answeredWrong = false;

                            // The speed-bonus window starts here, at the moment the round becomes
                            // playable.
                            scoreTimer = scoreTimerMax;
                        });
                });
        }

        /// <summary>
        /// Writes the score table through a binary writer into the high-score file when the save
        /// device is ready. Any exception is swallowed and the game continues.
        /// </summary>
        private void Save()
        {
            try
            {
                if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady)
                    Engine.SaveDevice.Save(Engine.containerName, Engine.storage_highscores, stream =>
                    {
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            Engine.mScores.save(writer);
                        }
                    });
            }
            catch { }
        }

        //Update Target Score
        private void UpdateTargetScore()
        {
            // Falls back to 0 when storage or the score table is missing, so the HUD shows 0
            // rather than "--".
            if (Engine.SaveDevice != null && Engine.mScores != null)
                targetScore = Engine.mScores.targetScoreForGamertag(0,
                    LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag());
            else
                targetScore = 0;

            targetScoreSize = gameFont.MeasureString(targetScore.ToString());
        }

        /// <summary>
        /// Tick callback for a Rows step. Each avatar's Z is lerped from its current value toward
        /// its row's target by the interpolator's value, and isZoomingIn stays set until the end
        /// callback clears it.
        /// </summary>
        void ZoomInterpolation(Interpolator i)
        {
            isZoomingIn = true;

            foreach (Avatar avatar in avatars)
            {
                float nextFuturePos = avatar.position.Z;
                switch (avatar.Row)
                {
                    case 1:
                        nextFuturePos = MathHelper.Lerp(nextFuturePos, futurePositionRow1, i.Value);
                        break;
                    case 2:
                        nextFuturePos = MathHelper.Lerp(nextFuturePos, futurePositionRow2, i.Value);
                        break;
                    case 3:
                        nextFuturePos = MathHelper.Lerp(nextFuturePos, futurePositionRow3, i.Value);
                        break;
                    case 4:
                        nextFuturePos = MathHelper.Lerp(nextFuturePos, futurePositionRow4, i.Value);
                        break;
                }

                avatar.position = new Vector3(avatar.position.X, avatar.position.Y, nextFuturePos);
            }
        }

        //Gameplay Methods
        public void CheckForWinner()
        {
            // A pick always ends the round, right or wrong, before any test. Each branch below
            // either calls CalculateScore or sets answeredWrong, plays a random wrong-answer
            // sound, vibrates the pad fully for 0.25 s and removes 5 seconds.
            roundComplete = true;

            // The ray is built from the 2D cursor, so it only matters for flashlight rounds, Pong
            // and Sliders, where the cursor is what the player aims.
            Ray cursorRay = cursor.CalculateCursorRay(projectionMatrix, viewMatrix);
            switch (mode)
            {
                case GameMode.Rows:
                    if (mIsFlashlightMode)
                    {
                        // In flashlight rounds the cursor ray must hit the target's bounding box
                        // at a positive distance. Rows and Stampede ignore the column selection
                        // then.
                        float? distance = cursorRay.Intersects(avatars[winnerIndex].BoundingBox);
                        if (distance != null && distance > 0)
                        {
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            avatars[winnerIndex].Velocity = Vector3.Zero;

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer =>
                            {
                                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
                            });

                            // The penalty is the constant 5 seconds, not the current reward. It
                            // can push timeLeft to or below zero, which ends the game on the next
                            // update once the round is set up.
                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                    }
                    else
                    {
                        // A column pick scores only while the target is within 0.75 of the pick
                        // line at Z -1.5, strictly between -2.25 and -0.75.
                        if (selectedColumn == winnerColumn &&
                            avatars[winnerIndex].position.Z > -2.25f &&
                            avatars[winnerIndex].position.Z < -.75f)
                        {
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer =>
                            {
                                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
                            });

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                    }
                    break;
                case GameMode.Pong:
                    {
                        float? distance = cursorRay.Intersects(avatars[winnerIndex].BoundingSphere);
                        if (distance != null && distance > 0)
                        {
                            // The hit target is pulled to Z -0.5 and stopped, then plays the
                            // celebrate animation.
                            avatars[winnerIndex].position = new Vector3(avatars[winnerIndex].position.X, avatars[winnerIndex].position.Y, -0.5f);
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            avatars[winnerIndex].Velocity = Vector3.Zero;

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer =>
                            {
                                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
                            });

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                    }
                    break;
                case GameMode.Stampede:
                    if (mIsFlashlightMode)
                    {
                        float? distance = cursorRay.Intersects(avatars[winnerIndex].BoundingBox);
                        if (distance != null && distance > 0)
                        {
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            avatars[winnerIndex].Velocity = Vector3.Zero;

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer =>
                            {
                                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
                            });

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                    }
                    else
                    {
                        if (selectedColumn == winnerColumn &&
                            avatars[winnerIndex].position.Z > -2.25f &&
                            avatars[winnerIndex].position.Z < -.75f)
                        {
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            avatars[winnerIndex].Velocity = Vector3.Zero;

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer =>
                            {
                                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
                            });

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                    }
                    break;
                case GameMode.JailLineup:
                    if (mIsFlashlightMode)
                    {
                        float? distance = cursorRay.Intersects(avatars[winnerIndex].BoundingBox);
                        if (distance != null && distance > 0)

                        {
                            // As in Pong, the hit lineup target is pulled to Z -0.5 before
                            // celebrating.
                            avatars[winnerIndex].position = new Vector3(avatars[winnerIndex].position.X, avatars[winnerIndex].position.Y, -0.5f);

                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            avatars[winnerIndex].Velocity = Vector3.Zero;

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer =>
                            {
                                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
                            });

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                    }
                    else
                    {
                        // The lineup slot equals the list index, so a match means the cursor is on
                        // the target.
                        if (selectedColumn == winnerIndex)
                        {
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer =>
                            {
                                GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f);
                            });

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                    }
                    break;
                case GameMode.AroundTheWorld:
                case GameMode.CircleTime:
                    // Both ring modes score when the slot brought to the front is the target's
                    // list index. Since selectedIndex starts at 0 and each move pairs a slot step
                    // with a turn, the index counts slots.
                    if (selectedIndex == winnerIndex)
                    {
                        avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);

                        CalculateScore();
                    }
                    else
                    {
                        answeredWrong = true;

                        int randomIncorrectSound = random.Next(incorrectSound.Length);
                        incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                        GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                        timers.Create(0.25f, false, timer => GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f));

                        timeLeft -= extraTimeForRightAnswerMax;
                    }
                    break;
                case GameMode.Sliders:
                    {
                        // Sliders is always a cursor-ray pick against the target's bounding box,
                        // with or without flashlight.
                        float? distance = cursorRay.Intersects(avatars[winnerIndex].BoundingBox);
                        if (distance != null && distance > 0)
                        {
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            avatars[winnerIndex].Velocity = Vector3.Zero;

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;
                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer => GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f));

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                        break;
                    }
                case GameMode.DNA:
                    {
                        // DNA scores when the target passes within 0.25 of Z 0. Each step moves
                        // 0.5, so every avatar lands in that window for one step per pass.
                        if (avatars[winnerIndex].position.Z > -0.25f && avatars[winnerIndex].position.Z < 0.25f)
                        {
                            avatars[winnerIndex].Animation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                            avatars[winnerIndex].Velocity = Vector3.Zero;
                            // Copying the current Z and rotation into the targets makes any
                            // running step interpolation leave the target where it was picked.
                            avatars[winnerIndex].futurePositionZ = avatars[winnerIndex].position.Z;
                            avatars[winnerIndex].futureRotation = avatars[winnerIndex].rotation;

                            CalculateScore();
                        }
                        else
                        {
                            answeredWrong = true;

                            int randomIncorrectSound = random.Next(incorrectSound.Length);
                            incorrectSound[randomIncorrectSound].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);
                            GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 1f, 1f);
                            timers.Create(0.25f, false, timer => GamePad.SetVibration(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), 0f, 0f));

                            timeLeft -= extraTimeForRightAnswerMax;
                        }
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Plays a random right-answer sound. After a short delay it animates the score up by 400
        /// plus the speed bonus and the timer up by the current reward, and shows both as floating
        /// texts. isAddingScore is held for the whole sequence.
        /// </summary>
        private void CalculateScore()
        {
            int randomCorrectSoundIndex = random.Next(correctSound.Length);
            correctSound[randomCorrectSoundIndex].Play(OptionsMenuScreen.sfxVolume, 0f, 0f);

            isAddingScore = true;
            // The delay is LifeSpan / 1000, which is one second with the 1000 set in LoadContent.
            timers.Create(floatingScoreSource.LifeSpan / 1000, false, timer =>
            {
                // Example: scoreTimer 2.3 rounds up to 3, so the round earns 400 + 60 = 460. A
                // bonus window already at or below zero earns the flat 400.
                futureScore = score + 400 + ((int)Math.Ceiling(scoreTimer) * 20);
                // score moves toward futureScore over half a second, truncated to an integer on
                // each tick.
                interpolators.Create(0f, 1f, 0.5f, i => score = (int)MathHelper.Lerp(score, futureScore, i.Value), null);

                AddFloatingScore(new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X,
                    ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Top), "+" + (futureScore - score).ToString());

                // The new time is the current time rounded up plus the reward. Example: 6.3 s with
                // a 5 s reward gives 12.
                float timeLeftNext = (int)Math.Ceiling(timeLeft) + extraTimeForRightAnswer;
                AddFloatingTime(new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X - 75,
                    ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Top - 50), "+" + extraTimeForRightAnswer);
                // The time interpolation truncates timeLeft to whole seconds on each tick. Its end
                // callback releases isAddingScore, which lets Update move on to the next round.
                interpolators.Create(0f, 1f, 0.5f, i => timeLeft = (int)MathHelper.Lerp(timeLeft, timeLeftNext, i.Value), interpolator =>
                {
                    isAddingScore = false;
                });
            });
        }

        /// <summary>
        /// The score text starts at the top center of TitleSafeArea and slides 600 pixels left.
        /// </summary>
        private void AddFloatingScore(Vector2 position, string text)
        {
            Extensions.SpriteFontFloatScore newScore = new Extensions.SpriteFontFloatScore(floatingScoreSource);
            newScore.Score = text;
            newScore.StartPosition = position;
            newScore.EndPosition = position + new Vector2(-600, 0);
            newScore.SizeTime = 500;

            floatingScores.Add(newScore);
        }

        /// <summary>
        /// The time text starts beside the countdown and drifts 25 pixels down.
        /// </summary>
        private void AddFloatingTime(Vector2 position, string text)
        {
            Extensions.SpriteFontFloatScore newScore = new Extensions.SpriteFontFloatScore(floatingScoreSource);
            newScore.Score = text;
            newScore.StartPosition = position;
            newScore.EndPosition = position + new Vector2(0, 25);
            newScore.SizeTime = 500;

            floatingScores.Add(newScore);
        }

        /// <summary>
        /// Writes the 24 statistics as decimal text, one per line, in a fixed order that LoadStats
        /// expects. It only runs when the save device is ready, and any exception is swallowed.
        /// </summary>
        private void SaveStats()
        {
            try
            {
                if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady)
                {
                    Engine.SaveDevice.SaveAsync(Engine.containerName, Engine.storage_stats,
            stream =>
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(highestScore);
                    writer.WriteLine(gamesPlayed);
                    writer.WriteLine(speedRight);
                    writer.WriteLine(speedTotal);
                    writer.WriteLine(rotationRight);
                    writer.WriteLine(rotationTotal);
                    writer.WriteLine(flashlightRight);
                    writer.WriteLine(flashlightTotal);
                    writer.WriteLine(rowsRight);
                    writer.WriteLine(rowsTotal);
                    writer.WriteLine(pongRight);
                    writer.WriteLine(pongTotal);
                    writer.WriteLine(stampedeRight);
                    writer.WriteLine(stampedeTotal);
                    writer.WriteLine(jailRight);
                    writer.WriteLine(jailTotal);
                    writer.WriteLine(spinnerRight);
                    writer.WriteLine(spinnerTotal);
                    writer.WriteLine(slidersRight);
                    writer.WriteLine(slidersTotal);
                    writer.WriteLine(circleRight);
                    writer.WriteLine(circleTotal);
                    writer.WriteLine(dnaRight);
                    writer.WriteLine(dnaTotal);
                }
            });
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the 24 lines back in the same order as SaveStats and parses each as an integer. It
        /// only runs when the save device is ready, and the fields change when the load callback
        /// runs.
        /// </summary>
        private void LoadStats()
        {
            try
            {
                if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady)
                {
                    Engine.SaveDevice.LoadAsync(Engine.containerName, Engine.storage_stats,
                        delegate(Stream stream)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                highestScore = Int32.Parse(reader.ReadLine());
                                gamesPlayed = Int32.Parse(reader.ReadLine());
                                speedRight = Int32.Parse(reader.ReadLine());
                                speedTotal = Int32.Parse(reader.ReadLine());
                                rotationRight = Int32.Parse(reader.ReadLine());
                                rotationTotal = Int32.Parse(reader.ReadLine());
                                flashlightRight = Int32.Parse(reader.ReadLine());
                                flashlightTotal = Int32.Parse(reader.ReadLine());
                                rowsRight = Int32.Parse(reader.ReadLine());
                                rowsTotal = Int32.Parse(reader.ReadLine());
                                pongRight = Int32.Parse(reader.ReadLine());
                                pongTotal = Int32.Parse(reader.ReadLine());
                                stampedeRight = Int32.Parse(reader.ReadLine());
                                stampedeTotal = Int32.Parse(reader.ReadLine());
                                jailRight = Int32.Parse(reader.ReadLine());
                                jailTotal = Int32.Parse(reader.ReadLine());
                                spinnerRight = Int32.Parse(reader.ReadLine());
                                spinnerTotal = Int32.Parse(reader.ReadLine());
                                slidersRight = Int32.Parse(reader.ReadLine());
                                slidersTotal = Int32.Parse(reader.ReadLine());
                                circleRight = Int32.Parse(reader.ReadLine());
                                circleTotal = Int32.Parse(reader.ReadLine());
                                dnaRight = Int32.Parse(reader.ReadLine());
                                dnaTotal = Int32.Parse(reader.ReadLine());
                            }
                        });
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds one to the current mode's total, and to its right count on a win. Each active
        /// modifier is counted the same way, so one round can update up to four pairs.
        /// </summary>
        private void UpdateStats(bool roundWon)
        {
            switch (mode)
            {
                case GameMode.Rows:
                    if (roundWon)
                        rowsRight++;
                    rowsTotal++;
                    break;
                case GameMode.Pong:
                    if (roundWon)
                        pongRight++;
                    pongTotal++;
                    break;
                case GameMode.Stampede:
                    if (roundWon)
                        stampedeRight++;
                    stampedeTotal++;
                    break;
                case GameMode.JailLineup:
                    if (roundWon)
                        jailRight++;
                    jailTotal++;
                    break;
                // AroundTheWorld results are stored in the spinner counters.
                case GameMode.AroundTheWorld:
                    if (roundWon)
                        spinnerRight++;
                    spinnerTotal++;
                    break;
                case GameMode.Sliders:
                    if (roundWon)
                        slidersRight++;
                    slidersTotal++;
                    break;
                case GameMode.CircleTime:
                    if (roundWon)
                        circleRight++;
                    circleTotal++;
                    break;
                case GameMode.DNA:
                    if (roundWon)
                        dnaRight++;
                    dnaTotal++;
                    break;
            }

            if (mIsFlashlightMode)
            {
                if (roundWon)
                    flashlightRight++;
                flashlightTotal++;
            }
            if (mIsRotatingMode)
            {
                if (roundWon)
                    rotationRight++;
                rotationTotal++;
            }
            if (mIsSpeedChangeMode)
            {
                if (roundWon)
                    speedRight++;
                speedTotal++;
            }
        }
        #endregion
    }
}
