/*
 * A popup tutorial shown as three consecutive pages, each a separate screen instance chosen by the
 * page number passed to the constructor. Accepting or cancelling both raise the matching event and
 * then advance: pages 1 and 2 push the next page and close themselves, and the last page turns the
 * tutorial flag off and writes the options to storage before closing. Draw dims the screens behind
 * the popup and centres the message on a padded background texture.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using AvatarFind;
using Extensions;

using System.IO;
using System.Globalization;

namespace AvatarFind
{
    class TutorialScreen : GameScreen
    {
        string message;
        Texture2D gradientTexture;

        /// <summary>
        /// Raised before the screen moves on, with the index of the player who pressed the button;
        /// no handler is required.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        /// <summary>
        /// Selects the message in the constructor and what HandleInput does next; any value other
        /// than 1 or 2 is treated as the last page.
        /// </summary>
        int page = 1;

        public TutorialScreen(int page)
        {
            this.page = page;

            if (page == 1)
            {
                message = "The goal of the game is to find your avatar.\nUse the Left Thumbstick or DPad to move.\nFind your avatar and press A to select them.\nRight answers = time bonus, wrong = time penalty!";
            }
            else if (page == 2)
            {
                message = "Most modes let you speed things up. If you see\nthe triggers displayed in the bottom-left then\nyou can increase the speed. Hold the trigger to\ndouble speed, release to return to normal.";
            }
            else if (page == 3)
            {
                message = "Finally, quicker answers = more points!\nOver time, the time bonus you get for right\nanswers decreases so instead of +5 seconds\nyou might only get +2! Good luck...";
            }

            // As a popup, the screens underneath stay visible and are dimmed by Draw instead of
            // being replaced.
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            gradientTexture = content.Load<Texture2D>("Textures/popup");
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                // The next page is added before this one exits, so there is always a tutorial
                // screen on top during the handover.
                if (page == 1)
                {
                    ScreenManager.AddScreen(new TutorialScreen(2), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                     ExitScreen();
                }
                else if (page == 2)
                {
                    ScreenManager.AddScreen(new TutorialScreen(3), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                    ExitScreen();
                }
                else
                {
                     // Cleared before saving so the written file records that the tutorial has
                     // been seen.
                     OptionsMenuScreen.showTutorial = false;

                     // Any exception from starting the save is swallowed, and the screen exits
                     // either way; if no ready save device exists nothing is written, but the flag
                     // stays cleared in memory.
                     try
                     {
                         if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady)
                         {
                             // Writes three lines in order (sfx volume, music volume, tutorial
                             // flag); whatever reads this container back has to use the same
                             // order.
                             Engine.SaveDevice.SaveAsync(Engine.containerName, Engine.storage_options, stream =>
                             {
                                 using (StreamWriter writer = new StreamWriter(stream))
                                 {
                                     // Invariant culture keeps the decimal separator the same
                                     // regardless of the console's regional settings.
                                     writer.WriteLine(OptionsMenuScreen.sfxVolume.ToString(CultureInfo.InvariantCulture));
                                     writer.WriteLine(OptionsMenuScreen.musicVolume.ToString(CultureInfo.InvariantCulture));
                                     writer.WriteLine(OptionsMenuScreen.showTutorial);
                                 }
                             });
                         }
                     }
                     catch
                     {
                     }

                     ExitScreen();
                }
            }
            else if (input.IsMenuCancel(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                // Cancel behaves exactly like accept apart from the event raised, so the tutorial
                // cannot be left before its last page.
                if (page == 1)
                {
                    ScreenManager.AddScreen(new TutorialScreen(2), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                     ExitScreen();
                }
                else if (page == 2)
                {
                    ScreenManager.AddScreen(new TutorialScreen(3), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                    ExitScreen();
                }
                else
                {
                     OptionsMenuScreen.showTutorial = false;

                     try
                     {
                         if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady)
                         {
                             Engine.SaveDevice.SaveAsync(Engine.containerName, Engine.storage_options, stream =>
                             {
                                 using (StreamWriter writer = new StreamWriter(stream))
                                 {
                                     writer.WriteLine(OptionsMenuScreen.sfxVolume.ToString(CultureInfo.InvariantCulture));
                                     writer.WriteLine(OptionsMenuScreen.musicVolume.ToString(CultureInfo.InvariantCulture));
                                     writer.WriteLine(OptionsMenuScreen.showTutorial);
                                 }
                             });
                         }
                     }
                     catch
                     {
                     }

                     ExitScreen();
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;


            // Darkens everything behind the popup to at most two thirds opacity, scaled by the
            // transition.
            ScreenManager.FadeBackBufferToColor(Color.Black, TransitionAlpha * 2.0f / 3.0f);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 messageSize = font.MeasureString(message);
            // Centres the text: a 400×120 message on a 1280×720 viewport lands at (440, 300).
            Vector2 messagePos = (viewportSize - messageSize) / 2;


            // Pads the background 32 pixels on each side and 16 above and below; for the example
            // above that gives a rectangle at (408, 284) sized 464×152.
            Rectangle backgroundRect = new Rectangle(
                                            (int)messagePos.X - 32,
                                            (int)messagePos.Y - 16,
                                            (int)messageSize.X + 64,
                                            (int)messageSize.Y + 32);

            Color fadeColor = Color.White * TransitionAlpha;

            spriteBatch.Begin();

            spriteBatch.Draw(gradientTexture, backgroundRect, fadeColor);

            // The message is drawn in black over the popup texture, faded with the same transition
            // alpha as the background.
            spriteBatch.DrawString(font, message, messagePos, Color.Black * TransitionAlpha);

            spriteBatch.End();
        }
    }
}
