// AsPad reads pad 1 through MonoGame's GamePad; here pad 1 is an SDL virtual game controller
// (button 0 = A, axis 0 = left stick X), so AsPad.Update runs on real pad input (under Xvfb).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BraveFen;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.BraveFen
{
	public class AsPadTests
	{
		const string Sdl = "libSDL2-2.0.so.0";
		[DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
		[DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
		[DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
		[DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
		[DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
		[DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

		// Updates are counted from the one where the pad connects (0). A is held over updates
		// 1-41; the stick is pushed fully left from update 44.
		[Fact]
		public void TrigPullAndRepeatFollowTheHeldButton()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			AsPad pad = new AsPad(PlayerIndex.One);
			List<uint> trig = new List<uint>(), pull = new List<uint>(), repeat = new List<uint>(), press = new List<uint>();
			int device = -1;
			IntPtr joystick = IntPtr.Zero;
			try
			{
				GameThread.Run((game, frame) =>
				{
					if (frame == 0)
					{
						device = SDL_JoystickAttachVirtual(1, 6, 15, 0);
						joystick = SDL_JoystickOpen(device);
					}
					pad.Update();
					Assert.True(frame < 100, "the virtual pad never connected");
					if (!pad.enable) return true;
					Assert.Equal(press.Count == 0, pad.IsConnected);
					trig.Add(pad.trig); pull.Add(pad.pull); repeat.Add(pad.repeat); press.Add(pad.press);

					// What the pad shows at the next update.
					int next = press.Count;
					SDL_JoystickSetVirtualButton(joystick, 0, (byte)(next >= 1 && next <= 41 ? 1 : 0));
					SDL_JoystickSetVirtualAxis(joystick, 0, next >= 44 ? short.MinValue : (short)0);
					return next <= 45;
				});
			}
			finally
			{
				if (joystick != IntPtr.Zero) SDL_JoystickClose(joystick);
				if (device >= 0) SDL_JoystickDetachVirtual(device);
			}

			Func<List<uint>, uint, int[]> updatesWith = (list, bit) => Enumerable.Range(0, list.Count).Where(i => (list[i] & bit) != 0).ToArray();
			Assert.Equal(new[] { 1 }, updatesWith(trig, AsPad.PADRdown));
			Assert.Equal(new[] { 42 }, updatesWith(pull, AsPad.PADRdown));
			// The first repeat comes 32 updates after the press, then every 4.
			Assert.Equal(new[] { 1, 33, 37, 41 }, updatesWith(repeat, AsPad.PADRdown));
			// A stick past half way is the direction button.
			Assert.Equal(new[] { 44 }, updatesWith(trig, AsPad.PADLleft));
			Assert.Equal(new[] { 44, 45 }, updatesWith(press, AsPad.PADLleft));
		}
	}
}
