/*
 * Shows a popup message over the current screens and turns A, B or X presses into events and
 * follow-up actions, all chosen by a screen tag string. The constructor stores the tag.
 * LoadContent appends answer lines to the message and builds the button glyphs and a TextHelper.
 * HandleInput raises Accepted or Cancelled and then, depending on the tag, exits, loads other
 * screens or opens Guide dialogs. Update handles the "settingUpFullGame" tag, and Draw centers the
 * text each frame and places the glyphs on the rows of the appended answer lines. Because
 * LoadContent, HandleInput, Update and Draw all compare the same tag strings, a new tag needs
 * matching cases in each of them.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Extensions;
using SpynDoctor;
#endregion

namespace AvatarFind
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Padding in pixels added to each side of the measured text to size the popup background.
        /// For example, text measuring 200x60 gives a 264x92 rectangle.
        /// </summary>
        const int hPad = 32;
        const int vPad = 16;

        /// <summary>
        /// Stretched over the padded background rectangle in Draw.
        /// </summary>
        Texture2D gradientTexture;
        /// <summary>
        /// LoadContent appends the answer lines to this, so the size Draw measures includes them.
        /// </summary>
        string message;
        bool includeUsageText;
        /// <summary>
        /// The tag that selects the answer text, the input actions and the glyph rows. The
        /// one-argument constructor passes "", which gets the default text and layout.
        /// </summary>
        string screenThatWereFrom;
        /// <summary>
        /// Built in LoadContent from the completed message; Draw moves it to the centered position
        /// every frame.
        /// </summary>
        TextHelper text;
        #endregion

        #region Events

        /// <summary>
        /// Accepted is raised on menu select and Cancelled on menu cancel, in both cases before any
        /// tag-specific action. Neither is raised for the X button.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion
        /// <summary>
        /// Button prompt glyphs. The positions LoadContent gives them are replaced in Draw.
        /// </summary>
        TextGlyphs textGlyphA = new TextGlyphs();
        TextGlyphs textGlyphB = new TextGlyphs();
        TextGlyphs textGlyphX = new TextGlyphs();
        /// <summary>
        /// Advanced in Update; it holds the delayed exit for the "settingUpFullGame" tag.
        /// </summary>
        Utility.TimerCollection timers = new Utility.TimerCollection();
        #region Initialization


        /// <summary>
        /// Constructor uses same defaults as GameScreen.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, true, "")
        { }


        /// <summary>
        /// Alternate form lets the caller specify whether to include the standard
        /// "A=ok, B=cancel" usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message, bool includeUsageText, string screen)
        {
            screenThatWereFrom = screen;
            this.includeUsageText = includeUsageText;
            this.message = message;
            IsPopup = true;
            // TransitionAlpha, which Draw uses to fade the backdrop and the popup, moves over
            // these 0.2 second transitions.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.2);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }
        #endregion

        #region LoadContent
        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent MessageBoxScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            gradientTexture = content.Load<Texture2D>("Textures/popup");
            // Build up the message box text.
            if (includeUsageText)
            {
                // Default answer lines, used for "" and for any tag not listed below. Each "\n"
                // starts a new row, and Draw puts the glyphs on those rows. With a one-line
                // message and the "" tag, row 0 is the message, row 1 "Quit" and row 2 "Stay",
                // which matches the rows 1 and 2 used in Draw. Changing the number of lines here
                // needs matching offsets there.
                String nextStr = "\n    - Quit\n    - Stay";
                if (screenThatWereFrom == "options")
                {
                    nextStr = "\n    - Continue\n    - Stay here";
                }
                else if (screenThatWereFrom == "purchasedFromMenu")
                {
                    nextStr = "\n    - OK";
                }
                else if (screenThatWereFrom == "exit")
                {
                    nextStr = "\n    - Leave (I'll rate the game too!)\n    - Stay";
                }
                else if (screenThatWereFrom == "start")
                {
                    nextStr = "\n    - Sign in\n    - Don't sign in - No saving/highscores";
                }
                else if (screenThatWereFrom == "startAvatar")
                {
                    nextStr = "\n    - You're right, I'm sorry...";
                }
                else if (screenThatWereFrom == "premadeAvatar")
                {
                    // "premadeAvatar" gets answer lines, but Draw shows no button glyphs for it.
                    nextStr = "\n    - Sign in\n    - Don't sign in - No saving/highscores";
                }
                else if (screenThatWereFrom == "buy")
                {
                    nextStr = "\n    - Count me IN!\n    - Not yet...";
                }
                else if (screenThatWereFrom == "cantBuy")
                {
                    nextStr = "\n    - Sign in\n    - Cancel";
                }
                else if (screenThatWereFrom == "trialMode")
                {
                    nextStr = "\n    - I just want to buy the game and play.\n    - Let me try it out first.";
                }
                else if (screenThatWereFrom == "inGameBuy")
                {
                    nextStr = "\n    - I want to continue!\n    - Bring me back to the menu.";
                }
                else if (screenThatWereFrom == "inGameBuyNoProfile")
                {
                    nextStr = "\n    - Main Menu";
                }
                
                // Only appended when includeUsageText is true. Otherwise the message is shown as
                // given and no glyphs are drawn.
                message += nextStr;
            }
            // Each glyph is loaded once and given a default row. X shares B's default row, and
            // Draw overrides all of these.
            textGlyphA.LoadContent(content, this.ScreenManager.GraphicsDevice);
            textGlyphA.Color = Color.Black;
            textGlyphA.Text = "[A]";
            textGlyphA.Position = new Vector2(0, ScreenManager.Font.LineSpacing * 2);
            textGlyphA.ButtonScale = 0.75f;

            textGlyphB.LoadContent(content, this.ScreenManager.GraphicsDevice);
            textGlyphB.Color = Color.Black;
            textGlyphB.Text = "[B]";
            textGlyphB.Position = new Vector2(0, ScreenManager.Font.LineSpacing * 3);
            textGlyphB.ButtonScale = 0.75f;

            textGlyphX.LoadContent(content, this.ScreenManager.GraphicsDevice);
            textGlyphX.Color = Color.Black;
            textGlyphX.Text = "[X]";
            textGlyphX.Position = new Vector2(0, ScreenManager.Font.LineSpacing * 3);
            textGlyphX.ButtonScale = 0.75f;

            // Created after the answer lines are appended, so the drawn text and the measured text
            // match. Its position stays zero until Draw runs.
            text =new TextHelper(this.ScreenManager.Font, message, Vector2.Zero, 1, Color.Black);
        }
        #endregion

        #region HandleInput


        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input. We pass that through to our Accepted and
            // Cancelled events, so they can tell which player triggered them.
            if (input.IsMenuSelect(null, out playerIndex))
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                // After Accepted is raised, the tag decides what follows. For "options" and
                // "purchasedFromMenu", the background switches to the start animation. A callback
                // passed to the sync manager's stop then clears the save device, the profile flags
                // and the premade avatar flag and loads the press-start screens. This branch does
                // not call ExitScreen itself.
                if (screenThatWereFrom == "options" || screenThatWereFrom == "purchasedFromMenu")
                {
                    BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.Start;
                    BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[(int)BackgroundScreen.BackgroundAnimations.PressStart]);
                    Engine.mSyncManager.stop(delegate()
                    {
                        Engine.SaveDevice = null;
                        Engine.NoProfile = false;
                        Avatar.isPremadeAvatar = false;
                        LoadingScreen.Load(ScreenManager, true, null, new BackgroundScreen(), new PressStartScreen());
                    }
                    , false);

                }
                else if (screenThatWereFrom == "start")
                {
                    // Opens the sign-in guide only when no Guide is already showing. The popup
                    // exits either way.
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowSignIn(1, true);
                    }
                    ExitScreen();
                }
                else if (screenThatWereFrom == "inGameBuyNoProfile")
                {
                    // Goes back to the main menu through the loading screen without calling
                    // ExitScreen here.
                    LoadingScreen.Load(ScreenManager, true, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), new BackgroundScreen(), new MainMenuScreen());
                }
                else if (screenThatWereFrom != "buy"
                && screenThatWereFrom != "cantBuy"
                && screenThatWereFrom != "trialMode" 
                && screenThatWereFrom != "inGameBuy"
                && screenThatWereFrom != "settingUpFullGame")
                {
                    // Every other tag closes on A. "buy", "cantBuy", "trialMode", "inGameBuy" and
                    // "settingUpFullGame" stay open on A: the purchase tags act on X instead, and
                    // "settingUpFullGame" is closed by Update.
                    ExitScreen();
                }

            }
            else if (input.IsMenuCancel(null, out playerIndex))
            {
                // Raise the cancelled event, then exit the message box.
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                // Declining sign-in continues without a profile: highscores are turned off and the
                // main menu is added on top.
                if (screenThatWereFrom == "start")
                {
                    Engine.NoProfile = true;
                    Engine.highscoresEnabled = false;
                    ScreenManager.AddScreen(new MainMenuScreen(), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                }
                else if (screenThatWereFrom == "inGameBuy")
                {
                    // Backing out of an in-game purchase returns to the main menu.
                    LoadingScreen.Load(ScreenManager, true, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), new BackgroundScreen(), new MainMenuScreen());
                }
                // "settingUpFullGame" and "purchasedFromMenu" stay open on B, so for them B only
                // raises Cancelled. All other tags, including "start" and "inGameBuy" after the
                // steps above, close.
                if (screenThatWereFrom != "settingUpFullGame"
                && screenThatWereFrom != "purchasedFromMenu")
                {
                    ExitScreen();
                }
            }
            else if (input.IsNewButtonPress(Buttons.X,LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One),out playerIndex))
            {
                // X is read only from the player at logical index One, while A and B accept any
                // player.
                if (screenThatWereFrom == "buy")
                {
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowMarketplace(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                    }
                    // Exits even when a Guide was already visible and the marketplace was not
                    // opened.
                    ExitScreen();
                }
                else if (screenThatWereFrom == "cantBuy")
                {
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowSignIn(1, true);
                    }
                    ExitScreen();
                }
                else if (screenThatWereFrom == "trialMode" || screenThatWereFrom == "inGameBuy")
                {
                    // If a Guide is showing, X does nothing and the popup stays open.
                    if (!Guide.IsVisible)
                    {
                        // A player who can buy is sent to the marketplace. Otherwise a replacement
                        // popup is queued, tagged "inGameBuyNoProfile" or "start", and this one
                        // exits in every case.
                        if (LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).CanBuyGame())
                        {
                            Guide.ShowMarketplace(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        }
                        else if (screenThatWereFrom == "inGameBuy")
                        {
                            ScreenManager.AddScreen(new MessageBoxScreen("You don't have permission\nto purchase the game.", true, "inGameBuyNoProfile"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        }
                        else
                        {
                            ScreenManager.AddScreen(new MessageBoxScreen("You can't buy this game, would you\nlike to sign in to a valid profile?", true, "start"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        }
                        ExitScreen();
                    }
                }
            }
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Advances the timers so that the delayed exit created below can fire.
            timers.Update(gameTime);

            // Runs only while the engine flag is set. Both branches clear the flag, so the setup
            // is attempted once per time the flag is set. If the flag is already false, this popup
            // ignores A and B and stays open.
            if (screenThatWereFrom == "settingUpFullGame" && Engine.settingUpFullGame)
            {
                SignedInGamer gamer = SignedInGamer.SignedInGamers[LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)];
                // Full setup needs a save device, an existing scores container and a player who is
                // online-enabled and not a guest. Otherwise the popup closes at once.
                if (Engine.SaveDevice != null && Engine.mScores != null && gamer.PlayerIndex.OnlineEnabledAndNotGuest())
                {
                    Engine.settingUpFullGame = false;
                    // The exit is deferred through a timer created with 2, so the popup stays up
                    // while the sync starts.
                    timers.Create(2, false, timer =>
                    {
                        ExitScreen();
                    }
                    );
                    // Replaces the scores container with a new one before handing it to the sync
                    // manager, then turns highscores on.
                    Engine.mScores = new SpynDoctor.TopScoreListContainer(1, 1000);
                    Engine.mSyncManager.start(gamer, Engine.mScores);
                    Engine.highscoresEnabled = true;
                }
                else
                {
                    Engine.settingUpFullGame = false;
                    ExitScreen();
                }

            }
        }
        #endregion
        #region Draw

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            // Darkens whatever is beneath the popup with two thirds of the transition alpha.
            ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 2 / 3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            // Centers the text. For example, a 1280x720 viewport and 400x120 text give (440, 300),
            // and with the padding the background becomes (408, 284, 464, 152).
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                                    (int)textPosition.Y - vPad,
                                                  (int)textSize.X + hPad + hPad,
                                                  (int)textSize.Y + vPad + vPad);
            text.FontPosition = textPosition;
            // Puts the glyphs on the rows where LoadContent's answer lines fall, one LineSpacing
            // per row below the top of the text. Tags not matched here, such as "options", "start"
            // and "inGameBuyNoProfile", use rows 2 and 3.
            if (screenThatWereFrom == "" || screenThatWereFrom == "exit")
            {
                textGlyphA.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing);
                textGlyphB.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 2);
            }
            else if (screenThatWereFrom == "startAvatar" || screenThatWereFrom == "purchasedFromMenu")
            {
                textGlyphA.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing);
            }
            else if (screenThatWereFrom == "buy")
            {
                textGlyphX.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 4);
                textGlyphB.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 5);
            }
            else if (screenThatWereFrom == "cantBuy")
            {
                textGlyphX.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 2);
                textGlyphB.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 3);
            }
            else if (screenThatWereFrom == "trialMode")
            {
                textGlyphX.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 7);
                textGlyphB.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 8);
            }
            else if (screenThatWereFrom == "inGameBuy")
            {
                textGlyphX.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 6);
                textGlyphB.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 7);
            }
            else
            {
                textGlyphA.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 2);
                textGlyphB.Position = new Vector2(textPosition.X, textPosition.Y + ScreenManager.Font.LineSpacing * 3);
            }
            // Multiplying the color by TransitionAlpha scales every component, alpha included, so
            // the background fades in and out with the transition.
            Color fadeColor = Color.White * TransitionAlpha;
            spriteBatch.Begin();

            spriteBatch.Draw(gradientTexture, backgroundRectangle, fadeColor);

            // The purchase tags show X and B. The other tags show A, plus B except for the
            // single-answer tags "startAvatar", "inGameBuyNoProfile" and "purchasedFromMenu".
            if (screenThatWereFrom != "premadeAvatar" && includeUsageText)
            {
                if (screenThatWereFrom == "buy" || screenThatWereFrom == "cantBuy" || screenThatWereFrom == "trialMode" || screenThatWereFrom == "inGameBuy")
                {
                    textGlyphX.Draw(spriteBatch);
                    textGlyphB.Draw(spriteBatch);
                }
                else
                {
                    textGlyphA.Draw(spriteBatch);
                    if (screenThatWereFrom != "startAvatar" && screenThatWereFrom != "inGameBuyNoProfile" && screenThatWereFrom != "purchasedFromMenu")
                    {
                        textGlyphB.Draw(spriteBatch);
                    }
                }
            }
            // Drawn last, so the text sits on top of the background and the glyphs.
            text.Draw(spriteBatch);
            spriteBatch.End();
        }
        #endregion
    }
}
