using System;
using Microsoft.Xna.Framework;

namespace AsLib
{
    /// <summary>
    /// Custom event argument which includes the index of the player who
    /// triggered the event.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }

        PlayerIndex playerIndex;
    }
}
