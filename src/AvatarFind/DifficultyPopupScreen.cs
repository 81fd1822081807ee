using System;
using Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarFind
{
    /// <summary>
    /// Popup that summarises the difficulty and recent results, and plays a sound chosen by the
    /// number of correct answers.
    /// </summary>
    internal class DifficultyPopupScreen : GameScreen
    {
        #region Fields

        string message;

        Texture2D gradientTexture;

        int answersCorrect;

        SoundEffect completeWith0;
        SoundEffect completeWith1or2;
        SoundEffect completeWith3;
        SoundEffect completeWith4;
        SoundEffect completeWith5;

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public DifficultyPopupScreen(int diff, int flash, int rot,
            int speed, int correct)
        {

            // Difficulty 1 counts the last 4 rounds and every other level the last 5. For example,
            // diff 2 and correct 3 gives "Difficulty: 2        Last 5 rounds: 3/5".
            string answerString = diff == 1 ? 
                "        Last 4 rounds: " + correct + "/4" : 
                "        Last 5 rounds: " + correct + "/5";

            message = 
                "Difficulty: " + diff + answerString + "\n" +
                "Modifiers\n" +
                "   Rotation: " + rot + "%  - Spins avatars\n" +
                "   Speed: " + speed + "%  - Doubles or halves speed\n" +
                "   Blackout: " + flash + "%  - Turn off the lights\n" +
                "(Chance to modify each round - If applicable)";

            // Kept only to choose the sound in LoadContent; a count outside 0 to 5 plays nothing.
            answersCorrect = correct;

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

            // Only the matching sound is loaded, and it plays once when the screen loads; 1 and 2
            // share a clip.
            switch (answersCorrect)
            {
                case 0:
                    completeWith0 = content.Load<SoundEffect>("Sounds/CompleteWith0");
                    completeWith0.Play();
                    break;
                case 1:
                    completeWith1or2 = content.Load<SoundEffect>("Sounds/CompleteWith1or2");
                    completeWith1or2.Play();
                    break;
                case 2:
                    completeWith1or2 = content.Load<SoundEffect>("Sounds/CompleteWith1or2");
                    completeWith1or2.Play();
                    break;
                case 3:
                    completeWith3 = content.Load<SoundEffect>("Sounds/CompleteWith3");
                    completeWith3.Play();
                    break;
                case 4:
                    completeWith4 = content.Load<SoundEffect>("Sounds/CompleteWith4");
                    completeWith4.Play();
                    break;
                case 5:
                    completeWith5 = content.Load<SoundEffect>("Sounds/CompleteWith5");
                    completeWith5.Play();
                    break;
            }
        }

        #region HandleInput


        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {

            PlayerIndex playerIndex;

            // Only the first logical gamer may answer the popup. The player that
            // actually provided the input is passed through to our Accepted and
            // Cancelled events, so they can tell which player triggered them.
            if (input.IsMenuSelect(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                // The event is raised before ExitScreen, so handlers run while the popup is still
                // on the stack.
                ExitScreen();
            }
            else if (input.IsMenuCancel(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                // Raise the cancelled event, then exit the message box.
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex)) ;

                ExitScreen();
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

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 2/3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            // For example, a 1280x720 viewport and 400x200 text place the text at (440, 260).
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            const int hPad = 32;
            const int vPad = 16;

            // With the numbers above, the box spans (408, 244) with size 464x232: 32 pixels wider
            // and 16 taller on each side.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)textSize.X + hPad * 2,
                                                          (int)textSize.Y + vPad * 2);

            // Fade the popup alpha during transitions.
            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();

                // Draw background square and font strings
                spriteBatch.Draw(gradientTexture, backgroundRectangle, color);
                spriteBatch.DrawString(font, message, textPosition, Color.Black * TransitionAlpha);

            spriteBatch.End();
        }

        #endregion
    }
}
