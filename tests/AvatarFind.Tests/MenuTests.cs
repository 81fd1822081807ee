/*
 * Drives the running game with simulated key presses through the sign-in flow and the main menu,
 * then checks the static state on Engine, Avatar and BackgroundScreen and the screens on the
 * stack. Every test goes through TestGame.Run, which builds a fresh game and resets that static
 * state first, so no test sees another's profile, scores or animations. Most tests reach the menu
 * through ToMainMenu, and their later frame counts assume where it leaves the menu. Reflection
 * reads private fields such as currentSelection, foundScores and _shouldExit.
 */
using System;
using System.IO;
using System.Linq;
using EasyStorage;
using Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarFind.Tests
{
    public class MenuTests
    {
        [Fact]
        public void SigningInAndChoosingStorageReachesTheMainMenuWithANewHighscoreList()
        {
            TestGame.Run(game =>
            {
                // The default path signs in and chooses storage, so a gamertag, a save device and
                // a score list must exist, while highscores are still expected to stay off.
                Assert.NotNull(game.ToMainMenu());
                Assert.Equal(Environment.UserName, Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.NotNull(Engine.SaveDevice);
                Assert.NotNull(Engine.mScores);
                Assert.False(Engine.highscoresEnabled);
            });
        }

        [Fact]
        public void GoingOnWithoutAProfileReachesTheMainMenuWithHighscoresOff()
        {
            TestGame.Run(game =>
            {
                // Escape at the sign-in prompt skips the storage step in ToMainMenu, so no save
                // device is chosen.
                Assert.NotNull(game.ToMainMenu(signIn: false));
                Assert.True(Engine.NoProfile);
                Assert.Null(Engine.SaveDevice);
                Assert.False(Engine.highscoresEnabled);
                Assert.NotNull(game.Box(""));
            });
        }

        [Fact]
        public void XOnThePressStartScreenSaysYesItIsForTheShownControllerAndSignsInOtherwise()
        {
            TestGame.Run(game =>
            {
                // Five frames let the premade-avatar message appear, Enter closes it, and fifteen
                // frames let it finish closing before X reaches the press-start screen.
                game.Step(5);
                game.Press(Keys.Enter);
                game.Step(15);
                game.Press(Keys.X);
                Assert.NotNull(game.Box("startAvatar"));
                game.Press(Keys.Enter);
                game.Step(15);

                // With the menu pointed at controller Two, the same X has to take the sign-in path
                // and sign player One in.
                Avatar.menuPlayerIndex = PlayerIndex.Two;
                game.Press(Keys.X);
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
            });
        }

        [Fact]
        public void ASignedInPlayerGetsTheSavedHighscoreListBack()
        {
            TestGame.Run(game =>
            {
                // The saved list is written before the game signs in, under the container and file
                // names the game loads from, so a loaded entry can only come from this file.
                SpynDoctor.TopScoreListContainer saved = new SpynDoctor.TopScoreListContainer(1, 1000);
                saved.addEntry(0, new SpynDoctor.TopScoreEntry("Saved Player", 1234, 7), null);
                Directory.CreateDirectory(Path.Combine(game.SaveFolder, Engine.containerName));
                using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(game.SaveFolder, Engine.containerName, Engine.storage_highscores))))
                    saved.save(writer);

                game.ToMainMenu();
                // Reading the saved gamertag's score on board 0 shows that the file was loaded
                // rather than a new list being made.
                Assert.Equal(1234, Engine.mScores.currentScoreForGamertag(0, "Saved Player"));
            });
        }

        [Fact]
        public void TheMainMenuOpensExtrasLeftKeepsHighscoresShutInTheTrialAndExitsDown()
        {
            TestGame.Run(game =>
            {
                MainMenuScreen menu = game.ToMainMenu();
                // Left is held over both frames and Enter is added on the second, which must land
                // on Extras and open it.
                game.Step(1, Keys.Left);
                game.Step(1, Keys.Left, Keys.Enter);
                Assert.NotNull(game.Top<ExtrasScreen>());
                game.Press(Keys.Escape);
                game.Step(5);

                // Right is held for four frames and Enter is pressed on the last. In the trial the
                // selection must not rest on Highscores, and no highscore screen may open.
                game.Step(3, Keys.Right);
                game.Step(1, Keys.Right, Keys.Enter);
                Assert.NotEqual("Highscores", TestGame.Get(menu, "currentSelection").ToString());
                Assert.Null(game.Find<HighscoreScreen>());

                game.Step(1, Keys.Down);
                game.Step(1, Keys.Down, Keys.Enter);
                Assert.NotNull(game.Box("exit"));
                // Ten frames let the exit box open before Enter confirms it. Confirming sets the
                // game's private _shouldExit flag.
                game.Step(10);
                game.Press(Keys.Enter);
                Assert.True((bool)TestGame.Get(game.Game, "_shouldExit"));
            });
        }

        [Fact]
        public void TheMainMenuShowsTheCurrentAndTargetHighscores()
        {
            TestGame.Run(game =>
            {
                MainMenuScreen menu = game.ToMainMenu();
                // The leader is at 5000 and the signed-in player at 2400, both on board 0, and
                // both are added after the menu is already up.
                Engine.mScores.addEntry(0, new SpynDoctor.TopScoreEntry("Leader", 5000, 20), null);
                Engine.mScores.addEntry(0, new SpynDoctor.TopScoreEntry(PlayerIndex.One.Gamertag(), 2400, 9), null);
                // 1.5 s is 90 frames (1.5 × 60, rounded up), which gives the menu time to find its
                // scores. The player's own 2400 becomes currentScore and the 5000 above it becomes
                // targetScore.
                game.Seconds(1.5);
                Assert.True((bool)TestGame.Get(menu, "foundScores"));
                Assert.Equal(2400, (int)TestGame.Get(menu, "currentScore"));
                Assert.Equal(5000, (int)TestGame.Get(menu, "targetScore"));
            });
        }

        [Fact]
        public void XInTheTrialOffersThePurchaseWhoseMarketplaceBuysNothing()
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                // In the trial, X on the main menu offers the purchase. A second X answers it, and
                // since the marketplace buys nothing the game stays in trial mode.
                game.Press(Keys.X);
                Assert.NotNull(game.Box("buy"));
                game.Step(15);
                game.Press(Keys.X);
                game.Step(15);
                Assert.Null(game.Box("buy"));
                Assert.True(Guide.IsTrialMode);
            });
        }

        [Fact]
        public void HoldingUpPlaysTheMenuReactionOnceUntilItEnds()
        {
            TestGame.Run(game =>
            {
                game.ToMainMenu();
                IAvatarAnimation pointUp = BackgroundScreen.animations[0];
                // The idle animation plays out first.
                while (BackgroundScreen.blendedAnimation.TargetAnimation != null)
                    game.Step();
                // Each frame of held Up advances the reaction by exactly one Frame (frame 3 gives
                // 3 × 1/60 s), so holding the key never restarts it.
                for (int i = 1; i <= 15; i++)
                {
                    game.Step(1, Keys.Up);
                    Assert.Same(pointUp, BackgroundScreen.blendedAnimation.TargetAnimation);
                    // One frame of the reaction a frame.
                    Assert.Equal(TimeSpan.FromTicks(TestGame.Frame.Ticks * i), pointUp.CurrentPosition);
                }
                // Once Up is let go, the reaction plays to its end and then the target clears,
                // leaving its position at Length.
                while (BackgroundScreen.blendedAnimation.TargetAnimation == pointUp)
                    game.Step();
                Assert.Null(BackgroundScreen.blendedAnimation.TargetAnimation);
                Assert.Equal(pointUp.Length, pointUp.CurrentPosition);
            });
        }
    }
}
