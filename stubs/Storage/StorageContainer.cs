// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageContainer: a folder of save files.
// GetFileNames gives bare file names, not paths.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	public sealed class StorageContainer : IDisposable
	{
		readonly string folder;

		internal StorageContainer(string folder)
		{
			this.folder = folder;
		}

		public bool IsDisposed { get; private set; }

		public bool FileExists(string file) { return File.Exists(Path.Combine(folder, file)); }

		public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(folder, file), mode); }

		public Stream CreateFile(string file) { return File.Create(Path.Combine(folder, file)); }

		public void DeleteFile(string file) { File.Delete(Path.Combine(folder, file)); }

		public string[] GetFileNames(string searchPattern)
		{
			string[] names = Directory.GetFiles(folder, searchPattern);
			for (int i = 0; i < names.Length; i++)
				names[i] = Path.GetFileName(names[i]);
			return names;
		}

		/// <summary>
		/// Dispose only sets the flag here, and the file methods still work afterwards, whereas
		/// XNA's throw ObjectDisposedException.
		/// </summary>
		public void Dispose() { IsDisposed = true; }
	}
}
