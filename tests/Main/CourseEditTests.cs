// Through the real game (GameRun): the course editor, racing and rating an edit
// course, the shared courses; and the rules they rest on (Map's floor-list edits, the file number
// of a new course, the evaluation total).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using DorvaBex.Main.Localization;
using Main;
using Main.Game01;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using BraveFen;
using Xunit;

namespace Tests.Main
{
	[Collection("Game")]
	public class CourseEditTests
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		// Pad One's gamertag in the GamerServices stand-in.
		static readonly string Me = Environment.UserName + "1";

		static string NewFolder()
		{
			return Directory.CreateTempSubdirectory("storage-").FullName;
		}

		static string SaveFile(string folder, string name)
		{
			return Path.Combine(folder, SystemData.DISPLAY_NAME, name);
		}

		static EditCourseData LoadCourse(string folder, int n)
		{
			using (FileStream stream = File.OpenRead(SaveFile(folder, string.Format(EditCourseData.FILE_NAME, n))))
				return (EditCourseData)new XmlSerializer(typeof(EditCourseData)).Deserialize(stream);
		}

		static void SaveCourse(string folder, EditCourseData course)
		{
			using (FileStream stream = File.Create(SaveFile(folder, string.Format(EditCourseData.FILE_NAME, course.dataIndex))))
				new XmlSerializer(typeof(EditCourseData)).Serialize(stream, course);
		}

		static string[] CourseFiles(string folder)
		{
			return Directory.GetFiles(Path.Combine(folder, SystemData.DISPLAY_NAME), "editcourse*").Select(Path.GetFileName).Order().ToArray();
		}

		/// <summary>Types on the Guide keyboard (the game window's text input), then Enter.</summary>
		static void Type(GameRun run, string text)
		{
			MethodInfo raise = typeof(GameWindow).GetMethod("OnTextInput", All);
			run.OnGameThread(() =>
			{
				foreach (char c in text)
					raise.Invoke(run.Game.Window, new object[] { new TextInputEventArgs(c, c == '\b' ? Keys.Back : Keys.None) });
				raise.Invoke(run.Game.Window, new object[] { new TextInputEventArgs('\r', Keys.Enter) });
			});
			run.Frames(2);
		}

		/// <summary>Steps until the screen of that class on the stack is a new one (the menu reloaded after a save).</summary>
		static void WaitForNew(GameRun run, string screenType)
		{
			object old = run.Screens.LastOrDefault(s => s.GetType().Name == screenType);
			for (int i = 0; i < 1200 && run.Screens.LastOrDefault(s => s.GetType().Name == screenType) == old; i++)
				run.Frames(1);
			run.WaitFor(screenType);
		}

		/// <summary>Moves the top menu's cursor down to the entry with this text.</summary>
		static void Select(GameRun run, string text)
		{
			for (int i = 0; i < 20 && run.SelectedEntry() != text; i++)
				run.Press(Buttons.DPadDown);
			Assert.Equal(text, run.SelectedEntry());
		}

		static GameMain Editor(GameRun run)
		{
			return run.Screens.OfType<GameMain>().Single();
		}

		/// <summary>Steps until the editor's insert cursor (which follows the scroll as the map is drawn) is on that floor.</summary>
		static void Cursor(GameRun run, int floor)
		{
			for (int i = 0; i < 300 && Editor(run).editFloorInsertCursor != floor; i++)
				run.Frames(1);
			Assert.Equal(floor, Editor(run).editFloorInsertCursor);
		}

		/// <summary>Holds the left stick down until the editor has scrolled to the bottom: the cursor on floor 1.</summary>
		static void ScrollToBottom(GameRun run)
		{
			IntPtr pad = ((IntPtr[])typeof(GameRun).GetField("pads", All).GetValue(run))[0];
			// SDL's left Y axis points down; half way presses no direction button.
			SDL_JoystickSetVirtualAxis(pad, 1, 16384);
			for (int i = 0; i < 300 && Editor(run).camera.scrollPos.Y > 0; i++)
				run.Frames(1);
			SDL_JoystickSetVirtualAxis(pad, 1, 0);
			for (int i = 0; i < 100 && GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y != 0; i++)
				run.Frames(1);
			Cursor(run, 1);
		}

