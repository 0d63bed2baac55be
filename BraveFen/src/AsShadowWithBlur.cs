/*
 * Adds a two-pass separable Gaussian blur on top of the base shadow pass. After the base Draw
 * fills shadowRenderTarget, a horizontal pass draws it into BraveFen.renderTarget1, and a vertical
 * pass draws that into BraveFen.renderTarget2. Both passes go through the cloned GaussianBlur
 * effect, whose weights and offsets are written just before each batch. The blurred result is left
 * in renderTarget2, and shadowRenderTarget keeps the unblurred map.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BraveFen
{
    public class AsShadowWithBlur : AsShadow
    {
        Effect gaussianBlurEffect;   // ガウシアンブラーエフェクト
        float[] sampleWeights;      // サンプル重み
        Vector2[] sampleOffsets;    // サンプルサイズ

        /// <summary>
        /// Clone gives this object its own copy of the effect, so the parameters set here do not
        /// change other users of the loaded asset.
        /// </summary>
        public AsShadowWithBlur(int capacity) : base(capacity)
        {
            // ブラーエフェクトを読み込み
            gaussianBlurEffect = BraveFen.game.Content.Load<Effect>("Shader/GaussianBlur").Clone();
        }

        public override void Draw(Matrix view, Matrix projection)
        {
            base.Draw(view, projection);

            // Offsets step along X only, in units of 0.5/width; with a 512-wide target dx is about
            // 0.000977 in texture coordinates.
            SetBlurEffectParameters(0.5f / (float)BraveFen.renderTarget1.Width, 0);

            // 影のレンダーターゲットサイズで水平ブラー実行
            BraveFen.game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget1);

            // In Deferred mode the sprite is drawn when End runs, so each pass's parameters must
            // be set before its End and may change only after it.
            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, gaussianBlurEffect);

            BraveFen.spriteBatch.Draw(shadowRenderTarget,
                new Rectangle(0, 0, BraveFen.renderTarget1.Width, BraveFen.renderTarget1.Height),
                Color.White);

            BraveFen.spriteBatch.End();


            // 垂直ブラー
            SetBlurEffectParameters(0, 0.5f / (float)BraveFen.renderTarget2.Height);

            BraveFen.game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget2);

            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, gaussianBlurEffect);

            BraveFen.spriteBatch.Draw(BraveFen.renderTarget1,
                new Rectangle(0, 0, BraveFen.renderTarget2.Width, BraveFen.renderTarget2.Height),
                Color.White);

            BraveFen.spriteBatch.End();

            // レンダーターゲットを元に戻す
            BraveFen.graphics.GraphicsDevice.SetRenderTarget(null);
        }

        private void SetBlurEffectParameters(float dx, float dy)
        {
            EffectParameter Parm0 = gaussianBlurEffect.Parameters["SampleWeights"];
            EffectParameter Parm1 = gaussianBlurEffect.Parameters["SampleOffsets"];

            int sampleCount = Parm0.Elements.Count;

            // The arrays are sized once from the shader's SampleWeights element count and are
            // reused on every later call.
            if (sampleWeights == null)
            {
                sampleWeights = new float[sampleCount];
                sampleOffsets = new Vector2[sampleCount];
            }

            // 中心から使ったピクセルを追加
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];

            // Fills the slots in mirrored pairs, 1 and 2, then 3 and 4, and so on; with 15
            // elements i runs 0 to 6 and reaches slot 14. Offsets are 1.5, 3.5, 5.5 steps times
            // (dx, dy), one positive and one negative.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // 中心から左右にピクセルを追加
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                // Each side weight is counted twice, matching its two slots, so after the division
                // the weights sum to 1.
                totalWeights += weight * 2;

                // バイリニアフィルタアップサンプリングを利用して重みを更に上げることが出来る
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // 重みを正規化する
            for (int i = 0; i < Parm0.Elements.Count; i++)
                sampleWeights[i] /= totalWeights;

            // シェーダーに値を渡す
            Parm0.SetValue(sampleWeights);
            Parm1.SetValue(sampleOffsets);
        }

        /// <summary>
        /// ガウス関数 (1次元かつ平均は0と仮定)
        /// </summary>
        private float ComputeGaussian(float n)
        {
            float ro = 1f;

            // With ro equal to 1 this is the standard normal density, about 0.399 at n = 0 and
            // 0.242 at n = 1. The weights are normalised afterwards, so only their ratios matter.
            return (float)(1.0 / Math.Sqrt(2 * Math.PI * ro) * Math.Exp(-(n * n) / (2 * ro * ro)));
        }
    }
}
