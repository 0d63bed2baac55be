/*
 * Post-process motion blur that draws the scene into an offscreen target and blends it using
 * per-pixel velocities. The velocities are kept in two small targets that swap roles every frame.
 * A frame runs Begin, then scene drawing after ChangePass(0) and velocity drawing after
 * ChangePass(1), then End. End composites into the given target and advances
 * pixelVelocityTextureCount, whose parity picks which velocity target receives this frame's
 * vectors and which holds the previous frame's.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BraveFen
{
    public class MotionBlur : IDisposable
    {
        public enum Setting
        {
            /// <summary>
            /// Side length of both square velocity targets; they are 256 by 256 whatever the back
            /// buffer size.
            /// </summary>
            renderWidthHeight=256,
            renderBlur=1
        }

        protected Effect motionBlurEffect;                   // モーションブラー用エフェクト
        protected VertexPositionTexture[] vertex;           // モーションブラー用頂点
        protected RenderTarget2D sceneRenderTarget;         // シーンを描画するレンダーターゲット
        protected RenderTarget2D pixelVelocityTexture1;     // モーションベクトル保存用レンダーターゲット1
        protected RenderTarget2D pixelVelocityTexture2;     // モーションベクトル保存用レンダーターゲット2
        /// <summary>
        /// Frame counter whose parity selects the targets: even writes pixelVelocityTexture1 and
        /// reads pixelVelocityTexture2, and odd does the reverse. As a uint it wraps from its
        /// maximum, an odd value, to 0, so the alternation holds and the first-frame clear in Begin
        /// runs again.
        /// </summary>
        protected uint pixelVelocityTextureCount;           // モーションカウンター
        protected float MotionBlurCount = 1;

        // コンストラクタ
        public MotionBlur()
        {
            // モーションブラーエフェクトを読み込み
            motionBlurEffect = BraveFen.game.Content.Load<Effect>("Shader/PixelMotionBlur").Clone();

            // モーションブラーエフェクトのパラメータを初期化する
            int width = BraveFen.presentationParameters.BackBufferWidth;
            int height = BraveFen.presentationParameters.BackBufferHeight;
            SurfaceFormat format = BraveFen.presentationParameters.BackBufferFormat;
            DepthFormat depthFormat = BraveFen.presentationParameters.DepthStencilFormat;

            // シーンを描画するレンダーターゲット
            sceneRenderTarget = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, BraveFen.presentationParameters.DepthStencilFormat,
                BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);

            // レンダリング用レンダーターゲットの幅・高さを設定
            width = (int)MotionBlur.Setting.renderWidthHeight;
            height = (int)MotionBlur.Setting.renderWidthHeight;

            // ピクセルモーションベクトル保存用レンダーターゲット（シーンのサイズと同じにする必要性はない）
            pixelVelocityTexture1 = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, depthFormat,
                BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);
            pixelVelocityTexture2 = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, depthFormat,
                BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.PreserveContents);

            // 頂点初期化
            vertex = new VertexPositionTexture[4]{
                new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width/2, -BraveFen.viewport.Height/2, 0), new Vector2(0.0f, 1.0f)),
                new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width/2,  BraveFen.viewport.Height/2, 0), new Vector2(0.0f, 0.0f)),
                new VertexPositionTexture(new Vector3( BraveFen.viewport.Width/2, -BraveFen.viewport.Height/2, 0), new Vector2(1.0f, 1.0f)),
                new VertexPositionTexture(new Vector3( BraveFen.viewport.Width/2,  BraveFen.viewport.Height/2, 0), new Vector2(1.0f, 0.0f))
            };

            // Pushes the starting count of 1 into the effect, so the parameter is already set
            // before the first End.
            SetMotionBlur(MotionBlurCount);
        }

        public void Dispose()
        {
            sceneRenderTarget.Dispose();

            pixelVelocityTexture1.Dispose();
            pixelVelocityTexture2.Dispose();
        }

        public void SetMotionBlur(float blurconst)
        {
            MotionBlurCount = blurconst;
            motionBlurEffect.Parameters["MotionBlurCount"].SetValue(MotionBlurCount);
        }

        #region シーンレンダリングの前処理
        /// <summary>
        /// Returns with the back buffer bound, so drawing into the scene or velocity target needs a
        /// ChangePass call afterwards.
        /// </summary>
        public void Begin()
        {
            // レンダーターゲットをシーンを保存するレンダーターゲットに設定し、それをクリアする
            BraveFen.game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            BraveFen.game.GraphicsDevice.Clear(BraveFen.bgColor);

            // On the first frame both targets are cleared, so the one read as the previous frame
            // holds zero velocity rather than undefined contents.
            if (pixelVelocityTextureCount == 0)
            {
                // レンダーターゲットをピクセルベクトル保存用レンダーターゲットに設定し、それをクリアする
                // ピクセルベクトル保存用は起動直後にクリアする必要がある（一部処理で書かれていないところがあるかもしれない）
                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            }
            // モーションベクトル保存用レンダーターゲットをここでクリアする
            if (pixelVelocityTextureCount % 2 == 0)
            {
                // Only the target that will receive this frame's velocities is cleared; the other
                // keeps last frame's vectors for End to read. Example: at count 4,
                // pixelVelocityTexture1 is cleared and pixelVelocityTexture2 still holds the data
                // written at count 3.
                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            }
            else
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                BraveFen.game.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
            }
            
            // ここではSceneの描画を行っていないのと、
            // ピクセルバッファはEndメソッドの中でも描画している

            // レンダーターゲットを戻す
            BraveFen.game.GraphicsDevice.SetRenderTarget(null);
        }
        #endregion

        #region シーンレンダリングの後処理
        // ここで最後にフレームバッファにピクセルシェーダーを利用して描画する
        public void End(RenderTarget2D render)
        {
            // The composite goes to render, or to the back buffer when render is null, and
            // DrawFullscreenQuad takes its projection size from that choice.
            DrawFullscreenQuad(
                sceneRenderTarget,
                render,
                motionBlurEffect);
                
            // レンダーターゲットを解除
            BraveFen.game.GraphicsDevice.SetRenderTarget(null);

            // モーションブラーで利用するフレームのカウントを増やす
            pixelVelocityTextureCount++;
        }
        #endregion

        /// <summary>
        /// Pass 0 binds the scene target, and pass 1 binds the velocity target chosen by the same
        /// parity test as Begin and End; any other value throws. It must be called between Begin
        /// and End, before the counter advances.
        /// </summary>
        public void ChangePass(int pass)
        {
            if (pass == 0)
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            }
            else if (pass == 1)
            {
                if(pixelVelocityTextureCount%2==0){
                    BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                }else{
                    BraveFen.game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                }
            }
            else
            {
                throw new ArgumentNullException();
            }
        }


        //==================================

        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            // Draw閉じ込めが出来る用にブレンドを設定
            BraveFen.game.GraphicsDevice.BlendState = BlendState.Opaque;
            BraveFen.game.GraphicsDevice.DepthStencilState = DepthStencilState.None;

            // All 16 texture slots are emptied and given linear clamped sampling, so no render
            // target from earlier drawing stays bound as a shader input while the targets below
            // are set.
            for (int i = 0; i < 16; i++)
            {
                BraveFen.graphics.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                BraveFen.graphics.GraphicsDevice.Textures[i] = null;
            }

            BraveFen.game.GraphicsDevice.SetRenderTarget(renderTarget);

            motionBlurEffect.CurrentTechnique = motionBlurEffect.Techniques["PostProcessMotionBlur_DepthOfFiled"];

            // カレントフレームのモーションベクトルはreadすることは出来ないので
            // 2フレーム前のモーションベクトルをreadしpixelVelocityTexture1に描画する
            if (pixelVelocityTextureCount % 2 == 0)
            {
                motionBlurEffect.Parameters["RenderTargetTexture"].SetValue(sceneRenderTarget);
                motionBlurEffect.Parameters["CurFrameVelocityTexture"].SetValue(pixelVelocityTexture1);
                motionBlurEffect.Parameters["LastFrameVelocityTexture"].SetValue(pixelVelocityTexture2);
            }
            else
            {
                motionBlurEffect.Parameters["RenderTargetTexture"].SetValue(sceneRenderTarget);
                motionBlurEffect.Parameters["CurFrameVelocityTexture"].SetValue(pixelVelocityTexture2);
                motionBlurEffect.Parameters["LastFrameVelocityTexture"].SetValue(pixelVelocityTexture1);
            }

            // The orthographic projection matches the output size, so when that equals the
            // viewport the quad's half-size corners land on the clip edges; for 1280 by 720, (640,
            // 360) maps to (1, 1).
            int width, height;
            if (renderTarget == null)
            {
                width = BraveFen.presentationParameters.BackBufferWidth;
                height = BraveFen.presentationParameters.BackBufferHeight;
            }
            else
            {
                width = renderTarget.Width;
                height = renderTarget.Height;
            }
            effect.Parameters["World"].SetValue(Matrix.Identity);
            effect.Parameters["WorldViewProjection"].SetValue(Matrix.CreateOrthographic(width, height, 0, 1));

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Four vertices drawn as a triangle strip form two triangles covering the
                // rectangle, and each pass of the technique draws it once.
                BraveFen.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertex, 0, 2);
            }
        }
    }
}
