using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace AvatarFind
{
    /// <summary>
    /// Base class for screens that contain a menu of options.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        //Sound Effects
        SoundEffect menuUp;
        SoundEffect menuDown;
        SoundEffect menuSelect;
        SoundEffect menuBack;

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        List<MenuEntry> menuEntries = new List<MenuEntry>();

        int selectedEntry;
        string menuTitle;

        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            // Half-second transitions drive TransitionPosition, which UpdateMenuEntryLocations and
            // Draw use to slide the entries and title.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            // All four sounds must be loaded before HandleInput runs, because every menu move,
            // select or cancel plays one of them.
            menuUp = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuUp");
            menuDown = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuDown");
            menuBack = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuBack");
            menuSelect = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuSelect");

            base.LoadContent();
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Move to the previous menu entry?
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Moving up from the first entry wraps to the last. The selection indexes
                // menuEntries directly, so derived screens must add at least one entry.
                selectedEntry--;
                // Volume comes from the options screen; pitch and pan stay at 0.
                menuUp.Play(OptionsMenuScreen.sfxVolume, 0.0f, 0.0f);
                
                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;
                menuDown.Play(OptionsMenuScreen.sfxVolume, 0.0f, 0.0f);
                
                // Moving down past the last entry wraps back to index 0.
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

           PlayerIndex playerIndex;

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // The entry's handler runs before the sound. The sound still plays if the handler
                // exits this screen or adds another.
                OnSelectEntry(selectedEntry, playerIndex);
                menuSelect.Play(OptionsMenuScreen.sfxVolume, 0.0f, 0.0f);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // OnCancel is virtual, so overrides such as the pause menu's run here before the
                // back sound.
                OnCancel(playerIndex);
                menuBack.Play(OptionsMenuScreen.sfxVolume, 0.0f, 0.0f);
            }
        }


        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            // Raises the chosen entry's Selected event for the player who pressed.
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);

            // Resumes only music this game paused. When the player's own soundtrack has control,
            // GameHasControl is false and it is left alone.
            if (MediaPlayer.GameHasControl && MediaPlayer.State == MediaState.Paused)
            {
                MediaPlayer.Resume();
            }
        }

        /// <summary>
        /// Allows the screen the chance to position the menu entries. By default
        /// all menu entries are lined up in a vertical list, but derived classes
        /// can either tweak that layout or replace it entirely.
        /// </summary>
        protected virtual void UpdateMenuEntryLocations()
        {
            // Squaring eases the slide. At TransitionPosition 0.5 the offset is 0.25, so entries
            // sit 64 px left while transitioning on, or 128 px right while transitioning off.
            // While the pause menu's static flag is set, every menu starts at Y 300 instead of
            // 175.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // start at Y = 175; each X value is generated per entry
            Vector2 position = new Vector2(0f, (PauseMenuScreen.IsPaused) ? 300 : 175);

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // each entry is to be centered horizontally
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - menuEntry.GetWidth(this) / 2;

                // Entries slide in from the left and leave to the right, twice as far.
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                // set the entry's position
                menuEntry.Position = position;
                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this);
            }
        }


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Runs the base update first so IsActive and the transition state are current for the
            // highlight below.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only an active screen highlights its selection, so a covered menu shows none.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // make sure our entries are in the right place before we draw them
            UpdateMenuEntryLocations();

            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            spriteBatch.Begin();

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, isSelected, gameTime);
            }

            // make the menu slide into place during transitions, using a
            // power curve to make things look more interesting
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Draw the menu title
            Vector2 titlePosition = new Vector2(graphics.Viewport.Width / 2, 80);
            // With the origin at half the text size, the title is centred on titlePosition.
            Vector2 titleOrigin = font.MeasureString(menuTitle) / 2;
            // Multiplying by TransitionAlpha fades the title with the screen.
            Color titleColor = Color.Silver * TransitionAlpha;
            float titleScale = 1.25f;

            // The title rises by up to 100 px. An offset of 0.25 lifts it 25 px.
            titlePosition.Y -= transitionOffset * 100;

            spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor, 0,
                                   titleOrigin, titleScale, SpriteEffects.None, 0);

            spriteBatch.End();
        }

        
    }
}
