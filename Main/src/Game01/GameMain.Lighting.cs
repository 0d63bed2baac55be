/*
 * Draws the screen's lighting and particle passes. Directional light is one full-screen sprite
 * pass: the shader gets light direction, color, camera position and the inverted view-projection,
 * and colorRT is drawn through it at lightRT's size. Point lights are drawn as an instanced sphere
 * model: per-instance data is written into an instance vertex buffer, then every mesh part is
 * drawn ObjectCount times. DrawParticle draws six particle and effect systems in a fixed order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;

namespace Main.Game01
{
    public partial class GameMain : GameScreen
    {
        #region 画面に輝きを出すための描画を行う
        /// <summary>
        /// 平行光源を描画
        /// </summary>
        /// <param name="blendState"></param>
        /// <param name="lightDirection"></param>
        /// <param name="color"></param>
        private void DrawDirectionalLight(BlendState blendState, Vector3 lightDirection, Color color)
        {
            // シェーダーに情報を送る
            directionalLightEffect.Parameters["lightDirection"].SetValue(lightDirection);
            directionalLightEffect.Parameters["Color"].SetValue(color.ToVector3());
            directionalLightEffect.Parameters["cameraPosition"].SetValue(camera.position);
            // Recomputed from the camera on every call, so the inverse always matches the current
            // view.
            directionalLightEffect.Parameters["InvertViewProjection"].SetValue(Matrix.Invert(camera.ViewProjectionMatrix()));

            // DepthStencilState.None keeps the full-screen quad from being depth-tested, and
            // passing the effect replaces SpriteBatch's default shader.
            Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, blendState, null, DepthStencilState.None, null, directionalLightEffect);
            // The destination is sized to lightRT, so colorRT is stretched if the two targets
            // differ in size.
            Program.game.spriteBatch.Draw(colorRT, new Rectangle(0, 0, lightRT.Width, lightRT.Height), Color.White);
            Program.game.spriteBatch.End();
        }

        /// <summary>
        /// ポイントライトを描画
        /// </summary>
        /// <param name="blendState"></param>
        private void DrawPointLight(BlendState blendState, ObjectInstance_DS_PointLight instance)
        {
            // With zero instances it returns before SetData or any device state change, so the
            // BlendState is left as it was.
            if (instance.ObjectCount <= 0)
            {
                return;
            }

            // ブレンドステートを適切に設定
            Program.game.GraphicsDevice.BlendState = blendState;

            // 描画する前に行列のデータをインスタンシングバッファーに入れていく
            int vbStartOffset = instance.SetData();

            // Counts mesh parts across all meshes, not per mesh.
            int i = 0;

            foreach (ModelMesh mesh in sphereModel.model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // 最初のパスは最初から設定されているので飛ばす
                    if (i > 0)
                    {
                        Program.game.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    }

                    // モデルのインデックスバッファ
                    Program.game.GraphicsDevice.Indices = part.IndexBuffer;

                    // 頂点バッファーのバインド情報をセット
                    instance.vbBindings[0] = new VertexBufferBinding(part.VertexBuffer, part.VertexOffset);
                    // Instance frequency 1 advances this stream once per instance, starting at the
                    // offset SetData returned.
                    instance.vbBindings[1] = new VertexBufferBinding(instance.instanceVB.VertexBuffer, vbStartOffset, 1);
                    Program.game.GraphicsDevice.SetVertexBuffers(instance.vbBindings);

                    // Every pass redraws all instances of this part.
                    foreach (EffectPass pass in pointLightEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();

                        // インスタンシングを使用して描画
                        Program.game.GraphicsDevice.DrawInstancedPrimitives(
                            PrimitiveType.TriangleList,
                            0,
                            0,
                            part.NumVertices,
                            part.StartIndex,
                            part.PrimitiveCount,
                            instance.ObjectCount);
                    }

                    i++;
                }
            }
        }
        #endregion

        /// <summary>
        /// パーティクルの描画
        /// </summary>
        /// <param name="gameTime"></param>
        private void DrawParticle(GameTime gameTime)
        {
            // Call order is draw order, so later systems are drawn over earlier ones.
            smokeParticle.Draw(gameTime);
            landingParticle.Draw(gameTime);
            hitParticle.Draw(gameTime);
            starParticle.Draw(gameTime);
            effect00_00.Draw(gameTime);
            effect00_01.Draw(gameTime);
        }
    }
}
