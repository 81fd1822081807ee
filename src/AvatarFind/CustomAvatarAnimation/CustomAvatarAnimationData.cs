using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// The transform one bone takes from a point in the animation on.
    /// </summary>
    public class Keyframe
    {
        public int Bone { get; set; }
        public TimeSpan Time { get; set; }
        public Matrix Transform { get; set; }
    }

    /// <summary>
    /// The face the avatar takes from a point in the animation on.
    /// </summary>
    public class ExpressionKeyframe
    {
        public TimeSpan Time { get; set; }
        public AvatarExpression Expression { get; set; }
    }

    /// <summary>
    /// An animation made for the avatars, as loaded from Content/Animations.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public string Name { get; set; }
        public TimeSpan Length { get; set; }
        public List<Keyframe> Keyframes { get; set; }
        public List<ExpressionKeyframe> ExpressionKeyframes { get; set; }
    }

    /// <summary>
    /// Reads CustomAvatarAnimationData from an .xnb: the name, the length in ticks, then the bone
    /// keyframes (bone, time in ticks, matrix) and the expression keyframes (time in ticks, the
    /// five expression parts), each list after its count.
    /// </summary>
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            CustomAvatarAnimationData data = new CustomAvatarAnimationData();
            data.Name = input.ReadString();
            data.Length = TimeSpan.FromTicks(input.ReadInt64());

            int count = input.ReadInt32();
            data.Keyframes = new List<Keyframe>(count);
            for (int i = 0; i < count; i++)
            {
                data.Keyframes.Add(new Keyframe
                {
                    Bone = input.ReadInt32(),
                    Time = TimeSpan.FromTicks(input.ReadInt64()),
                    Transform = input.ReadMatrix()
                });
            }

            count = input.ReadInt32();
            data.ExpressionKeyframes = new List<ExpressionKeyframe>(count);
            for (int i = 0; i < count; i++)
            {
                ExpressionKeyframe keyframe = new ExpressionKeyframe { Time = TimeSpan.FromTicks(input.ReadInt64()) };
                keyframe.Expression = new AvatarExpression
                {
                    LeftEye = input.ReadInt32(),
                    LeftEyebrow = input.ReadInt32(),
                    Mouth = input.ReadInt32(),
                    RightEye = input.ReadInt32(),
                    RightEyebrow = input.ReadInt32()
                };
                data.ExpressionKeyframes.Add(keyframe);
            }
            return data;
        }
    }
}
