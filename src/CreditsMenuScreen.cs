/*
 * Declares a credits screen that adds nothing to its base class; its empty constructor only runs
 * the base constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using AsLib;
using DorvaBex.Main.Localization;
namespace Main
{
    internal class CreditsMenuScreen : CreditsMenuBaseScreen
    {
        public CreditsMenuScreen()
        {
        }
    }
}
