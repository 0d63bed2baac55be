// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarRenderer. It keeps the
// matrices and lights it is given and draws nothing. It never touches the GraphicsDevice, so it
// may be built on a worker thread.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class AvatarRenderer
	{
		public AvatarRenderer(AvatarDescription description, bool useLoadingEffect) { }

		public Matrix World { get; set; }

		public Matrix View { get; set; }

		public Matrix Projection { get; set; }

		public Vector3 LightDirection { get; set; }

		public Vector3 LightColor { get; set; }

		public Vector3 AmbientLightColor { get; set; }

		public void Draw(IAvatarAnimation animation) { }

		/// <summary>Draws the avatar posed by bone transforms in model space (index = AvatarBone) with a face.</summary>
		public void Draw(IList<Matrix> bones, AvatarExpression expression) { }
	}
}
