/*
 * Keeps at most one network session alive as a game component. Create closes any earlier session
 * before registering a new one, and the static current field is the state that Create, Close,
 * LeaveSession and InviteAccepted share. Each frame Update pumps the session; once the
 * SessionEnded handler has set a flag, it closes the session and reloads PlayGameScreen with a
 * notice. LeaveSession closes only after the player confirms in a Yes/No box. InviteAccepted drops
 * the current session, joins the invited one asynchronously behind a busy screen, and then opens
 * JoinPlayerScreen or an error screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using BraveFen;
using DorvaBex.Main.Localization;

namespace Main
{
    /// <summary>
    /// 参加中のネットワークセッションを持ち、ゲームの間ずっと更新する。
    /// セッションの終了、確認付きの退出、招待の受諾も扱う。
    /// </summary>
    class NetworkSessionComponent : GameComponent
    {
        // 参加中のセッション (一度に一つ)
        static NetworkSessionComponent current;

        ScreenManager screenManager;
        NetworkSession networkSession;
        bool sessionEnded;

        private NetworkSessionComponent(ScreenManager screenManager, NetworkSession networkSession)
            : base(screenManager.Game)
        {
            this.screenManager = screenManager;
            this.networkSession = networkSession;
            // The session's end is only recorded here as a flag, and Update acts on it.
            networkSession.SessionEnded += delegate { sessionEnded = true; };
        }

        /// <summary>
        /// 作成・参加したセッションをゲームの部品として登録する
        /// </summary>
        public static void Create(ScreenManager screenManager, NetworkSession networkSession)
        {
            // Closing first disposes any previous session, so current never refers to more than
            // one live session.
            Close();
            current = new NetworkSessionComponent(screenManager, networkSession);
            screenManager.Game.Components.Add(current);
        }

        public override void Update(GameTime gameTime)
        {
            if (!sessionEnded)
                networkSession.Update();

            // ホストが終了した、または追い出された
            if (sessionEnded)
            {
                // Close removes this component from the game, so this reload runs once rather than
                // on every later frame.
                Close();
                LoadingScreen.Load(screenManager, false, null, null,
                    new Game01.BackgroundScreen(),
                    new PlayGameScreen(),
                    new MessageBoxOKScreen(Strings.Network_SessionEnded));
            }
        }

        /// <summary>
        /// セッションを破棄して部品から外す
        /// </summary>
        static void Close()
        {
            if (current == null)
                return;
            current.Game.Components.Remove(current);
            current.networkSession.Dispose();
            current = null;
        }

        /// <summary>
        /// 確認してからセッションを抜ける (ホストならセッションを終了する)
        /// </summary>
        public static void LeaveSession(ScreenManager screenManager, PlayerIndex playerIndex)
        {
            // current must be set when this is called, or this line throws. The question differs
            // for host and guest.
            string message = current.networkSession.IsHost ? Strings.Network_EndSessionQ : Strings.Network_LeaveSessionQ;
            // Only the Yes handler is passed. No falls back to MessageBoxYesNoScreen's default,
            // which plays the OK sound and just closes the box, leaving the session open.
            MessageBoxYesNoScreen confirm = new MessageBoxYesNoScreen(message, delegate(object sender, PlayerIndexEventArgs e)
            {
                Program.game.SE_PlayOK();
                Close();
                LoadingScreen.Load(screenManager, false, null, playerIndex,
                    new Game01.BackgroundScreen(),
                    new PlayGameScreen());
            });
            screenManager.AddScreen(confirm, playerIndex);
        }

        /// <summary>
        /// 招待を受けたセッションに参加してロビーへ
        /// </summary>
        public static void InviteAccepted(ScreenManager screenManager, InviteAcceptedEventArgs e)
        {
            // An invite to the session already joined is ignored.
            if (e.IsCurrentSession)
                return;

            PlayerIndex playerIndex = e.Gamer.PlayerIndex;
            // Xbox LIVEの対戦は製品版だけ
            if (Guide.IsTrialMode)
            {
                screenManager.AddScreen(new MessageBoxOKScreen(Strings.ErrorTrialMode), playerIndex);
                return;
            }

            IAsyncResult asyncResult;
            try
            {
                // ChooseGamers yields only the gamer signed in on this pad, or none. A synchronous
                // failure is shown as an error and nothing is closed.
                asyncResult = NetworkSession.BeginJoinInvited(ChooseGamers(NetworkSessionType.PlayerMatch, playerIndex), null, null);
            }
            catch (Exception ex)
            {
                screenManager.AddScreen(new NetworkErrorScreen(ex), playerIndex);
                return;
            }

            NetworkBusyScreen busyScreen = new NetworkBusyScreen(asyncResult);
            // Runs when the busy screen reports completion. A failed join falls back to
            // PlayGameScreen with the error on top.
            busyScreen.OperationCompleted += delegate(object sender, OperationCompletedEventArgs args)
            {
                try
                {
                    NetworkSession session = NetworkSession.EndJoinInvited(args.AsyncResult);
                    // Registering before loading JoinPlayerScreen keeps the joined session updated
                    // while that screen runs.
                    Create(screenManager, session);
                    LoadingScreen.Load(screenManager, false, null, playerIndex,
                        new Game01.BackgroundScreen(),
                        new JoinPlayerScreen(session));
                }
                catch (Exception ex)
                {
                    LoadingScreen.Load(screenManager, false, null, playerIndex,
                        new Game01.BackgroundScreen(),
                        new PlayGameScreen(),
                        new NetworkErrorScreen(ex));
                }
            };
            // 今の画面 (前のセッションも) を閉じてから参加を待つ
            Close();
            // The handler is attached before Close and the load, so completion is never missed.
            LoadingScreen.Load(screenManager, false, null, playerIndex,
                new Game01.BackgroundScreen(),
                busyScreen);
        }

        /// <summary>
        /// セッションにはそのコントローラのゲーマーで参加する
        /// </summary>
        public static IEnumerable<SignedInGamer> ChooseGamers(NetworkSessionType sessionType, PlayerIndex playerIndex)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
            // A pad with nobody signed in gives an empty list.
            if (gamer != null)
                gamers.Add(gamer);
            return gamers;
        }

        /// <summary>
        /// Xbox LIVEを使うセッションか
        /// </summary>
        public static bool IsOnlineSessionType(NetworkSessionType sessionType)
        {
            // Any type other than Local and SystemLink counts as online, e.g. PlayerMatch returns
            // true.
            return sessionType != NetworkSessionType.Local && sessionType != NetworkSessionType.SystemLink;
        }
    }
}
