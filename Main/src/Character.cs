/*
 * Controls one racer of a multi-floor climbing race. Each frame its pad is filled from a local
 * controller, the computer AI, a scripted how-to-play demo or network state, and HandleInput turns
 * that pad into speed, facing and animation states. CollisionCharEffect pushes racers apart, sets
 * the AI awareness flags that ComInputRun reads, and applies hazard hits, while CollisionAttack
 * turns attack frames into knock-downs on other racers and enemies. CourseOutCheck and
 * CheckPointCheck handle falls, respawns, checkpoints and the goal, writing into rank slot arrays
 * shared through the screen's map. Points flow through PointAdd and PointAddAction and are drawn
 * by DrawPoint, and course-outs, checkpoints, goals, point changes and enemy hits are sent as
 * packets whose first byte packs the packet type with this racer's index, which the Read methods
 * replay on the receiving machine.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Main
{
    namespace Game01
    {
        /// <summary>
        /// Adds input handling, the computer AI, course and scoring rules and network packet
        /// handling on top of CharacterBase. Most members read and write fields declared in the
        /// base class, such as pos, vec, state, dominantArm and the algoCollsion* search slots, and
        /// shared screen state such as screen.map and screen.networkSession.
        /// </summary>
        public class Character : CharacterBase
        {

            /// <summary>
            /// Pad操作、1プレイヤーのときに使用する
            /// </summary>
            public BraveFen.AsPad pad;

            /// <summary>
            /// 他の人（ゲストなど）のキャラクターの名前
            /// </summary>
            public string name;
            /// <summary>
            /// 得点
            /// </summary>
            public int point;
            /// <summary>
            /// 【外部リソース】被ってる数
            /// </summary>
            public bool resultBoxtusyuto;
            /// <summary>
            /// 【外部リソース】順位ボックスの順位位置
            /// </summary>
            public int resultBoxtusyutoCount;
            /// <summary>
            /// 【外部リソース】どの星のてっぺんに乗っていたかでリザルト画面での順位を決める
            /// </summary>
            public int resultwinner;



            /// <summary>
            /// Difficulty of the computer racer. The integer values follow declaration order, so
            /// Easy is 0, Normal 1 and Hard 2; ComInputRun and ComInputAttack map these three to a
            /// roll size and give Max no mapping.
            /// </summary>
            private enum ComAlgorithm
            {
                Easy,
                Normal,
                Hard,
                Max,
            }


            /// <summary>
            /// Com操作、アルゴリズム
            /// </summary>
            private ComAlgorithm comAlgorithm = ComAlgorithm.Normal;

            /// <summary>
            /// 得点の加算減算
            /// </summary>
            private int pointAdd;
            /// <summary>
            /// 画面に得点を表示する現在時間
            /// </summary>
            private TimeSpan pointAddTime;
            /// <summary>
            /// Lifetime of the pop-up: 3 s for a change set by PointAddAction, 2 s for a total set
            /// by PointDisp. DrawPoint stops drawing once pointAddTime reaches it.
            /// </summary>
            private TimeSpan pointAddEndTime;
            /// <summary>
            /// Text drawn by DrawPoint. A positive change gets a leading plus, so 100 becomes
            /// "+100", while -100 stays "-100" and 0 stays "0".
            /// </summary>
            private string pointAddString;
            /// <summary>
            /// Half the measured size of pointAddString, used as the draw origin so the text is
            /// centred on pointDrawPos2D; it is remeasured every time the string changes.
            /// </summary>
            private Vector2 pointAddOrigin;
            /// <summary>
            /// Screen position of the pop-up. Only PointDisp moves it, so a pop-up started by
            /// PointAddAction is drawn wherever the last PointDisp placed it, or at the parked
            /// starting value.
            /// </summary>
            private Vector2 pointDrawPos2D;

            /// <summary>
            /// Network gamer used when sending this racer's packets; null offline or when no gamer
            /// matched. Sends go out only when it is a LocalNetworkGamer, so on machines that do
            /// not own the racer the per-racer sends do nothing.
            /// </summary>
            public NetworkGamer gamer;

            /// <summary>
            /// Builds the racer for slot ix. screen and index used below are base-class members,
            /// and the game data for slot ix supplies the avatar, the name and whether the racer is
            /// computer-controlled.
            /// </summary>
            public Character(GameMain s, BraveFen.AsPad p, int ix)
                : base(s, ix)
            {
                // A null pad is replaced by one built with PlayerIndex -1; everywhere a negative
                // pad.index means "no physical controller", so fixed buttons (square, cross,
                // triangle) are read instead of the key configuration and vibration is skipped.
                pad = (p != null) ? p : new BraveFen.AsPad((PlayerIndex)(-1));

                // Builds the avatar model from the avatar description stored for this slot.
                CreateModel(screen.gameDataList.chara[index].AvatarDescription);
                name = s.gameDataList.chara[ix].GamerTag;
                // com decides the whole control path: which gamer is bound below, which input
                // source InputUpdate uses and whether stick data is added to outgoing character
                // packets.
                com = s.gameDataList.chara[ix].Com;
                // algoType must follow com; ChangeComPlayer sets both in the same order.
                algoType = !com ? AlgoType.Player : AlgoType.Com;

                point = 0;

                pointAdd = 0;

                // Random value in 0..3 chosen once per racer and kept for the result screen.
                resultwinner = Program.game.random.Next(4);

                // Parks the point pop-up well off screen until PointDisp places it.
                pointDrawPos2D = new Vector2(-256, -256);

                // Network play binds each racer to a gamer: a human racer to the gamer whose Tag
                // equals this racer's index, a computer racer to the session host, because the
                // host drives every computer racer. If no gamer matches, gamer stays null and the
                // sends below that cast it to LocalNetworkGamer are skipped.
                if (screen.networkSession != null)
                {
                    if (!com)
                    {
                        foreach (var g in screen.networkSession.AllGamers)
                        {
                            // Tag is unboxed with an int cast, so every gamer in the session must
                            // carry an int Tag; a null or non-int Tag would throw here.
                            if (index == (int)g.Tag)
                            {
                                gamer = g;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var g in screen.networkSession.AllGamers)
                        {
                            if (g.IsHost)
                            {
                                gamer = g;
                                break;
                            }
                        }
                    }
                }

                // The saved option value is cast straight to the enum, so it must lie in 0..2
                // (Easy, Normal, Hard); Max and other values fall through to the default branches,
                // which leave per at 0.
                comAlgorithm = (ComAlgorithm)Program.game.systemData.comAlgorithm;
            }


            /// <summary>
            /// Only the machine that owns this racer decides course-outs; other machines replay
            /// them from CourseOut packets in ReadCourseOutPacket.
            /// </summary>
            protected override void CourseOutCheck(GameTime gameTime)
            {
                if (!IsNetSelf)
                {
                    return;
                }

                // Height is measured relative to the camera scroll, so the limits are
                // screen-relative: below -85 the racer is knocked down, below CourseOutLevel2Y it
                // is removed and waits to respawn.
                Vector3 fpos = pos - screen.camera.scrollPos;
                // Every check here needs the Game run mode; in Edit, HowToPlay and other modes no
                // course-out, removal or respawn happens.
                if (Program.game.runData.runMode == RunData.RunMode.Game)
                {
                    // rebirthWaitEnable splits the method in two: false means the racer is in play
                    // and its height is tested against the limits; true means it is parked and
                    // waiting for rebirthPos.
                    if (!rebirthWaitEnable)
                    {
                        // The IsStateDownAll check stops a knocked-down racer from losing 100
                        // points again every frame while it is still below the line.
                        if (fpos.Y < CourseOutLevel1Y && !IsStateDownAll)
                        {

                            // The knock-down is applied here and replayed remotely from the kind-1
                            // packet below, while the point loss goes through PointAdd, which
                            // sends its own PointData packet.
                            CourseOutLevel1Action(gameTime);
                            PointAdd(PointCourseOut);
                            // A disposed session is skipped so nothing is written or sent after
                            // the session has ended.
                            if (screen.networkSession != null && !screen.networkSession.IsDisposed)
                            {
                                // The as cast gives null when gamer is a remote gamer or unset, so
                                // only the machine that holds this racer's local gamer sends.
                                LocalNetworkGamer lg = gamer as LocalNetworkGamer;
                                if (lg != null)
                                {
                                    // One packet per remote gamer; the writer is filled again
                                    // before each SendData call because each call takes the
                                    // written data.
                                    foreach (NetworkGamer g in screen.networkSession.RemoteGamers)
                                    {
                                        if (!g.IsDisposed)
                                        {
                                            // Packet header byte: packet type in the low bits and
                                            // racer index shifted into the high four bits, so the
                                            // index must stay in 0..15. The next byte is the
                                            // course-out kind (1 knock-down, 2 removal, 3 respawn
                                            // at a position).
                                            byte p = (byte)GameMain.PacketType.CourseOutData;
                                            p |= (byte)(index << 4);
                                            screen.packetWriter.Write(p);
                                            screen.packetWriter.Write((byte)1);
                                            lg.SendData(screen.packetWriter, SendDataOptions.ReliableInOrder, g);
                                        }
                                    }
                                }
                            }
                        }
                        // Not an else: a racer that drops below both limits in one frame gets the
                        // knock-down and the removal together.
                        if (fpos.Y < CourseOutLevel2Y)
                        {

                            // Removal carries no point change of its own; only the knock-down
                            // above costs points.
                            CourseOutLevel2Action(gameTime);
                            if (screen.networkSession != null && !screen.networkSession.IsDisposed)
                            {
                                LocalNetworkGamer lg = gamer as LocalNetworkGamer;
                                if (lg != null)
                                {
                                    foreach (NetworkGamer g in screen.networkSession.RemoteGamers)
                                    {
                                        if (!g.IsDisposed)
                                        {
                                            byte p = (byte)GameMain.PacketType.CourseOutData;
                                            p |= (byte)(index << 4);
                                            screen.packetWriter.Write(p);
                                            screen.packetWriter.Write((byte)2);
                                            lg.SendData(screen.packetWriter, SendDataOptions.ReliableInOrder, g);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // While waiting to respawn the racer is parked far away; it is placed back
                        // only once rebirthPos holds a value.
                        if (rebirthPos != null)
                        {

                            // CourseOutRebirthAction clears both rebirthPos and rebirthWaitEnable,
                            // so this branch runs once per respawn and the next frame goes back to
                            // the height tests.
                            CourseOutRebirthAction(gameTime, rebirthPos.Value);
                            if (screen.networkSession != null && !screen.networkSession.IsDisposed)
                            {
                                LocalNetworkGamer lg = gamer as LocalNetworkGamer;
                                if (lg != null)
                                {
                                    foreach (NetworkGamer g in screen.networkSession.RemoteGamers)
                                    {
                                        if (!g.IsDisposed)
                                        {
                                            byte p = (byte)GameMain.PacketType.CourseOutData;
                                            p |= (byte)(index << 4);
                                            screen.packetWriter.Write(p);
                                            screen.packetWriter.Write((byte)3);
                                            // The receiver passes this Vector3 straight to
                                            // CourseOutRebirthAction, as kind 3 in
                                            // ReadCourseOutPacket.
                                            screen.packetWriter.Write(pos);
                                            lg.SendData(screen.packetWriter, SendDataOptions.ReliableInOrder, g);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Keeps the parked racer 10000 units out along its own horizontal
                            // direction, 150 above the scroll position, so it stays out of play.
                            // If X and Z are both 0, Normalize yields NaN.
                            Vector2 vb = new Vector2(pos.X, pos.Z);
                            vb.Normalize();
                            vb *= 10000;
                            // This runs on every frame of the wait, so the racer is pinned in
                            // place with zero speed in the Stand state, and StartClip is called on
                            // each of those frames.
                            pos = new Vector3(vb.X, 150.0f, vb.Y);
                            pos += screen.camera.scrollPos;
                            SetPos(pos);
                            vec = Vector3.Zero;
                            model.StartClip(animClip[(int)STATE.Stand]);
                            ChangeState(STATE.Stand);
                        }

                    }
                }
            }

            /// <summary>
            /// Checkpoints and the goal award ranked points: the first empty slot in the rank array
            /// goes to this racer, and a racer that already holds a slot stops searching, so nobody
            /// is ranked twice.
            /// </summary>
            protected override void CheckPointCheck(GameTime gameTime)
            {
                // Checkpoints and the goal are both limited to the Game run mode; only checkpoints
                // also need ScoreAttack and the host.
                if (Program.game.runData.runMode == RunData.RunMode.Game)
                {
                    // チェックポイント
                    if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack && IsNetHost)
                    {
                        // Checkpoint n starts at floor (n+1)*10. For example, with checkPointIndex
                        // 0 the line is 10 floors times FloorSapalateHeightSize; the top of the whole floor
                        // list ends the range so the goal area gives no checkpoint.
                        float cpBeginY = (checkPointIndex + 1) * Map.FloorCheckPointSepalate * Map.FloorSapalateHeightSize;
                        // The upper bound is the top of the whole floor list rather than the next
                        // checkpoint line, so a racer that passes several lines at once still
                        // takes one checkpoint per call, and the next line is tested on a later
                        // call.
                        float cpEndY = screen.map.floorListTotalSize * Map.FloorSapalateHeightSize;
                        if (pos.Y >= cpBeginY && pos.Y < cpEndY)
                        {
                            // Slot position is rank: slot 0 is first place, so scanning upward
                            // gives the best free rank.
                            for (int cpi = 0; cpi < screen.map.checkPointState[checkPointIndex].index.Length; cpi++)
                            {
                                // Already ranked at this checkpoint: the loop stops and
                                // checkPointIndex is left as it is.
                                if (screen.map.checkPointState[checkPointIndex].index[cpi] == this)
                                {
                                    break;
                                }
                                if (screen.map.checkPointState[checkPointIndex].index[cpi] == null)
                                {
                                    // CheckPointAction writes into the slots of the current
                                    // checkPointIndex, so it has to run before the increment
                                    // further down.
                                    CheckPointAction(gameTime, cpi);
                                    if (screen.networkSession != null)
                                    {
                                        foreach (NetworkGamer g in screen.networkSession.RemoteGamers)
                                        {
                                            if (!g.IsDisposed)
                                            {
                                                // Packet layout is header byte, rank byte, then the
                                                // checkpoint index as a short; ReadCheckPointPacket
                                                // reads them back in that order.
                                                byte p = (byte)GameMain.PacketType.CheckPointData;
                                                p |= (byte)(index << 4);
                                                screen.packetWriter.Write(p);
                                                screen.packetWriter.Write((byte)cpi);
                                                screen.packetWriter.Write((short)checkPointIndex);
                                                // Sent through the first local gamer, not this
                                                // racer's gamer, because the host also sends for
                                                // remote and computer racers.
                                                screen.networkSession.LocalGamers[0].SendData(screen.packetWriter, SendDataOptions.Reliable, g);
                                            }
                                        }
                                    }
                                    // The index advances only once a slot is taken; with every
                                    // slot full the racer stays on this checkpoint.
                                    checkPointIndex++;
                                    break;
                                }
                            }
                        }
                    }

                    // ゴール
                    if (!goalDone && !rebirthWaitEnable)
                    {
                        // Walks the drawn floors from the bottom of the front area, adding up
                        // floor heights, to find the height of the goal floor.
                        Vector3 t = Vector3.Zero;
                        Vector3 v = screen.map.drawFrontArea.offsetBegin;
                        // s is the running height in floor units at the bottom of floor i. For
                        // example, with sizeBegin 12 and a first drawn floor of size 2, s is 14
                        // when the second floor is reached.
                        float s = screen.map.drawFrontArea.sizeBegin;
                        // Only floors in the drawn front range are walked, so a goal floor outside
                        // that range is not found on this call.
                        for (int i = screen.map.drawFrontArea.floorBegin; i <= screen.map.drawFrontArea.floorEnd; i++)
                        {
                            // フロアの消滅を調べる
                            Map.FloorType ft = screen.map.floorList[i].type;
                            if (ft == Map.FloorType.FloorGoal)
                            {
                                // The goal line is the bottom of the goal floor in world units,
                                // and the racer must be strictly above it.
                                t.Y = s * Map.FloorSapalateHeightSize;
                                if (pos.Y > t.Y)
                                {
                                    // ゴールポイント獲得
                                    for (int golptno = 0; golptno < screen.map.goalPointState.index.Length; golptno++)
                                    {
                                        if (screen.map.goalPointState.index[golptno] == this)
                                        {
                                            break;
                                        }
                                        if (screen.map.goalPointState.index[golptno] == null)
                                        {
                                            // A racer that is still flashing after a respawn
                                            // cannot take a goal slot; this stops it holding two
                                            // goal points. It gets its flashing time shortened to
                                            // 0.1 seconds instead and can claim the slot once that
                                            // ends.
                                            if (flashingEnable)
                                            {
                                                // リスポーンでアイテムを回収してもゴール判定もしてしまい
                                                // 2つのゴールポイントを押さえバグになるので内部時間が 100% 復旧しているかで判断する
                                                if (flashingTotalTimeSec > 0.1f)
                                                {
                                                    // The test against 0.1 means that once the flashing
                                                    // total has been cut to 0.1 the call is not repeated
                                                    // on every frame the racer stays above the line.
                                                    SetFlashingEnable(true, 0.1f);
                                                }
                                            }
                                            else
                                            {
                                                // The goal slot is taken only on the host; clients
                                                // fill it in from the Goal packet, which also
                                                // carries the full score so every machine ends on
                                                // the same total.
                                                if (IsNetHost)
                                                {
                                                    GoalAction(gameTime, golptno);
                                                    if (screen.networkSession != null && !screen.networkSession.IsDisposed)
                                                    {
                                                        foreach (NetworkGamer g in screen.networkSession.RemoteGamers)
                                                        {
                                                            if (!g.IsDisposed)
                                                            {
                                                                byte p = (byte)GameMain.PacketType.GoalData;
                                                                p |= (byte)(index << 4);
                                                                screen.packetWriter.Write(p);
                                                                screen.packetWriter.Write((byte)golptno);
                                                                // point is written as an int after GoalAction has
                                                                // added the goal points, which is what
                                                                // ReadGoalPacket subtracts again.
                                                                screen.packetWriter.Write(point);
                                                                screen.networkSession.LocalGamers[0].SendData(screen.packetWriter, SendDataOptions.Reliable, g);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Whether a slot was claimed, the flashing was
                                            // shortened or a client only waited, the search stops
                                            // at the first free slot.
                                            break;
                                        }
                                    }
                                }
                            }
                            // The floor index, height and size sums must move forward together
                            // each pass, or the goal height is wrong for every floor after this
                            // one.
                            v.Y += (Map.FloorSize[(int)ft] * Map.FloorSapalateHeightSize);
                            s += Map.FloorSize[(int)ft];
                        }
                    }
                }
            }


            /// <summary>
            /// Automatic difficulty: when a human leads, computer racers ranked lower get stronger;
            /// when a computer leads, computer racers ease off, but ranks 3 and 4 only go back to
            /// Normal.
            /// </summary>
            protected override void UpdateComAlgorithm()
            {
                if (!com)
                {
                    return;
                }

                // OPTの設定確認
                if (!Program.game.systemData.comAlgorithmAuto)
                {
                    return;
                }

                // GetTopCharacter gives an index into screen.character; the leader's com flag
                // picks which of the two tables below is used.
                int topci=GetTopCharacter();
                if (!screen.character[topci].com)
                {
                    // プレイヤーが１位の場合、プレイヤーが第３位以下になったらレベルを上げる

                    switch (GetRank())
                    {
                    // GetRank counts from 0, so case 0 is first place. A computer racer in first
                    // place is set to Easy in both tables.
                    case 0:
                        // プレイヤーが１位
                        comAlgorithm = ComAlgorithm.Easy;
                        break;
                    case 1:
                        // Comが２位
                        comAlgorithm = ComAlgorithm.Normal;
                        break;
                    case 2:
                        // Comが３位
                        comAlgorithm = ComAlgorithm.Hard;
                        break;
                    case 3:
                        // Comが４位
                        comAlgorithm = ComAlgorithm.Hard;
                        break;
                    default:
                        // Ranks past the fourth place fall back to Normal.
                        comAlgorithm = ComAlgorithm.Normal;
                        break;
                    }
                }
                else
                {
                    // Comが１位の場合、Comが第３位以下になったらレベルを下げる

                    switch (GetRank())
                    {
                    // With a computer leader no racer is raised to Hard; ranks 0 and 1 ease off to
                    // Easy.
                    case 0:
                        // Comが１位
                        comAlgorithm = ComAlgorithm.Easy;
                        break;
                    case 1:
                        // Comが２位
                        comAlgorithm = ComAlgorithm.Easy;
                        break;
                    case 2:
                        // Comが３位
                        comAlgorithm = ComAlgorithm.Normal;
                        break;
                    case 3:
                        // Comが４位
                        comAlgorithm = ComAlgorithm.Normal;
                        break;
                    default:
                        comAlgorithm = ComAlgorithm.Normal;
                        break;
                    }
                }
            }

            /// <summary>
            /// Game and Edit use the racing AI; HowToPlay plays the scripted demo; in any other
            /// mode the pad is left empty.
            /// </summary>
            private void ComInput()
            {
                if (Program.game.runData.runMode == RunData.RunMode.Game || Program.game.runData.runMode == RunData.RunMode.Edit)
                {
                    ComInputExe();
                }
                else if (Program.game.runData.runMode == RunData.RunMode.HowToPlay)
                {
                    HowToPlayInputExe();
                }
            }
            /// <summary>
            /// Run input is set first, then attack input; the attack code only adds the triangle
            /// trigger, so it joins whatever movement ComInputRun chose.
            /// </summary>
            private void ComInputExe()
            {
                ComInputRun();
                ComInputAttack();
            }
            /// <summary>
            /// Left empty: on client machines computer racers receive no input, and their movement
            /// comes from the packets the host sends.
            /// </summary>
            private void NetComInput()
            {
            }
            /// <summary>
            /// Rebuilds a remote human's pad from the last stick and dash state received; jump and
            /// attack triggers are not rebuilt here.
            /// </summary>
            private void NetInput()
            {
                // sendState is filled by ReadCharacterPacket. The stick is copied on every call,
                // so the last received value keeps being used until a newer packet arrives.
                pad.lsx = sendState.padLs.X;
                pad.lsy = sendState.padLs.Y;
                if (sendState.padRun)
                {
                    // Dash is shown as the square button, which HandleInput reads only when
                    // pad.index is negative, as for pads built from a null argument.
                    pad.press |= BraveFen.AsPad.KEY_SQUARE;
                }
            }

            /// <summary>
            /// Attack chance is 1 in per each frame when an opponent is near ahead: Easy 1/8,
            /// Normal 1/4, Hard 1/2.
            /// </summary>
            private void ComInputAttack()
            {
                // 攻撃

                int per = 0;
                // per must not stay 0: Random.Next(0) always returns 0, so an unset level would
                // make every roll succeed.
                switch (comAlgorithm)
                {
                case ComAlgorithm.Easy:
                    per = 8;
                    break;
                case ComAlgorithm.Normal:
                    per = 4;
                    break;
                case ComAlgorithm.Hard:
                    per = 2;
                    break;
                default:
                    break;
                }

                // Only ground and jump states can attack; in any other state, such as caught or
                // knocked down, no trigger is set.
                if (IsStateGround)
                {
                    if (algoCollsionCharNear)
                    {
                        if (Program.game.random.Next(per) == 0)
                        {
                            // trig is an edge input; HandleInput turns triangle into AttackFront
                            // on the ground or JumpAttackFront in the air, the latter once until
                            // jumpAttackDone is cleared.
                            pad.trig |= BraveFen.AsPad.KEY_TRIANGLE;
                        }
                    }
                }
                else if (IsStateJump)
                {
                    if (algoCollsionCharNear)
                    {
                        if (Program.game.random.Next(per) == 0)
                        {
                            pad.trig |= BraveFen.AsPad.KEY_TRIANGLE;
                        }
                    }
                }
            }


            /// <summary>
            /// Movement rolls succeed with chance 1 in per each frame: Easy 1/3, Normal 1/2, Hard
            /// always. The branches below are checked in priority order and only the first match
            /// acts.
            /// </summary>
            private void ComInputRun()
            {
                int per = 0;
                switch (comAlgorithm)
                {
                case ComAlgorithm.Easy:
                    per = 3;
                    break;
                case ComAlgorithm.Normal:
                    per = 2;
                    break;
                case ComAlgorithm.Hard:
                    per = 1;
                    break;
                default:
                    break;
                }

                // algoCollsion* flags come from CollisionCharEffect on the previous frame; slot 0
                // is the area straight ahead or above, and slots 1 and 2 are the right and left
                // sides.
                if (IsGround)
                {
                    // Up flag from CollisionCharEffect: a full stick down is below -0.5, which
                    // HandleInput turns into a crouch when a map floor is underfoot.
                    if (algoCollsionEffectUp)
                    {
                        if (Program.game.random.Next(per) == 0)
                        {
                            pad.lsy = -1;
                        }
                    }
                    else if (algoCollsionEffectDown)
                    {
                        // Down flag, a disc warning on the racer's own floor: the racer jumps
                        // instead.
                        if (Program.game.random.Next(per) == 0)
                        {
                            pad.trig |= BraveFen.AsPad.KEY_CROSS;
                        }
                    }
                    else if (algoCollsionCharUpFloor && algoCollsionUpFloor[0].IsEnable() && GetAlgoCollisionUpFloorMaterial(AlgoUpFloorSearchType.Up) != Map.MaterialType.Mat_Iron && GetAlgoCollisionUpFloorMaterial(AlgoUpFloorSearchType.Up) != Map.MaterialType.Mat_Char)
                    {
                        if (Program.game.random.Next(per) == 0)
                        {
                            pad.trig |= BraveFen.AsPad.KEY_CROSS;
                        }
                    }
                    else if (System.Math.Abs(vec.X) >= RunSpeed && algoCollsionNowFloor[0].IsEnable() && (!algoCollsionUpFloor[0].IsEnable() || (algoCollsionUpFloor[0].IsEnable() && GetAlgoCollisionUpFloorMaterial(AlgoUpFloorSearchType.Up) != Map.MaterialType.Mat_Iron)) && ((vec.X > 0 && !algoCollsionNowFloor[1].IsEnable()) || (vec.X < 0 && !algoCollsionNowFloor[2].IsEnable())))
                    {
                        // Reached when the racer moves at RunSpeed or more with floor underfoot,
                        // no iron above, and no floor on the side it is heading toward, for
                        // example vec.X above 0 with side slot 1 empty. It then dashes and jumps
                        // toward its facing side.
                        if (Program.game.random.Next(per) == 0)
                        {
                            if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                            {
                                pad.lsx = 1;
                            }
                            else
                            {
                                pad.lsx = -1;
                            }
                            pad.press |= BraveFen.AsPad.KEY_SQUARE;
                            pad.trig |= BraveFen.AsPad.KEY_CROSS;
                        }
                    }
                    // どの方向から入力しても降りれない場合
                    else if (!algoCollsionUpFloor[0].IsEnable() && (algoCollsionUpFloor[1].IsEnable() || algoCollsionUpFloor[2].IsEnable()))
                    {
                        if (Program.game.random.Next(per) == 0)
                        {
                            // If the upper floor is missing on the facing side, the racer turns
                            // toward the other side, where the outer test found a floor. Otherwise
                            // the upper floor is on the facing side and it jumps, but only while
                            // slower than RunSpeed.
                            if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right && !algoCollsionUpFloor[1].IsEnable() || dominantArm == BraveFen.AsAvatarModel.DominantArm.Left && !algoCollsionUpFloor[2].IsEnable())
                            {
                                if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                {
                                    pad.lsx = -1;
                                }
                                else
                                {
                                    pad.lsx = 1;
                                }
                            }
                            else
                            {
                                if (System.Math.Abs(vec.X) < RunSpeed)
                                {
                                    pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                }
                            }

                            // The speed checks below may overwrite the stick chosen above; they
                            // form an else-if chain, so only the first matching threshold acts.
                            if (System.Math.Abs(vec.X) >= WalkMaxSpeed)
                            {
                                if (Program.game.random.Next(10) == 0)
                                {
                                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                    {
                                        pad.lsx = -1;
                                    }
                                    else
                                    {
                                        pad.lsx = 1;
                                    }
                                }
                            }
                            else if (System.Math.Abs(vec.X) >= RunSpeed)
                            {
                                if (Program.game.random.Next(2) == 0)
                                {
                                    // Pushes the stick against the current X speed, clamped to
                                    // -1..1, to slow down.
                                    pad.lsx = MathHelper.Clamp(-vec.X, -1.0f, 1.0f);
                                }
                            }
                        }
                    }
                    // 上下移動のエレベーター
                    else if (GetAlgoCollisionUpFloorMaterial(AlgoUpFloorSearchType.Up) != Map.MaterialType.Mat_Iron && algoCollsionUpFloor[0].IsEnable() && (algoCollsionUpFloor[1].IsEnable() || algoCollsionUpFloor[2].IsEnable()) && algoCollsionNowFloor[0].IsEnable() && ((algoCollsionNowFloor[2].IsEnable() && algoCollsionNowFloor[1].IsEnable()) || (!algoCollsionNowFloor[2].IsEnable() && !algoCollsionNowFloor[1].IsEnable())))
                    {
                        // Reached for an upper floor ahead plus one on a side, no iron above,
                        // floor underfoot, and the two side slots underfoot either both present or
                        // both absent. The reaction matches the case above except for the reverse
                        // chance.
                        if (Program.game.random.Next(per) == 0)
                        {
                            if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right && !algoCollsionUpFloor[1].IsEnable() || dominantArm == BraveFen.AsAvatarModel.DominantArm.Left && !algoCollsionUpFloor[2].IsEnable())
                            {
                                if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                {
                                    pad.lsx = -1;
                                }
                                else
                                {
                                    pad.lsx = 1;
                                }
                            }
                            else
                            {
                                if (System.Math.Abs(vec.X) < RunSpeed)
                                {
                                    pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                }
                            }

                            if (System.Math.Abs(vec.X) >= WalkMaxSpeed)
                            {
                                // This case reverses with a 1 in 2 chance where the previous case
                                // uses 1 in 10.
                                if (Program.game.random.Next(2) == 0)
                                {
                                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                    {
                                        pad.lsx = -1;
                                    }
                                    else
                                    {
                                        pad.lsx = 1;
                                    }
                                }
                            }
                            else if (System.Math.Abs(vec.X) >= RunSpeed)
                            {
                                if (Program.game.random.Next(2) == 0)
                                {
                                    pad.lsx = MathHelper.Clamp(-vec.X, -1.0f, 1.0f);
                                }
                            }
                        }
                    }
                    // グルグル回る円盤
                    else if (algoCollsionNowFloor[0].IsEnable() && GetAlgoCollisionNowBlockObjectTypeSidle(AlgoNowFloorSearchType.Down))
                    {
                        // On rotating or moving floors the racer walks with a random stick value
                        // from 0 to 1 (negated when facing left), so it drifts instead of running
                        // off the edge.
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            pad.lsx = (float)(Program.game.random.NextDouble());
                        }
                        else
                        {
                            pad.lsx = -(float)(Program.game.random.NextDouble());
                        }
                    }
                    // 上下移動のフロア
                    else if (algoCollsionNowFloor[0].IsEnable() && GetAlgoCollisionNowBlockObjectTypeVertical(AlgoNowFloorSearchType.Down))
                    {
                        // Same random drift as the disc case, for a vertically moving floor
                        // underfoot.
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            pad.lsx = (float)(Program.game.random.NextDouble());
                        }
                        else
                        {
                            pad.lsx = -(float)(Program.game.random.NextDouble());
                        }
                    }
                    // グルグル回る円盤
                    else if (GetAlgoCollisionUpBlockObjectTypeSidle(AlgoUpFloorSearchType.Up))
                    {
                        // Same drift when the Up search slot holds a side-moving floor.
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            pad.lsx = (float)(Program.game.random.NextDouble());
                        }
                        else
                        {
                            pad.lsx = -(float)(Program.game.random.NextDouble());
                        }
                    }
                    // 上下移動のフロア
                    else if (GetAlgoCollisionUpBlockObjectTypeVertical(AlgoUpFloorSearchType.Up))
                    {
                        // Same drift when the Up search slot holds a vertically moving floor.
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            pad.lsx = (float)(Program.game.random.NextDouble());
                        }
                        else
                        {
                            pad.lsx = -(float)(Program.game.random.NextDouble());
                        }
                    }
                    else
                    {
                        // Nothing special nearby: dash the way the racer is facing.
                        pad.press |= BraveFen.AsPad.KEY_SQUARE;
                        // Facing decides direction: lsx is 1 for Right and -1 for Left.
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            pad.lsx = 1;
                        }
                        else
                        {
                            pad.lsx = -1;
                        }
                    }
                }
                else if (IsStateCaught)
                {
                    // Hanging from a ledge: pushes up to climb, with the same 1 in per chance.
                    if (Program.game.random.Next(per) == 0)
                    {
                        pad.lsy = 1;
                    }
                }
                else if (vec.Y > 0)
                {
                    // Rising in a jump: the racer steers toward its facing side on every frame,
                    // with no roll.
                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                    {
                        pad.lsx = 1;
                    }
                    else
                    {
                        pad.lsx = -1;
                    }

                    // 1F上にフロアがなく0F上か1F上にフロアがあるとき
                    if (!algoCollsionUpFloor[0].IsEnable() && (algoCollsionUpFloor[1].IsEnable() || algoCollsionUpFloor[2].IsEnable()))
                    {
                        // Holding cross while rising keeps HandleInput stepping through the
                        // JumpSpeed table. It is held when the upper floor ahead is missing but a
                        // side one exists, or when there is no floor underfoot on the facing side.
                        pad.press |= BraveFen.AsPad.KEY_CROSS;
                    }
                    else if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right && !algoCollsionNowFloor[1].IsEnable() || dominantArm == BraveFen.AsAvatarModel.DominantArm.Left && !algoCollsionNowFloor[2].IsEnable())
                    {
                        pad.press |= BraveFen.AsPad.KEY_CROSS;
                    }
                }
                else
                {
                    // Falling: steers toward a floor on the facing side if one is found; otherwise
                    // it steers away as set below.
                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                    {
                        // Upper slot 3 is read for a right-facing racer and slot 4 for a
                        // left-facing one; together with the side slot underfoot they decide
                        // whether there is floor on its side.
                        if (algoCollsionUpFloor[3].IsEnable() || algoCollsionNowFloor[1].IsEnable())
                        {
                            pad.lsx = 1;
                            return;
                        }
                    }
                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Left)
                    {
                        if (algoCollsionUpFloor[4].IsEnable() || algoCollsionNowFloor[2].IsEnable())
                        {
                            pad.lsx = -1;
                            return;
                        }
                    }

                    if (algoCollsionNowFloor[0].IsEnable())
                    {
                        // とりあえず1F上にある落下段の判定を一方通行にしたいので反対にしている。
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            pad.lsx = -1;
                        }
                        else
                        {
                            pad.lsx = 1;
                        }
                    }
                    else
                    {
                        // No floor directly below: the racer steers toward floor on its facing
                        // side first, then toward floor on the other side, and otherwise keeps its
                        // facing direction.
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            if (algoCollsionNowFloor[1].IsEnable())
                            {
                                pad.lsx = 1;
                            }
                            else if (algoCollsionNowFloor[2].IsEnable())
                            {
                                pad.lsx = -1;
                            }
                            else
                            {
                                pad.lsx = 1;
                            }
                        }
                        else
                        {
                            if (algoCollsionNowFloor[2].IsEnable())
                            {
                                pad.lsx = -1;
                            }
                            else if (algoCollsionNowFloor[1].IsEnable())
                            {
                                pad.lsx = 1;
                            }
                            else
                            {
                                pad.lsx = -1;
                            }
                        }

                    }
                }
            }

            /// <summary>
            /// Scripted demo input for racer 0, driven by screen.howToPlayState and the demo
            /// screen's timers and event counter. Every state except Crouch, Walk and Run assumes a
            /// HowToPlayBase screen exists; if none is found, howToPlay is null and those states
            /// throw.
            /// </summary>
            private void HowToPlayInputExe()
            {
                // Takes the first HowToPlayBase found among the screen manager's screens.
                HowToPlayBase howToPlay = null;
                foreach (BraveFen.GameScreen gs in screen.ScreenManager.GetScreens())
                {
                    if (gs is HowToPlayBase)
                    {
                        howToPlay = gs as HowToPlayBase;
                        break;
                    }
                }

                switch (screen.howToPlayState)
                {
                case GameMain.HowToPlayState.Walk:

                    // Every demo state acts only for racer 0; other racers get no input from this
                    // method.
                    if (index == 0)
                    {
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            // Paces back and forth: turns round once the angle around the tower
                            // passes +/-25 degrees.
                            if (MathHelper.ToDegrees(GetPos2RotY(pos)) > 25.0f)
                            {
                                ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);
                            }
                            else
                            {
                                // Full stick without dash, so HandleInput accelerates by
                                // WalkSpeed.
                                pad.lsx = 1;
                            }
                        }
                        else
                        {
                            if (MathHelper.ToDegrees(GetPos2RotY(pos)) < -25.0f)
                            {
                                ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                            }
                            else
                            {
                                pad.lsx = -1;
                            }
                        }
                    }
                    break;
                case GameMain.HowToPlayState.Run:

                    if (index == 0)
                    {
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            if (MathHelper.ToDegrees(GetPos2RotY(pos)) > 25.0f)
                            {
                                ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);
                            }
                            else
                            {
                                pad.lsx = 1;
                                // Square is added so HandleInput accelerates by RunSpeed instead.
                                pad.press |= BraveFen.AsPad.KEY_SQUARE;
                            }
                        }
                        else
                        {
                            if (MathHelper.ToDegrees(GetPos2RotY(pos)) < -25.0f)
                            {
                                ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                            }
                            else
                            {
                                pad.lsx = -1;
                                pad.press |= BraveFen.AsPad.KEY_SQUARE;
                            }
                        }
                    }
                    break;
                case GameMain.HowToPlayState.Crouch:

                    if (index == 0)
                    {
                        // Crouches on even seconds and stands on odd ones.
                        if ((howToPlay.howToPlayTime.Seconds % 2 == 0))
                        {
                            pad.lsy = -1;
                        }
                    }
                    break;
                case GameMain.HowToPlayState.Jump:

                    if (index == 0)
                    {
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                        {
                            pad.lsx = 1;
                        }
                        else
                        {
                            pad.lsx = -1;
                        }
                        if (IsGround)
                        {
                            // Jumps again on landing once more than 1 second has passed since the
                            // last jump, and holds jump while rising for full height.
                            if (howToPlay.howToPlayTimeSub.TotalSeconds > 1.0)
                            {
                                pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                howToPlay.howToPlayTimeSub = TimeSpan.Zero;
                            }
                        }
                        else
                        {
                            if (vec.Y > 0)
                            {
                                pad.press |= BraveFen.AsPad.KEY_CROSS;
                            }
                        }
                        // After 26.5 seconds the demo puts racer 0 back at the start and rebuilds
                        // every floor block broken during the demo.
                        if (howToPlay.howToPlayTime.TotalSeconds > 26.5)
                        {
                            // The reset sets pos directly and turns the racer back to face right
                            // before the floors are rebuilt.
                            pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                            ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                            screen.map.FloorListDataAllEnable();
                            howToPlay.howToPlayTime = TimeSpan.Zero;
                        }
                    }
                    break;
                case GameMain.HowToPlayState.Attack:

                    if (index == 0)
                    {
                        // Attack demo cycle: attack right, wait 1 s, reset, attack left, wait 1 s,
                        // reset. The resets use racers 0 to 2, so at least three racers must
                        // exist.
                        switch (howToPlay.howToPlayEvent)
                        {
                        case 0:
                            pad.lsx = 1;
                            pad.trig |= BraveFen.AsPad.KEY_TRIANGLE;
                            // Event 0 lasts one frame because the counter moves on at once, so
                            // only a single attack trigger is sent.
                            howToPlay.howToPlayEvent++;
                            howToPlay.howToPlayTime = TimeSpan.Zero;
                            break;
                        case 1:
                            if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                            {
                                howToPlay.howToPlayEvent++;
                                howToPlay.howToPlayTime = TimeSpan.Zero;

                                // goalDone is cleared because HandleInput ignores all input while
                                // it is set.
                                screen.character[0].goalDone = false;
                                screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);

                                screen.character[1].goalDone = false;
                                screen.character[1].pos = new Vector3(20.0f, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[1].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);

                                screen.character[2].goalDone = false;
                                screen.character[2].pos = new Vector3(-20.0f, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[2].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                            }
                            break;
                        case 2:
                            pad.lsx = -1;
                            pad.trig |= BraveFen.AsPad.KEY_TRIANGLE;
                            howToPlay.howToPlayEvent++;
                            howToPlay.howToPlayTime = TimeSpan.Zero;
                            break;
                        case 3:
                            if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                            {
                                // Event 3 wraps back to 0 so the attack cycle repeats.
                                howToPlay.howToPlayEvent = 0;
                                howToPlay.howToPlayTime = TimeSpan.Zero;

                                screen.character[0].goalDone = false;
                                screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[0].vec = Vector3.Zero;
                                screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);

                                screen.character[1].goalDone = false;
                                screen.character[1].pos = new Vector3(20.0f, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[1].vec = Vector3.Zero;
                                screen.character[1].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);

                                screen.character[2].goalDone = false;
                                screen.character[2].pos = new Vector3(-20.0f, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[2].vec = Vector3.Zero;
                                screen.character[2].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                            }
                            break;
                        }
                    }
                    break;
                case GameMain.HowToPlayState.Caught:

                    if (index == 0)
                    {
                        switch (howToPlay.howToPlayEvent)
                        {
                        case 0:
                            // Caught demo: steers with half stick while the fall speed is above -2
                            // and full stick after that, so the racer reaches the ledge. Each step
                            // then waits 1 s before it climbs up, climbs down and drops.
                            if (vec.Y > -2)
                            {
                                // Direction is taken from dominantArmNext rather than dominantArm.
                                if (dominantArmNext == BraveFen.AsAvatarModel.DominantArm.Right)
                                {
                                    pad.lsx = 0.5f;
                                }
                                else
                                {
                                    pad.lsx = -0.5f;
                                }
                            }
                            else
                            {
                                if (dominantArmNext == BraveFen.AsAvatarModel.DominantArm.Right)
                                {
                                    pad.lsx = 1;
                                }
                                else
                                {
                                    pad.lsx = -1;
                                }

                            }
                            // Jumps on landing and holds cross while rising, until the ledge grab
                            // in HandleInput puts the racer in a caught state.
                            if (IsGround)
                            {
                                pad.trig |= BraveFen.AsPad.KEY_CROSS;
                            }
                            if (vec.Y > 0)
                            {
                                pad.press |= BraveFen.AsPad.KEY_CROSS;
                            }
                            // Moving to event 1 restarts the timer, so each 1 s wait below counts
                            // from the step before it.
                            if (IsStateCaught)
                            {
                                howToPlay.howToPlayEvent++;
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                            }
                            break;
                        case 1:
                            if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                            {
                                // Stick up while caught climbs; event 2 begins once the state is
                                // TerminalFront or TerminalBack.
                                pad.lsy = 1;
                            }
                            if (state == STATE.TerminalFront || state == STATE.TerminalBack)
                            {
                                howToPlay.howToPlayEvent++;
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                            }
                            break;
                        case 2:
                            if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                            {
                                // Stick down in a terminal state goes through HandleInput's crouch
                                // path, which starts Descend when the surface is flat; event 3
                                // begins once the state is Caught again.
                                pad.lsy = -1;
                            }
                            if (state == STATE.Caught)
                            {
                                howToPlay.howToPlayEvent++;
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                            }
                            break;
                        case 3:
                            if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                            {
                                // Stick down while caught lets go into Gliding; event 4 begins
                                // when a ground state is reached.
                                pad.lsy = -1;
                            }
                            if (IsStateGround)
                            {
                                howToPlay.howToPlayEvent++;
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                            }
                            break;
                        case 4:
                            // The 1 s wait before the reset counts only while the racer stands on
                            // the ground.
                            if (!IsGround)
                            {
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                            }
                            if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                            {
                                howToPlay.howToPlayEvent = 0;
                                howToPlay.howToPlayTime = TimeSpan.Zero;

                                screen.character[0].goalDone = false;
                                screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[0].vec = Vector3.Zero;
                                screen.character[0].ChangeState(STATE.Stand);
                                // howToPlayEventSub goes up on every loop, so the starting
                                // direction alternates from one loop to the next.
                                if ((howToPlay.howToPlayEventSub++) % 2 != 0)
                                {
                                    screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                }
                                else
                                {
                                    screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);
                                }
                            }
                            break;
                        }
                    }
                    break;
                case GameMain.HowToPlayState.UpBreak:

                    if (index == 0)
                    {
                        switch (howToPlay.howToPlayEvent)
                        {
                        case 0:
                            // After 1 s one jump is triggered; event 1 then holds cross while
                            // rising and resets the scene after 3 s.
                            if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                            {
                                pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                howToPlay.howToPlayEvent++;
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                            }
                            break;
                        case 1:
                            if (vec.Y > 0)
                            {
                                pad.press |= BraveFen.AsPad.KEY_CROSS;
                            }
                            if (howToPlay.howToPlayTime.TotalSeconds > 3.0)
                            {
                                howToPlay.howToPlayEvent = 0;
                                howToPlay.howToPlayTime = TimeSpan.Zero;

                                // All floor blocks are rebuilt first so any turned off during the
                                // jump come back before the racers are placed.
                                screen.map.FloorListDataAllEnable();
                                screen.character[0].goalDone = false;
                                screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[0].vec = Vector3.Zero;
                                screen.character[0].ChangeState(STATE.Stand);
                                screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);

                                screen.character[1].goalDone = false;
                                // Racer 1 is placed one floor height above racer 0, with any
                                // flashing turned off.
                                screen.character[1].SetFlashingEnable(false, 0);
                                screen.character[1].pos = new Vector3(0, Map.FloorSapalateHeightSize, Map.FloorSapalateHeightSize * 5);
                                screen.character[1].vec = Vector3.Zero;
                                screen.character[1].ChangeState(STATE.Stand);
                                screen.character[1].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                            }
                            break;
                        }
                    }
                    break;
                case GameMain.HowToPlayState.Hint:

                    if (index == 0)
                    {
                        // Every hint step resets howToPlayTime when it moves on, so no step acts
                        // during the first second after a change.
                        if (howToPlay.howToPlayTime.TotalSeconds > 1.0)
                        {
                            // Hint demo: a fixed set of jumps, run-jumps and ledge grabs, with a
                            // reset to a start point between each. Events 3 and 6 rebuild floor 1
                            // with a named set of blocks turned off.
                            switch (howToPlay.howToPlayEvent)
                            {
                            // Event 0 is one standing jump; the landing after it moves on to event
                            // 1 and places the racer at x -150.
                            case 0:
                                if (IsGround)
                                {
                                    // howToPlayEventSub separates the jump frame (0) from the
                                    // landing frame (1).
                                    if (howToPlay.howToPlayEventSub == 0)
                                    {
                                        pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                        howToPlay.howToPlayEventSub++;
                                    }
                                    else
                                    {
                                        howToPlay.howToPlayEvent++;
                                        howToPlay.howToPlayEventSub = 0;
                                        howToPlay.howToPlayTime = TimeSpan.Zero;
                                        howToPlay.howToPlayTimeSub = TimeSpan.Zero;

                                        screen.character[0].goalDone = false;
                                        screen.character[0].pos = new Vector3(-150.0f, 0, Map.FloorSapalateHeightSize * 5);
                                        screen.character[0].vec = Vector3.Zero;
                                        screen.character[0].ChangeState(STATE.Stand);
                                        screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                    }
                                }
                                else
                                {
                                    if (vec.Y > 0)
                                    {
                                        pad.press |= BraveFen.AsPad.KEY_CROSS;
                                    }
                                }
                                break;
                            case 1:
                                if (IsGround)
                                {
                                    if (howToPlay.howToPlayEventSub == 0)
                                    {
                                        pad.lsx = 1;
                                        // Walks right and jumps once howToPlayTimeSub passes 2.2
                                        // s.
                                        if (howToPlay.howToPlayTimeSub.TotalSeconds > 2.2f)
                                        {
                                            pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                            howToPlay.howToPlayEventSub++;
                                        }
                                    }
                                    else
                                    {
                                        howToPlay.howToPlayEvent++;
                                        howToPlay.howToPlayEventSub = 0;
                                        howToPlay.howToPlayTime = TimeSpan.Zero;
                                        howToPlay.howToPlayTimeSub = TimeSpan.Zero;

                                        screen.character[0].goalDone = false;
                                        screen.character[0].pos = new Vector3(-200.0f, 0, Map.FloorSapalateHeightSize * 5);
                                        screen.character[0].vec = Vector3.Zero;
                                        screen.character[0].ChangeState(STATE.Stand);
                                        screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                    }
                                }
                                else
                                {
                                    // In the air it keeps walking right and holds jump while
                                    // rising.
                                    if (vec.Y > 0)
                                    {
                                        pad.lsx = 1;
                                        pad.press |= BraveFen.AsPad.KEY_CROSS;
                                    }
                                }
                                break;
                            case 2:
                                if (IsGround)
                                {
                                    if (howToPlay.howToPlayEventSub == 0)
                                    {
                                        // Event 2 dashes right and jumps after 1.8 s, then holds
                                        // dash and jump while rising; once caught it waits 1 s and
                                        // drops with stick down.
                                        pad.lsx = 1;
                                        pad.press |= BraveFen.AsPad.KEY_SQUARE;
                                        if (howToPlay.howToPlayTimeSub.TotalSeconds > 1.8f)
                                        {
                                            pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                            howToPlay.howToPlayEventSub++;
                                            howToPlay.howToPlayTimeSub = TimeSpan.Zero;
                                        }
                                    }
                                    else
                                    {
                                        howToPlay.howToPlayEvent++;
                                        howToPlay.howToPlayEventSub = 0;
                                        howToPlay.howToPlayTime = TimeSpan.Zero;
                                        howToPlay.howToPlayTimeSub = TimeSpan.Zero;

                                        screen.character[0].goalDone = false;
                                        screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                        screen.character[0].vec = Vector3.Zero;
                                        screen.character[0].ChangeState(STATE.Stand);
                                        screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                    }
                                }
                                else
                                {
                                    if (IsStateCaught)
                                    {
                                        if (howToPlay.howToPlayTimeSub.TotalSeconds > 1.0)
                                        {
                                            pad.lsy = -1;
                                        }
                                    }
                                    else
                                    {
                                        pad.lsx = 1;
                                        if (vec.Y > 0)
                                        {
                                            pad.press |= BraveFen.AsPad.KEY_SQUARE;
                                            pad.press |= BraveFen.AsPad.KEY_CROSS;
                                            // The sub timer is cleared on every rising frame, so
                                            // the 1 s hang wait counts from the last rising frame.
                                            howToPlay.howToPlayTimeSub = TimeSpan.Zero;
                                        }
                                    }
                                }
                                break;
                            case 3:
                                // Event 3 finishes in one frame: reset, rebuild the floors, turn
                                // off the listed blocks, then move on to event 4.
                                screen.character[0].goalDone = false;
                                screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[0].vec = Vector3.Zero;
                                screen.character[0].ChangeState(STATE.Stand);
                                screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);

                                screen.map.FloorListDataAllEnable();
                                // The type of floor 1 selects the collision list whose block names
                                // are matched.
                                int ftindex = (int)screen.map.floorList[1].type;
                                // Turns off the listed blocks of floor 1 by their collision names
                                // so the next hint runs on a floor with a gap. Block indices in
                                // the collision list and in floor 1 must line up.
                                for (int cblk = 0; cblk < Map.floorCollision[ftindex].block.Length; cblk++)
                                {
                                    if (Map.floorCollision[ftindex].block[cblk].name == "00:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "01:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "02:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "03:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "04:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "60:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "61:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "62:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex].block[cblk].name == "63:InstanceObjectType00")
                                    {
                                        screen.map.floorList[1].block[cblk].enable = false;
                                    }
                                }

                                howToPlay.howToPlayEvent++;
                                howToPlay.howToPlayEventSub = 0;
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                                howToPlay.howToPlayTimeSub = TimeSpan.Zero;
                                break;
                            case 4:
                                // Event 4 repeats the standing jump of event 0 on the changed
                                // floor.
                                if (IsGround)
                                {
                                    if (howToPlay.howToPlayEventSub == 0)
                                    {
                                        pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                        howToPlay.howToPlayEventSub++;
                                    }
                                    else
                                    {
                                        howToPlay.howToPlayEvent++;
                                        howToPlay.howToPlayEventSub = 0;
                                        howToPlay.howToPlayTime = TimeSpan.Zero;
                                        howToPlay.howToPlayTimeSub = TimeSpan.Zero;

                                        screen.character[0].goalDone = false;
                                        screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                        screen.character[0].vec = Vector3.Zero;
                                        screen.character[0].ChangeState(STATE.Stand);
                                        screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                    }
                                }
                                else
                                {
                                    if (vec.Y > 0)
                                    {
                                        pad.press |= BraveFen.AsPad.KEY_CROSS;
                                    }
                                }
                                break;
                            case 5:
                                // Event 5 also runs on the changed floor.
                                if (IsGround)
                                {
                                    if (howToPlay.howToPlayEventSub == 0)
                                    {
                                        // Crouches only in the window from 1.0 to 1.08 s, and
                                        // jumps at every other time, so it performs a crouch-jump.
                                        if ((howToPlay.howToPlayTimeSub.TotalSeconds > 1.0) && (howToPlay.howToPlayTimeSub.TotalSeconds < 1.08f))
                                        {
                                            pad.lsy = -1;
                                        }
                                        else
                                        {
                                            pad.trig |= BraveFen.AsPad.KEY_CROSS;
                                            howToPlay.howToPlayEventSub++;
                                        }
                                    }
                                    else
                                    {
                                        howToPlay.howToPlayEvent++;
                                        howToPlay.howToPlayEventSub = 0;
                                        howToPlay.howToPlayTime = TimeSpan.Zero;
                                        howToPlay.howToPlayTimeSub = TimeSpan.Zero;

                                        screen.character[0].goalDone = false;
                                        screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                        screen.character[0].vec = Vector3.Zero;
                                        screen.character[0].ChangeState(STATE.Stand);
                                        screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                    }
                                }
                                else
                                {
                                    if (vec.Y > 0)
                                    {
                                        pad.press |= BraveFen.AsPad.KEY_CROSS;
                                    }
                                }
                                break;
                            case 6:
                                // Event 6 repeats the setup of event 3 but wraps the counter to 0,
                                // so in later loops events 0 to 2 run with those blocks still off
                                // until event 3 rebuilds the floors.
                                screen.character[0].goalDone = false;
                                screen.character[0].pos = new Vector3(0, 0, Map.FloorSapalateHeightSize * 5);
                                screen.character[0].vec = Vector3.Zero;
                                screen.character[0].ChangeState(STATE.Stand);
                                screen.character[0].ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);

                                screen.map.FloorListDataAllEnable();
                                int ftindex2 = (int)screen.map.floorList[1].type;
                                for (int cblk = 0; cblk < Map.floorCollision[ftindex2].block.Length; cblk++)
                                {
                                    if (Map.floorCollision[ftindex2].block[cblk].name == "00:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "01:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "02:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "03:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "04:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "60:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "61:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "62:InstanceObjectType00" ||
                                        Map.floorCollision[ftindex2].block[cblk].name == "63:InstanceObjectType00")
                                    {
                                        screen.map.floorList[1].block[cblk].enable = false;
                                    }
                                }

                                howToPlay.howToPlayEvent = 0;
                                howToPlay.howToPlayEventSub = 0;
                                howToPlay.howToPlayTime = TimeSpan.Zero;
                                howToPlay.howToPlayTimeSub = TimeSpan.Zero;
                                break;
                            }

                        }
                    }
                    break;
                }

                // Copies the demo input to the screen for the on-screen button display; this runs
                // after the switch so it shows the final input of the frame.
                if (index == 0)
                {
                    screen.howToPlayPress = pad.press | pad.trig;
                    screen.howToPlayLStick = new Vector2(pad.lsx, pad.lsy);
                }
            }

            /// <summary>
            /// Returns -1 cast to the enum when the searched slot has no floor; callers compare
            /// against real materials, so -1 never counts as iron.
            /// </summary>
            private Map.MaterialType GetAlgoCollisionUpFloorMaterial(AlgoUpFloorSearchType type)
            {
                if (!algoCollsionUpFloor[(int)type].IsEnable())
                {
                    return (Map.MaterialType)(-1);
                }
                // Looks up the collision list shared by the floor's type, then reads only plane
                // 0's material as the material of the whole block.
                int ftindex = (int)screen.map.floorList[algoCollsionUpFloor[(int)type].floorIndex].type;
                Map.FloorCollisionList fcl = Map.floorCollision[ftindex];
                return fcl.block[algoCollsionUpFloor[(int)type].blockIndex].plane[0].material;
            }

            /// <summary>
            /// Same lookup as GetAlgoCollisionUpFloorMaterial for the current-floor search slots,
            /// returning -1 cast to the enum when the slot is empty.
            /// </summary>
            private Map.MaterialType GetAlgoCollisionNowFloorMaterial(AlgoNowFloorSearchType type)
            {
                if (!algoCollsionNowFloor[(int)type].IsEnable())
                {
                    return (Map.MaterialType)(-1);
                }
                int ftindex = (int)screen.map.floorList[algoCollsionNowFloor[(int)type].floorIndex].type;
                Map.FloorCollisionList fcl = Map.floorCollision[ftindex];
                return fcl.block[algoCollsionNowFloor[(int)type].blockIndex].plane[0].material;
            }

            /// <summary>
            /// Returns -1 cast to ObjectType when the slot has no floor, which matches none of the
            /// moving-floor cases.
            /// </summary>
            private Map.ObjectType GetAlgoCollisionUpBlockObjectType(AlgoUpFloorSearchType type)
            {
                if (!algoCollsionUpFloor[(int)type].IsEnable())
                {
                    return (Map.ObjectType)(-1);
                }
                int ftindex = (int)screen.map.floorList[algoCollsionUpFloor[(int)type].floorIndex].type;
                // The object type comes from the floor type's model mesh with the same index as
                // the collision block, so mesh and block indices have to line up.
                Map.MapModel mm = Map.floorTypeList[ftindex];
                return mm.mesh[algoCollsionUpFloor[(int)type].blockIndex].objectType;
            }

            private Map.ObjectType GetAlgoCollisionNowBlockObjectType(AlgoNowFloorSearchType type)
            {
                if (!algoCollsionNowFloor[(int)type].IsEnable())
                {
                    return (Map.ObjectType)(-1);
                }
                int ftindex = (int)screen.map.floorList[algoCollsionNowFloor[(int)type].floorIndex].type;
                Map.MapModel mm = Map.floorTypeList[ftindex];
                return mm.mesh[algoCollsionNowFloor[(int)type].blockIndex].objectType;
            }

            /// <summary>
            /// True for the Rotate, RoundTripRight/Left and Infinity floor types in the Up search
            /// slot; an empty slot gives -1 and so false.
            /// </summary>
            private bool GetAlgoCollisionUpBlockObjectTypeSidle(AlgoUpFloorSearchType type)
            {
                Map.ObjectType ot = GetAlgoCollisionUpBlockObjectType(type);
                switch (ot)
                {
                case Map.ObjectType.RotateRightFloor:
                case Map.ObjectType.RotateLeftFloor:
                case Map.ObjectType.RoundTripRightFloor:
                case Map.ObjectType.RoundTripLeftFloor:
                case Map.ObjectType.InfinityRightFloor:
                case Map.ObjectType.InfinityLeftFloor:
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same test as GetAlgoCollisionUpBlockObjectTypeSidle for a current-floor search slot.
            /// </summary>
            private bool GetAlgoCollisionNowBlockObjectTypeSidle(AlgoNowFloorSearchType type)
            {
                Map.ObjectType ot = GetAlgoCollisionNowBlockObjectType(type);
                switch (ot)
                {
                case Map.ObjectType.RotateRightFloor:
                case Map.ObjectType.RotateLeftFloor:
                case Map.ObjectType.RoundTripRightFloor:
                case Map.ObjectType.RoundTripLeftFloor:
                case Map.ObjectType.InfinityRightFloor:
                case Map.ObjectType.InfinityLeftFloor:
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The Infinity floors count as both side-moving and vertical.
            /// </summary>
            private bool GetAlgoCollisionUpBlockObjectTypeVertical(AlgoUpFloorSearchType type)
            {
                Map.ObjectType ot = GetAlgoCollisionUpBlockObjectType(type);
                switch (ot)
                {
                case Map.ObjectType.RoundTripUpFloor:
                case Map.ObjectType.RoundTripDownFloor:
                case Map.ObjectType.InfinityRightFloor:
                case Map.ObjectType.InfinityLeftFloor:
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same vertical test as the Up version, for a current-floor search slot.
            /// </summary>
            private bool GetAlgoCollisionNowBlockObjectTypeVertical(AlgoNowFloorSearchType type)
            {
                Map.ObjectType ot = GetAlgoCollisionNowBlockObjectType(type);
                switch (ot)
                {
                case Map.ObjectType.RoundTripUpFloor:
                case Map.ObjectType.RoundTripDownFloor:
                case Map.ObjectType.InfinityRightFloor:
                case Map.ObjectType.InfinityLeftFloor:
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Turns pad state into movement for every kind of racer, human, computer or network,
            /// so the AI and network code only have to fill in the pad.
            /// </summary>
            protected override void HandleInput(GameTime gameTime)
            {
                // A racer that has reached the goal ignores all input.
                if (!goalDone)
                {
                    if (IsGround)
                    {
                        if (IsStateGround)
                        {
                            // While sliding, the steering, crouch and speed code is skipped, but
                            // jump and attack below are still read.
                            if (state != STATE.Slip)
                            {
                                // Pushing against a speed above SlipSeparateSpeed turns the racer
                                // round and starts a slide instead of accelerating.
                                if ((System.Math.Abs(pad.lsx) > 0) && ((System.Math.Abs(vec.X) > SlipSeparateSpeed)) && (pad.lsx * vec.X < 0))
                                {
                                    // ズザザーとする
                                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Left)
                                    {
                                        // Turns round at once. For example, vec.X 3 with the stick
                                        // at -1 gives a product of -3, so a slide starts if 3 is
                                        // above SlipSeparateSpeed.
                                        ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                    }
                                    else
                                    {
                                        ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);
                                    }
                                    ChangeState(STATE.Slip);
                                    Program.game.SE_Play("se_slip");
                                }
                                else if ((pad.lsy < -0.5f) && (mapCollsionFloorIndex >= 0 && mapCollsionPlane != null))
                                {
                                    // Crouching needs a map floor underfoot, so a racer standing
                                    // on another racer, which has no floor index or plane, does
                                    // not crouch.
                                    if (state != STATE.TerminalFront && state != STATE.TerminalBack)
                                    {
                                        ChangeState(STATE.Crouch);
                                    }
                                    else
                                    {
                                        // どん詰まりで下に行くのボタンを押したのでしゃがむ
                                        if (Vector3.Dot(mapCollsionNormal, Vector3.Up) > 0.99f)
                                        {
                                            // From TerminalFront the facing is flipped before
                                            // descending; from TerminalBack it is kept.
                                            if (state == STATE.TerminalFront)
                                            {
                                                if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Left)
                                                {
                                                    ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                                }
                                                else
                                                {
                                                    ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);
                                                }
                                            }
                                            Program.game.SE_Play("se_clamber");
                                            UpdateCaughtData();
                                            vec = Vector3.Zero;
                                            jumpAttackDone = true;
                                            // The descend target is the block underfoot; also
                                            // recording it as caughtDone stops the air ledge grab
                                            // from taking that same block again straight away.
                                            caughtFloorIndex = mapCollsionFloorIndex;
                                            caughtBlockIndex = mapCollsionPlane.block.index;
                                            caughtDoneFloorIndex = caughtFloorIndex;
                                            caughtDoneBlockIndex = caughtBlockIndex;
                                            ChangeState(STATE.Descend);
                                        }
                                        else
                                        {
                                            ChangeState(STATE.Crouch);
                                        }
                                    }
                                }
                                else if ((((int)pad.index >= 0) && ((pad.press & Program.game.systemData.keyConfig[(int)pad.index].buttomDash) != 0) || ((int)pad.index < 0) && ((pad.press & BraveFen.AsPad.KEY_SQUARE) != 0)))
                                {
                                    // Acceleration is scaled by the friction of the surface
                                    // underfoot, so mapCollsionMaterial must be a valid index into
                                    // MaterialAccelerationFriction.
                                    vec.X += pad.lsx * RunSpeed * screen.map.MaterialAccelerationFriction[(int)mapCollsionMaterial];
                                    // The state changes only when no other change is already
                                    // waiting, so a pending slide or attack is not overwritten.
                                    if ((System.Math.Abs(pad.lsx) > 0) && (state == stateNext))
                                    {
                                        ChangeState(STATE.Run);
                                    }
                                }
                                else
                                {
                                    // Walking uses WalkSpeed with the same friction scaling; for
                                    // example, stick 0.5 on a surface with friction 1 adds half of
                                    // WalkSpeed to vec.X this frame.
                                    vec.X += pad.lsx * WalkSpeed * screen.map.MaterialAccelerationFriction[(int)mapCollsionMaterial];
                                    if ((System.Math.Abs(pad.lsx) > 0) && (state == stateNext))
                                    {
                                        ChangeState(STATE.Walk);
                                    }
                                }

                                // NET対応で引っ張るように見えるので
                                // 初期値に戻す
                                if (pad.lsx > 0.1f)
                                {
                                    // Facing follows the stick only beyond ±0.1.
                                    ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                                }
                                else if (pad.lsx < -0.1f)
                                {
                                    ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);
                                }
                            }

                            if ((((int)pad.index >= 0) && ((pad.trig & Program.game.systemData.keyConfig[(int)pad.index].buttomJump) != 0) || ((int)pad.index < 0) && ((pad.trig & BraveFen.AsPad.KEY_CROSS) != 0)))
                            {
                                // jumpPressCount starts at 0 and the held-jump code reads it
                                // before incrementing, so the first held frame in the air also
                                // uses JumpSpeed[0].
                                jumpPressCount = 0;
                                jumpCrouchAdd = false;
                                // The first jump impulse is JumpSpeed[0], plus up to
                                // JumpAddRunSpeed scaled by run speed. Jumping within 0.1 s of
                                // crouching adds JumpAddCrouchSpeed, and that bonus also applies
                                // to later held-jump frames.
                                vec.Y = JumpSpeed[jumpPressCount];
                                // Lerp from 0 by JumpAddRunSpeed works out to |vec.X| /
                                // RunMaxSpeed times JumpAddRunSpeed; for example, at half of
                                // RunMaxSpeed half of JumpAddRunSpeed is added.
                                vec.Y += MathHelper.Lerp(0.0f, System.Math.Abs(vec.X) / RunMaxSpeed, JumpAddRunSpeed);
                                if ((state == STATE.Crouch) && (stateTime.TotalSeconds < 0.1f))
                                {
                                    vec.Y += JumpAddCrouchSpeed;
                                    jumpCrouchAdd = true;
                                }
                                SetUngroundState();
                                Program.game.SE_Play("se_jump");
                                ChangeState(STATE.Jump);
                            }
                            else if ((((int)pad.index >= 0) && ((pad.trig & Program.game.systemData.keyConfig[(int)pad.index].buttomAttack) != 0)) || (((int)pad.index < 0) && ((pad.trig & BraveFen.AsPad.KEY_TRIANGLE) != 0)))
                            {
                                // The attack is tested only when no jump was triggered in the same
                                // frame.
                                ChangeState(STATE.AttackFront);
                            }
                        }
                    }
                    else
                    {
                        // In the air, only a jump state reads facing, jump attack and ledge grab;
                        // the held-jump and air-steering code further down runs for every state
                        // except caught and knocked down.
                        if (IsStateJump)
                        {
                            bool jumpChange = false;
                            if (pad.lsx > 0.1f)
                            {
                                ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Right);
                            }
                            else if (pad.lsx < -0.1f)
                            {
                                ChangeDominantArm(BraveFen.AsAvatarModel.DominantArm.Left);
                            }
                            if (((((int)pad.index >= 0) && ((pad.trig & Program.game.systemData.keyConfig[(int)pad.index].buttomAttack) != 0)) || (((int)pad.index < 0) && ((pad.trig & BraveFen.AsPad.KEY_TRIANGLE) != 0))))
                            {
                                // jumpAttackDone allows one jump attack until it is cleared; ledge
                                // grabs and descents also set it.
                                if (!jumpAttackDone)
                                {
                                    ChangeState(STATE.JumpAttackFront);
                                    jumpAttackDone = true;
                                    jumpChange = true;
                                }
                            }
                            // A jump attack started this frame skips the ledge grab.
                            if (!jumpChange)
                            {
                                // Ledge grab: only while falling, only with the stick held hard
                                // toward a ledge whose normal faces the racer, and never on the
                                // ledge last grabbed or climbed from.
                                if (mapCaughtPlane != null && !caughtDone && vec.Y < 0 && ((dominantArm == BraveFen.AsAvatarModel.DominantArm.Left && pad.lsx < -0.5f && Vector3.Dot(mapCaughtNormal, RotateVec(Vector3.Left)) < 0) || (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right && pad.lsx > 0.5f && Vector3.Dot(mapCaughtNormal, RotateVec(Vector3.Right)) < 0)) && (caughtDoneFloorIndex < 0 || caughtDoneBlockIndex < 0 || mapCaughtFloorIndex != caughtDoneFloorIndex || mapCaughtPlane.block.index != caughtDoneBlockIndex))
                                {
                                    Vector3 mpos = pos;
                                    Vector3 mposbef = posbef;
                                    // Hands sit 44 units above pos. The ledge top must lie between
                                    // this frame's hand height minus 6 and last frame's plus 6, so
                                    // a fast fall that passes the edge within one frame still
                                    // grabs it.
                                    mpos.Y += CaughtHeight;
                                    mposbef.Y += CaughtHeight;
                                    float mposy = float.MinValue;
                                    Vector3 mposv = Vector3.Zero;
                                    for (int pi = 0; pi < mapCaughtPrimitive.Length; pi++)
                                    {
                                        // mposy becomes the highest vertex of the ledge primitive
                                        // and mposv its average point.
                                        mposy = System.Math.Max(mposy, mapCaughtPrimitive[pi].Y);
                                        mposv += mapCaughtPrimitive[pi];
                                    }
                                    mposv /= mapCaughtPrimitive.Length;
                                    // For example, with hands at 100 this frame and 104 last
                                    // frame, a ledge top from 94 to 110 qualifies.
                                    if (mposy >= mpos.Y - 6.0f && mposy <= mposbef.Y + 6.0f)
                                    {
                                        Vector3 cauv = mposv - mpos;
                                        cauv.Y = 0;
                                        // The ledge centre must also be within 16 units
                                        // horizontally.
                                        if (cauv.Length() < 16.0f)
                                        {
                                            jumpAttackDone = true;
                                            caughtFloorIndex = mapCaughtFloorIndex;
                                            caughtBlockIndex = mapCaughtPlane.block.index;
                                            caughtDoneFloorIndex = caughtFloorIndex;
                                            caughtDoneBlockIndex = caughtBlockIndex;
                                            UpdateCaughtData();
                                            // pos is taken from caughtPos after UpdateCaughtData
                                            // has run with the indices set just above.
                                            pos = caughtPos;
                                            vec = Vector3.Zero;
                                            ChangeState(STATE.Caught);
                                            Program.game.SE_Play("se_landing");
                                            jumpChange = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (state == STATE.Caught)
                        {
                            // Stick up beyond 0.5 climbs; stick down beyond -0.5 lets go into
                            // Gliding.
                            if (pad.lsy > 0.5f)
                            {
                                ChangeState(STATE.Clamber);
                                Program.game.SE_Play("se_clamber");
                            }
                            else if (pad.lsy < -0.5f)
                            {
                                ChangeState(STATE.Gliding);
                            }
                        }
                        if (!IsStateCaught && !IsStateDownAll)
                        {
                            // Holding jump keeps replacing vertical speed with JumpSpeed[1], [2]
                            // and so on for the length of the table; letting go sets the counter
                            // to -1, which ends the boost until the next jump.
                            if (jumpPressCount >= 0 && jumpPressCount < JumpSpeed.Length)
                            {
                                if ((((int)pad.index >= 0) && ((pad.press & Program.game.systemData.keyConfig[(int)pad.index].buttomJump) != 0) || ((int)pad.index < 0) && ((pad.press & BraveFen.AsPad.KEY_CROSS) != 0)))
                                {
                                    vec.Y = JumpSpeed[jumpPressCount++];
                                    vec.Y += MathHelper.Lerp(0.0f, System.Math.Abs(vec.X) / RunMaxSpeed, JumpAddRunSpeed);
                                    if (jumpCrouchAdd)
                                    {
                                        vec.Y += JumpAddCrouchSpeed;
                                    }
                                }
                                else
                                {
                                    jumpPressCount = -1;
                                    jumpCrouchAdd = false;
                                }
                            }
                            if ((((int)pad.index >= 0) && ((pad.press & Program.game.systemData.keyConfig[(int)pad.index].buttomDash) != 0) || ((int)pad.index < 0) && ((pad.press & BraveFen.AsPad.KEY_SQUARE) != 0)))
                            {
                                // Air steering adds JumpRunSpeed or JumpWalkSpeed times the stick,
                                // with no surface friction scaling.
                                vec.X += pad.lsx * JumpRunSpeed;
                            }
                            else
                            {
                                vec.X += pad.lsx * JumpWalkSpeed;
                            }
                        }
                    }
                }
            }


            /// <summary>
            /// Offline, a human racer reads its own pad only while the screen is active. Online,
            /// remote humans are replayed from packet state, and computer racers are driven only on
            /// the host. pad.Clear runs after every replayed frame so old input does not carry into
            /// the next one.
            /// </summary>
            protected override void InputUpdate(GameTime gameTime)
            {
                if (screen.networkSession == null)
                {
                    // No racer's input is handled in screen states other than Run and Goal.
                    if (screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal)
                    {
                        if (algoType == AlgoType.Player)
                        {
                            // HandleInput is skipped while the screen is inactive, so a local
                            // player's controller is ignored then.
                            if (screen.IsActive)
                            {
                                HandleInput(gameTime);
                            }
                        }
                        else if (algoType == AlgoType.Com)
                        {
                            ComInput();
                            HandleInput(gameTime);
                            pad.Clear();
                        }
                    }
                }
                else
                {
                    if (screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal)
                    {
                        if (algoType == AlgoType.Player)
                        {
                            // IsNet separates remote humans, whose input comes from packets, from
                            // humans on this machine.
                            if (!IsNet)
                            {
                                if (screen.IsActive)
                                {
                                    HandleInput(gameTime);
                                }
                            }
                            else
                            {
                                NetInput();
                                HandleInput(gameTime);
                                pad.Clear();
                            }
                        }
                        else if (algoType == AlgoType.Com)
                        {
                            if (screen.networkSession.IsHost)
                            {
                                ComInput();
                                HandleInput(gameTime);
                                pad.Clear();
                            }
                            else
                            {
                                NetComInput();
                                HandleInput(gameTime);
                                pad.Clear();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// A damage surface knocks the racer down unless it is invincible.
            /// </summary>
            protected override void CollisionMaterialUpdate(GameTime gameTime)
            {
                switch (mapCollsionMaterial)
                {
                // Only the Mat_Down surface has an effect; every other material leaves the racer
                // alone.
                case Map.MaterialType.Mat_Down:
                    if (!IsInvincible)
                    {
                        Vector3 vv = new Vector3(0.0f, 2.0f, 0.0f);
                        // Both paths give DownFront for the facing they check, because the inner
                        // test repeats the outer one.
                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Left)
                        {
                            if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Left)
                            {
                                ChangeState(STATE.DownFront);
                            }
                            else
                            {
                                ChangeState(STATE.DownBack);
                            }
                        }
                        else
                        {
                            if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Left)
                            {
                                ChangeState(STATE.DownBack);
                            }
                            else
                            {
                                ChangeState(STATE.DownFront);
                            }
                        }
                        // The knock-back is (0,2,0) normalised, so vec is straight up at speed 1.
                        vv.Normalize();
                        vec = vv;
                        // HitAction runs after the state and push are set.
                        HitAction(gameTime);
                    }
                    break;
                }
            }

            /// <summary>
            /// Adds nothing to the base behaviour.
            /// </summary>
            protected override void FlashingUpdate(GameTime gameTime)
            {
                base.FlashingUpdate(gameTime);
            }

            /// <summary>
            /// Attacks hit only during frames 4 to 12 of the attack animation, measured in target
            /// frame times.
            /// </summary>
            public override void CollisionAttack(GameTime gameTime)
            {
                // Hits count only during the Run and Goal screen states.
                if (screen.state != GameMain.STATE.Run && screen.state != GameMain.STATE.Goal)
                {
                    return;
                }

                if (IsStateAttack)
                {
                    TimeSpan ct = model.currentTimeValue;
                    // For example, if TargetElapsedTime were 1/60 s, the window would run from
                    // about 67 ms to 200 ms into the clip.
                    if (ct.TotalMilliseconds < 4 * Program.game.TargetElapsedTime.TotalMilliseconds || ct.TotalMilliseconds > 12 * Program.game.TargetElapsedTime.TotalMilliseconds)
                    {
                        return;
                    }
                }
                else if (IsStateJumpAttack)
                {
                    TimeSpan ct = model.currentTimeValue;
                    if (ct.TotalMilliseconds < 4 * Program.game.TargetElapsedTime.TotalMilliseconds || ct.TotalMilliseconds > 12 * Program.game.TargetElapsedTime.TotalMilliseconds)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Picks the attack sphere template for the state and facing, which is then moved
                // into world space by the racer's rotation and position.
                switch (state)
                {
                case STATE.AttackFront:
                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                    {
                        attackCollsionCalc.Copy(ref attackCollsionRight);
                    }
                    else
                    {
                        attackCollsionCalc.Copy(ref attackCollsionLeft);
                    }
                    break;
                case STATE.JumpAttackFront:
                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                    {
                        attackCollsionCalc.Copy(ref jumpAttackCollsionRight);
                    }
                    else
                    {
                        attackCollsionCalc.Copy(ref jumpAttackCollsionLeft);
                    }
                    break;
                }
                attackCollsionCalc.pos = RotateVec(attackCollsionCalc.pos);
                attackCollsionCalc.pos += pos;

                // Every other entry of characterList is tested, racers and enemies alike;
                // invincible ones are skipped.
                for (int i = 0; i < screen.characterList.Length; i++)
                {
                    if (i != index)
                    {
                        CharacterBase cb = screen.characterList[i];
                        if (!cb.IsInvincible)
                        {
                            // Builds the target's world-space capsule from its hitCollsion
                            // template in the target's hitCollsionCalc.
                            cb.hitCollsionCalc.Copy(ref cb.hitCollsion);
                            cb.hitCollsionCalc.posA = RotateVec(cb.hitCollsionCalc.posA);
                            cb.hitCollsionCalc.posB = RotateVec(cb.hitCollsionCalc.posB);
                            cb.hitCollsionCalc.posA += cb.pos;
                            cb.hitCollsionCalc.posB += cb.pos;

                            Vector3 v = Vector3.Zero;
                            if (BraveFen.AsCollision.Capsule_Sphere(ref cb.hitCollsionCalc, ref attackCollsionCalc, ref v))
                            {
                                if (cb is Character)
                                {
                                    Character cc = cb as Character;
                                    // The hit is handled on the machine that owns the victim,
                                    // which then sends its point loss itself; the attacker also
                                    // gains 100 points here.
                                    if (cc.IsNetSelf)
                                    {
                                        // The knock-back is 2 up and 2 toward the attacker's
                                        // facing; the victim falls front when it faces the same
                                        // way as the attacker and back otherwise.
                                        Vector3 v2 = new Vector3(0.0f, 2.0f, 0.0f);
                                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                        {
                                            v2.X = 2.0f;
                                            if (cb.dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                            {
                                                cb.ChangeState(STATE.DownFront);
                                            }
                                            else
                                            {
                                                cb.ChangeState(STATE.DownBack);
                                            }
                                        }
                                        else
                                        {
                                            v2.X = -2.0f;
                                            if (cb.dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                            {
                                                cb.ChangeState(STATE.DownBack);
                                            }
                                            else
                                            {
                                                cb.ChangeState(STATE.DownFront);
                                            }
                                        }
                                        cc.vecNext = v2;
                                        cc.HitAction(gameTime);
                                        cc.SetVibration(1.0f, -0.05f, 1.0f, -0.05f);
                                        // Both changes go through PointAdd, which changes points
                                        // only for racers this machine owns.
                                        PointAdd(PointAttack);
                                        cc.PointAdd(PointDown);
                                    }
                                }
                                else if (cb is Enemy)
                                {
                                    // Enemies are hit on the attacker's machine, and their new
                                    // state and push are sent with an Our packet.
                                    if (IsNetSelf)
                                    {
                                        Enemy e = cb as Enemy;
                                        // Enemies also get 2 units of push on Z.
                                        Vector3 v2 = new Vector3(0.0f, 2.0f, 2.0f);
                                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                        {
                                            v2.X = 2.0f;
                                            if (cb.dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                            {
                                                cb.ChangeState(STATE.DownFront);
                                            }
                                            else
                                            {
                                                cb.ChangeState(STATE.DownBack);
                                            }
                                        }
                                        else
                                        {
                                            v2.X = -2.0f;
                                            if (cb.dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                            {
                                                cb.ChangeState(STATE.DownBack);
                                            }
                                            else
                                            {
                                                cb.ChangeState(STATE.DownFront);
                                            }
                                        }
                                        e.vecNext = v2;
                                        e.HitAction(gameTime);
                                        if (screen.networkSession != null && !screen.networkSession.IsDisposed)
                                        {
                                            // Packet layout is header, enemy index byte, the
                                            // enemy's stateNext as a short, then the push vector;
                                            // one packet goes to each remote gamer for each local
                                            // gamer.
                                            foreach (LocalNetworkGamer lg in screen.networkSession.LocalGamers)
                                            {
                                                foreach (NetworkGamer g in screen.networkSession.RemoteGamers)
                                                {
                                                    if (!g.IsDisposed)
                                                    {
                                                        byte p = (byte)GameMain.PacketType.EnemyAttackData;
                                                        p |= (byte)(index << 4);
                                                        screen.packetWriter.Write(p);
                                                        screen.packetWriter.Write((byte)e.index);
                                                        screen.packetWriter.Write((short)cb.stateNext);
                                                        screen.packetWriter.Write(v2);
                                                        lg.SendData(screen.packetWriter, SendDataOptions.Reliable, g);
                                                    }
                                                }
                                            }
                                        }
                                        PointAdd(PointAttack);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Racer-to-racer pushing, setting the AI awareness flags, and hits from moving map
            /// hazards. The flags are cleared first, so they only reflect the current frame.
            /// </summary>
            public override void CollisionCharEffect(GameTime gameTime)
            {
                algoCollsionCharNear = false;
                algoCollsionCharUpFloor = false;
                algoCollsionEffectUp = false;
                algoCollsionEffectDown = false;

                // An invincible racer neither pushes nor is pushed, is not hit by hazards, and
                // keeps all four AI flags false.
                if (IsInvincible)
                {
                    return;
                }

                bool isPosCalc = false;
                for (int i = 0; i < screen.characterList.Length; i++)
                {
                    if (i != index)
                    {
                        CharacterBase cb = screen.characterList[i];
                        if (!cb.IsInvincible)
                        {
                            // フロア距離チェック
                            if (System.Math.Abs(mapCharAreaFloorIndex - cb.mapCharAreaFloorIndex) <= 1)
                            {
                                // Bounding-sphere centres in world space; spheres that do not
                                // touch skip all box work.
                                Vector3 dv = cb.pos + cb.charCollsion.boundingSphere.Center - (pos + charCollsion.boundingSphere.Center);
                                if (!(dv.Length() > (charCollsion.boundingSphere.Radius + cb.charCollsion.boundingSphere.Radius)))
                                {
                                    // The world-space collision box is built at most once per
                                    // frame and used by both passes below.
                                    if (!isPosCalc)
                                    {
                                        charCollsionCalc.Copy(ref charCollsion);
                                        charCollsionCalc.pos = RotateVec(charCollsionCalc.pos);
                                        charCollsionCalc.pos += pos;
                                        charCollsionCalc.Update();
                                        isPosCalc = true;
                                    }
                                    enemyCollsionCalc.Copy(ref cb.charCollsion);
                                    enemyCollsionCalc.pos = cb.RotateVec(enemyCollsionCalc.pos);
                                    enemyCollsionCalc.pos += cb.pos;
                                    enemyCollsionCalc.Update();

                                    // The awareness flags are set only for computer racers.
                                    if (algoType == AlgoType.Com)
                                    {
                                        if (mapCharAreaFloorIndex == cb.mapCharAreaFloorIndex)
                                        {
                                            Vector3 vn;
                                            if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                            {
                                                vn = RotateVec(Vector3.Right);
                                            }
                                            else
                                            {
                                                vn = RotateVec(Vector3.Left);
                                            }
                                            // Looks ahead at steps 0, 4, 8 and 12 of both racers'
                                            // velocity; the racer counts as near when the other is
                                            // within 20 units in front, at a cosine above 0.8.
                                            for (int ii = 0; ii < 4 * 4; ii += 4)
                                            {
                                                // For example, at ii 8 both positions are projected
                                                // 8 velocity steps ahead before the distance and
                                                // direction are compared.
                                                Vector3 v = (enemyCollsionCalc.pos + RotateVec(cb.vec) * ii) - (charCollsionCalc.pos + RotateVec(vec) * ii);
                                                Vector3 vn2 = v;
                                                vn2.Normalize();
                                                if (Vector3.Dot(vn2, vn) > 0.8f && v.Length() < 20.0f)
                                                {
                                                    algoCollsionCharNear = true;
                                                }
                                            }
                                        }
                                        // 一つ上のフロアのキャラを踏んづけることがある
                                        if (mapCharAreaFloorIndex + 1 == cb.mapCharAreaFloorIndex)
                                        {
                                            if (IsGround && cb.IsGround)
                                            {
                                                // Steps 0, 2 and 4; the flag is set when the other
                                                // racer is almost straight above, with a cosine
                                                // above 0.98, and less than one floor height up.
                                                for (int ii = 0; ii < 2 * 3; ii += 2)
                                                {
                                                    Vector3 v = (enemyCollsionCalc.pos + RotateVec(cb.vec) * (ii)) - (charCollsionCalc.pos + RotateVec(vec) * (ii));
                                                    Vector3 vn2 = v;
                                                    vn2.Normalize();
                                                    if (Vector3.Dot(vn2, Vector3.Up) > 0.98f && System.Math.Abs(v.Y) < Map.FloorSapalateHeightSize)
                                                    {
                                                        algoCollsionCharUpFloor = true;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Cheap axis-aligned box test first, then oriented boxes, then
                                    // triangle pairs.
                                    if (charCollsionCalc.boundingBox.Intersects(enemyCollsionCalc.boundingBox))
                                    {
                                        if (BraveFen.AsCollision.OBB_OBB(ref charCollsionCalc, ref enemyCollsionCalc))
                                        {
                                            bool pushOverDone = false;
                                            float pushOverDiscDistance = float.MaxValue;
                                            Vector3 pushOverNormal = Vector3.Zero;
                                            Vector3 pushOverNormal2 = Vector3.Up;
                                            Vector3 pushOverV0 = Vector3.Zero;
                                            Vector3 pushOverV1 = Vector3.Zero;
                                            Vector3 pushOverV2 = Vector3.Zero;
                                            Vector3 pv0 = Vector3.Zero, pv1 = Vector3.Zero, pv2 = Vector3.Zero;
                                            Vector3 v0 = Vector3.Zero, v1 = Vector3.Zero, v2 = Vector3.Zero;
                                            Vector3 pn = Vector3.Zero;
                                            float pl = 0.0f;
                                            // Each box has 12 triangles. The closest triangle pair
                                            // that touches gives the push-out normal and depth.
                                            for (int c1 = 0; c1 < 12; c1++)
                                            {
                                                charCollsionCalc.GetTriangle(c1, ref pv0, ref pv1, ref pv2);
                                                for (int c2 = 0; c2 < 12; c2++)
                                                {
                                                    enemyCollsionCalc.GetTriangle(c2, ref v0, ref v1, ref v2);
                                                    if (BraveFen.AsCollision.Triangle_Triangle(ref pv0, ref pv1, ref pv2, ref v0, ref v1, ref v2))
                                                    {
                                                        BraveFen.AsCollision.PlaneNormal(ref v0, ref v1, ref v2, out pn);
                                                        // pl is the depth of this racer's box past the other
                                                        // box's triangle plane; the pair with the smallest
                                                        // depth is kept.
                                                        BraveFen.AsCollision.OBB_Plane(ref charCollsionCalc, ref v0, ref pn, ref pl);
                                                        if (!pushOverDone || (pl < pushOverDiscDistance))
                                                        {
                                                            pushOverDone = true;
                                                            pushOverNormal2 = pn;
                                                            pushOverV0 = v0;
                                                            pushOverV1 = v1;
                                                            pushOverV2 = v2;
                                                            pushOverDiscDistance = pl;
                                                            pushOverNormal = pn;
                                                        }
                                                    }
                                                }
                                            }
                                            if (pushOverDone)
                                            {
                                                if (cb is Character)
                                                {
                                                    // A caught racer that is touched lets go.
                                                    if (IsStateCaught)
                                                    {
                                                        ChangeState(STATE.Gliding);
                                                    }
                                                    // A push from below puts this racer on top of the
                                                    // other, using the other racer as ground with
                                                    // material Mat_Char and no map floor.
                                                    if (Vector3.Dot(pushOverNormal, Vector3.Up) > 0)
                                                    {
                                                        // Moved the full depth plus 0.0001, so the boxes no
                                                        // longer overlap.
                                                        pos += pushOverNormal * (pushOverDiscDistance + 0.0001f);
                                                        collisionEnable = true;
                                                        groundEnable = true;
                                                        groundLeftEnable = true;
                                                        groundRightEnable = true;
                                                        mapCollsionPrimitive[0] = pushOverV0;
                                                        mapCollsionPrimitive[1] = pushOverV1;
                                                        mapCollsionPrimitive[2] = pushOverV2;
                                                        mapCollsionNormal = pushOverNormal2;
                                                        mapCollsionMaterial = Map.MaterialType.Mat_Char;
                                                        mapCollsionFloorIndex = -1;
                                                        mapCollsionPlane = null;
                                                        mapCaughtFloorIndex = -1;
                                                        mapCaughtPlane = null;
                                                        // Remembers which racer is being stood on.
                                                        mapCollsionCharBase = cb;
                                                    }
                                                    else
                                                    {
                                                        // A side push moves each racer half the depth. The
                                                        // other racer's share is added to posAddNext so
                                                        // several pushes in one frame add up.
                                                        pos += pushOverNormal * (pushOverDiscDistance / 2 + 0.0001f);
                                                        if (cb.posAddNext == null)
                                                        {
                                                            cb.posAddNext = (-pushOverNormal * (pushOverDiscDistance / 2 + 0.0001f));
                                                        }
                                                        else
                                                        {
                                                            cb.posAddNext = cb.posAddNext + (-pushOverNormal * (pushOverDiscDistance / 2 + 0.0001f));
                                                        }
                                                        // NET対応で引っ張るように見えるのを回避
                                                        vec.X -= vec.X * CollisionLossSpeed;
                                                        // Z speed is reduced by the same fraction as X.
                                                        vec.Z -= vec.Z * CollisionLossSpeed;
                                                    }
                                                }
                                                else if (cb is Enemy)
                                                {
                                                    Enemy e = cb as Enemy;
                                                    // Enemy contact is handled only for a racer this
                                                    // machine owns and only while the enemy is enabled.
                                                    if (e != null && e.enable && IsNetSelf)
                                                    {
                                                        // Knock-back follows the enemy's X speed. For
                                                        // example, facing right with enemy vec.X 0 gives
                                                        // (1,1,0), normalised and doubled to about
                                                        // (1.41,1.41,0), with DownFront.
                                                        Vector3 ev = new Vector3(0.0f, 1.0f, 0.0f);
                                                        if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Right)
                                                        {
                                                            if (cb.vec.X >= 0)
                                                            {
                                                                ev.X = 1.0f;
                                                                ChangeState(STATE.DownFront);
                                                            }
                                                            else
                                                            {
                                                                ev.X = -1.0f;
                                                                ChangeState(STATE.DownBack);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (cb.vec.X >= 0)
                                                            {
                                                                ev.X = 1.0f;
                                                                ChangeState(STATE.DownBack);
                                                            }
                                                            else
                                                            {
                                                                ev.X = -1.0f;
                                                                ChangeState(STATE.DownFront);
                                                            }
                                                        }
                                                        ev.Normalize();
                                                        vec = ev * 2.0f;
                                                        HitAction(gameTime);
                                                        SetVibration(1.0f, -0.05f, 1.0f, -0.05f);
                                                        PointAdd(PointDown);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Hazard hits are checked only by the owning machine, which keeps each hit and its
                // point loss from being counted twice.
                if (IsNetSelf)
                {
                    Vector3 mapOffset = Vector3.Zero;
                    Vector3 mapDrawEffectOffset = screen.map.drawFrontArea.offsetBegin;
                    float mapDrawEffectFloorSize = screen.map.drawFrontArea.sizeBegin;
                    for (int io = screen.map.drawFrontArea.floorBegin; io <= screen.map.drawFrontArea.floorEnd; io++)
                    {
                        int mapStateIndex = (int)screen.map.floorList[io].type;
                        Map.MapModel co = Map.floorTypeList[mapStateIndex];
                        // Only floors within one of the racer's floor are tested, but the sums at
                        // the end still run for every floor.
                        if (System.Math.Abs(mapCharAreaFloorIndex - io) <= 1)
                        {
                            // エフェクトがあるか
                            BraveFen.AsModel am = Map.floorTypeList[mapStateIndex].model;
                            bool isa = false;
                            // First checks whether the floor has any active hazard mesh at all
                            // before doing the distance tests.
                            for (int ii = 0; ii < am.model.Meshes.Count; ii++)
                            {
                                Map.Floor.Block cf = screen.map.floorList[io].block[ii];
                                if (cf.enable)
                                {
                                    Map.MapModel.Mesh cm = co.mesh[ii];
                                    if (cm.effectData != null)
                                    {
                                        isa = true;
                                        break;
                                    }
                                }
                            }
                            if (isa)
                            {
                                // cc is used only by the AI disc warning below.
                                Map.FloorCollisionList cc = Map.floorCollision[mapStateIndex];

                                // Lifts floor-local hazard positions to world height; for example,
                                // a size sum of 20 gives 20 floor heights.
                                mapOffset.Y = mapDrawEffectFloorSize * Map.FloorSapalateHeightSize;

                                BoundingBox cbb = new BoundingBox();
                                bool cbc = false;
                                for (int ii = 0; ii < am.model.Meshes.Count; ii++)
                                {
                                    Map.Floor.Block cf = screen.map.floorList[io].block[ii];
                                    if (cf.enable)
                                    {
                                        Map.MapModel.Mesh cm = co.mesh[ii];
                                        if (cm.effectData != null)
                                        {
                                            BoundingSphere cbs = cm.effectData.boundingSphere;
                                            Matrix om;
                                            // For a moved block the hazard sphere centre is
                                            // transformed by the block's offset matrix before
                                            // testing.
                                            bool omb = screen.map.GetBlockOffsetMatrix(io, ii, out om);
                                            if (omb)
                                            {
                                                Vector3.Transform(ref cbs.Center, ref om, out cbs.Center);
                                            }
                                            Vector3 cpos = mapOffset + cbs.Center - (pos + charCollsion.boundingSphere.Center);
                                            if (!(cpos.Length() > charCollsion.boundingSphere.Radius + cbs.Radius))
                                            {
                                                if (!isPosCalc)
                                                {
                                                    charCollsionCalc.Copy(ref charCollsion);
                                                    charCollsionCalc.pos = RotateVec(charCollsionCalc.pos);
                                                    charCollsionCalc.pos += pos;
                                                    charCollsionCalc.Update();
                                                    isPosCalc = true;
                                                }
                                                // The racer's box is shifted once into floor-local
                                                // space instead of shifting every hazard sphere.
                                                if (!cbc)
                                                {
                                                    cbb = charCollsionCalc.boundingBox;
                                                    Vector3.Subtract(ref cbb.Min, ref mapOffset, out cbb.Min);
                                                    Vector3.Subtract(ref cbb.Max, ref mapOffset, out cbb.Max);
                                                    cbc = true;
                                                }
                                                if (cbs.Intersects(cbb))
                                                {
                                                    // v points from the hazard centre to the racer; its
                                                    // sign against the facing picks DownFront or
                                                    // DownBack.
                                                    Vector3 v = charCollsionCalc.boundingSphere.Center - mapOffset - cbs.Center;
                                                    v.Normalize();

                                                    Vector3 cvec = new Vector3(0, 2, 0);
                                                    Vector3 vn;
                                                    if (dominantArm == BraveFen.AsAvatarModel.DominantArm.Left)
                                                    {
                                                        vn = RotateVec(Vector3.Left);
                                                    }
                                                    else
                                                    {
                                                        vn = RotateVec(Vector3.Right);
                                                    }
                                                    if (Vector3.Dot(vn, v) >= 0)
                                                    {
                                                        ChangeState(STATE.DownFront);
                                                    }
                                                    else
                                                    {
                                                        ChangeState(STATE.DownBack);
                                                    }
                                                    // The knock-back is 2 up plus one unit of side push
                                                    // away from the hazard.
                                                    v.Y = v.Z = 0;
                                                    if (v.X != 0)
                                                    {
                                                        v.Normalize();
                                                        RotateInvVec(v);
                                                        cvec += v;
                                                    }
                                                    vec = cvec;
                                                    HitAction(gameTime);
                                                    SetVibration(1.0f, -0.05f, 1.0f, -0.05f);
                                                    PointAdd(PointDown);
                                                }
                                                // 一つ上のフロアの移動する円形フロアにぶつかることがある
                                                if (algoType == AlgoType.Com)
                                                {
                                                    if (mapCharAreaFloorIndex + 1 == io)
                                                    {
                                                        // Moving-disc warning for the AI: a disc on the
                                                        // floor above that is below its start point, or one
                                                        // on this floor that is above it, within its radius
                                                        // plus 38 units, sets the up or down flag.
                                                        Vector3 fvyn0 = cc.block[cf.moveEx.startBlock].boundingSphere.Center;
                                                        Vector3 fvyn1 = cm.effectData.boundingSphere.Center + cf.moveOffsetMatrix.Translation;
                                                        if (fvyn0.Y > fvyn1.Y)
                                                        {
                                                            Vector3 fvyn2 = cbs.Center + mapOffset - charCollsionCalc.pos;
                                                            float fvyn3 = fvyn2.Length();
                                                            if (fvyn3 < (cbs.Radius + 22.0f + 16.0f))
                                                            {
                                                                algoCollsionEffectUp = true;
                                                            }
                                                        }
                                                    }
                                                    else if (mapCharAreaFloorIndex == io)
                                                    {
                                                        Vector3 fvyn0 = cc.block[cf.moveEx.startBlock].boundingSphere.Center;
                                                        Vector3 fvyn1 = cm.effectData.boundingSphere.Center + cf.moveOffsetMatrix.Translation;
                                                        if (fvyn0.Y < fvyn1.Y)
                                                        {
                                                            Vector3 fvyn2 = cbs.Center + mapOffset - charCollsionCalc.pos;
                                                            float fvyn3 = fvyn2.Length();
                                                            if (fvyn3 < (cbs.Radius + 22.0f + 16.0f))
                                                            {
                                                                algoCollsionEffectDown = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The offset and size sums move on for every floor, tested or not, so
                        // later floors get the right height.
                        mapDrawEffectOffset.Y += (Map.FloorSapalateHeightSize * Map.FloorSize[mapStateIndex]);
                        mapDrawEffectFloorSize += (Map.FloorSize[mapStateIndex]);
                    }
                }
            }



            /// <summary>
            /// Knock-down: stops sideways speed, pushes 2 up and 2 along Z, falls back, then runs
            /// the shared CourseOutAction. It runs on the owning machine and on receivers of a
            /// kind-1 packet.
            /// </summary>
            private void CourseOutLevel1Action(GameTime gameTime)
            {
                vec.X = 0;
                vec.Y = 2.0f;
                vec.Z = 2.0f;
                ChangeState(STATE.DownBack);
                CourseOutAction(gameTime);
            }

            /// <summary>
            /// Runs on the owning machine and on receivers of a kind-2 packet. For example, pos
            /// with X 3 and Z 4 normalises to (0.6, 0.8) and parks at (6000, 150, 8000) before the
            /// scroll offset.
            /// </summary>
            private void CourseOutLevel2Action(GameTime gameTime)
            {
                // rebirthPos is cleared so the racer stays parked until a respawn position is set.
                rebirthWaitEnable = true;
                rebirthPos = null;
                Vector2 vb = new Vector2(pos.X, pos.Z);
                vb.Normalize();
                vb *= 10000;
                pos = new Vector3(vb.X, 150.0f, vb.Y);
                pos += screen.camera.scrollPos;
                SetPos(pos);
                vec = Vector3.Zero;
                ChangeState(STATE.Stand);
            }

            /// <summary>
            /// Places the racer and ends the wait; rebirthPos is cleared so a later removal waits
            /// for a new respawn point.
            /// </summary>
            private void CourseOutRebirthAction(GameTime gameTime, Vector3 position)
            {
                SetPos(position);
                vec = Vector3.Zero;
                ChangeState(STATE.Stand);

                // Flashes for 2 s after a respawn, which also blocks goal claims until it ends.
                SetFlashingEnable(true, 2.0f);
                rebirthWaitEnable = false;
                rebirthPos = null;
            }

            /// <summary>
            /// rank indexes PointCheckPointRank and the rank slots, and picks the sound
            /// se_checkpoint1, 2 and so on.
            /// </summary>
            private void CheckPointAction(GameTime gameTime, int rank)
            {
                screen.map.checkPointState[checkPointIndex].index[rank] = this;
                // The effect position is relative to the camera scroll.
                Vector3 v = Pos() - screen.camera.scrollPos;
                screen.AddPointLightEffect(gameTime, 1.0f, v, 60.0f, new Vector3(1.0f, 1.0f, 0.5f), WalkMaxSpeed, 0.0f);
                screen.starParticle.AddParticle(v, Vector3.Zero, (int)(60.0f / 2.0f));
                Program.game.SE_Play(string.Format("se_checkpoint{0}", rank + 1));
                // Points are added to point directly, not through PointAdd, so no PointData packet
                // is sent; other machines add them from the checkpoint packet.
                PointAddAction(PointCheckPointRank[rank]);
                point += PointCheckPointRank[rank];
            }

            private void GoalAction(GameTime gameTime, int rank)
            {
                // Fills the goal slot for this rank before the effects and points.
                screen.map.goalPointState.index[rank] = this;
                Vector3 v = Pos() - screen.camera.scrollPos;
                screen.AddPointLightEffect(gameTime, 1.0f, v, 60.0f, new Vector3(1.0f, 1.0f, 0.5f), WalkMaxSpeed, 0.0f);
                screen.starParticle.AddParticle(v, Vector3.Zero, (int)(60.0f / 2.0f));
                Program.game.SE_Play(string.Format("se_checkpoint{0}", rank + 1));
                PointAddAction(PointGoalRank[rank]);
                // As with checkpoints, point is changed directly with no PointData packet.
                point += PointGoalRank[rank];

                // The first goal moves the whole screen into the Goal state, so later point
                // changes skip the network send in PointAdd.
                screen.state = GameMain.STATE.Goal;
                goalDone = true;
            }

            protected override void SetVibration(float left, float leftAdd, float right, float rightAdd)
            {
                // Only a real controller, index 0 or above, whose key configuration has vibration
                // on is vibrated.
                if (((int)pad.index >= 0) && Program.game.systemData.keyConfig[(int)pad.index].vibration)
                {
                    pad.SetVibration(left, leftAdd, right, rightAdd);
                }
            }

            /// <summary>
            /// Before the goal, only the owning machine changes points and then sends the change.
            /// From the goal on, changes are applied locally only.
            /// </summary>
            public override void PointAdd(int add)
            {
                // Compares enum order, so screen states declared before Goal count as before the
                // goal.
                if (screen.state < GameMain.STATE.Goal)
                {
                    if (IsNetSelf)
                    {
                        PointAddAction(add);
                        point += add;
                        if (screen.networkSession != null)
                        {
                            LocalNetworkGamer lg = gamer as LocalNetworkGamer;
                            if (lg != null)
                            {
                                foreach (NetworkGamer g in screen.networkSession.RemoteGamers)
                                {
                                    if (!g.IsDisposed)
                                    {
                                        byte p = (byte)GameMain.PacketType.PointData;
                                        p |= (byte)(index << 4);
                                        screen.packetWriter.Write(p);
                                        // The change is sent as a short, so it must fit in
                                        // -32768..32767.
                                        screen.packetWriter.Write((short)add);
                                        lg.SendData(screen.packetWriter, SendDataOptions.Reliable, g);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // From the goal on, every machine applies the change locally with no send and
                    // no IsNetSelf test.
                    PointAddAction(add);
                    point += add;
                }
            }

            public override void PointAddAction(int add)
            {
                // Only the pop-up state is set here; callers add the change to point themselves.
                pointAdd = add;
                pointAddTime = TimeSpan.Zero;
                pointAddEndTime = TimeSpan.FromSeconds(3);
                pointAddString = (pointAdd > 0) ? string.Format("+{0}", pointAdd) : string.Format("{0}", pointAdd);
                pointAddOrigin = Program.game.pointFont.MeasureString(pointAddString) / 2.0f;
            }

            /// <summary>
            /// Shows a total rather than a change, with no plus sign, for 2 s at the racer's ground
            /// position. At the result screen the pop-up moves 50 px up for each racer with
            /// resultBoxtusyuto set.
            /// </summary>
            public override void PointDisp(int disp)
            {
                pointAdd = disp;
                pointAddTime = TimeSpan.Zero;
                pointAddEndTime = TimeSpan.FromSeconds(2);
                pointAddString = string.Format("{0}", pointAdd);
                pointAddOrigin = Program.game.pointFont.MeasureString(pointAddString) / 2.0f;
                Vector3 v = pos;
                v.Y = 0;
                pointDrawPos2D = screen.camera.GetScreenPosition(v);
                if (screen.state < GameMain.STATE.Goal)
                {
                    return;
                }
                int c = 0;
                foreach (Character chara in screen.character)
                {
                    if (chara.resultBoxtusyuto)
                    {
                        c += 1;
                    }
                }
                // For example, two flagged racers lift the pop-up by 100 px.
                pointDrawPos2D.Y -= (c*50.0f);
            }


            /// <summary>
            /// Replays catch-up frames for a remote racer: input, movement and ground offset
            /// netLateUpdateCount times, using one decoded input. Setting the parameter to 0 at the
            /// end only changes the local copy.
            /// </summary>
            protected override void NetLateUpdate(int netLateUpdateCount, GameTime gameTime)
            {
                if (netLateUpdateCount > 0)
                {
                    if (screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal)
                    {
                        // posbef is saved once before the catch-up loop, not on each step.
                        posbef = pos;
                        if (!com)
                        {
                            NetInput();
                        }
                        else
                        {
                            NetComInput();
                        }
                        // For example, a count of 3 runs HandleInput, MoveUpdate and
                        // GroundOffsetUpdate three times with the same pad.
                        for (int i = 0; i < netLateUpdateCount; i++)
                        {
                            HandleInput(gameTime);
                            MoveUpdate(gameTime);
                            GroundOffsetUpdate();
                        }
                        pad.Clear();
                    }
                }
                netLateUpdateCount = 0;
            }

            /// <summary>
            /// After the base data, human racers add a dash byte and the stick; the reader checks
            /// for each field being present, so older shorter packets still read.
            /// </summary>
            public override void WriteCharacterPacket(PacketWriter packetWriter, GameTime gameTime)
            {
                base.WriteCharacterPacket(packetWriter, gameTime);

                if (!com)
                {
                    // Dash is read from the pad with the same configured and fixed button split as
                    // HandleInput.
                    bool a = ((((int)pad.index >= 0) && ((pad.press & Program.game.systemData.keyConfig[(int)pad.index].buttomDash) != 0) || ((int)pad.index < 0) && ((pad.press & BraveFen.AsPad.KEY_SQUARE) != 0)));
                    packetWriter.Write((byte)(a ? 1 : 0));
                    packetWriter.Write(new Vector2(pad.lsx, pad.lsy));
                }
            }
            public override void ReadCharacterPacket(PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
            {
                base.ReadCharacterPacket(packetReader, gameTime, sender);

                if (!com)
                {
                    // Reads follow the write order: dash byte, then stick.
                    if (packetReader.Position < packetReader.Length)
                    {
                        sendState.padRun = (packetReader.ReadByte() == 0) ? false : true;
                    }
                    if (packetReader.Position < packetReader.Length)
                    {
                        sendState.padLs = packetReader.ReadVector2();
                    }
                }
            }
            /// <summary>
            /// The kind byte matches CourseOutCheck: 1 knock-down, 2 removal, 3 respawn followed by
            /// a Vector3. Other values are ignored.
            /// </summary>
            public override void ReadCourseOutPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
            {
                // Kinds 1 and 2 carry nothing more; only kind 3 reads a position.
                int ct = packetReader.ReadByte();
                switch (ct)
                {
                case 1:
                    CourseOutLevel1Action(gameTime);
                    break;
                case 2:
                    CourseOutLevel2Action(gameTime);
                    break;
                case 3:
                    CourseOutRebirthAction(gameTime, packetReader.ReadVector3());
                    break;
                }
            }
            public void ReadPointPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
            {
                // A short, matching PointAdd's write; it is applied without the goal-state test
                // that PointAdd makes.
                int pt = packetReader.ReadInt16();
                PointAddAction(pt);
                point += pt;
            }
            public void ReadCheckPointPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
            {
                // The checkpoint index and rank come from the network and are range-checked before
                // they are used as array indices.
                int cpi = packetReader.ReadByte();
                // This local index hides the racer's index field within this method.
                int index = packetReader.ReadInt16();
                if (index < 0 || index >= screen.map.checkPointState.Count())
                {
                    return;
                }
                if (cpi >= screen.map.checkPointState[index].index.Length || cpi >= PointCheckPointRank.Count())
                {
                    return;
                }
                // Unlike CheckPointAction, no light effect is added and checkPointIndex is left
                // unchanged.
                screen.map.checkPointState[index].index[cpi] = this;
                Vector3 v = Pos() - screen.camera.scrollPos;
                screen.starParticle.AddParticle(v, Vector3.Zero, (int)(60.0f / 2.0f));
                Program.game.SE_Play(string.Format("se_checkpoint{0}", cpi + 1));
                PointAddAction(PointCheckPointRank[cpi]);
                point += PointCheckPointRank[cpi];
            }
            public void ReadGoalPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
            {
                int rank = packetReader.ReadByte();
                int pt = packetReader.ReadInt32();
                // rank comes from a byte, so it cannot be negative.
                if (rank >= screen.map.goalPointState.index.Length || rank >= PointGoalRank.Count())
                {
                    return;
                }
                // The host sends its full score with the goal points already in, so the local score
                // takes it less those points and GoalAction adds them back, and the totals match.
                point = pt - PointGoalRank[rank];
                // For example, a host total of 1500 with goal points of 500 sets point to 1000,
                // and GoalAction adds the 500 back.
                GoalAction(gameTime, rank);
            }

            public void DrawPoint(GameTime gameTime)
            {
                // Pop-ups are drawn only in ScoreAttack.
                if (Program.game.runData.gameMode != RunData.GameMode.ScoreAttack)
                {
                    return;
                }
                if ((pointAddTime >= pointAddEndTime))
                {
                    return;
                }
                // alpha goes from 0 to 1 over the pop-up's life; text fades out and grows to 1.5
                // times size. It is drawn only from the goal on, with a 1 px black shadow.
                float alpha = (float)(pointAddTime.TotalMilliseconds / pointAddEndTime.TotalMilliseconds);
                if (screen.state >= GameMain.STATE.Goal)
                {
                    // For example, alpha 0.5 gives the colour (0.5, 0.25, 0.25, 0.5) and a scale
                    // of 1.25.
                    Color col = new Color(1.0f * (1.0f - alpha),
                        0.5f * (1.0f - alpha),
                        0.5f * (1.0f - alpha),
                        1.0f * (1.0f - alpha));
                    float se = 1.0f + 0.5f * alpha;

                    // Each call opens and closes its own sprite batch.
                    Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                    Program.game.spriteBatch.DrawString(Program.game.pointFont, pointAddString,
                        new Vector2(pointDrawPos2D.X + 1, pointDrawPos2D.Y + 1), new Color(0.0f, 0.0f, 0.0f, 1.0f * (1.0f - alpha)), 0.0f, pointAddOrigin, se, SpriteEffects.None, 0.0f);
                    Program.game.spriteBatch.DrawString(Program.game.pointFont, pointAddString,
                        pointDrawPos2D, col, 0.0f, pointAddOrigin, se, SpriteEffects.None, 0.0f);
                    Program.game.spriteBatch.End();
                }

                // The timer runs only while the game is active, so a paused pop-up stays on
                // screen.
                if (screen.IsActiveGame)
                {
                    pointAddTime += gameTime.ElapsedGameTime;
                }
            }

            /// <summary>
            /// 人からComのプレイヤーに変更する
            /// 人（ゲストなど）が存在しなくなったときに使用されている
            /// </summary>
            public void ChangeComPlayer()
            {
                // Already computer-controlled: nothing to change.
                if (com)
                {
                    return;
                }

                // A pad with index -1, so fixed buttons are read and vibration is skipped.
                pad = new BraveFen.AsPad((PlayerIndex)(-1));
                name = screen.gameDataList.chara[index].GamerTag;
                com = true;
                algoType = !com ? AlgoType.Player : AlgoType.Com;
                currentSmoothing = 0;

                // The model is rebuilt from the slot's avatar description.
                CreateModel(screen.gameDataList.chara[index].AvatarDescription);

                if (screen.networkSession != null)
                {
                    // Computer racers are bound to the session host, as in the constructor.
                    foreach (var g in screen.networkSession.AllGamers)
                    {
                        if (g.IsHost)
                        {
                            gamer = g;
                            break;
                        }
                    }
                }
            }
        }
    }
}
