/*
 * Poses an avatar from a skinned motion model and draws it with AvatarRenderer. Each Update
 * advances the motion model, moves the mirror fraction toward its target, rebuilds the model-space
 * bones and picks the expression from the current clip's timed list. Draw passes those bones and
 * Expression to the renderer. Without a motion model, Update advances Animation and Draw plays it
 * instead. SetMotionModel must come before StartClip, CheckClip, the expression setters and
 * BoneWorldMatrix, since they all read motionModel.
 */
using SkinnedModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;

namespace BraveFen
{
    /// <summary>
    /// An avatar drawn by the AvatarRenderer. A skinned "motion model" plays the clips and its
    /// bones pose the avatar; without a motion model the renderer plays Animation instead.
    /// </summary>
    public class AsAvatarModel : AsModel
    {
        /// <summary>利き腕。クリップは左利きで作られ、右は左右反転して再生する</summary>
        public enum DominantArm
        {
            Left,
            Right,
        }

        /// <summary>クリップの時間から表示する表情</summary>
        public class ExpressionData
        {
            public TimeSpan time;
            public AvatarExpression expression;

            public ExpressionData(TimeSpan time, AvatarExpression expression)
            {
                this.time = time;
                this.expression = expression;
            }
        }

        public AvatarDescription Description { get; private set; }
        public AvatarRenderer Renderer { get; private set; }
        public AsSkinnedModel motionModel;
        public IAvatarAnimation Animation;
        public AvatarExpression Expression { get; set; }
        /// <summary>falseの間は、クリップの表情でExpressionを変えない</summary>
        public bool MotionExpressionEnable = true;
        public DominantArm dominantArm;

        /// <summary>
        /// Keyed by clip object; a clip with no entry leaves Expression as it was.
        /// </summary>
        Dictionary<AnimationClip, ExpressionData[]> motionExpression = new Dictionary<AnimationClip, ExpressionData[]>();
        //反転の割合(0=左, 1=右)と、その変化にかける時間
        float mirror;
        float mirrorTarget;
        /// <summary>
        /// Update moves mirror by elapsed time divided by this, so a full left-to-right switch
        /// takes mirrorTime.
        /// </summary>
        TimeSpan mirrorTime;
        //アバターに渡すボーン(モデル空間)と、左右で対になるボーン
        Matrix[] bones;
        int[] mirrorBone;
        /// <summary>
        /// Multiplying a transform by this on both sides reflects it across the YZ plane, turning a
        /// left-side pose into a right-side one.
        /// </summary>
        static readonly Matrix mirrorX = Matrix.CreateScale(-1, 1, 1);

        public AsAvatarModel(byte[] avatarDescription)
        {
            Description = new AvatarDescription(avatarDescription);
            Renderer = new AvatarRenderer(Description, true);
        }

        public void SetMotionModel(string assetName)
        {
            motionModel = new AsSkinnedModel(BraveFen.game.Content.Load<Model>(assetName));
            // Clearing bones makes UpdateBones rebuild the arrays and left/right pairs for the new
            // skeleton, and calling it now gives Draw valid bones before the first Update.
            bones = null;
            UpdateBones();
        }

        public void StartClip(string name) { motionModel.StartClip(name); }
        public void StartClip(string name, TimeSpan InterpolationTime) { motionModel.StartClip(name, InterpolationTime); }
        public void StartClip(AnimationClip clip) { motionModel.StartClip(clip); }
        public void StartClip(AnimationClip clip, TimeSpan InterpolationTime) { motionModel.StartClip(clip, InterpolationTime); }
        public bool CheckClip(string name) { return motionModel.CheckClip(name); }
        public bool LoopEnable { get { return motionModel.LoopEnable; } set { motionModel.LoopEnable = value; } }
        public bool EndMotion { get { return motionModel.EndMotion; } }
        public TimeSpan currentTimeValue { get { return motionModel.currentTimeValue; } }

        public void SetDominantArm(DominantArm arm)
        {
            SetDominantArm(arm, TimeSpan.Zero);
        }

        /// <summary>利き腕を変え、blendTimeかけて左右反転したモーションへ移る</summary>
        public void SetDominantArm(DominantArm arm, TimeSpan blendTime)
        {
            dominantArm = arm;
            mirrorTarget = arm == DominantArm.Right ? 1 : 0;
            mirrorTime = blendTime;
            // A zero or negative blend snaps at once, so Update never has to step with that time.
            if (blendTime <= TimeSpan.Zero)
            {
                mirror = mirrorTarget;
            }
        }

