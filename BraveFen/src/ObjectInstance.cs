/*
 * Holds per-instance data for instanced drawing in several layouts, one class per vertex struct.
 * Each class keeps a CPU array sized by MaxObjectCount, a WritableVertexBuffer on the game's
 * graphics device, and a two-slot binding array. Callers fill the first ObjectCount entries of
 * objectInstances, and SetData then copies only that prefix into the buffer. The two InBefore
 * classes pair the current data with a previous-frame copy, and only the axis variant copies it
 * itself, through UpdateBefore.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
	// 大きさと軸回転の配列
	public class ObjectInstanceAxis
	{
		/// <summary>
		/// CPU-side staging array with MaxObjectCount entries; only indices below ObjectCount are
		/// ever uploaded or copied.
		/// </summary>
		public ObjectInstanceVertexAxis[] objectInstances;
	
		public WritableVertexBuffer<ObjectInstanceVertexAxis> instanceVB;

		public VertexBufferBinding[] vbBindings;

		/// <summary>
		/// ObjectCount is not checked against MaxObjectCount here, so callers must keep it between
		/// 0 and MaxObjectCount.
		/// </summary>
		public int ObjectCount { get; set; }

		public int MaxObjectCount { get; private set; }

		public ObjectInstanceAxis (int num)
		{
			this.MaxObjectCount = num;
			this.objectInstances = new ObjectInstanceVertexAxis[this.MaxObjectCount];
			// The GPU buffer is created with three slots per object, e.g. num = 100 gives 300,
			// although SetData writes at most ObjectCount items.
			this.instanceVB = new WritableVertexBuffer<ObjectInstanceVertexAxis> (BraveFen.game.GraphicsDevice, this.MaxObjectCount * 3);
			// Created with two default bindings; nothing in this class fills them.
			this.vbBindings = new VertexBufferBinding[2];
		}

		public int SetData ()
		{
			// Writes objectInstances[0 .. ObjectCount-1] starting at array index 0, so ObjectCount
			// = 0 passes a zero count, and the result is whatever WritableVertexBuffer.SetData
			// returns.
			return this.instanceVB.SetData (this.objectInstances, 0, this.ObjectCount);
		}

	} // class ObjectInstanceAxis

	// 大きさと軸回転と1フレーム前の大きさと軸回転
	public class ObjectInstanceAxisInBefore
	{
		public ObjectInstanceVertexAxisInBefore[] objectInstances;

		/// <summary>
		/// Plain axis records holding the previous values; SetData never uploads this array.
		/// </summary>
		public ObjectInstanceVertexAxis[] objectInstancesBefore;

		public WritableVertexBuffer<ObjectInstanceVertexAxisInBefore> instanceVB;

		public VertexBufferBinding[] vbBindings;
		
		public int ObjectCount { get; set; }
		
		public int MaxObjectCount { get; private set; }
		
		public ObjectInstanceAxisInBefore (int num)
		{
			this.MaxObjectCount = num;
			this.objectInstances = new ObjectInstanceVertexAxisInBefore[this.MaxObjectCount];
			this.objectInstancesBefore = new ObjectInstanceVertexAxis[this.MaxObjectCount];
			this.instanceVB = new WritableVertexBuffer<ObjectInstanceVertexAxisInBefore> (BraveFen.game.GraphicsDevice, this.MaxObjectCount * 3);
			this.vbBindings = new VertexBufferBinding[2];
		}
		
		public int SetData ()
		{
			return this.instanceVB.SetData (this.objectInstances, 0, this.ObjectCount);
		}

		/// <summary>
		/// Snapshots the four current fields of each live instance into objectInstancesBefore, so a
		/// later read there sees the values as of the last call; the Before* fields of
		/// objectInstances are neither read nor written.
		/// </summary>
		public void UpdateBefore ()
		{
			// If ObjectCount exceeds MaxObjectCount, the array indexing in this loop throws
			// IndexOutOfRangeException.
			for(int i = 0; i < this.ObjectCount; i++)
			{
				// Indexing a struct array yields the element itself, so these field assignments
				// change the stored entries in place.
				this.objectInstancesBefore[i].Position = this.objectInstances[i].Position;
				this.objectInstancesBefore[i].Scale = this.objectInstances[i].Scale;
				this.objectInstancesBefore[i].RotateAxis = this.objectInstances[i].RotateAxis;
				this.objectInstancesBefore[i].Rotation = this.objectInstances[i].Rotation;
			}
		}
	} // class ObjectInstanceAxisInBefore

	// 大きさとクォータニオンの配列
	public class ObjectInstanceQuaternion
	{
		public ObjectInstanceVertexQuaternion[] objectInstances;
		
		public WritableVertexBuffer<ObjectInstanceVertexQuaternion> instanceVB;
		
		public VertexBufferBinding[] vbBindings;
		
		public int ObjectCount { get; set; }
		
		public int MaxObjectCount { get; private set; }
		
		public ObjectInstanceQuaternion (int num)
		{
			this.MaxObjectCount = num;
			this.objectInstances = new ObjectInstanceVertexQuaternion[this.MaxObjectCount];
			this.instanceVB = new WritableVertexBuffer<ObjectInstanceVertexQuaternion> (BraveFen.game.GraphicsDevice, this.MaxObjectCount * 3);
			this.vbBindings = new VertexBufferBinding[2];
		}
		
		public int SetData ()
		{
			return this.instanceVB.SetData (this.objectInstances, 0, this.ObjectCount);
		}
		
	} // class ObjectInstanceQuaternion

	// 大きさとクォータニオンと1フレーム前の大きさとクォータニオン
	public class ObjectInstanceQuaternionInBefore
	{
		public ObjectInstanceVertexQuaternionInBefore[] objectInstances;

		public WritableVertexBuffer<ObjectInstanceVertexQuaternionInBefore> instanceVB;

		public VertexBufferBinding[] vbBindings;
		
		public int ObjectCount { get; set; }
		
		public int MaxObjectCount { get; private set; }
		
		public ObjectInstanceQuaternionInBefore (int num)
		{
			this.MaxObjectCount = num;
			this.objectInstances = new ObjectInstanceVertexQuaternionInBefore[this.MaxObjectCount];
			this.instanceVB = new WritableVertexBuffer<ObjectInstanceVertexQuaternionInBefore> (BraveFen.game.GraphicsDevice, this.MaxObjectCount * 3);
			this.vbBindings = new VertexBufferBinding[2];
		}
		
		public int SetData ()
		{
			return this.instanceVB.SetData (this.objectInstances, 0, this.ObjectCount);
		}
		
	} // class ObjectInstanceQuaternionInBefore

	// 簡素
	public class ObjectInstanceSimple
	{
		public ObjectInstanceVertexSimple[] objectInstances;
		
		public WritableVertexBuffer<ObjectInstanceVertexSimple> instanceVB;
		
		public VertexBufferBinding[] vbBindings;
		
		public int ObjectCount { get; set; }
		
		public int MaxObjectCount { get; private set; }
		
		public ObjectInstanceSimple (int num)
		{
			this.MaxObjectCount = num;
			this.objectInstances = new ObjectInstanceVertexSimple[this.MaxObjectCount];
			this.instanceVB = new WritableVertexBuffer<ObjectInstanceVertexSimple> (BraveFen.game.GraphicsDevice, this.MaxObjectCount * 3);
			this.vbBindings = new VertexBufferBinding[2];
		}
		
		public int SetData ()
		{
			return this.instanceVB.SetData (this.objectInstances, 0, this.ObjectCount);
		}
		
	} // class ObjectInstanceSimple
	
	// 頂点シェーダで演算するポイントライト用
	public class ObjectInstance_DS_PointLight
	{
		public ObjectInstanceVertex_DS_PointLight[] objectInstances;

		public WritableVertexBuffer<ObjectInstanceVertex_DS_PointLight> instanceVB;

		public VertexBufferBinding[] vbBindings;
		
		public int ObjectCount { get; set; }
		
		public int MaxObjectCount { get; private set; }
		
		public ObjectInstance_DS_PointLight (int num)
		{
			this.MaxObjectCount = num;
			this.objectInstances = new ObjectInstanceVertex_DS_PointLight[this.MaxObjectCount];
			// Point lights get four buffer slots per object instead of three, e.g. num = 50 gives
			// 200.
			this.instanceVB = new WritableVertexBuffer<ObjectInstanceVertex_DS_PointLight> (BraveFen.game.GraphicsDevice, this.MaxObjectCount * 4);
			this.vbBindings = new VertexBufferBinding[2];
		}
		
		public int SetData ()
		{
			return this.instanceVB.SetData (this.objectInstances, 0, this.ObjectCount);
		}
		
	} // class ObjectInstance_DS_PointLight
	
} // namespace
