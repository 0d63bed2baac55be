// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Media.Video and VideoPlayer, which MonoGame
// DesktopGL cannot play: a blank placeholder video whose frame is a black texture and whose play
// time runs on the clock, looping or stopping at its end.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace VideoStandIn
{
	public class Video
	{
		/// <summary>The placeholder's length.</summary>
		internal TimeSpan Duration { get; } = TimeSpan.FromSeconds(30);

		internal readonly Texture2D frame;

		/// <summary>The blank video standing in for the named video asset.</summary>
		public Video(GraphicsDevice graphicsDevice, string assetName)
		{
			frame = new Texture2D(graphicsDevice, 16, 9) { Name = assetName };
			Color[] black = new Color[16 * 9];
			Array.Fill(black, Color.Black);
			frame.SetData(black);
		}
	}

	public class VideoPlayer : IDisposable
	{
		Video video;
		readonly Stopwatch clock = new Stopwatch();

		public bool IsLooped { get; set; }

		/// <summary>Playing from Play until Stop, or until the video's end when it does not loop.</summary>
		public MediaState State
		{
			get
			{
				if (video == null || !IsLooped && clock.Elapsed >= video.Duration)
					return MediaState.Stopped;
				return MediaState.Playing;
			}
		}

		public void Play(Video video)
		{
			this.video = video;
			clock.Restart();
		}

		/// <summary>The current frame: the video's blank frame.</summary>
		public Texture2D GetTexture()
		{
			return video.frame;
		}

		public void Stop()
		{
			video = null;
			clock.Reset();
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
