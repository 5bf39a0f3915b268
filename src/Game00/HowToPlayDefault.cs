/*
 * Tutorial popup layer that mirrors player input on a controller picture. Draw reads the held
 * button bits in howToPlayPress and the left stick in howToPlayLStick. For each of five buttons it
 * keeps a counter of draws since the last press, and it shows a highlight while the button is held
 * and for a short time after release. It also draws stick arrows whose opacity follows how far the
 * stick is pushed. Everything is placed relative to the centre of the base class's controller
 * rectangle and faded with TransitionAlpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AsLib;
namespace Main
{
    namespace Game00
    {
        internal class HowToPlayDefault : HowToPlayBase
        {
		              
            /// <summary>
            /// Number of draws a highlight stays visible after its button is released.
            /// </summary>
            const int DISP_FRAME        = 8;
            
            /// <summary>
            /// Button bitmask of currently held buttons, tested against Input.Button flags in Draw.
            /// </summary>
            public uint howToPlayPress;
            public  Vector2 howToPlayLStick;
            /// <summary>
            /// Starting at DISP_FRAME hides every highlight at first: with no press, the first Draw
            /// raises the counter to 9, which fails the ≤ 8 test.
            /// </summary>
            int countX            = DISP_FRAME;
            int countY            = DISP_FRAME;
            int countA            = DISP_FRAME;
            int countB            = DISP_FRAME;
            int countRT           = DISP_FRAME;
            public HowToPlayDefault(string message, EventHandler<PlayerIndexEventArgs> okEvent = null)
                : base( message, okEvent)
            {
            }

            public override void Draw(GameTime gameTime)
            {
                Color color = Color.White * TransitionAlpha;
                Point point = GetControllerRectangle().Center;

                // Drawn first so the highlights and arrows below land on top of the controller
                // art.
                base.Draw(gameTime);               
                Program.game.spriteBatch.Begin();               

                //入力回数リセット
                //X
                if(!((howToPlayPress & Input.Button.X) == Input.Button.X))
                {
                    // Counting happens in Draw, so the linger time is measured in draws rather
                    // than seconds. A press resets the count to 0; after release it shows on
                    // counts 1 to 8, which is eight more draws, and hides from 9.
                    countX += 1;
                }  
                if((howToPlayPress & Input.Button.X) == Input.Button.X)
                {
                    countX = 0;
                }
                //Y
                if(!((howToPlayPress & Input.Button.Y) == Input.Button.Y))
                {
                    countY += 1;
                } 
                if((howToPlayPress & Input.Button.Y) == Input.Button.Y)
                {
                    countY = 0;
                }
                //A
                if(!((howToPlayPress & Input.Button.A) == Input.Button.A))
                {
                    countA += 1;
                } 
                if((howToPlayPress & Input.Button.A) == Input.Button.A)
                {
                    countA = 0;
                }
                //B
                if(!((howToPlayPress & Input.Button.B) == Input.Button.B))
                {
                    countB += 1;
                }
                if((howToPlayPress & Input.Button.B) == Input.Button.B)
                {
                    countB = 0;
                }
                //RT
                if(!((howToPlayPress & Input.Button.RT) == Input.Button.RT))
                {
                    countRT += 1;
                } 
                if((howToPlayPress & Input.Button.RT) == Input.Button.RT)
                {
                    countRT = 0;
                } 

                //ボタン画像

                Rectangle buttonX;
                Rectangle buttonY;
                Rectangle buttonA;
                Rectangle buttonB;
                Rectangle buttonRT;
                
                //ボタンX
                if(countX <= DISP_FRAME)
                {
                    // All four face buttons reuse the A-button texture as their highlight and
                    // differ only in offset from the controller centre.
                    buttonX = new Rectangle(point.X + 47, point.Y - 21, howToPlayButtonATexture.Width, howToPlayButtonATexture.Height);
                    Program.game.spriteBatch.Draw(howToPlayButtonATexture, buttonX, color * 0.8f);
                }
                
                //ボタンY
                if(countY <= DISP_FRAME)
                {
                    buttonY = new Rectangle(point.X + 73, point.Y - 44, howToPlayButtonATexture.Width, howToPlayButtonATexture.Height);
                    Program.game.spriteBatch.Draw(howToPlayButtonATexture, buttonY, color * 0.8f);
                }
                
                //ボタンA
                if(countA <= DISP_FRAME)
                {
                    buttonA = new Rectangle(point.X + 67, point.Y - 4, howToPlayButtonATexture.Width, howToPlayButtonATexture.Height);
                    Program.game.spriteBatch.Draw(howToPlayButtonATexture, buttonA, color * 0.8f);
                }
                
                //ボタンB
                if(countB <= DISP_FRAME)
                {
                    buttonB = new Rectangle(point.X + 93, point.Y - 23, howToPlayButtonATexture.Width, howToPlayButtonATexture.Height);
                    Program.game.spriteBatch.Draw(howToPlayButtonATexture, buttonB, color * 0.8f);
                }
                
                //ボタンRT
                if(countRT <= DISP_FRAME)
                {
                    // RT has its own texture, placed above the face buttons.
                    buttonRT = new Rectangle(point.X + 53, point.Y - 88, howToPlayButtonRTTexture.Width, howToPlayButtonRTTexture.Height);
                    Program.game.spriteBatch.Draw(howToPlayButtonRTTexture, buttonRT, color * 0.8f);
                }

                //操作系

                //左アナログスティック
                //↑↓                
                if(howToPlayLStick.Y > 0.0f)
                {
                    Rectangle stickUp = new Rectangle(point.X - 125, point.Y - 55, howToPlayStickUpTexture.Width, howToPlayStickUpTexture.Height);
                    // Opacity scales with the stick deflection, e.g. Y = 0.5 gives 0.8 * 0.5 = 0.4
                    // of the transition alpha. The signs exclude each other, so at most one
                    // vertical arrow is drawn.
                    Program.game.spriteBatch.Draw(howToPlayStickUpTexture, stickUp, color * 0.8f * (Math.Abs(howToPlayLStick.Y)/1.0f));
                }       
                if(howToPlayLStick.Y < 0.0f)
                {
                    Rectangle stickDown = new Rectangle(point.X - 125, point.Y + 1, howToPlayStickUpTexture.Width, howToPlayStickUpTexture.Height);
                    // The down arrow reuses the up texture flipped vertically, 56 pixels lower
                    // than the up arrow.
                    Program.game.spriteBatch.Draw(howToPlayStickUpTexture, stickDown, null, color * 0.8f * (Math.Abs(howToPlayLStick.Y) / 1.0f), 0.0f, Vector2.Zero, SpriteEffects.FlipVertically, 0.0f);
                }
                
                //←→
                if(howToPlayLStick.X < 0.0f)
                {
                    Rectangle stickLeft = new Rectangle(point.X - 154, point.Y - 27, howToPlayStickLeftTexture.Width, howToPlayStickLeftTexture.Height);
                    Program.game.spriteBatch.Draw(howToPlayStickLeftTexture, stickLeft, color * 0.8f * (Math.Abs(howToPlayLStick.X) / 1.0f));
                }
                if(howToPlayLStick.X > 0.0f)
                {
                    Rectangle stickRight = new Rectangle(point.X - 96, point.Y - 27, howToPlayStickLeftTexture.Width, howToPlayStickLeftTexture.Height);
                    // The right arrow reuses the left texture flipped horizontally, 58 pixels
                    // right of the left arrow.
                    Program.game.spriteBatch.Draw(howToPlayStickLeftTexture, stickRight, null, color * 0.8f * (Math.Abs(howToPlayLStick.X) / 1.0f), 0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);
                }

                Program.game.spriteBatch.End();
            }
        }
    }
}
