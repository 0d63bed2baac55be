// The harness through which tests drive the real game. GameRun.Play starts GameStateManagementGame
// as Program.Main does (Program.game set, then Run) on GameThread, so MonoGame's own loop runs it:
// SDL events pumped, then Tick (Update, Draw), Exit ending Run. A component added last parks the
// game at the end of every Update while the test works between frames.
// Input comes from two SDL virtual game controllers (pads One and Two), which MonoGame reads as
// Xbox pads, so AsPad's press/trig/repeat, the title's GamePad reads and the Guide stand-in see
// real pads.
// The game keeps its state in statics: one game at a time (xunit collection "Game"). As in
// GameThread, the game itself is not disposed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using BraveFen;
using DorvaBex.Main.Localization;
using Main;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Tests.Main
{
	[CollectionDefinition("Game")]
	public class GameCollection { }

	sealed class GameRun
	{
		static readonly TimeSpan FrameTimeout = TimeSpan.FromSeconds(60);
		// SDL_GameControllerButton numbers of the pad's buttons.
		static readonly Dictionary<Buttons, int> SdlButton = new Dictionary<Buttons, int>
		{
			{ Buttons.A, 0 }, { Buttons.B, 1 }, { Buttons.X, 2 }, { Buttons.Y, 3 }, { Buttons.Back, 4 },
			{ Buttons.BigButton, 5 }, { Buttons.Start, 6 }, { Buttons.LeftStick, 7 }, { Buttons.RightStick, 8 },
			{ Buttons.LeftShoulder, 9 }, { Buttons.RightShoulder, 10 },
			{ Buttons.DPadUp, 11 }, { Buttons.DPadDown, 12 }, { Buttons.DPadLeft, 13 }, { Buttons.DPadRight, 14 },
		};
		readonly IntPtr[] pads = new IntPtr[2];

		public GameStateManagementGame Game { get; private set; }
		public string StorageFolder { get; private set; }
		readonly SemaphoreSlim go = new SemaphoreSlim(0), parked = new SemaphoreSlim(0);
		Action work;
		volatile bool free;
		int raceDrawEvery, raceFrame;
		Exception failure;

		/// <summary>True once Run has returned (or thrown).</summary>
		public bool Ended { get; private set; }

		/// <summary>
		/// Runs the game on GameThread, with its storage device in storageFolder, while script
		/// drives it from this thread; returns when Run has returned. A game the script leaves
		/// running is told to Exit.
		/// </summary>
		public static void Play(string storageFolder, Action<GameRun> script)
		{
			StorageDevice.RootFolder = storageFolder;
			ForgetEarlierGames();
			GameRun run = new GameRun { StorageFolder = storageFolder };
			Thread runner = new Thread(() =>
			{
				try
				{
					GameThread.Invoke(() =>
					{
						run.Game = new GameStateManagementGame();
						GameThread.Games.Add(run.Game);
						typeof(GameStateManagementGame).Assembly.GetType("Main.Program").GetField("game").SetValue(null, run.Game);
						// SDL is up once a game exists. The pads are plugged in for this run and pulled
						// out after it; MonoGame sees both at its next event pump.
						int first = SDL_JoystickAttachVirtual(1, 6, 15, 0);
						SDL_JoystickAttachVirtual(1, 6, 15, 0);
						for (int i = 0; i < run.pads.Length; i++)
							run.pads[i] = SDL_JoystickOpen(first + i);
						try
						{
							run.Game.Components.Add(new Driver(run));
							run.Game.Run();
							// Program.Main then disposes the game. Its components are disposed here
							// (the screens unload), not MonoGame's window, device and audio.
							foreach (IDisposable component in run.Game.Components.OfType<IDisposable>().ToArray())
								component.Dispose();
						}
						finally
						{
							for (int i = run.pads.Length - 1; i >= 0; i--)
							{
								SDL_JoystickClose(run.pads[i]);
								SDL_JoystickDetachVirtual(first + i);
							}
						}
					});
				}
				catch (Exception e)
				{
					run.failure = e;
				}
				run.Ended = true;
				run.parked.Release();
			});
			runner.Start();
			try
			{
				run.Wait();
				script(run);
			}
			finally
			{
				if (!run.Ended)
				{
					run.Game.Exit();
					run.free = true;
					run.go.Release();
				}
				runner.Join();
			}
			if (run.failure != null)
				ExceptionDispatchInfo.Capture(run.failure).Throw();
		}

		/// <summary>Every start is a new program: the stand-ins' static events drop earlier games' handlers.</summary>
		static void ForgetEarlierGames()
		{
			foreach (Type type in new[] { typeof(NetworkSession), typeof(SignedInGamer) })
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (typeof(Delegate).IsAssignableFrom(field.FieldType))
						field.SetValue(null, null);
					else if (field.GetValue(null) is IList list && typeof(Delegate).IsAssignableFrom(field.FieldType.GetGenericArguments().FirstOrDefault()))
						list.Clear();
		}

		/// <summary>
		/// From now on draws only every nth frame while GameMain is up: a race frame takes most of a
		/// second to draw on the software renderer.
		/// </summary>
		public void DrawRaceEvery(int n)
		{
			raceDrawEvery = n;
		}

		/// <summary>Steps until done, failing after maxFrames with what and the screens up.</summary>
		public void StepUntil(Func<bool> done, int maxFrames = 1200, string what = "not done")
		{
			for (int i = 0; i < maxFrames && !done(); i++)
				Frames(1);
			Assert.True(done(), what + " after " + maxFrames + " frames; screens: " + string.Join(", ", Screens.Select(s => s.GetType().Name)));
		}

		/// <summary>Runs n more Updates (with their Draws), fewer if the game ends.</summary>
		public void Frames(int n)
		{
			for (int i = 0; i < n && !Ended; i++)
			{
				go.Release();
				Wait();
			}
		}

		/// <summary>Runs an action on the game thread inside the current Update, as the game's own events run.</summary>
		public void OnGameThread(Action action)
		{
			work = action;
			go.Release();
			Wait();
		}

		void Wait()
		{
			if (!parked.Wait(FrameTimeout))
				throw new TimeoutException("the game did not finish a frame in " + FrameTimeout);
			if (failure != null)
				throw new Exception("the game failed", failure);
		}

		/// <summary>Presses a button on a pad (0 = One) and lets it go, each held until the game has read it.</summary>
		public void Press(Buttons button, int pad = 0)
		{
			SetButton(button, pad, true);
			SetButton(button, pad, false);
		}

		void SetButton(Buttons button, int pad, bool down)
		{
			SDL_JoystickSetVirtualButton(pads[pad], SdlButton[button], (byte)(down ? 1 : 0));
			// MonoGame reads the pad at its next event pump, before the next Tick's Updates.
			int i = 0;
			do
				Frames(1);
			while (++i < 100 && GamePad.GetState((PlayerIndex)pad).IsButtonDown(button) != down);
		}

		public GameScreen[] Screens { get { return Game.screenManager.GetScreens(); } }

		/// <summary>Steps until a screen of that class is on the stack taking input (Active, not leaving).</summary>
		public void WaitFor(string screenType, int maxFrames = 1200)
		{
			Func<bool> up = () => Screens.Any(s => s.GetType().Name == screenType && s.ScreenState == ScreenState.Active && !s.IsExiting);
			for (int i = 0; i < maxFrames && !up(); i++)
				Frames(1);
			Assert.True(up(), "no " + screenType + " after " + maxFrames + " frames; screens: " + string.Join(", ", Screens.Select(s => s.GetType().Name + " " + s.ScreenState)));
		}

		/// <summary>Steps until the top screen is a message box with this text, taking input.</summary>
		public void WaitForMessage(string text, int maxFrames = 1200)
		{
			for (int i = 0; i < maxFrames && TopMessage() != text; i++)
				Frames(1);
			Assert.Equal(text, TopMessage());
		}

		string TopMessage()
		{
			GameScreen top = Screens.LastOrDefault();
			if (!(top is MessageBoxScreen) || top.IsExiting || top.ScreenState != ScreenState.Active)
				return null;
			return (string)typeof(MessageBoxScreen).GetField("message", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(top);
		}

		/// <summary>Answers the Yes/No box on top (it starts on No).</summary>
		public void Answer(bool yes)
		{
			if (yes)
				Press(Buttons.DPadUp);
			Press(Buttons.A);
		}

		/// <summary>A file of the game's storage container.</summary>
		public string SaveFile(string name)
		{
			return Path.Combine(StorageFolder, SystemData.DISPLAY_NAME, name);
		}

		/// <summary>A on pad One at the title; with no save data yet, create it and decline sharing.</summary>
		public void ToMainMenu()
		{
			bool newSave = !File.Exists(SaveFile(SystemData.FILE_NAME));
			WaitFor("PressStartScreen");
			Press(Buttons.A);
			if (newSave)
			{
				WaitForMessage(Strings.PressStart_CreateNewSaveDataQ);
				Answer(true);
				WaitForMessage(Strings.PressStart_P2PEnableQ);
				Answer(false);
			}
			WaitFor("MainMenuScreen");
		}

		/// <summary>Moves the top menu's cursor down to the entry with this text and presses A.</summary>
		public void Choose(string entryText)
		{
			for (int i = 0; i < 20 && SelectedEntry() != entryText; i++)
				Press(Buttons.DPadDown);
			Assert.Equal(entryText, SelectedEntry());
			Press(Buttons.A);
		}

		/// <summary>The text of the top menu's selected entry, once a menu is on top taking input (a closing box may still be).</summary>
		public string SelectedEntry()
		{
			// A MenuScreen or a MessageBoxSelectScreen.
			Func<bool> menuOnTop = () => Screens.Last().GetType().GetProperty("MenuEntries", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null && Screens.Last().ScreenState == ScreenState.Active && !Screens.Last().IsExiting;
			for (int i = 0; i < 1200 && !menuOnTop(); i++)
				Frames(1);
			object menu = Screens.Last();
			return (string)Member(((IList)Member(menu, "MenuEntries"))[(int)Member(menu, "selectedEntry")], "Text");
		}

		/// <summary>A field or property of any access, for the game's internal classes.</summary>
		public static object Member(object o, string name)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			FieldInfo field = o.GetType().GetField(name, all);
			return field != null ? field.GetValue(o) : o.GetType().GetProperty(name, all).GetValue(o);
		}

		sealed class Driver : GameComponent
		{
			readonly GameRun run;

			public Driver(GameRun run)
				: base(run.Game)
			{
				this.run = run;
			}

			public override void Update(GameTime gameTime)
			{
				if (run.raceDrawEvery > 0 && run.Screens.OfType<global::Main.Game01.GameMain>().Any() && ++run.raceFrame % run.raceDrawEvery != 0)
					Game.SuppressDraw();
				while (!run.free)
				{
					run.parked.Release();
					run.go.Wait();
					Action action = run.work;
					if (action == null)
						break;
					run.work = null;
					action();
				}
			}
		}

		const string Sdl = "libSDL2-2.0.so.0";
		[DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
		[DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
		[DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
		[DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
		[DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
	}
}
