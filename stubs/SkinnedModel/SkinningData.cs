// Replacement for the SkinnedModel library's SkinningData and its content reader: the skeleton
// and the animation clips of a skinned model, found in Model.Tag. The payload the reader takes is
// described in /work/notes/skinning-data.md.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
	public class SkinningData
	{
		public SkinningData(Dictionary<string, AnimationClip> animationClips, List<string> boneNames,
			List<Matrix> bindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
		{
			AnimationClips = animationClips;
			BoneNames = boneNames;
			BindPose = bindPose;
			InverseBindPose = inverseBindPose;
			SkeletonHierarchy = skeletonHierarchy;
		}

		/// <summary>Clips by name.</summary>
		public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

		public List<string> BoneNames { get; private set; }

		/// <summary>Each bone's transform relative to its parent at rest.</summary>
		public List<Matrix> BindPose { get; private set; }

		/// <summary>Inverse of each bone's absolute transform at rest.</summary>
		public List<Matrix> InverseBindPose { get; private set; }

		/// <summary>Each bone's parent index, -1 for the root. A parent comes before its children.</summary>
		public List<int> SkeletonHierarchy { get; private set; }
	}

	public class SkinningDataReader : ContentTypeReader<SkinningData>
	{
		protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
		{
			int boneCount = input.ReadInt32();
			List<string> names = new List<string>(boneCount);
			List<int> parents = new List<int>(boneCount);
			List<Matrix> bindPose = new List<Matrix>(boneCount);
			List<Matrix> inverseBindPose = new List<Matrix>(boneCount);
			Matrix[] absolute = new Matrix[boneCount];
			for (int i = 0; i < boneCount; i++)
			{
				names.Add(input.ReadString());
				parents.Add(input.ReadInt32());
				bindPose.Add(input.ReadMatrix());
				absolute[i] = parents[i] < 0 ? bindPose[i] : bindPose[i] * absolute[parents[i]];
				inverseBindPose.Add(Matrix.Invert(absolute[i]));
			}

			int clipCount = input.ReadInt32();
			Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>(clipCount);
			for (int c = 0; c < clipCount; c++)
			{
				string name = input.ReadString();
				System.TimeSpan duration = new System.TimeSpan(input.ReadInt64());
				int keyframeCount = input.ReadInt32();
				List<Keyframe> keyframes = new List<Keyframe>(keyframeCount);
				for (int k = 0; k < keyframeCount; k++)
				{
					int bone = input.ReadInt32();
					System.TimeSpan time = new System.TimeSpan(input.ReadInt64());
					keyframes.Add(new Keyframe(bone, time, input.ReadMatrix()));
				}
				clips.Add(name, new AnimationClip(duration, keyframes));
			}

			return new SkinningData(clips, names, bindPose, inverseBindPose, parents);
		}
	}
}
