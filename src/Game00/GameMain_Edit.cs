/*
 * Draws the course-editor overlay for the current edit mode, all inside one SpriteBatch Begin/End
 * pair. In Floor mode it can draw a two-row key legend laid out from right to left. It then draws
 * a wrap-around carousel of floor previews centred on editFloorListCursor, animated by
 * editFloorCursorScrollTime and editFloorCursorScrollMove, and two distance readouts summed from
 * Map.FloorSize over map.floorList. In Edit and AddEdit modes it draws a different legend and the
 * selected floor's editScaleY and editBulgeSpeed. Each formatted readout is cached in a field and
 * rebuilt only when its value changes, and the method advances the scroll timer and bob phase
 * itself, so it runs once per frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
	public partial class GameMain : GameplayScreen
	{
        /// <summary>
        /// 編集モードの編集用UIを描画します。
        /// </summary>
        void DrawEditOverlay(GameTime gameTime)
		{
			// When the legend is visible it occupies a strip from 10% of the viewport height down
			// 80 pixels, so the carousel top and the readouts (placed 42 pixels above infoTop)
			// move down from 110 to 200.
			int infoTop = editEditInfoDisp ? 200 : 110;

			// This returns before Begin, so no End is owed. It also suppresses the Edit and
			// AddEdit overlays, even though those branches read only map.floorList.
			if (map.courseEditData == null) return;

			#region 画像等の初期化
			// Every overlay element is tinted with this, so the whole overlay fades together with
			// the screen transition.
			Color white = Color.White * TransitionAlpha;

			// This is paired with the End at the bottom; no branch returns in between, so every
			// path reaches End.
			Program.game.spriteBatch.Begin();
			#endregion

			if (editMode == EditMode.Floor)
			{
				#region 床編集時のUI表示
				if (editEditInfoDisp)
				{
				    #region キー説明

				    // One full-width frame holds both legend rows, the second row sitting 40
				    // pixels below the first.
				    Rectangle infoFrame = new Rectangle(0, (int)(Program.game.viewport.Height * 0.1f), Program.game.viewport.Width, 80);
					Program.game.spriteBatch.Draw(windowTexture, infoFrame, white);
					// Legend entries are packed right to left starting at 90% of the width. Each
					// entry draws its label ending at the cursor and moves the cursor left past
					// the label plus 8 pixels. It then draws the icon with its right edge at the
					// cursor and moves left past the icon plus 40 pixels.
					Vector2 keyInfoPosition = new Vector2(Program.game.viewport.Width * 0.90f, Program.game.viewport.Height * 0.1f + 4);
					Vector2 keyInfoSize;
					Vector2 keyInfoOrigin;
					Vector2 keyInfoDrawPosition;
					Rectangle keyInfoButtonFrame;

					// The vertical origin is added to the draw position and then subtracted again
					// by DrawString, so the label's top lands 2 pixels below the row's Y. The
					// label ends exactly at the cursor; for example, a 100-pixel label at cursor
					// 1152 spans 1052 to 1152, and the cursor moves to 1044.
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Remove);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Remove, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					// Icons are scaled to 32 pixels tall while keeping their aspect ratio. A 64×48
					// texture gets width 32 / 48 × 64 = 42, and the Offset shifts the rectangle
					// left by that width so its right edge sits on the cursor.
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonBTexture.Height * buttonBTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonBTexture, keyInfoButtonFrame, white);

					// The 40-pixel step separates one legend entry from the next; within an entry,
					// only the 8-pixel label gap is used.
					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Insert);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Insert, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonATexture.Height * buttonATexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonATexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Scroll);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Scroll, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonRTTexture.Height * buttonRTTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonRTTexture, keyInfoButtonFrame, white);
					// LT and RT share the single scroll label, so only a 2-pixel gap separates the
					// two icons instead of the usual 40.
					keyInfoPosition.X -= keyInfoButtonFrame.Width + 2;
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonLTTexture.Height * buttonLTTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonLTTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_InfoDisp);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_InfoDisp, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonBackTexture.Height * buttonBackTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonBackTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;

					// The second row restarts at the right edge 40 pixels lower, discarding the
					// cursor left by the first row.
					keyInfoPosition = new Vector2(Program.game.viewport.Width * 0.90f, Program.game.viewport.Height * 0.1f + 4 + 40);
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Adjustment);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Adjustment, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonYTexture.Height * buttonYTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonYTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_Edit);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_Edit, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonXTexture.Height * buttonXTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonXTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_EditEndPosition);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_EditEndPosition, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonRBTexture.Height * buttonRBTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonRBTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_EditStartPosition);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_EditStartPosition, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonLBTexture.Height * buttonLBTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonLBTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;

				    #endregion
				}

				#region 床描画

				// This is the horizontal distance between preview centres in the carousel. It is
				// fixed, independent of the preview texture width.
				int step = 160;
				// The first entry's texture width is used as the size of every preview. Because
				// half uses the width for both axes, the draw origin is each texture's centre only
				// for square previews.
				int floorWidth = map.courseEditData[0].floorRenderTexture.Width;
				Color alphaLitCenter = new Color(.7f, .7f, .7f, .7f);
				var fireStateTime = TimeSpan.FromSeconds(0.2f);
				
				Vector2 half = new Vector2(floorWidth / 2, floorWidth / 2);
				// This is the centre of the middle preview, centred horizontally, with its
				// unscaled top edge at infoTop.
				Vector2 screenCenter = new Vector2((Program.game.viewport.Width - floorWidth) / 2, infoTop) + half;
				// This is the number of previews per side needed to reach the screen edge. For
				// example, a 1280-pixel viewport gives 1280 / 2 / 160 + 1 = 5, so slots 2 to 5 are
				// drawn on each side plus the two neighbours.
				int drawLimit = Program.game.viewport.Width / 2 / step + 1;
				float scaleCenter = 1.0f;
				float scaleBorder = 1.3f;
				float scaleHidden = 1.0f;
				Color alphaMltCenter = alphaLitCenter;
				Color alphaCenter = Color.White;
				Color alphaHidden = alphaLitCenter;

				float scaleAnimetionTime = 1;
				// The animation fraction rises linearly from 0 to 1 over 0.2 s. At 0.1 s elapsed
				// it is 0.5. Once the timer reaches 0.2 s it is no longer advanced and the
				// fraction stays at 1, leaving the carousel at rest.
				if (editFloorCursorScrollTime < fireStateTime)
				{
					scaleAnimetionTime = (float)(editFloorCursorScrollTime.TotalMilliseconds / fireStateTime.TotalMilliseconds);
					editFloorCursorScrollTime += gameTime.ElapsedGameTime;
				}

				// The whole strip starts displaced by one floor width and eases back to zero
				// offset as the fraction reaches 1.
				float slideOffset = MathHelper.SmoothStep(floorWidth, 0, scaleAnimetionTime);

				// With a move of 0, the defaults hold: both neighbours are dim at scale 1 and the
				// centre is white at 1.3. With a negative move, the strip starts shifted left, the
				// right neighbour shrinks from 1.3 to 1 and dims, and the new centre grows from
				// 1.0 to 1.3 and brightens. Together these make the enlargement hand over from the
				// old centre.
				if (editFloorCursorScrollMove < 0)
				{
					screenCenter.X -= slideOffset;
					scaleHidden = MathHelper.SmoothStep(1.3f, 1.0f, scaleAnimetionTime);
					scaleBorder = MathHelper.SmoothStep(1.3f, 1.0f, 1 - scaleAnimetionTime);
					alphaHidden = new Color(Vector4.SmoothStep(Vector4.One, alphaLitCenter.ToVector4(), scaleAnimetionTime));
					alphaCenter = new Color(Vector4.SmoothStep(Vector4.One, alphaLitCenter.ToVector4(), 1 - scaleAnimetionTime));
				}
				else if (editFloorCursorScrollMove > 0)
				{
					// This is the mirror case: the strip starts shifted right, and the left
					// neighbour carries the shrink and dim through scaleCenter and alphaMltCenter
					// while the centre grows.
					screenCenter.X += slideOffset;
					scaleCenter = MathHelper.SmoothStep(1.3f, 1.0f, scaleAnimetionTime);
					scaleBorder = MathHelper.SmoothStep(1.3f, 1.0f, 1 - scaleAnimetionTime);
					alphaMltCenter = new Color(Vector4.SmoothStep(Vector4.One, alphaLitCenter.ToVector4(), scaleAnimetionTime));
					alphaCenter = new Color(Vector4.SmoothStep(Vector4.One, alphaLitCenter.ToVector4(), 1 - scaleAnimetionTime));
				}

				float dropDown = 0;
				// The bob phase advances 0.15 radians per drawn frame only while the game is
				// active, so the bob freezes otherwise. dropDown maps the sine into 0 to 1, adding
				// up to 0.1 to the centre scale, which at rest therefore swings between 1.3 and
				// 1.4.
				if (IsActiveGame)
				{
					this.editFloorCursorActiveTime += 0.15f;
				}
				dropDown = ((float)Math.Sin(this.editFloorCursorActiveTime) + 1) / 2;

				// 左側床表示
				for (int i = drawLimit; i > 1; i--)
				{
					// Outer previews are drawn from the farthest inward, then the neighbours, then
					// the centre last, so each nearer and larger preview overlaps the ones beyond
					// it.
					int index = editFloorListCursor - i;
					// These loops wrap the index into the range 0 to FloorEditMax − 1 by repeated
					// add or subtract. With a count of 10, cursor 1 and slot 3 give −2, which
					// wraps to 8; the carousel therefore loops endlessly in both directions.
					for (; index < 0; index += (int)Map.FloorEditMax) { }
					for (; index >= (int)Map.FloorEditMax; index -= (int)Map.FloorEditMax) { }
					Vector2 position = screenCenter;
					position.X += -step * i;
					Program.game.spriteBatch.Draw(map.courseEditData[index].floorRenderTexture,
						position, null, alphaLitCenter, 0.0f, half, 1, SpriteEffects.None, 0);
				}
				// The immediate neighbours are drawn apart from the loop because only they take
				// the animated scale and tint.
				int indexLeft = editFloorListCursor - 1;
				for (; indexLeft < 0; indexLeft += (int)Map.FloorEditMax) { }
				for (; indexLeft >= (int)Map.FloorEditMax; indexLeft -= (int)Map.FloorEditMax) { }
				Vector2 positionLeft = screenCenter;
				positionLeft.X += -step;
				Program.game.spriteBatch.Draw(map.courseEditData[indexLeft].floorRenderTexture,
					positionLeft, null, alphaMltCenter, 0.0f, half, scaleCenter, SpriteEffects.None, 0);

				// 右側床表示
				for (int i = drawLimit; i > 1; i--)
				{
					int index = editFloorListCursor + i;
					for (; index < 0; index += (int)Map.FloorEditMax) { }
					for (; index >= (int)Map.FloorEditMax; index -= (int)Map.FloorEditMax) { }
					Vector2 position = screenCenter;
					position.X += step * i;
					Program.game.spriteBatch.Draw(map.courseEditData[index].floorRenderTexture,
						position, null, alphaLitCenter, 0.0f, half, 1, SpriteEffects.None, 0);
				}
				// The right neighbour uses the scale and tint that animate during a negative move.
				// It is followed by the centre preview, which uses scaleBorder plus the bob.
				int indexRight = editFloorListCursor + 1;
				for (; indexRight < 0; indexRight += (int)Map.FloorEditMax) { }
				for (; indexRight >= (int)Map.FloorEditMax; indexRight -= (int)Map.FloorEditMax) { }
				Vector2 positionRight = screenCenter;
				positionRight.X += step;
				Program.game.spriteBatch.Draw(map.courseEditData[indexRight].floorRenderTexture, 
					positionRight, null, alphaHidden, 0.0f, half, scaleHidden, SpriteEffects.None, 0);

				// 中央床表示
				Program.game.spriteBatch.Draw(map.courseEditData[editFloorListCursor].floorRenderTexture,
					screenCenter, null, alphaCenter, 0.0f, half, scaleBorder + 0.1f * dropDown, SpriteEffects.None, 0);

				#endregion

				#region 床 距離表示
				{
					// カーソルの距離表示
					float cursoredLength = 0;
					// The cursor distance is the sum of the sizes of floors after floorListBegin
					// and before editFloorInsertCursor, so it is 0 when the insert cursor is at or
					// before floorListBegin + 1.
					for (int index = map.floorListBegin + 1; index < editFloorInsertCursor; index++)
					{
						cursoredLength += Map.FloorSize[(int)map.floorList[index].type];
					}
					// The string is reformatted only when the summed distance changes, rather than
					// allocating a new string every frame.
					if (editCourseCursorStringWritten != cursoredLength)
					{
						// The cast truncates the distance, so 12.9 is shown as 12.
						editCourseCursorString = string.Format(Strings.CourseEdit_CourseCursor, (int)cursoredLength);
						editCourseCursorStringWritten = cursoredLength;
					}
					// This readout is left-aligned at 15% of the width, 42 pixels above infoTop.
					Vector2 position = new Vector2(Program.game.viewport.Width * 0.150f, infoTop - 42);
					Vector2 stringSize = base.ScreenManager.FontKeyInfoText.MeasureString(editCourseCursorString);
					Vector2 stringOrigin = new Vector2(0, stringSize.Y / 2);
					Vector2 stringDrawPosition = position + stringOrigin + new Vector2(0, 2);
					// A black copy offset 1 pixel down and right is drawn first as a drop shadow,
					// and the white text is drawn over it.
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editCourseCursorString, stringDrawPosition + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, stringOrigin, 1, SpriteEffects.None, 0);
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editCourseCursorString, stringDrawPosition, white, 0, stringOrigin, 1, SpriteEffects.None, 0);
					position.X += stringSize.X;

					// コース全体の距離表示
					float courseTotalLength = 0;
					// The total covers every floor strictly between floorListBegin and
					// floorListEnd, excluding both ends.
					for (int index = map.floorListBegin + 1; index < map.floorListEnd; index++)
					{
						courseTotalLength += Map.FloorSize[(int)map.floorList[index].type];
					}
					if (editCourseLengthStringWritten != courseTotalLength)
					{
						editCourseLengthString = string.Format(Strings.CourseEdit_CourseLength, (int)courseTotalLength);
						editCourseLengthStringWritten = courseTotalLength;
					}
					position = new Vector2(Program.game.viewport.Width * 0.850f, infoTop - 42);
					stringSize = base.ScreenManager.FontKeyInfoText.MeasureString(editCourseLengthString);
					stringOrigin = new Vector2(0, stringSize.Y / 2);
					// Subtracting the measured width right-aligns this readout at 85% of the
					// width, mirroring the cursor readout on the left.
					stringDrawPosition = position + stringOrigin + new Vector2(-stringSize.X, 2);
					position.X -= stringSize.X;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editCourseLengthString, stringDrawPosition + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, stringOrigin, 1, SpriteEffects.None, 0);
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editCourseLengthString, stringDrawPosition, white, 0, stringOrigin, 1, SpriteEffects.None, 0);
				}
				#endregion
				#endregion
			}
			else if (editMode == EditMode.Edit || editMode == EditMode.AddEdit)
			{
				#region キー説明

				if (editEditInfoDisp)
				{
				    // This legend uses the same right-to-left packing as the floor legend: the top
				    // row shows the value adjustments, and the bottom row shows cancel, confirm
				    // and legend toggle.
				    Rectangle infoFrame = new Rectangle(0, (int)(Program.game.viewport.Height * 0.1f), Program.game.viewport.Width, 80);
					Program.game.spriteBatch.Draw(windowTexture, infoFrame, white);
					Vector2 keyInfoPosition = new Vector2(Program.game.viewport.Width * 0.90f, Program.game.viewport.Height * 0.1f + 4);
					Vector2 keyInfoSize;
					Vector2 keyInfoOrigin;
					Vector2 keyInfoDrawPosition;
					Rectangle keyInfoButtonFrame;

					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_FloorScaleY_Edit);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_FloorScaleY_Edit, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)dPad_udTexture.Height * dPad_udTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(dPad_udTexture, keyInfoButtonFrame, white);

					// The D-pad and left thumbstick icons share one label, so they are separated
					// by 2 pixels rather than 40.
					keyInfoPosition.X -= keyInfoButtonFrame.Width + 2;
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)leftThumbstick_udTexture.Height * leftThumbstick_udTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(leftThumbstick_udTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_FloorSpeed_Edit);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_FloorSpeed_Edit, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)dPad_lrTexture.Height * dPad_lrTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(dPad_lrTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 2;
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)leftThumbstick_lrTexture.Height * leftThumbstick_lrTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(leftThumbstick_lrTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;

					keyInfoPosition = new Vector2(Program.game.viewport.Width * 0.90f, Program.game.viewport.Height * 0.1f + 4 + 40);
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.Common_Cancel);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.Common_Cancel, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonBTexture.Height * buttonBTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonBTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.Common_OK);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.Common_OK, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonATexture.Height * buttonATexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonATexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
					keyInfoSize = base.ScreenManager.FontKeyInfoText.MeasureString(Strings.CourseEdit_InfoDisp);
					keyInfoOrigin = new Vector2(0, keyInfoSize.Y / 2);
					keyInfoDrawPosition = keyInfoPosition + keyInfoOrigin + new Vector2(-keyInfoSize.X, 2);
					keyInfoPosition.X -= keyInfoSize.X + 8;
					Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, Strings.CourseEdit_InfoDisp, keyInfoDrawPosition, white, 0, keyInfoOrigin, 1, SpriteEffects.None, 0);
					keyInfoButtonFrame = new Rectangle((int)keyInfoPosition.X, (int)keyInfoPosition.Y,
						(int)(32 / (float)buttonBackTexture.Height * buttonBackTexture.Width), 32);
					keyInfoButtonFrame.Offset(-keyInfoButtonFrame.Width, 0);
					Program.game.spriteBatch.Draw(buttonBackTexture, keyInfoButtonFrame, white);

					keyInfoPosition.X -= keyInfoButtonFrame.Width + 40;
				}

				#endregion

				#region 床 編集情報表示

				// editFloorIndex must be a valid index into map.floorList. The cache compares raw
				// float values, so a change that still rounds to the same two-decimal text is
				// reformatted anyway.
				if (editScaleYStringWritten != map.floorList[editFloorIndex].editScaleY)
				{
					editScaleYString = string.Format(Strings.CourseEdit_FloorScaleY, map.floorList[editFloorIndex].editScaleY.ToString("F2"));
					editScaleYStringWritten = map.floorList[editFloorIndex].editScaleY;
				}
				Vector2 position = new Vector2(Program.game.viewport.Width * 0.150f, infoTop - 42);
				Vector2 stringSize = base.ScreenManager.FontKeyInfoText.MeasureString(editScaleYString);
				Vector2 stringOrigin = new Vector2(0, stringSize.Y / 2);
				Vector2 stringDrawPosition = position + stringOrigin + new Vector2(0, 2);
				Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editScaleYString, stringDrawPosition + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, stringOrigin, 1, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editScaleYString, stringDrawPosition, white, 0, stringOrigin, 1, SpriteEffects.None, 0);
				position.X += stringSize.X;

				if (editBulgeSpeedStringWritten != map.floorList[editFloorIndex].editBulgeSpeed)
				{
					editBulgeSpeedString = string.Format(Strings.CourseEdit_FloorSpeed, map.floorList[editFloorIndex].editBulgeSpeed.ToString("F2"));
					editBulgeSpeedStringWritten = map.floorList[editFloorIndex].editBulgeSpeed;
				}
				// The bulge speed is right-aligned at 85% of the width, mirroring the scale
				// readout on the left, and uses the same black shadow offset.
				position = new Vector2(Program.game.viewport.Width * 0.850f, infoTop - 42);
				stringSize = base.ScreenManager.FontKeyInfoText.MeasureString(editBulgeSpeedString);
				stringOrigin = new Vector2(0, stringSize.Y / 2);
				stringDrawPosition = position + stringOrigin + new Vector2(-stringSize.X, 2);
				position.X -= stringSize.X;
				Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editBulgeSpeedString, stringDrawPosition + new Vector2(1, 1), Color.Black * TransitionAlpha, 0, stringOrigin, 1, SpriteEffects.None, 0);
				Program.game.spriteBatch.DrawString(base.ScreenManager.FontKeyInfoText, editBulgeSpeedString, stringDrawPosition, white, 0, stringOrigin, 1, SpriteEffects.None, 0);

				#endregion
			}

			#region 画像等の終了化

			// This closes the batch opened before the mode branches and flushes every queued
			// overlay draw.
			Program.game.spriteBatch.End();

			#endregion
		}
	}
}
