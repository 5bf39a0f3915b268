/*
 * Top-level play menu offering local, Xbox LIVE and system link games. Each choice first shows a
 * ProfileSignInScreen for its session type and moves on only in its ProfileSignedIn callback.
 * Local play then loads JoinPlayerScreen, and networked play opens CreateOrFindSessionScreen. In
 * trial mode the LIVE entry is labelled locked and offers the marketplace instead. Any change of
 * trial state rebuilds the whole screen.
 */
namespace Main
{
    using DorvaBex.Main.Localization;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Net;
    using Xna = Microsoft.Xna.Framework;

    class PlayGameScreen : MenuScreen
    {
        /// <summary>
        /// Trial state captured at construction; HandleInput compares it with the current Guide
        /// value to notice a change.
        /// </summary>
        bool IsTrialMode
        {
            get;
            set;
        }

        public PlayGameScreen()
            : base(Strings.PlayGame_Title)
        {
            this.IsTrialMode = Guide.IsTrialMode;

            MenuEntry[] entrys;
            if (Guide.IsTrialMode == false)
            {
                entrys = new[]{
                    new MenuEntry(Strings.PlayGame_LocalGame),
                    new MenuEntry(Strings.PlayGame_XBOXLive),
                    new MenuEntry(Strings.PlayGame_SystemLink),
                };
            }
            else
            {
                // The same three entries are used in trial mode; only the LIVE label differs, and
                // its handler checks trial state again itself.
                entrys = new[]{
                    new MenuEntry(Strings.PlayGame_LocalGame),
                    new MenuEntry(Strings.PlayGame_XBOXLive + "(Lock)"),
                    new MenuEntry(Strings.PlayGame_SystemLink),
                };
            }

            // Handlers are attached by position, so this order must match the entries above: 0
            // local, 1 LIVE, 2 system link.
            int idx = 0;
            entrys[idx++].Selected += LocalGameMenuEntrySelected;
            entrys[idx++].Selected += XBOXLiveMenuEntrySelected;
            entrys[idx++].Selected += SystemLinkMenuEntrySelected;

            foreach (var e in entrys)
            {
                MenuEntries.Add(e);
            }

            // Marks every signed-in profile's presence as being at a menu.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");
        }

        public override void HandleInput(AsLib.AsPad[] input)
        {
            // If trial state has flipped, the menu is rebuilt by loading a fresh PlayGameScreen
            // instead of handling input, so the labels and handlers match the new mode.
            if (this.IsTrialMode != Guide.IsTrialMode)
            {
                LoadingScreen.Load(this.ScreenManager, false, null, null, new Game00.BackgroundScreen(), new PlayGameScreen());
            }
            else
            {
                base.HandleInput(input);
            }
        }

        private void LocalGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            var profileSignInScreen = new ProfileSignInScreen(NetworkSessionType.Local);
            // The callback captures e, so the next screen opens for the player who picked the
            // entry.
            profileSignInScreen.ProfileSignedIn += (a, b) =>
            {
                LoadingScreen.Load(this.ScreenManager, false, null, e.PlayerIndex, new Game00.BackgroundScreen(), new JoinPlayerScreen(null));
            };

            this.ScreenManager.AddScreen(profileSignInScreen, e.PlayerIndex);
        }

        private void XBOXLiveMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Trial state is checked again at selection time rather than relying on the label
            // built earlier.
            if (Guide.IsTrialMode == false)
            {
                Program.game.SE_PlayOK();

                var profileSignInScreen = new ProfileSignInScreen(NetworkSessionType.PlayerMatch);
                profileSignInScreen.ProfileSignedIn += (a, b) =>
                {
                    this.ScreenManager.AddScreen(new CreateOrFindSessionScreen(NetworkSessionType.PlayerMatch), e.PlayerIndex);
                };

                this.ScreenManager.AddScreen(profileSignInScreen, e.PlayerIndex);
            }
            else
            {
                Program.game.SE_PlayNG();
                // On confirm, this tries to open the marketplace. Any exception it throws is
                // caught and shown as a gamer privilege error.
                var confirm = new MessageBoxYesNoScreen(Strings.ConfirmMarketplace, (a, b) =>
                {
                    try
                    {
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    catch
                    {
                        Program.game.SE_PlayNG();
                        var res = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                        this.ScreenManager.AddScreen(res, e.PlayerIndex);
                    }
                });
                this.ScreenManager.AddScreen(confirm, e.PlayerIndex);
            }
        }

        private void SystemLinkMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            var profileSignInScreen = new ProfileSignInScreen(NetworkSessionType.SystemLink);
            profileSignInScreen.ProfileSignedIn += (a, b) =>
            {
                this.ScreenManager.AddScreen(new CreateOrFindSessionScreen(NetworkSessionType.SystemLink), e.PlayerIndex);
            };

            this.ScreenManager.AddScreen(profileSignInScreen, e.PlayerIndex);
        }

        /// <summary>
        /// Cancel calls StartP2PSharingUpdate, then returns to ModeSelectScreen by loading it with
        /// a fresh BackgroundScreen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();

            Program.game.StartP2PSharingUpdate();

            LoadingScreen.Load(this.ScreenManager, false, null, playerIndex, new Game00.BackgroundScreen(), new ModeSelectScreen());
        }
    }
}
