using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Main
{
    namespace Game01
    {
        /// <summary>
        /// 階層のEnemyマーカーに現れる敵です。足場の上を往復し、壊れたブロックを直します。
        /// ぶつかったプレイヤーは倒れ (Character.CollisionCharEffect)、殴られると飛ばされて消えます。
        /// </summary>
        public class Enemy : CharacterBase
        {
            /// <summary>出現中ならtrue (Mapが出現させ、GameMainが消す)</summary>
            public bool enable;
            /// <summary>出現してからの時間</summary>
            public TimeSpan enableTime;
            /// <summary>出現した階層のIndex</summary>
            public int mapFloorIndex;
            /// <summary>その階層の中での敵の番号</summary>
            public int mapFloorEnemyIndex;
            /// <summary>描画バッファの番号</summary>
            public int drawRenderTextureCount;

            public Enemy(GameMain s, int ix)
                : base(s, ix)
            {
                CreateModel(AvatarDescription.CreateRandom().Description);
                com = true;
                algoType = AlgoType.Enemy;
            }

            public override void UpdateBefore(GameTime gameTime)
            {
                // An enemy that is not out counts as finished, which keeps it out of hits
                // (IsInvincible), updates and drawing.
                goalDone = !enable;
                if (enable)
                {
                    enableTime += gameTime.ElapsedGameTime;
                }
                base.UpdateBefore(gameTime);
            }

            public override void CollisionMap()
            {
                if (enable)
                {
                    base.CollisionMap();
                }
            }

            /// <summary>
            /// Enemies are moved only by the host (or offline); other machines get them in packets.
            /// </summary>
            protected override void InputUpdate(GameTime gameTime)
            {
                if (IsNetSelf && (screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal))
                {
                    HandleInput(gameTime);
                }
            }

            /// <summary>
            /// Walks on, turns back where the probe of CharacterBase.CollisionMap finds no footing
            /// ahead, and repairs a broken block it finds there. The probe lies on +X when
            /// dominantArmNext is Left, so that is the way the enemy walks.
            /// </summary>
            protected override void HandleInput(GameTime gameTime)
            {
                // The probe has not run yet just after the enemy appears.
                if (enableTime.TotalSeconds < 1.0 || !IsGround || !IsStateGround)
                {
                    return;
                }
                if (!algoCollsionFoot.IsEnable())
                {
                    ChangeDominantArm((dominantArmNext == BraveFen.AsAvatarModel.DominantArm.Left) ? BraveFen.AsAvatarModel.DominantArm.Right : BraveFen.AsAvatarModel.DominantArm.Left);
                    vec.X = 0;
                }
                else if (!screen.map.floorList[algoCollsionFoot.floorIndex].block[algoCollsionFoot.blockIndex].enable)
                {
                    // StateChangeCheck puts the block back when the Repair motion ends.
                    repairFloorIndex = algoCollsionFoot.floorIndex;
                    repairBlockIndex = algoCollsionFoot.blockIndex;
                    vec.X = 0;
                    ChangeState(STATE.Repair);
                }
                else
                {
                    float direction = (dominantArmNext == BraveFen.AsAvatarModel.DominantArm.Left) ? 1.0f : -1.0f;
                    vec.X += direction * WalkSpeed * screen.map.MaterialAccelerationFriction[(int)mapCollsionMaterial];
                    if (state == stateNext)
                    {
                        ChangeState(STATE.Walk);
                    }
                }
            }

            /// <summary>
            /// An enemy that falls below the removal line (into a hole, knocked away, or left on a
            /// floor far below) goes; the host tells the other machines.
            /// </summary>
            protected override void CourseOutCheck(GameTime gameTime)
            {
                if (!IsNetSelf || pos.Y - screen.camera.scrollPos.Y >= CourseOutLevel2Y)
                {
                    return;
                }
                Disable();
                if (screen.networkSession != null && !screen.networkSession.IsDisposed)
                {
                    foreach (LocalNetworkGamer lg in screen.networkSession.LocalGamers)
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

            public override void ReadCourseOutPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
            {
                packetReader.ReadByte();
                Disable();
            }

            private void Disable()
            {
                enable = false;
                SetUngroundState();
            }

            /// <summary>
            /// Catch-up frames on the machines that receive the enemy: it moves on with the
            /// received velocity.
            /// </summary>
            protected override void NetLateUpdate(int netLateUpdateCount, GameTime gameTime)
            {
                if (screen.state == GameMain.STATE.Run || screen.state == GameMain.STATE.Goal)
                {
                    posbef = pos;
                    for (int i = 0; i < netLateUpdateCount; i++)
                    {
                        MoveUpdate(gameTime);
                        GroundOffsetUpdate();
                    }
                }
            }

            /// <summary>The floor material does not affect enemies.</summary>
            protected override void CollisionMaterialUpdate(GameTime gameTime)
            {
            }

            /// <summary>Enemies do not attack; a racer that runs into one falls by itself.</summary>
            public override void CollisionAttack(GameTime gameTime)
            {
            }

            /// <summary>Racers handle their contact with enemies (Character.CollisionCharEffect).</summary>
            public override void CollisionCharEffect(GameTime gameTime)
            {
            }
        }
    }
}
