/*
 * Renders one frame of the game screen. During play (any state below Result) it builds a lit scene
 * in several passes. Characters first render to their own textures, and lightRT is copied into the
 * G-buffer targets. The sky sphere, map, characters and particles are drawn next, and stadium
 * geometry goes into depthRT. DrawLights then fills the light buffer with the directional light,
 * per-character shadow lights and timed point lights. finalCombineEffect composites colorRT
 * between bloom.Begin and bloom.End. In the result state only score attack draws a scene. Both
 * paths end by resetting device state and the render target, then drawing the editor overlay and
 * the base screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;

namespace Main.Game01
{
    public partial class GameMain : GameScreen
    {
        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="gameTime">タイム情報</param>
        public override void Draw(GameTime gameTime)
        {
            // Relies on STATE being ordered so that every in-play state compares below Result;
            // Result and any later state take the else branch.
            if (state < STATE.Result)
            {
                //マッププレイ時間表示(オンスクリーン描画)
                if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
                {
                    // gameTimeTotal is the shared clock. Editing course data resets it, and
                    // ReadGlobalPacket overwrites it with the host's value.
                    map.DrawRenderTime(gameTimeTotal);
                }
                else if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                {
                    map.DrawRenderCheckPoint();
                }

                //深度ステンシルあり
                Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                // Per-character render textures need depth testing and writing, so the defaults
                // are set before DrawRenderTexture runs.
                Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

                //キャラクター描画レンダリング
                foreach (CharacterBase mychar in characterList)
                {
                    mychar.DrawRenderTexture(gameTime);
                }

                //ライトの描画
                Program.game.GraphicsDevice.SetRenderTargets(renderGBufferBindings);
                // The quad spans colorRT's size and is drawn with Opaque blending through
                // clearBufferEffect, so every covered pixel of the bound G-buffer targets is
                // overwritten rather than mixed.
                Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, clearBufferEffect);
                Program.game.spriteBatch.Draw(lightRT, new Rectangle(0, 0, colorRT.Width, colorRT.Height), Color.White);
                Program.game.spriteBatch.End();

                //深度ステンシルなし
                Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                // With depth testing and writing off, the sky sphere leaves no depth behind, so
                // the map drawn afterwards is never hidden by it. CullNone keeps both faces of the
                // sphere.
                Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.None;

                //天球描画
                bgSkySphereCamera.Copy(camera);
                // The sky camera copies the main camera and then fixes its field of view at 45
                // degrees. The sky's framing therefore does not follow FOV changes, and the main
                // camera is left unchanged.
                bgSkySphereCamera.fieldOfView = MathHelper.ToRadians(45);
                bgSkySphereEffectParametersViewMatrix.SetValue(bgSkySphereCamera.ViewMatrix());
                // These are cached effect parameter handles, so setting them here affects every
                // mesh drawn in the loop below.
                bgSkySphereEffectParametersProjectionMatrix.SetValue(bgSkySphereCamera.ProjectionMatrix());
                foreach (ModelMesh mesh in bgSkySphere.Meshes)
                {
                    mesh.Draw();
                }

                //マップ描画
                map.Draw(gameTime, Map.DrawType.OpaqueEffect);

                //キャラクター描画
                DrawChar(gameTime);

                //パーティクル描画
                DrawParticle(gameTime);

                //スタジアムライト描画用
                Program.game.GraphicsDevice.SetRenderTarget(depthRT);
                // depthRT is cleared to fully transparent each frame, so only this frame's stadium
                // output has non-zero alpha.
                Program.game.GraphicsDevice.Clear(Color.Transparent);
                map.Draw(gameTime, Map.DrawType.Stadium);

                //照明
                DrawLights(gameTime);

                //ブルーム
                bloom.Begin();

                //仕上げ
                Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, finalCombineEffect);
                // The quad is sized to bloom.sceneRenderTarget, so colorRT is stretched through
                // finalCombineEffect over that whole target.
                Program.game.spriteBatch.Draw(colorRT, new Rectangle(0, 0, bloom.sceneRenderTarget.Width, bloom.sceneRenderTarget.Height), Color.White);
                Program.game.spriteBatch.End();

                //ブルーム
                bloom.End();
            }
            else
            {
                // In the result state only score attack draws a 3D scene. Other modes skip
                // straight to the state reset and base.Draw.
                if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
                {
                    //GBufferクリア
                    Program.game.GraphicsDevice.SetRenderTargets(renderGBufferBindings);
                    // The G-buffer targets are cleared here because this branch does not run the
                    // lightRT copy used during play.
                    Program.game.GraphicsDevice.Clear(Color.Transparent);

                    //ブルーム
                    bloom.Begin();
                    // This second clear applies to whatever target is bound after bloom.Begin, not
                    // to the G-buffer.
                    Program.game.GraphicsDevice.Clear(Color.Transparent);

                    //深度ステンシルなし
                    Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                    Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.None;

                    //天球描画
                    bgSkySphereCamera.Copy(camera);
                    bgSkySphereCamera.fieldOfView = MathHelper.ToRadians(45);
                    bgSkySphereEffectParametersViewMatrix.SetValue(bgSkySphereCamera.ViewMatrix());
                    bgSkySphereEffectParametersProjectionMatrix.SetValue(bgSkySphereCamera.ProjectionMatrix());
                    foreach (ModelMesh mesh in bgSkySphere.Meshes)
                    {
                        mesh.Draw();
                    }

                    //マップ描画
                    map.Draw(gameTime, Map.DrawType.OpaqueEffect);

                    //キャラクター描画
                    DrawCharResult(gameTime);

                    //得点描画
                    foreach (Character myc in characterSort)
                    {
                        myc.DrawPoint(gameTime);
                    }

                    //ブルーム
                    bloom.End();
                }
            }

            //深度ステンシルあり
            Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;
            // Both branches leave blend and depth in a known default state for the overlay and
            // base drawing that follow.
            Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            //Sampler設定
            for (int i = 0; i < 16; i++)
            {
                // All 16 sampler slots are reset, and their textures unbound. A render target
                // still bound as a texture cannot be set as a render target in XNA, so this must
                // happen before SetRenderTarget below.
                Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearWrap;
                Program.game.GraphicsDevice.Textures[i] = null;
            }

            //描画先を戻す
            Program.game.graphics.GraphicsDevice.SetRenderTarget(ScreenManager.bloom != null ? ScreenManager.bloom.sceneRenderTarget : null);

            //エディタオーバーレイ描画
            if (Program.game.runData.runMode == RunData.RunMode.Edit)
            {
                // The render target was just set back to ScreenManager.bloom's scene target, or to
                // the back buffer when there is none, so the overlay lands on top of the finished
                // scene.
                DrawEditOverlay(gameTime);
            }

            //ゲームスクリーン描画
            base.Draw(gameTime);
        }

        /// <summary>
        /// キャラクター描画
        /// </summary>
        /// <param name="gameTime">タイム情報</param>
        private void DrawChar(GameTime gameTime)
        {
            Program.game.GraphicsDevice.BlendState = BlendState.Opaque;
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            foreach (CharacterBase mychar in characterList)
            {
                // Characters that have reached the goal or are waiting for rebirth are never
                // drawn. flashingEnable splits the rest, so each visible character gets one opaque
                // pass and one ShadowEffect pass.
                if (!mychar.goalDone && !mychar.rebirthWaitEnable && !mychar.flashingEnable)
                {
                    mychar.DrawSprite(gameTime, CharacterBase.DrawType.OpaqueEffect);
                }
            }
            // DepthRead tests against the opaque passes' depth without writing, so overlapping
            // shadow layers do not hide one another.
            Program.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            foreach (CharacterBase mychar in characterList)
            {
                if (!mychar.goalDone && !mychar.rebirthWaitEnable && !mychar.flashingEnable)
                {
                    mychar.DrawSprite(gameTime, CharacterBase.DrawType.ShadowEffect);
                }
            }

            Program.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            foreach (CharacterBase mychar in characterList)
            {
                if (!mychar.goalDone && !mychar.rebirthWaitEnable && mychar.flashingEnable)
                {
                    mychar.DrawSprite(gameTime, CharacterBase.DrawType.OpaqueEffect);
                }
            }
            // Flashing characters get their ShadowEffect pass with additive blending, so it
            // brightens what is behind rather than covering it.
            Program.game.GraphicsDevice.BlendState = BlendState.Additive;
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            foreach (CharacterBase mychar in characterList)
            {
                if (!mychar.goalDone && !mychar.rebirthWaitEnable && mychar.flashingEnable)
                {
                    mychar.DrawSprite(gameTime, CharacterBase.DrawType.ShadowEffect);
                }
            }
        }

        /// <summary>
        /// キャラクター結果発表中描画
        /// </summary>
        /// <param name="gameTime">タイム情報</param>
        private void DrawCharResult(GameTime gameTime)
        {
            //プレート影描画
            Program.game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            // Plate shadows are drawn first, reading depth only, so the characters drawn next with
            // depth writes stay in front of them.
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            foreach (CharacterBase mychar in characterList)
            {
                // A single plateShadow instance is reused; its position is moved before each draw.
                plateShadow.pos = mychar.pos;
                plateShadow.Draw(camera.ViewMatrix(), camera.ProjectionMatrix());
            }

            //キャラクター描画
            Program.game.GraphicsDevice.BlendState = BlendState.Opaque;
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            foreach (CharacterBase mychar in characterList)
            {
                // During Result, UpdateLight sets directionalLightVector to a fixed direction, so
                // every result model is lit the same way.
                mychar.model.Renderer.LightDirection = directionalLightVector;
                mychar.Draw(gameTime);
            }
        }

        /// <summary>
        /// ライトの描画
        /// </summary>
        /// <param name="gameTime">タイム情報</param>
        private void DrawLights(GameTime gameTime)
        {
            // レンダーターゲットの準備
            Program.game.GraphicsDevice.SetRenderTargets(renderLightBufferBindings);
            // The light buffer starts as white with zero alpha before any light is accumulated.
            Program.game.GraphicsDevice.Clear(new Color(1f, 1f, 1f, 0f));

            // ディレクショナルライトの描画
            DrawDirectionalLight(BlendState.Opaque, directionalLightVector, directionalLightColor);

            // ポイントライトのパラメータセット
            pointLightEffect.Parameters["View"].SetValue(camera.ViewMatrix());
            pointLightEffect.Parameters["Projection"].SetValue(camera.ProjectionMatrix());
            pointLightEffect.Parameters["cameraPosition"].SetValue(camera.position);
            pointLightEffect.Parameters["InvertViewProjection"].SetValue(Matrix.Invert(camera.ViewProjectionMatrix()));
            pointLightEffect.Parameters["lightSpecularPower"].SetValue(1f);
            // Light volumes are drawn without depth testing, so no scene geometry hides them.
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            // Both instance buffers are rebuilt from empty every frame. Lights whose centre is
            // within reach of the camera go to the clockwise-cull buffer, and the rest to the
            // counter-clockwise one.
            instancePointLightCullClockwise.ObjectCount = 0;
            instancePointLightCullCounterClockwise.ObjectCount = 0;
            
            // キャラクター/エネミーの影情報登録
            foreach (Character mychar in character)
            {
                // Iterates the character array, not characterList, and skips characters waiting
                // for rebirth or past the goal, matching DrawChar.
                if (!mychar.rebirthWaitEnable && !mychar.goalDone)
                {
                    ObjectInstance_DS_PointLight objectInstanceDS;

                    // The light is placed at shadowPos minus scrollPos, so the distance is
                    // measured in that same shifted space. The threshold 12 equals the full shadow
                    // radius.
                    float distance = Vector3.Distance(camera.position, mychar.pos - camera.scrollPos);
                    if (distance < 12f)
                    {
                        objectInstanceDS = instancePointLightCullClockwise;
                    }
                    else
                    {
                        objectInstanceDS = instancePointLightCullCounterClockwise;
                    }

                    //影までの距離で影の強さを減衰
                    float splace = (mychar.shadowPos - mychar.Pos()).Length();
                    // Shadows fade once the gap between character and shadow exceeds 58. A gap of
                    // 87 gives vol = 1 - 29/58 = 0.5 (radius 6, intensity 5); a gap of 116 or more
                    // gives vol 0.
                    float vol = 1;
                    if (splace > 58)
                    {
                        vol = 1 - MathHelper.Clamp((splace - 58) / 58, 0, 1);
                    }

                    objectInstanceDS.objectInstances[objectInstanceDS.ObjectCount].Position = mychar.shadowPos - camera.scrollPos;
                    // The light centre is raised 5 units above the shadow point.
                    objectInstanceDS.objectInstances[objectInstanceDS.ObjectCount].Position.Y += 5.0f;

                    // A black light darkens the light buffer, which is how the character shadow
                    // appears. Enemies use red below.
                    objectInstanceDS.objectInstances[objectInstanceDS.ObjectCount].Color = Color.Black.ToVector3();
                    objectInstanceDS.objectInstances[objectInstanceDS.ObjectCount].Radius = 12f * vol;
                    objectInstanceDS.objectInstances[objectInstanceDS.ObjectCount].Intensity = 10f * vol;
                    objectInstanceDS.ObjectCount++;
                }
            }
            foreach (Enemy myenemy in enemy)
            {
                // Only enabled enemies cast a shadow. UpdateEditRun disables every enemy after a
                // course change.
                if (myenemy.enable)
                {
                    ObjectInstance_DS_PointLight pl;

                    float distance = Vector3.Distance(camera.position, myenemy.pos - camera.scrollPos);

                    if (distance < 12f)
                    {
                        pl = instancePointLightCullClockwise;
                    }
                    else
                    {
                        pl = instancePointLightCullCounterClockwise;
                    }

                    //影までの距離で影の強さを減衰
                    float splace = (myenemy.shadowPos - myenemy.Pos()).Length();
                    float vol = 1;
                    if (splace > 58)
                    {
                        vol = 1 - MathHelper.Clamp((splace - 58) / 58, 0, 1);
                    }

                    pl.objectInstances[pl.ObjectCount].Position = myenemy.shadowPos - camera.scrollPos;
                    pl.objectInstances[pl.ObjectCount].Position.Y += 5.0f;
                    pl.objectInstances[pl.ObjectCount].Color = Color.Red.ToVector3();
                    pl.objectInstances[pl.ObjectCount].Radius = 12f * vol;
                    pl.objectInstances[pl.ObjectCount].Intensity = 10f * vol;
                    pl.ObjectCount++;
                }
            }

            //ポイントライトの描画
            for (int i = 0; i < pointLightList.Count; i++)
            {
                if (pointLightList[i].enable)
                {
                    // The ratio falls linearly from 1 at timer 0 to 0 at totalTimeSec. For
                    // example, totalTimeSec 2 and timer 0.5 give 0.75, and the radius shrinks with
                    // it.
                    float radiusRatio = 1.0f - (float)(pointLightList[i].timer.TotalSeconds / pointLightList[i].totalTimeSec);
                    radiusRatio = MathHelper.Clamp(radiusRatio, 0, 1);
                    float radius = pointLightList[i].Radius * radiusRatio;

                    Vector3 point = pointLightList[i].Position;
                    Vector3 view = camera.position - camera.target;
                    view.Normalize();
                    // The normalised view vector points from the target toward the camera, so the
                    // light is pulled toward the viewer by moveLength, and that offset also
                    // shrinks to zero over the light's life.
                    point += view * (pointLightList[i].moveLength * radiusRatio);
                    
                    //バッファ割り当て
                    ObjectInstance_DS_PointLight pl;
                    float distance = Vector3.Distance(camera.position, point);
                    
                    // Buffer choice uses the shrunken radius, so a light can switch buffers as it
                    // fades.
                    if (distance < radius)
                    {
                        pl = instancePointLightCullClockwise;
                    }
                    else
                    {
                        pl = instancePointLightCullCounterClockwise;
                    }

                    // No scrollPos subtraction here; UpdateLight instead shifts these positions by
                    // the camera movement each frame.
                    pl.objectInstances[pl.ObjectCount].Position = point;
                    pl.objectInstances[pl.ObjectCount].Color = pointLightList[i].Color;
                    pl.objectInstances[pl.ObjectCount].Radius = radius;
                    pl.objectInstances[pl.ObjectCount].Intensity = pointLightList[i].Intensity;
                    pl.ObjectCount++;

                }

            }

            // Each buffer is drawn with its own cull mode, clockwise first, both with alpha
            // blending.
            Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            DrawPointLight(BlendState.AlphaBlend, instancePointLightCullClockwise);

            Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            DrawPointLight(BlendState.AlphaBlend, instancePointLightCullCounterClockwise);

            Program.game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            // Restores the cull and depth defaults for the bloom and composite passes that follow.
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

    }
}
