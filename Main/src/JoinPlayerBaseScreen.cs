/*
 * Runs the pre-game lobby for four player slots, either for local controllers when no
 * NetworkSession is given or for the gamers of a session. Sign-in and GamerJoined events place a
 * gamer in a slot and start an asynchronous profile request. DrawFrame polls that request and then
 * the avatar description request, and hands each finished slot to one shared static worker thread
 * through threadGamer, threadRun and three ManualResetEvents. HandleInput steps through
 * CourseSelect, Normal, ComBirth, ComWait and GoNext: empty slots become computer players, and at
 * the end all four slots are copied into a GameDataList for GameMain. Online, the host sends a
 * seed and four random avatar descriptions to each joiner, and each machine sends a StartFlag
 * packet per local gamer. LoadContent must run before Update, Draw or HandleInput, since it
 * creates the slots and the worker that UnloadContent stops.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using BraveFen;

namespace Main
{
	/// <summary>
	/// 参加プレイヤー一覧
	/// </summary>
	class JoinPlayerBaseScreen : MenuScreen
	{
        /// <summary>
        /// Created empty in LoadContent. In the GoNext state its chara array gets one CharacterData
        /// per slot, and the whole list is passed to GameMain.
        /// </summary>
        public Main.Game01.GameMain.GameDataList dataList;

		/// <summary>
		/// Null means offline local play, and almost every method branches on this. Online code
		/// also checks IsDisposed, because the session can be disposed while the screen is still
		/// shown.
		/// </summary>
		private NetworkSession networkSession;
		/// <summary>
		/// One writer is reused for every packet this screen sends: AvatarData from the host and
		/// StartFlag from each local gamer.
		/// </summary>
		private PacketWriter packetWriter;
		/// <summary>
		/// Every incoming packet is read into this one reader, both in Update and in the drain loop
		/// of UnloadContent.
		/// </summary>
		private PacketReader packetReader;

        /// <summary>
        /// Drawn from Program.game.random in the constructor and replaced by the host's value when
        /// an AvatarData packet arrives. The host writes its own value into each AvatarData packet
        /// it sends.
        /// </summary>
        private int randomSeed;
		/// <summary>
		/// Set once an AvatarData packet has been read. Online, a local gamer's X press to become
		/// ready is refused with the NG sound until this is true.
		/// </summary>
		private bool avatarDataReceived = false;

		// Textures for drawing avatars.
		Texture2D textureFrame;
		Texture2D textureCursor;
		Texture2D textureChatAble, textureChatMute, textureChatTalking;
		Texture2D textureLocal, textureReady;

        //パケット種別
        private enum PacketType
        {
            /// <summary>
            /// Written as the first Int32 of each packet and read back in Update to choose how the
            /// rest of the packet is parsed.
            /// </summary>
            AvatarData = 486348,
            StartFlag = 846323,
            CourseSharingData = 656884,
        }

        /// <summary>
        /// Lobby phase, checked by HandleInput on every call. DrawFrame shows key hints and the
        /// online cursor only in Normal.
        /// </summary>
        public enum STATE
        {
            CourseSelect,	//コース選択中
            Normal,			//選択無し
            ComBirth,		//COM誕生
            ComWait,		//COM入るまで待つ
            GoNext,			//次へ行くよ
        }
        /// <summary>
        /// As a field it starts at the enum's zero value, CourseSelect. The first HandleInput call
        /// therefore opens CourseSelectScreen (offline or on the host) and then switches to Normal.
        /// </summary>
        private STATE state;

        /// <summary>
        /// Per-slot record, and gamers holds four of them. Offline, the slot index is the
        /// controller's PlayerIndex. Online, it is the join order, and records are shifted down
        /// when a gamer leaves.
        /// </summary>
        public class GamerInfo
        {
            /// <summary>
            /// Offline, a SignedIn event stores the profile here, but the slot only takes part once
            /// LocalGamerParticipate copies it into gamer.
            /// </summary>
            public SignedInGamer gamerReady = null;			//ゲーマー (ログインしていない状態だとゲーマーはnullになる)

            /// <summary>
            /// Code compares these values with less-than and greater-than, so the declaration order
            /// none, getProfile, getAvatarDescription, done is part of the logic.
            /// </summary>
            public enum STATE
            {
                none,
                getProfile,
                getAvatarDescription,
                done,
            }
            public STATE syncState = STATE.none;

            /// <summary>
            /// Holds the IAsyncResult of the request the current sync state waits for. That is
            /// BeginGetProfile while in getProfile and AvatarDescription.BeginGetFromGamer while in
            /// getAvatarDescription. AvatarCreate passes it to EndGetFromGamer.
            /// </summary>
            public IAsyncResult syncResult;
            //ゲーマー情報
            public Gamer gamer = null;					//ゲーマー情報
            /// <summary>
            /// For a slot with a gamer, gamerProfile, gamerIcon and gamertag are filled in one step
            /// in DrawFrame when the profile request completes. Any state past getProfile can
            /// therefore draw them.
            /// </summary>
            public GamerProfile gamerProfile = null;	//ゲーマープロファイル
            public Texture2D gamerIcon = null;			//ゲーマーの顔写真
            public string gamertag;					//ゲーマーネーム

            /// <summary>
            /// Bytes of a random avatar created in LoadContent for every slot. Guests and computer
            /// slots build their avatar from it. Online, the host's AvatarData packet overwrites
            /// all four, so every machine holds the same bytes.
            /// </summary>
            public byte[] RandomDescriptionData = null;

            /// <summary>
            /// Description, Renderer and Animation are assigned by AvatarCreate. Draw uses Renderer
            /// and Animation once syncState reaches done, and HandleInput counts an occupied slot
            /// as ready only when Renderer is non-null.
            /// </summary>
            public AvatarAnimation Animation = null;		//アニメーション
            public AvatarDescription Description = null;	//アバターデスクリプション
            public AvatarRenderer Renderer = null;		//アバターレンダー
            /// <summary>
            /// world is a translation chosen by slot index from the same four-entry table used in
            /// LoadContent, LocalGamerParticipate, NetworkSession_GamerJoined and
            /// NetworkSession_GamerLeft. camera is created per slot in LoadContent.
            /// </summary>
            public Matrix world;							//アバター表示位置
            public AsCamera camera;						//カメラ

            /// <summary>
            /// Changed only through SetReady, which also rebuilds that slot's key hints.
            /// </summary>
            public bool ready;			//準備完了
            /// <summary>
            /// Set when a StartFlag packet carries this slot's index, or set locally for a computer
            /// slot. In ComBirth an online slot counts as finished only with this flag and
            /// syncState done.
            /// </summary>
            public bool StartFlag;		//すべてのプレイヤーの準備が完了している状態での初期処理終了を他者に通知する用

            /// <summary>
            /// These three course-sharing fields are reset when a network gamer takes the slot in
            /// NetworkSession_GamerJoined.
            /// </summary>
            public bool CourseSharingDone;		//コース受信済み
            public bool CourseSharingEnable;	//送信可能状態
            public EditCourseData[] courseSharingData = null;//コースデータ
        }
        /// <summary>
        /// Four slots created in LoadContent. The index also picks the frame position, the avatar
        /// position and the menu entry whose hints are shown.
        /// </summary>
        GamerInfo[] gamers;
        /// <summary>
        /// PlayerIndex of the pad that opened the sign-in guide in the current Normal-state input
        /// pass. SignedInGamer_SignedIn adds the newly signed-in gamer to subGamer when its
        /// PlayerIndex matches. Each Normal-state HandleInput call resets this to null first.
        /// </summary>
        Nullable<PlayerIndex> guideShowSignInPressPlayer;

        //通信終了時に使用するストップウォッチ
        Stopwatch stopwatch;

        //アバター作成時に使用するスレッド
        public static Thread thread;
        /// <summary>
        /// The worker thread and its hand-off fields are static, so every instance of this screen
        /// shares them. LoadContent creates the thread only when none exists, and UnloadContent
        /// joins it and nulls them all.
        /// </summary>
        public static ManualResetEvent threadStart;
        public static ManualResetEvent threadEnd;
        public static ManualResetEvent threadComplete;
        public static bool threadRun;	//スレッド動作中
        public static GamerInfo threadGamer;

		/// <summary>
		/// Four empty menu entries, one per slot, let the base menu's selectedEntry double as the
		/// selected slot. They also give SetReady a keyInfoData list per slot for its hints.
		/// </summary>
		public JoinPlayerBaseScreen(NetworkSession net)
            : base("")
		{
			//メニュー数作成
            MenuEntry[] menu = new MenuEntry[] 
            { 
                new MenuEntry(""), 
                new MenuEntry(""),
                new MenuEntry(""),
                new MenuEntry(""),
            };
			foreach (MenuEntry m in menu)
			{
				MenuEntries.Add(m);
			}

			networkSession = net;

			packetWriter = new PacketWriter();
			packetReader = new PacketReader();

            //ランダムシード
            randomSeed = Program.game.random.Next();
            // A fresh seed is drawn, and both Program.game.random and BraveFen.random are pointed
            // at one new Random built from it, so the seed alone reproduces the sequence. Online,
            // the host sends this value and clients rebuild the same Random in Update.
            Program.game.random = new System.Random(randomSeed);
            BraveFen.BraveFen.random = Program.game.random;

            // The MenuScreen's own key-info text and frame are switched off, and DrawFrame draws a
            // frame and hints for each slot instead.
            this.KeyInfoText = false;
            this.EnableFrame = false;

            //オンライン参加状態設定 (ローカルのみの場合はオフラインモードへ)
            foreach (SignedInGamer s in Gamer.SignedInGamers)
            {
                if (networkSession != null)
                {
                    // Presence modes 43 and 44 are cast from raw values, one for online sessions
                    // and one for local play.
                    s.Presence.PresenceMode = (GamerPresenceMode)43;
                }
                else
                {
                    s.Presence.PresenceMode = (GamerPresenceMode)44;
                }
            }
		}

		/// <summary>
		/// 資源読み込み
		/// </summary>
		public override void LoadContent()
		{
			// base.LoadContent runs first. The textures and slot records below must exist before
			// Update, Draw or HandleInput touch gamers.
			base.LoadContent();

			// Load the textures.
            dataList = new Main.Game01.GameMain.GameDataList();
			textureFrame = Program.game.Content.Load<Texture2D>("Common/join_frame");
            textureCursor = Program.game.Content.Load<Texture2D>("Common/join_frame_cursor");
            textureChatAble = Program.game.Content.Load<Texture2D>("Common/chatAble");
            textureChatMute = Program.game.Content.Load<Texture2D>("Common/chatMute");
            textureChatTalking = Program.game.Content.Load<Texture2D>("Common/chatTalking");
            textureLocal = Program.game.Content.Load<Texture2D>("Common/local");
            textureReady = Program.game.Content.Load<Texture2D>("Common/ready");

            //--BGM変更
            Program.game.BGM_Play("bgm_system");

			//4人分のゲーマー情報を作成
            gamers = new GamerInfo[4];
			// Each slot gets its own camera with a field of view of 0.06 placed at Z = -86, plus a
			// world translation: slot 0 at (0.6, 0.12), 1 at (-3.2, 0.12), 2 at (0.6, -1.7) and 3
			// at (-3.2, -1.7). The same table appears in LocalGamerParticipate,
			// NetworkSession_GamerJoined and NetworkSession_GamerLeft, so a change must be made in
			// all four places.
			for (int i = 0; i < gamers.Length; i++)
			{
                gamers[i] = new GamerInfo();
                gamers[i].camera = new AsCamera();
                gamers[i].camera.fieldOfView = 0.06f;
                gamers[i].camera.position.Z = -86f;

                //アバター描画用のワールド座標を作成
                Vector3 gamerworld = Vector3.Zero;
                switch (i)
                {
                    case 0:
                        gamerworld = new Vector3(0.6f, 0.12f, 0);
                        break;
                    case 1:
                        gamerworld = new Vector3(-3.2f, 0.12f, 0);
                        break;
                    case 2:
                        gamerworld = new Vector3(0.6f, -1.7f, 0);
                        break;
                    case 3:
                        gamerworld = new Vector3(-3.2f, -1.7f, 0);
                        break;
                }
                gamers[i].world = Matrix.CreateTranslation(gamerworld);

                //ランダムなアバター情報を作成
                AvatarDescription avatarRandomDescription = AvatarDescription.CreateRandom();
                // Every machine creates its own random descriptions, and online the clients'
                // copies are replaced by the host's. The array lengths set here fix how many bytes
                // Update reads for each slot.
                gamers[i].RandomDescriptionData = avatarRandomDescription.Description;
			}

            //--アバタースレッドを動かす
            if (thread == null)
            {
                thread = new Thread(new ThreadStart(AvatarCreateThreadRun.Run));
                // threadStart begins unsignalled. DrawFrame sets it only after it has stored a
                // slot in threadGamer.
                threadStart = new ManualResetEvent(false);
                // threadEnd and threadComplete start signalled so the first hand-off in DrawFrame
                // does not block.
                threadEnd = new ManualResetEvent(true);
                threadComplete = new ManualResetEvent(true);
                thread.Start();
            }

			//参加プレイヤー取得
			if (networkSession == null)
			{
				// Offline, the slots follow profile sign-in and sign-out; online, they follow
				// session membership. UnloadContent removes the handlers with the same test, so
				// networkSession must not change between the two calls.
				SignedInGamer.SignedIn += SignedInGamer_SignedIn;
				SignedInGamer.SignedOut += SignedInGamer_SignedOut;
			}
			else
			{
				networkSession.GamerJoined += NetworkSession_GamerJoined;
				networkSession.GamerLeft += NetworkSession_GamerLeft;
			}

            //メッセージ表示位置
            Program.game.messageDisplay.position = new Vector2(Program.game.viewport.Width - 100, 80);

            //準备完了状态
            for (int i = 0; i < gamers.Length; i++)
            {
                // Calling SetReady for each slot both clears the ready flags and builds the first
                // key hints in each menu entry.
                SetReady(i, false);
            }

            //ネット初期時にメニュー選択位置をあらかじめ (背景用)
            if (networkSession != null)
            {
                // Each local network gamer's Tag is its slot index, so the cursor starts on a
                // local player's frame. With several local gamers, the last one wins.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    this.selectedEntry = (int)gamer.Tag;
                }
            }
		}

		/// <summary>
		/// 資源解放
		/// </summary>
		public override void UnloadContent()
		{
            //アバタースレッドを消去
            threadGamer = null;
            // Setting all three events releases any wait on them, and Join blocks until the worker
            // thread returns. Only then are the static fields cleared, so the next LoadContent
            // creates a new thread and new events.
            threadStart.Set();
            threadEnd.Set();
            threadComplete.Set();
            thread.Join();
            thread = null;
            threadStart = null;
            threadEnd = null;
            threadComplete = null;
            threadRun = false;
            threadGamer = null;

			// Uses the same test as LoadContent, so the handlers removed here are the ones added
			// there.
			if (networkSession == null)
			{
				SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
				SignedInGamer.SignedOut -= SignedInGamer_SignedOut;
			}
			else
			{
				networkSession.GamerJoined -= NetworkSession_GamerJoined;
				networkSession.GamerLeft -= NetworkSession_GamerLeft;
			}

			//バッファ全部読み込んでおく (他のところで読み込まれないようにするための処理)
			if (networkSession != null && networkSession.IsDisposed == false)
			{
				// Each pass reads every queued packet of every local gamer into packetReader and
				// discards it, ignoring the sender. Passes repeat until one finds nothing left.
				bool received;
				do
				{
					received = false;
					foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
					{
						while (gamer.IsDataAvailable)
						{
							NetworkGamer sender;
							gamer.ReceiveData(packetReader, out sender);
							received = true;
						}
					}
				} while (received == true);
			}
		}

		//プレイヤーがサインイン
		private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
		{
            //サインインしたものを準備完了情報に
            gamers[(int)e.Gamer.PlayerIndex].gamerReady = e.Gamer;

            //コントローラー押下でサインインさせてもらう場合はメンバーに登録する
            if (guideShowSignInPressPlayer != null && guideShowSignInPressPlayer.Value == e.Gamer.PlayerIndex)
            {
                // The gamer who signed in from the pad that opened the guide is added to subGamer.
                // The check below then brings that gamer into the slot.
                Program.game.subGamer.Add(e.Gamer);
            }

            //メインゲーマーまたは参加状態になった場合は同期
            if (e.Gamer == Program.game.currentGamer || Program.game.subGamer.Contains(e.Gamer))
            {
                // Only the main gamer or a gamer already in subGamer is brought into the slot. Any
                // other profile stays in gamerReady until its pad presses A.
                LocalGamerParticipate(e.Gamer.PlayerIndex);
            }
		}

		//プレイヤーがサインアウト
		private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
		{
            //データクリア
            gamers[(int)e.Gamer.PlayerIndex].gamerReady = null;
            // Sign-out clears the slot's profile, avatar and sync data, so DrawFrame treats the
            // slot as empty again. RandomDescriptionData, world and camera are kept, and the slot
            // can be filled at the next sign-in.
            gamers[(int)e.Gamer.PlayerIndex].gamer = null;
            gamers[(int)e.Gamer.PlayerIndex].gamerIcon = null;
            gamers[(int)e.Gamer.PlayerIndex].gamerProfile = null;
            gamers[(int)e.Gamer.PlayerIndex].gamertag = null;
            gamers[(int)e.Gamer.PlayerIndex].syncState = GamerInfo.STATE.none;
            gamers[(int)e.Gamer.PlayerIndex].syncResult = null;
            gamers[(int)e.Gamer.PlayerIndex].Animation = null;
            gamers[(int)e.Gamer.PlayerIndex].Description = null;
            gamers[(int)e.Gamer.PlayerIndex].Renderer = null;

            // Clears the ready flag and resets that slot's hints.
            SetReady((int)e.Gamer.PlayerIndex, false);
		}

        //プレイヤー同期
        private void LocalGamerParticipate(PlayerIndex playerIndex)
        {
            // The signed-in profile is promoted to a participant and the async profile request
            // starts. DrawFrame moves it on from there.
            gamers[(int)playerIndex].gamer = gamers[(int)playerIndex].gamerReady;
            // Requires gamerReady to be non-null, since it is dereferenced for the profile request
            // and for the presence setting. Both callers supply or check a signed-in gamer first.
            gamers[(int)playerIndex].syncState = GamerInfo.STATE.getProfile;
            gamers[(int)playerIndex].syncResult =
                gamers[(int)playerIndex].gamer.BeginGetProfile(null, null);

            //アバター描画用のワールド座標を作成
            Vector3 gamerworld = Vector3.Zero;
            switch ((int)playerIndex)
            {
                case 0:
                    gamerworld = new Vector3(0.6f, 0.12f, 0);
                    break;
                case 1:
                    gamerworld = new Vector3(-3.2f, 0.12f, 0);
                    break;
                case 2:
                    gamerworld = new Vector3(0.6f, -1.7f, 0);
                    break;
                case 3:
                    gamerworld = new Vector3(-3.2f, -1.7f, 0);
                    break;
            }
            gamers[(int)playerIndex].world = Matrix.CreateTranslation(gamerworld);

            //初期状態は準備未完了
            SetReady((int)playerIndex, false);

            //ネットワーク参加時はネットワークプレイ中に
            if (networkSession != null)
            {
                // Uses the same raw presence values as the constructor.
                gamers[(int)playerIndex].gamerReady.Presence.PresenceMode = (GamerPresenceMode)43;
            }
            else
            {
                gamers[(int)playerIndex].gamerReady.Presence.PresenceMode = (GamerPresenceMode)44;
            }
        }

		//ネットワークセッションに参加
		private void NetworkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
		{
            // Events that arrive after the session is disposed are ignored.
            if (networkSession.IsDisposed)
            {
                return;
            }

            //最初の空いている箇所に参加
            int space = -1;
            // Takes the first slot with no gamer. With all four slots occupied, space stays -1,
            // and the joining gamer gets neither a slot nor avatar data.
            for (int i = 0; i < gamers.Length; i++)
            {
                if (gamers[i].gamer == null)
                {
                    space = i; break;
                }
            }
            //空きがある場合にゲーマーを登録してアバター情報を取得させる
			if (space >= 0)
			{
                //アバター取得準備開始
                {
                    Program.game.SE_Play("se_item");

                    // Tag records the slot index. It is sent in StartFlag packets and compared
                    // with selectedEntry.
                    e.Gamer.Tag = space;
                    // From here the slot goes through the same profile, avatar and hand-off steps
                    // in DrawFrame as a local player.
                    gamers[space].gamer = e.Gamer;
                    gamers[space].syncState = GamerInfo.STATE.getProfile;
                    gamers[space].syncResult = e.Gamer.BeginGetProfile(null, null);

                    //アバター描画用のワールド座標を作成
                    Vector3 gamerworld = Vector3.Zero;
                    switch (space)
                    {
                        case 0:
                            gamerworld = new Vector3(0.6f, 0.12f, 0);
                            break;
                        case 1:
                            gamerworld = new Vector3(-3.2f, 0.12f, 0);
                            break;
                        case 2:
                            gamerworld = new Vector3(0.6f, -1.7f, 0);
                            break;
                        case 3:
                            gamerworld = new Vector3(-3.2f, -1.7f, 0);
                            break;
                    }
                    gamers[space].world = Matrix.CreateTranslation(gamerworld);

                    // The course-sharing fields are reset because the record may have held an
                    // earlier gamer, since NetworkSession_GamerLeft moves records between slots.
                    gamers[space].CourseSharingDone = false;
                    gamers[space].CourseSharingEnable = false;
                    gamers[space].courseSharingData = null;

                    //初期状態は準備未完了
                    SetReady(space, false);
                }

                //ホストプレイヤー用アバター送信
                if (networkSession.IsHost)
                {
                    // Only the host sends the seed and all four random descriptions. They go only
                    // to the gamer who just joined, reliably, so a late joiner still gets them.
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // Packet layout: Int32 type, Int32 seed, then the four description arrays
                        // back to back with no length prefix, because PacketWriter writes a byte
                        // array as raw bytes. The host sends one copy per local gamer, and every
                        // copy carries the same values.
                        packetWriter.Write((int)PacketType.AvatarData);
                        packetWriter.Write(randomSeed);
                        for (int i = 0; i < gamers.Length; i++)
                        {
                            // Writes all four arrays in slot order. The receiver reads them back
                            // in the same order.
                            packetWriter.Write(gamers[i].RandomDescriptionData);
                        }
                        // SendData with a recipient delivers this packet only to the gamer who
                        // just joined.
                        gamer.SendData(packetWriter, SendDataOptions.Reliable, e.Gamer);
                    }
                }
			}
		}

		//ネットワークセッションから離脱
		private void NetworkSession_GamerLeft(object sender, GamerLeftEventArgs e)
		{
            // Ignored once the session is disposed.
            if (networkSession.IsDisposed)
            {
                return;
            }

            //参加中のプレイヤー中に離脱プレイヤーがいれば削除
            int space = -1;
            // The leaving gamer is found by reference. A gamer that never got a slot leaves space
            // at -1, and nothing changes.
            for (int i = 0; i < gamers.Length; i++)
            {
                if (gamers[i].gamer == e.Gamer)
                {
                    space = i; break;
                }
            }
            if (space >= 0)
            {
                Program.game.SE_PlayCancel();

                //ゲーマー情報削除
                gamers[space].gamer = null;
                gamers[space].syncState = GamerInfo.STATE.none;
                gamers[space].syncResult = null;

                //準備完了状態解除
                SetReady(space, false);

                //空いたところに次のゲーマー情報を移動
                GamerInfo remove = gamers[space];
                // The freed record and its menu entry rotate to the end, so occupied slots stay
                // packed from index 0. Example: with slots 0 to 3 filled and slot 1 leaving, the
                // records from 2 and 3 move to 1 and 2, and the cleared record goes to 3. The
                // gamers now in 1 and 2 get Tag 1 and 2. Each record carries its ready flag and
                // syncState with it, and each menu entry carries its hints.
                MenuEntry removeMenuEntry = menuEntries[space];
                for (int i = space + 1; i < gamers.Length; i++)
                {
                    gamers[i - 1] = gamers[i];
                    menuEntries[i - 1] = menuEntries[i];
                    if (gamers[i - 1].gamer != null)
                        this.gamers[i - 1].gamer.Tag = i - 1;
                }
                gamers[gamers.Length - 1] = remove;
                menuEntries[gamers.Length - 1] = removeMenuEntry;

                //アバター描画用のワールド座標を再度作成
                for (int i = 0; i < gamers.Length; i++)
                {
                    // world depends on the slot index, not on the record, so after the shift every
                    // slot's translation is set again from the table.
                    Vector3 gamerworld = Vector3.Zero;
                    switch (i)
                    {
                        case 0:
                            gamerworld = new Vector3(0.6f, 0.12f, 0);
                            break;
                        case 1:
                            gamerworld = new Vector3(-3.2f, 0.12f, 0);
                            break;
                        case 2:
                            gamerworld = new Vector3(0.6f, -1.7f, 0);
                            break;
                        case 3:
                            gamerworld = new Vector3(-3.2f, -1.7f, 0);
                            break;
                    }
                    gamers[i].world = Matrix.CreateTranslation(gamerworld);
                }
            }
		}

		/// <summary>
		/// アップデート
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			//ネットワークセッションの更新
			if (networkSession != null && networkSession.IsDisposed == false)
			{
				// NetworkSession.Update pumps the session, and the GamerJoined and GamerLeft
				// handlers run from inside this call. They therefore run before the packets below
				// are read.
				networkSession.Update();
			}

			// Base update
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If this is an active non-modal screen, check for network messages.
            if (IsActive && networkSession != null && networkSession.IsDisposed == false)
            {
                // Packets are read only while IsActive is true. Otherwise they stay queued in the
                // session until a later call.
                foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
                {
                    // Read all the messages which have arrived.
                    while (localGamer.IsDataAvailable)
                    {
                        // Read a single network packet.
                        NetworkGamer sender;
                        // Each packet overwrites packetReader, so the whole packet must be parsed
                        // before the next ReceiveData.
                        localGamer.ReceiveData(packetReader, out sender);

                        // A packet shorter than four bytes keeps the value -1, which matches no
                        // case and is dropped.
                        PacketType type = (PacketType)(-1);
                        // The packet type values are arbitrary, unrelated ints, so a stray or
                        // short packet is unlikely to be taken for a real type.
                        if (packetReader.Length >= sizeof(int))
                        {
                            type = (PacketType)packetReader.ReadInt32();
                        }
                        switch (type)
                        {
                            //アバター情報
                            case PacketType.AvatarData:

                                //ランダムシード
                                this.randomSeed = packetReader.ReadInt32();
                                // Reseeding from the host's value makes every machine's
                                // Program.game.random and BraveFen.random produce the same
                                // sequence from here on.
                                Program.game.random = new Random(randomSeed);
                                BraveFen.BraveFen.random = Program.game.random;

                                //アバター情報
                                for (int j = 0; j < gamers.Length; j++)
                                {
                                    // The host's seed and the four random descriptions replace the
                                    // local ones, so every machine draws the same computer avatars
                                    // and the same random sequence. The read lengths reuse the
                                    // local arrays' sizes, so both sides must send arrays of the
                                    // same length.
                                    gamers[j].RandomDescriptionData = packetReader.ReadBytes(gamers[j].RandomDescriptionData.Length);
                                }

                                // Online, this flag gates the X ready press in HandleInput.
                                avatarDataReceived = true;
                                break;

                            //すべてのプレイヤーの準備が完了した場合の最終処理完了通知
                            case PacketType.StartFlag:
                                {
                                    //準備完了通知
                                    int readyPlayer = packetReader.ReadInt32();
                                    // The sender's slot index comes from the network and is
                                    // range-checked before it is used to index gamers.
                                    if (readyPlayer >= 0 && readyPlayer < gamers.Length)
                                    {
                                        // Marks the slot whose index the sender took from its Tag.
                                        // ComBirth needs this flag for every online slot before it
                                        // moves on.
                                        gamers[readyPlayer].StartFlag = true;
                                    }
                                }
                                break;

                            //コースデータ受信
                            case PacketType.CourseSharingData:
                                break;
                        }
                    }
                }
            }
            
			//アニメーションは必要なものだけアップデートする
            for (int i = 0; i < 4; i++)
            {
                //更新
                if (gamers[i].gamer != null && gamers[i].syncState >= GamerInfo.STATE.done && gamers[i].Animation != null)
                {
                    // Only slots with a gamer, a finished avatar and an animation are advanced.
                    // The second argument makes the animation loop.
                    gamers[i].Animation.Update(gameTime.ElapsedGameTime, true);
                }
            }
		}

		/// <summary>
		/// 文字を描画
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			// base.Draw runs before the early return, so the menu's own drawing still happens when
			// the slot frames are skipped.
			base.Draw(gameTime);

            // The frames are not drawn after the session is disposed, for example while leaving.
            if (networkSession != null && networkSession.IsDisposed)
            {
                return;
            }

			// Draw the avatar portraits
            Program.game.spriteBatch.Begin();
            // All four frames are drawn in one SpriteBatch pass. The avatars are drawn after End,
            // outside the sprite batch.
            for (int i = 0; i < 4; i++)
			{
				DrawFrame(i);
			}
			Program.game.spriteBatch.End();

            //描画
			for (int i = 0; i < 4; i++)
			{
				// Avatars are only drawn once the avatar thread has finished a slot, which means
				// its renderer and animation exist.
				if (gamers[i].syncState >= GamerInfo.STATE.done && gamers[i].syncState >= GamerInfo.STATE.done)
				{
					// The light direction is fixed and the same for every slot.
					gamers[i].Renderer.LightDirection = new Vector3(-0.500000f, -0.612300f, 0.612300f);
					// Each slot's renderer gets its slot's world translation and its own camera's
					// view and projection before it draws the current animation.
					gamers[i].Renderer.World = gamers[i].world;
					gamers[i].Renderer.View = gamers[i].camera.ViewMatrix();
					gamers[i].Renderer.Projection = gamers[i].camera.ProjectionMatrix();
					gamers[i].Renderer.Draw(gamers[i].Animation);
				}
			}
		}

		//フレーム描画
		void DrawFrame(int index)
		{
			// Every colour in the frame is multiplied by TransitionAlpha, so the whole frame fades
			// with the screen transition.
			Color color = Color.White * TransitionAlpha;

            //座標計算
            Rectangle rect = Rectangle.Empty;
            // The frames form a 2x2 grid around the screen centre, and rect's X and Y are used as
            // the frame centre because it is drawn with its origin at half the texture size.
            // Example: with a 1280-pixel-wide viewport and a 600-pixel frame, slot 0 is centred at
            // 640 - 300 - 8 = 332 and slot 1 at 640 + 300 + 8 = 948, leaving 16 pixels between
            // them. Slots 2 and 3 use the same X values, one frame height lower.
            switch (index)
            {
                case 0:
                    rect = new Rectangle(BraveFen.BraveFen.viewport.Width / 2 - textureFrame.Width / 2 - 8, BraveFen.BraveFen.viewport.Height / 2 - textureFrame.Height / 2,
                        textureFrame.Width, textureFrame.Height);
                    break;

                case 1:
                    rect = new Rectangle(BraveFen.BraveFen.viewport.Width / 2 + textureFrame.Width / 2 + 8, BraveFen.BraveFen.viewport.Height / 2 - textureFrame.Height / 2,
                        textureFrame.Width, textureFrame.Height);
                    break;

                case 2:
                    rect = new Rectangle(BraveFen.BraveFen.viewport.Width / 2 - textureFrame.Width / 2 - 8, BraveFen.BraveFen.viewport.Height / 2 + textureFrame.Height / 2,
                        textureFrame.Width, textureFrame.Height);
                    break;

                case 3:
                    rect = new Rectangle(BraveFen.BraveFen.viewport.Width / 2 + textureFrame.Width / 2 + 8, BraveFen.BraveFen.viewport.Height / 2 + textureFrame.Height / 2,
                        textureFrame.Width, textureFrame.Height);
                    break;
            }
            
            Program.game.spriteBatch.Draw(textureFrame, rect, null, color, 0, 
                new Vector2(textureFrame.Width/2, textureFrame.Height/2), SpriteEffects.None,0);
            // pos is the frame's top-left corner, because the frame is drawn centred on rect's
            // position.
            Vector2 pos = new Vector2(rect.Center.X, rect.Center.Y) - new Vector2(textureFrame.Width/2, textureFrame.Height/2);

            //--

            if (gamers[index].gamer != null)
            {
                // The per-slot sync state moves forward from inside Draw: none -> getProfile ->
                // getAvatarDescription -> done. The avatar thread sets done, which is outside this
                // method.
                switch (gamers[index].syncState)
                {
                    //プロファイル取得
                    case GamerInfo.STATE.getProfile:

                        //プロファイル取得成功
                        if (gamers[index].syncResult.IsCompleted)
                        {
                            // EndGetProfile is only called once IsCompleted is true, so this poll
                            // never blocks the draw. The second async request for the avatar
                            // description starts at once, and its result is picked up in the
                            // getAvatarDescription state.
                            gamers[index].gamerProfile = gamers[index].gamer.EndGetProfile(gamers[index].syncResult);
                            // The gamer picture stream becomes a texture on the game's
                            // GraphicsDevice, created here inside Draw.
                            gamers[index].gamerIcon = Texture2D.FromStream(Program.game.GraphicsDevice, gamers[index].gamerProfile.GetGamerPicture());
                            // The avatar description request for the same gamer starts at once.
                            // Its IAsyncResult replaces the profile one in syncResult.
                            gamers[index].syncState = GamerInfo.STATE.getAvatarDescription;
                            gamers[index].syncResult = AvatarDescription.BeginGetFromGamer(gamers[index].gamer, null, null);


                            // gamertag is set in the same step that leaves getProfile. Whenever
                            // syncState is past getProfile, the icon and name exist for a gamer
                            // slot.
                            gamers[index].gamertag = gamers[index].gamer.Gamertag;
                        }
                        break;

                    //アバター取得
                    case GamerInfo.STATE.getAvatarDescription:

                        //アバター取得成功
                        if (gamers[index].syncResult.IsCompleted)
                        {
                            //アバタージェネレータ
							if (!threadRun)
							{
								// Hand-off to the avatar thread: wait until the previous job has
								// ended, hold the start signal, mark the thread busy, publish the
								// slot in threadGamer, then release threadStart. threadRun stays
								// true until the worker clears it, so only one slot is handed over
								// per frame and the rest wait their turn in later frames.
								threadEnd.WaitOne();
								// threadEnd.WaitOne above blocks this draw until the worker
								// signals the end of its previous job. threadStart is reset before
								// threadGamer changes and set again only afterwards, so the
								// release happens only once the new slot is in place.
								threadStart.Reset();
								threadComplete.Set();
								threadRun = true;
								threadGamer = gamers[index];
                                threadComplete.Reset();
                                threadStart.Set();
							}
                        }
                        break;
                }

                //フレーム内に表示する情報を作成
                if (gamers[index].syncState > GamerInfo.STATE.getProfile)
                {
                    //プレイヤー情報をフレーム内に描画
                    Rectangle icon = new Rectangle((int)pos.X - 236, (int)pos.Y - 102, 80, 80);
                    // Layout: the 80x80 icon sits 236 pixels left of pos and 102 pixels above it,
                    // and the gamertag starts 4 pixels right of the icon. The 48x48 voice icon is
                    // also 4 pixels right of the icon, with its bottom level with the icon's at
                    // icon.Y + 32. The ready icon sits 4 pixels right of the voice icon.
                    Program.game.spriteBatch.Draw(gamers[index].gamerIcon, icon, color);

                    //ゲーマーネーム
                    Program.game.spriteBatch.DrawString(Program.game.menuFont, gamers[index].gamertag, 
                        new Vector2(icon.X + 80 + 4, icon.Y), color);

                    //チャットマイク描画
                    Rectangle micRect = new Rectangle(icon.X + icon.Width + 4, icon.Y + icon.Height - 48, 48, 48);
                    // LocalNetworkGamer is checked first because it is also a NetworkGamer.
                    if (gamers[index].gamer is LocalNetworkGamer)
                    {
                        // Local session gamers get the local icon. So does any gamer that is not a
                        // NetworkGamer, such as an offline SignedInGamer, in the final else below.
                        Program.game.spriteBatch.Draw(textureLocal, micRect, color);
                    }
                    else if (gamers[index].gamer is NetworkGamer)
                    {
                        NetworkGamer net = (NetworkGamer)gamers[index].gamer;
                        // Only one voice icon is shown, in this order: muted, then talking, then
                        // has voice, then no voice.
                        if (net.IsMutedByLocalUser)
                        {
                            Program.game.spriteBatch.Draw(textureChatMute, micRect, Color.Red * TransitionAlpha);
                        }
                        else if (net.IsTalking)
                        {
                            Program.game.spriteBatch.Draw(textureChatTalking, micRect, Color.Yellow * TransitionAlpha);
                        }
                        else if (net.HasVoice)
                        {
                            Program.game.spriteBatch.Draw(textureChatAble, micRect, Color.White * TransitionAlpha);
                        }
                        else
                        {
                            Program.game.spriteBatch.Draw(textureChatAble, micRect, Color.Gray * TransitionAlpha);
                        }
                    }
                    else
                    {
                        //COMの場合
                        Program.game.spriteBatch.Draw(textureLocal, micRect, color);
                    }

                    //準備完了知らせ
                    Rectangle redyRect = new Rectangle(micRect.X + 48 + 4, micRect.Y, 48, 48);
                    // Lime marks a ready slot and grey a slot that is not ready; both use the same
                    // icon texture.
                    if (gamers[index].ready == true)
                    {
                        Program.game.spriteBatch.Draw(textureReady, redyRect, Color.Lime * TransitionAlpha);
                    }
                    else
                    {
                        Program.game.spriteBatch.Draw(textureReady, redyRect, Color.Gray * TransitionAlpha);
                    }

                    //アナウンス
                    Vector2 an = new Vector2(icon.X, pos.Y - 16);
                    // The announcement sits at the icon's X, 16 pixels above pos. Offline it shows
                    // the Ready text or the Signout text; online, only ready slots show text.
                    if (networkSession == null)
                    {
                        if (gamers[index].ready == true)
                        {
                            Program.game.spriteBatch.DrawString(Program.game.wideFontSmall, DorvaBex.Main.Localization.Strings.JoinPlayer_Ready, an, color);
                        }
                        else
                        {
                            Program.game.spriteBatch.DrawString(Program.game.wideFontSmall, DorvaBex.Main.Localization.Strings.JoinPlayer_Signout, an, color);
                        }
                    }
                    else
                    {
                        if (gamers[index].ready == true)
                        {
                            Program.game.spriteBatch.DrawString(Program.game.wideFontSmall, DorvaBex.Main.Localization.Strings.JoinPlayer_Ready, an, color);
                        }
                    }
                }
            }
            else
            {
                // A slot with no gamer is a computer player. HandleInput moves it from none to
                // getProfile in the ComBirth state, and here it skips the profile step and gets
                // the name "COM" plus its 1-based slot number, for example "COM3" for index 2.
                switch (gamers[index].syncState)
                {
                    // A computer slot passes through getProfile in a single frame, since it has no
                    // profile to fetch.
                    case GamerInfo.STATE.getProfile:
                        gamers[index].syncState = GamerInfo.STATE.getAvatarDescription;
                        gamers[index].gamertag = "COM" + (index + 1);

                        break;
                    case GamerInfo.STATE.getAvatarDescription:
						// A computer slot's avatar is built from the random description bytes, so
						// the hand-off waits until that array holds data.
						if (gamers[index].RandomDescriptionData.Length > 0)
						{
							if (!threadRun)
							{
								// Same hand-off as for signed-in players, but for a computer slot.
								// StartFlag is set locally because a computer player has no
								// machine to send the start packet.
								threadEnd.WaitOne();
								threadStart.Reset();
								threadComplete.Set();
								threadRun = true;
								threadGamer = gamers[index];
                                threadComplete.Reset();
                                threadStart.Set();
							}
                            // StartFlag is set on every frame the slot spends in this state with
                            // data. That includes frames where the worker is busy and the hand-off
                            // waits for a later frame.
                            gamers[index].StartFlag = true;
						}
                        break;
                }

                // An empty slot shows the sign-in prompt only offline.
                if (gamers[index].syncState == GamerInfo.STATE.none)
                {
                    //ログインアナウンス (通常はこのアナウンスは出さない)
                    if (networkSession == null)
                    {
                        // Half the measured string size is used as the origin, so the prompt is
                        // centred on pos.
                        Vector2 length = Program.game.wideFontSmall.MeasureString(DorvaBex.Main.Localization.Strings.JoinPlayer_Signin) / 2;
                        Program.game.spriteBatch.DrawString(Program.game.wideFontSmall, DorvaBex.Main.Localization.Strings.JoinPlayer_Signin, pos, Color.White * TransitionAlpha, 0, length, 1f, SpriteEffects.None, 0);
                    }
                }
                else if(gamers[index].syncState > GamerInfo.STATE.getProfile)
                {
                    //プレイヤー情報をフレーム内に描画
                    Rectangle icon = new Rectangle((int)pos.X - 236, (int)pos.Y - 102, 80, 80);

                    //ゲーマーネーム
                    Program.game.spriteBatch.DrawString(Program.game.menuFont, gamers[index].gamertag, new Vector2(icon.X + 80 + 4, icon.Y), Color.White * TransitionAlpha);

                    //アナウンス
                    if (networkSession == null)
                    {
                        // A computer slot shows its name but no icon. Offline, it also shows the
                        // Ready text at pos.Y.
                        Program.game.spriteBatch.DrawString(Program.game.wideFontSmall, DorvaBex.Main.Localization.Strings.JoinPlayer_Ready, new Vector2(icon.X, pos.Y), Color.White * TransitionAlpha);
                    }
                }
            }

            //--
            //操作説明表示
            if(state == STATE.Normal)
            {
                int menuIndex = index;
                // Online, hints show only in the selected frame. Offline, they show in every
                // occupied frame.
                if (networkSession != null)
                {
                    // Online, selectedEntry is compared with the slot index, so the hints follow
                    // the cursor.
                    if (index != selectedEntry)
                    {
                        menuIndex = -1;
                    }
                }
                else
                {
                    // Offline, empty slots and computer slots show no hints.
                    if (gamers[index].gamer == null)
                    {
                        menuIndex = -1;
                    }
                }

                // The bounds check covers the -1 set above and any slot index beyond the menu
                // entries.
                if (menuIndex >= 0 && menuIndex < menuEntries.Count)
                {
                    // Hints start 236 pixels left of pos and 74 pixels below it. Once the running
                    // X passes 200 pixels beyond the start, the next hint opens a new row 32
                    // pixels higher for each row. Rows therefore stack upward: the second row is
                    // at pos.Y + 42 and the third at pos.Y + 10.
                    Vector2 keyInfoPos = new Vector2(pos.X - 236, pos.Y + 74);
                    Vector2 v = keyInfoPos;
                    int newLine = 0;
                    for (int ig = 0; ig < menuEntries[menuIndex].keyInfoData.Count; ig++)
                    {
                        if (v.X > keyInfoPos.X + 200)
                        {
                            newLine++;
                            v = keyInfoPos;
                            v.Y -= 32 * newLine;
                        }

                        // Each hint draws one icon for every entry in its buttom array, then its
                        // text.
                        for (int j = 0; j < menuEntries[menuIndex].keyInfoData[ig].buttom.Length; j++)
                        {
                            Texture2D texture = null;
                            switch (menuEntries[menuIndex].keyInfoData[ig].buttom[j])
                            {
                                case MenuEntry.KeyInfoData.Buttom.A:
                                    texture = buttonATexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.B:
                                    texture = buttonBTexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.X:
                                    texture = buttonXTexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.Y:
                                    texture = buttonYTexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.LT:
                                    texture = buttonLTTexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.RT:
                                    texture = buttonRTTexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.LB:
                                    texture = buttonLBTexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.RB:
                                    texture = buttonRBTexture;
                                    break;
                                case MenuEntry.KeyInfoData.Buttom.Start:
                                    texture = buttonStartTexture;
                                    break;
                            }
                            // Each button icon is scaled to 32 pixels high with its aspect ratio
                            // kept: a 64x48 texture becomes 32 / 48 * 64 = about 42 pixels wide. A
                            // Buttom value with no case here leaves texture null.
                            Rectangle r = new Rectangle((int)v.X, (int)v.Y, (int)(32.000001f / texture.Height * texture.Width), 32);
                            // Icons are placed side by side with 2 pixels between them, and both
                            // branches below advance X by the same amount.
                            Program.game.spriteBatch.Draw(texture, r, color);

                            if (j + 1 >= menuEntries[menuIndex].keyInfoData[ig].buttom.Length)
                            {
                                v.X += (r.Width + 2);
                            }
                            else
                            {
                                v.X += (r.Width + 2);
                            }
                        }

                        //For Description
                        Vector2 keyInfoPos2 = ScreenManager.FontKeyInfoText.MeasureString(menuEntries[menuIndex].keyInfoData[ig].text);
                        // temp is used both as an offset and as the origin, so the two cancel, and
                        // the text's top edge lands at v.Y + 2 whatever the font height. After the
                        // text, X moves on by the text's width plus 4 pixels.
                        Vector2 temp = new Vector2(0, keyInfoPos2.Y / 2);
                        Vector2 keyV = v + temp;
                        keyV.Y += 2f;
                        Program.game.spriteBatch.DrawString(ScreenManager.FontKeyInfoText,
                            menuEntries[menuIndex].keyInfoData[ig].text, keyV, color, 0, temp,
                            1f, SpriteEffects.None, 0);
                        v.X += (keyInfoPos2.X + 4);
                    }
                }
            }


            //--メニューカーソルを表示
			if (networkSession != null && ScreenState == ScreenState.Active && index == selectedEntry && state == STATE.Normal)
			{
				// The cursor is drawn only online, only while the screen is active and in Normal,
				// and only over the selected slot's frame. It is centred the same way as the
				// frame, and its colour is scaled by the selected entry's GetSelectedColorRate.
				Program.game.spriteBatch.Draw(textureCursor, rect, null,
					Color.White * menuEntries[selectedEntry].GetSelectedColorRate() * TransitionAlpha, 0,
                    new Vector2(textureFrame.Width / 2, textureFrame.Height / 2), SpriteEffects.None, 0);
			}
		}

		//キー入力
		public override void HandleInput(AsPad[] input)
		{
			//コース選択へ強制移行
            if (state == STATE.CourseSelect)
			{
				// Offline or on the host, the course select screen opens on top with this screen
				// passed in; clients skip it. In both cases the state becomes Normal and the rest
				// of the input is skipped on this call.
				if (networkSession == null || networkSession.IsHost)
				{
                    base.ScreenManager.AddScreen(new Main.Game01.CourseSelectScreen(this), Program.game.currentGamer.PlayerIndex);
				}
                state = STATE.Normal;
				return;
			}

			if (state == STATE.Normal)
			{
                //--コントローラー入力
                guideShowSignInPressPlayer = null;

                //オフライン時
                if (networkSession == null)
                {
                    //コントローラー入力
                    foreach (AsPad pad in input)
                    {
                        // Offline, the pad's PlayerIndex is used directly as the slot index.
                        PlayerIndex playerIndex = pad.index;

                        //サインオンまたは準備完了
                        if ((pad.trig & AsPad.key.A) > 0)
                        {
                            //プレイヤー情報未登録の場合
                            if (gamers[(int)playerIndex].gamer == null)
                            {
                                // When A is pressed on an empty slot and a profile is already
                                // signed in on that pad, that profile joins at once through
                                // subGamer and LocalGamerParticipate. Otherwise the pad is
                                // remembered and the sign-in guide opens, and
                                // SignedInGamer_SignedIn completes the join when the sign-in
                                // arrives.
                                Program.game.SE_PlayOK();

                                //プレイヤーが1人だけサインインしている場合
                                if (gamers[(int)playerIndex].gamerReady != null)
                                {
                                    //ゲスト以外は含める
                                    Program.game.subGamer.Add(gamers[(int)playerIndex].gamerReady);

                                    //プレイヤー参加状態にする
                                    LocalGamerParticipate(playerIndex);
                                }
                                else
                                {
                                    // The sign-in guide is opened with one pane and without
                                    // requiring online profiles.
                                    guideShowSignInPressPlayer = playerIndex;

                                    //クライアントを使用していない場合 (サインインされていない場合)
                                    Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(1, false);
                                }

                                // Input handling stops after the first pad that acts, so two pads
                                // cannot both act in one frame.
                                break;
                            }
                            else if (networkSession == null && playerIndex == Program.game.currentGamer.PlayerIndex ||
                                networkSession != null && networkSession.IsHost)
                            {
                                // Reached for an occupied slot only from the main gamer's pad. Any
                                // other pad on an occupied slot gets the NG sound instead.
                                Program.game.SE_PlayOK();
                                //コース選択へ
                                base.ScreenManager.AddScreen(new Main.Game01.CourseSelectScreen(this), Program.game.currentGamer.PlayerIndex);
                                break;
                            }
                            else
                            {
                                Program.game.SE_PlayNG();
                            }
                        }
                        else if ((pad.trig & AsPad.key.X) > 0)
                        {
                            //準備完了
                            if (gamers[(int)playerIndex].ready == false)
                            {
                                // X sets ready only when the slot is not ready, so pressing it
                                // again does nothing.
                                Program.game.SE_PlayOK();

                                SetReady((int)playerIndex, true);
                            }
                        }
                        else if ((pad.trig & AsPad.key.B) > 0)
                        {
                            // B on a ready slot clears ready. On a slot that is not ready,
                            // including an empty slot, the screen fades out and leaves through
                            // ReturnPrevScreen with that pad's PlayerIndex.
                            Program.game.SE_PlayCancel();

                            //準備完了解除
                            if (gamers[(int)playerIndex].ready == true)
                            {
                                SetReady((int)playerIndex, false);
                            }
                            else
                            {
                                //COMのプレイヤーの場合は除去
                                FadeoutFilterScreen fade = new FadeoutFilterScreen();
                                // The delegate captures playerIndex and runs when the fade raises
                                // Exit, so the next screen is loaded for the pad that pressed B.
                                fade.Exit += delegate(object sender2, EventArgs e2)
                                {
                                    ReturnPrevScreen(playerIndex);
                                };
                                ScreenManager.AddScreen(fade, null);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    //入力情報を得る
                    for (int i = 0; i < gamers.Length; i++)
                    {
                        // Online, input is read only for slots held by this machine's gamers. Each
                        // uses the pad whose index matches its SignedInGamer.PlayerIndex.
                        if (gamers[i].gamer != null && gamers[i].gamer is LocalNetworkGamer)
                        {
                            LocalNetworkGamer gamer = (LocalNetworkGamer)gamers[i].gamer;

                            //ローカルプレイヤー限定
                            PlayerIndex playerIndex = gamer.SignedInGamer.PlayerIndex;

                            AsPad core = null;
                            foreach (AsPad pad in input)
                            {
                                if (playerIndex == pad.index)
                                {
                                    core = pad; break;
                                }
                            }

                            //サインオンまたは準備完了
                            if ((core.trig & AsPad.key.A) > 0)
                            {
                                //ローカルゲーマーのみ開始可能 (かつすべてのゲーマーの状態が出力中である場合)
                                if (gamer.IsHost && gamer.IsReady == false && selectedEntry == (int)gamer.Tag)
                                {
                                    // Reached only for a host gamer that is not ready and whose
                                    // own slot is selected.
                                    if (networkSession == null && playerIndex == Program.game.currentGamer.PlayerIndex ||
                                        networkSession != null && networkSession.IsHost)
                                    {
                                        Program.game.SE_PlayOK();
                                        //コース選択へ
                                        base.ScreenManager.AddScreen(new Main.Game01.CourseSelectScreen(this), Program.game.currentGamer.PlayerIndex);
                                        break;
                                    }
                                    else
                                    {
                                        Program.game.SE_PlayNG();
                                    }
                                }
                            }
                            else if ((core.trig & AsPad.key.X) > 0)
                            {
                                // X makes the gamer ready only with the cursor on its own slot and
                                // the host's avatar data received. Ready is set both locally and
                                // in the session's IsReady, which other machines pick up in the
                                // NetworkGamer loop below.
                                if (selectedEntry == (int)gamer.Tag)
                                {
                                    //準備完了
                                    if (gamer.IsReady == false && avatarDataReceived == true)
                                    {
                                        Program.game.SE_PlayOK();

                                        SetReady(i, true);
                                        gamer.IsReady = true;
                                    }
                                    else
                                    {
                                        Program.game.SE_PlayNG();
                                    }
                                }
                                else
                                {
                                    Program.game.SE_PlayNG();
                                }
                            }
                            else if ((core.trig & AsPad.key.B) > 0)
                            {
                                // B on the gamer's own ready slot clears ready, locally and in the
                                // session. In every other case it leaves the session for that
                                // pad's player.
                                if (selectedEntry == (int)gamer.Tag)
                                {
                                    //準備完了解除
                                    if (gamer.IsReady == true)
                                    {
                                        Program.game.SE_PlayCancel();

                                        SetReady(i, false);
                                        gamer.IsReady = false;
                                        // Skips the break below so the other local gamers still
                                        // get their input this frame.
                                        continue;
                                    }
                                    else
                                    {
                                        //退出
                                        Program.game.SE_PlayCancel();

                                        // LeaveSession is given this pad's PlayerIndex. The break
                                        // below then ends input handling for the remaining local
                                        // gamers on this call.
                                        NetworkSessionComponent.LeaveSession(base.ScreenManager, playerIndex);
                                    }
                                }
                                else
                                {
                                    Program.game.SE_PlayCancel();

                                    NetworkSessionComponent.LeaveSession(base.ScreenManager, playerIndex);
                                }
                                break;
                            }
                            else if ((core.trig & AsPad.key.Y) > 0)
                            {
                                //ゲーマーカードを表示
                                if (gamers[selectedEntry].gamer != null)
                                {
                                    // Y shows the gamer card of whichever slot the cursor is on,
                                    // to this pad's player.
                                    Guide.ShowGamerCard(playerIndex, gamers[selectedEntry].gamer);
                                    break;
                                }
                                else
                                {
                                    Program.game.SE_PlayNG();
                                }
                            }
                            else if ((core.trig & AsPad.key.Back) > 0)
                            {
                                // Back acts only on the host and only when the selected slot is
                                // occupied. A remote gamer is offered for removal; a local one
                                // opens the invite guide in PlayerMatch sessions.
                                if (gamers[selectedEntry].gamer != null && networkSession.IsHost)
                                {
                                    if (gamers[selectedEntry].gamer is NetworkGamer &&
                                        !(gamers[selectedEntry].gamer is LocalNetworkGamer))
                                    {
                                        Program.game.SE_PlayOK();

                                        //強制退出
                                        EventHandler<PlayerIndexEventArgs> exitCallBack = delegate(object sender3, PlayerIndexEventArgs e3)
                                        {
                                            //ゲーマー削除
                                            Program.game.SE_PlayOK();

                                            // The slot is read from selectedEntry when the player
                                            // confirms, not when Back was pressed.
                                            // RemoveFromSession removes that gamer's whole
                                            // machine.
                                            NetworkGamer tt = gamers[selectedEntry].gamer as NetworkGamer;
                                            tt.Machine.RemoveFromSession();
                                        };
                                        base.ScreenManager.AddScreen(new MessageBoxYesNoScreen(DorvaBex.Main.Localization.Strings.Network_Kick_PlayerQ, exitCallBack), playerIndex);
                                        break;
                                    }
                                    else
                                    {
                                        //招待状態へ移行する
                                        if (networkSession.SessionType == NetworkSessionType.PlayerMatch)
                                        {
                                            Microsoft.Xna.Framework.GamerServices.Guide.ShowGameInvite(playerIndex, null);
                                            break;
                                        }
                                        else
                                        {
                                            Program.game.SE_PlayNG();
                                        }
                                    }
                                }
                                else
                                {
                                    Program.game.SE_PlayNG();
                                }
                            }
                            else if ((core.repeat & AsPad.key.LeftRight) > 0)
                            {
                                //選択項目を出現順から実際の順序に変更
                                switch (selectedEntry)
                                {
                                    // Left or right swaps 0 with 2 and 1 with 3, and both
                                    // directions give the same swap.
                                    case 0: selectedEntry = 2; break;
                                    case 1: selectedEntry = 3; break;
                                    case 2: selectedEntry = 0; break;
                                    case 3: selectedEntry = 1; break;
                                }
                                Program.game.SE_PlayCursor();
                            }
                            //上下
                            else if ((core.repeat & AsPad.key.UpDown) > 0)
                            {
                                // Up/down swaps 0 with 1 and 2 with 3.
                                switch (selectedEntry)
                                {
                                    case 0: selectedEntry = 1; break;
                                    case 1: selectedEntry = 0; break;
                                    case 2: selectedEntry = 3; break;
                                    case 3: selectedEntry = 2; break;
                                }
                                Program.game.SE_PlayCursor();
                            }
                        }
                    }

                    //NetworkGamer
                    for (int i = 0; i < gamers.Length; i++)
                    {
                        // LocalNetworkGamer is also a NetworkGamer, so this loop covers this
                        // machine's gamers too.
                        if (gamers[i].gamer != null && gamers[i].gamer is NetworkGamer)
                        {
                            NetworkGamer gamer = (NetworkGamer)gamers[i].gamer;
                            // Ready flags for network gamers are copied from NetworkGamer.IsReady
                            // every frame, so the frame icons follow the session state.
                            if (gamers[i].ready != (gamer).IsReady)
                            {
                                this.SetReady(i, gamer.IsReady);
                            }
                            //Readyでない場合は有無を言わさず準備OKにしてしまう
                            //内部処理用
                            if (networkSession.SessionState == NetworkSessionState.Playing && gamers[i].ready == false)
                            {
                                // Once the session is Playing, any slot still not ready is marked
                                // ready.
                                this.SetReady(i, true);
                            }
                        }
                    }
                }

                //--ゲーム開始待ち
                int playerNum = 0;

                //準備完了しているかどうか
                bool completeReady = true;
                // Each occupied slot must have a built renderer and be ready; empty slots are
                // skipped and become computer players later. With no occupied slot, playerNum
                // stays 0 and nothing starts.
                foreach (GamerInfo g in gamers)
                {
                    if (g.gamer != null)
                    {
                        if (g.Renderer == null || g.ready == false)
                        {
                            completeReady = false;
                        }
                        playerNum++;
                    }
                }

                //参加者がいない場合はゲームを開始しない
                if (playerNum > 0)
                {
                    //準備OKの場合
                    if (completeReady)
                    {
                        // The move to ComBirth happens as soon as every occupied slot is ready
                        // here, online as well. The start packets below are sent only when the
                        // session also reports IsEveryoneReady.
                        stopwatch = Stopwatch.StartNew();			//ストップウォッチ開始
                        state = STATE.ComBirth;						//COM誕生状態へ移行

                        //ネットワークセッションが開始可能な場合は対戦開始
                        if (networkSession != null && networkSession.IsEveryoneReady)
                        {
                            if (networkSession.IsHost)
                            {
                                // Only the host starts the network game. Every machine sends its
                                // own StartFlag, with the slot index taken from Tag.
                                networkSession.StartGame();
                            }

                            //COM誕生状態へ移行
                            this.state = JoinPlayerBaseScreen.STATE.ComBirth;

                            //ローカルプレイヤーの場合はフラグを送信
                            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                            {
                                // Packet layout: Int32 type, then the sender's slot index taken
                                // from Tag. SendData without a recipient sends it to the session
                                // as a whole.
                                this.packetWriter.Write((int)PacketType.StartFlag);
                                this.packetWriter.Write((int)gamer.Tag);
                                gamer.SendData(this.packetWriter, SendDataOptions.Reliable);
                            }
                        }
                    }
                }
            }
			else if(state == STATE.ComBirth)
            {
                //COMのアバター作成開始
                for (int i = 0; i < gamers.Length; i++)
                {
                    // Empty slots become computer players here. DrawFrame then moves them through
                    // the avatar steps.
                    if (gamers[i].gamer == null && gamers[i].syncState == GamerInfo.STATE.none)
                    {
                        // Computer slots start here. This change from none to getProfile is what
                        // DrawFrame's empty-slot branch waits for.
                        gamers[i].syncState = GamerInfo.STATE.getProfile;
                    }
                }

                //1秒経過後はネットワークセッションが所持しているローカルゲーマーから開始通知を送信する
                if (networkSession != null && networkSession.IsDisposed == false)
                {
                    // Uses the stopwatch that was started when the lobby moved to ComBirth.
                    if (stopwatch.Elapsed > TimeSpan.FromSeconds(1))
                    {
                        // After the first second, the start flags are sent again on every
                        // HandleInput call while the state stays ComBirth.
                        foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                        {
                            packetWriter.Write((int)PacketType.StartFlag);
                            packetWriter.Write((int)gamer.Tag);
                            gamer.SendData(packetWriter, SendDataOptions.Reliable);
                        }
                    }
                }

                //準備完了している数を取得
                int count = 0;
                // Offline, a slot counts once its avatar is done; online, it also needs StartFlag.
                // All four slots must count, so empty slots must first have become computer
                // players.
                foreach (GamerInfo i in this.gamers)
                {
                    if (i.syncState == GamerInfo.STATE.done)
                    {
                        //オフラインの場合は無線に繋がらない
                        if (networkSession == null)
                        {
                            count++;
                        }
                        else
                        {
                            if (i.StartFlag)
                            {
                                count++;
                            }
                        }
                    }
                }

                //アバターが完成した場合の処理
                //4人分の完了通知が来ているかチェックする
                if (count == this.gamers.Length)
                {
                    // Every slot's animation is replaced with the Wave preset. Update advances it
                    // only for slots with a gamer.
                    for (int i = 0; i < gamers.Length; i++)
                    {
                        gamers[i].Animation = new AvatarAnimation(AvatarAnimationPreset.Wave);
                    }
                    stopwatch = Stopwatch.StartNew();			//ストップウォッチ開始
                    state = STATE.ComWait;						//COM待機状態へ移行
                }
            }
            else if (state == STATE.ComWait)
            {
                // The stopwatch restarted on entering ComWait gives 1.5 seconds before GoNext.
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(1.5))
                {
                    state = STATE.GoNext;
                }
			}
			else if (state == STATE.GoNext)
			{
                //フェードアウト
                dataList.chara = new Main.Game01.GameMain.GameDataList.CharacterData[gamers.Length];
                for (int i = 0; i < gamers.Length; i++)
                {
                    dataList.chara[i] = new Main.Game01.GameMain.GameDataList.CharacterData();
                    dataList.chara[i].AvatarDescription = gamers[i].Description.Description;
                    dataList.chara[i].AvatarRandomDescription = gamers[i].RandomDescriptionData;
                    dataList.chara[i].Gamer = gamers[i].gamer;
                    dataList.chara[i].GamerProfile = gamers[i].gamerProfile;
                    dataList.chara[i].GamerIcon = gamers[i].gamerIcon;
                    dataList.chara[i].GamerTag = gamers[i].gamertag;
                    // Com is true exactly for slots with no gamer.
                    dataList.chara[i].Com = (gamers[i].gamer == null);
                }

				// The game is created only when the fade raises Exit. The run mode then becomes
				// Game, and GameMain gets the same session and dataList through the loading
				// screen.
				FadeoutFilterScreen fade = new FadeoutFilterScreen();
				fade.Exit += delegate(object sender2, EventArgs e2)
				{
                    Program.game.runData.runMode = RunData.RunMode.Game;
                    Main.Game01.GameMain main = new Main.Game01.GameMain(networkSession, dataList, null);
                    LoadingScreen.Load(this.ScreenManager, true, DorvaBex.Main.Localization.Strings.Common_Loading, null, main);
				};
				ScreenManager.AddScreen(fade, null);
			}
		}

		//準備ON/OFF
		private void SetReady(int index, bool enable)
		{
			// Sets the flag and rebuilds the hints of that slot's menu entry from scratch.
			gamers[index].ready = enable;

			//操作可能内容の表示
			menuEntries[index].keyInfoData.Clear();
			if (networkSession != null)
			{
				//ローカルプレイヤーはネットワークに参加(ホストへ同期)する前であればこの処理が実行される
				//CourseSelectionScreen.LoadContent()
				int localPlayer = 0;
				// The local slot is the Tag of the first LocalNetworkGamer in slot order; if none
				// is found it stays 0.
				for (int i = 0; i < gamers.Length; i++)
				{
					if (gamers[i].gamer != null && gamers[i].gamer is LocalNetworkGamer)
					{
						localPlayer = (int)gamers[i].gamer.Tag;
						break;
					}
				}

                // On the host, its own slot shows ready or not-ready and leave, invite in
                // PlayerMatch, gamer card, and course select while not ready. An occupied remote
                // slot shows leave, gamer card and kick, and an empty slot shows leave only.
                if (networkSession.IsHost)
                {
                    if (index == localPlayer)
                    {
                        if (enable == false)
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateReady));
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateLeaveLobby));
                        }
                        else
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateNotReady));
                        }
                        if (networkSession.SessionType == NetworkSessionType.PlayerMatch)
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateInvite));
                        }
                        menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, DorvaBex.Main.Localization.Strings.Common_GamerCard));
                        if (enable == false)
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Start, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateCourseSelect));
                        }
                    }
                    else
                    {
                        if (gamers[index].gamer != null)
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateLeaveLobby));
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, DorvaBex.Main.Localization.Strings.Common_GamerCard));
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, DorvaBex.Main.Localization.Strings.Network_Kick_Player));
                        }
                        else
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateLeaveLobby));
                        }
                    }
                }
                else
                {
                    // On a client, its own slot shows ready or not-ready plus leave and gamer
                    // card. Other occupied slots show leave and gamer card, and empty slots show
                    // leave only.
                    if (index == localPlayer)
                    {
                        //ローカルプレイヤー
                        if (enable == false)
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateReady));
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateLeaveLobby));
                        }
                        else
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateNotReady));
                        }
                        menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, DorvaBex.Main.Localization.Strings.Common_GamerCard));
                    }
                    else
                    {
                        if (gamers[index].gamer != null)
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateLeaveLobby));
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, DorvaBex.Main.Localization.Strings.Common_GamerCard));
                        }
                        else
                        {
                            menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateLeaveLobby));
                        }
                    }
                }
			}
			else
			{
				//ローカルマルチプレイ
				if (enable == false)
				{
					// Offline, a slot that is not ready shows ready and leave, and only the main
					// gamer's slot adds course select. A ready slot shows not-ready only.
					menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateReady));
					menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateLeaveLobby));
                    // Offline, only the main gamer's slot gets the course-select hint, which
                    // matches the A-button check in HandleInput.
                    if (index == (int)Program.game.currentGamer.PlayerIndex)
                    {
                        menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Start, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateCourseSelect));
                    }
				}
				else
				{
					menuEntries[index].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, DorvaBex.Main.Localization.Strings.JoinPlayer_KeyStateNotReady));
				}
			}
		}

		//アバター作る
		//ThreadAvatarCreateを何回可能な限り呼び出しても同じ結果になるように
		//AvatarRendererを動かしているスレッドを1つにして交代でノードを取得して作成させるようにする
		public static void AvatarCreate(GamerInfo gamerB)
		{
			//ローカルプレイヤー
			if (gamerB.gamer is SignedInGamer)
			{
				// The avatar source is chosen by the gamer's type, and SignedInGamer is tested
				// first. A non-guest SignedInGamer and any NetworkGamer take the description from
				// the request in syncResult; a guest and a slot with no gamer use the slot's
				// random bytes. In the DrawFrame hand-off, a gamer slot is passed on only after
				// its request completed.
				SignedInGamer local = (SignedInGamer)gamerB.gamer;
				if (local.IsGuest == false)
				{
					// syncResult must be the IAsyncResult from BeginGetFromGamer, which is set
					// when the slot moved to getAvatarDescription.
					gamerB.Description = AvatarDescription.EndGetFromGamer(gamerB.syncResult);
				}
				else
				{
					gamerB.Description = new AvatarDescription(gamerB.RandomDescriptionData);
				}
				// Every branch ends the same way: a renderer whose second argument, true, turns on
				// its loading effect, and the Stand0 animation.
				gamerB.Renderer = new AvatarRenderer(gamerB.Description, true);
                gamerB.Animation = new AvatarAnimation(AvatarAnimationPreset.Stand0);
			}
			else if (gamerB.gamer is NetworkGamer)
			{
                gamerB.Description = AvatarDescription.EndGetFromGamer(gamerB.syncResult);
				gamerB.Renderer = new AvatarRenderer(gamerB.Description, true);
                gamerB.Animation = new AvatarAnimation(AvatarAnimationPreset.Stand0);
			}
			else
			{
				gamerB.Description = new AvatarDescription(gamerB.RandomDescriptionData);
				gamerB.Renderer = new AvatarRenderer(gamerB.Description, true);
                gamerB.Animation = new AvatarAnimation(AvatarAnimationPreset.Stand0);
			}
		}

		//メニュー終了
		protected virtual void ReturnPrevScreen(PlayerIndex playerIndex)
		{
			// Virtual, so a derived screen can choose where B leads. Here the loading screen is
			// given a BackgroundScreen and a PlayGameScreen for the pad's player.
			LoadingScreen.Load(ScreenManager, false, null, playerIndex,
				new Main.Game01.BackgroundScreen(),
				new PlayGameScreen());
		}
	}
}
