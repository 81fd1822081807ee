using System;
using Microsoft.Xna.Framework;

namespace AvatarFind
{
    /// <summary>
    /// Event arguments that say which player raised the event.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }
}
