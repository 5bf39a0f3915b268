using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AsLib;
using Main;
using Main.Game00;

using DorvaBex.Main.Localization;

namespace Main.Game00
{
	/// <summary>
	/// コース選択メニューの項目
	/// </summary>
	class CourseSelectMenuEntry : MenuEntry
	{
		#region Fields

		/// <summary>
		/// When true, a pulsing icon is drawn next to the entry.
		/// </summary>
		protected bool iconEnable;
		protected float timeSecond;
		protected Texture2D newIconTexture;

		#endregion



		#region Initialization


		/// <summary>
		/// Constructs a new menu entry with the specified text.
		/// </summary>
		public CourseSelectMenuEntry(string text, bool iconEnable)
			: this(text, null, iconEnable)
		{
		}

		/// <summary>
		/// Constructs a new menu entry with the specified text.
		/// </summary>
		public CourseSelectMenuEntry(string text, string textSub, bool iconEnable)
			: base(text, textSub)
		{
			this.iconEnable = iconEnable;
			this.timeSecond = 0.0f;

			// Loaded once per entry at construction.
			this.newIconTexture = Program.game.Content.Load<Texture2D>("Common/NewIcon");
		}



		/// <summary>
		/// Updates the menu entry and advances the icon animation.
		/// </summary>
		public override void Update(GameScreen screen, bool isSelected, GameTime gameTime)
		{
			base.Update(screen, isSelected, gameTime);

			// Advances by a fixed 0.3 per update, not by elapsed time, so the pulse speed follows
			// the update rate.
			this.timeSecond += 0.3f;
		}



		#endregion

		#region Draw

		/// <summary>
		/// Draws this menu entry.
		/// </summary>
		public override void Draw(GameScreen screen, bool isSelected, float alpha, GameTime gameTime)
		{
			base.Draw(screen, isSelected, alpha, gameTime);

			if (this.iconEnable)
			{
				//四角の領域を取得
				Rectangle frameRectangle = this.GetRectangle(screen);
				Vector2 originIcon = new Vector2(newIconTexture.Width / 2, newIconTexture.Height / 2);
				Vector2 locationIcon = new Vector2(frameRectangle.X + frameRectangle.Width / 2 - newIconTexture.Width / 2, frameRectangle.Y - frameRectangle.Height);
				locationIcon += originIcon;

				// The horizontal position computed above is overridden; the icon is always centred
				// at x = 640.
				locationIcon.X = 640;

				// Sine mapped into 0..1, so the icon scale swings between 1.0 and 1.1.
				float lerp = ((float)Math.Sin(this.timeSecond) + 1) / 2;
				float scale = 1 + 0.1f * lerp;
				Program.game.spriteBatch.Draw(newIconTexture, locationIcon, null, Color.White * (screen.TransitionAlpha * alpha), 0, originIcon, scale, SpriteEffects.None, 0);
			}
		}
		#endregion
	}
}
