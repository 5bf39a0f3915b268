using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Main.Game00
{
    /// <summary>
    /// Helper class represents a menu entry in the Main Menu.
    /// </summary>
    internal class SharedCourseMenuEntry : MenuEntry
    {
        /// <summary>
        /// Set from the course's newFlag. When false, no icon is drawn.
        /// </summary>
        protected bool iconEnable;
        /// <summary>
        /// Advanced by a fixed 0.3 per Update instead of by gameTime, so the pulse speed follows
        /// the update rate.
        /// </summary>
        protected float timeSecond;
        protected Texture2D newIconTexture;

        #region Initialization

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="text"></param>
        public SharedCourseMenuEntry(String text, bool iconEnable)
            : this(text, null, iconEnable)
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="text"></param>
        public SharedCourseMenuEntry(String text, String textSub, bool iconEnable)
            : base(text, textSub)
        {
            this.iconEnable = iconEnable;
            this.timeSecond = 0;
            // Each entry loads the same asset; the ContentManager returns the cached texture after
            // the first load.
            this.newIconTexture = Program.game.Content.Load<Texture2D>("Common/NewIcon");
        }

        /// <summary>
        /// Updates the state of this menu entry.
        /// この関数はIsSelectedが切り替わったら必ず呼ぶ
        /// </summary>
        public override void Update(GameScreen screen, bool isSelected, GameTime gameTime)
        {
            // pulsate the size of the selected menu entry.
            base.Update(screen, isSelected, gameTime);
            timeSecond += 0.3f;
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draws this menu entry.
        /// </summary>
        public override void Draw(GameScreen screen, bool isSelected, float alpha, GameTime gameTime)
        {
            base.Draw(screen, isSelected, alpha, gameTime);

            if (iconEnable)
            {
                Rectangle rect = GetRectangle(screen);
                Vector2 origin = new Vector2(newIconTexture.Width / 2, newIconTexture.Height / 2);
                // Maps sin to 0..1, so the icon scale pulses between 1.0 and 1.1.
                float time = ((float)Math.Sin(timeSecond) + 1) / 2;
                float scaleDiff = 0.1f * time;

                // Places the icon 8 px left of the entry and centres it vertically on the entry's
                // rectangle.
                Vector2 iconPos = new Vector2(rect.X - newIconTexture.Width - 8, rect.Y + (rect.Height - newIconTexture.Height) / 2);

                // Drawing at iconPos + origin with that origin makes the icon scale around its
                // centre, so its top-left stays at iconPos.
                Program.game.spriteBatch.Draw(newIconTexture, iconPos + origin, null,
                    Color.White * (screen.TransitionAlpha * alpha), 0, origin, 1 + scaleDiff, SpriteEffects.None, 0);
            }
        }
        #endregion
    }
}
