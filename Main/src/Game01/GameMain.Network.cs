/*
 * Runs per-frame updates that change game state: editor commands, particles, lights, and the
 * network exchange of character, enemy and global data. UpdateEditRun applies one pending editRun
 * command to map.floorList. After any course change it keeps the selection cursors aligned and
 * resets clocks, camera, characters and enemies. UpdateParticle and UpdateLight subtract camera
 * movement from particle offsets and point light positions, so effects stay put as the camera
 * scrolls. The send methods write records into packetWriter and send them in order to each remote
 * gamer. ReadIncomingPackets walks each received packet record by record: a one-byte header
 * carries the type in the low nibble and a character index in the high nibble. Once Result is
 * reached, most record types stop being read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using BraveFen;
using System.Xml.Serialization;

namespace Main.Game01
{
    public partial class GameMain : GameScreen
    {
        /// <summary>
        /// エディタ編集指示処理のUpdate
        /// </summary>
        /// <param name="gameTime">タイム情報</param>
        private void UpdateEditRun(GameTime gameTime)
        {
            // Editor commands are applied only in edit mode. editRun stays set otherwise, since
            // the reset to None below is not reached.
            if (Program.game.runData.runMode != RunData.RunMode.Edit)
            {
                return;
            }

            if (editRun == GameMain.EditRun.None)
            {
                return;
            }

            // Set by commands that change the course layout; it triggers the refresh block after
            // the switch.
            bool editCourseDataChange = false;

            switch (editRun)
            {
                case GameMain.EditRun.Insert:
                    // A floor of the type under editFloorListCursor is inserted at the insert
                    // cursor. On success, selection bounds after that point shift by one so they
                    // still cover the same floors. With start 5 and end 8, inserting at 3 gives 6
                    // and 9; inserting at 5 leaves start at 5, so the new floor joins the
                    // selection.
                    if (map.InsertFloorList(editFloorInsertCursor, (Map.FloorType)editFloorListCursor))
                    {
                        Program.game.SE_PlayCursor();

                        //選択カーソルへの補正
                        if (editFloorInsertCursor < editFloorEditStartCursor)
                        {
                            editFloorEditStartCursor++;
                        }
                        if (editFloorInsertCursor < editFloorEditEndCursor)
                        {
                            editFloorEditEndCursor++;
                        }

                        // The newly inserted floor is opened for editing, and its current rotation
                        // and speed are stored in the backup fields.
                        editMode = GameMain.EditMode.AddEdit;
                        editOffsetRotYBackup = map.floorList[editFloorInsertCursor].editOffsetRotY;
                        editBaseSpeedBackup = map.floorList[editFloorInsertCursor].editBaseSpeed;
                        editCourseDataChange = true;
                    }
                    else
                    {
                        Program.game.SE_PlayNG();
                    }
                    break;
                case GameMain.EditRun.Edit:
                    // Only floors strictly between floorListBegin and floorListEnd can be edited.
                    // Editing does not change the layout, so no refresh is triggered.
                    if (editFloorInsertCursor > map.floorListBegin && editFloorInsertCursor < map.floorListEnd)
                    {
                        Program.game.SE_PlayCursor();
                        editMode = GameMain.EditMode.Edit;
                        editOffsetRotYBackup = map.floorList[editFloorInsertCursor].editOffsetRotY;
                        editBaseSpeedBackup = map.floorList[editFloorInsertCursor].editBaseSpeed;
                    }
                    else
                    {
                        Program.game.SE_PlayNG();
                    }
                    break;
                case GameMain.EditRun.Remove:
                    // On a successful removal, bounds after the removed floor move back by one.
                    // With start 5 and end 8, removing at 3 gives 4 and 7.
                    if (map.RemoveFloorList(editFloorInsertCursor))
                    {
                        Program.game.SE_PlayCancel();

                        //選択カーソルへの補正
                        if (editFloorInsertCursor < editFloorEditStartCursor)
                        {
                            editFloorEditStartCursor--;
                        }
                        if (editFloorInsertCursor < editFloorEditEndCursor)
                        {
                            editFloorEditEndCursor--;
                        }
                        editCourseDataChange = true;
                    }
                    else
                    {
                        Program.game.SE_PlayNG();
                    }
                    break;
                case GameMain.EditRun.Cut:
                    // The selection is the half-open range [start, end); each floor's type,
                    // rotation and speed are copied before the range is removed.
                    editFloorEditCopyList = new List<EditCourseData.Floor>(editFloorEditEndCursor - editFloorEditStartCursor);
                    for (int i = editFloorEditStartCursor; i < editFloorEditEndCursor; i++)
                    {
                        EditCourseData.Floor floor = new EditCourseData.Floor();

                        floor.floorType = (int)map.floorList[i].type;
                        floor.editOffsetRotY = map.floorList[i].editOffsetRotY;
                        floor.editBaseSpeed = map.floorList[i].editBaseSpeed;
                        editFloorEditCopyList.Add(floor);
                    }
                    map.RemoveFloorList(editFloorEditStartCursor, (editFloorEditEndCursor - editFloorEditStartCursor));
                    // Both bounds become -1, which clears the selection.
                    editFloorEditStartCursor = editFloorEditEndCursor = -1;
                    editCourseDataChange = true;
                    break;
                case GameMain.EditRun.Copy:
                    // Same copy as Cut, but the floors stay in place, so the layout is unchanged
                    // and no refresh follows.
                    editFloorEditCopyList = new List<EditCourseData.Floor>(editFloorEditEndCursor - editFloorEditStartCursor);
                    for (int j = editFloorEditStartCursor; j < editFloorEditEndCursor; j++)
                    {
                        EditCourseData.Floor floor = new EditCourseData.Floor();

                        floor.floorType = (int)map.floorList[j].type;
                        floor.editOffsetRotY = map.floorList[j].editOffsetRotY;
                        floor.editBaseSpeed = map.floorList[j].editBaseSpeed;
                        editFloorEditCopyList.Add(floor);
                    }
                    editFloorEditStartCursor = editFloorEditEndCursor = -1;
                    break;
                case GameMain.EditRun.Paste:
                    // Pasting leaves editFloorEditCopyList intact, so the same block can be pasted
                    // again.
                    map.InsertFloorList(editFloorInsertCursor, editFloorEditCopyList);

                    for (int j = 0; j < editFloorEditCopyList.Count; j++)
                    {
                        // The camera scrolls by each pasted floor's size times 58, and the cursor
                        // advances one per floor. Floors of sizes 1 and 2 move scrollPos.Y by 174
                        // and the cursor by 2, leaving it after the pasted block.
                        camera.scrollPos.Y += Map.FloorSize[editFloorEditCopyList[j].floorType] * 58f;
                        editFloorInsertCursor++;
                    }

                    editCourseDataChange = true;
                    break;
                case GameMain.EditRun.Delete:
                    // Removes the selected range without filling the copy list.
                    map.RemoveFloorList(editFloorEditStartCursor, (editFloorEditEndCursor - editFloorEditStartCursor));
                    editFloorEditStartCursor = editFloorEditEndCursor = -1;
                    editCourseDataChange = true;
                    break;
            }

            // The command is consumed, so it runs only once even if it failed.
            editRun = GameMain.EditRun.None;

            if (editCourseDataChange)
            {
                //状況の更新
                if (editFloorInsertCursor >= map.floorListEnd)
                {
                    // Clamps the insert cursor to the last index before floorListEnd after
                    // removals shortened the list.
                    editFloorInsertCursor = map.floorListEnd - 1;
                }

                foreach (CharacterBase mychar in characterList)
                {
                    // Characters reload their floor data so they match the changed list.
                    mychar.FloorListDataRefresh();
                }

                gameTimeTotal = TimeSpan.Zero;
                // Both clocks restart, so play timing begins again on the edited course.
                screenTimeTotal = TimeSpan.Zero;

                //カメラの更新
                camera.EditCameraScrollUpdate();

                //マップ描画エリアの更新
                map.drawFrontArea.Reset();

                //エネミーコースアウト線情報の更新
                foreach (Enemy myenemy in enemy)
                {
                    myenemy.SetUngroundState();
                    // Enemies are grounded off and disabled, which also removes their shadow
                    // lights in DrawLights until they are enabled again.
                    myenemy.enable = false;
                }
            }

        }

        /// <summary>
        /// パーティクルのUpdate
        /// </summary>
        /// <param name="gameTime">タイム情報</param>
        private void UpdateParticle(GameTime gameTime)
        {
            Matrix view = camera.ViewMatrix();
            // The matrices are computed once and shared by all six particle systems.
            Matrix projection = camera.ProjectionMatrix();

            if (IsActiveGame)
            {
                smokeParticle.Pause = false;
                // Subtracting the camera's movement from the offset keeps already-emitted
                // particles fixed in the scrolled world. The same is done for each system.
                smokeParticle.PositionOffset -= camera.GetMove();
                smokeParticle.SetCamera(view, projection);                
                smokeParticle.effectLightDirection.SetValue(directionalLightVector);

                landingParticle.Pause = false;
                landingParticle.PositionOffset -= camera.GetMove();
                landingParticle.SetCamera(view, projection);
                landingParticle.effectLightDirection.SetValue(directionalLightVector);

                hitParticle.Pause = false;
                hitParticle.PositionOffset -= camera.GetMove();
                hitParticle.SetCamera(view, projection);
                hitParticle.effectLightDirection.SetValue(directionalLightVector);

                starParticle.Pause = false;
                starParticle.PositionOffset -= camera.GetMove();
                starParticle.SetCamera(view, projection);
                starParticle.effectLightDirection.SetValue(directionalLightVector);

                effect00_00.Pause = false;
                effect00_00.PositionOffset -= camera.GetMove();
                effect00_00.SetCamera(view, projection);
                effect00_00.effectLightDirection.SetValue(directionalLightVector);

                effect00_01.Pause = false;
                effect00_01.PositionOffset -= camera.GetMove();
                effect00_01.SetCamera(view, projection);
                effect00_01.effectLightDirection.SetValue(directionalLightVector);
            }
            else
            {
                // When the game is inactive, every system is paused and its offset and camera are
                // not updated.
                smokeParticle.Pause = true;
                landingParticle.Pause = true;
                hitParticle.Pause = true;
                starParticle.Pause = true;
                effect00_00.Pause = true;
                effect00_01.Pause = true;
            }

            // Update runs for every system in both branches; the Pause flag set above governs
            // their behaviour.
            smokeParticle.Update(gameTime);
            landingParticle.Update(gameTime);
            hitParticle.Update(gameTime);
            starParticle.Update(gameTime);           
            effect00_00.Update(gameTime);
            effect00_01.Update(gameTime);
        }

        /// <summary>
        /// ライトの更新
        /// </summary>
        /// <param name="gameTime">タイム情報</param>
        private void UpdateLight(GameTime gameTime)
        {
            // When the game is inactive, the light direction, colour and point light timers are
            // left unchanged.
            if (IsActiveGame)
            {
                //ゲーム中
                if (state < GameMain.STATE.Result)
                {
                    //ディレクショナルライト
                    directionalLightVector = (camera.target - camera.position);
                    directionalLightVector.Normalize();
                    // The view direction is blended halfway toward straight down without
                    // renormalising. A camera looking along (0,0,-1) gives (0,-0.5,-0.5), of
                    // length about 0.71.
                    directionalLightVector = Vector3.Lerp(directionalLightVector, Vector3.Down, 0.5f);
                    directionalLightColor = new Color(1f, 1f, 1f, 0f);

                    //ポイントライト
                    for (int i = 0; i < pointLightList.Count; i++)
                    {
                        if (pointLightList[i].enable)
                        {
                            // Timers advance by frame time, and a light turns off once its timer
                            // reaches totalTimeSec. This is where DrawLights' radius ratio reaches
                            // 0.
                            pointLightList[i].timer += gameTime.ElapsedGameTime;

                            if (pointLightList[i].timer.TotalSeconds >= pointLightList[i].totalTimeSec)
                            {
                                pointLightList[i].enable = false;
                            }
                        }
                    }

                    // Runs after the expiry loop, so lights switched off this frame are not moved.
                    for (int i = 0; i < pointLightList.Count; i++)
                    {
                        if (pointLightList[i].enable)
                        {
                            // Shifts each light against the camera's movement so it stays fixed as
                            // the view scrolls, as particles do.
                            pointLightList[i].Position -= camera.GetMove();
                        }
                    }
                }
                else
                {
                    //ディレクショナルライト
                    directionalLightVector = (new Vector3(0, -2, -1));
                    // Results use a fixed light direction instead of following the camera.
                    directionalLightColor =  new Color(1f, 1f, 1f, 0f);
                    
                    //ポイントライト
                    for (int i = 0; i < pointLightList.Count; i++)
                    {
                        if (pointLightList[i].enable)
                        {
                            // Every point light is switched off during results, so none is drawn
                            // there.
                            pointLightList[i].enable = false;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// ローカルゲーマーデータの送信
        /// </summary>
        /// <param name="gamer">ローカルゲーマー情報</param>
        /// <param name="gameTime">タイム情報</param>
        private void UpdateLocalGamer(LocalNetworkGamer gamer, GameTime gameTime)
        {
            // A record is built and sent separately for each remote gamer. Disposed gamers are
            // skipped.
            foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
            {
                if (remoteGamer.IsDisposed)
                {
                    continue;
                }

                // The gamer's Tag must hold a boxed Int32 character index; the cast fails
                // otherwise.
                int charactorIndex = (Int32)(gamer.Tag);
                
                //パケット作成
                character[charactorIndex].WriteCharacterPacket(packetWriter, gameTime);

                // Only the host appends the global record carrying clocks and the camera height.
                if (networkSession.IsHost)
                {
                    byte header = (byte)PacketType.GlobalData;
                    // The index goes in the high nibble and the type in the low nibble. Index 3
                    // gives 0x30 OR the type value. Both must stay below 16 to decode correctly at
                    // 770.
                    header |= (byte)(charactorIndex << 4);
                    packetWriter.Write(header);
                    packetWriter.Write(screenTimeTotal.Ticks);
                    packetWriter.Write(gameTimeTotal.Ticks);
                    // The order long, long, float must match ReadGlobalPacket and the skip reads
                    // at 795.
                    packetWriter.Write(camera.charMaxY);
                }

                //データ送信
                gamer.SendData(packetWriter, SendDataOptions.InOrder, remoteGamer);
            }
        }

        /// <summary>
        /// ローカルコンピューターゲーマーデータの送信
        /// </summary>
        /// <param name="gamer">ローカルゲーマー情報</param>
        /// <param name="gameTime">タイム情報</param>
        private void UpdateLocalComGamer(LocalNetworkGamer gamer, GameTime gameTime)
        {
            foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
            {
                if (remoteGamer.IsDisposed)
                {
                    continue;
                }

                // Records for all computer-controlled characters are batched into one packet per
                // remote gamer.
                for (int i = 0; i < character.Length; i++)
                {
                    if (character[i].com)
                    {
                        //パケット作成
                        character[i].WriteCharacterPacket(packetWriter, gameTime);
                    }
                }

                // Sends only if something was written, so with no computer characters nothing is
                // sent.
                if (packetWriter.Length > 0)
                {
                    //データ送信
                    gamer.SendData(packetWriter, SendDataOptions.InOrder, remoteGamer);
                }
            }
        }

        /// <summary>
        /// ローカルエネミーデータの送信
        /// </summary>
        /// <param name="gamer">ローカルゲーマー情報</param>
        /// <param name="gameTime">タイム情報</param>
        private void UpdateLocalEnemy(LocalNetworkGamer gamer, GameTime gameTime)
        {
            foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
            {
                if (remoteGamer.IsDisposed)
                {
                    continue;
                }

                // Every enemy writes a record, whether enabled or not.
                for (int i = 0; i < enemy.Length; i++)
                {
                    //パケット作成
                    enemy[i].WriteCharacterPacket(packetWriter, gameTime);
                }

                if (packetWriter.Length > 0)
                {
                    //データ送信
                    gamer.SendData(packetWriter, SendDataOptions.InOrder, remoteGamer);
                }
            }
        }

        /// <summary>
        /// ゲーマーパケットの読み込み
        /// </summary>
        /// <param name="gamer">ローカルゲーマー情報</param>
        /// <param name="gameTime">タイム情報</param>
        private void ReadIncomingPackets(LocalNetworkGamer gamer, GameTime gameTime)
        {
            // Keep reading as long as incoming packets are available.
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                // Fills packetReader and reports which gamer sent the packet; sender's Tag is used
                // by ReadGlobalPacket.
                gamer.ReceiveData(packetReader, out sender);

                // One packet may hold several records back to back, so reading continues until the
                // reader reaches its end.
                while (packetReader.Position < packetReader.Length)
                {
                    byte header = packetReader.ReadByte();

                    PacketType type = (PacketType)(header & 0xf);
                    // Header 0x23 decodes to type 3 and charNo 2.
                    int charNo = (header & 0xf0) >> 4;

                    // Stops at the first record whose index is out of range for the array its type
                    // reads from.
                    if (!IsPacketCharNoInRange(type, charNo))
                    {
                        //以降のデータは読み込めないため破棄
                        break;
                    }

                    // Character records skipped after the goal camera starts have no known length
                    // here, so the rest of the packet is dropped.
                    if (state >= GameMain.STATE.Result && type != PacketType.GlobalData && type != PacketType.CheckPointData && type != PacketType.GameResultData && type != PacketType.ResultWinnerData)
                    {
                        break;
                    }

                    switch (type)
                    {
                        case PacketType.GlobalData:
                            // After Result, the global record is still consumed field by field,
                            // two longs and a float, so the reader stays aligned for any later
                            // records.
                            if (state < GameMain.STATE.Result)
                            {
                                ReadGlobalPacket(packetReader, gameTime, sender);
                            }
                            else
                            {
                                packetReader.ReadInt64();
                                packetReader.ReadInt64();
                                packetReader.ReadSingle();
                            }
                            break;
                        case PacketType.CharacterData:
                            if (state < GameMain.STATE.Result)
                            {
                                // This group of records indexes characterList, while point,
                                // checkpoint, goal and winner records index character.
                                // IsPacketCharNoInRange checks each against its own array.
                                characterList[charNo].ReadCharacterPacket(packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.ChangeStateData:
                            if (state < GameMain.STATE.Result)
                            {
                                characterList[charNo].ReadChangeStatePacket(type, packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.CourseOutData:
                            if (state < GameMain.STATE.Result)
                            {
                                characterList[charNo].ReadCourseOutPacket(type, packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.PointData:
                            if (state < GameMain.STATE.Result)
                            {
                                character[charNo].ReadPointPacket(type, packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.CheckPointData:
                            // Checkpoint records are applied in every state, including results.
                            character[charNo].ReadCheckPointPacket(type, packetReader, gameTime, sender);
                            break;
                        case PacketType.GoalData:
                            if (state < GameMain.STATE.Result)
                            {
                                character[charNo].ReadGoalPacket(type, packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.UpBreakData:
                            if (state < GameMain.STATE.Result)
                            {
                                characterList[charNo].ReadUpBreakPacket(type, packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.BlockEnableData:
                            if (state < GameMain.STATE.Result)
                            {
                                characterList[charNo].ReadBlockEnablePacket(type, packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.EnemyAttackData:
                            if (state < GameMain.STATE.Result)
                            {
                                characterList[charNo].ReadEnemyAttackPacket(type, packetReader, gameTime, sender);
                            }
                            break;
                        case PacketType.GameResultData:
                            //データ上書き
                            if (!networkResultFlag)
                            {
                                // Only the first GameResultData is applied: one Int16 point value
                                // per character, in array order. Later copies are read and
                                // discarded so the stream stays aligned.
                                for (int win = 0; win < character.Length; win++)
                                {
                                    character[win].point = packetReader.ReadInt16();
                                }
                                networkResultFlag = true;
                            }
                            else
                            {
                                for (int skip = 0; skip < character.Length; skip++)
                                {
                                    packetReader.ReadInt16();
                                }
                            }
                            
                            break;
                        case PacketType.ResultWinnerData:
                            // The winner record carries one byte for the indexed character.
                            character[charNo].resultwinner = packetReader.ReadByte();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// パケットのキャラクター番号が範囲内か判定
        /// </summary>
        private bool IsPacketCharNoInRange(PacketType type, int charNo)
        {
            switch (type)
            {
                case PacketType.CharacterData:
                case PacketType.ChangeStateData:
                case PacketType.CourseOutData:
                case PacketType.UpBreakData:
                case PacketType.BlockEnableData:
                case PacketType.EnemyAttackData:
                    // Indexes below zero cannot occur because a nibble is always 0 to 15.
                    return charNo < characterList.Length;
                case PacketType.PointData:
                case PacketType.CheckPointData:
                case PacketType.GoalData:
                case PacketType.ResultWinnerData:
                    return charNo < character.Length;
                default:
                    // GlobalData and GameResultData do not use charNo, so they pass.
                    // ReadGlobalPacket takes its index from the sender's Tag.
                    return true;
            }
        }

        /// <summary>
        /// グローバルパケットの読込
        /// </summary>
        private void ReadGlobalPacket(PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
        {
            // The index comes from the sender's Tag, not from the header nibble.
            int charactorIndex = (Int32)sender.Tag;

            //時間同期(ホスト)
            TimeSpan parameterGlobalScreenTimeTotal = new TimeSpan(packetReader.ReadInt64()) + character[charactorIndex].latency;
            // The host's tick counts are advanced by that character's latency value before
            // comparing.
            TimeSpan parameterGlobalGameTimeTotal = new TimeSpan(packetReader.ReadInt64()) + character[charactorIndex].latency;
            // The camera height can only rise: the larger of the local and received values is
            // kept.
            float parameterCharMaxY = Math.Max(camera.charMaxY, packetReader.ReadSingle());
            // Clocks are adopted only if they are not behind the local screen clock, so time never
            // runs backward. With a local 10.0s, a received 9.8s plus 0.1s latency is ignored,
            // while 10.05s plus 0.1s sets 10.15s.
            if (parameterGlobalScreenTimeTotal >= screenTimeTotal)
            {
                screenTimeTotal = parameterGlobalScreenTimeTotal;
                gameTimeTotal = parameterGlobalGameTimeTotal;
                camera.charMaxY = parameterCharMaxY;
            }
        }
    }
}
