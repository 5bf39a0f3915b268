/*
 * Shows a log menu while peer-to-peer sharing runs. Each active Update starts sharing. When
 * sharing is waiting and course updates or ghosts are pending, it pushes a combined auto-save
 * screen. Log adds timestamped lines at the top.
 */
using System;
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
    class SharingServerScreen : MenuScreen
    {
        public SharingServerScreen()
            : base("SharingServer")
        {
            // The frame keeps a 128-pixel margin on the left, right and bottom and 80 pixels at
            // the top. A 1280x720 viewport at 0,0 gives a rectangle of 128, 80, 1024, 512.
            FrameRectangle = new Rectangle(Program.game.viewport.X + 128, Program.game.viewport.Y + 80, Program.game.viewport.Width - 256, Program.game.viewport.Height - 208);
            MenuScrollPosX = (int)(Program.game.viewport.Width * 0.88f);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Program.game.BGM_Stop();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                Program.game.StartP2PSharingUpdate();

                if (Program.game.P2PSharingRunning() && Program.game.P2PSharingWaiting())
                {
                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                    {
                        // Waiting is stopped before the save screen is pushed. The save screen
                        // gets no exit handler.
                        if (Program.game.editCourseDataAllUpdateIndex.Count > 0 || Program.game.shareGhostData.Count > 0)
                        {
                            Program.game.StopWaitP2PSharingUpdate();
                            ScreenManager.AddScreen(new EditCourseDataAndGhostDataAnyAutoSaveScreen(Program.game.currentGamer.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, Program.game.shareGhostData, null), Program.game.currentGamer.PlayerIndex);
                        }
                    }
                }
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;

            LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
        }

        public void Log(string text)
        {
            MenuEntry entry = new MenuEntry(string.Format("{0} {1}", DateTime.Now.ToString(), text));
            entry.keyInfoData.Clear();
            entry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entry.PositionX = -500;
            entry.Arrangement = MenuEntry.ArrangementType.Scroll;

            // The newest entry goes first.
            MenuEntries.Insert(0, entry);

            // Trims from the end while the list holds 1000 or more, which leaves at most 999
            // entries.
            while (MenuEntries.Count >= 1000)
            {
                MenuEntries.RemoveAt(MenuEntries.Count - 1);
            }
        }
    }
}
