// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarExpression, AvatarEye,
// AvatarEyebrow, AvatarMouth and AvatarBone: an avatar's face and the bones the game asks for.
// Only the names the game uses; the default expression is neutral.
namespace Microsoft.Xna.Framework.GamerServices
{
	public struct AvatarExpression
	{
		public AvatarEye LeftEye { get; set; }

		public AvatarEye RightEye { get; set; }

		public AvatarEyebrow LeftEyebrow { get; set; }

		public AvatarEyebrow RightEyebrow { get; set; }

		public AvatarMouth Mouth { get; set; }
	}

	public enum AvatarEye
	{
		Neutral,
		Angry,
		Confused,
		LookDown,
		LookLeft,
		LookRight,
		LookUp,
		Shocked,
	}

	public enum AvatarEyebrow
	{
		Neutral,
		Angry,
		Confused,
		Raised,
	}

	public enum AvatarMouth
	{
		Neutral,
		Angry,
		Confused,
		Happy,
		Shocked,
	}

	/// <summary>Bones found by name in the motion model's skeleton (see SkinningData.BoneNames).</summary>
	public enum AvatarBone
	{
		Root,
		Head,
	}
}
