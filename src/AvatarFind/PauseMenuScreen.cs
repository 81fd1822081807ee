/*
 * Shows a pause overlay with Resume and Quit over the game and pauses the game's music while it is
 * open. Resume and the cancel button both clear IsPaused and close the overlay. Quit opens a
 * confirmation box, and accepting it records the score and round as a top-score entry, writes the
 * score table to storage, and reloads the background and main menu screens.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Extensions;
using SpynDoctor;

namespace AvatarFind
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Held only to build the top-score entry when a quit is confirmed.
        /// </summary>
        int score, round;

        Texture2D background;

        /// <summary>
        /// Static, so MenuScreen reads it to push every menu's entries down to Y 300. It is set in
        /// the constructor and cleared in OnCancel and when a quit is confirmed.
        /// </summary>
        public static bool IsPaused;

        public PauseMenuScreen(int score, int round) : base("")
        {
            IsPaused = true;

            this.score = score;
            this.round = round;

            // Only music the game controls is paused. Resume is wired to MenuScreen's
            // event-handler form of OnCancel, which calls the override below and then resumes
            // paused music.
            if (MediaPlayer.GameHasControl)
            {
                MediaPlayer.Pause(); // pause xbox music
            }
                                  // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume");
            MenuEntry quitGameMenuEntry = new MenuEntry("Quit");
            
            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
            
            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }
        public override void LoadContent()
        {
            background = ScreenManager.Game.Content.Load<Texture2D>("Backgrounds/pauseScreen");

            base.LoadContent();
        }

        /// <summary>
        /// Both the Resume entry and the cancel button reach this override, so IsPaused is cleared
        /// before the screen exits whichever way it is closed.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            IsPaused = false;

            base.OnCancel(playerIndex);
        }

        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(
                                                            "Are you sure you want to quit?");

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            // The box is added above this screen for the same controlling player; nothing happens
            // on quit until it is accepted.
            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // The score is recorded only when both a save device and the score table exist;
            // otherwise the game returns to the menu without saving.
            if (Engine.SaveDevice != null)
            {
                if (Engine.mScores != null)
                {
                    TopScoreEntry newEntry = new TopScoreEntry(
                        LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag(),
                        score, round);

                    Engine.mScores.addEntry(
                        0, newEntry,
                        Engine.mSyncManager);

                    Save();
                }
            }

            // Cleared before loading so the main menu's entries are laid out from Y 175 rather
            // than 300.
            IsPaused = false;
            LoadingScreen.Load(ScreenManager, false, null, new GameScreen[]
                {
                    new BackgroundScreen(),
                    new MainMenuScreen()
                });
        }
        void Save()
        {
            try
            {
                // Saving runs only when the device reports ready. Any exception while saving is
                // caught and dropped, so the quit still reaches the main menu.
                if (Engine.SaveDevice != null &&
                    Engine.SaveDevice.IsReady)
                {
                    Engine.SaveDevice.Save(
                        Engine.containerName,
                        Engine.storage_highscores, delegate(System.IO.Stream stream)
                        {
                            // Disposing the writer at the end of the delegate also closes the
                            // stream the save device passed in.
                            using (System.IO.BinaryWriter writer =
                                new System.IO.BinaryWriter(stream))
                            {
                                Engine.mScores.save(writer);
                            }
                        }
                        );
                }
            }
            catch { }
        }
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin();

            // The background is drawn first at its own size from the top-left corner, and the base
            // then draws the menu over it.
            ScreenManager.SpriteBatch.Draw(background, Vector2.Zero, Color.White);

            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
