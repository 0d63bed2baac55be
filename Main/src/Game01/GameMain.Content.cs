/*
 * Sets up and tears down the game screen. LoadContent allocates the deferred-shading render
 * targets and binds them into cloned light and combine effects, then builds the sky sphere,
 * particle systems, players and enemies. In network play it blocks until the host and clients have
 * exchanged ready and start packets. It then splits every character across three lists, each read
 * by its own collision thread, and starts those threads. UnloadContent undoes this in its own
 * order: it detaches the event handler chosen by the same networkSession test, disposes the render
 * targets, and stops and joins each worker before releasing its events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using BraveFen;

namespace Main.Game01
{
    public partial class GameMain : GameScreen
    {
        /// <summary>
        /// コンテンツをロードします。
        /// </summary>
        public override void LoadContent()
        {
            // Forces a full collection so that garbage left by the previous screen is reclaimed
            // before the large render targets below are allocated.
            GC.Collect();

            // Binds the back buffer so that no target from an earlier pass stays bound while the
            // new targets are created and handed to effects as textures.
            Program.game.GraphicsDevice.SetRenderTarget(null);

            // Every target is sized from the back buffer, so the shaders can sample them with the
            // same screen coordinates.
            int width = Program.game.presentationParameters.BackBufferWidth;
            int height = Program.game.presentationParameters.BackBufferHeight;

            // Slot 0 of the G-buffer bindings carries the only depth buffer among the three
            // targets, because with multiple render targets the device uses the depth buffer of
            // the first one.
            colorRT = new RenderTarget2D(Program.game.GraphicsDevice,
                                          width,
                                          height,
                                          false,
                                          SurfaceFormat.Color,
                                          DepthFormat.Depth24,
                                          Program.game.presentationParameters.MultiSampleCount,
                                          RenderTargetUsage.DiscardContents);
            dofRT = new RenderTarget2D(Program.game.GraphicsDevice,
                                          width,
                                          height,
                                          false,
                                          SurfaceFormat.Color,
                                          DepthFormat.None,
                                          Program.game.presentationParameters.MultiSampleCount,
                                          RenderTargetUsage.DiscardContents);
            normalRT = new RenderTarget2D(Program.game.GraphicsDevice,
                width,
                height,
                false,
                SurfaceFormat.Color,
                DepthFormat.None,
                Program.game.presentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);
            // A single-channel float target with its own depth buffer. It is not part of
            // renderGBufferBindings, so it is filled by a separate pass, and its depth buffer
            // serves that pass.
            depthRT = new RenderTarget2D(Program.game.GraphicsDevice,
                                         width,
                                         height,
                                         false,
                                         SurfaceFormat.Single,
                                         DepthFormat.Depth24);
            // The light and specular targets have no multisampling and no depth buffer. They are
            // bound together as the two outputs of the lighting pass.
            lightRT = new RenderTarget2D(Program.game.GraphicsDevice,
                width,
                height,
                false,
                SurfaceFormat.Color,
                DepthFormat.None);
            specularRT = new RenderTarget2D(Program.game.GraphicsDevice,
                width,
                height,
                false,
                SurfaceFormat.Color,
                DepthFormat.None);
            // The order here is the shader output order: index 0 colour, 1 dof, 2 normal.
            // Reordering the array would also move which target supplies depth.
            renderGBufferBindings = new RenderTargetBinding[3];
            renderGBufferBindings[0] = new RenderTargetBinding(colorRT);
            renderGBufferBindings[1] = new RenderTargetBinding(dofRT);
            renderGBufferBindings[2] = new RenderTargetBinding(normalRT);
            renderLightBufferBindings = new RenderTargetBinding[2];
            renderLightBufferBindings[0] = new RenderTargetBinding(lightRT);
            renderLightBufferBindings[1] = new RenderTargetBinding(specularRT);

            // Content.Load returns one shared cached effect per asset, so each effect is cloned
            // before its parameters are set, and these textures stay private to this screen.
            clearBufferEffect = Program.game.Content.Load<Effect>("Shader/DeferredShading/ClearGBuffer").Clone();
            directionalLightEffect = Program.game.Content.Load<Effect>("Shader/DeferredShading/DirectionalLight").Clone();
            // The G-buffer targets are bound to the effect once here, not every frame. This stays
            // valid only while these RenderTarget2D objects live; UnloadContent disposes them.
            directionalLightEffect.Parameters["colorMap"].SetValue(colorRT);
            directionalLightEffect.Parameters["normalMap"].SetValue(normalRT);
            directionalLightEffect.Parameters["depthMap"].SetValue(depthRT);
            directionalLightEffect.Parameters["dofMap"].SetValue(dofRT);

            pointLightEffect = Program.game.Content.Load<Effect>("Shader/DeferredShading/PointLight").Clone();
            pointLightEffect.CurrentTechnique = pointLightEffect.Techniques["Instance"];
            pointLightEffect.Parameters["colorMap"].SetValue(colorRT);
            pointLightEffect.Parameters["normalMap"].SetValue(normalRT);
            pointLightEffect.Parameters["depthMap"].SetValue(depthRT);
            pointLightEffect.Parameters["dofMap"].SetValue(dofRT);

            // Half a texel in texture coordinates, used to line pixel centres up with texel
            // centres. At 1280×720, X = 0.5/1280 = 0.000390625 and Y = 0.5/720 ≈ 0.000694.
            Vector2 halfPixel = new Vector2()
            {
                X = 0.5f / lightRT.Width,
                Y = 0.5f / lightRT.Height
            };
            pointLightEffect.Parameters["halfPixel"].SetValue(halfPixel);

            finalCombineEffect = Program.game.Content.Load<Effect>("Shader/DeferredShading/CombineFinal").Clone();
            finalCombineEffect.Parameters["colorMap"].SetValue(colorRT);
            finalCombineEffect.Parameters["lightMap"].SetValue(lightRT);
            finalCombineEffect.Parameters["specularMap"].SetValue(specularRT);
            // The final combine gets a fixed ambient term: a floor of 0.3 per channel plus 0.1
            // added.
            finalCombineEffect.Parameters["minAmbientColor"].SetValue(new Vector3(0.3f, 0.3f, 0.3f));
            finalCombineEffect.Parameters["addAmbientColor"].SetValue(new Vector3(0.1f, 0.1f, 0.1f));

            // The bloom and depth-of-field component reads dofRT, so it depends on the same
            // G-buffer that the lighting effects sample.
            bloom = new BloomComponent_DS_DepthOfField("Avatar Climbing", dofRT);
            bloom.SetDepthOfField(blur, focal, focaldistance, reduceColor);

            bgSkyboxTexture = Program.game.Content.Load<TextureCube>("Game01/SkySphereTex");
            bgSkySphereEffect = Program.game.Content.Load<Effect>("Shader/SkySphere").Clone();
            bgSkySphereEffect.Parameters["SkyboxTexture"].SetValue(bgSkyboxTexture);
            // The view and projection parameters are cached as EffectParameter handles, so
            // per-frame updates skip the string lookup.
            bgSkySphereEffectParametersViewMatrix = bgSkySphereEffect.Parameters["ViewMatrix"];
            bgSkySphereEffectParametersProjectionMatrix = bgSkySphereEffect.Parameters["ProjectionMatrix"];
            bgSkySphere = Program.game.Content.Load<Model>("Game01/SkySphere");
            // Every mesh part of the sky sphere is switched to the cloned sky effect, so drawing
            // the model uses the cube texture set above.
            foreach (var mesh in bgSkySphere.Meshes)
            {
                foreach (var meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = bgSkySphereEffect;
                }   
            }
            bgSkySphereCamera = new AsCamera();

            plateShadow = new AsModel(Program.game.Content.Load<Model>("Game01/PlateShadow"));

            // ゲームオブジェクトの作成
            int enemyMaxMake;
            // TimeAttack has one player slot. Every other mode has four slots, any of which may
            // later be filled by the computer. enemyMaxMake also sizes the point-light instance
            // buffers and the combined character list below.
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                playerNum = 1;
                enemyMaxMake = TimeAttackEnemyMax;
            }
            else
            {
                playerNum = 4;
                enemyMaxMake = ScoreAttackEnemyMax;
            }
            camera = new Camera(this);

            sphereModel = new AsModel(Program.game.Content.Load<Model>("Shader/DeferredShading/DeferredLighting_PointLightSphere"));
            // Point lights are preallocated up to PointLightMax, so the list never needs to grow
            // during play.
            pointLightList = new List<PointLight>(PointLightMax);
            for (int i = 0; i < PointLightMax; i++)
            {
                pointLightList.Add(new PointLight());
            }
            // Both instance buffers get room for the PointLightMax lights plus one entry per
            // player and enemy. With 4 players and e enemies that is PointLightMax + 4 + e.
            instancePointLightCullClockwise = new ObjectInstance_DS_PointLight(PointLightMax + playerNum + enemyMaxMake);
            instancePointLightCullCounterClockwise = new ObjectInstance_DS_PointLight(PointLightMax + playerNum + enemyMaxMake);

            smokeParticle = new ParticleSystem_DeferredShading("Game01/Particle/FloorSmoke");
            // Every particle system is given the camera's scrollPos as its position offset at load
            // time.
            smokeParticle.PositionOffset = camera.scrollPos;

            landingParticle = new ParticleSystem_DeferredShading("Game01/Particle/LandingSmoke");
            landingParticle.PositionOffset = camera.scrollPos;

            hitParticle = new ParticleSystem_DeferredShading("Game01/Particle/hit");
            hitParticle.PositionOffset = camera.scrollPos;

            starParticle = new ParticleSystem_DeferredShading("Game01/Particle/star");
            starParticle.PositionOffset = camera.scrollPos;

            effect00_00 = new ParticleSystem_DeferredShading("Game01/Particle/Fire_00");
            effect00_00.PositionOffset = camera.scrollPos;

            effect00_01 = new ParticleSystem_DeferredShading("Game01/Particle/Fire_01");
            effect00_01.PositionOffset = camera.scrollPos;

            motionBlurEffect = Program.game.Content.Load<Effect>("Shader/PixelMotionBlur").Clone();

            map = new Map(this);
            character = new Character[playerNum];
            for (int i = 0; i < character.Length; i++)
            {
                // pad stays null for a slot with no local controller, whether it is a remote
                // player or the computer.
                AsPad pad = null;
                if (networkSession != null)
                {
                    // Finds the local gamer whose Tag equals slot i, then the pad whose index
                    // matches that gamer's PlayerIndex. The break leaves only the pad search. Tag
                    // must hold a boxed int or the cast throws.
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        if ((int)gamer.Tag == i)
                        {
                            foreach (var p in Program.game.pad)
                            {
                                if (gamer.SignedInGamer.PlayerIndex == p.index)
                                {
                                    pad = p;
                                    break;
                                }
                            }
                        }
                    }

                    // 不在のプレイヤーが現れた時はコンピューターに操作を切り替える
                    if (!gameDataList.chara[i].Com)
                    {
                        bool find = false;
                        foreach (NetworkGamer gamer in networkSession.AllGamers)
                        {
                            if ((int)gamer.Tag == i && (!gamer.IsDisposed))
                            {
                                find = true;
                            }
                        }
                        if (!find)
                        {
                            gameDataList.chara[i].AvatarDescription = gameDataList.chara[i].AvatarRandomDescription;
                            gameDataList.chara[i].Gamer = null;
                            gameDataList.chara[i].GamerProfile = null;
                            gameDataList.chara[i].GamerIcon = null;
                            gameDataList.chara[i].GamerTag = string.Format("COM{0}", i + 1);
                            gameDataList.chara[i].Com = true;
                        }
                    }

                }
                else if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                {
                    if (!gameDataList.chara[i].Com)
                    {
                        pad = Program.game.pad[i];
                    }
                }
                else if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                {
                    // TimeAttack's single slot uses the pad of the gamer who started the game.
                    pad = Program.game.pad[(int)Program.game.currentGamer.PlayerIndex];
                }
                character[i] = new Character(this, pad, i);

                Vector3 startPos = Vector3.Zero;
                switch (Program.game.runData.runMode)
                {
                    // Edit mode leaves every character at the origin with goalDone already set.
                    case RunData.RunMode.Edit:
                        character[i].goalDone = true;
                        break;
                    // HowToPlay puts every character at (0,0,290) with the right arm dominant.
                    // Only slot 0 still has its goal to reach.
                    case RunData.RunMode.HowToPlay:
                        startPos = new Vector3(0, 0, 290);
                        character[i].model.SetDominantArm(AsAvatarModel.DominantArm.Right);
                        character[i].ChangeDominantArm(character[i].model.dominantArm);
                        if (i > 0)
                        {
                            character[i].goalDone = true;
                        }
                        break;
                    default:
                        // With four players, x = -200 + i*100 + 50 gives -150, -50, 50 and 150.
                        if (playerNum == 1)
                        {
                            startPos = new Vector3(0, 0, 290);
                        }
                        else
                        {
                            startPos = new Vector3(-100 *(playerNum/2) +(i*100) +50 , 0, 290);
                        }
                        // Slots below playerNum/2 are right-handed and the rest left-handed. With
                        // one player, playerNum/2 is 0, so the single player is left-handed.
                        if (i<(playerNum/2))
                        {
                            character[i].model.SetDominantArm(AsAvatarModel.DominantArm.Right);
                        }
                        else
                        {
                            character[i].model.SetDominantArm(AsAvatarModel.DominantArm.Left);
                        }
                        // ChangeDominantArm is called with the arm just set on the model, keeping
                        // the character and its model in agreement.
                        character[i].ChangeDominantArm(character[i].model.dominantArm);
                        break;
                }
                character[i].pos = startPos;

                // Characters and enemies each number this counter from 0, so the same values recur
                // between the two groups.
                character[i].algoCollsionCount = i;
            }
            // characterSort starts as a copy of the player array in slot order.
            characterSort = new List<Character>(playerNum);
            for (int i = 0; i < character.Length; i++)
            {
                characterSort.Add(character[i]);
            }
            enemy = new Enemy[enemyMaxMake];
            for (int i = 0; i < enemy.Length; i++)
            {
                // Each enemy is built with playerNum + i. This equals its index in characterList,
                // which holds the players first and the enemies after them.
                enemy[i] = new Enemy(this,playerNum+i);
                enemy[i].drawRenderTextureCount = i;

                enemy[i].algoCollsionCount = i;
            }
            // characterList holds every player in slot order, then every enemy. With 4 players,
            // enemy[0] is at index 4.
            characterList = new CharacterBase[playerNum + enemyMaxMake];
            int j = 0;
            foreach (Character c in character)
            {
                characterList[j++] = c;
            }
            foreach (Enemy e in enemy)
            {
                characterList[j++] = e;
            }

            // ゲーム開始までの時間
            screenTimeTotal = TimeSpan.Zero;
            gameTimeTotal = TimeSpan.Zero;
            // Exactly one handler is attached, chosen by whether a session exists. UnloadContent
            // detaches it with the same test, so networkSession must not change between the two
            // calls.
            if (networkSession == null)
            {
                SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            }
            else
            {
                networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(NetworkSession_GamerLeft);
            }

            // The edit cursors start at -1, and the controller textures are loaded only in Edit
            // mode.
            if (Program.game.runData.runMode == RunData.RunMode.Edit)
            {
                editFloorEditStartCursor = -1;
                editFloorEditEndCursor = -1;
                windowTexture = Program.game.Content.Load<Texture2D>("Common/mb_window");
                buttonATexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerButtonA");
                buttonBTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerButtonB");
                buttonXTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerButtonX");
                buttonYTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerButtonY");
                buttonLBTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerLeftShoulder");
                buttonRBTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerRightShoulder");
                buttonLTTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerLeftTrigger");
                buttonRTTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerRightTrigger");
                buttonBackTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerBack");
                dPad_udTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerDPad_ud");
                leftThumbstick_udTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerLeftThumbstick_ud");
                rightThumbstickTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerRightThumbstick");
                rightThumbstick_lrTexture = Program.game.Content.Load<Texture2D>("Common/xboxControllerRightThumbstick_lr");
            }

            // Puts the message display 100 pixels in from the right edge of the viewport and 140
            // pixels down.
            Program.game.messageDisplay.position = new Vector2(Program.game.viewport.Width - 100, 140);

            GC.Collect();
            // ネットワークプレイの場合、参加者が集まって数秒たったら開始する
            if (networkSession!=null)
            {
                // From here LoadContent blocks, pumping the session itself until every participant
                // has reported ready.
                if (networkSession.IsHost)
                {
                    if (networkSession.RemoteGamers.Count > 0)
                    {
                        // The host collects slot tags in entry, one from each GameReadyData packet
                        // and one for each remote gamer already disposed, and loops until entry
                        // has as many items as there are remote gamers.
                        Stopwatch watch = Stopwatch.StartNew();
                        List<int> entry = new List<int>(networkSession.RemoteGamers.Count);
                        do
                        {
                            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                            {
                                while (gamer.IsDataAvailable)
                                {
                                    NetworkGamer sender;
                                    gamer.ReceiveData(packetReader, out sender);
                                    // The first byte of each packet is its type. Types other than
                                    // GameReadyData are read and ignored during this wait.
                                    GameMain.PacketType packetType = (PacketType)packetReader.ReadByte();
                                    switch (packetType)
                                    {
                                        case PacketType.GameReadyData:
                                            entry.Add((int)sender.Tag);
                                            break;
                                    }
                                }
                            }
                            foreach (NetworkGamer gamer in networkSession.RemoteGamers)
                            {
                                if (gamer.IsDisposed)
                                {
                                    entry.Add((int)gamer.Tag);
                                }
                            }
                            // After 60 seconds, any live remote gamer that has not reported has
                            // its machine removed from the session and is counted as done, so the
                            // loop can end.
                            if (watch.Elapsed > TimeSpan.FromSeconds(60))
                            {
                                foreach (NetworkGamer gamer in networkSession.RemoteGamers)
                                {
                                    if (!gamer.IsDisposed)
                                    {
                                        int id = (int)gamer.Tag;
                                        bool find = false;
                                        foreach (int i in entry)
                                        {
                                            if (i == id)
                                            {
                                                find = true;
                                                break;
                                            }
                                        }
                                        if (!find)
                                        {
                                            gamer.Machine.RemoveFromSession();
                                            entry.Add(id);
                                        }
                                    }
                                }
                            }
                            if (entry.Count < networkSession.RemoteGamers.Count)
                            {
                                // Between polls the thread sleeps for the millisecond component of
                                // one frame, e.g. 16 for 1/60 s, then calls Update so new packets
                                // and departures are seen.
                                Thread.Sleep(Program.game.TargetElapsedTime.Milliseconds);
                                networkSession.Update();
                            }
                        } while (entry.Count < networkSession.RemoteGamers.Count);
                        // Each local gamer sends GameStartData to every remote gamer still
                        // present. The type byte is written again before each send because each
                        // send consumes what the writer holds.
                        foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                        {
                            foreach (NetworkGamer rmote in networkSession.RemoteGamers)
                            {
                                if (!rmote.IsDisposed)
                                {
                                    packetWriter.Write((byte)PacketType.GameStartData);
                                    gamer.SendData(packetWriter, SendDataOptions.Reliable, rmote);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A client sends GameReadyData once per local gamer to the first remote gamer
                    // that is the host. If no host is found, nothing is sent.
                    foreach (NetworkGamer rmote in networkSession.RemoteGamers)
                    {
                        if (rmote.IsHost)
                        {
                            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                            {
                                packetWriter.Write((byte)PacketType.GameReadyData);
                                gamer.SendData(packetWriter, SendDataOptions.Reliable, rmote);
                            }
                            break;
                        }
                    }
                    Stopwatch watch = Stopwatch.StartNew();
                    bool gostart = false;
                    // The client waits for GameStartData from the host. It also proceeds after 30
                    // seconds or if the session has been disposed. In that last case Update is not
                    // called again.
                    do
                    {
                        foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                        {
                            while (gamer.IsDataAvailable)
                            {
                                NetworkGamer sender;
                                gamer.ReceiveData(packetReader, out sender);
                                // Packets from non-host senders are received but their contents
                                // are not read.
                                if (sender.IsHost)
                                {
                                    PacketType packetType = (PacketType)packetReader.ReadByte();
                                    switch (packetType)
                                    {
                                        case PacketType.GameStartData:
                                            gostart = true;
                                            break;
                                    }
                                }
                            }
                        }
                        if (networkSession.IsDisposed || watch.Elapsed > TimeSpan.FromSeconds(30))
                        {
                            gostart = true;
                        }
                        if (!gostart)
                        {
                            Thread.Sleep(Program.game.TargetElapsedTime.Milliseconds);
                            networkSession.Update();
                        }
                    } while (!gostart);
                }
            }

            // Each signed-in gamer's presence is set from the run mode: local versus or versus
            // computer offline depending on how many gamers are signed in, online versus in a
            // session, and editing level for both Edit and HowToPlay.
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                switch (Program.game.runData.runMode)
                {
                    case RunData.RunMode.Game:
                        if (networkSession == null)
                        {
                            if (SignedInGamer.SignedInGamers.Count > 1)
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.LocalVersus;
                            }
                            else
                            {
                                gamer.Presence.PresenceMode = GamerPresenceMode.VersusComputer;
                            }
                        }
                        else
                        {
                            gamer.Presence.PresenceMode = GamerPresenceMode.OnlineVersus;
                        }
                        break;
                    case RunData.RunMode.Edit:
                    case RunData.RunMode.HowToPlay:
                        gamer.Presence.PresenceMode = GamerPresenceMode.EditingLevel;
                        break;
                }
            }

            // スレッド用のキャラリストの作成
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                // A list is created only if it is null, and otherwise appended to. UnloadContent
                // sets all three to null, so each load starts empty.
                if (threadCharacter4 == null)
                    threadCharacter4 = new List<CharacterBase>(playerNum + enemyMaxMake);
                // TimeAttack: the single player and the first two enemies go to threadCharacter4,
                // and every remaining enemy goes to threadCharacter5.
                for (int i = 0; i < character.Length; i++)
                {
                    threadCharacter4.Add(character[i]);
                }
                for (int i = 0; i < 2; i++)
                {
                    threadCharacter4.Add(enemy[i]);
                }

                if (threadCharacter5 == null)
                    threadCharacter5 = new List<CharacterBase>(enemyMaxMake);
                for (int i = 2; i < enemy.Length; i++)
                {
                    threadCharacter5.Add(enemy[i]);
                }


                if (threadCharacter3 == null)
                    threadCharacter3 = new List<CharacterBase>(enemyMaxMake);
                // Four characters are then moved from threadCharacter5 into threadCharacter3, so
                // the third worker has work too.
                CharacterBase nextChar = threadCharacter5[threadCharacter4.Count - 1];
                threadCharacter5.Remove(nextChar);
                threadCharacter3.Add(nextChar);

                nextChar = threadCharacter5[threadCharacter4.Count - 1];
                threadCharacter5.Remove(nextChar);
                threadCharacter3.Add(nextChar);

                nextChar = threadCharacter5[threadCharacter5.Count - 1];
                threadCharacter5.Remove(nextChar);
                threadCharacter3.Add(nextChar);

                nextChar = threadCharacter5[threadCharacter5.Count - 1];
                threadCharacter5.Remove(nextChar);
                threadCharacter3.Add(nextChar);
            }
            else
            { 
                if (threadCharacter4 == null)
                    threadCharacter4 = new List<CharacterBase>(playerNum + enemyMaxMake);
                // ScoreAttack: the first half of the players and enemies go to threadCharacter4,
                // and the second halves to threadCharacter5. With 4 players and 6 enemies: players
                // 0–1 and enemies 0–2, then players 2–3 and enemies 3–5.
                for (int i = 0; i < character.Length/2; i++)
                {
                    threadCharacter4.Add(character[i]);
                }
                for (int i = 0; i < enemy.Length/2; i++)
                {
                    threadCharacter4.Add(enemy[i]);
                }


                if (threadCharacter5 == null)
                    threadCharacter5 = new List<CharacterBase>(playerNum + enemyMaxMake);
                for (int i = character.Length / 2; i < character.Length; i++)
                {
                    threadCharacter5.Add(character[i]);
                }
                for (int i = enemy.Length / 2; i < enemy.Length; i++)
                {
                    threadCharacter5.Add(enemy[i]);
                }

                if (threadCharacter3 == null)
                    threadCharacter3 = new List<CharacterBase>(playerNum + enemyMaxMake);
                // The last two entries of threadCharacter4 and the last two of threadCharacter5
                // move to threadCharacter3. With the example above, that is enemies 2, 1, 5 and 4.
                // A half holding fewer than two enemies gives up players instead.
                CharacterBase nextChar = threadCharacter4[threadCharacter4.Count-1];
                threadCharacter4.Remove(nextChar);
                threadCharacter3.Add(nextChar);

                nextChar = threadCharacter4[threadCharacter4.Count-1];
                threadCharacter4.Remove(nextChar);
                threadCharacter3.Add(nextChar);

                nextChar = threadCharacter5[threadCharacter5.Count-1];
                threadCharacter5.Remove(nextChar);
                threadCharacter3.Add(nextChar);

                nextChar = threadCharacter5[threadCharacter5.Count-1];
                threadCharacter5.Remove(nextChar);
                threadCharacter3.Add(nextChar);
            }

            // The lists and events are assigned before Start. The start event begins unsignaled,
            // so the worker has nothing to run yet. The end event begins signaled, so the first
            // wait for completion returns at once.
            ThreadStart tsForCharacter4 = CharacterCollisionMapThread4.Run;
            collisionMapThread4 = new Thread(tsForCharacter4);
            collisionMapThreadStart4 = new AutoResetEvent(false);
            collisionMapThreadEnd4 = new AutoResetEvent(true);
            collisionMapThread4.Start();
            ThreadStart tsForCharacter5 = CharacterCollisionMapThread5.Run;
            collisionMapThread5 = new Thread(tsForCharacter5);
            collisionMapThreadStart5 = new AutoResetEvent(false);
            collisionMapThreadEnd5 = new AutoResetEvent(true);
            collisionMapThread5.Start();
            ThreadStart tsForCharacter3 = CharacterCollisionMapThread3.Run;
            collisionMapThread3 = new Thread(tsForCharacter3);
            collisionMapThreadStart3 = new AutoResetEvent(false);
            collisionMapThreadEnd3 = new AutoResetEvent(true);
            collisionMapThread3.Start();

            // Only the Game run mode plays the game BGM. Edit and HowToPlay use the system track.
            if (Program.game.runData.runMode == RunData.RunMode.Game)
            {
                Program.game.BGM_Play("bgm_game");
            }
            else
            {
                Program.game.BGM_Play("bgm_system");
            }

            //ゲームコンポーネントのタイマを初期化する
            ScreenManager.Game.ResetElapsedTime();
        }

        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// 前のアンロード
        /// </summary>
        public override void UnloadContent()
        {
            // This must match the test used in LoadContent, or the handler is left attached or the
            // wrong event is touched.
            if (networkSession == null)
            {
                SignedInGamer.SignedOut -= new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            }
            else
            {
                networkSession.GamerLeft -= new EventHandler<GamerLeftEventArgs>(NetworkSession_GamerLeft);
            }
            // Only the map and the player characters are unloaded here. The enemies get no
            // UnloadContent call.
            map.UnloadContent();
            foreach (Character o in character)
            {
                o.UnloadContent();
            }
            // The render targets are disposed, but the cloned effects still hold references to
            // them as texture parameters until LoadContent binds new ones.
            dofRT.Dispose();
            colorRT.Dispose();
            normalRT.Dispose();
            depthRT.Dispose();
            lightRT.Dispose();
            specularRT.Dispose();

            // Each list is cleared before its start event is signalled: the woken worker finds no
            // list, leaves its loop and is joined.
            threadCharacter4 = null;
            collisionMapThreadStart4.Set();
            // The end event is set as well, so nothing waiting on this worker's completion is left
            // blocked once it exits.
            collisionMapThreadEnd4.Set();
            // Join blocks until the worker has returned, and only then are its thread and event
            // fields released. The same steps repeat for workers 5 and 3.
            collisionMapThread4.Join();
            collisionMapThread4 = null;
            collisionMapThreadStart4 = null;
            collisionMapThreadEnd4 = null;
            threadCharacter5 = null;
            collisionMapThreadStart5.Set();
            collisionMapThreadEnd5.Set();
            collisionMapThread5.Join();
            collisionMapThread5 = null;
            collisionMapThreadStart5 = null;
            collisionMapThreadEnd5 = null;
            threadCharacter3 = null;
            collisionMapThreadStart3.Set();
            collisionMapThreadEnd3.Set();
            collisionMapThread3.Join();
            collisionMapThread3 = null;
            collisionMapThreadStart3 = null;
            collisionMapThreadEnd3 = null;

            // A final full collection reclaims the large objects this screen let go of.
            GC.Collect();   
        }
    }
}
