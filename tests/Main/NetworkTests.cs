// Through the real game and the Net stand-in: score attack over Xbox LIVE (find,
// join, host, lobby, race, results, leave) and the background course and ranking sharing. The
// test plays the other machine with a second session of its own, signed in on pad Two.
// (The accepted invite is in StartTests.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DorvaBex.Main.Localization;
using Main;
using Main.Game01;
using BraveFen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Tests.Main
{
	[Collection("Game")]
	public class NetworkTests
	{
		/// <summary>
		/// Once on, skips every frame's drawing while a race screen is up (its updates go on): the
		/// software renderer's seconds per race frame would make the long waits and presses minutes.
		/// </summary>
		sealed class SkipRaceDraw : GameComponent
		{
			public bool on;

			public SkipRaceDraw(GameStateManagementGame game)
				: base(game)
			{
			}

			public override void Update(GameTime gameTime)
			{
				if (on && ((GameStateManagementGame)Game).screenManager.GetScreens().Any(s => s is GameMain))
					Game.SuppressDraw();
			}
		}

		static bool Has(GameRun run, string screenType)
		{
			return run.Screens.Any(s => s.GetType().Name == screenType);
		}

		/// <summary>Waits for that menu on top, taking input, and chooses the entry.</summary>
		static void Choose(GameRun run, string screenType, string entry)
		{
			run.StepUntil(() =>
			{
				GameScreen top = run.Screens.Last();
				return top.GetType().Name == screenType && top.ScreenState == ScreenState.Active && !top.IsExiting;
			}, what: "no " + screenType + " on top");
			run.Choose(entry);
		}

		/// <summary>A on pad One at the title, a new save, the sharing question answered; then pad Two signs in (out again with its Guide button).</summary>
		static void ToMainMenu(GameRun run, bool sharing)
		{
			run.WaitFor("PressStartScreen");
			run.Press(Buttons.A);
			run.WaitForMessage(Strings.PressStart_CreateNewSaveDataQ);
			run.Answer(true);
			run.WaitForMessage(Strings.PressStart_P2PEnableQ);
			run.Answer(sharing);
			run.WaitFor("MainMenuScreen");
			run.Press(Buttons.Start, 1);
			run.OnGameThread(() => Guide.ShowSignIn(1, false));
			run.Frames(2);
			Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.Two]);
		}

		static NetworkSessionProperties Kind(int kind)
		{
			NetworkSessionProperties properties = new NetworkSessionProperties();
			properties[0] = kind;
			return properties;
		}

		static SignedInGamer[] PadTwo()
		{
			return new[] { Gamer.SignedInGamers[PlayerIndex.Two] };
		}

		/// <summary>The other machine (pad Two) joins the game's Xbox LIVE session of that kind (0 play, 1 sharing).</summary>
		static NetworkSession Join(int kind)
		{
			AvailableNetworkSessionCollection found = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, PadTwo(), Kind(kind), null, null));
			return NetworkSession.EndJoin(NetworkSession.BeginJoin(found.Single(), null, null));
		}

		/// <summary>What the other machine received since its last Update.</summary>
		static List<byte[]> Received(NetworkSession peer)
		{
			peer.Update();
			List<byte[]> packets = new List<byte[]>();
			PacketReader reader = new PacketReader();
			NetworkGamer sender;
			while (peer.LocalGamers[0].IsDataAvailable)
			{
				peer.LocalGamers[0].ReceiveData(reader, out sender);
				packets.Add(reader.ReadBytes(reader.Length));
			}
			return packets;
		}

		static void Send(NetworkSession peer, Action<PacketWriter> write)
		{
			PacketWriter writer = new PacketWriter();
			write(writer);
			peer.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, peer.RemoteGamers[0]);
		}

		static NetworkSession GameSession(GameRun run)
		{
			GameComponent component = run.Game.Components.OfType<GameComponent>().Single(c => c.GetType().Name == "NetworkSessionComponent");
			return (NetworkSession)GameRun.Member(component, "networkSession");
		}

		static bool IsCoursePage(GameScreen screen)
		{
			return screen.GetType().BaseType.Name == "CourseSelectManuBaseScreen" && screen.ScreenState == ScreenState.Active;
		}

		/// <summary>A on the course page the host's lobby opens.</summary>
		static void PickCourse(GameRun run)
		{
			run.StepUntil(() => IsCoursePage(run.Screens.Last()), what: "no course select");
			run.Press(Buttons.A);
			run.StepUntil(() => !Has(run, "CourseSelectScreen"), what: "the course select stays");
		}

		/// <summary>
		/// Both ready: X on pad One, the other machine ready with its start flag (as slot 1), and
		/// once the lobby has closed, its GameReadyData, which the race's load waits for.
		/// </summary>
		static GameMain StartRace(GameRun run, NetworkSession peer)
		{
			run.Press(Buttons.X);
			peer.LocalGamers[0].IsReady = true;
			Send(peer, w => { w.Write(846323); w.Write(1); });
			// Sent earlier, the lobby would read it away when it closes.
			run.StepUntil(() => !Has(run, "JoinPlayerScreen"), 3000, "the lobby does not start the race");
			Send(peer, w => w.Write((byte)GameMain.PacketType.GameReadyData));
			run.StepUntil(() => run.Screens.OfType<GameMain>().Any(m => m.state == GameMain.STATE.Run), what: "no race");
			return run.Screens.OfType<GameMain>().Single();
		}

		[Fact]
		public void ScoreAttackOverXboxLive()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			Guide.SimulateTrialMode = false;
			NetworkSession peer = null;
			try
			{
				GameRun.Play(Directory.CreateTempSubdirectory("storage-").FullName, run =>
				{
					ToMainMenu(run, false);
					SkipRaceDraw skip = new SkipRaceDraw(run.Game);
					run.OnGameThread(() => run.Game.Components.Add(skip));

					// Pad Two hosts a session; it is found, but in play by the time of the join.
					peer = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, PadTwo(), 4, 0, Kind(0), null, null));
					Choose(run, "MainMenuScreen", Strings.MainMenu_PlayGame);
					run.WaitForMessage(Strings.MainMenu_FirstPlayWarrning);
					run.Press(Buttons.A);
					Choose(run, "MainMenuScreen", Strings.MainMenu_PlayGame);
					Choose(run, "ModeSelectScreen", Strings.ModeSelect_ScoreAttack);
					Choose(run, "PlayGameScreen", Strings.PlayGame_XBOXLive);
					run.StepUntil(() => Has(run, "JoinSessionQuickScreen"), what: "no session found");
					peer.StartGame();
					run.WaitForMessage(Strings.ErrorSessionNotJoinable);
					run.Press(Buttons.A);

					// Back in its lobby, it is joined; the game leaves it again from its own lobby.
					peer.EndGame();
					Choose(run, "PlayGameScreen", Strings.PlayGame_XBOXLive);
					run.WaitFor("JoinPlayerScreen");
					Assert.False(GameSession(run).IsHost);
					peer.Update();
					Assert.Single(peer.RemoteGamers);
					run.Press(Buttons.B);
					run.WaitForMessage(Strings.Network_LeaveSessionQ);
					run.Answer(true);
					run.WaitFor("PlayGameScreen");
					peer.Update();
					Assert.Empty(peer.RemoteGamers);
					// Joined again, until the host ends its session.
					Choose(run, "PlayGameScreen", Strings.PlayGame_XBOXLive);
					run.WaitFor("JoinPlayerScreen");
					peer.Dispose();
					run.WaitForMessage(Strings.Network_SessionEnded);
					run.Press(Buttons.A);

					// None found now: the game hosts, and its lobby opens the course select first.
					Choose(run, "PlayGameScreen", Strings.PlayGame_XBOXLive);
					run.WaitFor("JoinPlayerScreen");
					NetworkSession session = GameSession(run);
					Assert.True(session.IsHost);
					PickCourse(run);
					peer = Join(0);
					run.StepUntil(() => session.RemoteGamers.Count == 1, what: "the other machine is not in the lobby");
					// Back on its slot removes it from the session.
					run.Press(Buttons.DPadDown);
					run.Press(Buttons.Back);
					run.WaitForMessage(Strings.Network_Kick_PlayerQ);
					run.Answer(true);
					NetworkSessionEndReason? ended = null;
					peer.SessionEnded += (s, e) => ended = e.EndReason;
					peer.Update();
					Assert.Equal(NetworkSessionEndReason.RemovedByHost, ended);
					run.StepUntil(() => session.RemoteGamers.Count == 0, what: "the removed machine is still in the lobby");
					peer.Dispose();
					peer = Join(0);
					peer.SessionEnded += (s, e) => ended = e.EndReason;
					// Back on the host's own slot invites through the Guide.
					run.Press(Buttons.DPadUp);
					run.Press(Buttons.Back);
					Assert.True(Guide.IsVisible);
					run.StepUntil(() => !Guide.IsVisible, what: "the invite pane stays up");

					// The race, and back to the lobby from the pause menu.
					StartRace(run, peer);
					run.Frames(6);
					Assert.Contains(Received(peer), p => p[0] == (byte)GameMain.PacketType.CharacterData);
					skip.on = true;
					run.Press(Buttons.Start);
					Choose(run, "PauseMenuScreen", Strings.PauseMenu_ReturnToLobby);
					run.WaitForMessage(Strings.PauseMenu_ReturnToLobbyQ);
					run.Answer(true);
					run.WaitFor("JoinPlayerScreen");
					Assert.Equal(NetworkSessionState.Lobby, session.SessionState);

					// Again, to the goal: the results end in the same session's lobby.
					PickCourse(run);
					GameMain main = StartRace(run, peer);
					// A goal record carries the sender's total with the goal points in, and the total stays as sent.
					Send(peer, w =>
					{
						w.Write((byte)((1 << 4) | (int)GameMain.PacketType.GoalData));
						w.Write((byte)1);
						w.Write(1200);
					});
					run.StepUntil(() => main.character[1].goalDone, what: "the goal record is not read");
					Assert.Equal(1200, main.character[1].point);
					MethodInfo goal = typeof(Character).GetMethod("GoalAction", BindingFlags.Instance | BindingFlags.NonPublic);
					run.OnGameThread(() =>
					{
						for (int i = 0; i < main.character.Length; i++)
							if (i != 1)
								goal.Invoke(main.character[i], new object[] { new GameTime(), i });
					});
					// Once the results start, a global record is skipped whole, so the record after
					// it in the same packet is still read.
					run.StepUntil(() => main.state >= GameMain.STATE.Result, what: "no results");
					run.OnGameThread(() => main.character[1].resultwinner = 0);
					Send(peer, w =>
					{
						w.Write((byte)GameMain.PacketType.GlobalData);
						w.Write(unchecked((long)0xF2F2F2F2F2F2F2F2));
						w.Write(0L);
						w.Write(0f);
						w.Write((byte)((1 << 4) | (int)GameMain.PacketType.ResultWinnerData));
						w.Write((byte)2);
					});
					run.StepUntil(() => main.character[1].resultwinner == 2, what: "the record after a skipped global record is lost");
					run.StepUntil(() => Has(run, "JoinPlayerScreen"), 3000, "no lobby after the results");
					Assert.Contains(Received(peer), p => p[0] == (byte)GameMain.PacketType.GameResultData);
					Assert.False(session.IsDisposed);
					Assert.Equal(NetworkSessionState.Lobby, session.SessionState);

					// The host leaves its lobby: the session ends for all.
					run.StepUntil(() => IsCoursePage(run.Screens.Last()), what: "no course select");
					run.Press(Buttons.B);
					run.WaitFor("JoinPlayerScreen");
					run.Press(Buttons.B);
					run.WaitForMessage(Strings.Network_EndSessionQ);
					run.Answer(true);
					run.WaitFor("PlayGameScreen");
					peer.Update();
					Assert.Equal(NetworkSessionEndReason.HostEndedSession, ended);
					run.Press(Buttons.BigButton, 1);
				});
			}
			finally
			{
				Guide.SimulateTrialMode = true;
				if (peer != null)
					peer.Dispose();
			}
		}

		static EditCourseData Course(string name, string creator, string rater, long tick, int evaluation)
		{
			EditCourseData course = new EditCourseData();
			course.SetDefault();
			course.name = name;
			course.creatorName = creator;
			course.courseSharingEnable = true;
			course.floorList = new[] { new EditCourseData.Floor { floorType = 1, editBaseSpeed = 1 } };
			course.onlineRanking.Add(new SystemData.RankingList.Ranking { name = rater, timeTick = tick });
			course.evaluation.Add(new EditCourseData.Evaluation { name = rater, evaluation = evaluation });
			return course;
		}

		static void Poll(Func<bool> done, string what)
		{
			for (int i = 0; i < 100 && !done(); i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(done(), what);
		}

		[Fact]
		public void SharingHostsASessionAndTheCoursesAndRankingsGoRoundTrip()
		{
			if (GameThread.InItsOwnProcess(this))
				return;
			const uint blankKey = 2389610058, rankingKey = 4172800165, courseKey = 1598704524;
			Guide.SimulateTrialMode = false;
			NetworkSession peer = null;
			try
			{
				GameRun.Play(Directory.CreateTempSubdirectory("storage-").FullName, run =>
				{
					// Sharing on: the main menu starts the worker, which finds no sharing session and hosts one.
					ToMainMenu(run, true);
					GameStateManagementGame game = run.Game;
					string me = game.currentGamer.Gamertag;
					run.OnGameThread(() =>
					{
						game.editCourseDataAll.Add(Course("mine", me, me, 100, 1));
						game.editCourseDataAll.Add(Course("theirs", "someone", "someone", 200, 2));
						game.AddRanking(game.systemData.onlineRanking, "tower", "someone", 500, false, 1000);
					});
					Poll(() =>
					{
						AvailableNetworkSessionCollection found = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, PadTwo(), Kind(1), null, null));
						return found.Count == 1 && found[0].OpenPublicGamerSlots == 1;
					}, "no sharing session hosted");
					peer = Join(1);

					// The blank packet asks for the host's data: its ranking, its own and the other's course.
					Send(peer, w => w.Write(blankKey));
					List<byte[]> sent = new List<byte[]>();
					Poll(() =>
					{
						sent.AddRange(Received(peer).Where(p => BitConverter.ToUInt32(p, 0) != blankKey));
						return sent.Count == 3;
					}, "the host did not answer");
					Assert.Equal(new[] { courseKey, courseKey, rankingKey }, sent.Select(p => BitConverter.ToUInt32(p, 0)).OrderBy(k => k));

					// Sent back to a receiver that lacks the other's course and has older entries, they merge.
					run.OnGameThread(() =>
					{
						game.editCourseDataAll.RemoveAt(1);
						EditCourseData mine = game.editCourseDataAll[0];
						mine.onlineRanking[0] = new SystemData.RankingList.Ranking { name = me, timeTick = 300 };
						mine.evaluation[0] = new EditCourseData.Evaluation { name = me, evaluation = -1 };
						mine.dataIndex = 3;
						game.editCourseDataAll[0] = mine;
						game.systemData.onlineRanking.Clear();
						game.AddRanking(game.systemData.onlineRanking, "tower", "someone", 900, false, 1000);
						game.editCourseDataAllUpdateIndex.Clear();
					});
					foreach (byte[] packet in sent)
						Send(peer, w => w.Write(packet));
					Poll(() => game.editCourseDataAll.Count == 2 && game.editCourseDataAllUpdateIndex.Count == 2
						&& game.systemData.onlineRanking[0].ranking[0].timeTick == 500, "not merged");

					EditCourseData merged = game.editCourseDataAll[0], added = game.editCourseDataAll[1];
					Assert.Equal(100, merged.onlineRanking.Single().timeTick);
					Assert.Equal(1, merged.evaluation.Single().evaluation);
					Assert.Equal(3, merged.dataIndex);
					Assert.False(merged.newFlag);
					Assert.Null(merged.courseSharingName);
					Assert.Equal("theirs", added.name);
					Assert.True(added.newFlag);
					Assert.Equal(PadTwo()[0].Gamertag, added.courseSharingName);
					Assert.Single(game.systemData.onlineRanking.Single().ranking);
					Assert.Equal(new[] { 0, 1 }, game.editCourseDataAllUpdateIndex.OrderBy(i => i));
					run.Press(Buttons.BigButton, 1);
				});
			}
			finally
			{
				Guide.SimulateTrialMode = true;
				if (peer != null)
					peer.Dispose();
			}
		}
	}
}
