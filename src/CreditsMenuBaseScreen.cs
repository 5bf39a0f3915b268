using System;
using Microsoft.Xna.Framework;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main
{
    /// <summary>
    /// クレジット画面
    /// Shows the credit rows; B returns to the main menu.
    /// </summary>
    internal class CreditsMenuBaseScreen : MenuScreen
    {
        public CreditsMenuBaseScreen()
            : base(Strings.Credits_Title)
        {
            // The rows are read only: confirming one does nothing, so only the back key is shown.
            string[] credits = new string[] {
                SystemData.DISPLAY_NAME,
            };
            foreach (string text in credits)
            {
                MenuEntry menuEntry = new MenuEntry(text);
                menuEntry.keyInfoData.Clear();
                menuEntry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
                MenuEntries.Add(menuEntry);
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;

            LoadingScreen.Load(ScreenManager, false, null, null, new Game00.BackgroundScreen(), new Game00.MainMenuScreen());
        }
    }
}
