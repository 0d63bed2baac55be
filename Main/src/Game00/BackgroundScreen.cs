/*
 * Draws a normal-mapped 3D backdrop model behind the other screens and slowly swings its light
 * around it. LoadContent must run first, because it creates the camera, model and light that
 * Update and Draw use. Update turns the stored light direction a little about the vertical axis on
 * every call. Draw reads that direction and copies it, with the camera matrices, into each effect
 * of each mesh. It then draws every mesh part through the model wrapper.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;

namespace Main.Game00
{
    //---------------------
    // システムの背景
    //---------------------
    class BackgroundScreen : BraveFen.GameScreen
    {
        AsCamera camera;
        AsModel model;
        Vector3 lightDirection;

		//-------------------------
		// コンストラクタ
		//-------------------------
		public BackgroundScreen()
		{
            this.TransitionOnTime = TimeSpan.FromSeconds(0.2);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.2);
		}

        public override void LoadContent()
        {
            camera = new AsCamera();
            camera.position = Vector3.Zero;
            // The camera sits at the origin and looks along +Z.
            camera.target = Vector3.UnitZ;

            model = new AsModel(Program.game.Content.Load<Model>("Game00/SystemBg"));
            // Normalizing (0,-3,-1) gives about (0,-0.949,-0.316), which points mostly downward
            // and tilts toward -Z.
            lightDirection = new Vector3(0f , -3f , -1f);
            lightDirection.Normalize();
        }

        public override void UnloadContent()
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // False is passed instead of the caller's flag, so the base class never sees this
            // backdrop as covered by the screens drawn over it.
            base.Update(gameTime, otherScreenHasFocus, false);
            camera.Update(gameTime);
            // The light turns half a degree per Update call, so one full turn takes 720 updates.
            // The vector stays unit length because it is only ever rotated.
            Matrix rot = Matrix.CreateRotationY(MathHelper.ToRadians(0.5f));
            lightDirection = Vector3.Transform(lightDirection, rot);

        }

        //-------------------------
        // 描画
        //		GameTime	ゲーム時間
        //-------------------------
        public override void Draw(GameTime gameTime)
		{
            Program.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            // All 16 texture slots are cleared and each sampler is reset to linear wrap, so state
            // left by earlier draws cannot reach the backdrop's shading.
            for (int i = 0; i < 16; i++)
            {
                Program.game.GraphicsDevice.Textures[i] = null;
                Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearWrap;
            }

            // エフェクト設定
            Matrix world = model.WorldMatrix();
            Matrix view = camera.ViewMatrix();
            Matrix proj = camera.ProjectionMatrix();
            Matrix viewProj = view * proj;
            Vector3 lightDir = lightDirection;
            // Only the local copy is mirrored, so the stored direction keeps rotating smoothly
            // while the shader always gets Z >= 0. For example, (0.3,-0.9,-0.3) is sent as
            // (0.3,-0.9,0.3).
            if (lightDir.Z < 0)
            {
                lightDir.Z = -lightDir.Z;
            }

            // 背景モデルを描画
            foreach (ModelMesh mesh in model.model.Meshes)
            {
                // The bone transform comes before the model's world matrix, so each mesh keeps its
                // place inside the model.
                Matrix local = model.absoluteBoneTransforms[mesh.ParentBone.Index] * world;
                Matrix worldViewConv = local * view;

                // エフェクト
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques["NormalMapping"];
                    effect.Parameters["World"].SetValue(local);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["ViewProjection"].SetValue(viewProj);
                    effect.Parameters["LightDirection"].SetValue(lightDir);
                }

                // 個別メッシュ描画
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    model.DrawMeshPart(part);
                }
            }

		}
	}
}
