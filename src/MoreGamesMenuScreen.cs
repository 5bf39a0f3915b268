/*
 * Fills the game list after the base LoadContent has run. List order sets both the first screen
 * shown and the Next/Prev cycle.
 */
using System.Collections.Generic;
using DorvaBex.Main.Localization;
using AsLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Main.Game00;

namespace Main
{
    class MoreGamesMenuScreen : MoreGamesMenuBaseScreen
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MoreGamesMenuScreen()
        { }

        public override void LoadContent()
        {
            base.LoadContent();
            gameList = new List<MenuScreen>();
            gameList.Add(new MoreGamesAvatarClimbingScreen());
            gameList.Add(new MoreGamesAvatarRunningScreen());
        }
    }
}
