#region File Description
//-----------------------------------------------------------------------------
// StatsScreen.cs
//
// Dude, Where's My Avatar? -- StatsScreen
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using EasyStorage;
using Extensions;
#endregion

namespace AvatarFind
{
    /// <summary>
    /// A simple menu screen for player's to view stats for the game.
    /// </summary>
    internal class StatsScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Shows the player's saved statistics on one screen, read from a stats file through the
        /// EasyStorage save device held by Engine. LoadContent loads the font, background and
        /// back-button hint, then calls LoadStats to fill the counter fields. It then turns each
        /// right/total pair into a floored percentage and builds a fixed list of positioned text
        /// entries. Draw paints the background, dims it and draws that list and the hint.
        /// HandleInput leaves the screen when player one presses B. The entries hold strings built
        /// at load time, so the counters must be read before the list is built, and later changes
        /// to the fields don't show.
        /// </summary>
        SpriteFont font;
        ContentManager content;
        Rectangle titleSafe;

        /// <summary>
        /// Filled by LoadStats; overallAccuracy is derived in LoadContent from the minigame
        /// counters and stays 0 when no minigame rounds are recorded.
        /// </summary>
        int highestScore;
        float overallAccuracy;
        int gamesPlayed;

        /// <summary>
        /// Right/total pairs for the three modifiers, shown in the left column; they keep 0 when no
        /// stats file can be read.
        /// </summary>
        int speedRight = 0;
        int speedTotal = 0;
        int rotationRight = 0;
        int rotationTotal = 0;
        int flashlightRight = 0;
        int flashlightTotal = 0;

        /// <summary>
        /// Right/total pairs for the eight minigames, shown in the right column and summed for
        /// overall accuracy.
        /// </summary>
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
        /// Built once in LoadContent and drawn in list order each frame; each call to LoadContent
        /// appends a full new set of entries.
        /// </summary>
        List<TextHelper> TextList = new List<TextHelper>();
        /// <summary>
        /// The "[B] Back" hint drawn in the lower-right corner of the title-safe area.
        /// </summary>
        TextGlyphs textGlyphB = new TextGlyphs();

        Texture2D background;

        #endregion

