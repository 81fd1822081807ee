using System;
using Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarFind
{
    /// <summary>
    /// Popup shown when the clock runs out, with the final score and round. The score and stats
    /// have already been saved; A or B goes back to the main menu.
    /// </summary>
    internal class LoseScreen : GameScreen
    {
        #region Fields

        string message;

        Texture2D gradientTexture;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public LoseScreen(int score, int round)
        {
            message =
                "Time's up!\n" +
                "Score: " + score + "\n" +
                "Round: " + round + "\n" +
                "Press A to return to the main menu.";

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Loads the latest graphics for the screen.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            gradientTexture = content.Load<Texture2D>("Textures/popup");
        }

        #region HandleInput

        /// <summary>
        /// Only the first logical gamer may leave the screen, as from the pause menu's Quit.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex) ||
                input.IsMenuCancel(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                LoadingScreen.Load(ScreenManager, false, null, new GameScreen[]
                    {
                        new BackgroundScreen(),
                        new MainMenuScreen()
                    });
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Darken down the round that was drawn beneath the popup.
            ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 2 / 3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            const int hPad = 32;
            const int vPad = 16;

            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)textSize.X + hPad * 2,
                                                          (int)textSize.Y + vPad * 2);

            // Fade the popup alpha during transitions.
            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();

                spriteBatch.Draw(gradientTexture, backgroundRectangle, color);
                spriteBatch.DrawString(font, message, textPosition, Color.Black * TransitionAlpha);

            spriteBatch.End();
        }

        #endregion
    }
}
