// ScreenManager driving GameScreen transitions, covering, popups and ExitScreen. The manager is
// updated by hand inside a running Game (Game.IsActive is true only while it runs); no content
// is loaded, so no fonts are needed.
using System;
using System.Collections.Generic;
using BraveFen;
using Microsoft.Xna.Framework;
using Xunit;
using Globals = BraveFen.BraveFen;

namespace Tests.BraveFen
{
	/// <summary>
	/// Each test builds a fresh ScreenManager inside a running game and steps it by hand with fixed
	/// quarter-second updates, checking screen states and counting input and draw calls.
	/// </summary>
	public class ScreenManagerTests
	{
		class TestScreen : GameScreen
		{
			public int inputs;
			public int draws;

			public TestScreen(double transitionSeconds, bool popup)
			{
				TransitionOnTime = TransitionOffTime = TimeSpan.FromSeconds(transitionSeconds);
				IsPopup = popup;
			}

			public override void HandleInput(AsPad[] input) { inputs++; }
			public override void Draw(GameTime gameTime) { draws++; }
		}

		/// <summary>
		/// Zero total time and 0.25 s elapsed: each Update advances a transition by a quarter
		/// second, so a 0.5 s fade takes two updates.
		/// </summary>
		static readonly GameTime quarterSecond = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25));

		static void RunWithManager(Action<ScreenManager> test)
		{
			// Set to an empty array before the game starts; the tests count HandleInput calls, not
			// presses.
			Globals.pad = new AsPad[0];
			GameThread.Run((game, frame) =>
			{
				// Runs in the game's first Update; returning false then exits the game.
				test(new ScreenManager(game));
				return false;
			});
		}

		[Fact]
		public void ScreensFadeOnAreHiddenUnderAFullScreenAndExit()
		{
			// True in the launching process once the child run passed; the child process gets
			// false and runs the body.
			if (GameThread.InItsOwnProcess(this))
				return;
			RunWithManager(manager =>
			{
				TestScreen bottom = new TestScreen(0.5, false);
				manager.AddScreen(bottom, null);
				manager.Update(quarterSecond);
				Assert.Equal(ScreenState.TransitionOn, bottom.ScreenState);
				// One quarter second of a 0.5 s fade-on: 0.25 / 0.5 = 0.5.
				Assert.Equal(0.5f, bottom.TransitionAlpha);
				manager.Update(quarterSecond);
				Assert.Equal(ScreenState.Active, bottom.ScreenState);
				// Input is handled in both updates, including the one spent fading on.
				Assert.Equal(2, bottom.inputs);

				TestScreen top = new TestScreen(0, false);
				manager.AddScreen(top, PlayerIndex.Two);
				manager.Update(quarterSecond);
				Assert.Equal(ScreenState.Active, top.ScreenState);
				Assert.Equal(ScreenState.TransitionOff, bottom.ScreenState);
				manager.Update(quarterSecond);
				Assert.Equal(ScreenState.Hidden, bottom.ScreenState);
				// The covered bottom got no input after top arrived; top received both updates'
				// input.
				Assert.Equal(new[] { 2, 2 }, new[] { bottom.inputs, top.inputs });

				// No TransitionOffTime: removed at once, and the screen below fades back on.
				top.ExitScreen();
				Assert.Equal(new GameScreen[] { bottom }, manager.GetScreens());
				manager.Update(quarterSecond);
				Assert.Equal(ScreenState.TransitionOn, bottom.ScreenState);

				// Half faded on, so half the TransitionOffTime takes it off.
				bottom.ExitScreen();
				Assert.True(bottom.IsExiting);
				Assert.Single(manager.GetScreens());
				manager.Update(quarterSecond);
				Assert.Empty(manager.GetScreens());
			});
		}

		[Fact]
		public void APopupTakesTheInputAndLeavesTheScreenBelowDrawn()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			RunWithManager(manager =>
			{
				TestScreen below = new TestScreen(0, false);
				TestScreen popup = new TestScreen(0, true);
				manager.AddScreen(below, null);
				manager.AddScreen(popup, null);
				manager.Update(quarterSecond);
				manager.Draw(quarterSecond);

				Assert.Equal(ScreenState.Active, below.ScreenState);
				Assert.False(below.IsActive);
				Assert.True(popup.IsActive);
				// The popup alone takes input, while the screen below stays Active and is still
				// drawn.
				Assert.Equal(new[] { 0, 1 }, new[] { below.inputs, popup.inputs });
				Assert.Equal(new[] { 1, 1 }, new[] { below.draws, popup.draws });
			});
		}
	}
}
