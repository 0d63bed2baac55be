// MonoGame ties graphics work to the first thread that touches it, so every test that makes a
// Game or a GraphicsDevice does it through GameThread: one thread, one test after another.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
	static class GameThread
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		// Every game made stays referenced: a game finalized while a later one runs crashes GL.
		public static readonly List<Game> Games = new List<Game>();

		static GameThread()
		{
			new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The program runs one game a process; the game and MonoGame keep their state in statics, and
		/// MonoGame deletes an ended game's GL objects in whatever context is current, a later game's.
		/// So a test that plays runs again in a test process of its own: true here, in the process
		/// that started it, once that run passed; false in the test's own process.
		/// </summary>
		public static bool InItsOwnProcess(object test, [CallerMemberName] string method = null)
		{
			const string Variable = "TESTS_OWN_PROCESS";
			if (Environment.GetEnvironmentVariable(Variable) != null)
				return false;
			string name = test.GetType().FullName + "." + method;
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (string argument in new[] { "test", test.GetType().Assembly.Location, "--filter", "FullyQualifiedName=" + name })
				start.ArgumentList.Add(argument);
			start.Environment[Variable] = name;
			using (Process process = Process.Start(start))
			{
				var errors = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0 && output.Contains("Passed:     1"), output + errors.Result);
			}
			return true;
		}

		// Runs action on the game thread and waits; an exception from it is thrown here.
		public static void Invoke(Action action)
		{
			ExceptionDispatchInfo error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				queue.Add(() =>
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						error = ExceptionDispatchInfo.Capture(e);
					}
					done.Set();
				});
				done.Wait();
			}
			error?.Throw();
		}

		// Runs a Game with a graphics device, calling frame(game, n) from its Update (n = 0, 1, ...)
		// until it returns false. The game is not disposed: a game made after a disposed one that
		// had run crashes MonoGame.
		public static void Run(Func<Game, int, bool> frame)
		{
			Invoke(() =>
			{
				FrameGame game = new FrameGame(frame);
				Games.Add(game);
				game.Run();
			});
		}

		class FrameGame : Game
		{
			readonly Func<Game, int, bool> frame;
			int count;

			public FrameGame(Func<Game, int, bool> frame)
			{
				new GraphicsDeviceManager(this);
				// One Update a Tick, as SDL's input is pumped once a Tick.
				IsFixedTimeStep = false;
				this.frame = frame;
			}

			protected override void Update(GameTime gameTime)
			{
				if (!frame(this, count++)) Exit();
			}
		}
	}
}
