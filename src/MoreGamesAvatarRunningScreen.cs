/*
 * Popup pages that advertise other games. Each page shows a package image, a looping video preview
 * and a short text, with one menu entry whose only key hint is Back. Subclasses load the assets,
 * then create and start the VideoPlayer in LoadContent. The base class's Draw pulls the current
 * video frame and counts play time, and its UnloadContent waits until at least half a second has
 * been counted before stopping and disposing the player. Left and right input exit the page and
 * ask the first MoreGamesMenuBaseScreen on the screen stack to show the next or previous page. B
 * returns to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using DorvaBex.Main.Localization;
using AsLib;
using Microsoft.Xna.Framework.Media;
namespace Main
{
    /// <summary>
    /// Subclasses must assign player in LoadContent, since Draw and UnloadContent use it without a
    /// null check.
    /// </summary>
    internal abstract class MoreGamesBaseScreen : MenuScreen
    {
        protected Texture2D packageTexture;
        protected string packageText;
        protected Video video;
        protected VideoPlayer player;
        protected Texture2D videoTexture;
        /// <summary>
        /// Grows by each frame's elapsed time while the video is not stopped; UnloadContent reads
        /// it.
        /// </summary>
        protected TimeSpan playTime;
        public MoreGamesBaseScreen()
            : base("")
        {              
            // Popup with zero transition times, so moving between pages swaps instantly.
            this.IsPopup = true;
            this.TransitionOnTime = TimeSpan.FromSeconds(0.0f);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.0f);
            this.EnableFrame = false;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // Reset on each load so the half-second wait in UnloadContent counts this page's
            // playback only.
            playTime = TimeSpan.Zero;
        }
        public override void UnloadContent()
        {
            base.UnloadContent();
            // Drops the last frame before the player is stopped and disposed.
            videoTexture = null;
            //http://community.monogame.net/t/video-playback/628
            while(playTime.TotalSeconds < 0.5)
            {
                playTime += TimeSpan.FromMilliseconds(100);
                System.Threading.Thread.Sleep(100);
            }
            if (player.State != MediaState.Stopped)
            {
                player.Stop(); // Stop video playback when the game goes away.
            }
            player.Dispose();
        }

        public override void HandleInput(AsPad[] input)
        {
            // Handles at most one action per call: the first pad with a matching bit wins, and the
            // checks run in the order A, X, Y, B, then up, down, left, right.
            foreach(AsPad p in input)
            {
                PlayerIndex playerIndex = p.index;
                uint trig = p.trig;
                uint repeat = p.repeat;
                
                if ((trig & Input.Button.A) == Input.Button.A)
                {
                    OnSelectEntry(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & Input.Button.X) == Input.Button.X)
                {
                    OnSelectEntryX(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & Input.Button.Y) == Input.Button.Y)
                {
                    OnSelectEntryY(selectedEntry, playerIndex);
                    return;
                }
                if ((trig & Input.Button.B) == Input.Button.B)
                {
                    OnCancel(playerIndex);
                    return;
                }           

                //RepeatCursor系（上下と左右）
                if ((repeat & Input.Button.LS_UP) == Input.Button.LS_UP)
                {
                    // Wraps around, so with the single entry these pages add, the index stays 0.
                    selectedEntry--;

                    if (selectedEntry < 0)
                        selectedEntry = MenuEntries.Count - 1;
                        
                    Program.game.SE_PlayCursor();

                    return;
                }

                if ((repeat & Input.Button.LS_DOWN) == Input.Button.LS_DOWN)
                {
                    selectedEntry++;

                    if (selectedEntry >= MenuEntries.Count)
                        selectedEntry = 0;
                        
                    Program.game.SE_PlayCursor();

                    return;
                }
                if ((repeat & Input.Button.LS_LEFT) == Input.Button.LS_LEFT)
                {
                    // Left and right change pages rather than entries.
                    Prev();
                    Program.game.SE_PlayCursor();
                    return;
                }

                if ((repeat & Input.Button.LS_RIGHT) == Input.Button.LS_RIGHT)
                {
                    Next();
                    Program.game.SE_PlayCursor();
                    return;
                }
            }
        }
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            // Clears the selection, then hands a fresh BackgroundScreen and MainMenuScreen to
            // LoadingScreen.Load.
            selectedEntry = -1;
            LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new Game00.BackgroundScreen(), new Game00.MainMenuScreen() });
        }
        
        /// <summary>
        /// Needs a MoreGamesMenuBaseScreen on the stack; with none, GetParentScreen returns null
        /// and the call on it throws.
        /// </summary>
        public void Next()
        {
            ExitScreen();
            GetParentScreen().Next();
        }
        public void Prev()
        {
            ExitScreen();
            GetParentScreen().Prev();
        }
        
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Once the player stops, videoTexture keeps the last fetched frame and playTime stops
            // growing.
            if (player.State != MediaState.Stopped) // due to video playback
            {
                videoTexture = player.GetTexture();
                playTime += gameTime.ElapsedGameTime;
            }
            Program.game.spriteBatch.Begin();
            Program.game.spriteBatch.Draw(packageTexture, new Vector2(360.0f, 300.0f), Color.White * TransitionAlpha);             
            if (videoTexture != null)
            {
                // The video frame is scaled into a fixed 292×164 box to the right of the package
                // image, with the text below it.
                Rectangle dRect = new Rectangle(632, 300, 292, 164);
                Program.game.spriteBatch.Draw(videoTexture, dRect, Color.White * TransitionAlpha);
            }
            Program.game.spriteBatch.DrawString(ScreenManager.FontMenu, packageText, new Vector2(632.0f, 492.0f), Color.LightGoldenrodYellow * TransitionAlpha);
            Program.game.spriteBatch.End();
        }
        
        /// <summary>
        /// Returns the first match in GetScreens order, or null if there is none.
        /// </summary>
        protected MoreGamesMenuBaseScreen GetParentScreen()
        {
            MoreGamesMenuBaseScreen parent = null;
            GameScreen[] screens = ScreenManager.GetScreens();
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i] is MoreGamesMenuBaseScreen)
                {
                    parent = screens[i] as MoreGamesMenuBaseScreen;
                    break;
                }
            }
            return parent;
        }
        
    }
    internal class MoreGamesAvatarRunningScreen : MoreGamesBaseScreen
    {
        public MoreGamesAvatarRunningScreen()
        {
            MenuEntry[] entries = new MenuEntry[]
            {
                new MenuEntry(""),
            };
            // TextSub carries the game's title; keyInfoData is cleared so Back is the only key
            // hint shown.
            entries[0].TextSub = "Avatar Running";
            entries[0].SubNumMin = "Dummy";
            entries[0].SubNumMax = "Dummy";
            entries[0].keyInfoData.Clear();
            entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

            foreach (MenuEntry entry in entries)
                MenuEntries.Add(entry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            packageTexture = Program.game.Content.Load<Texture2D>("Common/AvatarRunningPackage");
            packageText = "Released on 08/2011\nPrice 80MSP"; //配布日\n値段
            video = Program.game.Content.Load<Video>("Common/Avatar Running");
            // Each load makes a new player, which UnloadContent disposes.
            player = new VideoPlayer();

            // Load the video.
            player.IsLooped = true;
            player.Play(video);
        }
    }
    /// <summary>
    /// Same pattern as the Avatar Running page, with its own package image, text and video.
    /// </summary>
    internal class MoreGamesAvatarClimbingScreen : MoreGamesBaseScreen
    {
        public MoreGamesAvatarClimbingScreen()
        {
            MenuEntry[] entries = new MenuEntry[]
            {
                new MenuEntry(""),
            };
            entries[0].TextSub = "Avatar Climbing";
            entries[0].SubNumMin = "Dummy";
            entries[0].SubNumMax = "Dummy";
            entries[0].keyInfoData.Clear();
            entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

            foreach (MenuEntry entry in entries)
                MenuEntries.Add(entry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            packageTexture = Program.game.Content.Load<Texture2D>("Common/AvatarClimbingPackage");
            packageText = "Released on 12/2011\nPrice 80MSP"; //配布日\n値段
            video = Program.game.Content.Load<Video>("Common/Avatar Climbing");
            player = new VideoPlayer();

            // Load the video.
            player.IsLooped = true;
            player.Play(video);
        }
    }
}