		[DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

		static void AssertFloor(EditCourseData.Floor floor, int type, float speed, float rotation)
		{
			Assert.Equal(type, floor.floorType);
			Assert.Equal(speed, floor.editBaseSpeed, 4);
			Assert.Equal(rotation, floor.editOffsetRotY, 4);
		}

		[Fact]
		public void CourseEditorCreatesEditsSavesAndManagesCourses()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			string folder = NewFolder();
			float turn = MathHelper.ToRadians(5.625f);
			GameRun.Play(folder, run =>
			{
				run.ToMainMenu();
				run.DrawRaceEvery(30);
				run.Choose(Strings.MainMenu_CourseEdit);
				run.WaitFor("CourseEditScreen");

				// An empty name creates nothing; a long name, then a character the menu font lacks,
				// each show their error and reopen the keyboard with the name.
				run.Choose(Strings.CourseEdit_NewCourse);
				Type(run, "");
				run.Press(Buttons.A);
				Type(run, new string('a', 33));
				run.WaitForMessage(string.Format(Strings.CourseEdit_NewCourseNameLengthError, 32));
				run.Press(Buttons.A);
				Type(run, new string('\b', 33) + "Tow\u00e9r");
				run.WaitForMessage(Strings.CourseEdit_NewCourseNameCharError);
				run.Press(Buttons.A);
				Type(run, "\b\ber");
				WaitForNew(run, "CourseEditScreen");
				Assert.Equal(new[] { "editcourse0.bin" }, CourseFiles(folder));
				Assert.Equal("Tower", LoadCourse(folder, 0).name);

				// The editor: [start, goal], the cursor on the goal (1), the palette on floor type 0.
				run.Choose("Tower");
				run.WaitFor("GameMain");
				Cursor(run, 1);
				// Insert type 0 and remove it: [S, G].
				run.Press(Buttons.A);
				run.Press(Buttons.A);
				Cursor(run, 2);
				ScrollToBottom(run);
				run.Press(Buttons.Y);
				Cursor(run, 1);
				// Range start here; insert type 1, speed +0.1, turn right; range end above it: [S, 1*, G].
				run.Press(Buttons.LeftShoulder);
				run.Press(Buttons.DPadRight);
				run.Press(Buttons.A);
				run.Press(Buttons.DPadUp);
				run.Press(Buttons.RightShoulder);
				run.Press(Buttons.A);
				Cursor(run, 2);
				run.Press(Buttons.RightShoulder);
				// Copy 1*, paste it above: [S, 1*, 1*, G].
				run.Press(Buttons.B);
				run.Choose(Strings.CourseEdit_Copy);
				run.Press(Buttons.B);
				run.Choose(Strings.CourseEdit_Paste);
				Cursor(run, 3);
				// Insert type 0 on top and cut it: [S, 1*, 1*, G], the cursor on the second 1*.
				run.Press(Buttons.LeftShoulder);
				run.Press(Buttons.DPadLeft);
				run.Press(Buttons.A);
				run.Press(Buttons.A);
				Cursor(run, 4);
				run.Press(Buttons.RightShoulder);
				run.Press(Buttons.B);
				run.Choose(Strings.CourseEdit_Cut);
				Cursor(run, 2);
				// Delete the first 1*, paste the 0 in its place: [S, 0, 1*, G].
				run.Press(Buttons.RightShoulder);
				ScrollToBottom(run);
				run.Press(Buttons.LeftShoulder);
				run.Press(Buttons.B);
				run.Choose(Strings.CourseEdit_Delete);
				run.Press(Buttons.B);
				run.Choose(Strings.CourseEdit_Paste);

				// Save & quit writes the course.
				run.Press(Buttons.Start);
				run.Choose(Strings.PauseMenu_SaveAndQuitEdit);
				run.WaitForMessage(Strings.PauseMenu_QuitEditQ);
				run.Answer(true);
				run.WaitFor("MainMenuScreen");
				EditCourseData.Floor[] floors = LoadCourse(folder, 0).floorList;
				Assert.Equal(2, floors.Length);
				AssertFloor(floors[0], 0, 1, 0);
				AssertFloor(floors[1], 1, 1.1f, turn);

				// Quit without saving leaves the course as it was.
				string saved = File.ReadAllText(SaveFile(folder, "editcourse0.bin"));
				run.Choose(Strings.MainMenu_CourseEdit);
				run.WaitFor("CourseEditScreen");
				run.Choose("Tower");
				run.WaitFor("GameMain");
				Cursor(run, 1);
				run.Press(Buttons.A);
				run.Press(Buttons.A);
				Cursor(run, 2);
				run.Press(Buttons.Start);
				run.Choose(Strings.PauseMenu_QuitEditWithoutSaving);
				run.WaitForMessage(Strings.PauseMenu_QuitEditQ);
				run.Answer(true);
				run.WaitFor("MainMenuScreen");
				Assert.Equal(saved, File.ReadAllText(SaveFile(folder, "editcourse0.bin")));

				// X: copy to a new file, rename the copy, its property, delete it.
				run.Choose(Strings.MainMenu_CourseEdit);
				run.WaitFor("CourseEditScreen");
				Select(run, "Tower");
				run.Press(Buttons.X);
				run.Choose(Strings.CourseEdit_Copy);
				Type(run, "\b\b\b\b\bSpire");
				WaitForNew(run, "CourseEditScreen");
				Assert.Equal("Spire", LoadCourse(folder, 1).name);
				Assert.Equal(2, LoadCourse(folder, 1).floorList.Length);
				Select(run, "Spire");
				run.Press(Buttons.X);
				run.Choose(Strings.CourseEdit_Rename);
				Type(run, "\b\b\b\b\bPeak");
				WaitForNew(run, "CourseEditScreen");
				Assert.Equal("Peak", LoadCourse(folder, 1).name);
				Select(run, "Peak");
				run.Press(Buttons.X);
				run.Choose(Strings.CourseEdit_Property);
				run.WaitFor("CourseEditPropertyScreen");
				run.Press(Buttons.B);
				run.Press(Buttons.X);
				run.Choose(Strings.CourseEdit_Delete);
				run.WaitForMessage(string.Format(Strings.CourseEdit_DeleteCourse, "Peak"));
				run.Answer(true);
				WaitForNew(run, "CourseEditScreen");
				Assert.Equal(new[] { "editcourse0.bin" }, CourseFiles(folder));
			});

			// Sharing (full game, with sharing on): four courses are shared already.
			string systemBin = SaveFile(folder, SystemData.FILE_NAME);
			File.WriteAllText(systemBin, File.ReadAllText(systemBin).Replace("<p2pShare>false</p2pShare>", "<p2pShare>true</p2pShare>"));
			EditCourseData shared = LoadCourse(folder, 0);
			shared.courseSharingEnable = true;
			for (shared.dataIndex = 1; shared.dataIndex <= 4; shared.dataIndex++)
			{
				shared.name = "Shared" + shared.dataIndex;
				SaveCourse(folder, shared);
			}
			Guide.SimulateTrialMode = false;
			try
			{
				GameRun.Play(folder, run =>
				{
					run.ToMainMenu();
					run.Choose(Strings.MainMenu_CourseEdit);
					run.WaitFor("CourseEditScreen");
					// A fifth is refused; one is turned off, then Tower on (asked first).
					Select(run, "Tower");
					run.Press(Buttons.Y);
					run.WaitForMessage(string.Format(Strings.CourseEdit_CourseSharingMaxError, 4));
					run.Press(Buttons.A);
					Select(run, "Shared1");
					run.Press(Buttons.Y);
					Select(run, "Tower");
					run.Press(Buttons.Y);
					run.WaitForMessage(Strings.CourseEdit_CourseSharingEnableQ);
					run.Answer(true);
					run.Press(Buttons.B);
					run.WaitFor("MainMenuScreen");
				});
			}
			finally
			{
				Guide.SimulateTrialMode = true;
			}
			Assert.True(LoadCourse(folder, 0).courseSharingEnable);
			Assert.False(LoadCourse(folder, 1).courseSharingEnable);
		}

