using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
	/// <summary>
	/// A ring of vertices over one dynamic vertex buffer, so several uploads per frame need no
	/// waiting on the GPU: each SetData appends after the last one, and when the rest of the buffer
	/// is too short it discards the buffer and starts again at 0.
	/// </summary>
	public class WritableVertexBuffer<T> where T : struct, IVertexType
	{
		DynamicVertexBuffer vertexBuffer;
		int position;

		public VertexBuffer VertexBuffer
		{
			get { return this.vertexBuffer; }
		}

		public WritableVertexBuffer (GraphicsDevice device, int capacity)
		{
			this.vertexBuffer = new DynamicVertexBuffer (device, new T ().VertexDeclaration, capacity, BufferUsage.WriteOnly);
		}

		/// <summary>
		/// Writes data[start .. start + count) and returns the vertex offset it was written at, to
		/// be used as the offset of the VertexBufferBinding.
		/// </summary>
		public int SetData (T[] data, int start, int count)
		{
			SetDataOptions options = SetDataOptions.NoOverwrite;
			if (this.position + count > this.vertexBuffer.VertexCount) {
				this.position = 0;
				options = SetDataOptions.Discard;
			}
			int stride = this.vertexBuffer.VertexDeclaration.VertexStride;
			int offset = this.position;
			this.vertexBuffer.SetData (offset * stride, data, start, count, stride, options);
			this.position += count;
			return offset;
		}
	}
}
