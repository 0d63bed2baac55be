// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarDescription: the bytes that
// describe one avatar. Every description is Size bytes long, as the game sends them over the
// network and reads them back by length. A gamer's avatar is made from the gamertag, so one
// gamer always has the same avatar.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class AvatarDescription
	{
		const int Size = 64;

		public AvatarDescription(byte[] data)
		{
			Description = data;
		}

		public byte[] Description { get; private set; }

		/// <summary>Height in metres, 1.3 to 1.5, read from the first byte.</summary>
		public float Height { get { return 1.3f + Description[0] / 255f * 0.2f; } }

		public static AvatarDescription CreateRandom()
		{
			return Create(Random.Shared);
		}

		public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
		{
			int seed = 0;
			foreach (char c in gamer.Gamertag)
				seed = seed * 31 + c;
			TaskCompletionSource<AvatarDescription> source = new TaskCompletionSource<AvatarDescription>(state);
			source.SetResult(Create(new Random(seed)));
			if (callback != null)
				callback(source.Task);
			return source.Task;
		}

		public static AvatarDescription EndGetFromGamer(IAsyncResult result)
		{
			return ((Task<AvatarDescription>)result).Result;
		}

		static AvatarDescription Create(Random random)
		{
			byte[] data = new byte[Size];
			random.NextBytes(data);
			return new AvatarDescription(data);
		}
	}
}
