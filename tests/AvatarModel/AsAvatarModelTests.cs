// AsAvatarModel playing clips on its motion model. The motion model is built here the way
// SkinningDataReader builds it from Game01/AvatarBone (skeleton + clips in Model.Tag), on a
// Model with no meshes; a Model needs a GraphicsDevice, so a Game makes one (run under Xvfb).
using System;
using System.Collections.Generic;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Xunit;

namespace Tests.AvatarModel
{
	public class AsAvatarModelTests
	{
		static readonly Matrix raised = Matrix.CreateTranslation(5, 10, 0);
		static readonly Matrix head = Matrix.CreateTranslation(0, 100, 0);

		// Bones Root, Head, LeftHand (x = 20), RightHand (x = -20). "Jump": the root moves to (5, 10, 0) at 0.5 s of 1 s.
		static AsAvatarModel CreateAvatar(Game game)
		{
			List<Matrix> rest = new List<Matrix> { Matrix.Identity, head, Matrix.CreateTranslation(20, 50, 0), Matrix.CreateTranslation(-20, 50, 0) };
			List<int> parents = new List<int> { -1, 0, 0, 0 };
			List<Matrix> inverse = rest.ConvertAll(m => Matrix.Invert(m));
			Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>
			{
				{ "Stand", new AnimationClip(TimeSpan.FromSeconds(1), new List<Keyframe> { new Keyframe(0, TimeSpan.Zero, Matrix.Identity) }) },
				{ "Jump", new AnimationClip(TimeSpan.FromSeconds(1), new List<Keyframe> {
					new Keyframe(0, TimeSpan.Zero, Matrix.Identity),
					new Keyframe(0, TimeSpan.FromSeconds(0.5), raised) }) },
			};
			SkinningData data = new SkinningData(clips, new List<string> { "Root", "Head", "LeftHand", "RightHand" }, rest, inverse, parents);
			Model model = new Model(game.GraphicsDevice, new List<ModelBone>(), new List<ModelMesh>());
			model.Tag = data;
			AsAvatarModel avatar = new AsAvatarModel(AvatarDescription.CreateRandom().Description);
			avatar.motionModel = new AsSkinnedModel(model);
			return avatar;
		}

		// The device comes from a running game on GameThread, as every test that makes a Game does.
		static void WithGame(Action<Game> body)
		{
			GameThread.Run((game, frame) => { body(game); return false; });
		}

		static void Step(AsAvatarModel avatar, double seconds)
		{
			avatar.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
		}

		static Vector3 BonePosition(AsAvatarModel avatar, AvatarBone bone)
		{
			Matrix m = Matrix.Identity;
			avatar.BoneWorldMatrix(bone, ref m);
			return m.Translation;
		}

		[Fact]
		public void ClipPlaysToItsEndOrLoopsAndFadesIntoTheNext()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			WithGame(game =>
			{
				AsAvatarModel avatar = CreateAvatar(game);
				avatar.CreateDefaultMotionExpressionData();
				avatar.SetMotionExpressionData("Jump", new AsAvatarModel.ExpressionData[] {
					new AsAvatarModel.ExpressionData(TimeSpan.Zero, new AvatarExpression()),
					new AsAvatarModel.ExpressionData(TimeSpan.FromSeconds(0.5), new AvatarExpression { Mouth = AvatarMouth.Angry }) });

				avatar.LoopEnable = false;
				avatar.StartClip("Jump");
				Step(avatar, 0.6);
				Assert.Equal(TimeSpan.FromSeconds(0.6), avatar.currentTimeValue);
				Assert.False(avatar.EndMotion);
				Assert.Equal(110f, BonePosition(avatar, AvatarBone.Head).Y, 3);
				Assert.Equal(AvatarMouth.Angry, avatar.Expression.Mouth);
				Step(avatar, 0.6);
				Assert.True(avatar.EndMotion);
				Assert.Equal(TimeSpan.FromSeconds(1), avatar.currentTimeValue);
				Assert.True(avatar.CheckClip("Jump"));

				// Half way through a 0.2 s fade from the raised pose to Stand.
				avatar.StartClip("Stand", TimeSpan.FromSeconds(0.2));
				Step(avatar, 0.1);
				Assert.Equal(5f, BonePosition(avatar, AvatarBone.Root).Y, 3);

				avatar.LoopEnable = true;
				avatar.StartClip("Jump");
				Step(avatar, 1.2);
				Assert.Equal(TimeSpan.FromSeconds(0.2), avatar.currentTimeValue);
				Assert.False(avatar.EndMotion);
				Assert.Equal(0f, BonePosition(avatar, AvatarBone.Root).Y, 3);
				Assert.Equal(AvatarMouth.Neutral, avatar.Expression.Mouth);
			});
		}

		[Fact]
		public void RightDominantArmPlaysTheClipMirrored()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			WithGame(game =>
			{
				AsAvatarModel avatar = CreateAvatar(game);
				avatar.StartClip("Jump");
				Step(avatar, 0.5);
				Assert.Equal(5f, BonePosition(avatar, AvatarBone.Root).X, 3);

				// A 0.2 s fade to the clip reflected in x.
				avatar.SetDominantArm(AsAvatarModel.DominantArm.Right, TimeSpan.FromSeconds(0.2));
				Step(avatar, 0.1);
				Assert.Equal(0f, BonePosition(avatar, AvatarBone.Root).X, 3);
				Step(avatar, 0.1);
				Assert.Equal(-5f, BonePosition(avatar, AvatarBone.Root).X, 3);
				Assert.Equal(AsAvatarModel.DominantArm.Right, avatar.dominantArm);
			});
		}
	}
}
