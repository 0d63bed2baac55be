// Through the real game (GameRun): time attack on a fixed and on a random
// course, the rankings from course select and the pause menu in a race; plus the ranking insert.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BraveFen;
using DorvaBex.Main.Localization;
using Main;
using Main.Game01;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests.Main
{
	[Collection("Game")]
	public class TimeAttackTests
	{
		/// <summary>The rows of the menu screen on top, as "text|sub text".</summary>
		static string[] Rows(GameRun run)
		{
			return ((IList)GameRun.Member(run.Screens.Last(), "MenuEntries")).Cast<object>().Select(e => GameRun.Member(e, "Text") + "|" + GameRun.Member(e, "TextSub")).ToArray();
		}

		/// <summary>Title to main menu with new save data (sharing on: full game only), then Play Game > Time Attack: course select.</summary>
		static void ToCourseSelect(GameRun run, bool share = false)
		{
			if (share)
			{
				run.WaitFor("PressStartScreen");
				run.Press(Buttons.A);
				run.WaitForMessage(Strings.PressStart_CreateNewSaveDataQ);
				run.Answer(true);
				run.WaitForMessage(Strings.PressStart_P2PEnableQ);
				run.Answer(true);
			}
			else
				run.ToMainMenu();
			// The first Play Game only warns.
			WaitForTop(run, "MainMenuScreen");
			run.Choose(Strings.MainMenu_PlayGame);
			run.WaitForMessage(Strings.MainMenu_FirstPlayWarrning);
			run.Press(Buttons.A);
			WaitForTop(run, "MainMenuScreen");
			run.Choose(Strings.MainMenu_PlayGame);
			WaitForTop(run, "ModeSelectScreen");
			run.Choose(Strings.ModeSelect_TimeAttack);
			// Course select opens on the course picked last in the process (a static): left to the random page.
			for (int i = 0; i < 100 && Top(run) != "CourseSelectRandomCourseScreen"; i++)
			{
				WaitForTop(run, "CourseScreen");
				if (Top(run) != "CourseSelectRandomCourseScreen")
					run.Press(Buttons.DPadLeft);
			}
			WaitForTop(run, "CourseSelectRandomCourseScreen");
		}

		/// <summary>Steps until the top screen's class name ends with this and it takes input.</summary>
		static void WaitForTop(GameRun run, string screenType)
		{
			for (int i = 0; i < 1200 && !(Top(run).EndsWith(screenType) && run.Screens.Last().ScreenState == ScreenState.Active && !run.Screens.Last().IsExiting); i++)
				run.Frames(1);
			Assert.EndsWith(screenType, Top(run));
		}

		static string Top(GameRun run)
		{
			return run.Screens.Last().GetType().Name;
		}

		/// <summary>A on the course page on top; the race it starts.</summary>
		static GameMain Race(GameRun run)
		{
			run.DrawRaceEvery(100);
			run.Press(Buttons.A);
			run.WaitFor("GameMain");
			return run.Screens.OfType<GameMain>().Single();
		}

		/// <summary>Draws the screens once more and gives the back buffer's highest red value.</summary>
		static int Drawn(GameRun run)
		{
			Color[] pixels = new Color[run.Game.presentationParameters.BackBufferWidth * run.Game.presentationParameters.BackBufferHeight];
			run.OnGameThread(() =>
			{
				run.Game.screenManager.Draw(new GameTime());
				run.Game.GraphicsDevice.GetBackBufferData(pixels);
			});
			return pixels.Max(c => c.R);
		}

		static string NewFolder()
		{
			return Directory.CreateTempSubdirectory("storage-").FullName;
		}

		[Fact]
		public void FixedCourseRaceRanksTheTimeAndSaves()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			GameRun.Play(NewFolder(), run =>
			{
				ToCourseSelect(run);
				run.Press(Buttons.DPadRight);
				run.WaitFor("CourseSelectFixedCourseScreen");
				GameMain race = Race(run);
				// Map builds Course 1 between the start and the goal floor.
				EditCourseData.Floor[] course = Map.FixedCourseList[0].floorList;
				Assert.Equal(new[] { Map.FloorType.FloorStart }.Concat(course.Select(f => (Map.FloorType)f.floorType)).Append(Map.FloorType.FloorGoal), race.map.floorList.Select(f => f.type));
				Assert.Equal(course.Select(f => (f.editOffsetRotY, f.editBaseSpeed)), race.map.floorList.Skip(1).Take(course.Length).Select(f => (f.editOffsetRotY, f.editBaseSpeed)));

				// The game's own CPU logic climbs for the player. The clock shows from the start (Map.DrawRenderTime).
				run.OnGameThread(() => race.character[0].ChangeComPlayer());
				run.StepUntil(() => race.state >= GameMain.STATE.Goal, 7200);
				long time = race.gameTimeTotal.Ticks;
				Assert.True(time > 0);
				run.StepUntil(() => !run.Screens.OfType<GameMain>().Any(), 600);
				run.WaitFor("CourseSelectFixedCourseScreen");

				SystemData.RankingList ranked = run.Game.systemData.localRanking.Single();
				Assert.Equal("Course 1", ranked.courseName);
				Assert.Equal((run.Game.currentGamer.Gamertag, time), ranked.ranking.Select(r => (r.name, r.timeTick)).Single());
				// In trial the online ranking takes nothing.
				Assert.Empty(run.Game.systemData.onlineRanking);
				Assert.Contains("<timeTick>" + time + "</timeTick>", File.ReadAllText(run.SaveFile(SystemData.FILE_NAME)));
			});
		}

		[Fact]
		public void RandomCourseSettingsBuildTheRacedCourse()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			GameRun.Play(NewFolder(), run =>
			{
				ToCourseSelect(run);
				// The page's settings are locked in trial.
				Guide.SimulateTrialMode = false;
				try
				{
					// Rows: 0 the course, 1 length, 2 and 3 speed min and max, 4-7 floor shares, 8 Randomize.
					// Randomize, then one step on the last share, the speeds inward and the length down.
					for (int i = 0; i < 8; i++)
						run.Press(Buttons.DPadDown);
					// Every randomize gives a speed range within the page's bounds, the minimum not above the maximum.
					for (int i = 0; i < 500; i++)
					{
						run.Press(Buttons.A);
						SystemData randomized = run.Game.systemData;
						Assert.InRange(randomized.floorEditBaseSpeedMax, Math.Max(Map.FloorBaseSpeedMin, randomized.floorEditBaseSpeedMin), Map.FloorBaseSpeedMax);
					}
					run.Press(Buttons.DPadUp);
					run.Press(Buttons.DPadRight);
					for (int i = 0; i < 4; i++)
						run.Press(Buttons.DPadUp);
					run.Press(Buttons.DPadLeft);
					run.Press(Buttons.DPadUp);
					run.Press(Buttons.DPadRight);
					run.Press(Buttons.DPadUp);
					run.Press(Buttons.DPadLeft);
					run.Press(Buttons.DPadUp);
					SystemData data = run.Game.systemData;
					Assert.Equal(new[] { data.floorCapacityLength.ToString(), data.floorEditBaseSpeedMin.ToString("F2"), data.floorEditBaseSpeedMax.ToString("F2") }.Concat(data.randomParam.Select(p => p + "%")), Rows(run).Skip(1).Take(7).Select(r => r.Split('|')[1]));
					Assert.NotEqual(new[] { 50, 30, 30, 10 }, data.randomParam);

					GameMain race = Race(run);
					// Start, floors drawn by share up to the length with speeds in range, goal.
					List<Map.Floor> floors = race.map.floorList;
					Assert.Equal(Map.FloorType.FloorStart, floors[0].type);
					Assert.Equal(Map.FloorType.FloorGoal, floors[floors.Count - 1].type);
					List<Map.Floor> middle = floors.GetRange(1, floors.Count - 2);
					Assert.InRange(middle.Sum(f => Map.FloorSize[(int)f.type]), data.floorCapacityLength - 2.2f, data.floorCapacityLength);
					Assert.All(middle, f => Assert.InRange(f.editBaseSpeed, data.floorEditBaseSpeedMin, data.floorEditBaseSpeedMax));
					Map.FloorType[] drawn = Enumerable.Range(0, 4).Where(t => data.randomParam[t] > 0).SelectMany(t => Map.RadomCreateParamData[t]).Append(Map.FloorType.Floor00_00).ToArray();
					Assert.All(middle, f => Assert.Contains(f.type, drawn));
					run.StepUntil(() => race.state == GameMain.STATE.Run, 600);
				}
				finally
				{
					Guide.SimulateTrialMode = true;
				}
			});
		}

		[Fact]
		public void CourseSelectShowsTheLocalAndOnlineRankings()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			// Online rankings come with sharing, which trial turns off.
			Guide.SimulateTrialMode = false;
			try
			{
				GameRun.Play(NewFolder(), run =>
				{
					ToCourseSelect(run, share: true);
					string me = run.Game.currentGamer.Gamertag;
					run.OnGameThread(() =>
					{
						run.Game.AddRanking(run.Game.systemData.localRanking, "Course 1", "other", TimeSpan.FromSeconds(80).Ticks, true, 10);
						run.Game.AddRanking(run.Game.systemData.localRanking, "Course 1", me, TimeSpan.FromSeconds(75.456).Ticks, true, 10);
						run.Game.AddRanking(run.Game.systemData.onlineRanking, "Course 1", "other", TimeSpan.FromSeconds(60).Ticks, false, 1000);
						run.Game.AddRanking(run.Game.systemData.onlineRanking, "Course 1", me, TimeSpan.FromSeconds(75.456).Ticks, false, 1000);
					});
					run.Press(Buttons.DPadRight);
					run.WaitFor("CourseSelectFixedCourseScreen");

					run.Press(Buttons.X);
					run.WaitFor("RankingScreen");
					Assert.Equal(string.Format(Strings.Ranking_LocalRankingTitle, "Course 1"), GameRun.Member(run.Screens.Last(), "menuTitle"));
					Assert.Equal(new[] { "1. " + me + "|01:15.456", "2. other|01:20.000", "3. " + Strings.Ranking_UnknownName + "|" + Strings.Ranking_UnknownTime }, Rows(run).Take(3));
					run.Press(Buttons.B);
					run.WaitFor("CourseSelectFixedCourseScreen");

					run.Press(Buttons.Y);
					run.WaitFor("RankingScreen");
					Assert.Equal(string.Format(Strings.Ranking_OnlineRankingTitle, "Course 1"), GameRun.Member(run.Screens.Last(), "menuTitle"));
					Assert.Equal(new[] { "1. other|01:00.000", "2. " + me + "|01:15.456" }, Rows(run).Take(2));
					// A goes to the player's own row.
					run.Press(Buttons.A);
					Assert.Equal(1, GameRun.Member(run.Screens.Last(), "selectedEntry"));
					// The sharing the course select started ends with this game.
					run.OnGameThread(run.Game.StopWaitP2PSharingUpdate);
				});
			}
			finally
			{
				Guide.SimulateTrialMode = true;
			}
		}

		[Fact]
		public void PauseMenuResumesRetriesConfiguresButtonsAndQuits()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			GameRun.Play(NewFolder(), run =>
			{
				ToCourseSelect(run);
				run.Press(Buttons.DPadRight);
				run.WaitFor("CourseSelectFixedCourseScreen");
				GameMain race = Race(run);
				run.StepUntil(() => race.gameTimeTotal > TimeSpan.FromSeconds(0.5), 600);

				// Paused, the race clock stands; Resume goes on.
				run.Press(Buttons.Start);
				run.WaitFor("PauseMenuScreen");
				// The menu shows over the race (the race's Draw gives the screen manager's target back).
				Assert.NotEqual(0, Drawn(run));
				Assert.Equal(new[] { Strings.PauseMenu_ResumeGame, Strings.PauseMenu_RetryGame, Strings.PauseMenu_ButtonConfig, Strings.PauseMenu_QuitGame }, Rows(run).Select(r => r.Split('|')[0]));
				TimeSpan paused = race.gameTimeTotal;
				run.Frames(30);
				Assert.Equal(paused, race.gameTimeTotal);
				run.Press(Buttons.A);
				run.StepUntil(() => race.gameTimeTotal > paused, 60);

				// Retry starts the race again from the countdown.
				run.Press(Buttons.Start);
				run.WaitFor("PauseMenuScreen");
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.A);
				run.WaitForMessage(Strings.PauseMenu_RetryGameQ);
				run.Answer(true);
				run.StepUntil(() => race.state < GameMain.STATE.Run, 60);
				Assert.Equal(TimeSpan.Zero, race.gameTimeTotal);
				Assert.InRange(Vector3.Distance(new Vector3(0, 0, 290), race.character[0].pos), 0, 1);

				// Button config: Run moves from Y to LB; B goes back to the pause menu.
				run.Press(Buttons.Start);
				run.WaitFor("PauseMenuScreen");
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.DPadDown);
				run.Press(Buttons.A);
				run.WaitFor("PauseButtonConfigScreen");
				run.Press(Buttons.DPadRight);
				Assert.Equal(256u, run.Game.systemData.keyConfig[0].buttomDash);
				run.Press(Buttons.B);
				run.WaitFor("PauseMenuScreen");

				// Quit saves the system data and goes to the main menu.
				for (int i = 0; i < 3; i++)
					run.Press(Buttons.DPadDown);
				run.Press(Buttons.A);
				run.WaitForMessage(Strings.PauseMenu_QuitGameQ);
				run.Answer(true);
				run.WaitFor("MainMenuScreen");
				Assert.Empty(run.Screens.OfType<GameMain>());
				Assert.Contains("<buttomDash>256</buttomDash>", File.ReadAllText(run.SaveFile(SystemData.FILE_NAME)));
			});
		}

		[Fact]
		public void RankingKeepsEachNamesBestInTimeOrderUpToTheCap()
		{
			// AddRanking uses nothing of the game object; its finalizer must not run on a game never made.
			var game = (GameStateManagementGame)RuntimeHelpers.GetUninitializedObject(typeof(GameStateManagementGame));
			GC.SuppressFinalize(game);
			var courses = new List<SystemData.RankingList>();
			game.AddRanking(courses, "Course 1", "a", 300, false, 3);
			game.AddRanking(courses, "Course 1", "b", 200, false, 3);
			game.AddRanking(courses, "Course 1", "b", 250, false, 3);
			game.AddRanking(courses, "Course 1", "a", 100, false, 3);
			game.AddRanking(courses, "Course 2", "c", 50, false, 3);
			game.AddRanking(courses, "Course 1", "c", 400, false, 3);
			game.AddRanking(courses, "Course 1", "d", 150, false, 3);
			Assert.Equal(new[] { "Course 1", "Course 2" }, courses.Select(c => c.courseName));
			Assert.Equal(new[] { ("a", 100L), ("d", 150L), ("b", 200L) }, courses[0].ranking.Select(r => (r.name, r.timeTick)));
			// The local list keeps every run of a name.
			var runs = new List<SystemData.RankingList.Ranking>();
			game.AddRanking(runs, "a", 200, true, 10);
			game.AddRanking(runs, "a", 100, true, 10);
			Assert.Equal(new[] { 100L, 200L }, runs.Select(r => r.timeTick));
		}
	}
}
