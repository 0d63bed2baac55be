/*
 * Static geometry tests that report contact between segments, spheres, capsules, triangles,
 * axis-aligned boxes and oriented boxes, along with the nested shape classes they use. Small
 * primitives feed the larger tests. Line_Dot and Line_Line find closest points for the capsule
 * tests. PlaneNormal, Dot_Plane and Dot_Triangle serve the sphere and box triangle tests. The box
 * triangle tests first run a box–plane test, then push a copy of the box out and check its corners
 * against the triangle. The box classes hold derived state (corners, rotated axes, bounding
 * volumes) that changes only when UpdateVertex or Update runs, so callers must update a box after
 * moving or rotating it and before testing it.
 */
using System;
using Microsoft.Xna.Framework;


namespace BraveFen
{
	public class AsCollision
	{
		//点から直線に下した垂線の足を求め、線分内にあるかを返す
		public static bool Line_Dot(ref Vector3 pLineA, ref Vector3 pLineB, ref Vector3 pDot, out Vector3 pResultP)
		{
			//直線ベクトル
			Vector3 v = pLineB - pLineA;

			//点から線分に下した垂線の足の位置
			float t = Vector3.Dot(pDot - pLineA, v) / v.LengthSquared();
			// Projects pDot onto the infinite line through the two points, with t = 0 at pLineA
			// and t = 1 at pLineB. The foot is always written; the result only says whether it
			// lies on the segment. Example: A=(0,0,0), B=(2,0,0), P=(1,1,0) gives t=2/4=0.5, foot
			// (1,0,0), true; P=(3,1,0) gives t=1.5, foot (3,0,0), false.
			pResultP = pLineA + v * t;

			//結果を返す
			if (t < 0 || t > 1)
			{
				return false;
			}

			return true;
		}

		//線分と線分の最近点を求める
		public static bool Line_Line(ref Vector3 pLineAA, ref Vector3 pLineAB, ref Vector3 pLineBA, ref Vector3 pLineBB, out Vector3 pResultAP, out Vector3 pResultBP)
		{
			// Finds the closest points of the lines through both segments as parameters tA and tB
			// along vA and vB. lengthA and lengthB are squared lengths, and dotA and dotB are the
			// start-to-start offset projected on each direction.
			Vector3 vA = pLineAB - pLineAA;
			Vector3 vB = pLineBB - pLineBA;

			float lengthA = vA.LengthSquared();
			float lengthB = vB.LengthSquared();
			float dotAB = Vector3.Dot(vA, vB);
			float dotA = Vector3.Dot(pLineBA - pLineAA, vA);
			float dotB = Vector3.Dot(pLineBA - pLineAA, vB);

			// bonbo is |vA|²|vB|² − (vA·vB)², the shared denominator below; it is zero in exact
			// arithmetic when the directions are parallel, and the <= check also catches rounding.
			float bonbo = lengthA * lengthB - (float)Math.Pow(dotAB, 2);

			//２つの直線の最近点を求める
			float tA, tB;
			// Parallel case: tB is the point of B nearest A's start, clamped to [0,1], and tA is
			// that point projected onto A; tA is not clamped, so it can still fail the range
			// check.
			if (bonbo <= 0.0f)
			{
				tB = MathHelper.Clamp(-dotB / lengthB, 0.0f, 1.0f);
				tA = (dotA + tB * dotAB) / lengthA;
			}
			else
			{
				// Example: A (0,0,0)→(2,0,0), B (1,1,0)→(1,-1,0) give lengthA=lengthB=4, dotAB=0,
				// dotA=2, dotB=-2, bonbo=16, so tA=tB=0.5 and both points are (1,0,0). Neither
				// value is clamped.
				tA = (lengthB * dotA - dotAB * dotB) / bonbo;
				tB = (dotAB * dotA - lengthA * dotB) / bonbo;
			}

			// Both points are written even on a false return, so callers still get the closest
			// points of the infinite lines; true needs both parameters inside their segments.
			pResultAP = pLineAA + tA * vA;
			pResultBP = pLineBA + tB * vB;

			//当たり判定
			if (tA < 0 || tA > 1)
			{
				return false;
			}

			if (tB < 0 || tB > 1)
			{
				return false;
			}

			return true;
		}

		//直線と球体の当たり判定
		public static bool Line_Sphere(ref Vector3 v0, ref Vector3 v1, ref Sphere sphere, out Vector3 resultP)
		{
			//線分の長さを求める
			Vector3 v0v1;
			// A zero-length segment is reported as no hit, with resultP at the origin.
			Vector3.Subtract(ref v1, ref v0, out v0v1);
			float L2 = v0v1.LengthSquared();

			//線分が点(球体の中心)
			if (L2 == 0.0f)
			{
				resultP = Vector3.Zero;
				return false;
			}

			//線分の始点と球体の中心点とのベクトル
			Vector3 v0Sphere;
			Vector3.Subtract(ref sphere.pos, ref v0, out v0Sphere);

			//線分の終端と球体の中心点とのベクトル
			Vector3 v1Sphere;
			Vector3.Subtract(ref sphere.pos, ref v1, out v1Sphere);

			//最近接点の媒介変数
			float t = Vector3.Dot(v0Sphere, v0v1) / L2;

			//球体の半径の2乗
			float rSq = sphere.radius * sphere.radius;

			//球体の両端のベクトルの大きさが半径の大きさより大きい且つ
			//0未満か最近接点の媒介変数(t)が1より大きい場合は終了
			if (v0Sphere.LengthSquared() > rSq && v1Sphere.LengthSquared() > rSq)
			{
				// With both endpoints outside and the foot beyond an end, the segment's nearest
				// point is an endpoint already known to be outside, so the test stops.
				if (t < 0 || 1 < t)
				{
					resultP = Vector3.Zero;
					return false;
				}
			}
			// Otherwise the foot on the infinite line is used unclamped. If an endpoint is inside
			// the sphere, the foot is no farther from the centre than that endpoint, so the check
			// below still succeeds. Example: v0=(0,0,0), v1=(4,0,0), centre (2,1,0), radius 1.5
			// give t=0.5, resultP=(2,0,0), squared distance 1 ≤ 2.25, true.
			Vector3 result;
			Vector3.Multiply(ref v0v1, t, out result);

			Vector3.Add(ref v0, ref result, out resultP);

			Vector3 distance;
			Vector3.Subtract(ref sphere.pos, ref resultP, out distance);

			return (distance.LengthSquared() <= rSq);
		}

		/// <summary>
		/// Intersects the ray Orig + t·dir with the triangle. On success the hit is v0 + u·(v1−v0)
		/// + v·(v2−v0) = Orig + t·dir, with t measured in multiples of dir's length. The outputs
		/// are zeroed first, so they read 0 after any false return. The sign of t is not checked.
		/// </summary>
		public static bool Line_Triangle(ref Vector3 Orig, ref Vector3 dir, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref float resultT, ref float resultU, ref float resultV)
		{
			// The threshold applies to det, which grows with the triangle's area and the length of
			// dir, so near-parallel rays and very small triangles count as misses.
			const double epsilon = 0.001;

			Vector3 v0v1 = v1 - v0;
			Vector3 v0v2 = v2 - v0;

			resultT = 0f;
			resultU = 0f;
			resultV = 0f;

			//dirとv0v2の法線
			Vector3 pv = Vector3.Cross(dir, v0v2);

			// det is the triple product of v0v1, dir and v0v2. Its sign tells which face the ray
			// meets, and both signs are handled, so the test is two-sided.
			float det = Vector3.Dot(v0v1, pv);

			Vector3 tv;
			Vector3 qv;
			float t;
			float u;
			float v;

			// u and v stay multiplied by det, so the barycentric limits u ≥ 0, v ≥ 0, u + v ≤ 1
			// become comparisons with det and no division happens before rejection.
			if (det > epsilon)
			{
				tv = Orig - v0;
				u = Vector3.Dot(tv, pv);
				if (u < 0f || u > det)
					return false;

				qv = Vector3.Cross(tv, v0v1);
				v = Vector3.Dot(dir, qv);
				if (v < 0.0 || u + v > det)
					return false;
			}
			else if (det < -epsilon)
			{
				// Negative det mirrors the branch above with every inequality reversed, because
				// scaling by a negative number flips the signs.
				tv = Orig - v0;
				u = Vector3.Dot(tv, pv);
				if (u > 0.0 || u < det)
					return false;

				qv = Vector3.Cross(tv, v0v1);
				v = Vector3.Dot(dir, qv);
				if (v > 0.0 || u + v < det)
					return false;
			}
			else
				return false; // e.g ray line is parallel to the plane pv


			// det is inverted only after both checks pass, turning t, u and v into their true
			// values; each path reaching here has set qv.
			float fInvDet = 1.0f / det;
			t = Vector3.Dot(v0v2, qv);
			t *= fInvDet;
			u *= fInvDet;
			v *= fInvDet;

			resultT = t;
			resultU = u;
			resultV = v;

			return true;
		}

