/*
 * Shows a popup menu that hosts a list of game screens filled in by a subclass. The first
 * HandleInput adds the screen at gameIndex (0 to start), and Next and Prev move the index with
 * wraparound and add that screen. Cancel returns to the main menu through LoadingScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    class MoreGamesMenuBaseScreen : MenuScreen
    {
        /// <summary>
        /// Makes sure only the first HandleInput call adds a game screen.
        /// </summary>
        private bool initGame;
        private int gameIndex;

        /// <summary>
        /// A subclass fills this in LoadContent. It must not be empty before the first HandleInput.
        /// </summary>
        protected List<MenuScreen> gameList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MoreGamesMenuBaseScreen() : base(Strings.MoreGames_Title)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Sets menu presence for every signed-in gamer.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Program.game.BGM_StopAll(AudioStopOptions.AsAuthored);
        }

        /// <summary>
        /// 入力処理
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(AsPad[] input)
        {
            if (!initGame)
            {
                ScreenManager.AddScreen(gameList[gameIndex], ControllingPlayer);
                initGame = true;
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;

            LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        public void Next()
        {
            // With two games, Next from index 1 wraps to 0.
            if (++gameIndex >= gameList.Count) gameIndex = 0;
            ScreenManager.AddScreen(gameList[gameIndex], ControllingPlayer);
        }

        public void Prev()
        {
            // With two games, Prev from index 0 wraps to 1.
            if (--gameIndex < 0) gameIndex = gameList.Count - 1;
            ScreenManager.AddScreen(gameList[gameIndex], ControllingPlayer);
        }
    }
}
