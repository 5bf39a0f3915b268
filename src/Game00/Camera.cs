/*
 * Camera that scrolls the play field sideways through scrollPos, after setting its position and
 * target heights and depths from constants in the constructor. The starting scroll depends on the
 * run mode. Each Update first saves the previous view-projection matrix and scroll. In Game and
 * HowToPlay modes it then advances scrollPos as characters get ahead of it, or drifts at a
 * constant rate at the goal. In Edit mode it clamps the scroll and picks the visible floor nearest
 * the scroll position as the insert cursor. GetMove gives the per-frame scroll step.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using AsLib;
using DorvaBex.Main.Localization;
namespace Main
{
	namespace Game00
    {
		public class Camera : AsCamera
		{
            public const float DefaultPositionY         = 980.0f;
            public const float DefaultPositionZ         = 1000.0f;
            public const float DefaultTargetY           = -1020.0f;
            public const float DefaultTargetZ           = -1200.0f;
            public const float MoveMaxY                 = 10.0f;
            public const float MinScrollX               = 0.1f;

            /// <summary>
            /// Game screen whose state, characters and map decide how the scroll moves.
            /// </summary>
            private GameMain screen;
            
            public Vector3 scrollPos;
            /// <summary>
            /// Holds scrollPos as it was before the current Update, so GetMove returns this frame's
            /// step.
            /// </summary>
            public Vector3 scrollPosPrev;
            public Matrix viewProjectionPrev;
            /// <summary>
            /// Only X is used: the last scroll step applied, which the next step is smoothed
            /// toward.
            /// </summary>
            private Vector3 powerPrev;

            public Camera(GameMain screen)
            {
                this.screen = screen;
                fieldOfView = 0.2f;
                position.Y = DefaultPositionY;
                position.Z = DefaultPositionZ;
                target.Y = DefaultTargetY;
                target.Z = DefaultTargetZ;
                // Any other run mode leaves scrollPos at the zero vector.
                if(Program.game.runData.runMode == RunData.RunMode.Game)
                {
                    scrollPos = new Vector3(428.0f, 0, 0);
                }
                else if(Program.game.runData.runMode == RunData.RunMode.Edit)
                {
                    scrollPos = new Vector3(330.0f, 0, 0);
                }
                else if(Program.game.runData.runMode == RunData.RunMode.HowToPlay)
                {
                    //Edit１画面目に合わせる
                    scrollPos = new Vector3(628.0f, 0, 0);
                }
                // Matching the previous scroll to the start makes the first GetMove zero.
                scrollPosPrev = scrollPos;
            }

            public override void Update(GameTime gameTime)
            {
                // Captured before base.Update, so it holds the matrix of the frame before this
                // one.
                viewProjectionPrev = ViewProjectionMatrix();
                base.Update(gameTime);
                if(screen.IsActiveGame)
                {
                    scrollPosPrev = scrollPos;
                    if(Program.game.runData.runMode == RunData.RunMode.Game || Program.game.runData.runMode == RunData.RunMode.HowToPlay)
                    {
                        if(screen.state == GameMain.STATE.Run)
                        {
                            float maxY = 0.0f;
                            foreach (Character chara in screen.character)
                            {
                                // Distance of the character ahead of the scroll; only the part
                                // beyond 80 pushes the camera. Example: 100 ahead gives px 20,
                                // power sin(pi/6) = 0.5, so px becomes 10, which stays under maxX
                                // 20. The sine eases the push in over the first 60 units, and the
                                // 200 clamp caps it.
                                float px = chara.Pos().X - scrollPos.X;
                                if (px > 80)
                                {
                                    px -= 80;
                                    float maxX = px;
                                    px = MathHelper.Clamp(px, 0, 200);
                                    float power = (px < 60.0f) ? (float)Math.Sin(Math.PI / 2.0 * (px / 60.0f)) : 1;
                                    px *= power;
                                    // px times a power of at most 1 never exceeds the overshoot,
                                    // so the step stays within maxX.
                                    px = MathHelper.Clamp(px, 0, maxX);
                                }
                                else
                                {
                                    px = 0;
                                }
                                // SmoothStep with amount 0.1 moves only 0.028 of the way from the
                                // last step to the target, e.g. from 0 toward 10 gives 0.28. This
                                // runs once per character, so with several characters the scroll
                                // advances several times per frame and powerPrev carries over
                                // between them.
                                float pow = MathHelper.SmoothStep (powerPrev.X, px, MinScrollX);
                                scrollPos.X += pow;
                                powerPrev.X = pow;
                                maxY = Math.Max(maxY, chara.pos.Y);
                            }
                        }
                        else if(screen.state == GameMain.STATE.Goal)
                        {
                            // At the goal the camera keeps creeping by 0.1 per update, and the
                            // smoothing state is set to match.
                            scrollPos.X += MinScrollX;
                            powerPrev.X = MinScrollX;
                        }
                    }
                    else if(Program.game.runData.runMode == RunData.RunMode.Edit)
                    {
                        EditCameraScrollUpdate();
                        
                        // Defaults to the first insertable floor; the loop below replaces it with
                        // the visible floor whose centre is nearest the scroll X, keeping the
                        // earlier floor on ties.
                        screen.editFloorInsertCursor = screen.map.floorListBegin + 1;
                        float tempX = float.MaxValue;
                        for (int f = screen.map.drawFrontArea.floorBegin; f <= screen.map.drawFrontArea.floorEnd; f++)
                        {
                            if (f >= screen.map.floorListBegin + 1 && f <= screen.map.floorListEnd)
                            {
                                float chaX = screen.map.GetFloorCenterX(f);
                                chaX -= scrollPos.X;
                                if (Math.Abs(chaX) < tempX)
                                {
                                    tempX = Math.Abs(chaX);
                                    screen.editFloorInsertCursor = f;
                                }
                            }
                        }
                        
                    }
                }
            }
            
            /// <summary>
            /// src must be a Camera or the cast throws; powerPrev is not copied, so smoothing
            /// continues from this camera's own last step.
            /// </summary>
            public override void Copy(AsCamera src)
            {
                Camera c = (Camera)src;
                base.Copy(src);
                scrollPos = c.scrollPos;
                scrollPosPrev = c.scrollPosPrev;
                viewProjectionPrev = c.viewProjectionPrev;
            }

            public Vector3 GetMove()
            {
                return scrollPos - scrollPosPrev;
            }
            /// <summary>
            /// Only acts in Edit mode and keeps scroll X between 330 and 330 + total floor size *
            /// 20 + 60, e.g. a total size of 10 gives a range of 330 to 590.
            /// </summary>
            public void EditCameraScrollUpdate()
            {
                if(Program.game.runData.runMode == RunData.RunMode.Edit)
                {
                    if(scrollPos.X < 330)
                    {
                        scrollPos.X = 330;
                    }
                    if(scrollPos.X > 330 + screen.map.floorListTotalSize * 20 + 60)
                    {
                        scrollPos.X = 330 + screen.map.floorListTotalSize * 20 + 60;
                    }
                }
            }
            /// <summary>
            /// Returns to the HowToPlay start with a zero step and no smoothing carried over, so
            /// the next GetMove is zero.
            /// </summary>
            public void HowToPlayCameraReset()
            {
                scrollPos = new Vector3(628.0f,0.0f,0.0f);              
                scrollPosPrev = scrollPos;
                powerPrev = Vector3.Zero;
            }
		}
	}
}