        /// <summary>全クリップの表情を無表情にする</summary>
        public void CreateDefaultMotionExpressionData()
        {
            foreach (AnimationClip clip in motionModel.skinningData.AnimationClips.Values)
            {
                motionExpression[clip] = new ExpressionData[] { new ExpressionData(TimeSpan.Zero, new AvatarExpression()) };
            }
        }

        /// <summary>クリップの表情を時間順に設定する</summary>
        public void SetMotionExpressionData(string clipName, ExpressionData[] data)
        {
            // Entries must be in ascending time order, because Update keeps the last one already
            // reached.
            motionExpression[motionModel.skinningData.AnimationClips[clipName]] = data;
        }

        public void Update(GameTime gameTime)
        {
            // Mirroring and clip expressions only work with a motion model; Animation is just
            // advanced.
            if (motionModel == null)
            {
                if (Animation != null)
                {
                    Animation.Update(gameTime.ElapsedGameTime, true);
                }
                return;
            }
            motionModel.Update(gameTime);

            //利き腕の反転
            if (mirror != mirrorTarget)
            {
                // Example: a 1/60 s frame with a 0.5 s blend gives a step of about 0.033, so 0 to
                // 1 takes 30 frames; Min and Max stop it exactly on the target.
                float step = (float)(gameTime.ElapsedGameTime.TotalSeconds / mirrorTime.TotalSeconds);
                mirror = mirrorTarget > mirror ? Math.Min(mirror + step, mirrorTarget) : Math.Max(mirror - step, mirrorTarget);
            }
            UpdateBones();

            //表情
            ExpressionData[] data;
            // For entries at 0 s and 1.2 s and a clip time of 1.5 s, the loop ends on the 1.2 s
            // expression; before the first entry's time nothing changes.
            if (MotionExpressionEnable && motionExpression.TryGetValue(motionModel.currentClipValue, out data))
            {
                foreach (ExpressionData d in data)
                {
                    if (d.time <= motionModel.currentTimeValue)
                    {
                        Expression = d.expression;
                    }
                }
            }
        }

        void UpdateBones()
        {
            Matrix[] world = motionModel.animationPlayer.GetWorldTransforms();
            if (bones == null)
            {
                //名前のLeft/Rightを入れ替えたボーンが対
                List<string> names = motionModel.skinningData.BoneNames;
                bones = new Matrix[world.Length];
                mirrorBone = new int[world.Length];
                for (int i = 0; i < names.Count; i++)
                {
                    // "LeftWrist" pairs with "RightWrist" and the reverse; a bone whose swapped
                    // name is not found pairs with itself.
                    int pair = names.IndexOf(names[i].Contains("Left") ? names[i].Replace("Left", "Right") : names[i].Replace("Right", "Left"));
                    mirrorBone[i] = pair >= 0 ? pair : i;
                }
            }
            for (int i = 0; i < bones.Length; i++)
            {
                // At 0 the unmirrored pose is copied. At 1 each bone takes only its partner's
                // reflected transform. In between the two are blended with weight mirror, so 0.5
                // is halfway.
                if (mirror == 0)
                {
                    bones[i] = world[i];
                }
                else
                {
                    Matrix mirrored = mirrorX * world[mirrorBone[i]] * mirrorX;
                    bones[i] = mirror == 1 ? mirrored : AnimationPlayer.Blend(world[i], mirrored, mirror);
                }
            }
        }

        /// <summary>ボーンのワールド行列</summary>
        public void BoneWorldMatrix(AvatarBone bone, ref Matrix matrix)
        {
            // The AvatarBone name must match a skeleton bone name. The model-space bone is then
            // placed in the world by WorldMatrix.
            matrix = bones[motionModel.skinningData.BoneNames.IndexOf(bone.ToString())] * WorldMatrix();
        }

        public override void Draw(Matrix view, Matrix projection)
        {
            Renderer.World = WorldMatrix();
            Renderer.View = view;
            Renderer.Projection = projection;
            // The motion model takes priority over Animation; with neither set, nothing is drawn.
            if (motionModel != null)
            {
                Renderer.Draw(bones, Expression);
            }
            else if (Animation != null)
            {
                Renderer.Draw(Animation);
            }
        }
    }
}
