// Stand-in for the IAsyncResult that XNA 4.0's GamerServices hands out from its Begin* calls
// (profile requests, the Guide's keyboard). Callers poll IsCompleted and then call End*.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
	internal sealed class AsyncResult : IAsyncResult
	{
		readonly AsyncCallback callback;
		readonly ManualResetEvent done = new ManualResetEvent(false);

		internal AsyncResult(AsyncCallback callback, object asyncState)
		{
			this.callback = callback;
			AsyncState = asyncState;
		}

		/// <summary>What End* gives back.</summary>
		internal object Result { get; private set; }

		public object AsyncState { get; private set; }

		public WaitHandle AsyncWaitHandle { get { return done; } }

		public bool CompletedSynchronously { get; private set; }

		public bool IsCompleted { get; private set; }

		internal void Complete(object result, bool synchronously)
		{
			Result = result;
			CompletedSynchronously = synchronously;
			IsCompleted = true;
			done.Set();
			if (callback != null)
				callback(this);
		}
	}
}