        #region Initialization
        /// <summary>
        /// Sets the shared BackgroundScreen state to None while this screen is up; HandleInput sets
        /// it back to MainMenu on exit.
        /// </summary>
        public StatsScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(0.3);
            BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.None;
        }
        public override void LoadContent()
        {
            // Create a new content manager to load content used just by this screen.
            if (content == null)
            {
                // The manager is reused if it already exists, so a repeated LoadContent does not
                // create a second one.
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            font = content.Load<SpriteFont>("scorefont");
            // The title-safe rectangle is used only to place the back hint, 200 pixels left of its
            // right edge and 25 above its bottom.
            titleSafe = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            background = content.Load<Texture2D>("Textures/MainMenu");

            textGlyphB.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphB.Color = Color.White;
            textGlyphB.Text = "[B] Back";
            textGlyphB.Position = new Vector2(titleSafe.Right - 200, titleSafe.Bottom - 25);
            textGlyphB.ButtonScale = 0.75f;

            // Must run before the percentages and strings below, which read the fields it sets.
            LoadStats();

            // Overall accuracy counts every minigame. The modifiers are left out, since each of
            // their rounds is already counted under its minigame.
            int totalTasks = rowsTotal + pongTotal + stampedeTotal + jailTotal
                + spinnerTotal + slidersTotal + circleTotal + dnaTotal;
            int totalSuccess = rowsRight + pongRight + stampedeRight + jailRight
                + spinnerRight + slidersRight + circleRight + dnaRight;
            // Skipping this when there are no rounds avoids dividing by zero. Floor rounds down,
            // so 7 of 9 right (77.8) shows as 77.
            if (totalTasks != 0)
                overallAccuracy = (float)Math.Floor(((float)totalSuccess / totalTasks) * 100.0f);

            // Rows sit at y = 100 + rowSpacing * n. For example, row 6 (Speed and Spinner) lands at
            // y = 400. Each value must use the same n as its label to line up with it.
            int rowSpacing = 50;
            // With no games recorded, a red prompt appears at y = 50, above the "General" heading
            // at y = 100. The zero-filled table is still built below it.
            if (gamesPlayed <= 0)
            {
                TextList.Add(new TextHelper(font, "Play a game to build some stats!",
                    new Vector2(300.0f, 50.0f), 1.0f, Color.Red));
            }
            // Left-column headings sit at x = 150 and their items are indented to x = 175.
            TextList.Add(new TextHelper(font, "General",
                new Vector2(150.0f, 100.0f), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Highest Score:",
                new Vector2(175.0f, 100.0f + rowSpacing), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Overall Accuracy:",
                new Vector2(175.0f, 100.0f + rowSpacing * 2), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Games Played:",
                new Vector2(175.0f, 100.0f + rowSpacing * 3), 1.0f, Color.White));

            // Row 4 stays empty as a gap between the General and Modifiers groups.
            TextList.Add(new TextHelper(font, "Modifiers",
                new Vector2(150.0f, 100.0f + rowSpacing * 5), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Speed:",
                new Vector2(175.0f, 100.0f + rowSpacing * 6), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Rotation:",
                new Vector2(175.0f, 100.0f + rowSpacing * 7), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Flashlight:",
                new Vector2(175.0f, 100.0f + rowSpacing * 8), 1.0f, Color.White));

            // The right column starts one row higher than the left, at row 1. Its eight minigame
            // rows then run from row 2 to row 9.
            TextList.Add(new TextHelper(font, "Gameplay",
                new Vector2(650.0f, 100.0f + rowSpacing), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Conveyor:",
                new Vector2(675.0f, 100.0f + rowSpacing * 2), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Ping pong:",
                new Vector2(675.0f, 100.0f + rowSpacing * 3), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Stampede:",
                new Vector2(675.0f, 100.0f + rowSpacing * 4), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Jail lineup:",
                new Vector2(675.0f, 100.0f + rowSpacing * 5), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Spinner:",
                new Vector2(675.0f, 100.0f + rowSpacing * 6), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Sliders:",
                new Vector2(675.0f, 100.0f + rowSpacing * 7), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "Circle:",
                new Vector2(675.0f, 100.0f + rowSpacing * 8), 1.0f, Color.White));
            TextList.Add(new TextHelper(font, "DNA:",
                new Vector2(675.0f, 100.0f + rowSpacing * 9), 1.0f, Color.White));


            // General values sit at x = 525, on rows 1 to 3 to match their labels.
            TextList.Add(new TextHelper(font, highestScore.ToString(),
                new Vector2(525.0f, 100.0f + rowSpacing), 1.0f, Color.White));
            // The value is already floored, so it prints as a whole number, for example "77%".
            // FindColor picks its colour from the same number.
            TextList.Add(new TextHelper(font, overallAccuracy.ToString()+"%",
                new Vector2(525.0f, 100.0f + rowSpacing * 2), 1.0f, FindColor(overallAccuracy)));
            TextList.Add(new TextHelper(font, gamesPlayed.ToString(),
                new Vector2(525.0f, 100.0f + rowSpacing * 3), 1.0f, Color.White));

            // Each modifier's accuracy stays 0 when its total is 0, which avoids a divide by zero.
            float speedAccuracy = 0.0f, rotationAccuracy = 0.0f, flashlightAccuracy = 0.0f;
            if (speedTotal > 0)
                speedAccuracy = (float)Math.Floor(((float)speedRight / speedTotal) * 100.0f);
            if (rotationTotal > 0)
                rotationAccuracy = (float)Math.Floor(((float)rotationRight / rotationTotal) * 100.0f);
            if (flashlightTotal > 0)
                flashlightAccuracy = (float)Math.Floor(((float)flashlightRight / flashlightTotal) * 100.0f);

            // For speedRight 3 and speedTotal 4 this shows "3/4 - 75%" in yellow at x = 400, row
            // 6.
            TextList.Add(new TextHelper(font, speedRight.ToString()+"/"+speedTotal+" - "+speedAccuracy+"%",
                new Vector2(400.0f, 100.0f + rowSpacing * 6), 1.0f, FindColor(speedAccuracy)));
            TextList.Add(new TextHelper(font, rotationRight.ToString()+"/"+rotationTotal+" - "+rotationAccuracy+"%",
                new Vector2(400.0f, 100.0f + rowSpacing * 7), 1.0f, FindColor(rotationAccuracy)));
            TextList.Add(new TextHelper(font, flashlightRight.ToString()+"/"+flashlightTotal+" - "+flashlightAccuracy+"%",
                new Vector2(400.0f, 100.0f + rowSpacing * 8), 1.0f, FindColor(flashlightAccuracy)));

            float rowsAccuracy = 0.0f, pongAccuracy = 0.0f, stampedeAccuracy = 0.0f,
                jailAccuracy = 0.0f, spinnerAccuracy = 0.0f, slidersAccuracy = 0.0f,
                circleAccuracy = 0.0f, dnaAccuracy = 0.0f;
            // Same guard as the modifiers. A minigame never played shows "0/0 - 0%" and, because 0
            // is below 50, it is drawn in red.
            if (rowsTotal > 0)
                rowsAccuracy = (float)Math.Floor(((float)rowsRight / rowsTotal) * 100.0f);
            if (pongTotal > 0)
                pongAccuracy = (float)Math.Floor(((float)pongRight / pongTotal) * 100.0f);
            if (stampedeTotal > 0)
                stampedeAccuracy = (float)Math.Floor(((float)stampedeRight / stampedeTotal) * 100.0f);
            if (jailTotal > 0)
                jailAccuracy = (float)Math.Floor(((float)jailRight / jailTotal) * 100.0f);
            if (spinnerTotal > 0)
                spinnerAccuracy = (float)Math.Floor(((float)spinnerRight / spinnerTotal) * 100.0f);
            if (slidersTotal > 0)
                slidersAccuracy = (float)Math.Floor(((float)slidersRight / slidersTotal) * 100.0f);
            if (circleTotal > 0)
                circleAccuracy = (float)Math.Floor(((float)circleRight / circleTotal) * 100.0f);
            if (dnaTotal > 0)
                dnaAccuracy = (float)Math.Floor(((float)dnaRight / dnaTotal) * 100.0f);

            // Minigame values sit at x = 900, each on the same row as its label at x = 675.
            TextList.Add(new TextHelper(font, rowsRight.ToString()+"/"+rowsTotal+" - "+rowsAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 2), 1.0f, FindColor(rowsAccuracy)));
            TextList.Add(new TextHelper(font, pongRight.ToString()+"/"+pongTotal+" - "+pongAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 3), 1.0f, FindColor(pongAccuracy)));
            TextList.Add(new TextHelper(font, stampedeRight.ToString()+"/"+stampedeTotal+" - "+stampedeAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 4), 1.0f, FindColor(stampedeAccuracy)));
            TextList.Add(new TextHelper(font, jailRight.ToString()+"/"+jailTotal+" - "+jailAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 5), 1.0f, FindColor(jailAccuracy)));
            TextList.Add(new TextHelper(font, spinnerRight.ToString()+"/"+spinnerTotal+" - "+spinnerAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 6), 1.0f, FindColor(spinnerAccuracy)));
            TextList.Add(new TextHelper(font, slidersRight.ToString()+"/"+slidersTotal+" - "+slidersAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 7), 1.0f, FindColor(slidersAccuracy)));
            TextList.Add(new TextHelper(font, circleRight.ToString()+"/"+circleTotal+" - "+circleAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 8), 1.0f, FindColor(circleAccuracy)));
            TextList.Add(new TextHelper(font, dnaRight.ToString()+"/"+dnaTotal+" - "+dnaAccuracy+"%",
                new Vector2(900.0f, 100.0f + rowSpacing * 9), 1.0f, FindColor(dnaAccuracy)));
        }
        #endregion

        #region Helper Methods
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Only the controller mapped to logical gamer one can close this screen; the out
            // parameter below is not used afterwards.
            PlayerIndex controlPlayer = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
            // Only a press that is new this frame counts, so holding B from the previous screen
            // does not close this one.
            if (input.IsNewButtonPress(Buttons.B, controlPlayer, out playerIndex))
            {
                ExitScreen();
                // Restores the shared background state that the constructor cleared.
                BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.MainMenu;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();
            spriteBatch.Draw(background, Vector2.Zero, Color.White);
            spriteBatch.End();

            // Scaling by 5/6 caps the black overlay at about 83% opacity when fully transitioned
            // on, so the background stays faintly visible behind the text.
            ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 5.0f/6.0f);

            // The text and hint are drawn only while the screen is active, so during transitions
            // and while covered only the dimmed background shows.
            if (IsActive)
            {
                spriteBatch.Begin();
                foreach (TextHelper text in TextList)
                {
                    text.Draw(spriteBatch);
                }
                textGlyphB.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Reads the stats file as 24 lines, each one integer, in a fixed order: highest score,
        /// games played, then a right/total pair for each modifier and minigame.
        /// </summary>
        private void LoadStats()
        {
            // Any failure is swallowed and the screen still builds from whatever fields were set.
            // If the file is missing, no device exists or the first line fails, every stat stays
            // 0. If a later line fails, the fields read before it keep their values and the rest
            // stay 0.
            try
            {
                //Read from the storage device to access the stat file
                if (Engine.SaveDevice != null
                && Engine.SaveDevice.FileExists(Engine.containerName, Engine.storage_stats))
                {
                    // The lambda gets the opened file stream; the reader's using block disposes it
                    // when the callback ends.
                    Engine.SaveDevice.Load(Engine.containerName, Engine.storage_stats,
                            stream =>
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // The order of these reads must match the order the stats file was
                            // written in. A shorter file makes ReadLine return null, int.Parse
                            // throws and the catch above stops the read.
                            highestScore = int.Parse(reader.ReadLine());
                            gamesPlayed = int.Parse(reader.ReadLine());
                            speedRight = int.Parse(reader.ReadLine());
                            speedTotal = int.Parse(reader.ReadLine());
                            rotationRight = int.Parse(reader.ReadLine());
                            rotationTotal = int.Parse(reader.ReadLine());
                            flashlightRight = int.Parse(reader.ReadLine());
                            flashlightTotal = int.Parse(reader.ReadLine());
                            rowsRight = int.Parse(reader.ReadLine());
                            rowsTotal = int.Parse(reader.ReadLine());
                            pongRight = int.Parse(reader.ReadLine());
                            pongTotal = int.Parse(reader.ReadLine());
                            stampedeRight = int.Parse(reader.ReadLine());
                            stampedeTotal = int.Parse(reader.ReadLine());
                            jailRight = int.Parse(reader.ReadLine());
                            jailTotal = int.Parse(reader.ReadLine());
                            spinnerRight = int.Parse(reader.ReadLine());
                            spinnerTotal = int.Parse(reader.ReadLine());
                            slidersRight = int.Parse(reader.ReadLine());
                            slidersTotal = int.Parse(reader.ReadLine());
                            circleRight = int.Parse(reader.ReadLine());
                            circleTotal = int.Parse(reader.ReadLine());
                            dnaRight = int.Parse(reader.ReadLine());
                            dnaTotal = int.Parse(reader.ReadLine());
                        }
                    });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a floored percentage to a colour. For example, 90 and above is green, 89 and 75 are
        /// yellow, 74 and 50 are orange, and 49 down to 0 is red.
        /// </summary>
        private Color FindColor(float accuracy)
        {
            if (accuracy >= 90.0f)
            {
                return Color.Green;
            }
            else if (accuracy >= 75.0f)
            {
                return Color.Yellow;
            }
            else if (accuracy >= 50.0f)
            {
                return Color.Orange;
            }
            else
            {
                return Color.Red;
            }
        }
        #endregion
    }
}
