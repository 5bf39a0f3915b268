using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// オプション画面
    /// BGM and SE volume, button config, computer difficulty and P2P sharing. Leaving saves the
    /// system data and returns to the main menu.
    /// </summary>
    internal class OptionsMenuScreen : MenuScreen
    {
        private const int EntryBGM = 0;
        private const int EntrySE = 1;
        private const int EntryButtonConfig = 2;
        private const int EntryDifficulty = 3;
        private const int EntryP2PSharing = 4;

        /// <summary>
        /// Set while the button config is open, so the options screen it opens again comes back
        /// on the Button Config entry.
        /// </summary>
        private static bool buttonConfigOpened = false;

        public OptionsMenuScreen()
            : base(Strings.Option_Title)
        {
            // The order must match the Entry* constants above.
            MenuEntry[] entries = new MenuEntry[] {
                new MenuEntry(Strings.Option_BGM_Volume, Program.game.systemData.bgmVolume.ToString()),
                new MenuEntry(Strings.Option_SE_Volume, Program.game.systemData.seVolume.ToString()),
                new MenuEntry(Strings.Option_ButtonConfig),
                new MenuEntry(Strings.Option_Difficulty, GetDifficultyText()),
                new MenuEntry(Strings.Option_P2PSharing, Program.game.systemData.p2pShare ? Strings.Common_ON : Strings.Common_OFF),
            };

            // Volumes stop at 0 and 100, so the arrows hide at the ends; the difficulty stops at
            // Auto and Hard; the sharing switch toggles, so both arrows always show.
            entries[EntryBGM].SubNumMin = (0).ToString();
            entries[EntryBGM].SubNumMax = (100).ToString();
            entries[EntrySE].SubNumMin = (0).ToString();
            entries[EntrySE].SubNumMax = (100).ToString();
            entries[EntryDifficulty].SubNumMin = Strings.Option_Difficulty_Auto;
            entries[EntryDifficulty].SubNumMax = Strings.Option_Difficulty_Hard;
            entries[EntryP2PSharing].SubNumMin = "Dummy";
            entries[EntryP2PSharing].SubNumMax = "Dummy";
            foreach (int i in new int[] { EntryBGM, EntrySE, EntryDifficulty, EntryP2PSharing })
            {
                entries[i].Arrangement = MenuEntry.ArrangementType.Subtraction;
                entries[i].PositionX = -240;
                entries[i].PositionXSub = 200;
                entries[i].keyInfoData.Clear();
                entries[i].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            }

            entries[EntryButtonConfig].Selected += ButtonConfigEntrySelected;

            foreach (MenuEntry menuEntry in entries)
                MenuEntries.Add(menuEntry);

            if (buttonConfigOpened)
            {
                selectedEntry = EntryButtonConfig;
                buttonConfigOpened = false;
            }

            // Left/right (repeated key or left stick) changes the selected value.
            LRepeated += EntryLRepeatedPressed;
            RRepeated += EntryRRepeatedPressed;
            LLStick += EntryLRepeatedPressed;
            RLStick += EntryRRepeatedPressed;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");
        }

        private void EntryLRepeatedPressed(object sender, PlayerIndexEventArgs e)
        {
            EntryAnyAdd(-1, e.PlayerIndex);
        }

        private void EntryRRepeatedPressed(object sender, PlayerIndexEventArgs e)
        {
            EntryAnyAdd(+1, e.PlayerIndex);
        }

        /// <summary>
        /// Moves the selected value one step. The cursor sound plays when it changed, the NG sound
        /// when it was already at its limit.
        /// </summary>
        private void EntryAnyAdd(int move, PlayerIndex playerIndex)
        {
            switch (selectedEntry)
            {
                case EntryBGM:
                    {
                        int oldValue = Program.game.systemData.bgmVolume;
                        Program.game.systemData.bgmVolume = (int)MathHelper.Clamp(oldValue + move, 0, 100);
                        PlayChangeSE(oldValue != Program.game.systemData.bgmVolume);
                        Program.game.audioEngine.GetCategory("Music").SetVolume(Program.game.systemData.bgmVolume / 100f);
                        MenuEntries[selectedEntry].TextSub = Program.game.systemData.bgmVolume.ToString();
                    }
                    break;
                case EntrySE:
                    {
                        int oldValue = Program.game.systemData.seVolume;
                        Program.game.systemData.seVolume = (int)MathHelper.Clamp(oldValue + move, 0, 100);
                        // The volume is set before the sound, so the cursor sound is heard at the
                        // new level.
                        Program.game.audioEngine.GetCategory("Default").SetVolume(Program.game.systemData.seVolume / 100f);
                        PlayChangeSE(oldValue != Program.game.systemData.seVolume);
                        MenuEntries[selectedEntry].TextSub = Program.game.systemData.seVolume.ToString();
                    }
                    break;
                case EntryDifficulty:
                    {
                        // -1 is Auto, then Easy, Medium and Hard as the computer algorithm 0 to 2.
                        int oldValue = Program.game.systemData.comAlgorithmAuto ? -1 : Program.game.systemData.comAlgorithm;
                        int value = (int)MathHelper.Clamp(oldValue + move, -1, 2);
                        Program.game.systemData.comAlgorithmAuto = value < 0;
                        if (value >= 0)
                        {
                            Program.game.systemData.comAlgorithm = value;
                        }
                        PlayChangeSE(oldValue != value);
                        MenuEntries[selectedEntry].TextSub = GetDifficultyText();
                    }
                    break;
                case EntryP2PSharing:
                    ChangeP2PSharing(playerIndex);
                    break;
            }
        }

        private void PlayChangeSE(bool changed)
        {
            if (changed)
                Program.game.SE_PlayCursor();
            else
                Program.game.SE_PlayNG();
        }

        private static string GetDifficultyText()
        {
            if (Program.game.systemData.comAlgorithmAuto)
            {
                return Strings.Option_Difficulty_Auto;
            }
            switch (Program.game.systemData.comAlgorithm)
            {
                case 0: return Strings.Option_Difficulty_Easy;
                case 1: return Strings.Option_Difficulty_Medium;
                default: return Strings.Option_Difficulty_Hard;
            }
        }

        /// <summary>
        /// Turning sharing off always works. Turning it on needs the full game, a Live sign-in and
        /// the online-session and trade-content privileges; in trial mode the marketplace is
        /// offered instead.
        /// </summary>
        private void ChangeP2PSharing(PlayerIndex playerIndex)
        {
            if (Program.game.systemData.p2pShare)
            {
                Program.game.SE_PlayCursor();
                Program.game.systemData.p2pShare = false;
            }
            else if (Guide.IsTrialMode)
            {
                Program.game.SE_PlayNG();
                MessageBoxYesNoScreen confirmMarketplace = new MessageBoxYesNoScreen(Strings.ConfirmMarketplace,
                    delegate(object sender, PlayerIndexEventArgs e)
                    {
                        try
                        {
                            Guide.ShowMarketplace(playerIndex);
                        }
                        catch
                        {
                            Program.game.SE_PlayNG();
                            ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null), playerIndex);
                        }
                    });
                ScreenManager.AddScreen(confirmMarketplace, playerIndex);
            }
            else if (Program.game.currentGamer == null
                || !Program.game.currentGamer.IsSignedInToLive
                || !Program.game.currentGamer.Privileges.AllowOnlineSessions
                || !Program.game.currentGamer.Privileges.AllowTradeContent)
            {
                Program.game.SE_PlayNG();
                ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null), playerIndex);
            }
            else
            {
                Program.game.SE_PlayCursor();
                Program.game.systemData.p2pShare = true;
            }
            MenuEntries[EntryP2PSharing].TextSub = Program.game.systemData.p2pShare ? Strings.Common_ON : Strings.Common_OFF;
        }

        /// <summary>
        /// The button config screen opens for the player who chose it, and opens a new options
        /// screen when it is left, so this one closes here.
        /// </summary>
        private void ButtonConfigEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            buttonConfigOpened = true;
            ScreenManager.AddScreen(new OptionsButtonConfigScreen(e.PlayerIndex), e.PlayerIndex);
            ExitScreen();
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            // Clears the selection so left/right input does nothing while the screen closes.
            selectedEntry = -1;

            // The options are kept by saving the system data on the way back to the main menu.
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
            {
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                    new SystemDataAutoSaveScreen(playerIndex, delegate(object sender, PlayerIndexEventArgs e)
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
                    }));
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
            }
        }
    }
}
