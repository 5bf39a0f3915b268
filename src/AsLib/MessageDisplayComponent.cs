/*
 * Keeps a short list of text notifications, formatted on arrival, and draws them each frame as a
 * right-aligned column. ShowMessage, Update and Draw all take the same lock on the list, so
 * messages can be added while the game loop ages, removes and draws them. Update adds elapsed game
 * time to each message and drops those three seconds old; Draw fades each one out over its last
 * half second.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsLib
{
    /// <summary>
    /// Shows short notifications (e.g. a gamer joined or left), stacked down from position
    /// and right-aligned to it; each fades out after a few seconds.
    /// </summary>
    public class MessageDisplayComponent : DrawableGameComponent
    {
        class NotificationMessage
        {
            public string Text;
            public TimeSpan Age;
        }

        static readonly TimeSpan MessageLifetime = TimeSpan.FromSeconds(3);
        static readonly TimeSpan FadeTime = TimeSpan.FromSeconds(0.5);

        List<NotificationMessage> messages = new List<NotificationMessage>();
        object syncObject = new object();

        /// <summary>
        /// Right-hand anchor of the first message.
        /// </summary>
        public Vector2 position;

        public MessageDisplayComponent(Game game)
            : base(game)
        {
            position = new Vector2(1180, 140);
        }

        /// <summary>
        /// Adds a message; safe to call from any thread.
        /// </summary>
        public void ShowMessage(string message, params object[] parameters)
        {
            // Formatting happens before the lock, so a bad format string throws without touching
            // the list.
            string formattedMessage = string.Format(message, parameters);

            lock (syncObject)
            {
                messages.Add(new NotificationMessage { Text = formattedMessage });
            }
        }

        public override void Update(GameTime gameTime)
        {
            lock (syncObject)
            {
                foreach (NotificationMessage message in messages)
                    message.Age += gameTime.ElapsedGameTime;

                // Removal happens here rather than in Draw, so every message Draw sees is younger
                // than MessageLifetime and its alpha stays above zero.
                messages.RemoveAll(m => m.Age >= MessageLifetime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            lock (syncObject)
            {
                if (messages.Count == 0)
                    return;

                SpriteFont font = AsLib.screenManager.FontMenu;
                Vector2 p = position;

                AsLib.spriteBatch.Begin();
                foreach (NotificationMessage message in messages)
                {
                    float alpha = 1;
                    // Example: at Age 2.75 s, (3 - 2.75) / 0.5 gives alpha 0.5.
                    if (message.Age > MessageLifetime - FadeTime)
                        alpha = (float)((MessageLifetime - message.Age).TotalSeconds / FadeTime.TotalSeconds);

                    Vector2 size = font.MeasureString(message.Text);
                    // An origin of (width, 0) puts the text's right edge at p, and p.Y then moves
                    // down one text height per message.
                    AsLib.spriteBatch.DrawString(font, message.Text, p, Color.White * alpha, 0,
                                                 new Vector2(size.X, 0), 1, SpriteEffects.None, 0);
                    p.Y += size.Y;
                }
                AsLib.spriteBatch.End();
            }
        }
    }
}
