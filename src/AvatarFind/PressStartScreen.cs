/*
 * Shows the title prompt and waits for a controller to press A, then builds that player's avatar,
 * asks for a storage device and hands off to the main menu. HandleInput records which pad pressed
 * A as logical gamer one, may rebuild the shared background avatar for that pad, and then calls
 * PromptForSaveDevice. The save-device events schedule MoveToMenu on one-shot timers, which only
 * advance inside Update, so the switch to the menu happens on a later update. MoveToMenu loads or
 * creates the high-score list and may start online sync before exiting this screen. Meanwhile
 * Update runs a repeating fade of the X prompt and Draw pulses the start text.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using EasyStorage;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using SpynDoctor;
using Extensions;
using Utility;

namespace AvatarFind
{
    /// <summary>
    /// The first screen the user sees. Waits for a player to press A,
    /// then goes to the main menu screen.
    /// </summary>
    class PressStartScreen : GameScreen
    {
        ContentManager content;
        IAsyncSaveDevice saveDevice;
        /// <summary>
        /// Stays true after a successful press, so further A presses do nothing until MoveToMenu or
        /// a branch that needs another press clears it.
        /// </summary>
        bool hasPressedA; //Did this player press 'A'?

        public static int TimesLoaded = 0;

        /// <summary>
        /// fadeOut starts true so the first Update begins fading the X prompt out. Interpolator and
        /// timer callbacks set these flags, and Update clears each one as soon as it starts the
        /// matching fade, so each phase is started once.
        /// </summary>
        bool fadeIn;

        bool fadeOut = true;

        /// <summary>
        /// Colour the X prompt is drawn in; it moves between white and transparent during the fade
        /// cycle.
        /// </summary>
        Color fadeColor = Color.White;

        TimerCollection timers = new TimerCollection();
        InterpolatorCollection interpolators = new InterpolatorCollection();
        TextGlyphs textGlyphX = new TextGlyphs();

        /// <summary>
        /// Constructor.
        /// </summary>
        public PressStartScreen()
        {
            // The static event holds this screen until UnloadContent removes the handler when the
            // screen goes.
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
        }

        /// <summary>
        /// Rebuilds the shared background avatar for whichever pad just signed in, in menu mode
        /// with the blended animation played once rather than looped; HandleInput repeats the same
        /// steps.
        /// </summary>
        private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            Avatar.isMenu = true;
            BackgroundScreen.avatar = new Avatar(true, e.Gamer.PlayerIndex);
            BackgroundScreen.avatar.World = Matrix.Identity;
            BackgroundScreen.avatar.Animation = BackgroundScreen.blendedAnimation;
            BackgroundScreen.avatar.loopAnimation = false;
        }

        #region Content loading methods

        public override void LoadContent()
        {
            // Created only once, so a second LoadContent reuses the same manager.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            textGlyphX.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphX.Color = Color.White;
            textGlyphX.Text = "[X] Not your avatar?";
            // Placed at x 700 and 50 pixels above the bottom of the title-safe area, so it stays
            // inside the region that screens may not crop.
            textGlyphX.Position = new Vector2(700, ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 50);
            textGlyphX.ButtonScale = .75f;
        }

        public override void UnloadContent()
        {
            // Without this, sign-ins after the screen leaves would still rebuild the background
            // avatar.
            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            content.Unload();
        }

        #endregion

        #region Pressing Start & then moving to the menu

        /// <summary>
        /// Creates the shared save device and registers it as a game component so the framework
        /// updates it. It then wires the device's events so that a chosen device, or a declined
        /// reselect prompt, leads to MoveToMenu.
        /// </summary>
        void PromptForSaveDevice()
        {
            //The language should never change from invariant.
            EasyStorageSettings.SetSupportedLanguages(Language.English);

            //Create our save device and add it to the game's Components
            //so it can manage itself.
            SharedSaveDevice device = new SharedSaveDevice();
            ScreenManager.Game.Components.Add(device);
            saveDevice = device;

            //Make sure we can load our data ASAP
            device.DeviceSelectorCanceled += delegate(object s, SaveDeviceEventArgs e)
            {
                e.Response = SaveDeviceEventResponse.Force;
            };
            // This disconnect handler and the one further down both run: this one sets the
            // response and the later one clears Engine.SaveDevice.
            device.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e)
            {
                e.Response = SaveDeviceEventResponse.Force;
            };

            //Prompt for a device
            device.PromptForDevice();
            device.DeviceSelected += delegate(object s, EventArgs e)
            {
                // The sender is the device that raised the event; it is stored globally for
                // MoveToMenu and later screens.
                Engine.SaveDevice = (SaveDevice)s;

                //Pause so it doesn't skip the screen
                Thread.Sleep(150);

                //Start the game when the device appears
                timers.Create(0.1f, false, timer =>
                {
                    // Runs 0.1 seconds later from timers.Update inside this screen's Update, not
                    // inside the storage callback.
                    MoveToMenu();
                });
            };

            device.DeviceReselectPromptClosed += delegate(object s, SaveDevicePromptEventArgs e)
            {
                // If the player declines to pick a device again, the game still goes to the menu.
                // Engine.SaveDevice may then be null, and MoveToMenu checks for that before each
                // use.
                if (!e.ShowDeviceSelector)
                {
                    timers.Create(0.1f, false, timer =>
                    {
                        MoveToMenu();
                    });
                }
            };

            device.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e)
            {
                Engine.SaveDevice = null;
            };
        }

        /// <summary>
        /// Finds the profile bound to logical gamer one. The lookup gives null when that pad has no
        /// signed-in profile, so both blocks below check gamer first.
        /// </summary>
        void MoveToMenu()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)];

            //Load highscores
            if (gamer != null && !gamer.IsGuest)
            {
                // Any exception from the storage calls is swallowed. Engine.mScores is then left
                // as it was, and the screen still moves on to the menu.
                try
                {
                    //If the save exists, load it, otherwise create a new one
                    if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady && Engine.SaveDevice.FileExists(Engine.containerName, Engine.storage_highscores))
                    {
                        // Reads the saved list through a BinaryReader; the using block disposes
                        // the reader, and with it the stream, once the list is built.
                        Engine.SaveDevice.Load(Engine.containerName, Engine.storage_highscores, delegate(System.IO.Stream stream)
                        {
                            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
                            {
                                Engine.mScores = new TopScoreListContainer(reader);
                            }
                        });
                    }
                    else
                    {
                        // There is no file yet but a device is present, so a fresh list is
                        // started. With no device, Engine.mScores is left unchanged.
                        if (Engine.SaveDevice != null)
                            Engine.mScores = new TopScoreListContainer(1, 1000);
                    }
                }
                catch { }
            }

            //Load network stuff
            if (!Guide.IsTrialMode && gamer != null && !gamer.IsGuest && gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions)
            {
                try
                {
                    // Online sync needs both a device and a score list, so after a failed or
                    // skipped load above, highscoresEnabled is not set here.
                    if (Engine.SaveDevice != null && Engine.mScores != null)
                    {
                        Engine.mSyncManager.start(gamer, Engine.mScores);
                        Engine.highscoresEnabled = true;
                    }
                }
                catch { }
            }

            //Go to the next menu
            hasPressedA = false;
            // Clears the background's screen marker, exits this screen and opens the main menu for
            // the player who pressed A.
            BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.None;
            ExitScreen();
            ScreenManager.AddScreen(new MainMenuScreen(), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Handles the X button (change avatar) and the A button (start).
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsNewButtonPress(Buttons.X, null, out playerIndex))
            {
                // Pressing X on the pad whose avatar is already shown opens a confirmation box. A
                // different pad either opens the sign-in guide or swaps the avatar to that pad's
                // profile.
                if (playerIndex == Avatar.menuPlayerIndex && Avatar.menuPlayerIndex != null)
                {
                    ScreenManager.AddScreen(new MessageBoxScreen("Yes it is.", true, "startAvatar"), playerIndex);
                }
                else
                {
                    if (Gamer.SignedInGamers[playerIndex] == null)
                    {
                        if (Guide.IsVisible == false)
                        {
                            // Asks for one sign-in pane for online profiles only, and only when
                            // the guide is not already open.
                            Guide.ShowSignIn(1, true);
                        }
                    }
                    else
                    {
                        Avatar.isMenu = true;
                        BackgroundScreen.avatar = new Avatar(true, playerIndex);
                        BackgroundScreen.avatar.World = Matrix.Identity;
                        BackgroundScreen.avatar.Animation = BackgroundScreen.blendedAnimation;
                        BackgroundScreen.avatar.loopAnimation = false;
                    }
                }
            }

            // Guard so one press starts the flow once; branches that need the player to press
            // again reset the flag.
            if (hasPressedA == false)
            {
                if (input.IsMenuSelect(null, out playerIndex))
                {
                    hasPressedA = true;
                    // The pad that pressed A becomes logical gamer one, which MoveToMenu and the
                    // message boxes use to find the player.
                    LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, playerIndex);

                    // Not signed in: an avatar is still built for the pad, a sign-in question is
                    // shown, and the press is undone so A must be pressed again.
                    if (Gamer.SignedInGamers[playerIndex] == null)
                    {
                        Avatar.isMenu = true;
                        BackgroundScreen.avatar = new Avatar(true, playerIndex);
                        BackgroundScreen.avatar.World = Matrix.Identity;
                        BackgroundScreen.avatar.Animation = BackgroundScreen.blendedAnimation;
                        BackgroundScreen.avatar.loopAnimation = false;

                        ScreenManager.AddScreen(new MessageBoxScreen("You're not signed into a profile.\nWould you like to sign in?", true, "start"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        hasPressedA = false;
                        return;
                    }
                    else
                    {
                        // The avatar is rebuilt only when this pad differs from the one already
                        // shown or none is recorded; the thread is then blocked for 250 ms.
                        if (playerIndex != Avatar.menuPlayerIndex || Avatar.menuPlayerIndex == null)
                        {
                            Avatar.isMenu = true;
                            BackgroundScreen.avatar = new Avatar(true, playerIndex);
                            BackgroundScreen.avatar.World = Matrix.Identity;
                            BackgroundScreen.avatar.Animation = BackgroundScreen.blendedAnimation;
                            BackgroundScreen.avatar.loopAnimation = false;

                            Thread.Sleep(250);
                        }
                    }

                    // With a premade avatar, the notice is shown and the press is reset instead of
                    // asking for storage, so A must be pressed again to continue. Clearing the
                    // flag keeps Update from showing the notice a second time.
                    if (Avatar.isPremadeAvatar)
                    {
                        string message = ScreenManager.Font.WrapText("We've detected that you don't have an avatar of your own so we've given you a pre-made avatar! You can play the game just fine with this avatar, or you can sign into an account with a valid avatar.", 800);
                        ScreenManager.AddScreen(new MessageBoxScreen(message, false, "premadeAvatar"), null);

                        Avatar.isPremadeAvatar = false;
                        hasPressedA = false;
                    }
                    else
                    {
                        PromptForSaveDevice();
                    }
                }
            }
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Advancing the timers here is what fires the delayed MoveToMenu callbacks and the
            // fade hold.
            timers.Update(gameTime);
            interpolators.Update(gameTime);

            // The cycle fades from white to transparent over 0.25 s, back to white over 0.25 s,
            // then holds for 1 s before the next fade out, about 1.5 s per loop.
            if (fadeOut)
            {
                interpolators.Create(0, 1, 0.25f, interpolator =>
                {
                    fadeColor = Color.Lerp(Color.White, Color.Transparent, interpolator.Value);
                },
                interpolator =>
                {
                    fadeIn = true;
                });
                fadeOut = false;
            }
            else if (fadeIn)
            {
                interpolators.Create(0, 1, 0.25f, interpolator =>
                {
                    fadeColor = Color.Lerp(Color.Transparent, Color.White, interpolator.Value);
                },
                interpolator =>
                {
                    timers.Create(1f, false, timer => {
                        fadeOut = true;
                    });
                });
                fadeIn = false;
            }

            // Also checked on every update, so the notice appears however the flag was set;
            // clearing the flag shows the box once per detection.
            if (Avatar.isPremadeAvatar)
            {
                string message = ScreenManager.Font.WrapText("We've detected that you don't have an avatar of your own so we've given you a pre-made avatar! You can play the game just fine with this avatar, or you can sign into an account with a valid avatar.", 800);
                ScreenManager.AddScreen(new MessageBoxScreen(message, false, "premadeAvatar"), null);

                Avatar.isPremadeAvatar = false;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            if (IsActive)
            {
                // TransitionAlpha is applied here and again below, so at an alpha of 0.5 the text
                // colour ends at 0.25.
                Color color = Color.Orange * TransitionAlpha;

                double time = gameTime.TotalGameTime.TotalSeconds;

                // Ranges from 0 to 2 and repeats about every 1.05 s, that is 2π divided by 6.
                float pulsate = (float)Math.Sin(time * 6) + 1;

                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                float glowIntensity = 1;

                // glowIntensity starts at 1, so this Min always gives 1. The scale therefore runs
                // from 1.5 to 1.6 as pulsate goes from 0 to 2.
                glowIntensity = Math.Min(glowIntensity + elapsed * 4, 1);

                float scale = 1.5f + pulsate * 0.05f * glowIntensity;

                color *= TransitionAlpha;

                //Drawing
                ScreenManager.SpriteBatch.Begin();

                // The X prompt takes the fade colour from Update instead of the orange pulse.
                textGlyphX.Color = fadeColor;
                textGlyphX.Draw(ScreenManager.SpriteBatch);

                // A black copy 3 pixels up and left of the orange text is drawn first, so it sits
                // behind it as a drop shadow; both use the same pulsing scale.
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, "Press A to start", new Vector2(197), Color.Black, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, "Press A to start", new Vector2(200), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

                ScreenManager.SpriteBatch.End();
            }
        }
        #endregion
    }
}
