/*
 * Checks the opening sequence. The background sits under the press-start screen, and the
 * premade-avatar message is on top. Enter closes that message and leaves press-start on top, and a
 * second Enter raises the start message box.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarFind.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameOpensOnPressStartWithThePremadeAvatarMessageThenEnterAsksToSignIn()
        {
            TestGame.Run(game =>
            {
                game.Step(5);
                GameScreen[] screens = game.Screens.GetScreens();
                Assert.IsType<BackgroundScreen>(screens[0]);
                Assert.IsType<PressStartScreen>(screens[1]);
                Assert.Equal("premadeAvatar", TestGame.Get(game.Top<MessageBoxScreen>(), "screenThatWereFrom"));

                game.Press(Keys.Enter);
                game.Step(20);
                Assert.IsType<PressStartScreen>(game.Top<GameScreen>());

                game.Press(Keys.Enter);
                game.Step(2);
                // The start box may sit beneath other screens, so the test searches the whole
                // stack instead of checking only the top.
                Assert.Contains(game.Screens.GetScreens().OfType<MessageBoxScreen>(),
                    box => (string)TestGame.Get(box, "screenThatWereFrom") == "start");
            });
        }
    }
}
