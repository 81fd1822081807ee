using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Extensions
{
    /// <summary>
    /// This static class is used to access information for gamers that are currently
    /// actively playing our game.
    /// </summary>
    public static class LogicalGamer
    {
        #region Initialize

        /// <summary>
        /// Stores what player indices are used for identifying logical gamers.
        /// </summary>
        static readonly PlayerIndex[] playerIndices =
            { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four, };

        /// <summary>
        /// Tracks what controllers are being use to play the game.
        /// </summary>
        static bool[] isControllerActive = new bool[4];

        #endregion

        #region Accessors
        /// <summary>
        /// Returns whether a controller attached to the specified player index is currently
        /// being used to play the game.
        /// </summary>
        public static bool IsControllerActive(LogicalGamerIndex index)
        {
            // The array is indexed by physical controller, so the logical gamer is mapped to its
            // controller first.
            return isControllerActive[(int)playerIndices[(int)index]];
        }

        /// <summary>
        /// Marks a controller attached to the specified player index as being used to play
        /// the game.
        /// </summary>
        public static void ActivateController(
            PlayerIndex playerIndex, bool isActive)
        {
            // Indexed by the physical PlayerIndex, not by a logical gamer slot.
            isControllerActive[(int)playerIndex] = isActive;
        }

        /// <summary>
        /// Returns the player index attached to a logical gamer.
        /// </summary>
        public static PlayerIndex GetPlayerIndex(
            LogicalGamerIndex index)
        {
            // Returns PlayerIndex One to Four in order until SetPlayerIndex remaps a slot.
            return playerIndices[(int)index];
        }

        /// <summary>
        /// Maps a player index to a logical gamer index for some number of gamers.
        /// </summary>
        public static void SetPlayerIndex(LogicalGamerIndex gamerIndex,
            PlayerIndex playerIndex)
        {
            // The array reference is readonly but its elements are not. Nothing stops two logical
            // gamers mapping to the same controller.
            playerIndices[(int)gamerIndex] = playerIndex;
        }

        #endregion
    }
}