		/// <summary>
		/// 球とポリゴンの当たり判定
		/// </summary>
		/// <param name="sphere">球</param>
		/// <param name="v0">三角形のポイント1</param>
		/// <param name="v1">三角形のポイント2</param>
		/// <param name="v2">三角形のポイント3</param>
		/// <param name="planeNormal">三角形の法線( X Y Z　の順に向かって　右手系　になるような法線ベクトル )</param>
		public static bool Sphere_Triangle(ref Sphere sphere, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 planeNormal, out Vector3 posP)
		{
			//平面と球の最近接点出す
			float length = Dot_Plane(ref sphere.pos, ref v0, ref planeNormal);
			// length is the centre's signed distance to the plane, a true distance only for a unit
			// planeNormal. Contact is found through the plane point if it lies inside the
			// triangle, or else through the nearest point on some edge. Each Line_Dot call
			// overwrites posP, so after false it holds the foot on the v2–v0 line.
			posP = sphere.pos - planeNormal * length;

			//posPが三角面内にあれば接触
			if (DotTriangleSide(ref posP, ref v0, ref v1, ref v2, ref planeNormal) && Math.Abs(length) <= sphere.radius)
				return true;

			//辺と球の中心の距離が半径以下ならば接触
			if (Line_Dot(ref v0, ref v1, ref sphere.pos, out posP))
			{
				// The foot lies on the edge here, so this is the distance from the centre to the
				// edge, which catches contact the interior test missed.
				Vector3 v = posP - sphere.pos;
				if (v.Length() <= sphere.radius)
				{
					return true;
				}
			}

			if (Line_Dot(ref v1, ref v2, ref sphere.pos, out posP))
			{
				Vector3 v = posP - sphere.pos;
				if (v.Length() <= sphere.radius)
				{
					return true;
				}
			}

			if (Line_Dot(ref v2, ref v0, ref sphere.pos, out posP))
			{
				Vector3 v = posP - sphere.pos;
				if (v.Length() <= sphere.radius)
				{
					return true;
				}
			}

			//誰とも当たらないかった時
			return false;
		}


		/// <summary>
		/// Same rule as Dot_Triangle: for each edge, the normal of the triangle formed by posP and
		/// that edge must not point against planeNormal.
		/// </summary>
		private static bool DotTriangleSide(ref Vector3 posP, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 planeNormal)
		{
			float dot;
			Vector3 normal;
			PlaneNormal(ref posP, ref v0, ref v1, out normal);
			Vector3.Dot(ref normal, ref planeNormal, out dot);
			if (dot < 0.0f)
				return false;

			PlaneNormal(ref posP, ref v1, ref v2, out normal);
			Vector3.Dot(ref normal, ref planeNormal, out dot);
			if (dot < 0.0f)
				return false;

			PlaneNormal(ref posP, ref v2, ref v0, out normal);
			Vector3.Dot(ref normal, ref planeNormal, out dot);
			if (dot < 0.0f)
				return false;

			return true;

		}


		//AABB		(総当たりで返すバージョン)
		public static bool AABB_Plane(ref AABB aabb, ref Vector3 planePos, ref Vector3 planeNormal, out float length)
		{
			// length[] holds half-extents (UpdateVertex puts the corners at pos ± length). r is
			// the box's projection radius on planeNormal. For a unit normal, the returned length
			// is how far to move the box along planeNormal so that it just touches the plane from
			// the front: r − d in front, r + |d| behind.
			length = 0.0f;

			/////////軸ごとに射影ベクトルを求める
			float r = 0.0f;
			//幅、高さ、奥行の３軸ごとに
			for (int first = 0; first < 3; first++)
			{
				//ワールド空間上の各軸を表す単位ベクトルを求める
				Vector3 wLengthAxis = Vector3.Zero;
				switch (first)
				{
					case 0:
						wLengthAxis = Vector3.UnitX;
						break;
					case 1:
						wLengthAxis = Vector3.UnitY;
						break;
					case 2:
						wLengthAxis = Vector3.UnitZ;
						break;
				}

				//その軸ベクトルをAABBの各軸長で伸ばす
				wLengthAxis *= aabb.length[first];

				//分離軸と各軸の射影？　長さが出る
				float rr;
				Vector3.Dot(ref wLengthAxis, ref planeNormal, out rr);

				//絶対値を取る
				r += Math.Abs(rr);
			}

			//中心座標と分離軸の内積を求める
			float dotResult = 0.0f;
			// Example: half-extents (1,1,1), normal (0,1,0), plane at the origin, centre (0,0.5,0)
			// give r=1, dotResult=0.5, length=0.5, and a hit. The test is strict, so |dotResult|
			// equal to r is not a hit.
			Vector3 s = aabb.pos - planePos;
			Vector3.Dot(ref s, ref planeNormal, out dotResult);

			//平面から立方体を見たときの最小距離を引く
			//平面の表  つまり内積＞０なら　r - s　になり
			//平面の裏　内積＜０なら　r + s　になる
			//平面が三角形の場合は＊ローカルスペースの原点が２Dの原点にあることが理想＊
			//平面を貫通してる部分の距離が求まる準備が出来た
			if (dotResult > 0)
				length = r - Math.Abs(dotResult);
			else
				length = r + Math.Abs(dotResult);

			//  分離軸と、中心ベクトルの内積の大きさを求めて
			//  そこから中心地の長さを引いて
			//　負の数（見つけたい値）が出ていたら接触してる
			return Math.Abs(dotResult) - r < 0.0f;
		}


		//AABBとポリゴンの当たり判定（当たり判定が返ったら押し出す方向を求められるバージョン）
		public static bool AABB_Triangle(ref AABB aabb, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 planeNormal, out float length)
		{
			// A plane hit is only a candidate. A copy is pushed out by the penetration and its
			// corners are rebuilt, and the triangle counts as hit if any corner lies inside its
			// outline. Dot_Triangle ignores height above the plane.
			bool result = AABB_Plane(ref aabb, ref v0, ref planeNormal, out length);

			if (!result)
			{
				return false;
			}

			// The copy leaves aabb untouched; the copy constructor leaves vertex zeroed, so
			// UpdateVertex must run before the corners are read.
			AABB aabbPushed = new AABB(aabb);
			aabbPushed.pos += planeNormal * length;
			aabbPushed.UpdateVertex();

			//山手線内に何か存在するなら
			for (int v = 0; v < 8; v++)
			{
				if (Dot_Triangle(ref aabbPushed.vertex[v], ref v0, ref v1, ref v2, ref planeNormal))
				{
					return true;
				}
			}

			return false;
		}


		//AABBとポリゴンの当たり判定（当たり判定が返ったら押し出す方向を求められるバージョン）
		public static bool AABB_Triangle(ref AABB aabb, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, out float length)
		{
			//三角面の法線
			Vector3 planeNormal;
			// The normal follows the vertex winding, so reversing v0, v1, v2 flips which side is
			// the front and the direction of the push.
			PlaneNormal(ref v0, ref v1, ref v2, out planeNormal);

			return AABB_Triangle(ref aabb, ref v0, ref v1, ref v2, ref planeNormal, out length);
		}

		//AABBとAABBの当たり判定（軸沿いのAABB）
		public static bool AABB_AABB(ref AABB aabbA, ref AABB aabbB)
		{
			// The boxes overlap when, on every world axis, the centre gap is at most the sum of
			// half-extents; equality counts, so touching boxes hit. Only pos and length are read.
			Vector3 diff = aabbB.pos - aabbA.pos;
			return ((Math.Abs(diff.X) <= aabbA.length[0] + aabbB.length[0]) &&
					(Math.Abs(diff.Y) <= aabbA.length[1] + aabbB.length[1]) &&
					(Math.Abs(diff.Z) <= aabbA.length[2] + aabbB.length[2]));
		}


