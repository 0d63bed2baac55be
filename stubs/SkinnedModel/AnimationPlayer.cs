// Replacement for the SkinnedModel library's AnimationPlayer: plays one clip on a skeleton, with
// a cross-fade from the previous pose, loop control and an optional mix of two further clips.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
	public class AnimationPlayer
	{
		readonly SkinningData skinningData;
		readonly Matrix[] boneTransforms;
		readonly Matrix[] worldTransforms;
		readonly Matrix[] skinTransforms;
		readonly Matrix[] synthesisTransforms;
		readonly Matrix[] blendFromTransforms;

		AnimationClip currentClip;
		AnimationClip minusClip;
		AnimationClip plusClip;
		TimeSpan currentTime;
		bool endMotion;

		bool interpolationFlag = true;
		TimeSpan interpolationTime;
		TimeSpan interpolationElapsed;

		public AnimationPlayer(SkinningData skinningData)
		{
			this.skinningData = skinningData;
			int count = skinningData.BindPose.Count;
			boneTransforms = new Matrix[count];
			worldTransforms = new Matrix[count];
			skinTransforms = new Matrix[count];
			synthesisTransforms = new Matrix[count];
			blendFromTransforms = new Matrix[count];
			skinningData.BindPose.CopyTo(boneTransforms);
			UpdateWorldAndSkin(Matrix.Identity);
		}

		/// <summary>Whether the clip starts again when it reaches its end.</summary>
		public bool LoopEnable { get; set; }

		/// <summary>Mix of the extra clips: below 0 toward the minus clip, above 0 toward the plus clip, by its size (up to 1).</summary>
		public float SynthesisInterpolationRate { get; set; }

		public AnimationClip currentClipValue { get { return currentClip; } }

		/// <summary>Time into the current clip; it stays at the clip's end once a clip that does not loop has ended.</summary>
		public TimeSpan currentTimeValue { get { return currentTime; } }

		/// <summary>True once a clip that does not loop has reached its end.</summary>
		public bool EndMotion { get { return endMotion; } }

		public void StartClip(AnimationClip clip)
		{
			StartClip(clip, TimeSpan.Zero, null, null);
		}

		public void StartClip(AnimationClip clip, TimeSpan interpolationTime)
		{
			StartClip(clip, interpolationTime, null, null);
		}

		/// <summary>Starts the clip from its beginning, fading from the present pose over interpolationTime.</summary>
		public void StartClip(AnimationClip clip, TimeSpan interpolationTime, AnimationClip minusClip, AnimationClip plusClip)
		{
			StartInterpolation(interpolationTime);
			currentClip = clip;
			this.minusClip = minusClip;
			this.plusClip = plusClip;
			currentTime = TimeSpan.Zero;
			endMotion = false;
		}

		/// <summary>Fades from the present pose to the played one over interpolationTime.</summary>
		public void StartInterpolation(TimeSpan interpolationTime)
		{
			this.interpolationTime = interpolationFlag ? interpolationTime : TimeSpan.Zero;
			interpolationElapsed = TimeSpan.Zero;
			boneTransforms.CopyTo(blendFromTransforms, 0);
		}

		/// <summary>Turns the fades on or off; off also ends a running fade.</summary>
		public void SetInterpolationFlag(bool enable)
		{
			interpolationFlag = enable;
			if (!enable)
				interpolationTime = TimeSpan.Zero;
		}

		/// <summary>Moves the clip to time (or on by time when relativeToCurrentTime) and poses the skeleton.</summary>
		public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
		{
			if (currentClip == null)
				return;
			TimeSpan elapsed = relativeToCurrentTime ? time : time - currentTime;
			if (relativeToCurrentTime)
				time += currentTime;
			endMotion = false;
			if (time >= currentClip.Duration)
			{
				if (LoopEnable && currentClip.Duration > TimeSpan.Zero)
				{
					time = TimeSpan.FromTicks(time.Ticks % currentClip.Duration.Ticks);
				}
				else
				{
					time = currentClip.Duration;
					endMotion = true;
				}
			}
			currentTime = time;

			Sample(currentClip, currentTime, boneTransforms);
			AnimationClip synthesisClip = SynthesisInterpolationRate < 0 ? minusClip : plusClip;
			if (synthesisClip != null && SynthesisInterpolationRate != 0)
			{
				Sample(synthesisClip, currentTime < synthesisClip.Duration ? currentTime : synthesisClip.Duration, synthesisTransforms);
				float rate = Math.Min(Math.Abs(SynthesisInterpolationRate), 1);
				for (int i = 0; i < boneTransforms.Length; i++)
					boneTransforms[i] = Blend(boneTransforms[i], synthesisTransforms[i], rate);
			}

			interpolationElapsed += elapsed;
			if (interpolationElapsed < interpolationTime)
			{
				float rate = (float)(interpolationElapsed.TotalSeconds / interpolationTime.TotalSeconds);
				for (int i = 0; i < boneTransforms.Length; i++)
					boneTransforms[i] = Blend(blendFromTransforms[i], boneTransforms[i], rate);
			}

			UpdateWorldAndSkin(rootTransform);
		}

		/// <summary>Each bone's transform in model space.</summary>
		public Matrix[] GetWorldTransforms()
		{
			return worldTransforms;
		}

		/// <summary>Each bone's transform from its rest place to its posed place, for skinning.</summary>
		public Matrix[] GetSkinTransformsInterpolation()
		{
			return skinTransforms;
		}

		/// <summary>Mixes two transforms: scale and translation in a line, rotation along the sphere.</summary>
		public static Matrix Blend(Matrix from, Matrix to, float amount)
		{
			Vector3 fromScale, toScale, fromTranslation, toTranslation;
			Quaternion fromRotation, toRotation;
			from.Decompose(out fromScale, out fromRotation, out fromTranslation);
			to.Decompose(out toScale, out toRotation, out toTranslation);
			return Matrix.CreateScale(Vector3.Lerp(fromScale, toScale, amount))
				* Matrix.CreateFromQuaternion(Quaternion.Slerp(fromRotation, toRotation, amount))
				* Matrix.CreateTranslation(Vector3.Lerp(fromTranslation, toTranslation, amount));
		}

		// Each bone takes its latest keyframe at or before time; a bone with none keeps its rest pose.
		void Sample(AnimationClip clip, TimeSpan time, Matrix[] transforms)
		{
			skinningData.BindPose.CopyTo(transforms);
			foreach (Keyframe keyframe in clip.Keyframes)
			{
				if (keyframe.Time > time)
					break;
				transforms[keyframe.Bone] = keyframe.Transform;
			}
		}

		void UpdateWorldAndSkin(Matrix rootTransform)
		{
			for (int i = 0; i < boneTransforms.Length; i++)
			{
				int parent = skinningData.SkeletonHierarchy[i];
				worldTransforms[i] = boneTransforms[i] * (parent < 0 ? rootTransform : worldTransforms[parent]);
				skinTransforms[i] = skinningData.InverseBindPose[i] * worldTransforms[i];
			}
		}
	}
}
