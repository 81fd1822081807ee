/*
 * Plays the keyframes forward from two cursors. Setting CurrentPosition rewinds both cursors,
 * resets every bone to identity and the face to default, then applies all keyframes up to that
 * time; Update only moves forward and applies the keyframes passed since the last call. The
 * keyframe lists must be sorted by time, or the cursors skip keyframes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays a custom animation on an avatar: as its position advances, each bone takes the
    /// transform of its latest keyframe, and the face the latest expression.
    /// </summary>
    public class CustomAvatarAnimationPlayer : IAvatarAnimation
    {
        private readonly TimeSpan length;
        private readonly IList<Keyframe> keyframes;
        private readonly IList<ExpressionKeyframe> expressionKeyframes;

        /// <summary>
        /// One slot per avatar bone, so every keyframe's Bone must lie in 0 to BoneCount - 1.
        /// </summary>
        private readonly Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
        private readonly ReadOnlyCollection<Matrix> boneTransformsView;

        private TimeSpan currentPosition;
        /// <summary>
        /// Index of the first bone keyframe not yet applied; everything before it is already in
        /// boneTransforms.
        /// </summary>
        private int currentKeyframe;
        private int currentExpressionKeyframe;
        private AvatarExpression expression;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes, IList<ExpressionKeyframe> expressionKeyframes)
        {
            this.length = length;
            this.keyframes = keyframes;
            this.expressionKeyframes = expressionKeyframes;
            boneTransformsView = new ReadOnlyCollection<Matrix>(boneTransforms);
            // Going through the setter sets the rest pose and applies any keyframes at time zero.
            CurrentPosition = TimeSpan.Zero;
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsView; }
        }

        public AvatarExpression Expression
        {
            get { return expression; }
        }

        public TimeSpan Length
        {
            get { return length; }
        }

        /// <summary>
        /// Setting the position starts the keyframes over from the rest pose and plays them up to it.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                currentKeyframe = 0;
                currentExpressionKeyframe = 0;
                for (int i = 0; i < boneTransforms.Length; i++)
                    boneTransforms[i] = Matrix.Identity;
                expression = new AvatarExpression();
                PlayKeyframes();
            }
        }

        /// <summary>
        /// Advances the position; past the end it wraps when looping and stops at the end when not.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            if (position >= length)
            {
                // A zero length would divide by zero in the modulo, so such an animation holds at
                // its end even when looping.
                if (loop && length > TimeSpan.Zero)
                {
                    // Wrapping goes through the setter, because the cursors must rewind and replay
                    // from the start. With a length of 2 s, 1.5 s plus 1.0 s wraps to 0.5 s.
                    CurrentPosition = TimeSpan.FromTicks(position.Ticks % length.Ticks);
                    return;
                }
                position = length;
            }
            currentPosition = position;
            PlayKeyframes();
        }

        private void PlayKeyframes()
        {
            // A keyframe at exactly the current position is applied, and the loop stops at the
            // first later one.
            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentPosition)
            {
                boneTransforms[keyframes[currentKeyframe].Bone] = keyframes[currentKeyframe].Transform;
                currentKeyframe++;
            }
            while (currentExpressionKeyframe < expressionKeyframes.Count && expressionKeyframes[currentExpressionKeyframe].Time <= currentPosition)
            {
                expression = expressionKeyframes[currentExpressionKeyframe].Expression;
                currentExpressionKeyframe++;
            }
        }
    }
}
