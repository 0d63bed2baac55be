// Through the real game (GameRun): start, title to main menu with the save
// data, Exit, a profile signing out and an accepted invite.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using DorvaBex.Main.Localization;
using Main;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Tests.Main
{
	/// <summary>
	/// The "Game" collection keeps xUnit from running these tests in parallel with other classes in
	/// that collection.
	/// </summary>
	[Collection("Game")]
	public class StartTests
	{
		/// <summary>
		/// Each call gives a new empty folder, so a run starts without save data unless a test
		/// reuses one folder across two runs.
		/// </summary>
		static string NewFolder()
		{
			return Directory.CreateTempSubdirectory("storage-").FullName;
		}

		[Fact]
		public void StartShowsTheBackgroundAndPressStart()
		{
			// When this returns true, the test body is skipped in the current process.
			if (GameThread.InItsOwnProcess(this))
				return;
			GameRun.Play(NewFolder(), run =>
			{
				run.Frames(2);
				Assert.Equal(new[] { "BackgroundScreen", "PressStartScreen" }, run.Screens.Select(s => s.GetType().Name));
			});
		}

		[Fact]
		public void TitleWritesTheSaveDataAndTheNextStartLoadsIt()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			string folder = NewFolder();
			// Kept outside the run so the saved file can still be read and edited after the first
			// game has ended.
			string systemBin = null;
			GameRun.Play(folder, run =>
			{
				run.ToMainMenu();
				Assert.Equal("bgm_system", run.Game.bgmCue.Name);
				systemBin = run.SaveFile(SystemData.FILE_NAME);
				using (FileStream stream = File.Create(run.SaveFile("editcourse0.bin")))
					new XmlSerializer(typeof(EditCourseData)).Serialize(stream, new EditCourseData { name = "saved" });
			});
			// The first run saved the default volume of 80. Writing 37 means the second run only
			// sees 37 if it reads the file instead of using the default.
			string xml = File.ReadAllText(systemBin);
			Assert.Contains("<bgmVolume>80</bgmVolume>", xml);
			File.WriteAllText(systemBin, xml.Replace("<bgmVolume>80</bgmVolume>", "<bgmVolume>37</bgmVolume>"));

			GameRun.Play(folder, run =>
			{
				run.ToMainMenu();
				Assert.Equal(37, run.Game.systemData.bgmVolume);
				// Single fails on zero or several courses, so exactly the one course written in
				// the first run must load.
				Assert.Equal("saved", run.Game.editCourseDataAll.Single().name);
			});
		}

		[Fact]
		public void ExitSavesAndEndsTheProgram()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			string folder = NewFolder();
			// Captured so the game's threads can be inspected after Play returns.
			GameStateManagementGame game = null;
			GameRun.Play(folder, run =>
			{
				run.ToMainMenu();
				game = run.Game;
				run.OnGameThread(() => run.Game.systemData.bgmVolume = 37);
				run.Choose(Strings.MainMenu_Exit);
				run.WaitForMessage(Strings.MainMenu_ExitQ);
				run.Answer(true);
				// Exiting takes several frames; 1200 frames gives it time before Ended is checked.
				run.Frames(1200);
				Assert.True(run.Ended, "Run did not return");
				Assert.Contains("<bgmVolume>37</bgmVolume>", File.ReadAllText(run.SaveFile(SystemData.FILE_NAME)));
			});
			// No thread the game holds may keep the process alive.
			const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic;
			// Collects the game's instance Thread fields and every static Thread field in its
			// assembly; OfType drops the null ones.
			Thread[] threads = typeof(GameStateManagementGame).GetFields(BindingFlags.Instance | any).Where(f => f.FieldType == typeof(Thread)).Select(f => f.GetValue(game))
				.Concat(typeof(GameStateManagementGame).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | any)).Where(f => f.FieldType == typeof(Thread)).Select(f => f.GetValue(null)))
				.OfType<Thread>().ToArray();
			// A live foreground thread would keep the process running after the game returns.
			Assert.DoesNotContain(threads, t => t.IsAlive && !t.IsBackground);
		}

		[Fact]
		public void SignOutGoesToTheTitleAndAnInviteIntoTheSession()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			GameRun.Play(NewFolder(), run =>
			{
				run.ToMainMenu();
				// The Guide button signs pad One's profile out.
				run.Press(Buttons.BigButton);
				run.WaitForMessage(Strings.ChangeGamer_Message);
				run.Press(Buttons.A);
				run.ToMainMenu();

				// Pad Two's profile hosts a session and invites pad One's.
				run.Press(Buttons.Start, 1);
				run.OnGameThread(() => Guide.ShowSignIn(1, false));
				run.Frames(2);
				// Creating the session synchronously makes pad Two's profile the host of a player
				// match for up to four gamers, with no private slots.
				NetworkSession host = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, new[] { Gamer.SignedInGamers[PlayerIndex.Two] }, 4, 0, null, null, null));
				Guide.SimulateTrialMode = false;
				try
				{
					run.OnGameThread(() => NetworkSession.SimulateInviteAccepted(run.Game.currentGamer, host));
					run.WaitFor("JoinPlayerScreen");
					Assert.Contains(run.Game.Components, c => c.GetType().Name == "NetworkSessionComponent");
					// Update lets the host see the joined profile among its remote gamers.
					host.Update();
					Assert.Equal(run.Game.currentGamer.Gamertag, host.RemoteGamers.Single().Gamertag);
				}
				finally
				{
					// The finally block restores trial mode, closes the host session and signs pad
					// Two out, even when an assertion fails.
					Guide.SimulateTrialMode = true;
					host.Dispose();
					run.Press(Buttons.BigButton, 1);
				}
			});
		}
	}
}
