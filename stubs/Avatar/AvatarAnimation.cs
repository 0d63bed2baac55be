// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarAnimation,
// IAvatarAnimation and AvatarAnimationPreset: a preset animation of the avatar renderer. The
// stand-in has no animation data; it keeps the preset and the time played.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public interface IAvatarAnimation
	{
		void Update(TimeSpan elapsedAnimationTime, bool loop);
	}

	public enum AvatarAnimationPreset
	{
		Stand0,
		Wave,
	}

	public class AvatarAnimation : IAvatarAnimation
	{
		readonly AvatarAnimationPreset preset;
		TimeSpan position;

		public AvatarAnimation(AvatarAnimationPreset preset)
		{
			this.preset = preset;
		}

		public void Update(TimeSpan elapsedAnimationTime, bool loop)
		{
			position += elapsedAnimationTime;
		}
	}
}
