using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// コースのプロパティ画面
    /// Popup with a course's length, designer and rating total. A or B closes it.
    /// </summary>
    internal class CourseEditPropertyScreen : MenuScreen
    {
        private string[] labelText;
        private string[] valueText;

        public CourseEditPropertyScreen(EditCourseData editCourseData)
            : base(editCourseData.name)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            FrameRectangle = new Rectangle(
                Program.game.viewport.X + 128,
                Program.game.viewport.Y + 80,
                Program.game.viewport.Width - 256,
                Program.game.viewport.Height - 208);

            // Course length is the sum of Map.FloorSize per floor type, rounded up, as on the
            // course select pages.
            float totalSize = 0.0f;
            for (int i = 0; i < editCourseData.floorList.Length; i++)
            {
                totalSize += Map.FloorSize[editCourseData.floorList[i].floorType];
            }

            labelText = new string[] { Strings.Property_CourseLength, Strings.Property_Designer, Strings.Property_Evaluation };
            valueText = new string[] { ((int)Math.Ceiling(totalSize)).ToString(), editCourseData.creatorName, editCourseData.GetEvaluationTotalString() };

            // One entry carries the key help; confirming it closes the popup like B.
            MenuEntry entry = new MenuEntry("");
            entry.keyInfoData.Clear();
            entry.keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entry.Selected += delegate(object sender, PlayerIndexEventArgs e)
            {
                OnCancel(e.PlayerIndex);
            };
            MenuEntries.Add(entry);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;
            ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);

            SpriteFont font = ScreenManager.FontMenu;
            float y = 240;

            Program.game.spriteBatch.Begin();
            for (int i = 0; i < labelText.Length; i++)
            {
                // The label is drawn four times offset by one pixel to form a white outline, then
                // once in OrangeRed; the value sits 38 pixels below it.
                Vector2 origin = font.MeasureString(labelText[i]) / 2.0f;
                Vector2 position = new Vector2(Program.game.viewport.Width / 2, y);
                Color color = Color.White * TransitionAlpha;
                Program.game.spriteBatch.DrawString(font, labelText[i], new Vector2(position.X - 1, position.Y), color, 0, origin, 1.5f, SpriteEffects.None, 0);
                Program.game.spriteBatch.DrawString(font, labelText[i], new Vector2(position.X + 1, position.Y), color, 0, origin, 1.5f, SpriteEffects.None, 0);
                Program.game.spriteBatch.DrawString(font, labelText[i], new Vector2(position.X, position.Y - 1), color, 0, origin, 1.5f, SpriteEffects.None, 0);
                Program.game.spriteBatch.DrawString(font, labelText[i], new Vector2(position.X, position.Y + 1), color, 0, origin, 1.5f, SpriteEffects.None, 0);
                Program.game.spriteBatch.DrawString(font, labelText[i], position, Color.OrangeRed * TransitionAlpha, 0, origin, 1.5f, SpriteEffects.None, 0);

                // The creator line is skipped for a null or empty name.
                if (!string.IsNullOrEmpty(valueText[i]))
                {
                    Vector2 valueOrigin = font.MeasureString(valueText[i]) / 2.0f;
                    Program.game.spriteBatch.DrawString(font, valueText[i], new Vector2(position.X, y + 38), Color.WhiteSmoke * TransitionAlpha, 0, valueOrigin, 1.0f, SpriteEffects.None, 0);
                }
                y += 92;
            }
            Program.game.spriteBatch.End();
        }
    }
}
