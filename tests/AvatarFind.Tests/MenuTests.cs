using System.IO;
using System.Linq;
using EasyStorage;
using Extensions;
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
                Assert.NotNull(game.ToMainMenu());
                Assert.Equal(System.Environment.UserName, Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One].Gamertag);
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
                Assert.NotNull(game.ToMainMenu(signIn: false));
                Assert.True(Engine.NoProfile);
                Assert.Null(Engine.SaveDevice);
                Assert.False(Engine.highscoresEnabled);
                Assert.NotNull(game.Box(""));
            });
        }
    }
}