		//OBB		(総当たりで返すバージョン)
		public static bool OBB_Plane(ref OBB obb, ref Vector3 planePos, ref Vector3 planeNormal, ref float length)
		{
			// Same as AABB_Plane but uses the rotated axes, so rotnormal must be set by
			// UpdateVertex first; on a new OBB it is all zero, giving r = 0.
			length = 0.0f;

			/////////軸ごとに射影ベクトルを求める
			float r = 0.0f;

			//幅、高さ、奥行の３軸ごとに
			for (int first = 0; first < 3; first++)
			{
				//回転しているOBBの 法線 * 軸の長さ
				Vector3 wLengthAxis = obb.rotnormal[first] * obb.length[first];

				//分離軸と各軸の射影？　長さが出る
				float rr;
				Vector3.Dot(ref wLengthAxis, ref planeNormal, out rr);

				//絶対値を取る
				r += Math.Abs(rr);
			}

			//中心座標と分離軸の内積を求める
			float dotResult = 0.0f;
			Vector3 s = obb.pos - planePos;
			Vector3.Dot(ref s, ref planeNormal, out dotResult);

			//平面から立方体を見たときの最小距離を引く
			//平面の表  つまり内積＞０なら　r - s　になり
			//平面の裏　内積＜０なら　r + s　になる
			//平面が三角形の場合は＊ローカルスペースの原点が２Dの原点にあることが理想＊
			//平面を貫通してる部分の距離が求まる準備が出来た
			if (dotResult > 0)
				length = r - Math.Abs(dotResult);
			else
				length = r + Math.Abs(dotResult);

			//  分離軸と、中心ベクトルの内積の大きさを求めて
			//  そこから中心地の長さを引いて
			//　負の数（見つけたい値）が出ていたら接触してる
			return Math.Abs(dotResult) - r < 0.0f;
		}


		//OBBとポリゴンの当たり判定（当たり判定が返ったら押し出す方向を求められるバージョン）
		public static bool OBB_Triangle(ref OBB obb, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 planeNormal, out float length)
		{
			// Mirrors AABB_Triangle using the rotated box: on a plane hit the copy is pushed by
			// length, UpdateVertex rebuilds its axes and corners, and a corner inside the triangle
			// outline confirms the hit.
			length = 0;
			bool result = OBB_Plane(ref obb, ref v0, ref planeNormal, ref length);

			if (!result)
			{
				return false;
			}

			// The OBB copy constructor copies rot, the axes and rotnormal but not vertex, so
			// UpdateVertex is needed before the loop.
			OBB obbPushed = new OBB(obb);
			obbPushed.pos += planeNormal * length;
			obbPushed.UpdateVertex();

			//山手線内に何か存在するなら
			for (int v = 0; v < 8; v++)
			{
				if (Dot_Triangle(ref obbPushed.vertex[v], ref v0, ref v1, ref v2, ref planeNormal))
				{
					return true;
				}
			}

			return false;
		}


		//OBBとポリゴンの当たり判定（当たり判定が返ったら押し出す方向を求められるバージョン）
		public static bool OBB_Triangle(ref OBB obb, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, out float length)
		{
			//三角面の法線
			Vector3 planeNormal;
			// The normal follows the vertex winding, as in the AABB overload.
			PlaneNormal(ref v0, ref v1, ref v2, out planeNormal);

			return OBB_Triangle(ref obb, ref v0, ref v1, ref v2, ref planeNormal, out length);
		}


		//OBBとOBBの当たり判定
		public static bool OBB_OBB(ref OBB obbA, ref OBB obbB)
		{
			//衝突判定を高速化するために距離の置き換えを行う
			//<<distance置き換えの意味>>
			//任意の座標系で判定する代わりに、BをAの姿勢とした状態で、
			//<A->B> をAの座標系の各軸に射影したベクトルdistanceを求め直す。これは一種の座標変換とみなす事が出来る。

			//AからBに向かって伸びる「最短距離」ベクトル  
			Vector3 distance = obbB.pos - obbA.pos;

			//分離軸に射影する
			//まず、 distance を A の姿勢で座標変換   
			//つまりdistanceは、最初はワールド座標の方を向いているので、それをオブジェクトAから見た時にどっち方向から来ているかに直す

			//ベクトルをオブジェクトのローカル座標軸に写していく
			Vector3 distanceLocal = new Vector3(
				Vector3.Dot(distance, obbA.rotnormal[0]),
				Vector3.Dot(distance, obbA.rotnormal[1]),
				Vector3.Dot(distance, obbA.rotnormal[2]));

			//Aの座標系と　Bの座標系の内積を求めている
			float s00, s01, s02, s10, s11, s12, s20, s21, s22;

			// Separating-axis test over 15 axes: A's three, B's three and the nine cross products
			// of one from each. sij is the cosine between A's axis i and B's axis j, which assumes
			// the rotnormal vectors are unit and mutually perpendicular. distanceLocal is the
			// centre offset in A's axes. Each block returns false once the offset exceeds the
			// summed radii, so equality still counts as overlap.
			Vector3.Dot(ref obbA.rotnormal[0], ref obbB.rotnormal[0], out s00);
			Vector3.Dot(ref obbA.rotnormal[0], ref obbB.rotnormal[1], out s01);
			Vector3.Dot(ref obbA.rotnormal[0], ref obbB.rotnormal[2], out s02);

			Vector3.Dot(ref obbA.rotnormal[1], ref obbB.rotnormal[0], out s10);
			Vector3.Dot(ref obbA.rotnormal[1], ref obbB.rotnormal[1], out s11);
			Vector3.Dot(ref obbA.rotnormal[1], ref obbB.rotnormal[2], out s12);

			Vector3.Dot(ref obbA.rotnormal[2], ref obbB.rotnormal[0], out s20);
			Vector3.Dot(ref obbA.rotnormal[2], ref obbB.rotnormal[1], out s21);
			Vector3.Dot(ref obbA.rotnormal[2], ref obbB.rotnormal[2], out s22);
			//ちなみに単位ベクトル同士の内積は  ベクトル1 * ベクトル2　ですが、当然、分母は１となる。

			//半径
			float r0, r1;
			//各軸との距離と各軸の包含球を比較
			r0 = obbA.length[0];
			// Axis A0: A's radius is its half-extent, and B's is its half-extents weighted by
			// |cos| to A0. Example: two unrotated boxes with half-extents 1 have s00=1 and
			// s01=s02=0, so they separate on X only when their centres are more than 2 apart.
			r1 = obbB.length[0] * Math.Abs(s00) + obbB.length[1] * Math.Abs(s01) + obbB.length[2] * Math.Abs(s02);
			//distanceは Aから見たBの方向を表すベクトル、と再定義されているので r0がAの半径、r1が座標変換したBの半径
			float s = Math.Abs(distanceLocal.X);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[1];
			r1 = obbB.length[0] * Math.Abs(s10) + obbB.length[1] * Math.Abs(s11) + obbB.length[2] * Math.Abs(s12);
			s = Math.Abs(distanceLocal.Y);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[2];
			r1 = obbB.length[0] * Math.Abs(s20) + obbB.length[1] * Math.Abs(s21) + obbB.length[2] * Math.Abs(s22);
			s = Math.Abs(distanceLocal.Z);
			if (s > r0 + r1)
			{
				return false;
			}

			// Axes B0, B1 and B2: the offset is moved into B's frame by weighting distanceLocal
			// with the s values for that axis.
			r0 = obbA.length[0] * Math.Abs(s00) + obbA.length[1] * Math.Abs(s10) + obbA.length[2] * Math.Abs(s20);
			r1 = obbB.length[0];
			s = Math.Abs(distanceLocal.X * s00 + distanceLocal.Y * s10 + distanceLocal.Z * s20);
			if (s > r0 + r1)
			{
				return false;
			}


			r0 = obbA.length[0] * Math.Abs(s01) + obbA.length[1] * Math.Abs(s11) + obbA.length[2] * Math.Abs(s21);
			r1 = obbB.length[1];
			s = Math.Abs(distanceLocal.X * s01 + distanceLocal.Y * s11 + distanceLocal.Z * s21);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[0] * Math.Abs(s02) + obbA.length[1] * Math.Abs(s12) + obbA.length[2] * Math.Abs(s22);
			r1 = obbB.length[2];
			s = Math.Abs(distanceLocal.X * s02 + distanceLocal.Y * s12 + distanceLocal.Z * s22);
			if (s > r0 + r1)
			{
				return false;
			}

			// Axes A0×B0, A0×B1 and A0×B2: in A's frame the offset's projection reduces to a
			// difference of two distanceLocal terms, and each radius uses the two half-extents
			// perpendicular to the paired axis.
			r0 = obbA.length[1] * Math.Abs(s20) + obbA.length[2] * Math.Abs(s10);
			r1 = obbB.length[1] * Math.Abs(s02) + obbB.length[2] * Math.Abs(s01);
			s = Math.Abs(distanceLocal.Z * s10 - distanceLocal.Y * s20);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[1] * Math.Abs(s21) + obbA.length[2] * Math.Abs(s11);
			r1 = obbB.length[0] * Math.Abs(s02) + obbB.length[2] * Math.Abs(s00);
			s = Math.Abs(distanceLocal.Z * s11 - distanceLocal.Y * s21);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[1] * Math.Abs(s22) + obbA.length[2] * Math.Abs(s12);
			r1 = obbB.length[0] * Math.Abs(s01) + obbB.length[1] * Math.Abs(s00);
			s = Math.Abs(distanceLocal.Z * s12 - distanceLocal.Y * s22);
			if (s > r0 + r1)
			{
				return false;
			}

			// Axes A1×B0, A1×B1 and A1×B2, same pattern.
			r0 = obbA.length[0] * Math.Abs(s20) + obbA.length[2] * Math.Abs(s00);
			r1 = obbB.length[1] * Math.Abs(s12) + obbB.length[2] * Math.Abs(s11);
			s = Math.Abs(distanceLocal.X * s20 - distanceLocal.Z * s00);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[0] * Math.Abs(s21) + obbA.length[2] * Math.Abs(s01);
			r1 = obbB.length[0] * Math.Abs(s12) + obbB.length[2] * Math.Abs(s10);
			s = Math.Abs(distanceLocal.X * s21 - distanceLocal.Z * s01);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[0] * Math.Abs(s22) + obbA.length[2] * Math.Abs(s02);
			r1 = obbB.length[0] * Math.Abs(s11) + obbB.length[1] * Math.Abs(s10);
			s = Math.Abs(distanceLocal.X * s22 - distanceLocal.Z * s02);
			if (s > r0 + r1)
			{
				return false;
			}

			// Axes A2×B0, A2×B1 and A2×B2, same pattern.
			r0 = obbA.length[0] * Math.Abs(s10) + obbA.length[1] * Math.Abs(s00);
			r1 = obbB.length[1] * Math.Abs(s22) + obbB.length[2] * Math.Abs(s21);
			s = Math.Abs(distanceLocal.Y * s00 - distanceLocal.X * s10);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[0] * Math.Abs(s11) + obbA.length[1] * Math.Abs(s01);
			r1 = obbB.length[0] * Math.Abs(s22) + obbB.length[2] * Math.Abs(s20);
			s = Math.Abs(distanceLocal.Y * s01 - distanceLocal.X * s11);
			if (s > r0 + r1)
			{
				return false;
			}

			r0 = obbA.length[0] * Math.Abs(s12) + obbA.length[1] * Math.Abs(s02);
			r1 = obbB.length[0] * Math.Abs(s21) + obbB.length[1] * Math.Abs(s20);
			s = Math.Abs(distanceLocal.Y * s02 - distanceLocal.X * s12);
			if (s > r0 + r1)
			{
				return false;
			}

			return true;
		}


