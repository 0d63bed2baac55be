// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageDevice: the storage device is a
// folder on this machine, and each container is a subfolder of it named by its display name.
// A test points the device at a folder of its own by setting StorageDevice.RootFolder before
// BeginShowSelector; by default it is <LocalApplicationData>/BraveFen/Storage.
// The Begin* calls complete at once; callers poll IAsyncResult.IsCompleted.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
	public sealed class StorageDevice
	{
		public static string RootFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BraveFen", "Storage");

		readonly string root;

		StorageDevice(string root)
		{
			this.root = root;
		}

		public bool IsConnected { get { return Directory.Exists(root); } }

		public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			Directory.CreateDirectory(RootFolder);
			return CompletedResult.Done(new StorageDevice(RootFolder), callback, state);
		}

		public static StorageDevice EndShowSelector(IAsyncResult result)
		{
			return (StorageDevice)((CompletedResult)result).Result;
		}

		public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
		{
			string folder = Path.Combine(root, displayName);
			Directory.CreateDirectory(folder);
			return CompletedResult.Done(new StorageContainer(folder), callback, state);
		}

		public StorageContainer EndOpenContainer(IAsyncResult result)
		{
			return (StorageContainer)((CompletedResult)result).Result;
		}
	}

	// An IAsyncResult that is complete when made and carries the call's result.
	sealed class CompletedResult : IAsyncResult
	{
		public object Result;
		public object AsyncState { get; private set; }
		public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }

		public static IAsyncResult Done(object result, AsyncCallback callback, object state)
		{
			CompletedResult done = new CompletedResult { Result = result, AsyncState = state };
			if (callback != null)
				callback(done);
			return done;
		}
	}
}
