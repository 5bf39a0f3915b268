// Stand-in for the SkinnedModel library of the XNA Skinned Model sample (outside code that no
// package serves): the animation data the "Game00/AvatarBone" model carries as its Tag, and the
// content reader that loads it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// One bone's transform at one time of a clip.
    /// </summary>
    public class Keyframe
    {
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }

    /// <summary>
    /// An animation: keyframes sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        public TimeSpan Duration { get; private set; }
        public List<Keyframe> Keyframes { get; private set; }
    }

    /// <summary>
    /// The clips and skeleton of a skinned model.
    /// </summary>
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
        public List<Matrix> BindPose { get; private set; }
        public List<Matrix> InverseBindPose { get; private set; }
        public List<int> SkeletonHierarchy { get; private set; }
    }

    /// <summary>
    /// Reads SkinningData: Int32 clip count, then per clip a String name, Int64 duration ticks,
    /// Int32 keyframe count and per keyframe Int32 bone, Int64 time ticks, Matrix transform; then
    /// Int32 count and Matrices of the bind pose, the same for the inverse bind pose, and Int32
    /// count and Int32 parent indices of the skeleton hierarchy.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                TimeSpan duration = TimeSpan.FromTicks(input.ReadInt64());
                int keyframeCount = input.ReadInt32();
                List<Keyframe> keyframes = new List<Keyframe>(keyframeCount);
                for (int k = 0; k < keyframeCount; k++)
                {
                    int bone = input.ReadInt32();
                    TimeSpan time = TimeSpan.FromTicks(input.ReadInt64());
                    keyframes.Add(new Keyframe(bone, time, input.ReadMatrix()));
                }
                clips[name] = new AnimationClip(duration, keyframes);
            }
            List<Matrix> bindPose = ReadMatrices(input);
            List<Matrix> inverseBindPose = ReadMatrices(input);
            int boneCount = input.ReadInt32();
            List<int> skeletonHierarchy = new List<int>(boneCount);
            for (int i = 0; i < boneCount; i++)
            {
                skeletonHierarchy.Add(input.ReadInt32());
            }
            return new SkinningData(clips, bindPose, inverseBindPose, skeletonHierarchy);
        }

        static List<Matrix> ReadMatrices(ContentReader input)
        {
            int count = input.ReadInt32();
            List<Matrix> list = new List<Matrix>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(input.ReadMatrix());
            }
            return list;
        }
    }
}
