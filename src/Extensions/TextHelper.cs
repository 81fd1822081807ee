/*
 * Draws a fixed string with a SpriteFont through a SpriteBatch. TextHelper fixes font, text,
 * alignment, scale and colour at construction and lets only the position change. Draw turns
 * MiddleCenter into a draw origin at half the measured text size, and TopLeft into a zero origin.
 * WrapText breaks text into lines between space-separated words by measured width. DrawInt32 draws
 * a number's text at scale 1 with no origin.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Extensions
{
    /// <summary>
    /// Where a TextHelper's position sits on its text.
    /// </summary>
    public enum TextAlignment
    {
        TopLeft,
        MiddleCenter
    }

    /// <summary>
    /// A piece of text with its font, position, alignment, scale and colour, ready to draw.
    /// </summary>
    public class TextHelper
    {
        private readonly SpriteFont font;
        private readonly string text;
        private readonly TextAlignment alignment;
        private readonly float scale;
        private readonly Color color;

        public Vector2 FontPosition { get; set; }

        public TextHelper(SpriteFont font, string text, Vector2 position, TextAlignment alignment, float scale, Color color)
        {
            this.font = font;
            this.text = text;
            this.alignment = alignment;
            this.scale = scale;
            this.color = color;
            FontPosition = position;
        }

        public TextHelper(SpriteFont font, string text, Vector2 position, float scale, Color color)
            : this(font, text, position, TextAlignment.TopLeft, scale, color)
        {
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The origin is in unscaled text pixels and DrawString scales around it, so centring
            // holds at any scale. For example, text measuring 120 by 30 gets origin (60, 15),
            // which puts its centre on FontPosition.
            Vector2 origin = alignment == TextAlignment.MiddleCenter ? font.MeasureString(text) / 2 : Vector2.Zero;
            spriteBatch.DrawString(font, text, FontPosition, color, 0f, origin, scale, SpriteEffects.None, 0f);
        }

        public static string WrapText(SpriteFont font, string text, float width)
        {
            return font.WrapText(text, width);
        }
    }

    public static class SpriteFontExtensions
    {
        /// <summary>
        /// Breaks the text into lines no wider than width, between words; a word wider than the
        /// width stands on a line of its own.
        /// </summary>
        public static string WrapText(this SpriteFont font, string text, float width)
        {
            StringBuilder wrapped = new StringBuilder();
            float spaceWidth = font.MeasureString(" ").X;
            float lineWidth = 0f;

            foreach (string word in text.Split(' '))
            {
                float wordWidth = font.MeasureString(word).X;
                // Widths are in unscaled font pixels. Take width 100, a space 5 wide, and words
                // 40, 50 and 20 wide. The first word goes on unchecked, giving 40. The second
                // fits, since 40 + 5 + 50 = 95. The third would reach 120, so it starts a new line
                // at 20. A line's first word is never checked, so an overlong word stays whole.
                if (lineWidth > 0f && lineWidth + spaceWidth + wordWidth > width)
                {
                    wrapped.Append('\n');
                    lineWidth = 0f;
                }
                else if (lineWidth > 0f)
                {
                    wrapped.Append(' ');
                    lineWidth += spaceWidth;
                }
                wrapped.Append(word);
                lineWidth += wordWidth;
            }
            return wrapped.ToString();
        }
    }

    public static class SpriteBatchExtensions
    {
        public static void DrawInt32(this SpriteBatch spriteBatch, SpriteFont font, int value, Vector2 position, Color color)
        {
            spriteBatch.DrawString(font, value.ToString(), position, color);
        }
    }
}
