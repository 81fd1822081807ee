using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarFind.Tests
{
    /// <summary>
    /// Private fields are reached by name through TestGame, so renaming one in GameplayScreen
    /// breaks these tests only when they run.
    /// </summary>
    public class GameplayTests
    {
        static List<Avatar> Avatars(GameplayScreen gameplay)
        {
            return (List<Avatar>)TestGame.Get(gameplay, "avatars");
        }

        static Avatar Winner(GameplayScreen gameplay)
        {
            // Throws if winnerIndex falls outside the avatar list.
            return Avatars(gameplay)[(int)TestGame.Get(gameplay, "winnerIndex")];
        }

        static float TimeLeft(GameplayScreen gameplay)
        {
            return (float)TestGame.Get(gameplay, "timeLeft");
        }

        static void PointCursorAt(TestGame game, GameplayScreen gameplay, Vector3 target, float offsetX)
        {
            // Projects the world point to screen pixels with the game's own camera and an identity
            // world matrix.
            Vector3 screen = game.Game.GraphicsDevice.Viewport.Project(target, GameplayScreen.projectionMatrix, GameplayScreen.viewMatrix, Matrix.Identity);
            Cursor cursor = (Cursor)TestGame.Get(gameplay, "cursor");
            // offsetX moves the cursor sideways in pixels, so a nonzero value aims beside the
            // target rather than at it.
            cursor.position = new Vector2(screen.X + offsetX, screen.Y);
        }

        /// <summary>
        /// Makes the pick the mode asks for: right, or as far from right as the rule allows.
        /// </summary>
        static void Pick(TestGame game, GameplayScreen gameplay, GameMode mode, bool right)
        {
            Avatar winner = Winner(gameplay);
            int winnerIndex = (int)TestGame.Get(gameplay, "winnerIndex");
            switch (mode)
            {
                case GameMode.Stampede:
                    int column = (int)TestGame.Get(gameplay, "winnerColumn");
                    // A wrong pick lands one column to the right, wrapping over four columns: with
                    // column 3, right takes 3 presses and wrong takes 0.
                    for (int i = 0; i < (right ? column : (column + 1) % 4); i++)
                        game.Press(Keys.Right);
                    // Waits for the winner to enter the band from -1.8 to -1.2 in Z. The 400-frame
                    // cap keeps a stuck round from hanging the test.
                    for (int i = 0; i < 400 && !(winner.position.Z < -1.2f && winner.position.Z > -1.8f); i++)
                        game.Step();
                    break;
                case GameMode.Sliders:
                    Func<Vector3> centre = () => (winner.BoundingBox.Min + winner.BoundingBox.Max) / 2;
                    // Wait until the winner is well on screen and not about to wrap.
                    for (int i = 0; i < 1200 && Math.Abs(centre().X) > 2.5f; i++)
                        game.Step();
                    // Offset 250 pixels to miss the winner.
                    PointCursorAt(game, gameplay, centre(), right ? 0 : 250);
                    break;
                case GameMode.Pong:
                    // Offset 300 pixels to miss the winner.
                    PointCursorAt(game, gameplay, winner.BoundingSphere.Center, right ? 0 : 300);
                    break;
                case GameMode.AroundTheWorld:
                    // A wrong pick takes one turn too many. Twenty frames after each press let the
                    // turn finish before the next one.
                    for (int i = 0; i < (right ? winnerIndex : winnerIndex + 1); i++)
                    {
                        game.Press(Keys.Right);
                        game.Step(20);
                    }
                    break;
                case GameMode.DNA:
                    // A right pick waits until the winner is within 0.15 of Z = 0, a wrong one
                    // until it is away. Either wait stops at 1200 frames.
                    Func<bool> inFront = () => Math.Abs(winner.position.Z) < 0.15f;
                    for (int i = 0; i < 1200 && inFront() != right; i++)
                        game.Step();
                    break;
            }
        }

        [Theory]
        [InlineData(GameMode.Stampede, true)]
        [InlineData(GameMode.Stampede, false)]
        [InlineData(GameMode.Sliders, true)]
        [InlineData(GameMode.Sliders, false)]
        [InlineData(GameMode.Pong, true)]
        [InlineData(GameMode.Pong, false)]
        [InlineData(GameMode.AroundTheWorld, true)]
        [InlineData(GameMode.AroundTheWorld, false)]
        [InlineData(GameMode.DNA, true)]
        [InlineData(GameMode.DNA, false)]
        public void ARightPickScoresAndAddsTimeAndAWrongPickCostsThePenalty(GameMode mode, bool right)
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                GameplayScreen gameplay = game.Round(game.Play(), mode);
                // The pick must act on the winner, not on whoever stands first in the list.
                // A redraw stays off round 5, whose difficulty popup would take the pick.
                while ((int)TestGame.Get(gameplay, "winnerIndex") == 0)
                {
                    TestGame.Set(gameplay, "currentRound", 1);
                    game.Round(gameplay, mode);
                }

                Pick(game, gameplay, mode, right);
                // Read just before Enter, so the wrong branch can expect exactly one frame (1/60
                // s) plus the 5 s penalty.
                float timeBefore = TimeLeft(gameplay);
                game.Press(Keys.Enter);

                if (right)
                {
                    // Read after the press, so the expected values use the state at the moment of
                    // the pick.
                    float bonusClock = (float)TestGame.Get(gameplay, "scoreTimer");
                    float timeAtPick = TimeLeft(gameplay);
                    // 1.6 s lets the score and the clock settle before the checks.
                    game.Seconds(1.6);
                    // Worked example: a bonus clock of 3.2 rounds up to 4, giving 400 + 4 * 20 =
                    // 480.
                    Assert.Equal(400 + (int)Math.Ceiling(bonusClock) * 20, (int)TestGame.Get(gameplay, "score"));
                    // Worked example: 12.3 s left rounds up to 13, plus 5 gives 18.
                    Assert.Equal((float)Math.Ceiling(timeAtPick) + 5f, TimeLeft(gameplay));
                    Assert.Equal(2, ((IList)TestGame.Get(TestGame.Get(gameplay, "floatingScores"), "scores")).Count);
                    // After a right pick the winner stands still while the others keep moving. In
                    // AroundTheWorld and DNA the others are not checked.
                    Assert.Equal(Vector3.Zero, Winner(gameplay).Velocity);
                    if (mode != GameMode.AroundTheWorld && mode != GameMode.DNA)
                        Assert.All(Avatars(gameplay).Where(a => !a.IsUser), a => Assert.NotEqual(Vector3.Zero, a.Velocity));
                }
                else
                {
                    // Worked example: 18.5 s before the pick gives 18.5 - 0.0167 - 5 ≈ 13.483,
                    // compared to three decimals.
                    Assert.Equal(timeBefore - 1f / 60 - 5f, TimeLeft(gameplay), 3);
                    Assert.Equal(0, (int)TestGame.Get(gameplay, "score"));
                }
            });
        }

        [Fact]
        public void RowsAdvanceOntoExactRowsAndTheCursorIsGreenOnlyNearThePickLine()
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                GameplayScreen gameplay = game.Round(game.Play(), GameMode.Rows);
                // After 2.5 s every avatar should sit exactly on one of the rows, which are 3
                // apart starting at -1.5.
                game.Seconds(2.5);
                Assert.All(Avatars(gameplay), a => Assert.Contains(a.position.Z, new[] { -1.5f, 1.5f, 4.5f, 7.5f }));

                Avatar winner = Winner(gameplay);
                for (int i = 0; i < (int)TestGame.Get(gameplay, "winnerColumn"); i++)
                    game.Press(Keys.Right);
                // The cursor colour is read from the first effect of its first mesh.
                BasicEffect cursorEffect = (BasicEffect)((Model)TestGame.Get(gameplay, "cursorModel")).Meshes[0].Effects[0];
                // The cursor is already on the winner's column, so only the winner's depth decides
                // the colour: -1.5 is on the pick line, -3 is off it.
                winner.position.Z = -1.5f;
                game.Step();
                Assert.Equal(Color.Green.ToVector3(), cursorEffect.DiffuseColor);
                winner.position.Z = -3f;
                game.Step();
                Assert.Equal(Color.Red.ToVector3(), cursorEffect.DiffuseColor);
            });
        }

        [Fact]
        public void StampedeAvatarsRunTheLoadedRunAnimation()
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                GameplayScreen gameplay = game.Round(game.Play(), GameMode.Stampede);
                Assert.All(Avatars(gameplay), a =>
                {
                    Assert.IsType<CustomAvatarAnimation.CustomAvatarAnimationPlayer>(a.Animation);
                    Assert.Same(a.RunAnimation, a.Animation);
                    Assert.Equal(TimeSpan.FromSeconds(1), a.Animation.Length);
                });
            });
        }

        [Fact]
        public void TheClockRunningOutEndsOnTheLoseScreenWhoseALeadsBackToTheMainMenu()
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                GameplayScreen gameplay = game.Play();
                // 1.5 s lets the trial message appear. Escape dismisses it, and 20 s of play then
                // runs the clock out.
                game.Seconds(1.5);
                Assert.NotNull(game.Box("trialMode"));
                game.Press(Keys.Escape);
                game.Seconds(20);
                Assert.NotNull(game.Top<LoseScreen>());
                // Losing records an entry for this gamertag in list 0.
                Assert.True(Engine.mScores.containsEntryForGamertag(0, PlayerIndex.One.Gamertag()));

                game.Press(Keys.Enter);
                game.Seconds(1);
                Assert.NotNull(game.Top<MainMenuScreen>());
                Assert.Null(game.Find<GameplayScreen>());
            });
        }

        /// <summary>
        /// Plays on from the round before the given one to the given one.
        /// </summary>
        static GameplayScreen StartRound(TestGame game, int round)
        {
            game.ToMainMenu();
            GameplayScreen gameplay = game.Play();
            TestGame.Set(gameplay, "currentRound", round - 1);
            // Pong is used only to have a round start. The round number is what the callers test.
            TestGame.Call(gameplay, "SetupGametype", GameMode.Pong);
            game.Step();
            return gameplay;
        }

        [Fact]
        public void RoundFiveOpensTheDifficultyPopup()
        {
            TestGame.Run(game =>
            {
                GameplayScreen gameplay = StartRound(game, 5);
                Assert.NotNull(game.Top<DifficultyPopupScreen>());
                // Reaching round 5 sets the difficulty modifier to 1.
                Assert.Equal(1, (int)TestGame.Get(gameplay, "mDifficultyMod"));
            });
        }

        [Fact]
        public void TheTrialEndsAtRoundTwentyFiveWithItsMessageAndGoesBackToTheMainMenu()
        {
            TestGame.Run(game =>
            {
                StartRound(game, 25);
                Assert.NotNull(game.Box("inGameBuy"));
                // Past the difficulty popup of round 25; X opens the marketplace, which buys
                // nothing, so the trial stays and the round gives way to the main menu.
                game.Press(Keys.Enter);
                game.Step(20);
                game.Press(Keys.X);
                game.Seconds(2);
                Assert.True(Guide.IsTrialMode);
                Assert.NotNull(game.Find<MainMenuScreen>());
                Assert.Null(game.Find<GameplayScreen>());
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RowsAndJailLineupComeUpOnlyInTheFullGame(bool trial)
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                GameplayScreen gameplay = game.Play();
                // The full game first enables the highscores, over the round.
                game.Seconds(3);
                if (game.Box("trialMode") != null)
                    game.Press(Keys.Escape);
                HashSet<GameMode> modes = new HashSet<GameMode>();
                // 150 forced round ends, each letting the next step draw a new mode. Round 1 and
                // 20 s on the clock keep the round popups and the lose screen out.
                for (int i = 0; i < 150; i++)
                {
                    TestGame.Set(gameplay, "currentRound", 1);
                    TestGame.Set(gameplay, "timeLeft", 20f);
                    TestGame.Set(gameplay, "roundComplete", true);
                    TestGame.Set(gameplay, "answeredWrong", true);
                    TestGame.Set(gameplay, "isSettingUpNewGame", false);
                    game.Step();
                    modes.Add(GameplayScreen.mode);
                }
                // The trial draws from 6 modes and the full game from 8. Rows and JailLineup make
                // up the difference.
                Assert.Equal(trial ? 6 : 8, modes.Count);
                Assert.Equal(!trial, modes.Contains(GameMode.Rows) && modes.Contains(GameMode.JailLineup));
            }, trial);
        }

        [Fact]
        public void PauseResumesTheRoundOrQuitsSavingTheScoreToTheMainMenu()
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                GameplayScreen gameplay = game.Round(game.Play(), GameMode.Pong);
                // A known score, so the check after quitting can show it was saved.
                TestGame.Set(gameplay, "score", 880);
                game.Press(Keys.P);
                game.Step(10);
                Assert.NotNull(game.Top<PauseMenuScreen>());
                game.Press(Keys.Enter);
                game.Seconds(1);
                Assert.Same(gameplay, game.Top<GameScreen>());
                // A sign-in during the round leaves the round's avatars out of menu mode.
                Guide.ShowSignIn(1, true);
                Assert.False(Avatar.isMenu);

                game.Press(Keys.P);
                game.Step(40);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Step(20);
                // Quitting from the pause menu first asks for confirmation in a message box.
                Assert.NotNull(game.Box(""));
                game.Press(Keys.Enter);
                game.Seconds(1.5);
                Assert.NotNull(game.Find<MainMenuScreen>());
                Assert.Equal(880, Engine.mScores.currentScoreForGamertag(0, PlayerIndex.One.Gamertag()));
                Assert.True(Engine.SaveDevice.FileExists(Engine.containerName, Engine.storage_highscores));

                // Menus lay out at their own height again: Options, through Extras.
                ExtrasTests.Choose(game, Keys.Left);
                ExtrasTests.Choose(game, Keys.Right);
                Assert.Equal(175f, ((List<MenuEntry>)TestGame.Get(game.Top<OptionsMenuScreen>(), "menuEntries"))[0].Position.Y);
            });
        }
    }
}
