using System;
using Microsoft.Xna.Framework;

namespace AvatarFind
{
    /// <summary>
    /// Popup shown when the clock runs out, with the final score and round. The score and stats
    /// have already been saved; A or B goes back to the main menu, as the pause menu's Quit does.
    /// </summary>
    class LoseScreen : MessageBoxScreen
    {
        public LoseScreen(int score, int round)
            : base("Time's up!\nScore: " + score + "\nRound: " + round + "\nPress A to return to the main menu.", false, "lose")
        {
            Accepted += BackToMainMenu;
            Cancelled += BackToMainMenu;
        }

        void BackToMainMenu(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, new GameScreen[]
                {
                    new BackgroundScreen(),
                    new MainMenuScreen()
                });
        }
    }
}