		//三角形と三角形の接触判定 参照▼
		//http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html
		public static bool Triangle_Triangle(ref Vector3 V0, ref Vector3 V1, ref Vector3 V2,
									  ref Vector3 U0, ref Vector3 U1, ref Vector3 U2)
		{
			//法線
			Vector3 N1, N2;
			// Rejects when one triangle lies strictly on one side of the other's plane. Otherwise
			// it measures where each triangle crosses the line shared by both planes and checks
			// that the two intervals overlap, switching to a 2D test when the planes coincide.
			float d1, d2, du0, du1, du2, dv0, dv1, dv2;
			float e0, e1, du0du1, du0du2, dv0dv1, dv0dv2;
			short index;
			Vector3 D;

			/* compute plane equation of triangle(V0,V1,V2) */
			//三角形(V0,V1.V2)の面方程式

			Vector3 V0V1, V0V2, U0U1, U0U2;
			Vector3.Subtract(ref V1, ref V0, out V0V1);
			Vector3.Subtract(ref V2, ref V0, out V0V2);

			Vector3.Cross(ref V0V1, ref V0V2, out N1);
			Vector3.Dot(ref N1, ref V0, out d1);
			// N1·P + d1 is P's signed distance scaled by |N1|; N1 is not normalized because only
			// signs and ratios are used.
			d1 = -d1;

			/* plane equation 1: N1.X+d1=0 */

			//U0,U1,U2を平面方程式1に代入
			Vector3.Dot(ref N1, ref U0, out du0);
			du0 += d1;
			Vector3.Dot(ref N1, ref U1, out du1);
			du1 += d1;
			Vector3.Dot(ref N1, ref U2, out du2);
			du2 += d1;

			/* coplanarity robustness check */
			//共平面チェック

			du0du1 = du0 * du1;
			// Both products positive means all three distances share one nonzero sign, so U cannot
			// reach V's plane.
			du0du2 = du0 * du2;

			if (du0du1 > 0.0f && du0du2 > 0.0f)                 /* same sign on all of them + not equal 0 ? */
				return false;

			/* compute plane of triangle (U0,U1,U2) */
			//三角形（U0 U1 U2) の面量を求める

			Vector3.Subtract(ref U1, ref U0, out U0U1);
			Vector3.Subtract(ref U2, ref U0, out U0U2);

			Vector3.Cross(ref U0U1, ref U0U2, out N2);
			Vector3.Dot(ref N2, ref U0, out d2);
			d2 = -d2;

			/* plane equation 2: N2.X+d2=0 */

			/* put V0,V1,V2 into plane equation 2 */

			Vector3.Dot(ref N2, ref V0, out dv0);
			dv0 += d2;
			Vector3.Dot(ref N2, ref V1, out dv1);
			dv1 += d2;
			Vector3.Dot(ref N2, ref V2, out dv2);
			dv2 += d2;

			dv0dv1 = dv0 * dv1;
			dv0dv2 = dv0 * dv2;

			if (dv0dv1 > 0.0f && dv0dv2 > 0.0f)                 /* same sign on all of them + not equal 0 ? */
				return false;

			/* compute direction of intersection line */

			/* compute and index to the largest component of D */
			//Dの最大要素へのインデックスの計算

			Vector3.Cross(ref N1, ref N2, out D);

			// D = N1×N2 runs along the planes' shared line. Keeping only the coordinate on D's
			// largest axis preserves order along that line without a full projection.
			float max = System.Math.Abs(D.X);
			index = 0;
			e0 = System.Math.Abs(D.Y);
			e1 = System.Math.Abs(D.Z);
			if (e0 > max)
			{
				max = e0;
				index = 1;
			}


			//大きい方の要素を見つける 
			if (e1 > max)
			{
				max = e1;
				index = 2;
			}


			////////////////
			/* this is the simplified projection onto L */
			//LへのシンプルになったProjection

			float VP0, VP1, VP2;
			float UP0, UP1, UP2;
			switch (index)
			{
				case 0:
					VP0 = V0.X;
					VP1 = V1.X;
					VP2 = V2.X;

					UP0 = U0.X;
					UP1 = U1.X;
					UP2 = U2.X;
					break;

				case 1:
					VP0 = V0.Y;
					VP1 = V1.Y;
					VP2 = V2.Y;

					UP0 = U0.Y;
					UP1 = U1.Y;
					UP2 = U2.Y;
					break;

				case 2:
					VP0 = V0.Z;
					VP1 = V1.Z;
					VP2 = V2.Z;

					UP0 = U0.Z;
					UP1 = U1.Z;
					UP2 = U2.Z;
					break;

				default: return false;
			}
			/////////////////
			/* compute interval for triangle 1 */
			//by http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html
			float a, b;
			float x, y;
			int m;

			// COMPUTE_INTERVALS returns 1 only when all distances are zero (coplanar); otherwise a
			// and b are where V's edges cross U's plane, in the projected coordinate.
			if ((m = COMPUTE_INTERVALS(VP0, VP1, VP2, dv0, dv1, dv2, dv0dv1, dv0dv2,
					out a, out b)) == 1)
				return coplanar_tri_tri(ref N1, ref V0, ref V1, ref V2, ref U0, ref U1, ref U2);


			/* compute interval for triangle 2 */
			//by http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html

			if ((m = COMPUTE_INTERVALS(UP0, UP1, UP2, du0, du1, du2, du0du1, du0du2,
					out x, out y)) == 1)
				return coplanar_tri_tri(ref N1, ref V0, ref V1, ref V2, ref U0, ref U1, ref U2);

			/////////////////

			SORT(ref a, ref b);
			SORT(ref x, ref y);

			// Once each pair is sorted, the intervals overlap unless one ends before the other
			// starts; touching ends count as intersection.
			if (b < x || y < a)
				return false;

			return true;
		}


