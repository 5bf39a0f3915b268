/*
 * Declares a screen subclass whose only member forwards a network session to its base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

namespace Main
{
    class JoinPlayerScreen : JoinPlayerBaseScreen
    {
        /// <summary>
        /// Passes the session unchanged to the base constructor and adds no setup of its own.
        /// </summary>
        public JoinPlayerScreen(NetworkSession net) : base(net)
        { }
    }
}
