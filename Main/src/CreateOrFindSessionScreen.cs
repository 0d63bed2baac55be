/*
 * Finds a network game session of the given type and joins it, or creates one when none is found.
 * On its first active update it starts the search through Run, which shows a busy screen while the
 * asynchronous call runs and an error screen if it throws. When this screen becomes active again
 * later, it loads the play screen instead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using BraveFen;

namespace Main
{
	/// <summary>
	/// システムリンク / Xbox LIVEのセッションを探して参加する。見つからなければ作る。
	/// 見つかったセッションにはJoinSessionQuickScreenが参加し、どちらもロビー (JoinPlayerScreen) へ進む。
	/// </summary>
	class CreateOrFindSessionScreen : GameScreen
	{
		// ロビーの枠の数
		const int MaxGamers = 4;

		NetworkSessionType sessionType;
		bool started;

		public CreateOrFindSessionScreen(NetworkSessionType sessionType)
		{
			this.sessionType = sessionType;
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			// 上に待機・エラー・参加・ロビーの画面がある間は待つ
			if (!IsActive)
				return;

			// started is set before the search begins, so when the screens added on top close and
			// this one is active again, the else branch returns to the play screen instead of
			// searching again.
			if (!started)
			{
				started = true;
				Run(delegate { return NetworkSession.BeginFind(sessionType, NetworkSessionComponent.ChooseGamers(sessionType, ControllingPlayer.Value), GameProperties(), null, null); },
					FindCompleted);
			}
			else
			{
				// 参加も作成もできずに戻ってきた
				LoadingScreen.Load(ScreenManager, false, null, ControllingPlayer,
					new Game01.BackgroundScreen(),
					new PlayGameScreen());
			}
		}

		void FindCompleted(IAsyncResult asyncResult)
		{
			AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(asyncResult);
			if (availableSessions.Count > 0)
			{
				ScreenManager.AddScreen(new JoinSessionQuickScreen(availableSessions), ControllingPlayer);
				return;
			}
			availableSessions.Dispose();

			// The session is created with the same gamers and properties used for the search, 4
			// slots and 0 private slots, so later searches with GameProperties can find it.
			Run(delegate { return NetworkSession.BeginCreate(sessionType, NetworkSessionComponent.ChooseGamers(sessionType, ControllingPlayer.Value), MaxGamers, 0, GameProperties(), null, null); },
				CreateCompleted);
		}

		void CreateCompleted(IAsyncResult asyncResult)
		{
			NetworkSession session = NetworkSession.EndCreate(asyncResult);
			NetworkSessionComponent.Create(ScreenManager, session);
			ScreenManager.AddScreen(new JoinPlayerScreen(session), null);
		}

		/// <summary>
		/// 非同期処理の完了をNetworkBusyScreenで待ち、失敗はNetworkErrorScreenで知らせる
		/// </summary>
		void Run(Func<IAsyncResult> begin, Action<IAsyncResult> end)
		{
			// begin() runs inside this try, so a failure to start shows the error screen at once.
			// A failure in end is caught inside the completion handler.
			try
			{
				NetworkBusyScreen busyScreen = new NetworkBusyScreen(begin());
				busyScreen.OperationCompleted += delegate(object sender, OperationCompletedEventArgs e)
				{
					try
					{
						end(e.AsyncResult);
					}
					catch (Exception ex)
					{
						ScreenManager.AddScreen(new NetworkErrorScreen(ex), ControllingPlayer);
					}
				};
				ScreenManager.AddScreen(busyScreen, ControllingPlayer);
			}
			catch (Exception ex)
			{
				ScreenManager.AddScreen(new NetworkErrorScreen(ex), ControllingPlayer);
			}
		}

		/// <summary>
		/// 対戦のセッション (プロパティ0が1のコース共有のセッションとは別)
		/// </summary>
		static NetworkSessionProperties GameProperties()
		{
			NetworkSessionProperties properties = new NetworkSessionProperties();
			// Both the search and the create call use this value, so only sessions whose property
			// 0 is 0 are found.
			properties[0] = 0;
			return properties;
		}
	}
}
