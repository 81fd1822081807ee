/*
 * Crossfades an avatar's bone pose from one animation to another, then hands over to the new one.
 * Play sets the target and restarts the blend clock, and each Update advances both animations and
 * lerps their bone matrices into a private array that callers read through BoneTransforms. The
 * other properties forward to the target while there is one.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarFind
{
    /// <summary>
    /// Plays one animation and blends the avatar over to another when asked. TargetAnimation
    /// holds the animation being played into until it has played to its end; it then becomes
    /// the current animation and TargetAnimation goes back to null.
    /// </summary>
    public class AvatarBlendedAnimation : IAvatarAnimation
    {
        /// <summary>
        /// The blend amount is blendPosition divided by this, capped at 1, so 0.1 s into a blend
        /// the pose is 40% of the way to the target.
        /// </summary>
        static readonly TimeSpan blendLength = TimeSpan.FromSeconds(0.25);

        private IAvatarAnimation currentAnimation;
        private TimeSpan blendPosition;

        /// <summary>
        /// Written by every Update; the read-only view wraps this same array, so BoneTransforms
        /// always shows the latest pose.
        /// </summary>
        private readonly Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
        private readonly ReadOnlyCollection<Matrix> boneTransformsView;

        public AvatarBlendedAnimation(IAvatarAnimation startingAnimation)
        {
            currentAnimation = startingAnimation;
            boneTransformsView = new ReadOnlyCollection<Matrix>(boneTransforms);
            // Seeds the pose so BoneTransforms holds valid matrices before the first Update.
            currentAnimation.BoneTransforms.CopyTo(boneTransforms, 0);
        }

        public IAvatarAnimation TargetAnimation { get; private set; }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsView; }
        }

        public AvatarExpression Expression
        {
            get { return (TargetAnimation ?? currentAnimation).Expression; }
        }

        public TimeSpan Length
        {
            get { return (TargetAnimation ?? currentAnimation).Length; }
        }

        public TimeSpan CurrentPosition
        {
            get { return (TargetAnimation ?? currentAnimation).CurrentPosition; }
            set { (TargetAnimation ?? currentAnimation).CurrentPosition = value; }
        }

        /// <summary>
        /// Starts the animation from its beginning and blends the avatar over to it.
        /// </summary>
        public void Play(IAvatarAnimation animation)
        {
            animation.CurrentPosition = TimeSpan.Zero;
            TargetAnimation = animation;
            // A second Play during a blend fades in from currentAnimation over the full blend time
            // again.
            blendPosition = TimeSpan.Zero;
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            // With no blend in progress, the current animation is just advanced and its pose
            // copied.
            if (TargetAnimation == null)
            {
                currentAnimation.Update(elapsedAnimationTime, loop);
                currentAnimation.BoneTransforms.CopyTo(boneTransforms, 0);
                return;
            }

            // Skipped when Play was given the current animation, so it is not advanced twice in
            // one frame.
            if (TargetAnimation != currentAnimation)
                currentAnimation.Update(elapsedAnimationTime, loop);
            // The target is updated without looping; the hand-over below waits for its position to
            // reach Length.
            TargetAnimation.Update(elapsedAnimationTime, false);

            blendPosition += elapsedAnimationTime;
            float amount = Math.Min((float)(blendPosition.TotalSeconds / blendLength.TotalSeconds), 1f);
            for (int i = 0; i < boneTransforms.Length; i++)
                boneTransforms[i] = Matrix.Lerp(currentAnimation.BoneTransforms[i], TargetAnimation.BoneTransforms[i], amount);

            if (TargetAnimation.CurrentPosition >= TargetAnimation.Length)
            {
                currentAnimation = TargetAnimation;
                TargetAnimation = null;
            }
        }
    }
}
