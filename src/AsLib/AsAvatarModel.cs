/*
 * Plays skinned animation clips on an avatar and hands the resulting pose and facial expression to
 * an AvatarRenderer built from a description byte array. SetMotionModel must run before any clip
 * call, because it reads the SkinningData and sizes every bone buffer. StartClip saves the current
 * pose as the fade source and resets the clip clock. Each Update samples the clip, optionally
 * blends in a synthesis clip, cross-fades from the saved pose, rebuilds the bone world matrices
 * and picks an expression. Draw then sends the local bone transforms and the expression to the
 * renderer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace AsLib
{
    /// <summary>
    /// Avatar drawn by the avatar renderer and posed by the motion model, which plays the skinned
    /// animation clips of the avatar skeleton. A clip can be blended with two synthesis clips
    /// (SynthesisInterpolationRate -1 to 1 leans to the first or the second), and a new clip
    /// fades in from the last pose over its blend time.
    /// </summary>
    public class AsAvatarModel
    {
        public enum DominantArm
        {
            Right,
            Left,
        }

        /// <summary>
        /// Expression shown from a time of a clip on.
        /// </summary>
        public class ExpressionData
        {
            /// <summary>
            /// Compared with currentTimeValue in Update; this entry's expression applies once the
            /// clip reaches this time.
            /// </summary>
            public TimeSpan time;
            public AvatarExpression expression;

            public ExpressionData(TimeSpan t, AvatarExpression e)
            {
                time = t;
                expression = e;
            }
        }

        /// <summary>
        /// Skinned model holding the skeleton and its clips, placed like the avatar.
        /// </summary>
        public class MotionModel
        {
            /// <summary>
            /// pos, rot and scale here place only the bone world matrices built in
            /// UpdateWorldTransforms, not the drawn avatar.
            /// </summary>
            public Vector3 pos;
            public Vector3 rot;
            public Vector3 scale = Vector3.One;
            /// <summary>
            /// Update clamps this to -1..1; a negative value picks the first synthesis clip and a
            /// positive one the second, with the magnitude as the blend weight, so -0.25 mixes in
            /// 25% of the first.
            /// </summary>
            public float SynthesisInterpolationRate;
            /// <summary>
            /// Supplies the bind pose, the named clips and the parent index of each bone.
            /// </summary>
            public SkinningData skinningData;

            public Matrix WorldMatrix()
            {
                // Scales first, then rotates (yaw from rot.Y, pitch from rot.X, roll from rot.Z),
                // then translates.
                return Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rot.Y, rot.X, rot.Z) * Matrix.CreateTranslation(pos);
            }
        }

        public AvatarRenderer Renderer;
        public MotionModel motionModel;
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 scale = Vector3.One;
        public bool LoopEnable = true;
        /// <summary>
        /// Stays true until the next StartClip; a looping clip with a nonzero duration never sets
        /// it.
        /// </summary>
        public bool EndMotion;
        /// <summary>
        /// When false, Update leaves Expression as it is, so a value set from outside is kept.
        /// </summary>
        public bool MotionExpressionEnable = true;
        public float SynthesisInterpolationRate;
        /// <summary>
        /// Clip playback position; StartClip sets it to zero and Update keeps it between zero and
        /// the clip's duration.
        /// </summary>
        public TimeSpan currentTimeValue;
        public AvatarExpression Expression;

        AnimationClip currentClip;
        AnimationClip[] synthesisClip = new AnimationClip[2];
        /// <summary>
        /// Keyed by clip object; within an array, the last entry whose time has passed wins, so
        /// entries must be in ascending time.
        /// </summary>
        Dictionary<AnimationClip, ExpressionData[]> motionExpressionData = new Dictionary<AnimationClip, ExpressionData[]>();

        /// <summary>
        /// Parent-relative pose of each bone; this is what Draw passes to the renderer.
        /// </summary>
        Matrix[] boneTransforms;
        Matrix[] blendFromTransforms;
        /// <summary>
        /// Scratch pose, used both for the synthesis sample and for the cross-fade.
        /// </summary>
        Matrix[] synthesisTransforms;
        /// <summary>
        /// Bone matrices composed with their parents and with motionModel.WorldMatrix.
        /// </summary>
        Matrix[] worldTransforms;
        TimeSpan blendTime;
        /// <summary>
        /// Time elapsed since the last StartClip; the fade runs while it is below blendTime.
        /// </summary>
        TimeSpan blendTimeValue;

        public AsAvatarModel(byte[] description)
        {
            Renderer = new AvatarRenderer(new AvatarDescription(description));
        }

        public void SetMotionModel(Model model)
        {
            motionModel = new MotionModel();
            // Throws InvalidCastException if the model's Tag is not a SkinningData.
            motionModel.skinningData = (SkinningData)model.Tag;

            // BoneWorldMatrix indexes these buffers with (int)AvatarBone, so the skeleton's bone
            // order must match that enum.
            int boneCount = motionModel.skinningData.BindPose.Count;
            boneTransforms = new Matrix[boneCount];
            blendFromTransforms = new Matrix[boneCount];
            synthesisTransforms = new Matrix[boneCount];
            worldTransforms = new Matrix[boneCount];
            // Starting from the bind pose gives the first StartClip a defined fade source and lets
            // BoneWorldMatrix work before any Update.
            motionModel.skinningData.BindPose.CopyTo(boneTransforms);
            UpdateWorldTransforms();
        }

        public void StartClip(string name)
        {
            // A zero blend time means no fade, since blendTimeValue is never below zero.
            StartClip(name, TimeSpan.Zero);
        }

        public void StartClip(string name, TimeSpan blendTime)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown clip name.
            StartClip(motionModel.skinningData.AnimationClips[name], blendTime);
        }

        public void StartClip(AnimationClip clip, TimeSpan blendTime)
        {
            StartClip(clip, blendTime, null, null);
        }

        public void StartClip(AnimationClip clip, TimeSpan blendTime, AnimationClip synthesisClip0, AnimationClip synthesisClip1)
        {
            // The pose must be saved before the clip changes; the pose shown last, even one
            // mid-fade, becomes the fade source.
            boneTransforms.CopyTo(blendFromTransforms, 0);
            this.blendTime = blendTime;
            blendTimeValue = TimeSpan.Zero;

            currentClip = clip;
            synthesisClip[0] = synthesisClip0;
            synthesisClip[1] = synthesisClip1;
            currentTimeValue = TimeSpan.Zero;
            EndMotion = false;
        }

        /// <summary>
        /// True when the named clip is the one playing.
        /// </summary>
        public bool CheckClip(string name)
        {
            // Compares object references and throws for an unknown name.
            return currentClip == motionModel.skinningData.AnimationClips[name];
        }

        /// <summary>
        /// Gives every clip a neutral expression.
        /// </summary>
        public void CreateDefaultMotionExpressionData()
        {
            foreach (AnimationClip clip in motionModel.skinningData.AnimationClips.Values)
            {
                // Replaces any data already set for every clip.
                motionExpressionData[clip] = new ExpressionData[] { new ExpressionData(TimeSpan.Zero, new AvatarExpression()) };
            }
        }

        public void SetMotionExpressionData(string clipName, ExpressionData[] data)
        {
            motionExpressionData[motionModel.skinningData.AnimationClips[clipName]] = data;
        }

        public Matrix WorldMatrix()
        {
            return Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rot.Y, rot.X, rot.Z) * Matrix.CreateTranslation(pos);
        }

        /// <summary>
        /// World matrix of a bone as of the last Update.
        /// </summary>
        public void BoneWorldMatrix(AvatarBone bone, ref Matrix matrix)
        {
            // Reflects motionModel's placement, not this avatar's pos, rot and scale.
            matrix = worldTransforms[(int)bone];
        }

        /// <summary>
        /// Advances the clip: a looping clip wraps round, any other stops at its end and sets
        /// EndMotion.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            currentTimeValue += gameTime.ElapsedGameTime;
            blendTimeValue += gameTime.ElapsedGameTime;
            if (currentTimeValue >= currentClip.Duration)
            {
                if (LoopEnable && currentClip.Duration > TimeSpan.Zero)
                {
                    // Only the remainder is kept: with a 2 s clip, 2.5 s becomes 0.5 s.
                    currentTimeValue = TimeSpan.FromTicks(currentTimeValue.Ticks % currentClip.Duration.Ticks);
                }
                else
                {
                    currentTimeValue = currentClip.Duration;
                    EndMotion = true;
                }
            }

            SamplePose(currentClip, currentTimeValue, boneTransforms);

            float rate = MathHelper.Clamp(motionModel.SynthesisInterpolationRate, -1, 1);
            AnimationClip synthesis = (rate < 0) ? synthesisClip[0] : synthesisClip[1];
            if (synthesis != null && rate != 0)
            {
                // The synthesis clip follows the main clock, wrapped to its own length: at 3 s on
                // a 2 s synthesis clip it samples 1 s.
                TimeSpan synthesisTime = (synthesis.Duration > TimeSpan.Zero) ?
                    TimeSpan.FromTicks(currentTimeValue.Ticks % synthesis.Duration.Ticks) : TimeSpan.Zero;
                SamplePose(synthesis, synthesisTime, synthesisTransforms);
                // BlendPose writes into boneTransforms, so the synthesis mix becomes the new clip
                // pose that the fade below moves toward.
                BlendPose(boneTransforms, synthesisTransforms, Math.Abs(rate));
            }

            if (blendTimeValue < blendTime)
            {
                // The saved pose is copied into scratch because BlendPose overwrites its first
                // array, which would otherwise destroy the fade source. With a 0.5 s blend and 0.2
                // s elapsed, the weight toward the new pose is 0.4.
                blendFromTransforms.CopyTo(synthesisTransforms, 0);
                BlendPose(synthesisTransforms, boneTransforms, (float)(blendTimeValue.TotalSeconds / blendTime.TotalSeconds));
                synthesisTransforms.CopyTo(boneTransforms, 0);
            }

            // Must follow the last change to boneTransforms, or BoneWorldMatrix would lag one
            // frame.
            UpdateWorldTransforms();

            ExpressionData[] data;
            // A clip with no entry keeps the previous Expression.
            if (MotionExpressionEnable && motionExpressionData.TryGetValue(currentClip, out data))
            {
                foreach (ExpressionData d in data)
                {
                    // With entries at 0 s and 1 s and the clock at 1.5 s, both match and the 1 s
                    // entry is left in place.
                    if (d.time <= currentTimeValue)
                    {
                        Expression = d.expression;
                    }
                }
            }
        }

        /// <summary>
        /// Bind pose with every keyframe up to time applied (keyframes are sorted by time).
        /// </summary>
        void SamplePose(AnimationClip clip, TimeSpan time, Matrix[] transforms)
        {
            // Bones with no keyframe yet at this time keep the bind pose.
            motionModel.skinningData.BindPose.CopyTo(transforms);
            foreach (Keyframe keyframe in clip.Keyframes)
            {
                if (keyframe.Time > time)
                {
                    break;
                }
                // Later keyframes of the same bone overwrite earlier ones, so each bone holds its
                // latest key with no interpolation between keys.
                transforms[keyframe.Bone] = keyframe.Transform;
            }
        }

        /// <summary>
        /// Moves each bone of pose toward target by amount (0 to 1), into pose.
        /// </summary>
        static void BlendPose(Matrix[] pose, Matrix[] target, float amount)
        {
            for (int i = 0; i < pose.Length; i++)
            {
                Vector3 scale0, scale1, translation0, translation1;
                Quaternion rotation0, rotation1;
                // Splitting each matrix lets rotations be slerped; lerping raw matrix entries
                // would shear the bones.
                pose[i].Decompose(out scale0, out rotation0, out translation0);
                target[i].Decompose(out scale1, out rotation1, out translation1);
                pose[i] = Matrix.CreateScale(Vector3.Lerp(scale0, scale1, amount)) *
                          Matrix.CreateFromQuaternion(Quaternion.Slerp(rotation0, rotation1, amount)) *
                          Matrix.CreateTranslation(Vector3.Lerp(translation0, translation1, amount));
            }
        }

        void UpdateWorldTransforms()
        {
            List<int> skeletonHierarchy = motionModel.skinningData.SkeletonHierarchy;
            // The root bone takes the model placement; the loop assumes every parent index is
            // lower than its child's index, so each parent is done first.
            worldTransforms[0] = boneTransforms[0] * motionModel.WorldMatrix();
            for (int i = 1; i < worldTransforms.Length; i++)
            {
                worldTransforms[i] = boneTransforms[i] * worldTransforms[skeletonHierarchy[i]];
            }
        }

        public void Draw(Matrix view, Matrix projection)
        {
            // Uses the avatar's own placement, not motionModel's, while the renderer gets
            // parent-relative bones.
            Renderer.World = WorldMatrix();
            Renderer.View = view;
            Renderer.Projection = projection;
            Renderer.Draw(boneTransforms, Expression);
        }
    }
}