		/// <summary>A course of another player's, as GameStateManagementGame's sharing merge stores a received one.</summary>
		static EditCourseData Received(int dataIndex, string name, int evaluation)
		{
			return new EditCourseData
			{
				majorVersion = GameStateManagementGame.majorVersion, minorVersion = GameStateManagementGame.minorVersion,
				uniqueKey = 1000 + dataIndex, newFlag = true, dataIndex = dataIndex, creatorName = "Friend", courseSharingName = "Friend", name = name,
				floorList = new[] { new EditCourseData.Floor { floorType = 0, editBaseSpeed = 1 } },
				localRanking = new List<SystemData.RankingList.Ranking>(), onlineRanking = new List<SystemData.RankingList.Ranking>(),
				evaluation = new List<EditCourseData.Evaluation> { new EditCourseData.Evaluation { name = "Friend", evaluation = evaluation } },
			};
		}

		static string NewFolderWith(params EditCourseData[] courses)
		{
			string folder = NewFolder();
			Directory.CreateDirectory(Path.Combine(folder, SystemData.DISPLAY_NAME));
			foreach (EditCourseData course in courses)
				SaveCourse(folder, course);
			return folder;
		}

		[Fact]
		public void SavedCourseIsRacedAndAnotherPlayersCourseRated()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			EditCourseData tower = Received(0, "Tower", 0);
			tower.creatorName = Me;
			tower.courseSharingName = null;
			tower.evaluation.Clear();
			tower.floorList = new[] { new EditCourseData.Floor { floorType = 1, editBaseSpeed = 1.1f }, new EditCourseData.Floor { floorType = 0, editBaseSpeed = 1 } };
			string folder = NewFolderWith(tower, Received(1, "Alpha", 1));
			Guide.SimulateTrialMode = false;
			try
			{
				GameRun.Play(folder, run =>
				{
					run.ToMainMenu();
					// The first Play Game warns once; then Time Attack.
					run.Choose(Strings.MainMenu_PlayGame);
					run.WaitForMessage(Strings.MainMenu_FirstPlayWarrning);
					run.Press(Buttons.A);
					for (int i = 0; i < 100 && run.Screens.Last() is MessageBoxScreen; i++)
						run.Frames(1);
					run.Choose(Strings.MainMenu_PlayGame);
					run.WaitFor("ModeSelectScreen");
					run.Choose(Strings.ModeSelect_TimeAttack);
					run.WaitFor("CourseSelectScreen");
					// Others' courses come last in the carousel, own edit courses before them.
					Func<string> page = () =>
					{
						GameScreen top = run.Screens.Last();
						return top.GetType().Name == "CourseSelectEditCourseScreen" ? run.Game.editCourseDataAll[(int)GameRun.Member(top, "courseIndex")].name : null;
					};
					for (int i = 0; i < 60 && page() != "Alpha"; i++)
						run.Press(Buttons.DPadLeft);
					Assert.Equal("Alpha", page());
					run.Press(Buttons.Start);
					run.Choose("+2");
					run.Press(Buttons.DPadLeft);
					Assert.Equal("Tower", page());

					// The race on Tower's floors; the game's CPU logic climbs for the player.
					run.DrawRaceEvery(30);
					run.Press(Buttons.A);
					run.WaitFor("GameMain");
					GameMain race = Editor(run);
					Assert.Equal(new[] { Map.FloorType.FloorStart, Map.FloorType.Floor00_01, Map.FloorType.Floor00_00, Map.FloorType.FloorGoal }, race.map.floorList.Select(f => f.type));
					run.OnGameThread(() => race.character[0].ChangeComPlayer());
					for (int i = 0; i < 7200 && race.state < GameMain.STATE.Goal; i++)
						run.Frames(1);
					long time = race.gameTimeTotal.Ticks;
					Assert.True(time > 0);
					for (int i = 0; i < 600 && run.Screens.OfType<GameMain>().Any(); i++)
						run.Frames(1);
					run.WaitFor("CourseSelectEditCourseScreen");
					Assert.Equal((run.Game.currentGamer.Gamertag, time), LoadCourse(folder, 0).localRanking.Select(r => (r.name, r.timeTick)).Single());
				});
			}
			finally
			{
				Guide.SimulateTrialMode = true;
			}
			// Saved when the race began.
			Assert.Equal(new[] { (Me, 2), ("Friend", 1) }, LoadCourse(folder, 1).evaluation.Select(e => (e.name, e.evaluation)));
		}

		[Fact]
		public void SharedCoursesAreRatedDeletedAndSaved()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			string folder = NewFolderWith(Received(0, "Beta", 0), Received(1, "Alpha", 2));
			GameRun.Play(folder, run =>
			{
				run.ToMainMenu();
				run.Choose(Strings.MainMenu_CourseSharing);
				run.WaitFor("SharedCourseScreen");
				// The screen warns once, at its first input. Courses are listed by rating.
				run.WaitForMessage(Strings.SharedCourse_FirstWarrning);
				run.Press(Buttons.A);
				Assert.Equal("Alpha", run.SelectedEntry());
				run.Press(Buttons.Start);
				run.Choose("-3");
				run.Press(Buttons.X);
				run.Choose(Strings.SharedCourse_Help);
				run.WaitForMessage(Strings.SharedCourse_FirstWarrning);
				run.Press(Buttons.A);
				run.Press(Buttons.X);
				run.Choose(Strings.SharedCourse_Property);
				run.WaitFor("CourseEditPropertyScreen");
				run.Press(Buttons.B);
				Select(run, "Beta");
				run.Press(Buttons.X);
				run.Choose(Strings.SharedCourse_Delete);
				run.WaitForMessage(string.Format(Strings.CourseEdit_DeleteCourse, "Beta"));
				run.Answer(true);
				WaitForNew(run, "SharedCourseScreen");
				run.Press(Buttons.B);
				run.WaitFor("MainMenuScreen");
			});
			Assert.Equal(new[] { "editcourse1.bin" }, CourseFiles(folder));
			Assert.Equal(-1, LoadCourse(folder, 1).GetEvaluationTotal());
		}

		[Fact]
		public void FloorListEditsKeepStartGoalAndCapacity()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			EditCourseData big = Received(0, "Big", 0);
			big.creatorName = Me;
			big.courseSharingName = null;
			big.evaluation.Clear();
			// 297 floors of size 1: the capacity (a total under 300) leaves room for two more.
			big.floorList = Enumerable.Repeat(new EditCourseData.Floor { floorType = 0, editBaseSpeed = 1 }, 297).ToArray();
			string folder = NewFolderWith(big);
			GameRun.Play(folder, run =>
			{
				run.ToMainMenu();
				run.DrawRaceEvery(30);
				run.Choose(Strings.MainMenu_CourseEdit);
				run.WaitFor("CourseEditScreen");
				run.Choose("Big");
				run.WaitFor("GameMain");
				Map map = Editor(run).map;
				Func<Map.FloorType[]> ends = () => new[] { map.floorList[0].type, map.floorList[map.floorListEnd].type, map.floorList.Last().type };
				Map.FloorType[] startGoal = { Map.FloorType.FloorStart, Map.FloorType.FloorGoal, Map.FloorType.FloorGoal };
				List<EditCourseData.Floor> three = Enumerable.Repeat(new EditCourseData.Floor { floorType = 1, editBaseSpeed = 1 }, 3).ToList();
				run.OnGameThread(() =>
				{
					Assert.Equal(298, map.floorListEnd);
					// Not at the start, nor past the goal; right before the goal is fine.
					Assert.False(map.InsertFloorList(0, Map.FloorType.Floor00_01));
					Assert.False(map.InsertFloorList(299, Map.FloorType.Floor00_01));
					Assert.True(map.InsertFloorList(298, Map.FloorType.Floor00_01));
					Assert.Equal(298, map.floorListTotalSize);
					// Of three, the one that would reach 300 is left out; then nothing fits.
					map.InsertFloorList(1, three);
					Assert.Equal(299, map.floorListTotalSize);
					Assert.Equal(300, map.floorListEnd);
					Assert.False(map.InsertFloorList(1, Map.FloorType.Floor00_00));
					// The start and the goal are never removed; a range stops at the goal.
					Assert.False(map.RemoveFloorList(0));
					Assert.False(map.RemoveFloorList(300));
					Assert.True(map.RemoveFloorList(1));
					Assert.True(map.RemoveFloorList(295, 10));
					Assert.Equal(295, map.floorListEnd);
					Assert.Equal(294, map.floorListTotalSize);
					Assert.Equal(startGoal, ends());
					Assert.Equal(296, map.floorList.Count);
				});
			});
		}

		[Fact]
		public void NewCourseFileIsNumberedOnePastTheHighest()
		{
			string folder = Path.Combine(NewFolder(), SystemData.DISPLAY_NAME);
			StorageDevice.RootFolder = Path.GetDirectoryName(folder);
			StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(PlayerIndex.One, null, null));
			StorageContainer container = device.EndOpenContainer(device.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null));
			object screen = Activator.CreateInstance(typeof(GameMain).Assembly.GetType("Main.Game01.EditCourseDataAutoSaveScreen"), PlayerIndex.One, new EditCourseData(), null);
			screen.GetType().GetField("storageSaveLoadContainer", All).SetValue(screen, container);
			Func<int, int> newIndex = dataIndex =>
			{
				object[] args = { new EditCourseData { dataIndex = dataIndex } };
				screen.GetType().GetMethod("GetNewIndex", All).Invoke(screen, args);
				return ((EditCourseData)args[0]).dataIndex;
			};
			Assert.Equal(0, newIndex(-1));
			// Gaps are not reused; a name without a number is passed over.
			foreach (string name in new[] { "editcourse0.bin", "editcourse5.bin", "editcourseX.bin" })
				File.WriteAllText(Path.Combine(folder, name), "");
			Assert.Equal(6, newIndex(-1));
			// A course with a number keeps it.
			Assert.Equal(3, newIndex(3));
		}

		[Fact]
		public void EvaluationTotalSumsTheRatingsAndShowsItsSign()
		{
			EditCourseData course = new EditCourseData();
			Assert.Equal(0, course.GetEvaluationTotal());
			Assert.Equal("0", course.GetEvaluationTotalString());
			course.evaluation = new List<EditCourseData.Evaluation> { new EditCourseData.Evaluation { evaluation = 3 }, new EditCourseData.Evaluation { evaluation = 2 } };
			Assert.Equal(5, course.GetEvaluationTotal());
			Assert.Equal("+5", course.GetEvaluationTotalString());
			course.evaluation.Add(new EditCourseData.Evaluation { evaluation = -3 });
			course.evaluation.Add(new EditCourseData.Evaluation { evaluation = -3 });
			Assert.Equal("-1", course.GetEvaluationTotalString());
		}
	}
}