		/// <summary>
		/// 三角形と三角形の交点を返す关数
		/// </summary>
		/// <param name="V0">1Pの座標</param>
		/// <param name="V1">1Pの座標</param>
		/// <param name="V2">1Pの座標</param>
		/// <param name="U0">2Pの座標</param>
		/// <param name="U1">2Pの座標</param>
		/// <param name="U2">2Pの座標</param>
		/// <param name="VP0">1Pの交点計算した座標</param>
		/// <param name="VP1">1Pの交点計算した座標</param>
		/// <param name="VP2">1Pの交点計算した座標</param>
		/// <param name="UP0">2Pの交点計算した座標</param>
		/// <param name="UP1">2Pの交点計算した座標</param>
		/// <param name="UP2">2Pの交点計算した座標</param>
		public static void Triangle_Triangle_CrossPoint(ref Vector3 V0, ref Vector3 V1, ref Vector3 V2, ref Vector3 U0, ref Vector3 U1, ref Vector3 U2, out Vector3? VP0, out Vector3? VP1, out Vector3? VP2, out Vector3? UP0, out Vector3? UP1, out Vector3? UP2)
		{
			// Casts a ray from the start of each edge of U, along its normalized direction,
			// against V into VP0..VP2, then does the same for V's edges against U into UP0..UP2. A
			// null output means no hit. With a unit direction t is the distance from the start
			// vertex, and it is not compared with the edge length.
			Vector3 ver;
			VP0 = VP1 = VP2 = null;
			UP0 = UP1 = UP2 = null;

			float t = 0, u = 0, v = 0;

			ver = U1 - U0;
			ver.Normalize();
			if (Line_Triangle(ref U0, ref ver, ref V0, ref V1, ref V2, ref t, ref u, ref v))
				VP0 = U0 + ver * t;

			ver = U2 - U1;
			ver.Normalize();
			if (Line_Triangle(ref U1, ref ver, ref V0, ref V1, ref V2, ref t, ref u, ref v))
				VP1 = U1 + ver * t;

			ver = U0 - U2;
			ver.Normalize();
			if (Line_Triangle(ref U2, ref ver, ref V0, ref V1, ref V2, ref t, ref u, ref v))
				VP2 = U2 + ver * t;

			ver = V1 - V0;
			ver.Normalize();
			if (Line_Triangle(ref V0, ref ver, ref U0, ref U1, ref U2, ref t, ref u, ref v))
				UP0 = V0 + ver * t;

			ver = V2 - V1;
			ver.Normalize();
			if (Line_Triangle(ref V1, ref ver, ref U0, ref U1, ref U2, ref t, ref u, ref v))
				UP1 = V1 + ver * t;

			ver = V0 - V2;
			ver.Normalize();
			if (Line_Triangle(ref V2, ref ver, ref U0, ref U1, ref U2, ref t, ref u, ref v))
				UP2 = V2 + ver * t;
		}



		/// <summary>
		/// Orders the pair so a ≤ b.
		/// </summary>
		private static void SORT(ref float a, ref float b)
		{
			if (a > b)
			{
				float c = a;
				a = b;
				b = c;
			}
		}
		/// <summary>
		/// VV0 is the vertex alone on its side and D0 its distance; each edge from it crosses the
		/// plane at fraction D0/(D0−D1). Example: VV0=0, VV1=4, D0=1, D1=−1 give 2. On the paths
		/// Triangle_Triangle reaches, the denominators are never zero.
		/// </summary>
		private static void ISECT(float VV0, float VV1, float VV2, float D0, float D1, float D2, out float isect0, out float isect1)
		{
			isect0 = VV0 + (VV1 - VV0) * D0 / (D0 - D1);
			isect1 = VV0 + (VV2 - VV0) * D0 / (D0 - D2);
		}

		/// <summary>
		/// Passes the lone vertex first: if vertices 0 and 1 share a side, 2 is alone; if 0 and 2
		/// share, 1 is; if 1 and 2 share or 0 is off the plane, 0 is. The later branches handle
		/// vertices on the plane. Returns 1 when all distances are zero and -1 once the interval is
		/// filled.
		/// </summary>
		private static int COMPUTE_INTERVALS(float VV0, float VV1, float VV2, float D0, float D1, float D2, float D0D1, float D0D2, out float isect0, out float isect1)
		{
			//at 2013/09/23
			//By://http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html

			isect0 = isect1 = 0.0f;

			if (D0D1 > 0.0f)
				ISECT(VV2, VV0, VV1, D2, D0, D1, out isect0, out isect1);

			else if (D0D2 > 0.0f)
				ISECT(VV1, VV0, VV2, D1, D0, D2, out isect0, out isect1);

			else if (D1 * D2 > 0.0f || D0 != 0.0f)
				ISECT(VV0, VV1, VV2, D0, D1, D2, out isect0, out isect1);

			else if (D1 != 0.0f)
				ISECT(VV1, VV0, VV2, D1, D0, D2, out isect0, out isect1);

			else if (D2 != 0.0f)
				ISECT(VV2, VV0, VV1, D2, D0, D1, out isect0, out isect1);

			else
				return 1;

			return -1;
		}

