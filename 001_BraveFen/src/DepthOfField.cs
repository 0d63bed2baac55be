using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen {
    /// <summary>
    /// Begin sends scene rendering into sceneRenderTarget, and End draws that texture to the back
    /// buffer through the depth-of-field shader.
    /// </summary>
    public class DepthOfField {
        protected VertexPositionTexture[] vertex;
        RenderTarget2D sceneRenderTarget;
        Effect dofEffect;
        public Vector2[] TwelveKernel;
        /// <summary>
        /// Six unit-length offsets at 60-degree steps, then six more at length 1.732 (the square
        /// root of 3) set between them. For example, (1.5,0.866) has length sqrt(2.25+0.75).
        /// </summary>
        Vector2[] TwelveKernelBase = new Vector2[12] {
            new Vector2(  1.0f, 0),
            new Vector2(  0.5f,  0.866f),
            new Vector2( -0.5f,  0.866f),
            new Vector2( -1.0f, 0),
            new Vector2( -0.5f, -0.866f),
            new Vector2( 0.5f, -0.866f),
            new Vector2( 1.5f,  0.866f),
            new Vector2( 0, +1.732f),
            new Vector2( -1.5f,  0.866f),
            new Vector2( -1.5f, -0.866f),
            new Vector2( 0, -1.732f),
            new Vector2( 1.5f, -0.866f)
    };

        public float blurConst = 4.0f;
        public float focalDistance = 300.0f;
        public float HyperFocalDistance = 0.01f;
        public Vector4 FocalPlane;

        public DepthOfField() {

            DepthOfField noname = this;

            // VertexBufferに貼る正方形用の頂点を登録
            noname.vertex = new VertexPositionTexture[] {
                new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width / 2, -BraveFen.viewport.Height / 2, 0),   new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width / 2, BraveFen.viewport.Height / 2, 0),    new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3( BraveFen.viewport.Width / 2, -BraveFen.viewport.Height / 2, 0),   new Vector2(1, 1)),
                new VertexPositionTexture(new Vector3( BraveFen.viewport.Width / 2,  BraveFen.viewport.Height / 2, 0),   new Vector2(1, 0))
            };

            // RenderTargetのパラメータを取得
            int width = BraveFen.presentationParameters.BackBufferWidth;
            int height = BraveFen.presentationParameters.BackBufferHeight;
            SurfaceFormat format = BraveFen.presentationParameters.BackBufferFormat;

            // RenderTargetを作成
            sceneRenderTarget = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, format, BraveFen.presentationParameters.DepthStencilFormat,
                BraveFen.presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Get effect and set parameters
            dofEffect = BraveFen.game.Content.Load<Effect>("Shader/DepthOfField").Clone();
            dofEffect.Parameters["RenderTargetTexture"].SetValue(sceneRenderTarget);

            // 実装方式PS20 or PS13
            // 実装方式sample数6 or 12
            dofEffect.CurrentTechnique = dofEffect.Techniques["UsePS20ThirteenLookups"];

            // Allocated once and refilled in place. It must exist before
            // UpdateTechniqueSpecificVariables runs.
            TwelveKernel = new Vector2[TwelveKernelBase.Length];

            FocalPlane = Vector4.One;

            // 初期化する
            UpdateTechniqueSpecificVariables();
        }

        ~DepthOfField() {
            sceneRenderTarget.Dispose();
        }

        public void Set(float blur, float focal, float focaldistance) {
            // 変数セット
            blurConst = blur;
            focalDistance = focal;
            HyperFocalDistance = focaldistance;

            // 計算
            UpdateTechniqueSpecificVariables();
        }

        public void Begin() {
            // レンダリングターゲットを変更
            BraveFen.game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            // Cleared every frame because a discarding target starts with undefined contents.
            BraveFen.game.GraphicsDevice.Clear(BraveFen.bgColor);
        }

        public void End() {
            //depth of fieldで描画
            DrawFullscreenQuad(sceneRenderTarget, null, dofEffect);

            BraveFen.game.GraphicsDevice.SetRenderTarget(null);

        }



        private void UpdateTechniqueSpecificVariables() {
            // Converts blurConst from pixels to texture coordinates. A blurConst of 4 on a
            // 1280-wide target gives 0.003125 per kernel unit.
            float sampleOffsetX = blurConst / sceneRenderTarget.Width;
            float sampleOffsetY = blurConst / sceneRenderTarget.Height;


            for (int i = 0; i < TwelveKernelBase.Length; i++) {
                TwelveKernel[i] = TwelveKernelBase[i];
                TwelveKernel[i].X *= sampleOffsetX;
                TwelveKernel[i].Y *= sampleOffsetY;
            }
            FocalPlane = new Vector4(0, 0, 1, -focalDistance);

            dofEffect.Parameters["TwelveKernel"].SetValue(TwelveKernel);
        }


        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect) {
            // VertexPositionTextureのかけた正方形用のものをレンダーターゲットにアタッチ
            BraveFen.game.GraphicsDevice.SetRenderTarget(renderTarget);

            int width;
            int height;
            // 直前までに使っていたレンダーターゲットを描きにセットする
            if (renderTarget == null) {
                width = BraveFen.presentationParameters.BackBufferWidth;
                height = BraveFen.presentationParameters.BackBufferHeight;
            } else {
                width = renderTarget.Width;
                height = renderTarget.Height;
            }
            // VertexBufferに貼る正方形用の頂点を登録
            vertex[0] = new VertexPositionTexture(new Vector3(-width / 2, -height / 2, 0), new Vector2(0, 1));
            vertex[1] = new VertexPositionTexture(new Vector3(-width / 2, height / 2, 0), new Vector2(0, 0));
            vertex[2] = new VertexPositionTexture(new Vector3(width / 2, -height / 2, 0), new Vector2(1, 1));
            vertex[3] = new VertexPositionTexture(new Vector3(width / 2, height / 2, 0), new Vector2(1, 0));


            // Depth testing is turned off so depth left from the scene cannot reject the quad,
            // then restored to Default afterwards.
            BraveFen.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            effect.Parameters["RenderTargetTexture"].SetValue(texture);
            effect.Parameters["WorldViewProjection"].SetValue(Matrix.CreateOrthographic(width, height, 0, 1));

            // Shaderでレンダリング
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Apply();
                BraveFen.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertex, 0, 2);
            }
        
            BraveFen.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        }
    }
}
