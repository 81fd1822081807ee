/*
 * Builds the game mode menu: six entries are created, each wired to its own handler and added in
 * display order. Every handler takes the same two steps: it clears Avatar.isMenu, then hands a new
 * GameplayScreen to LoadingScreen.Load along with the player index that picked the entry. The
 * order of the Add calls fixes the order in which the entries appear.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarFind
{
    internal class GameModeScreen
        : MenuScreen
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameModeScreen() : base("Game Mode")
        {

            // Each entry is subscribed before it is added, so its Selected event already has a
            // handler when the menu first shows it.
            MenuEntry rowsMenuEntry = new MenuEntry("Rows");
            rowsMenuEntry.Selected += RowsMenuEntrySelected;

            MenuEntry pongMenuEntry = new MenuEntry("Pong");
            pongMenuEntry.Selected += PongMenuEntrySelected;

            MenuEntry stampedeMenuEntry = new MenuEntry("Stampede");
            stampedeMenuEntry.Selected += StampedeMenuEntrySelected;

            MenuEntry jailMenuEntry = new MenuEntry("Jail Lineup");
            jailMenuEntry.Selected += JailMenuEntrySelected;

            MenuEntry worldMenuEntry = new MenuEntry("Around the World");
            worldMenuEntry.Selected += WorldMenuEntrySelected;

            MenuEntry slidersMenuEntry = new MenuEntry("Sliders");
            slidersMenuEntry.Selected += SlidersMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(rowsMenuEntry);
            MenuEntries.Add(pongMenuEntry);
            MenuEntries.Add(stampedeMenuEntry);
            MenuEntries.Add(jailMenuEntry);
            MenuEntries.Add(worldMenuEntry);
            MenuEntries.Add(slidersMenuEntry);
        }

        /// <summary>
        /// Event handler for when the rows mode is selected.
        /// </summary>
        void RowsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Avatar.isMenu is set to false before the load call, so it already reads false when
            // the new GameplayScreen is built and handed over.
            Avatar.isMenu = false;
            // Passes on the controller that chose the entry, taken from the event args, rather
            // than a fixed player index.
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new GameplayScreen());
        }

        void PongMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Avatar.isMenu = false;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new GameplayScreen());

        }
        void StampedeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Avatar.isMenu = false;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new GameplayScreen());

        }
        void JailMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Avatar.isMenu = false;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new GameplayScreen());

        }

        /// <summary>
        /// Like the other handlers, this builds a fresh GameplayScreen on every selection instead
        /// of reusing one.
        /// </summary>
        void WorldMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Avatar.isMenu = false;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new GameplayScreen());

        }
        void SlidersMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Avatar.isMenu = false;
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                                   new GameplayScreen());

        }
    }
}
