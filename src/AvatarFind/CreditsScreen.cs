/*
 * Shows a credits page over the main-menu texture: four centred text lines, four button-glyph
 * labels and a music credit. LoadContent builds all of these through the screen's own
 * ContentManager, and UnloadContent releases it. HandleInput leaves the screen on menu cancel. It
 * also makes A, X and Y flip their labels between a bare button tag and an expanded two-line
 * credit. Draw paints the background, fades it, then draws the text only while the screen is
 * active. The static BackgroundScreen.currentScreen is set to None when the screen is built and
 * back to MainMenu on cancel.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Extensions;

#endregion Using Statements

namespace AvatarFind
{
    /// <summary>
    /// The credits screen simply displays some text with the credits for the sample.
    /// </summary>
    internal class CreditsScreen : GameScreen
    {
        #region Constructor

        /// <summary>
        /// The credits screen simply displays some text with the credits for the sample.
        /// </summary>
        public CreditsScreen()
        {
            // Both transition durations are 0.3 seconds; Draw's fade strength comes from
            // TransitionAlpha.
            TransitionOnTime = TimeSpan.FromSeconds(0.3);

            TransitionOffTime = TimeSpan.FromSeconds(0.3);
            // This shared static stays None for as long as this screen is open; the cancel branch
            // in HandleInput is what sets it back to MainMenu.
            BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.None; //for transition
        }
        #endregion Constructor

        #region Fields

        /// <summary>
        /// Filled once in LoadContent and drawn in insertion order every frame while active.
        /// </summary>
        List<TextHelper> TextList = new List<TextHelper>();
        TextGlyphs textGlyphA = new TextGlyphs();
        TextGlyphs textGlyphX = new TextGlyphs();
        TextGlyphs textGlyphY = new TextGlyphs();
        TextGlyphs textGlyphB = new TextGlyphs();
        TextGlyphs music = new TextGlyphs();

        /// <summary>
        /// All start false, so the A, X and Y labels first show only the bare button tag.
        /// </summary>
        bool showA = false;
        bool showX = false;
        bool showY = false;

        /// <summary>
        /// Owned by this screen, so unloading it releases only what this screen loaded.
        /// </summary>
        ContentManager content;
        Texture2D background;


        #endregion Fields

        #region Initialization

        /// <summary>
        /// Load graphics content for the credits screen.
        /// </summary>
        public override void LoadContent()
        {
            // Created only when null, so a repeated LoadContent reuses the same manager rather
            // than leaking a second one.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
           
            background = content.Load<Texture2D>("Textures/MainMenu");

            // Every line is centred on the title-safe area's centre X with MiddleCenter alignment,
            // stacked 50 pixels apart at y = 100, 150, 200 and 250.
            TextList.Add(new TextHelper(ScreenManager.Font, "Credits",
                new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X, 100),
                 TextAlignment.MiddleCenter, 1, Color.White));

            TextList.Add(new TextHelper(ScreenManager.Font, "Bright Pixel Studio",
                new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X, 150),
                TextAlignment.MiddleCenter, 1, Color.White));

            TextList.Add(new TextHelper(ScreenManager.Font, "www.brightpixelstudio.example",
                new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X, 200),
                TextAlignment.MiddleCenter, 1, Color.White));

            TextList.Add(new TextHelper(ScreenManager.Font, "'Like' us at Facebook.com/BrightPixelStudio",
                new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Center.X, 250),
                TextAlignment.MiddleCenter, 1, Color.White)); 
            

            // Each glyph needs LoadContent before its Draw. The A, X, Y and music positions are
            // fixed pixel coordinates, not derived from the viewport.
            textGlyphA.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphA.Color = Color.White;
            textGlyphA.Text = "[A]";
            textGlyphA.Position = new Vector2(200, 300);

            textGlyphX.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphX.Color = Color.White;
            textGlyphX.Text = "[X]";
            textGlyphX.Position = new Vector2(700, 400);

            textGlyphY.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphY.Color = Color.White;
            textGlyphY.Text = "[Y]";
            textGlyphY.Position = new Vector2(300, 500);

            music.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            music.Color = Color.White;
            music.Text = "Music: Dana Reed";
            music.Position = new Vector2(700, 550);

            textGlyphB.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphB.Color = Color.White;
            textGlyphB.Text = "[B] Back";
            // Anchored to the title-safe area: for a safe area whose Right is 1216 and Bottom is
            // 684, the label sits at (1016, 659).
            textGlyphB.Position = new Vector2(ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Right - 200, ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 25);
            // Only this glyph gets a ButtonScale of 0.75; the others keep whatever the default is.
            textGlyphB.ButtonScale = 0.75f;
        }


        /// <summary>
        /// Unload graphics content used by the credits screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Releases the background and everything the glyphs loaded through this manager;
            // drawing after this would need LoadContent again.
            content.Unload();
        }


        #endregion Initialization

        #region Update and Draw


        /// <summary>
        /// Responds to user input, exiting the screen when the user hits
        /// a key or button.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            PlayerIndex playerIndex;

            // The cancel check passes null as the controlling player, while the A, X and Y checks
            // below are tied to logical gamer One.
            if (input.IsMenuCancel(null, out playerIndex))
            {
                ExitScreen();
                // Restores the shared background state that the constructor cleared.
                BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.MainMenu;
            }

            // Each press flips the flag, so a second press returns the label to the bare tag.
            if (input.IsNewButtonPress(Buttons.A, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                showA = !showA;

                // The embedded "\n" puts the credited name on a second line under the role.
                if (showA)
                    textGlyphA.Text = "[A] Programming: \n Sam Carter";
                else
                    textGlyphA.Text = "[A]";
            
            }

            // Same toggle pattern as A, for the art credit.
            if (input.IsNewButtonPress(Buttons.X, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                showX = !showX;

                if (showX)
                    textGlyphX.Text = "[X] Art: \n Lee Morgan";
                else
                    textGlyphX.Text = "[X]";

            }

            // Same toggle pattern as A, for the audio credit.
            if (input.IsNewButtonPress(Buttons.Y, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                showY = !showY;

                if (showY)
                    textGlyphY.Text = "[Y] Audio: \n Chris Parker";
                else
                    textGlyphY.Text = "[Y]";
            }
        }

        /// <summary>
        /// Draws the credits screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // The background gets its own Begin/End so it is already in the back buffer when the
            // fade darkens it.
            spriteBatch.Begin();
            spriteBatch.Draw(background, Vector2.Zero, Color.White);
            spriteBatch.End();

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 5 / 6);

            // Draw static text.
            spriteBatch.Begin();

            // When IsActive is false, only the darkened background is drawn.
            if (IsActive)
            {
                foreach (TextHelper txt in TextList)
                {
                    txt.Draw(spriteBatch);
                }

                // Glyphs are drawn after the static text lines, so they appear on top where they
                // overlap.
                textGlyphA.Draw(spriteBatch);
                textGlyphX.Draw(spriteBatch);
                textGlyphY.Draw(spriteBatch);
                textGlyphB.Draw(spriteBatch);
                music.Draw(spriteBatch);
            }

            spriteBatch.End();
        }


        #endregion Update and Draw
    }
}
