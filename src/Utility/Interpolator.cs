/*
 * Eases a float from a start value to an end value over a number of seconds of game time. It calls
 * step on each update and completed once at the end. InterpolatorCollection hands interpolators
 * out from a Pool, updates the live ones each frame, and then reclaims those that are no longer
 * active. A finished interpolator can therefore be reused by a later Create.
 */
using System;
using Microsoft.Xna.Framework;

namespace Utility
{
    /// <summary>
    /// Moves Value from start to end over length seconds, calling step on every update; the
    /// last step has Value exactly at end, and completed runs after it.
    /// </summary>
    public sealed class Interpolator
    {
        private float start;
        private float end;
        private float length;
        private float progress;
        private Action<Interpolator> step;
        private Action<Interpolator> completed;

        public float Value { get; private set; }

        public bool IsActive { get; private set; }

        public void Reset(float start, float end, float length, Action<Interpolator> step, Action<Interpolator> completed)
        {
            this.start = start;
            this.end = end;
            this.length = length;
            this.step = step;
            this.completed = completed;
            progress = 0f;
            Value = start;
            IsActive = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            // Progress is the fraction of length that has elapsed. With length 0.5 and frames of
            // 1/60 s, it grows by 1/30 per update and reaches 1 on the 30th update.
            progress += (float)gameTime.ElapsedGameTime.TotalSeconds / length;
            if (progress >= 1f)
            {
                Value = end;
                IsActive = false;
            }
            else
                Value = MathHelper.Lerp(start, end, progress);

            step(this);
            if (!IsActive && completed != null)
                completed(this);
        }
    }

    public sealed class InterpolatorCollection
    {
        public Interpolator Create(float start, float end, float length, Action<Interpolator> step, Action<Interpolator> completed)
        {
            lock (interpolators)
            {
                var interpolator = interpolators.New();
                interpolator.Reset(start, end, length, step, completed);
                return interpolator;
            }
        }

        public void Update(GameTime gameTime)
        {
            lock (interpolators)
            {
                // ValidCount is read on each pass, so an interpolator created from a step or
                // completed callback is updated in this same loop.
                for (var i = 0; i < interpolators.ValidCount; ++i)
                {
                    interpolators[i].Update(gameTime);
                }

                interpolators.CleanUp();
            }
        }

        private readonly Pool<Interpolator> interpolators =
            new Pool<Interpolator>(10, i => i.IsActive);
    }
}
