/*
 * Shows the options menu and keeps three settings in static fields: effects volume, music volume
 * and the tutorial flag. The constructor asks the save device to load these settings
 * asynchronously, but only if the device exists and holds the options file. The entry labels are
 * refreshed at once and again when the load delivers. Picking a volume entry steps it by a
 * quarter; backing out writes the three values back in the same line order they are read, then
 * restores the main menu background.
 */
using System.IO;
using System.Globalization;
using Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace AvatarFind
{
        internal class OptionsMenuScreen
            : MenuScreen
        {

        #region Fields

        /// <summary>
        /// Static, so the values outlive this screen and are shared by every instance of it.
        /// </summary>
        public static float sfxVolume       = 1f;
        public static float musicVolume     = 1f;
        public static bool showTutorial = true;

        private Texture2D background;

        private MenuEntry sfxEntry;
        private MenuEntry musicEntry;
        private MenuEntry tutorialEntry;
        private MenuEntry reselectEntry;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsMenuScreen() : base("Options")
        {
            // Set to None while this screen is open, since Draw paints its own background image;
            // OnCancel sets it back to MainMenu.
            BackgroundScreen.currentScreen =
                BackgroundScreen.CurrentScreen.None;

            // Create our menu entries.
            sfxEntry = new MenuEntry(string.Empty);
            // The volume entries start with empty text because SetMenuEntryText fills their labels
            // from the current values.
            musicEntry = new MenuEntry(string.Empty);
            tutorialEntry = new MenuEntry("Tutorials");
            reselectEntry = new MenuEntry("Change storage/controller");

            // Hook up menu event handlers.
            sfxEntry.Selected += sfxEntrySelected;
            musicEntry.Selected += musicEntrySelected;
            tutorialEntry.Selected += tutorialEntrySelected;
            reselectEntry.Selected += reselectEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(sfxEntry);
            MenuEntries.Add(musicEntry);
            MenuEntries.Add(tutorialEntry);
            MenuEntries.Add(reselectEntry);

            try
            {
                // Loading is tried only when a save device exists and already holds the options
                // file; otherwise the current static values stay in place.
                if (Engine.SaveDevice != null
                    && Engine.SaveDevice.FileExists(
                        Engine.containerName, Engine.storage_options))
                {
                    Engine.SaveDevice.LoadAsync(
                        Engine.containerName, Engine.storage_options, delegate(Stream stream)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // The file holds three lines in a fixed order, effects volume,
                                // music volume, tutorial flag, matching what OnCancel writes; the
                                // invariant culture makes a decimal point parse the same in every
                                // region.
                                OptionsMenuScreen.sfxVolume = float.Parse(reader.ReadLine(),CultureInfo.InvariantCulture);
                                OptionsMenuScreen.musicVolume = float.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                                OptionsMenuScreen.showTutorial = bool.Parse(reader.ReadLine());
                            }
                            // Called again inside the callback because the load finishes
                            // asynchronously, after the constructor's own call has already shown
                            // the earlier values.
                            SetMenuEntryText();
                        });
                }
            }
            catch { }

            SetMenuEntryText();
        }

        private TextGlyphs textGlyphB = new TextGlyphs();

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            textGlyphB.LoadContent(ScreenManager.Game.Content, ScreenManager.Game.GraphicsDevice);
            textGlyphB.Color = Color.White;
            textGlyphB.Text = "[B] Back";
            // Puts the back prompt 200 pixels left of the title-safe right edge and 25 above its
            // bottom, inside the area a television shows.
            textGlyphB.Position = new Vector2(
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Right - 200,
                ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 25);
            textGlyphB.ButtonScale = .75f;

            background = ScreenManager.Game.Content.Load<Texture2D>("Textures/MainMenu");
            base.LoadContent();
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        private void SetMenuEntryText()
        {
            // Maps a volume to a quarter count by testing thresholds from the top down: 0.75 fails
            // the >= 1 test and passes >= 0.75, giving 3/4.
            int sfxInt = 4;
            if (sfxVolume >= 1f)
                sfxInt = 4;
            else if (sfxVolume >= .75f)
                sfxInt = 3;
            else if (sfxVolume >= .5f)
                sfxInt = 2;
            else if (sfxVolume >= .25f)
                sfxInt = 1;

            int musicInt = 4;
            if (musicVolume >= 1f)
                musicInt = 4;
            else if (musicVolume >= .75f)
                musicInt = 3;
            else if (musicVolume >= .5f)
                musicInt = 2;
            else if (musicVolume >= .25f)
                musicInt = 1;

            sfxEntry.Text = 
                "SFX Volume: " + sfxInt + "/4";
            musicEntry.Text = 
                "Music Volume: " + musicInt + "/4";

        }

        void sfxEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Steps by 0.25 and wraps past full: 1.0 becomes 1.25, which exceeds 1 and is reset to
            // 0.25, so presses cycle 0.25, 0.5, 0.75, 1. Quarters are exact in binary floating
            // point, so the thresholds in SetMenuEntryText match these values exactly.
            sfxVolume += 0.25f;
            if (sfxVolume > 1f)
                sfxVolume = 0.25f;

            SetMenuEntryText();
        }

        void musicEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            musicVolume += 0.25f;
            if (musicVolume > 1f)
                musicVolume = 0.25f;

            // Music volume is applied to MediaPlayer at once so the change is heard in the menu;
            // the effects volume is only stored.
            MediaPlayer.Volume = musicVolume;

            SetMenuEntryText();
        }

        void tutorialEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new TutorialScreen(1), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
        }

        void reselectEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new MessageBoxScreen("You will be sent back to the\nStart screen, continue?", true, "options"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
        }
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            try
            {
                // Saves only when the device is present and ready; any exception thrown by these
                // calls is swallowed, so backing out still restores the background and closes the
                // screen.
                if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady)
                {
                    Engine.SaveDevice.SaveAsync(
                        Engine.containerName, Engine.storage_options, delegate(Stream stream)
                        {
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                writer.WriteLine(sfxVolume.ToString(CultureInfo.InvariantCulture));
                                writer.WriteLine(musicVolume.ToString(CultureInfo.InvariantCulture));
                                writer.WriteLine(showTutorial);
                            }
                        });
                }
            }
            catch
            { }
            BackgroundScreen.currentScreen =
                 BackgroundScreen.CurrentScreen.MainMenu;
            base.OnCancel(playerIndex);
        }

        /// <summary>
        /// Draws the options menu background and then draws
        /// the menu on top of it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Start the background image before other transitions
            ScreenManager.SpriteBatch.Begin();
            // The background is drawn first and then darkened at five sixths of TransitionAlpha,
            // so the prompt and the menu drawn afterwards stay at full brightness.
            ScreenManager.SpriteBatch.Draw(background, Vector2.Zero, Color.White);
            ScreenManager.SpriteBatch.End();

            // Then the standard thing, as well as our glyphs
            ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 5f/6f);
            ScreenManager.SpriteBatch.Begin();
            textGlyphB.Draw(ScreenManager.SpriteBatch);
            ScreenManager.SpriteBatch.End();
            
            base.Draw(gameTime);
        }

    }
}