		/// <summary>
		/// 2D segment test between edge V (start V00,V01, direction Ax,Ay) and edge U0–U1. f is the
		/// cross product of the directions, and d and e are both segment parameters times f, so
		/// each must lie between 0 and f. When f is zero (parallel edges) nothing passes.
		/// </summary>
		private static int EDGE_EDGE_TEST(float V00, float V01, float U00, float U01, float U10, float U11, float Ax, float Ay)
		{
			//at 2013/09/23
			//By:http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html
			float Bx = U00 - U10;
			float By = U01 - U11;
			float Cx = V00 - U00;
			float Cy = V01 - U01;
			float f = Ay * Bx - Ax * By;
			float d = By * Cx - Bx * Cy;

			if ((f > 0.0f && d >= 0.0f && d <= f) || (f < 0.0f && d <= 0.0f && d >= f))
			{
				float e = Ax * Cy - Ay * Cx;
				if (f > 0.0f)
				{
					if (e >= 0.0f && e <= f) return 1;
				}
				else
				{
					if (e <= 0.0f && e >= f) return 1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Tests one projected edge of V against each edge of U, stopping at the first crossing.
		/// </summary>
		private static int EDGE_AGAINST_TRI_EDGES(float V00, float V01, float V10,
								  float V11, float U00, float U01, float U10,
								  float U11, float U20, float U21)
		{
			//at 2013/09/23
			//By http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html
			float Ax = V10 - V00;
			float Ay = V11 - V01;
			/* test edge U0,U1 against V0,V1 */
			int result = EDGE_EDGE_TEST(V00, V01, U00, U01, U10, U11, Ax, Ay);
			if (result == 1) return 1;

			/* test edge U1,U2 against V0,V1 */
			result = EDGE_EDGE_TEST(V00, V01, U10, U11, U20, U21, Ax, Ay);
			if (result == 1) return 1;

			/* test edge U2,U1 against V0,V1 */
			result = EDGE_EDGE_TEST(V00, V01, U20, U21, U00, U01, Ax, Ay);
			if (result == 1) return 1;

			return -1;
		}

		/// <summary>
		/// Evaluates each U edge's line equation at point V0. The point is inside when all three
		/// values share a sign, for either winding; a zero value counts as outside.
		/// </summary>
		private static int POINT_IN_TRI(float V00, float V01, float U00, float U01, float U10, float U11, float U20, float U21)
		{
			//at 2013/09/23
			//By http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html
			float a = U11 - U01;
			float b = -(U10 - U00);
			float c = -a * U00 - b * U01;
			float d0 = a * V00 + b * V01 + c;

			a = U21 - U11;
			b = -(U20 - U10);
			c = -a * U10 - b * U11;
			float d1 = a * V00 + b * V01 + c;

			a = U01 - U21;
			b = -(U00 - U20);
			c = -a * U20 - b * U21;
			float d2 = a * V00 + b * V01 + c;

			if (d0 * d1 > 0.0 && d0 * d2 > 0.0)
				return 1;

			return -1;
		}


		/////////////////////////////
		private static bool coplanar_tri_tri(ref Vector3 N, ref Vector3 V0, ref Vector3 V1, ref Vector3 V2, ref Vector3 U0, ref Vector3 U1, ref Vector3 U2)
		{
			//at 2013/09/24
			//By http://fossies.org/dox/Acid-1.3/AcidTriTriIntersect_8c_source.html
			Vector3 A;
			/* first project onto an axis-aligned plane, that maximizes the area */
			/* of the triangles, compute indices: i0,i1. */
			A.X = System.Math.Abs(N.X);
			A.Y = System.Math.Abs(N.Y);
			A.Z = System.Math.Abs(N.Z);

			float V00, V01, V10, V11, V20, V21;
			float U00, U01, U10, U11, U20, U21;
			// Drops the coordinate where |N| is largest: X largest keeps Y,Z; Z largest keeps X,Y;
			// otherwise Y is largest and X,Z are kept. This keeps the projected area largest, so
			// the triangles don't collapse to lines.
			if (A.X > A.Y)
			{
				if (A.X > A.Z)
				{
					V00 = V0.Y; V01 = V0.Z;
					V10 = V1.Y; V11 = V1.Z;
					V20 = V2.Y; V21 = V2.Z;
					U00 = U0.Y; U01 = U0.Z;
					U10 = U1.Y; U11 = U1.Z;
					U20 = U2.Y; U21 = U2.Z;
				}
				else
				{
					V00 = V0.X; V01 = V0.Y;
					V10 = V1.X; V11 = V1.Y;
					V20 = V2.X; V21 = V2.Y;
					U00 = U0.X; U01 = U0.Y;
					U10 = U1.X; U11 = U1.Y;
					U20 = U2.X; U21 = U2.Y;
				}
			}
			else if (A.Z > A.Y)
			{
				V00 = V0.X; V01 = V0.Y;
				V10 = V1.X; V11 = V1.Y;
				V20 = V2.X; V21 = V2.Y;
				U00 = U0.X; U01 = U0.Y;
				U10 = U1.X; U11 = U1.Y;
				U20 = U2.X; U21 = U2.Y;
			}
			else
			{
				V00 = V0.X; V01 = V0.Z;
				V10 = V1.X; V11 = V1.Z;
				V20 = V2.X; V21 = V2.Z;
				U00 = U0.X; U01 = U0.Z;
				U10 = U1.X; U11 = U1.Z;
				U20 = U2.X; U21 = U2.Z;
			}

			/* test all edges of triangle 1 against the edges of triangle 2 */
			int result = EDGE_AGAINST_TRI_EDGES(V00, V01, V10, V11, U00, U01, U10, U11, U20, U21);
			// Any crossing between an edge of V and an edge of U means intersection; the three
			// calls cover V's edges V0V1, V1V2 and V2V0.
			if (result == 1) return true;

			result = EDGE_AGAINST_TRI_EDGES(V10, V11, V20, V21, U00, U01, U10, U11, U20, U21);
			if (result == 1) return true;

			result = EDGE_AGAINST_TRI_EDGES(V20, V21, V00, V01, U00, U01, U10, U11, U20, U21);
			if (result == 1) return true;


			/* finally, test if tri1 is totally contained in tri2 or vice versa */
			result = POINT_IN_TRI(V00, V01, U00, U01, U10, U11, U20, U21);
			// With no crossing edges the triangles are either disjoint or one contains the other,
			// so one vertex inside the other triangle decides it; both directions are checked.
			if (result == 1) return true;

			result = POINT_IN_TRI(U00, U01, V00, V01, V10, V11, V20, V21);
			if (result == 1) return true;
			return false;
		}
		///////////////////////////


		//平面と点の符号付き距離（平面上なら０）
		public static float Dot_Plane(ref Vector3 pos, ref Vector3 planePos, ref Vector3 planeNormal)
		{
			// Positive on the side the normal points to, zero on the plane, and a true distance
			// only for a unit normal. Example: pos (0,3,0), planePos at the origin and normal
			// (0,1,0) give 3.
			float frome;
			Vector3 posPos;
			Vector3.Subtract(ref pos, ref planePos, out posPos);
			Vector3.Dot(ref posPos, ref planeNormal, out frome);
			return frome;
		}


		//三角形と点の当たり判定（外積バージョン）
		public static bool Dot_Triangle(ref Vector3 pos, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 planeNormal)
		{
			// Checks only whether pos falls within the triangle's outline along planeNormal; its
			// height above the plane is ignored. All three sub-triangle normals agree with
			// planeNormal when pos is inside, provided planeNormal matches the winding PlaneNormal
			// gives for v0, v1, v2.
			float frome;
			Vector3 n;
			PlaneNormal(ref pos, ref v0, ref v1, out n);
			Vector3.Dot(ref n, ref planeNormal, out frome);
			if (frome < 0.0f)
				return false;
			PlaneNormal(ref pos, ref v1, ref v2, out n);
			Vector3.Dot(ref n, ref planeNormal, out frome);
			if (frome < 0.0f)
				return false;
			PlaneNormal(ref pos, ref v2, ref v0, out n);
			Vector3.Dot(ref n, ref planeNormal, out frome);

			if (frome < 0.0f)
				return false;
			return true;
		}

		//三角形と点の当たり判定（法線を出すバージョン）
		public static bool Dot_Triangle(ref Vector3 pos, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2)
		{
			//三角面の法線
			Vector3 planeNormal;
			PlaneNormal(ref v0, ref v1, ref v2, out planeNormal);

			//当たり判定（外積バージョン）
			return Dot_Triangle(ref pos, ref v0, ref v1, ref v2, ref planeNormal);
		}

		//カプセルとカプセルの当たり判定
		public static bool Capsule_Capsule(ref Capsule a, ref Capsule b, out Vector3 aP, out Vector3 bP)
		{
			//2つのカプセルの半径の和の2乗を求める
			float cL = (float)Math.Pow((a.radius + b.radius), 2);

			//2つの線分同士の最短距離を返す
			if (Line_Line(ref a.posA, ref a.posB, ref b.posA, ref b.posB, out aP, out bP))
			{
				// cL is the squared sum of radii. The core segments' closest points decide the
				// test when both lie on their segments. Otherwise the four endpoint pairs are
				// tried, and the first close enough pair is written out. On false, aP and bP keep
				// Line_Line's points.
				Vector3 v = bP - aP;
				//カプセルの太さとカプセルの最短距離の比較
				if (v.LengthSquared() <= cL)
				{
					return true;
				}
			}

			//波線1		⇔実線１
			Vector3 vL = b.posA - a.posA;
			if (vL.LengthSquared() <= cL)
			{
				aP = a.posA;
				bP = b.posA;
				return true;
			}
			//波線1		⇔実線２
			Vector3 vL2 = b.posA - a.posB;
			if (vL2.LengthSquared() <= cL)
			{
				aP = a.posB;
				bP = b.posA;
				return true;
			}

			//波線2		⇔実線１
			Vector3 vL3 = b.posB - a.posA;
			if (vL3.LengthSquared() <= cL)
			{
				aP = a.posA;
				bP = b.posB;
				return true;
			}
			//波線2		⇔実線２
			Vector3 vL4 = b.posB - a.posB;
			if (vL4.LengthSquared() <= cL)
			{
				aP = a.posB;
				bP = b.posB;
				return true;
			}

			//どれも当たらなかったら
			return false;

		}
		//カプセルと線の当たり判定
		public static bool Capsule_Line(ref Capsule a, ref Vector3 b1, ref Vector3 b2, out Vector3 aP, out Vector3 bP)
		{
			//カプセルの半径の2乗を求める
			float cL = (float)Math.Pow(a.radius, 2);

			//2つの線分同士の最短距離を返す
			if (Line_Line(ref a.posA, ref a.posB, ref b1, ref b2, out aP, out bP))
			{
				// Same structure as Capsule_Capsule with a bare segment as the second shape, so
				// only the capsule's radius sets the threshold.
				Vector3 v = bP - aP;

				//カプセルの太さとカプセルの最短距離の比較
				if (v.LengthSquared() <= cL)
				{
					return true;
				}
			}

			//波線1		⇔実線１
			Vector3 vL = b1 - a.posA;
			if (vL.LengthSquared() <= cL)
			{
				aP = a.posA;
				bP = b1;
				return true;
			}
			//波線1		⇔実線２
			Vector3 vL2 = b1 - a.posB;
			if (vL2.LengthSquared() <= cL)
			{
				aP = a.posB;
				bP = b1;
				return true;
			}

			//波線2		⇔実線１
			Vector3 vL3 = b2 - a.posA;
			if (vL3.LengthSquared() <= cL)
			{
				aP = a.posA;
				bP = b2;
				return true;
			}
			//波線2		⇔実線２
			Vector3 vL4 = b2 - a.posB;
			if (vL4.LengthSquared() <= cL)
			{
				aP = a.posB;
				bP = b2;
				return true;
			}

			//どれも当たらなかったら
			return false;

		}

		//カプセルと球の当たり判定
		public static bool Capsule_Sphere(ref Capsule a, ref Sphere b, ref Vector3 aP)
		{
			//カプセルと球の半径の和の2乗を求める
			float bLength = (float)Math.Pow((a.radius + b.radius), 2);

			//線分と点の最短距離を返す
			if (Line_Dot(ref a.posA, ref a.posB, ref b.pos, out aP))
			{
				// The threshold is the squared sum of both radii. The foot from the sphere centre
				// decides the test when it lies on the core segment; otherwise the end caps are
				// tried. aP is ref, so on false it holds the foot from Line_Dot.
				Vector3 v = b.pos - aP;

				//半径の和と最短距離の比較
				if (v.LengthSquared() <= bLength)
				{
					return true;
				}
			}

			//波線1		⇔実線１
			Vector3 vL = b.pos - a.posA;
			if (vL.LengthSquared() <= bLength)
			{
				aP = a.posA;
				return true;
			}
			//波線1		⇔実線２
			Vector3 vL2 = b.pos - a.posB;
			if (vL2.LengthSquared() <= bLength)
			{
				aP = a.posB;
				return true;
			}

			//どれも当たらなかったら
			return false;
		}

		//法線を計算
		public static void PlaneNormal(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, out Vector3 normal)
		{
			// Returns the unit vector (v2−v1)×(v1−v0). Example: v0=(0,0,0), v1=(1,0,0), v2=(0,1,0)
			// give (0,0,−1), so vertices running counter-clockwise seen from +Z produce a normal
			// toward −Z.
			Vector3 va = v1 - v0;
			Vector3 vb = v2 - v1;

			Vector3.Cross(ref vb, ref va, out normal);
			normal.Normalize();
		}


		//球体
		public class Sphere
		{
			/// <summary>
			/// Centre and radius; the constructors and Copy set both fields.
			/// </summary>
			public Vector3 pos;
			public float radius;

			public Sphere()
			{
				pos = Vector3.Zero;
				radius = 0.0f;
			}

			public Sphere(float posX, float posY, float posZ, float fRadius)
			{
				pos = new Vector3(posX, posY, posZ);
				radius = fRadius;
			}

			public Sphere(Vector3 p, float fRadius)
			{
				pos = p;
				radius = fRadius;
			}

			public Sphere(Sphere src)
			{
				pos = src.pos;
				radius = src.radius;
			}

			public void Copy(ref Sphere src)
			{
				pos = src.pos;
				radius = src.radius;
			}
		}


		public class Capsule
		{
			/// <summary>
			/// The segment posA–posB swept by radius, as the capsule tests read it.
			/// </summary>
			public Vector3 posA;
			public Vector3 posB;

			public float radius;

			public Capsule()
			{
				posA = Vector3.Zero;
				posB = Vector3.Zero;

				radius = 0.0f;
			}

			public Capsule(float posAX, float posAY, float posAZ, float posBX, float posBY, float posBZ, float fRadius)
			{
				posA = new Vector3(posAX, posAY, posAZ);
				posB = new Vector3(posBX, posBY, posBZ);

				radius = fRadius;
			}
			public Capsule(Vector3 a, Vector3 b, float fRadius)
			{
				posA = a;
				posB = b;

				radius = fRadius;
			}
			public Capsule(Capsule src)
			{
				posA = src.posA;
				posB = src.posB;

				radius = src.radius;
			}
			public void Copy(ref Capsule src)
			{
				posA = src.posA;
				posB = src.posB;

				radius = src.radius;
			}
		}


		public class AABB
		{
			/// <summary>
			/// pos is the centre and length holds half-extents on X, Y and Z. Corner indices use
			/// bit 2 for +X, bit 1 for +Y and bit 0 for +Z, so corner 5 is +X, −Y, +Z.
			/// </summary>
			public Vector3 pos;
			public float[] length;

			public BoundingSphere boundingSphere;
			public BoundingBox boundingBox;

			public Vector3[] vertex;

			/// <summary>
			/// Scratch array reused by GetTriangleBoundingSphere instead of allocating on each
			/// call.
			/// </summary>
			protected Vector3[] calcVertex;//計算用

			//ご指定のボックス情報
			static private short[] BOXindex =
			{
				2, 3, 1, 1, 0, 2,
				3, 6, 7, 3, 2, 6,
				7, 4, 5, 7, 6, 4,
				4, 0, 1, 1, 5, 4,
				3, 7, 1, 7, 5, 1,
				0, 6, 2, 0, 4, 6,
			};


			//初期化(初期化処理する場合)　新たに代入してる
			//オブジェクトの初期化動作で使う
			public AABB()
			{
				// Everything starts zeroed until the caller sets length and calls Update.
				pos = Vector3.Zero;
				length = new float[3];
				vertex = new Vector3[8];
				calcVertex = new Vector3[3];
			}

			//位置と各軸の長さをコピーします
			public AABB(AABB src)
			{
				// Copies only pos and length into fresh arrays; call UpdateVertex or Update before
				// reading the corners or bounds.
				pos = src.pos;
				length = new float[3];
				length[0] = src.length[0];
				length[1] = src.length[1];
				length[2] = src.length[2];
				vertex = new Vector3[8];
				calcVertex = new Vector3[3];
			}

			public void Copy(ref AABB src)
			{
				// Copies into this box's existing arrays, so both boxes need the standard array
				// sizes; CopyTo throws if a destination is too short.
				pos = src.pos;
				length[0] = src.length[0];
				length[1] = src.length[1];
				length[2] = src.length[2];
				boundingSphere = src.boundingSphere;
				boundingBox = src.boundingBox;
				src.vertex.CopyTo(vertex, 0);
				src.calcVertex.CopyTo(calcVertex, 0);
			}

			//更新
			public void Update()
			{
				// UpdateVertex runs first because UpdateBounding reads the corners it writes.
				UpdateVertex();
				UpdateBounding();
			}

			public virtual void UpdateVertex()
			{
				vertex[0].X = pos.X + -length[0];
				vertex[0].Y = pos.Y + -length[1];
				vertex[0].Z = pos.Z + -length[2];

				vertex[1].X = pos.X + -length[0];
				vertex[1].Y = pos.Y + -length[1];
				vertex[1].Z = pos.Z + length[2];

				vertex[2].X = pos.X + -length[0];
				vertex[2].Y = pos.Y + length[1];
				vertex[2].Z = pos.Z + -length[2];

				vertex[3].X = pos.X + -length[0];
				vertex[3].Y = pos.Y + length[1];
				vertex[3].Z = pos.Z + length[2];

				vertex[4].X = pos.X + length[0];
				vertex[4].Y = pos.Y + -length[1];
				vertex[4].Z = pos.Z + -length[2];

				vertex[5].X = pos.X + length[0];
				vertex[5].Y = pos.Y + -length[1];
				vertex[5].Z = pos.Z + length[2];

				vertex[6].X = pos.X + length[0];
				vertex[6].Y = pos.Y + length[1];
				vertex[6].Z = pos.Z + -length[2];

				vertex[7].X = pos.X + length[0];
				vertex[7].Y = pos.Y + length[1];
				vertex[7].Z = pos.Z + length[2];
			}

			public void UpdateBounding()
			{
				// The sphere is centred on the box midpoint with radius half the diagonal:
				// half-extents (1,2,2) give radius 3. For an OBB this is the world-aligned box
				// around the rotated corners.
				Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

				for (int ii = 0; ii < vertex.Length; ii++)
				{
					vMin.X = Math.Min(vMin.X, vertex[ii].X);
					vMin.Y = Math.Min(vMin.Y, vertex[ii].Y);
					vMin.Z = Math.Min(vMin.Z, vertex[ii].Z);

					vMax.X = Math.Max(vMax.X, vertex[ii].X);
					vMax.Y = Math.Max(vMax.Y, vertex[ii].Y);
					vMax.Z = Math.Max(vMax.Z, vertex[ii].Z);
				}

				Vector3 vHalfLine = (vMax - vMin) / 2;

				boundingSphere.Center = vMin + vHalfLine;
				boundingSphere.Radius = vHalfLine.Length();

				boundingBox.Min = vMin;
				boundingBox.Max = vMax;
			}


			//boxのｉ番目の三角形の頂点を返す
			public void GetTriangle(int i, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2)
			{
				// BOXindex holds 36 corner indices, three per triangle, so i runs from 0 to 11.
				v0 = vertex[BOXindex[i * 3 + 0]];
				v1 = vertex[BOXindex[i * 3 + 1]];
				v2 = vertex[BOXindex[i * 3 + 2]];
			}

			//指定した番号の三角形の包含球を取ってくる。
			public void GetTriangleBoundingSphere(int i, out BoundingSphere result)
			{
				// Uses the same indexing as GetTriangle, so the sphere reflects the corners from
				// the last UpdateVertex.
				calcVertex[0] = vertex[BOXindex[i * 3 + 0]];
				calcVertex[1] = vertex[BOXindex[i * 3 + 1]];
				calcVertex[2] = vertex[BOXindex[i * 3 + 2]];
				result = BoundingSphere.CreateFromPoints(calcVertex);
			}
		}

		//OBB
		public class OBB : AABB
		{
			/// <summary>
			/// rot orients the box; normal holds its unrotated axes and rotnormal the rotated ones.
			/// OBB_Plane and OBB_OBB read rotnormal, so UpdateVertex must run after rot changes.
			/// </summary>
			public Quaternion rot;
			public Vector3[] normal;
			public Vector3[] rotnormal;   //回転している法線

			//初期化(初期化処理する場合)　新たに代入してる
			//オブジェクトの初期化動作で使う
			public OBB()
			{
				// Base axes are +X, +Y and +Z (Right, Up and Backward in this library); rotnormal
				// stays zero until UpdateVertex.
				rot = Quaternion.Identity;
				normal = new Vector3[3];
				normal[0] = Vector3.Right;
				normal[1] = Vector3.Up;
				normal[2] = Vector3.Backward;

				rotnormal = new Vector3[3];
			}

			//位置、各軸の長さ、法線をコピーします
			public OBB(OBB src) : base(src)
			{
				// base(src) copies pos and length; rot, the axes and rotnormal are copied here,
				// and vertex is not.
				rot = src.rot;
				normal = new Vector3[3];
				normal[0] = src.normal[0];
				normal[1] = src.normal[1];
				normal[2] = src.normal[2];
				rotnormal = new Vector3[3];
				src.rotnormal.CopyTo(rotnormal, 0);
			}

			public void Copy(ref OBB src)
			{
				pos = src.pos;
				rot = src.rot;
				src.normal.CopyTo(normal, 0);
				src.length.CopyTo(length, 0);
				boundingSphere = src.boundingSphere;
				boundingBox = src.boundingBox;
				src.vertex.CopyTo(vertex, 0);
				src.calcVertex.CopyTo(calcVertex, 0);
				src.rotnormal.CopyTo(rotnormal, 0);
			}

			public override void UpdateVertex()
			{
				//方向行列
				Vector3.Transform(ref normal[0], ref rot, out rotnormal[0]);
				// Rotating the base axes by rot gives the axes used for the corners and by the
				// collision tests.
				Vector3.Transform(ref normal[1], ref rot, out rotnormal[1]);
				Vector3.Transform(ref normal[2], ref rot, out rotnormal[2]);

				// Same corner numbering as AABB, but each step runs along a rotated axis.
				vertex[0] = pos + rotnormal[0] * -length[0] + rotnormal[1] * -length[1] + rotnormal[2] * -length[2];
				vertex[1] = pos + rotnormal[0] * -length[0] + rotnormal[1] * -length[1] + rotnormal[2] * length[2];
				vertex[2] = pos + rotnormal[0] * -length[0] + rotnormal[1] * length[1] + rotnormal[2] * -length[2];
				vertex[3] = pos + rotnormal[0] * -length[0] + rotnormal[1] * length[1] + rotnormal[2] * length[2];
				vertex[4] = pos + rotnormal[0] * length[0] + rotnormal[1] * -length[1] + rotnormal[2] * -length[2];
				vertex[5] = pos + rotnormal[0] * length[0] + rotnormal[1] * -length[1] + rotnormal[2] * length[2];
				vertex[6] = pos + rotnormal[0] * length[0] + rotnormal[1] * length[1] + rotnormal[2] * -length[2];
				vertex[7] = pos + rotnormal[0] * length[0] + rotnormal[1] * length[1] + rotnormal[2] * length[2];
			}
		}


		//OBB EX
		public class OBB_EX : OBB
		{
			/// <summary>
			/// The offsets raise the world Y of the top corners on the −X side (2, 3) and the +X
			/// side (6, 7). Only vertex changes, so OBB_Plane and OBB_OBB, which read length and
			/// rotnormal, ignore them.
			/// </summary>
			public float xLeftTopOffset;
			public float xRightTopOffset;

			public OBB_EX()
			{
				xLeftTopOffset = 0.0f;
				xRightTopOffset = 0.0f;
			}

			public OBB_EX(OBB_EX src) : base(src) 
			{
				xLeftTopOffset = 0.0f;
				xRightTopOffset = 0.0f;
			}

			public void Copy(ref OBB_EX src)
			{
				pos = src.pos;
				rot = src.rot;
				src.normal.CopyTo(normal, 0);
				src.length.CopyTo(length, 0);
				boundingSphere = src.boundingSphere;
				boundingBox = src.boundingBox;
				src.vertex.CopyTo(vertex, 0);
				src.calcVertex.CopyTo(calcVertex, 0);
				src.rotnormal.CopyTo(rotnormal, 0);

				xLeftTopOffset = src.xLeftTopOffset;
				xRightTopOffset = src.xRightTopOffset;
			}


			public override void UpdateVertex()
			{
				Vector3.Transform(ref normal[0], ref rot, out rotnormal[0]);
				Vector3.Transform(ref normal[1], ref rot, out rotnormal[1]);
				Vector3.Transform(ref normal[2], ref rot, out rotnormal[2]);

				vertex[0] = pos + rotnormal[0] * -length[0] + rotnormal[1] * -length[1] + rotnormal[2] * -length[2];
				vertex[1] = pos + rotnormal[0] * -length[0] + rotnormal[1] * -length[1] + rotnormal[2] * length[2];
				// Offsets are added in world Y after rotation, not along the box's own up axis.
				vertex[2] = pos + rotnormal[0] * -length[0] + rotnormal[1] * length[1] + rotnormal[2] * -length[2]; vertex[2].Y += xLeftTopOffset;
				vertex[3] = pos + rotnormal[0] * -length[0] + rotnormal[1] * length[1] + rotnormal[2] * length[2]; vertex[3].Y += xLeftTopOffset;
				vertex[4] = pos + rotnormal[0] * length[0] + rotnormal[1] * -length[1] + rotnormal[2] * -length[2];
				vertex[5] = pos + rotnormal[0] * length[0] + rotnormal[1] * -length[1] + rotnormal[2] * length[2];
				vertex[6] = pos + rotnormal[0] * length[0] + rotnormal[1] * length[1] + rotnormal[2] * -length[2]; vertex[6].Y += xRightTopOffset;
				vertex[7] = pos + rotnormal[0] * length[0] + rotnormal[1] * length[1] + rotnormal[2] * length[2]; vertex[7].Y += xRightTopOffset;
			}
		}
	}
}
