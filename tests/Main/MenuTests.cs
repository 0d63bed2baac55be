// Through the real game (GameRun): How To Play, Options, Credits,
// More Games and Unlock Full Game from the main menu; and the rules the options rest on.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using DorvaBex.Main.Localization;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using VideoPlayer = VideoStandIn.VideoPlayer;
using Xunit;

namespace Tests.Main
{
	/// <summary>
	/// The tests share the "Game" collection, so xUnit runs them one after another and never side
	/// by side; the Guide pane they leave behind is one shared static.
	/// </summary>
	[Collection("Game")]
	public class MenuTests
	{
		/// <summary>
		/// Each test starts the game on a newly made, empty storage folder, so it begins with no
		/// save data. Once the main menu is the top screen, the script runs there.
		/// </summary>
		static void PlayFromMainMenu(Action<GameRun> script)
		{
			GameRun.Play(Directory.CreateTempSubdirectory("storage-").FullName, run =>
			{
				// The Guide stand-in's pane outlives a game: the title takes no press while it is up.
				for (int i = 0; i < 120 && Guide.IsVisible; i++)
					run.Frames(1);
				run.ToMainMenu();
				// WaitTop is used instead of WaitFor alone, because a message box from the title
				// can still be closing over the main menu.
				WaitTop(run, "MainMenuScreen");
				script(run);
			});
		}

		static GameScreen Top(GameRun run)
		{
			// The last screen in the list counts as the top one. Every check in these tests of
			// which screen is current goes through here.
			return run.Screens.Last();
		}

		/// <summary>WaitFor, then until that screen is on top: a closing message box may still be over it.</summary>
		static void WaitTop(GameRun run, string screen)
		{
			run.WaitFor(screen);
			// The wait is capped at 600 frames, so a screen that never comes to the top fails the
			// Assert below, which names the screen that is on top, instead of hanging the test.
			for (int i = 0; i < 600 && Top(run).GetType().Name != screen; i++)
				run.Frames(1);
			Assert.Equal(screen, Top(run).GetType().Name);
		}

		static string TextSub(GameRun run, int entry)
		{
			// TextSub is the value text shown beside a menu entry, for example "100%". As these
			// tests use them, the entries are numbered from the top: 0 BGM, 1 SE, 2 difficulty, 3
			// sharing.
			return (string)GameRun.Member(((IList)GameRun.Member(Top(run), "MenuEntries"))[entry], "TextSub");
		}

		static float Volume(GameRun run, string category)
		{
			// Reads the first element of the category's private _volume array. The options test
			// expects it to be the saved percentage over 100, so 81 gives 0.81f.
			return ((float[])GameRun.Member(run.Game.audioEngine.GetCategory(category), "_volume"))[0];
		}

		[Fact]
		public void HowToPlayRunsTheTutorialAndReturnsToTheMainMenu()
		{
			// When InItsOwnProcess reports true, the method returns at once and the rest of the
			// body does not run in this process.
			if (GameThread.InItsOwnProcess(this))
				return;
			PlayFromMainMenu(run =>
			{
				run.DrawRaceEvery(30);
				run.Choose(Strings.MainMenu_HowToPlay);
				// The wait gets a limit of 3000 instead of the default, because the tutorial has
				// to load a race before its first message.
				run.WaitFor("HowToPlayDefault", 3000);
				Assert.Equal(global::Main.RunData.RunMode.HowToPlay, run.Game.runData.runMode);
				object game = run.Screens.First(s => s.GetType().Name == "GameMain");
				Array racers = (Array)GameRun.Member(game, "character");
				// The tutorial race has four racers, and every one of them has its com flag set.
				Assert.Equal(4, racers.Length);
				Assert.All(racers.Cast<object>(), c => Assert.True((bool)GameRun.Member(c, "com")));
				// The eight messages must come in this order. Each one is waited for and dismissed
				// with A before the next, and after the last the game goes back to the main menu.
				foreach (string step in new[] { Strings.HowToPlay_Game01_Message00_Walk, Strings.HowToPlay_Game01_Message01_Run, Strings.HowToPlay_Game01_Message02_Crouch,
					Strings.HowToPlay_Game01_Message03_Jump, Strings.HowToPlay_Game01_Message04_Attack, Strings.HowToPlay_Game01_Message05_Caught,
					Strings.HowToPlay_Game01_Message06_UpBreak, Strings.HowToPlay_Game01_Message07_Hint })
				{
					run.WaitForMessage(step);
					run.Press(Buttons.A);
				}
				run.WaitFor("MainMenuScreen", 3000);
			});
		}

