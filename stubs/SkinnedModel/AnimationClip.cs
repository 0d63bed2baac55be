// Replacement for the SkinnedModel library's AnimationClip and Keyframe: one animation, as bone
// poses at points in time.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
	public class AnimationClip
	{
		/// <param name="keyframes">Sorted by time.</param>
		public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
		{
			Duration = duration;
			Keyframes = keyframes;
		}

		public TimeSpan Duration { get; private set; }

		public List<Keyframe> Keyframes { get; private set; }
	}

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

		/// <summary>The bone's transform relative to its parent from this time on.</summary>
		public Matrix Transform { get; private set; }
	}
}
