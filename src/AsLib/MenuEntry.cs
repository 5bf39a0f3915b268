using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DorvaBex.Main.Localization;

namespace AsLib
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen: a label, an optional
    /// value column (TextSub) with min/max arrows, the key help shown while it is
    /// selected, and the events raised when the player presses a button on it.
    /// </summary>
    public class MenuEntry
    {
        /// <summary>
        /// One key help item: button icons followed by a label.
        /// </summary>
        public class KeyInfoData
        {
            public enum Buttom
            {
                A,
                B,
                X,
                Y,
                LB,
                RB,
                Start,
                Back,
            }

            public Buttom[] buttoms;
            public string text;

            public KeyInfoData(Buttom buttom, string text)
                : this(new Buttom[] { buttom }, text)
            {
            }

            public KeyInfoData(Buttom[] buttoms, string text)
            {
                this.buttoms = buttoms;
                this.text = text;
            }
        }

        /// <summary>
        /// Layout modes for Arrangement.
        /// Center: label centred; a label-less entry shows TextSub centred between arrows.
        /// Subtraction: label left-aligned at PositionX, TextSub centred at PositionXSub between arrows.
        /// SUB_ARROW_B: as Subtraction, with the arrows set wide for a button icon.
        /// Scroll: label and TextSub left-aligned at PositionX and PositionXSub, for long lists.
        /// </summary>
        public static class ArrangementType
        {
            public const int Center = 0;
            public const int Subtraction = 1;
            public const int SUB_ARROW_B = 2;
            public const int Scroll = 4;
        }

        // Half the distance between the SUB_ARROW_B arrows.
        const float ArrowBWidth = 64;

        string text;
        string textSub;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        float selectionFade;

        Vector2 position;

        public string SubNumMin;
        public string SubNumMax;

        /// <summary>
        /// X offsets of the label and of TextSub from Position.
        /// </summary>
        public float PositionX;
        public float PositionXSub;

        public int Arrangement = ArrangementType.Center;

        /// <summary>
        /// Alignment of TextSub as a numpad code (4 left, 5 centre, 6 right); 0 leaves it to
        /// Arrangement.
        /// </summary>
        public int ArrangementSub;

        /// <summary>
        /// Key help shown while the entry is selected, in display order.
        /// </summary>
        public List<KeyInfoData> keyInfoData;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public string TextSub
        {
            get { return textSub; }
            set { textSub = value; }
        }

        /// <summary>
        /// Set by the MenuScreen each frame. Y is the top of the text line.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public event EventHandler<PlayerIndexEventArgs> Selected;
        public event EventHandler<PlayerIndexEventArgs> SelectedX;
        public event EventHandler<PlayerIndexEventArgs> SelectedY;
        public event EventHandler<PlayerIndexEventArgs> SelectedStart;
        public event EventHandler<PlayerIndexEventArgs> SelectedLB;
        public event EventHandler<PlayerIndexEventArgs> SelectedRB;

        internal void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        internal void OnSelectEntryX(PlayerIndex playerIndex)
        {
            if (SelectedX != null)
                SelectedX(this, new PlayerIndexEventArgs(playerIndex));
        }

        internal void OnSelectEntryY(PlayerIndex playerIndex)
        {
            if (SelectedY != null)
                SelectedY(this, new PlayerIndexEventArgs(playerIndex));
        }

        internal void OnSelectEntryStart(PlayerIndex playerIndex)
        {
            if (SelectedStart != null)
                SelectedStart(this, new PlayerIndexEventArgs(playerIndex));
        }

        internal void OnSelectEntryLB(PlayerIndex playerIndex)
        {
            if (SelectedLB != null)
                SelectedLB(this, new PlayerIndexEventArgs(playerIndex));
        }

        internal void OnSelectEntryRB(PlayerIndex playerIndex)
        {
            if (SelectedRB != null)
                SelectedRB(this, new PlayerIndexEventArgs(playerIndex));
        }

        public MenuEntry(string text)
            : this(text, null)
        {
        }

        public MenuEntry(string text, string textSub)
        {
            this.text = text;
            this.textSub = textSub;

            keyInfoData = new List<KeyInfoData>();
            keyInfoData.Add(new KeyInfoData(KeyInfoData.Buttom.A, Strings.Common_Confirm));
            keyInfoData.Add(new KeyInfoData(KeyInfoData.Buttom.B, Strings.Common_Back));
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(GameScreen screen, bool isSelected, GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }

        /// <summary>
        /// Draws the menu entry, inside the screen's SpriteBatch.Begin/End.
        /// </summary>
        public virtual void Draw(GameScreen screen, bool isSelected, float alpha, GameTime gameTime)
        {
            SpriteBatch spriteBatch = AsLib.spriteBatch;
            SpriteFont font = screen.ScreenManager.FontMenu;

            // Draw the selected entry in yellow, otherwise white.
            Color color = isSelected ? Color.Yellow : Color.White;

            // Pulsate the size of the selected menu entry.
            double time = gameTime.TotalGameTime.TotalSeconds;
            float pulsate = (float)Math.Sin(time * 6) + 1;
            float scale = 1 + pulsate * 0.05f * selectionFade;

            color *= screen.TransitionAlpha * alpha;

            bool hasText = !string.IsNullOrEmpty(text);
            bool hasSub = !string.IsNullOrEmpty(textSub);

            if (hasText)
            {
                if (Arrangement == ArrangementType.Center)
                    DrawText(spriteBatch, font, text, position.X + PositionX, 5, color, scale);
                else
                    DrawText(spriteBatch, font, text, position.X + PositionX, 4, color, scale);
            }

            if (hasSub)
            {
                int align;
                if (ArrangementSub != 0)
                    align = ArrangementSub;
                else if (Arrangement == ArrangementType.Scroll || (Arrangement == ArrangementType.Center && hasText))
                    align = 4;
                else
                    align = 5;
                DrawText(spriteBatch, font, textSub, position.X + PositionXSub, align, color, scale);
            }

            // Arrows around the value column; each one is hidden when the value is at its end.
            if (SubNumMin != null && SubNumMax != null && (hasSub || Arrangement == ArrangementType.SUB_ARROW_B))
            {
                float half;
                if (Arrangement == ArrangementType.SUB_ARROW_B)
                    half = ArrowBWidth;
                else
                    half = font.MeasureString(hasSub ? textSub : "").X / 2 + 16;

                if (textSub != SubNumMin)
                    DrawText(spriteBatch, font, "<", position.X + PositionXSub - half, 6, color, 1);
                if (textSub != SubNumMax)
                    DrawText(spriteBatch, font, ">", position.X + PositionXSub + half, 4, color, 1);
            }
        }

        /// <summary>
        /// Draws one string at x with a numpad alignment (4 left, 5 centre, 6 right).
        /// </summary>
        void DrawText(SpriteBatch spriteBatch, SpriteFont font, string s, float x, int align, Color color, float scale)
        {
            Vector2 size = font.MeasureString(s);
            Vector2 origin = new Vector2(0, size.Y / 2);
            if (align == 5)
                origin.X = size.X / 2;
            else if (align == 6)
                origin.X = size.X;

            spriteBatch.DrawString(font, s, new Vector2(x, position.Y + size.Y / 2), color, 0,
                                   origin, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// The screen bounds of the entry's main text (TextSub for a label-less entry).
        /// </summary>
        public virtual Rectangle GetRectangle(GameScreen screen)
        {
            SpriteFont font = screen.ScreenManager.FontMenu;

            bool hasText = !string.IsNullOrEmpty(text);
            string s = hasText ? text : (textSub ?? "");
            Vector2 size = font.MeasureString(s);

            float x;
            if (hasText)
            {
                x = position.X + PositionX;
                if (Arrangement == ArrangementType.Center)
                    x -= size.X / 2;
            }
            else
            {
                x = position.X + PositionXSub;
                if (ArrangementSub == 6)
                    x -= size.X;
                else if (ArrangementSub != 4)
                    x -= size.X / 2;
            }

            return new Rectangle((int)x, (int)position.Y, (int)size.X, (int)size.Y);
        }
    }
}
