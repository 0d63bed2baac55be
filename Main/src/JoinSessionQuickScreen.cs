/*
 * Joins the network session with the lowest average round-trip time from a given list, with no
 * selection menu. While it waits, it draws a centred busy message. Each HandleInput call rescans
 * the sessions. Once every session reports quality-of-service data, or ten seconds have passed
 * since construction, it begins an asynchronous join. A NetworkBusyScreen waits for the join, and
 * its completion creates the session component, opens JoinPlayerScreen and disposes the list.
 * Failures show a NetworkErrorScreen.
 */
using BraveFen;
using DorvaBex.Main.Localization;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace Main{
	class JoinSessionQuickScreen : MenuScreen
	{
		AvailableNetworkSessionCollection availableSessions;

		/// <summary>
		/// Started in the constructor, it bounds how long HandleInput waits for quality-of-service
		/// data before joining anyway.
		/// </summary>
		Stopwatch stopWatch;

		public JoinSessionQuickScreen(AvailableNetworkSessionCollection availableSessions)
            : base(Strings.Network_JoinSession)
        {
            this.availableSessions = availableSessions;
            stopWatch = Stopwatch.StartNew();
        }

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			Program.game.spriteBatch.Begin();
			Vector2 originSiz = ScreenManager.FontMenu.MeasureString(Strings.Network_Busy);
			Vector2 origin = originSiz / 2f;
			Vector2 position = new Vector2(Program.game.viewport.Width / 2f, Program.game.viewport.Height / 2f);
			// Position starts at the viewport centre. The text is shifted left by half its width,
			// then the origin is added back, so the text is horizontally centred with its top at
			// mid-height. For a 1280x720 viewport and 200x40 text, position is (640,380), origin
			// is (100,20), and the text spans x 540 to 740 from y 360.
			position.X -= originSiz.X / 2;
			position += origin;
			Program.game.spriteBatch.DrawString(ScreenManager.FontMenu, Strings.Network_Busy, position, Color.White * TransitionAlpha, 0, origin, 1, SpriteEffects.None, 0);
			Program.game.spriteBatch.End();
		}

		public override void HandleInput(AsPad[] input)
		{
            bool isAllSessionsQuarityCollectionAvailable = true;
            // Indexing element 0 requires at least one session. That session stays the choice when
            // no session's round-trip time is below the 1000-second start value.
            AvailableNetworkSession best = availableSessions[0];
            TimeSpan bestAvg = TimeSpan.FromSeconds(1000);
            QualityOfService qos;
            foreach (var session in availableSessions)
            {
                qos = session.QualityOfService;
                if (qos.IsAvailable)
                {
                    if (qos.AverageRoundtripTime < bestAvg)
                    {
                        best = session;
                        bestAvg = qos.AverageRoundtripTime;
                    }
                }
                else
                {
                    isAllSessionsQuarityCollectionAvailable = false;
                }
            }

            // The join waits only for full quality-of-service data or the ten-second limit,
            // whichever comes first.
            if (isAllSessionsQuarityCollectionAvailable || stopWatch.Elapsed > TimeSpan.FromSeconds(10))
            {
                AvailableSessionMenuEntrySelected(best);
            }
		}

		void AvailableSessionMenuEntrySelected(AvailableNetworkSession availableSession)
		{
			try
			{
				// No callback or state is passed, because completion is observed through the busy
				// screen's OperationCompleted event.
				IAsyncResult asyncResult = NetworkSession.BeginJoin(availableSession,null, null);

				// Activity the wait for the operation to
				// complete.
				NetworkBusyScreen busyScreen =
					new NetworkBusyScreen(asyncResult);

				busyScreen.OperationCompleted +=
					JoinSessionOperationCompleted;

				this.ScreenManager.AddScreen(busyScreen,
											 this.ControllingPlayer);
			}
			catch (Exception ex)
			{
				// Display any errors.
				NetworkErrorScreen errorScreen = new NetworkErrorScreen(ex);
				this.ScreenManager.AddScreen(errorScreen, this.ControllingPlayer);
			}
		}

		void JoinSessionOperationCompleted(object sender, OperationCompletedEventArgs e)
		{
			try
			{
				// End the operation.
				NetworkSession session = NetworkSession.EndJoin(e.AsyncResult);
				
				// Create and start the NetworkSessionComponent.
				NetworkSessionComponent.Create(ScreenManager, session);

				// Go to the lobby (the JoinPlayerScreen)
				ScreenManager.AddScreen(new JoinPlayerScreen(session), null);

                // The session list is disposed only after a successful join; the catch path leaves
                // it undisposed.
                availableSessions.Dispose();
			}
			catch (Exception ex)
			{
				NetworkErrorScreen errorScreen = new NetworkErrorScreen(ex,
                                                                        (a, b) =>
                                                                        {
                                                                            // Dismissing the error plays the OK sound and exits
                                                                            // this screen.
                                                                            Program.game.SE_PlayOK();
                                                                            ExitScreen();
                                                                        });
				this.ScreenManager.AddScreen(errorScreen, this.ControllingPlayer);
			}
		}
	}
}
