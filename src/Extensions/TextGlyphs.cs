/*
 * Walks Text from left to right, keeping a pen position. A known bracket token draws its texture
 * and moves the pen by the scaled width. A newline sends the pen back to Position.X one
 * LineSpacing down. Anything else is drawn as a plain run up to the next '[' or newline.
 * LoadContent must run first, because Draw uses the font and textures it loads.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Extensions
{
    /// <summary>
    /// Draws a line of text in which the tokens [A], [B], [X], [Y], [LT], [RT], [LTHUMB] and
    /// [DPAD] stand for controller button images, scaled by ButtonScale; "\n" starts a new line.
    /// </summary>
    public class TextGlyphs
    {
        static readonly string[] buttonNames = { "A", "B", "X", "Y", "LT", "RT", "LTHUMB", "DPAD" };
        static readonly char[] runEnds = { '[', '\n' };

        private SpriteFont font;
        private readonly Dictionary<string, Texture2D> buttons = new Dictionary<string, Texture2D>();

        public string Text { get; set; } = string.Empty;
        public Vector2 Position { get; set; }
        public Color Color { get; set; } = Color.White;
        public float ButtonScale { get; set; } = 1f;

        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
            font = content.Load<SpriteFont>("gamefont");
            // The keys include the brackets, so Draw can look up the token substring directly.
            foreach (string name in buttonNames)
                buttons["[" + name + "]"] = content.Load<Texture2D>("Buttons/" + name);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 position = Position;
            int start = 0;
            while (start < Text.Length)
            {
                // Only a '[' can open a token. IndexOf gives -1 when no ']' follows, and the > 0
                // test rejects that.
                int tokenEnd = Text[start] == '[' ? Text.IndexOf(']', start) : -1;
                Texture2D button;
                if (tokenEnd > 0 && buttons.TryGetValue(Text.Substring(start, tokenEnd - start + 1), out button))
                {
                    // Centred on the line; the image keeps its own colours and takes only the
                    // text's fade.
                    float size = button.Height * ButtonScale;
                    // For example, LineSpacing 40 and a 64-pixel button at scale 0.5 give a size
                    // of 32, so the button is drawn 4 pixels down.
                    spriteBatch.Draw(button, new Vector2(position.X, position.Y + (font.LineSpacing - size) / 2), null, Color.White * (Color.A / 255f),
                        0f, Vector2.Zero, ButtonScale, SpriteEffects.None, 0f);
                    position.X += button.Width * ButtonScale;
                    start = tokenEnd + 1;
                }
                else if (Text[start] == '\n')
                {
                    position = new Vector2(Position.X, position.Y + font.LineSpacing);
                    start++;
                }
                else
                {
                    // Searching from start + 1 lets an unknown token be drawn as text: for "[Z]
                    // go" the lookup fails and the run is all of "[Z] go".
                    int end = Text.IndexOfAny(runEnds, start + 1);
                    string run = Text.Substring(start, (end < 0 ? Text.Length : end) - start);
                    spriteBatch.DrawString(font, run, position, Color);
                    position.X += font.MeasureString(run).X;
                    start += run.Length;
                }
            }
        }
    }
}
