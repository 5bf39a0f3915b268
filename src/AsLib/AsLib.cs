/*
 * Shared static references that the rest of the library reads directly, with no locking or null
 * checks; AsCamera, for one, reads viewport in its constructor and when projecting points. bgColor
 * is the only field with a default.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// Library globals, set by the game in Initialize.
    /// </summary>
    public static class AsLib
    {
        public static Game game;
        public static GraphicsDeviceManager graphics;
        /// <summary>
        /// Must hold the real viewport before any AsCamera is created, since its aspect ratio is
        /// copied then.
        /// </summary>
        public static Viewport viewport;
        public static PresentationParameters presentationParameters;
        public static ScreenManager screenManager;
        public static MessageDisplayComponent messageDisplay;
        public static SpriteBatch spriteBatch;
        public static BasicEffect basicEffect;
        public static AsPad[] pad;
        public static Random random;
        public static RenderTarget2D renderTarget1;
        public static RenderTarget2D renderTarget2;
        public static AudioEngine audioEngine;
        public static SoundBank soundBank;
        public static WaveBank waveBank;
        public static Color bgColor = Color.Black;
    }
}
