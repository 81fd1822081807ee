/*
 * Shows the high scores of table 0 in Engine.mScores ten at a time, either the whole list or only
 * the friends of the gamer signed in as player one. LoadContent fills the first page and lays out
 * the button hints. HandleInput reacts only to player one's controller, moving pageIndex,
 * switching the filter or jumping to the player's own entry, and each of these refills the shared
 * page array through a fill method on Engine.mScores. Draw then renders whatever that array holds,
 * skipping null slots, and highlights rows whose gamertag matches player one.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Extensions;
using EasyStorage;
using SpynDoctor;

namespace AvatarFind
{
    /// <summary>
    /// The high score screen displays the high scores for all game parameters.
    /// </summary>
    class HighscoreScreen : GameScreen
    {
        /// <summary>
        /// Rows per page; also the divisor for the last-page bound when paging forward.
        /// </summary>
        private const int maxPageSize = 10;

        private SpriteFont font;
        private ContentManager content;
        private Rectangle titleSafe;
        private Texture2D background;

        /// <summary>
        /// Global shows the full list; Friends passes the gamer field to the filtered-list calls.
        /// The Y button cycles through the values in declaration order.
        /// </summary>
        private enum Filter { Global,                                    //No Filtering
                              Friends}
        private int pageIndex;
        /// <summary>
        /// Reused buffer that every fill call overwrites; slots not filled by a short page are null
        /// and Draw skips them.
        /// </summary>
        private TopScoreEntry[] page = new TopScoreEntry[maxPageSize];
        private bool entryForGamerExists;
        /// <summary>
        /// Player one's SignedInGamer, captured once in LoadContent and passed to every
        /// filtered-list call.
        /// </summary>
        private SignedInGamer gamer;
        private Filter filter;

        private TextGlyphs textGlyphX = new TextGlyphs(), textGlyphY = new TextGlyphs(),
                           textGlyphB = new TextGlyphs(), textGlyphLTRT = new TextGlyphs();
        #region HighscoreScreen Constructor and LoadContent method

        /// <summary>
        /// Constructor. Clears the current background screen.
        /// </summary>
        public HighscoreScreen()
        {
            // Switches the background screen off while the table is shown; pressing B sets it back
            // to MainMenu.
            BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.None;
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            // Create our own content manager.
            if (content == null)
            {
                // The content manager is created only on the first LoadContent, so later reloads
                // reuse it.
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Load fonts.
            font = content.Load<SpriteFont>("scorefont");
            // pageIndex is still 0 here, so the screen opens on the first page of the unfiltered
            // list, matching the default Global filter.
            Engine.mScores.fillPageFromFullList(0, pageIndex, page);

            //Load background
            background = content.Load<Texture2D>(@"Textures/MainMenu");

            gamer = Gamer.SignedInGamers[LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One)];
            titleSafe = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;


            textGlyphX.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphX.Color = Color.White;
            textGlyphX.Text = "[X] Find Me";
            // Hints use absolute X values with Y from the title-safe area; the B hint sits 200
            // pixels in from its right edge and 25 above its bottom.
            textGlyphX.Position = new Vector2(250, titleSafe.Y);
            textGlyphX.ButtonScale = 0.75f;

            textGlyphY.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphY.Color = Color.White;
            textGlyphY.Text = "[Y] Filter: " + filter;
            textGlyphY.Position = new Vector2(500, titleSafe.Y);
            textGlyphY.ButtonScale = 0.75f;

            textGlyphB.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphB.Color = Color.White;
            textGlyphB.Text = "[B] Back";
            textGlyphB.Position = new Vector2(titleSafe.Right - 200, titleSafe.Bottom-25);
            textGlyphB.ButtonScale = 0.75f;

            textGlyphLTRT.LoadContent(content, ScreenManager.Game.GraphicsDevice);
            textGlyphLTRT.Color = Color.White;
            textGlyphLTRT.Text = "[LT][RT] Page";
            textGlyphLTRT.Position = new Vector2(titleSafe.Right - 300, titleSafe.Top);
            textGlyphLTRT.ButtonScale = 0.5f;
        }

        #endregion

        #region Handle Input method

        /// <summary>
        /// Responds to user input: leaving the screen, finding the player's entry, filtering and paging.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Every check below passes player one's index, so presses from other controllers are
            // ignored.
            PlayerIndex player1ID = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
                // Only accept input from the player signed in as player one.
                if (input.IsNewButtonPress(Buttons.B, player1ID, out playerIndex))
                {
                    // Exit the screen
                    ExitScreen();
                    BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.MainMenu;
                }
                if (input.IsNewButtonPress(Buttons.RightStick, player1ID, out playerIndex))
                {
                    //Populate highscores with a page of dummy values for testing purposes
                    Random random = new Random();
                    for (int i = 0; i < maxPageSize; i++)
                    {
                        // Adds ten random entries named Test Player0 to Test Player19, with scores
                        // 500 to 49999 and rounds 0 to 99, to table 0 through the sync manager;
                        // the page is then refilled from the full list whatever the filter.
                        TopScoreEntry topscoreentry = new TopScoreEntry("Test Player" + random.Next(20), random.Next(500, 50000), random.Next(100));
                        Engine.mScores.addEntry(0, topscoreentry, Engine.mSyncManager);
                    }
                    Engine.mScores.fillPageFromFullList(0, pageIndex, page);

                }
                if (input.IsNewButtonPress(Buttons.X, player1ID, out playerIndex))
                {
                    // The lookup checks the full list for player one's gamertag; when found, the
                    // fill method matching the filter loads the page and its return value becomes
                    // pageIndex, so later paging continues from there.
                    entryForGamerExists = Engine.mScores.containsEntryForGamertag(0,LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag());
                    if (entryForGamerExists)
                    {
                        //Jumps to the page in highscores containing the high score for user logged into player index one
                        if (filter == Filter.Friends) {
                            pageIndex = Engine.mScores.fillPageThatContainsGamertagFromFilteredList(0, page, gamer);
                        } else {
                            pageIndex = Engine.mScores.fillPageThatContainsGamertagFromFullList(0, page, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag());
                        }
                    }
                }
                if (input.IsNewButtonPress(Buttons.Y, player1ID, out playerIndex))
                {
                    //Switch filter between Filter Values
                    filter++;
                    if (filter > Filter.Friends) { filter = Filter.Global; }

                    textGlyphY.Text = "[Y] Filter: " + filter;

                    if (filter == Filter.Friends)
                    {
                        pageIndex = 0;
                        Engine.mScores.fillPageFromFilteredList(0, pageIndex, page, gamer);
                    }
                    else
                    {
                        Engine.mScores.fillPageFromFullList(0, pageIndex, page);
                    }
                }
                // Right trigger or shoulder pages forward; because the left side is in an else-if,
                // pressing both sides in one frame only pages forward.
                if (input.IsNewButtonPress(Buttons.RightTrigger, player1ID, out playerIndex) || input.IsNewButtonPress(Buttons.RightShoulder, player1ID, out playerIndex))
                {
                    if (filter == Filter.Friends)
                    {
                        // The last page index is (size - 1) / maxPageSize. With 25 entries that is
                        // 24 / 10 = 2, so pages 0 to 2; with 0 entries, C# integer division gives
                        // -1 / 10 = 0 and paging never advances.
                        if (pageIndex < ((Engine.mScores.getFilteredListSize(0, gamer) - 1) / maxPageSize))
                        {
                            pageIndex++;
                            Engine.mScores.fillPageFromFilteredList(0, pageIndex, page, gamer);
                        }
                    }
                    else
                    {
                        if (pageIndex < ((Engine.mScores.getFullListSize(0) - 1) / maxPageSize))
                        {
                            pageIndex++;
                            Engine.mScores.fillPageFromFullList(0, pageIndex, page);
                        }
                    }
                }
                else if (input.IsNewButtonPress(Buttons.LeftTrigger, player1ID, out playerIndex) || input.IsNewButtonPress(Buttons.LeftShoulder, player1ID, out playerIndex))
                {
                    // Backward paging stops at page 0 in either filter.
                    if (pageIndex > 0)
                    {
                        if (filter == Filter.Friends)
                        {
                            pageIndex--;
                            Engine.mScores.fillPageFromFilteredList(0, pageIndex, page, gamer);
                        }
                        else
                        {
                            pageIndex--;
                            Engine.mScores.fillPageFromFullList(0, pageIndex, page);
                        }
                    }
                }
        }

        #endregion

        #region Draw Method

        /// <summary>
        /// Draws the high score table.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (IsActive)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

                spriteBatch.Begin();
                spriteBatch.Draw(background, Vector2.Zero, Color.White);
                spriteBatch.End();

                // The background is darkened by five sixths of the transition alpha before the
                // table is drawn over it in a second batch.
                ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 5 / 6);

                spriteBatch.Begin();//Begin the spriteBatch to process the following lines of Code

                textGlyphX.Draw(spriteBatch);
                textGlyphY.Draw(spriteBatch);
                textGlyphB.Draw(spriteBatch);
                textGlyphLTRT.Draw(spriteBatch);

                //Draw Highscore table header
                spriteBatch.DrawString(font, "Rank", new Vector2(225, 128), Color.White);
                spriteBatch.DrawString(font, "Gamertag", new Vector2(375, 128), Color.White);
                spriteBatch.DrawString(font, "Score", new Vector2(775, 128), Color.White);
                spriteBatch.DrawString(font, "Round", new Vector2(925, 128), Color.White);

                //Draw each entry of the page as a row of the usual highscore table, then increase the counter so that the next entry on the page is drawn below this one
                int i = 0; Color colour;
                // i counts only drawn entries, so rows stay contiguous at y = 175 + i * 45; the
                // third drawn row lands at y = 265.
                foreach (TopScoreEntry tse in page)
                {
                    if (tse != null)
                    {
                        // Rows with player one's gamertag are yellow, all others white.
                        colour = (tse.Gamertag == LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag()) ? Color.Yellow : Color.White;

                        spriteBatch.DrawString(font, tse.RankAtLastPageFill.ToString(), new Vector2(225, 175 + i * 45), colour);
                        spriteBatch.DrawString(font, tse.Gamertag, new Vector2(375, 175 + i * 45), colour);
                        spriteBatch.DrawString(font, tse.Score.ToString(), new Vector2(775, 175 + i * 45), colour);
                        spriteBatch.DrawString(font, tse.Round.ToString(), new Vector2(925, 175 + i * 45), colour);
                        i++;
                    }
                }
                spriteBatch.End();//End the spriteBatch to finish processing the code above it
            }
        }
        #endregion

    }
}
