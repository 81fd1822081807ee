/*
 * A menu screen that lays out four entries around the title-safe area (Stats at the top, Options
 * on the right, Back at the bottom, Credits on the left) and picks one from the direction
 * currently held on player one's stick or DPad. LoadContent measures the text and fixes the entry
 * positions once. Each frame, HandleInput sets the selection and starts a matching animation on
 * the shared BackgroundScreen avatar, then A activates the selection or B leaves. Draw shows only
 * faded labels while the screen is transitioning, then adds the current and target scores and
 * highlights the selected entry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using AvatarFind;
using Extensions;

namespace AvatarFind
{
    class ExtrasScreen : GameScreen
    {
        /// <summary>
        /// None means no direction is held; A does nothing while the selection is None.
        /// </summary>
        private enum CurrentSelection
        {
            None,
            Stats,
            Options,
            Credits,
            Back
        }
        /// <summary>
        /// Text scale for the four menu labels; LoadContent multiplies measured widths by it so the
        /// centred entries line up with how Draw renders them.
        /// </summary>
        const float scale = 1.5f;

        SoundEffect menuMove;
        SoundEffect menuSelect;

        CurrentSelection currentSelection;

        /// <summary>
        /// Both scores come from the constructor and are only displayed here; currentScore ==
        /// targetScore turns the target green in Draw.
        /// </summary>
        int currentScore;
        int targetScore;

        /// <summary>
        /// Cached in LoadContent so Draw can right-align the target score and its caption without
        /// measuring every frame.
        /// </summary>
        Vector2 targetScoreSize;
        Vector2 targetScoreSizeString;

        /// <summary>
        /// Indexed 0 = Stats (top), 1 = Options (right), 2 = Back (bottom), 3 = Credits (left),
        /// matching the DrawString calls in Draw.
        /// </summary>
        Vector2[] menuPositions = new Vector2[4];

        public ExtrasScreen(int current, int target)
        {
            targetScore = target;
            currentScore = current;
        }

        public override void LoadContent()
        {
            targetScoreSize = ScreenManager.Font.MeasureString(targetScore.ToString());
            targetScoreSizeString = ScreenManager.Font.MeasureString("Target highscore");

            menuMove = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuUp");
            menuSelect = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuSelect");

            Rectangle titleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            Vector2 statsSize = ScreenManager.Font.MeasureString("Stats");
            // Centres the scaled label horizontally: with a safe-area centre X of 640 and a
            // measured width of 60, X = 640 - 60 * 1.5 / 2 = 595.
            menuPositions[0] = new Vector2(titleSafeArea.Center.X - (statsSize.X * scale / 2), titleSafeArea.Y + 50);

            Vector2 hsSize = ScreenManager.Font.MeasureString("Highscores");
            menuPositions[1] = new Vector2(titleSafeArea.Right - hsSize.X - 200, titleSafeArea.Center.Y);

            Vector2 backSize = ScreenManager.Font.MeasureString("Back");
            // Sits 85 pixels above the safe-area bottom (35 + 50).
            menuPositions[2] = new Vector2(titleSafeArea.Center.X - (backSize.X * scale / 2), (titleSafeArea.Bottom - 35) - 50);

            menuPositions[3] = new Vector2(titleSafeArea.Left + 200, titleSafeArea.Center.Y);
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Cast to int because CurrentGamePadStates is indexed by the player number when
            // reading the stick and DPad below.
            int currentPlayer = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);

            // A and B are edge-triggered (new presses), while the direction checks below read held
            // state, so the selection is live every frame and A acts on whatever direction is held
            // at the moment it is pressed.
            if (input.IsNewButtonPress(Buttons.A, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                switch (currentSelection)
                {
                    case CurrentSelection.Stats:
                        menuSelect.Play();
                        ScreenManager.AddScreen(new StatsScreen(), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        break;
                    case CurrentSelection.Back:
                        ExitScreen();
                        break;
                    case CurrentSelection.Options:
                        menuSelect.Play();
                        ScreenManager.AddScreen(new OptionsMenuScreen(), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        break;
                    case CurrentSelection.Credits:
                        menuSelect.Play();
                        ScreenManager.AddScreen(new CreditsScreen(), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
                        break;
                }
            }
            else if (input.IsNewButtonPress(Buttons.B, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex))
            {
                ExitScreen();
            }

            // The chain tests up, down, left, right in that order, so a diagonal resolves to the
            // vertical entry; ±0.5 is the stick deflection needed to count as a direction.
            if (input.CurrentGamePadStates[currentPlayer].ThumbSticks.Left.Y >= 0.5f
                    ||
                    input.CurrentGamePadStates[currentPlayer].IsButtonDown(Buttons.DPadUp))
            {
                // Stats is selectable only when a save device exists. Otherwise holding up still
                // takes this branch, so no other direction is tested and currentSelection keeps
                // its previous value.
                if (Engine.SaveDevice != null)
                {
                    // Each direction plays its own entry of BackgroundScreen.animations (0 up, 1
                    // down, 2 left, 3 right, 4 idle), but only when no animation is already
                    // targeted, so holding a direction does not restart it every frame.
                    BackgroundScreen.avatar.loopAnimation = false;
                    if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
                        BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[0]);

                    // Because this runs every frame while the direction is held, the move sound is
                    // played only on the frame the selection actually changes.
                    if (currentSelection != CurrentSelection.Stats)
                        menuMove.Play();

                    currentSelection = CurrentSelection.Stats;

                }
            }
            else if (input.CurrentGamePadStates[currentPlayer].ThumbSticks.Left.Y <= -0.5f
                    ||
                    input.CurrentGamePadStates[currentPlayer].IsButtonDown(Buttons.DPadDown))
            {
                BackgroundScreen.avatar.loopAnimation = false;
                if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
                    BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[1]);

                if (currentSelection != CurrentSelection.Back)
                    menuMove.Play();

                currentSelection = CurrentSelection.Back;

            }
            else if (input.CurrentGamePadStates[currentPlayer].ThumbSticks.Left.X <= -0.5f
                        ||
                        input.CurrentGamePadStates[currentPlayer].IsButtonDown(Buttons.DPadLeft))
            {
                BackgroundScreen.avatar.loopAnimation = false;
                if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
                    BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[2]);
                if (currentSelection != CurrentSelection.Credits)
                    menuMove.Play();

                currentSelection = CurrentSelection.Credits;

            }
            else if (input.CurrentGamePadStates[currentPlayer].ThumbSticks.Left.X >= 0.5f
                        ||
                        input.CurrentGamePadStates[currentPlayer].IsButtonDown(Buttons.DPadRight))
            {
                BackgroundScreen.avatar.loopAnimation = false;
                if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
                    BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[3]);
                if (currentSelection != CurrentSelection.Options)
                    menuMove.Play();

                currentSelection = CurrentSelection.Options;
            }
            else
            {
                // With the stick at rest and no DPad held, the selection drops back to None and
                // the idle animation (index 4) is started.
                BackgroundScreen.avatar.loopAnimation = false;
                if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
                    BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[4]);
                currentSelection = CurrentSelection.None;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // Multiplying by TransitionAlpha fades the labels in and out with the screen
            // transition.
            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();

            Rectangle titleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

            // While the screen is still transitioning only the plain labels are drawn; scores,
            // captions and highlighting appear only once TransitionAlpha reaches 1.
            if (TransitionAlpha < 1)
            {
                spriteBatch.DrawString(ScreenManager.Font, "Stats", menuPositions[0], color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(ScreenManager.Font, "Options", menuPositions[1], color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(ScreenManager.Font, "Back", menuPositions[2], color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(ScreenManager.Font, "Credits", menuPositions[3], color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }
            else
            {
                if (Engine.highscoresEnabled)
                {
                    spriteBatch.DrawString(ScreenManager.Font, currentScore.ToString(), new Vector2(titleSafeArea.X + 10, titleSafeArea.Y + 50), Color.Lime, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);
                    // Right-aligned using the cached width times the 1.25 draw scale, 10 pixels in
                    // from the safe-area edge; lime when the current score equals the target, red
                    // otherwise.
                    spriteBatch.DrawString(ScreenManager.Font, targetScore.ToString(), new Vector2(titleSafeArea.Right - (targetScoreSize.X * 1.25f) - 10, titleSafeArea.Y + 50),
                        currentScore == targetScore ? Color.Lime : Color.Red, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);
                }
                else
                {
                    spriteBatch.DrawString(ScreenManager.Font, "--", new Vector2(titleSafeArea.X + 10, titleSafeArea.Y + 50), Color.Red, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(ScreenManager.Font, "--", new Vector2(titleSafeArea.Right
                        - (ScreenManager.Font.MeasureString("--")).X - 10, titleSafeArea.Y + 50), Color.Red, 0, Vector2.Zero, 1.25f, SpriteEffects.None, 0);
                }

                // Stats is greyed out without a save device, matching HandleInput, which will not
                // select it in that case.
                if (Engine.SaveDevice == null)
                    spriteBatch.DrawString(ScreenManager.Font, "Stats", menuPositions[0], Color.Gray, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                else
                    spriteBatch.DrawString(ScreenManager.Font, "Stats", menuPositions[0], currentSelection == CurrentSelection.Stats ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(ScreenManager.Font, "Options", menuPositions[1], currentSelection == CurrentSelection.Options ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(ScreenManager.Font, "Back", menuPositions[2], currentSelection == CurrentSelection.Back ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.DrawString(ScreenManager.Font, "Credits", menuPositions[3], currentSelection == CurrentSelection.Credits ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

                spriteBatch.DrawString(ScreenManager.Font, "Current highscore", new Vector2(titleSafeArea.X + 10, titleSafeArea.Y + 10), Color.White);

                spriteBatch.DrawString(ScreenManager.Font, "Target highscore", new Vector2(titleSafeArea.Right
                    - targetScoreSizeString.X - 10, titleSafeArea.Y + 10), Color.White);
                
            }

            spriteBatch.End();

        }
    }
}
