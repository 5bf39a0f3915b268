/*
 * Runs the title screen shown before play starts: it loads the logo and prompt text, resets the
 * system settings to defaults, and draws the logo with a pulsing press-start prompt once the
 * inherited state is Ready. LoadFile and CreateFile are overrides that expect
 * storageSaveLoadContainer to be open already, and each disposes it when it finishes normally.
 * LoadFile also applies the loaded volumes to the audio engine. GoNextScreen then opens the main
 * menu, and when a storage device is connected it loads all course data first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// プレスタート画面
    /// </summary>
    internal class PressStartScreen : PressStartBaseScreen
    {
        #region Fields

        string message;
        Texture2D logoTexture;

        #endregion

        #region Initialization

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            message = Strings.PressStart_PressStart;
            logoTexture = Program.game.Content.Load<Texture2D>("Game00/AvatarRunning2Logo");

            // Defaults are set here so the settings have usable values even if no saved system
            // data is loaded; a successful LoadFile replaces them.
            Program.game.systemData.SetDefault();
        }
        #endregion

        #region Update and Draw

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Program.game.spriteBatch.Begin();
            // The logo is centered horizontally and its vertical center sits at y 240; with a 1280
            // wide viewport and a 600 wide logo, X is (1280 - 600) / 2 = 340. Multiplying by
            // TransitionAlpha makes it fade with the screen transition.
            Program.game.spriteBatch.Draw(logoTexture, new Vector2((Program.game.viewport.Width - logoTexture.Width) / 2, 240f - logoTexture.Height / 2), Color.White * TransitionAlpha);
            if (state == STATE.Ready)
            {
                // time grows by 0.02 on each Draw call, not by gameTime, so one full pulse of 2π
                // takes about 314 drawn frames.
                time += 0.02f;
                // The prompt is centered horizontally and placed 140 pixels below the middle of
                // the viewport; using half the measured size as origin makes position the center
                // of the string.
                Vector2 position = new Vector2(Program.game.viewport.Width / 2, Program.game.viewport.Height / 2 + 140);
                Vector2 origin = Program.game.menuFont.MeasureString(message) / 2;
                float scale = 1;

                Color baseColor = Color.Gray;
                // Maps sin from -1..1 to 0..1, so the color swings between Gray (sin = -1) and
                // White (sin = 1).
                Vector4 colorAnimation = Vector4.Lerp(baseColor.ToVector4(), Color.White.ToVector4(), ((float)Math.Sin(time) + 1) / 2);
                // All four channels, alpha included, are scaled by TransitionAlpha, so the prompt
                // fades out with the screen.
                Color textColor = new Color(colorAnimation.X * TransitionAlpha, colorAnimation.Y * TransitionAlpha, colorAnimation.Z * TransitionAlpha, colorAnimation.W * TransitionAlpha);
                Color shadowColor = textColor;
                shadowColor.R = 0; shadowColor.G = 0; shadowColor.B = 0;
                // The shadow is black with 70% of the text alpha; at full opacity 255 * 0.7 =
                // 178.5, which the byte cast truncates to 178.
                shadowColor.A = (byte)(shadowColor.A * 0.7f);

                // The shadow is drawn first, 2 pixels right and down, so the text drawn next
                // covers it.
                Program.game.spriteBatch.DrawString(Program.game.menuFont, message, new Vector2(position.X + 2, position.Y + 2), shadowColor, 0,
                    origin, scale, SpriteEffects.None, 0);
                Program.game.spriteBatch.DrawString(Program.game.menuFont, message, position, textColor, 0,
                    origin, scale, SpriteEffects.None, 0);
            }
            Program.game.spriteBatch.End();
        }
        #endregion

        protected override void GoNextScreen()
        {
            // With a connected device, all course data is loaded first and the completion callback
            // of that load opens the main menu.
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
            {
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null,
                    new BackgroundScreen(),
                    new EditCourseDataAllAutoLoadScreen(currentPlayer,
                        delegate(object sender, PlayerIndexEventArgs e)
                        {
                            LoadingScreen.Load(ScreenManager, false, null, currentPlayer,
                                new BackgroundScreen(),
                                new MainMenuScreen());
                        }));
            }
            else
            {
                //コースデータを新規作成
                Program.game.editCourseDataAll = new List<EditCourseData>();

                // Without storage the course list has just been set to an empty list, so the main
                // menu opens with no course data rather than a null list.
                LoadingScreen.Load(ScreenManager, false, null, currentPlayer,
                    new BackgroundScreen(),
                    new MainMenuScreen());
            }
        }
        

        #region SystemDataの読み込みを自動で行う

        protected override void LoadFile()
        {
            // The settings file is opened read-only from storageSaveLoadContainer, which must
            // already be open when LoadFile runs.
            Stream stream = storageSaveLoadContainer.OpenFile(SystemData.FILE_NAME, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(stream);
            // Resetting first means that if the SystemData constructor throws, the assignment
            // below never happens and the settings stay at their defaults.
            Program.game.systemData.SetDefault();
            try
            {
                // Reads every byte from the current position to the end of the stream, which right
                // after opening is the whole file, and builds the settings from that buffer.
                Program.game.systemData = new SystemData(reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));
            }
            finally
            {
                // Closing the reader in finally also closes its stream, even when building the
                // settings fails.
                reader.Close();
            }

            //コンテナを閉じる
            storageSaveLoadContainer.Dispose();

            //ボリューム変更
            AudioCategory audioCategoryMusic = Program.game.audioEngine.GetCategory("Music");
            // Volumes are kept as percentages while the audio categories take 0 to 1, so a
            // bgmVolume of 80 becomes 0.8f.
            audioCategoryMusic.SetVolume(Program.game.systemData.bgmVolume / 100f);

            AudioCategory audioCategoryDefault = Program.game.audioEngine.GetCategory("Default");
            // The Default category takes seVolume with the same percent scaling.
            audioCategoryDefault.SetVolume(Program.game.systemData.seVolume / 100f);
        }

        protected override void CreateFile()
        {
            string fileName = SystemData.FILE_NAME;
            // Open the file, creating it if necessary
            Stream stream = storageSaveLoadContainer.CreateFile(fileName);

            BinaryWriter writer = new BinaryWriter(stream);
            // Write the data to the file
            try
            {
                // The whole settings buffer from GetBuffer is written in a single call.
                writer.Write(Program.game.systemData.GetBuffer());
            }
            catch
            {
                // On a failed write the writer is closed first so the file can be deleted, leaving
                // no partial file behind; the exception is then rethrown to the caller.
                writer.Close();

                //エラーが出たら、ファイルを削除して終了する
                storageSaveLoadContainer.DeleteFile(fileName);

                throw;
            }
            // Flush before Close pushes any buffered bytes to the stream; the container is
            // disposed below only when the write succeeded.
            writer.Flush();
            writer.Close();

            //コンテナを閉じる
            storageSaveLoadContainer.Dispose();
        }
        #endregion
    }
}
