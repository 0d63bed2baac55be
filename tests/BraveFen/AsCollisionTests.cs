// The AsCollision calls the game makes, in the forms it makes them (ref arguments).
using BraveFen;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.BraveFen
{
	public class AsCollisionTests
	{
		static AsCollision.OBB Box(float x)
		{
			AsCollision.OBB box = new AsCollision.OBB();
			box.pos = new Vector3(x, 0, 0);
			box.length[0] = box.length[1] = box.length[2] = 1;
			box.Update();
			return box;
		}

		// Character.cs: two touching boxes; of the triangle pairs that cross, the one with the
		// smallest OBB_Plane depth gives the push-out. Boxes 2 wide at x = 0 and 1.5 overlap by 0.5
		// through the -X face of the second.
		[Fact]
		public void OverlappingBoxesPushOutThroughTheNearestFace()
		{
			AsCollision.OBB mine = Box(0), other = Box(1.5f);
			Assert.True(AsCollision.OBB_OBB(ref mine, ref other));

			Vector3 pv0 = Vector3.Zero, pv1 = Vector3.Zero, pv2 = Vector3.Zero, v0 = Vector3.Zero, v1 = Vector3.Zero, v2 = Vector3.Zero;
			Vector3 normal = Vector3.Zero, pushNormal = Vector3.Zero;
			float depth = 0, pushDepth = float.MaxValue;
			for (int c1 = 0; c1 < 12; c1++)
			{
				mine.GetTriangle(c1, ref pv0, ref pv1, ref pv2);
				for (int c2 = 0; c2 < 12; c2++)
				{
					other.GetTriangle(c2, ref v0, ref v1, ref v2);
					if (!AsCollision.Triangle_Triangle(ref pv0, ref pv1, ref pv2, ref v0, ref v1, ref v2)) continue;
					AsCollision.PlaneNormal(ref v0, ref v1, ref v2, out normal);
					AsCollision.OBB_Plane(ref mine, ref v0, ref normal, ref depth);
					if (depth < pushDepth)
					{
						pushDepth = depth;
						pushNormal = normal;
					}
				}
			}
			Assert.Equal(0.5f, pushDepth, 4);
			Assert.Equal(-Vector3.UnitX, pushNormal);
			other = Box(2.5f);
			Assert.False(AsCollision.OBB_OBB(ref mine, ref other));
		}

		// CharacterBase.cs shadow rays: distance along the ray and the barycentric weights of v1, v2.
		[Fact]
		public void ARayDownHitsTheFloorTriangleUnderIt()
		{
			Vector3 v0 = Vector3.Zero, v1 = Vector3.UnitX, v2 = Vector3.UnitZ, down = -Vector3.UnitY;
			Vector3 over = new Vector3(0.25f, 10, 0.25f), beside = new Vector3(0.75f, 10, 0.75f);
			float t = 0, u = 0, v = 0;
			Assert.True(AsCollision.Line_Triangle(ref over, ref down, ref v0, ref v1, ref v2, ref t, ref u, ref v));
			Assert.Equal(new[] { 10f, 0.25f, 0.25f }, new[] { t, u, v });
			Assert.False(AsCollision.Line_Triangle(ref beside, ref down, ref v0, ref v1, ref v2, ref t, ref u, ref v));
		}

		// Character.cs attacks: a capsule 10 tall and radius 1 against an attack sphere of radius 1.
		[Fact]
		public void ASphereHitsACapsuleWithinTheSumOfTheRadii()
		{
			AsCollision.Capsule body = new AsCollision.Capsule(Vector3.Zero, new Vector3(0, 10, 0), 1);
			AsCollision.Sphere near = new AsCollision.Sphere(new Vector3(1.5f, 5, 0), 1), far = new AsCollision.Sphere(new Vector3(3, 5, 0), 1);
			Vector3 hit = Vector3.Zero;
			Assert.True(AsCollision.Capsule_Sphere(ref body, ref near, ref hit));
			Assert.Equal(new Vector3(0, 5, 0), hit);
			Assert.False(AsCollision.Capsule_Sphere(ref body, ref far, ref hit));
		}
	}
}
