using System;
using Microsoft.Xna.Framework;

namespace Utility
{
    /// <summary>
    /// Calls its tick every tickLength seconds. One that does not repeat stops being active
    /// after its tick, and its TimerCollection takes it back.
    /// </summary>
    public sealed class Timer
    {
        private float tickLength;
        private float time;
        private bool repeats;
        private Action<Timer> tick;

        public bool IsActive { get; private set; }

        public void Reset(float tickLength, bool repeats, Action<Timer> tick)
        {
            this.tickLength = tickLength;
            this.repeats = repeats;
            this.tick = tick;
            time = 0f;
            IsActive = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (IsActive && time >= tickLength)
            {
                time -= tickLength;
                IsActive = repeats;
                tick(this);
            }
        }
    }
}
