/*
 * Defines the per-instance vertex structs that the instance holders upload, each implementing
 * IVertexType. Each struct's static constructor builds one shared VertexDeclaration, with the
 * stride taken from Marshal.SizeOf and the fields packed into Vector4 elements. These elements are
 * exposed to the shader as TEXCOORD1 upward. Field order is load-bearing, because the element
 * offsets assume the fields sit in declaration order, four floats per element.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
	// 大きさ、軸回転
	public struct ObjectInstanceVertexAxis : IVertexType
	{
		public Vector3 Position;

		public float Scale;

		public Vector3 RotateAxis;

		public float Rotation;

		/// <summary>
		/// Built once by the static constructor and shared by every value of the struct; the
		/// instance property below simply returns it, as IVertexType requires.
		/// </summary>
		public static readonly VertexDeclaration VertexDecl;

		public VertexDeclaration VertexDeclaration
		{
			get { return VertexDecl; }
		}

		static ObjectInstanceVertexAxis ()
		{
			// Two Vector3s and two floats make eight floats, so the stride is 32 bytes.
			int size = Marshal.SizeOf (typeof(ObjectInstanceVertexAxis));
			// Position with Scale fills the Vector4 at offset 0 as TEXCOORD1, and RotateAxis with
			// Rotation fills offset 16 as TEXCOORD2; inserting or reordering fields would shift
			// data away from these offsets.
			VertexElement[] elements = new VertexElement[] {
				new VertexElement (0 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
				new VertexElement (4 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2)
			};

			VertexDecl = new VertexDeclaration (size, elements);
		}

	} // struct ObjectInstanceVertexAxis

	// 大きさ、軸回転、1フレーム前の大きさ、1フレーム前の軸回転
	public struct ObjectInstanceVertexAxisInBefore : IVertexType
	{
		public Vector3 Position;

		public float Scale;

		public Vector3 RotateAxis;

		public float Rotation;

		public Vector3 BeforePosition;

		public float BeforeScale;

		public Vector3 BeforeRotateAxis;

		public float BeforeRotation;

		public static readonly VertexDeclaration VertexDecl;

		public VertexDeclaration VertexDeclaration
		{
			get { return VertexDecl; }
		}
		
		static ObjectInstanceVertexAxisInBefore ()
		{
			// Sixteen floats give a 64-byte stride, with four Vector4 elements at offsets 0, 16,
			// 32 and 48 as TEXCOORD1 to TEXCOORD4; the Before* group lands in the third and
			// fourth.
			int size = Marshal.SizeOf (typeof(ObjectInstanceVertexAxisInBefore));
			VertexElement[] elements = new VertexElement[] {
				new VertexElement (0 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
				new VertexElement (4 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),
				new VertexElement (8 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 3),
				new VertexElement (12 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 4)
			};
			
			VertexDecl = new VertexDeclaration (size, elements);
		}
	} // struct ObjectInstanceVertexAxisInBefore

	// 大きさ、クォータニオン
	public struct ObjectInstanceVertexQuaternion : IVertexType
	{
		public Vector3 Position;

		public float Scale;
		
		/// <summary>
		/// The quaternion's four components occupy the whole second Vector4 (offset 16, TEXCOORD2),
		/// keeping the stride at 32 bytes.
		/// </summary>
		public Quaternion Rotate;
		
		public static readonly VertexDeclaration VertexDecl;
		
		public VertexDeclaration VertexDeclaration
		{
			get { return VertexDecl; }
		}
		
		static ObjectInstanceVertexQuaternion ()
		{
			int size = Marshal.SizeOf (typeof(ObjectInstanceVertexQuaternion));
			VertexElement[] elements = new VertexElement[] {
				new VertexElement (0 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
				new VertexElement (4 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2)
			};
			
			VertexDecl = new VertexDeclaration (size, elements);
		}
	} // struct ObjectInstanceVertexQuaternion

	// 大きさ、クォータニオン、1フレーム前の大きさ、1フレーム前のクォータニオン
	public struct ObjectInstanceVertexQuaternionInBefore : IVertexType
	{
		public Vector3 Position;
		
		public float Scale;
		
		public Quaternion Rotate;

		public Vector3 BeforePosition;

		public float BeforeScale;
		
		/// <summary>
		/// BeforeRotate sits at offset 48 and is read as TEXCOORD4, after BeforePosition and
		/// BeforeScale in TEXCOORD3.
		/// </summary>
		public Quaternion BeforeRotate;
		
		public static readonly VertexDeclaration VertexDecl;
		
		public VertexDeclaration VertexDeclaration
		{
			get { return VertexDecl; }
		}
		
		static ObjectInstanceVertexQuaternionInBefore ()
		{
			int size = Marshal.SizeOf (typeof(ObjectInstanceVertexQuaternionInBefore));
			VertexElement[] elements = new VertexElement[] {
				new VertexElement (0 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
				new VertexElement (4 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),
				new VertexElement (8 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 3),
				new VertexElement (12 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 4)
			};
			
			VertexDecl = new VertexDeclaration (size, elements);
		}
	} // struct ObjectInstanceVertexQuaternionInBefore

	// 簡素な頂点
	public struct ObjectInstanceVertexSimple : IVertexType
	{
		public Vector3 Position;

		/// <summary>
		/// Param rides in the w component of the single TEXCOORD1 element.
		/// </summary>
		public float Param;
		
		public static readonly VertexDeclaration VertexDecl;
		
		public VertexDeclaration VertexDeclaration
		{
			get { return VertexDecl; }
		}
		
		static ObjectInstanceVertexSimple ()
		{
			// One Vector3 plus one float gives a 16-byte stride and exactly one element.
			int size = Marshal.SizeOf (typeof(ObjectInstanceVertexSimple));
			VertexElement[] elements = new VertexElement[] {
				new VertexElement (0 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1)
			};
			
			VertexDecl = new VertexDeclaration (size, elements);
		}
	} // struct ObjectInstanceVertexSimple

	// 頂点シェーダで計算するポイントライト
	public struct ObjectInstanceVertex_DS_PointLight : IVertexType
	{
		public Vector3 Position;
		
		/// <summary>
		/// Radius becomes the w of TEXCOORD1, beside Position in xyz.
		/// </summary>
		public float Radius;
		
		public Vector3 Color;
		
		/// <summary>
		/// Color fills xyz and Intensity fills w of TEXCOORD2 at offset 16.
		/// </summary>
		public float Intensity;

		public static readonly VertexDeclaration VertexDecl;
		
		public VertexDeclaration VertexDeclaration
		{
			get { return VertexDecl; }
		}
		
		static ObjectInstanceVertex_DS_PointLight ()
		{
			// Eight floats in total give a 32-byte stride, the same packing as the axis layout.
			int size = Marshal.SizeOf (typeof(ObjectInstanceVertex_DS_PointLight));
			VertexElement[] elements = new VertexElement[] {
				new VertexElement (0 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
				new VertexElement (4 * sizeof(float), VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2)
			};
			
			VertexDecl = new VertexDeclaration (size, elements);
		}
	} // struct ObjectInstanceVertex_DS_PointLight
} // namespace
