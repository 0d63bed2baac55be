// Through the real game (GameRun): score attack with local players, from the main menu
// through the lobby, the race and the result ceremony; plus the rules it rests on: checkpoint and
// goal points by place (Character.cs) and the results order (GameMain.CompareCharacterPoint).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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
	public class ScoreAttackTests
	{
		/// <summary>The results order: more points first; on equal points the earlier goal first.</summary>
		[Fact]
		public void ResultsPutMorePointsFirstThenTheEarlierGoal()
		{
			GameMain main = (GameMain)RuntimeHelpers.GetUninitializedObject(typeof(GameMain));
			main.map = (Map)RuntimeHelpers.GetUninitializedObject(typeof(Map));
			main.map.goalPointState = new Map.CheckPointState(4);
			Character[] racers = new Character[4];
			int[] points = { 500, 2200, 500, 900 };
			for (int i = 0; i < racers.Length; i++)
			{
				racers[i] = (Character)RuntimeHelpers.GetUninitializedObject(typeof(Character));
				racers[i].screen = main;
				racers[i].point = points[i];
			}
			// Goal order: 3, 2, 1, 0.
			for (int i = 0; i < racers.Length; i++)
				main.map.goalPointState.index[i] = racers[racers.Length - 1 - i];
			var compare = (Comparison<Character>)Delegate.CreateDelegate(typeof(Comparison<Character>),
				typeof(GameMain).GetMethod("CompareCharacterPoint", BindingFlags.Static | BindingFlags.NonPublic));
			List<Character> sorted = racers.ToList();
			sorted.Sort(compare);
			Assert.Equal(new[] { racers[1], racers[3], racers[2], racers[0] }, sorted);
		}

		/// <summary>Checkpoints go by place, 400/200/100/50, one place per racer.</summary>
		[Fact]
		public void CheckpointsGivePointsByPlace()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			GameRun.Play(Directory.CreateTempSubdirectory("storage-").FullName, run =>
			{
				run.ToMainMenu();
				// A score attack race of four CPU players on twelve straight floors (one checkpoint).
				GameMain.GameDataList data = new GameMain.GameDataList();
				data.chara = Enumerable.Range(0, 4).Select(i => new GameMain.GameDataList.CharacterData { AvatarDescription = AvatarDescription.CreateRandom().Description, GamerTag = "COM" + (i + 1), Com = true }).ToArray();
				data.course = new GameMain.GameDataList.CourseData { type = Map.CourseType.CourseListCreate, floorList = new EditCourseData.Floor[12] };
				GameMain race = new GameMain(null, data, null);
				run.OnGameThread(() =>
				{
					run.Game.runData.gameMode = RunData.GameMode.ScoreAttack;
					run.Game.runData.runMode = RunData.RunMode.Game;
					run.Game.screenManager.AddScreen(race, null);
				});
				run.DrawRaceEvery(100);
				run.StepUntil(() => race.state == GameMain.STATE.Run, 600);
				run.DrawRaceEvery(0);
				int[] order = { 2, 0, 3, 1 };
				for (int place = 0; place < order.Length; place++)
				{
					Character racer = race.character[order[place]];
					int before = racer.point;
					// Up past the checkpoint line (ten floors).
					run.OnGameThread(() => racer.pos.Y = 10 * Map.FloorSapalateHeightSize + 20);
					run.Frames(1);
					Assert.Same(racer, race.map.checkPointState[0].index[place]);
					Assert.Equal(racer.PointCheckPointRank[place], racer.point - before);
				}
			});
		}

		[Fact]
		public void LocalPlayersRaceFromTheLobbyToTheResults()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			GameRun.Play(Directory.CreateTempSubdirectory("storage-").FullName, run =>
			{
				run.ToMainMenu();
				// The first Play Game only warns.
				run.Choose(Strings.MainMenu_PlayGame);
				run.WaitForMessage(Strings.MainMenu_FirstPlayWarrning);
				run.Press(Buttons.A);
				run.WaitFor("MainMenuScreen");
				run.Press(Buttons.A);
				run.WaitFor("ModeSelectScreen");
				run.Choose(Strings.ModeSelect_ScoreAttack);
				run.WaitFor("PlayGameScreen");
				run.Choose(Strings.PlayGame_LocalGame);
				// The lobby opens course select at once; Course 1 comes back to it.
				run.WaitFor("CourseSelectRandomCourseScreen");
				run.Press(Buttons.DPadRight);
				run.WaitFor("CourseSelectFixedCourseScreen");
				run.Press(Buttons.A);
				run.WaitFor("JoinPlayerScreen");
				object lobby = run.Screens.Single(s => s.GetType().Name == "JoinPlayerScreen");
				// Course select writes the course when it unloads.
				run.Frames(30);
				Assert.Equal("Course 1", ((GameMain.GameDataList)GameRun.Member(lobby, "dataList")).course.name);

				// Pad One's profile is in; A on pad Two signs a profile in through the Guide and joins.
				run.Press(Buttons.A, 1);
				run.Frames(2);
				object[] slots = ((Array)lobby.GetType().BaseType.GetField("gamers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lobby)).Cast<object>().ToArray();
				Assert.Equal(new Gamer[] { run.Game.currentGamer, Gamer.SignedInGamers[PlayerIndex.Two], null, null }, slots.Select(g => (Gamer)GameRun.Member(g, "gamer")));
				run.Press(Buttons.X, 1);
				Assert.True((bool)GameRun.Member(slots[1], "ready"));
				run.Press(Buttons.B, 1);
				Assert.False((bool)GameRun.Member(slots[1], "ready"));
				run.Press(Buttons.X, 1);
				run.Press(Buttons.X, 0);
				// All ready: CPU avatars fill the empty slots, then the race.
				run.WaitFor("GameMain", 3000);
				GameMain race = run.Screens.OfType<GameMain>().Single();
				run.DrawRaceEvery(100);
				Assert.Equal(new[] { false, false, true, true }, race.gameDataList.chara.Select(c => c.Com));
				Assert.Equal(new[] { run.Game.currentGamer.Gamertag, Gamer.SignedInGamers[PlayerIndex.Two].Gamertag, "COM3", "COM4" }, race.character.Select(c => c.name));
				Assert.Equal(6, race.enemy.Length);

				// The game's own CPU logic climbs for both players: pad Two signs out (its racer
				// becomes a CPU), pad One's racer is handed over as that does.
				run.Press(Buttons.BigButton, 1);
				Assert.True(race.character[1].com);
				run.OnGameThread(() => race.character[0].ChangeComPlayer());
				// Each goal gives the points of its place, the first one ends the run.
				int[] before = race.character.Select(c => c.point).ToArray();
				run.StepUntil(() =>
				{
					foreach (Character c in race.character.Where(c => c.goalDone && before[c.index] != int.MinValue))
					{
						Assert.Equal(GameMain.STATE.Goal, race.state);
						Assert.Equal(c.PointGoalRank[Array.IndexOf(race.map.goalPointState.index, c)], c.point - before[c.index]);
						before[c.index] = int.MinValue;
					}
					foreach (Character c in race.character.Where(c => !c.goalDone))
						before[c.index] = c.point;
					return race.character.All(c => c.goalDone);
				}, 7200);

				// The ceremony: more points first, the others drop, the winner walks up and poses.
				run.StepUntil(() => race.state == GameMain.STATE.ResultBoxtusyuto, 900);
				Assert.Equal(race.character.OrderByDescending(c => c.point).Select(c => c.point), race.characterSort.Select(c => c.point));
				run.StepUntil(() => race.state == GameMain.STATE.ResultWinner, 900);
				Assert.Equal(new[] { false, true, true, true }, race.characterSort.Select(c => c.resultBoxtusyuto));
				run.StepUntil(() => race.state >= GameMain.STATE.ResultEnd, 1800);
				Assert.Equal(120f, race.characterSort[0].pos.Z);
				Assert.True(race.characterSort[0].model.CheckClip("ResultWinner" + race.characterSort[0].resultwinner));
				// Offline the game saves the system data and goes back to the main menu.
				run.WaitFor("MainMenuScreen");
			});
		}
	}
}