		[Fact]
		public void OptionsChangeTheSettingsAndBSavesThem()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			PlayFromMainMenu(run =>
			{
				run.Choose(Strings.MainMenu_Options);
				WaitTop(run, "OptionsMenuScreen");
				// A new save starts both volumes at 80, and each press moves them by one step.
				run.Press(Buttons.DPadRight);   // BGM 80 -> 81
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.DPadLeft);    // SE 80 -> 79
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.DPadRight);   // Auto -> Easy
				run.Press(Buttons.DPadDown);
				// In trial mode, turning sharing on offers the marketplace instead. Saying yes
				// opens the Guide, and entry 3 still reads OFF afterwards.
				run.Press(Buttons.DPadRight);   // sharing: the trial offers the marketplace
				run.WaitForMessage(Strings.ConfirmMarketplace);
				run.Answer(true);
				Assert.True(Guide.IsVisible);
				WaitTop(run, "OptionsMenuScreen");
				Assert.Equal(Strings.Common_OFF, TextSub(run, 3));
				run.Choose(Strings.Option_ButtonConfig);
				WaitTop(run, "OptionsButtonConfigScreen");
				run.Press(Buttons.DPadRight);   // Run: Y -> LB
				// B leaves the button config for the options menu. The B press further down leaves
				// the options menu and writes the save file that is read next.
				run.Press(Buttons.B);
				WaitTop(run, "OptionsMenuScreen");
				// Back from the button config leaves one options menu and no config screen under it.
				run.StepUntil(() => run.Screens.Count(s => s.GetType().Name.StartsWith("Options")) == 1, what: "one options screen");
				run.Press(Buttons.B);
				WaitTop(run, "MainMenuScreen");
				string xml = File.ReadAllText(run.SaveFile(global::Main.SystemData.FILE_NAME));
				Assert.Contains("<bgmVolume>81</bgmVolume>", xml);
				Assert.Contains("<seVolume>79</seVolume>", xml);
				Assert.Contains("<comAlgorithmAuto>false</comAlgorithmAuto>", xml);
				// 256 is the value for LB, which the Run row was moved to above.
				Assert.Contains("<buttomDash>256</buttomDash>", xml);
				// The Music category carries the BGM volume and the Default category carries the
				// SE volume, each as the percentage over 100.
				Assert.Equal(0.81f, Volume(run, "Music"));
				Assert.Equal(0.79f, Volume(run, "Default"));
				Assert.False(run.Game.systemData.p2pShare);
			});
		}

		[Fact]
		public void CreditsShowAndBGoesBack()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			PlayFromMainMenu(run =>
			{
				run.Choose(Strings.MainMenu_Credits);
				WaitTop(run, "CreditsMenuScreen");
				run.Press(Buttons.B);
				run.WaitFor("MainMenuScreen");
			});
		}

		[Fact]
		public void MoreGamesPlaysTheVideoAndSwitchesPages()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			PlayFromMainMenu(run =>
			{
				run.Choose(Strings.MainMenu_MoreGames);
				WaitTop(run, "MoreGamesAvatarRunningScreen");
				object page = Top(run);
				VideoPlayer player = (VideoPlayer)GameRun.Member(page, "player");
				Assert.True(player.IsLooped);
				Assert.Equal(MediaState.Playing, player.State);
				Assert.NotNull(GameRun.Member(page, "packageTexture"));
				// A Tick runs at most 30 Updates before its Draw, which takes the video's frame.
				run.Frames(31);
				Assert.NotNull(GameRun.Member(page, "videoTexture"));
				run.Press(Buttons.DPadRight);
				WaitTop(run, "MoreGamesAvatarRunningScreen");
				// Changing the page stops the old page's player. The new top screen is a separate
				// page with its own player, and that player is playing.
				Assert.Equal(MediaState.Stopped, player.State);
				player = (VideoPlayer)GameRun.Member(Top(run), "player");
				Assert.Equal(MediaState.Playing, player.State);
				run.Press(Buttons.DPadLeft);
				WaitTop(run, "MoreGamesAvatarRunningScreen");
				run.Press(Buttons.B);
				run.WaitFor("MainMenuScreen");
			});
		}

		[Fact]
		public void UnlockFullGameAndLockedEntriesShowTheMarketplace()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			PlayFromMainMenu(run =>
			{
				run.Choose(Strings.MainMenu_UnlockFullGame);
				Assert.True(Guide.IsVisible);
				Assert.True(Guide.IsTrialMode);
				run.Frames(61);
				Assert.False(Guide.IsVisible);
				// The first Play Game only shows the first-play warning and stays on the main
				// menu. The second one opens the mode select.
				run.Choose(Strings.MainMenu_PlayGame);
				run.WaitForMessage(Strings.MainMenu_FirstPlayWarrning);
				run.Press(Buttons.A);
				WaitTop(run, "MainMenuScreen");
				run.Choose(Strings.MainMenu_PlayGame);
				WaitTop(run, "ModeSelectScreen");
				run.Choose(Strings.ModeSelect_ScoreAttack);
				WaitTop(run, "PlayGameScreen");
				// In trial mode the Xbox LIVE entry has "(Lock)" added to its text, and choosing
				// it offers the marketplace.
				run.Choose(Strings.PlayGame_XBOXLive + "(Lock)");
				run.WaitForMessage(Strings.ConfirmMarketplace);
				run.Answer(true);
				Assert.True(Guide.IsVisible);
				Assert.True(Guide.IsTrialMode);
				// The pane is a static of the stand-in: let it close before the next game's title.
				run.Frames(61);
			});
		}

		[Fact]
		public void VolumesStepWithin0To100AndDifficultyCyclesInOrder()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			PlayFromMainMenu(run =>
			{
				run.OnGameThread(() =>
				{
					// The volumes are set on the game thread so that the menu opens at the edges,
					// BGM at 100 and SE at 0.
					run.Game.systemData.bgmVolume = 100;
					run.Game.systemData.seVolume = 0;
				});
				run.Choose(Strings.MainMenu_Options);
				WaitTop(run, "OptionsMenuScreen");
				run.Press(Buttons.DPadRight);
				// Right at 100 stays at 100%, while left from there goes to 99. In the same way,
				// left at 0 stays at 0% and right goes to 1.
				Assert.Equal("100%", TextSub(run, 0));
				run.Press(Buttons.DPadLeft);
				Assert.Equal(99, run.Game.systemData.bgmVolume);
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.DPadLeft);
				Assert.Equal("0%", TextSub(run, 1));
				run.Press(Buttons.DPadRight);
				Assert.Equal(1, run.Game.systemData.seVolume);
				run.Press(Buttons.DPadDown);
				Assert.Equal(Strings.Option_Difficulty_Auto, TextSub(run, 2));
				// Difficulty runs in the order Auto, Easy, Medium, Hard and wraps at both ends.
				// For example, Auto then left gives Hard, and Hard then right gives Auto.
				foreach (var (button, shown) in new[] { (Buttons.DPadRight, Strings.Option_Difficulty_Easy), (Buttons.DPadLeft, Strings.Option_Difficulty_Auto),
					(Buttons.DPadLeft, Strings.Option_Difficulty_Hard), (Buttons.DPadLeft, Strings.Option_Difficulty_Medium), (Buttons.DPadLeft, Strings.Option_Difficulty_Easy),
					(Buttons.DPadRight, Strings.Option_Difficulty_Medium), (Buttons.DPadRight, Strings.Option_Difficulty_Hard), (Buttons.DPadRight, Strings.Option_Difficulty_Auto) })
				{
					run.Press(button);
					Assert.Equal(shown, TextSub(run, 2));
				}
				// The cycle ends on Auto, so comAlgorithmAuto is true again.
				Assert.True(run.Game.systemData.comAlgorithmAuto);
			});
		}

		[Fact]
		public void ButtonConfigCyclesTheButtonsIntoThePlayersKeys()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			PlayFromMainMenu(run =>
			{
				run.Choose(Strings.MainMenu_Options);
				WaitTop(run, "OptionsMenuScreen");
				run.Choose(Strings.Option_ButtonConfig);
				WaitTop(run, "OptionsButtonConfigScreen");
				// The asserts read keys after every press. They therefore rely on the screen
				// writing into this same array rather than replacing it.
				global::Main.SystemData.KeyConfig[] keys = run.Game.systemData.keyConfig;
				// Run starts on Y: right goes LB, RB, LT, RT, A, B, X and back to Y.
				foreach (uint button in new uint[] { 256, 1024, 512, 2048, 32, 128, 64, 16 })
				{
					run.Press(Buttons.DPadRight);
					Assert.Equal(button, keys[0].buttomDash);
				}
				// Jump starts on B: left goes A, then wraps to RT.
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.DPadLeft);
				Assert.Equal(32u, keys[0].buttomJump);
				run.Press(Buttons.DPadLeft);
				Assert.Equal(2048u, keys[0].buttomJump);
				// Attack starts on RT: right wraps to A.
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.DPadRight);
				Assert.Equal(32u, keys[0].buttomAttack);
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.DPadRight);
				// The fourth row is vibration, and right turns it off for player one. Player two
				// still holds the starting values: Run 16 (Y), Jump 128 (B), Attack 2048 (RT),
				// vibration on.
				Assert.False(keys[0].vibration);
				Assert.Equal((16u, 128u, 2048u, true), (keys[1].buttomDash, keys[1].buttomJump, keys[1].buttomAttack, keys[1].vibration));
				run.Press(Buttons.DPadDown);
				// A on the fifth row sets player one back to exactly the values player two still
				// has.
				run.Press(Buttons.A);
				Assert.Equal((16u, 128u, 2048u, true), (keys[0].buttomDash, keys[0].buttomJump, keys[0].buttomAttack, keys[0].vibration));
			});
		}
	}
}
