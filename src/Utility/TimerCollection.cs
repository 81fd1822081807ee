/*
 * Hands out pooled timers and advances them each frame. Create checks its arguments, then takes a
 * timer from the pool and resets it while holding a lock on the pool. Update holds the same lock
 * while it updates every valid timer and then calls the pool's CleanUp.
 */
using System;
using Microsoft.Xna.Framework;

namespace Utility
{
    public sealed class TimerCollection
    {
        public Timer Create(float tickLength, bool repeats, Action<Timer> tick)
        {
            // A zero or negative length is rejected before the pool is touched.
            if (tickLength <= 0.0f)
                throw new ArgumentException("tickLength must be greater than zero.");

            if (tick == null)
                throw new ArgumentNullException("tick");

            lock (timers)
            {
                var timer = timers.New();
                timer.Reset(tickLength, repeats, tick);
                return timer;
            }
        }

        public void Update(GameTime gameTime)
        {
            lock (timers)
            {
                for (var i = 0; i < timers.ValidCount; ++i)
                {
                    timers[i].Update(gameTime);
                }

                timers.CleanUp();
            }
        }

        private readonly Pool<Timer> timers =
            new Pool<Timer>(10, t => t.IsActive);
    }
}
