// Stand-in for the console's gamer-services component: it starts a session in which nobody
// is signed in, and hands the avatar renderer its graphics device.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            Gamer.SignedInGamers.Clear();
        }

        public override void Initialize()
        {
            AvatarRenderer.GraphicsDevice = Game.GraphicsDevice;
            base.Initialize();
        }
    }
}
