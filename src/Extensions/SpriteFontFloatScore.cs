/*
 * Keeps a list of floating score texts and animates them. Add resets each score's running state.
 * UpdateAllAnimatedPositions advances Age, moves and grows every score, then drops the dead ones.
 * DrawAll draws what is left, each centred on its position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Extensions
{
    /// <summary>
    /// A piece of text, such as "+480", that rises from StartPosition to EndPosition over its
    /// LifeSpan, grows to full size over SizeTime (both in milliseconds), and is gone when its
    /// life ends.
    /// </summary>
    public class SpriteFontFloatScore
    {
        /// <summary>
        /// Must be true when the score is added. The update only ever clears it and removes the
        /// score on that same call, so a score added with false is gone after the first update.
        /// </summary>
        public bool Alive;
        public Color Color = Color.White;
        public int LifeSpan;
        public int SizeTime;
        public string Score;
        public SpriteFont SpriteFont;
        public Vector2 StartPosition;
        public Vector2 EndPosition;

        public float Age;
        public Vector2 Position;
        public float Scale;

        public SpriteFontFloatScore()
        {
        }

        /// <summary>
        /// Copies the settings but not Age, Position or Scale, which Add resets, so one template
        /// can seed many scores.
        /// </summary>
        public SpriteFontFloatScore(SpriteFontFloatScore source)
        {
            Alive = source.Alive;
            Color = source.Color;
            LifeSpan = source.LifeSpan;
            SizeTime = source.SizeTime;
            Score = source.Score;
            SpriteFont = source.SpriteFont;
            StartPosition = source.StartPosition;
            EndPosition = source.EndPosition;
        }
    }

    public class SpriteFontFloatScores
    {
        private readonly List<SpriteFontFloatScore> scores = new List<SpriteFontFloatScore>();

        public void Add(SpriteFontFloatScore score)
        {
            score.Age = 0f;
            score.Position = score.StartPosition;
            score.Scale = 0f;
            scores.Add(score);
        }

        public void UpdateAllAnimatedPositions(GameTime gameTime)
        {
            foreach (SpriteFontFloatScore score in scores)
            {
                score.Age += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (score.Age >= score.LifeSpan)
                    score.Alive = false;

                // With LifeSpan 1000, the text is a quarter of the way along after 250 ms. Scale
                // with SizeTime 200 is 0.5 after 100 ms.
                score.Position = Vector2.Lerp(score.StartPosition, score.EndPosition, MathHelper.Clamp(score.Age / score.LifeSpan, 0f, 1f));
                score.Scale = MathHelper.Clamp(score.Age / score.SizeTime, 0f, 1f);
            }
            scores.RemoveAll(score => !score.Alive);
        }

        public void DrawAll(SpriteBatch spriteBatch)
        {
            foreach (SpriteFontFloatScore score in scores)
            {
                // An origin at half the measured size centres the text on Position, so it grows
                // outward from there.
                spriteBatch.DrawString(score.SpriteFont, score.Score, score.Position, score.Color, 0f,
                    score.SpriteFont.MeasureString(score.Score) / 2, score.Scale, SpriteEffects.None, 0f);
            }
        }
    }
}
