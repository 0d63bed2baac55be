using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    /// <summary>
    /// Between Begin and End the scene is drawn into sceneRenderTarget. End extracts the bright
    /// parts, blurs them and combines them with the scene into the target that was bound around
    /// this bloom: the scene target of an enclosing bloom that is between its own Begin and End,
    /// or else the back buffer.
    /// </summary>
    public class BloomComponent
    {
        // Blooms between Begin and End, innermost last.
        static List<BloomComponent> openBlooms = new List<BloomComponent>();

        BloomSettings settings;
        Effect bloomExtractEffect;
        GaussianBlur gaussianBlur;
        protected Effect bloomCombineEffect;

        /// <summary>
        /// Full back-buffer size. It keeps its contents when another target is bound in between,
        /// since screens drawn into it before a nested bloom must survive that bloom.
        /// </summary>
        public RenderTarget2D sceneRenderTarget;

        /// <summary>
        /// Create from setting name.
        /// </summary>
        public BloomComponent(string settingName)
        {
            Create(SettingIndex(settingName));
        }

        /// <summary>
        /// Create from setting number.
        /// </summary>
        public BloomComponent(int settingIndex)
        {
            Create(settingIndex);
        }

        // An unknown name gives PresetSettings.Length, which is out of range.
        static int SettingIndex(string settingName)
        {
            int settingIndex = 0;
            while (settingIndex < BloomSettings.PresetSettings.Length && BloomSettings.PresetSettings[settingIndex].Name != settingName)
            {
                settingIndex++;
            }
            return settingIndex;
        }

        /// <summary>
        /// ・shaderの読み込み
        /// </summary>
        protected virtual void Create(int settingIndex)
        {
            settings = BloomSettings.PresetSettings[settingIndex];

            bloomExtractEffect = BraveFen.game.Content.Load<Effect>("Shader/BloomExtract").Clone();
            bloomCombineEffect = BraveFen.game.Content.Load<Effect>("Shader/BloomCombine").Clone();
            gaussianBlur = new GaussianBlur();

            PresentationParameters pp = BraveFen.presentationParameters;
            sceneRenderTarget = new RenderTarget2D(BraveFen.game.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false,
                pp.BackBufferFormat, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Only switches the preset; the effects stay as Create left them.
        /// </summary>
        public void ChangeSetting(string settingName)
        {
            settings = BloomSettings.PresetSettings[SettingIndex(settingName)];
        }

        public virtual void Begin()
        {
            openBlooms.Add(this);
            BraveFen.game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            BraveFen.game.GraphicsDevice.Clear(BraveFen.bgColor);
        }

        /// <summary>
        /// End bloom effect and draw the result.
        /// </summary>
        public virtual void End()
        {
            openBlooms.Remove(this);
            RenderTarget2D target = (openBlooms.Count > 0) ? openBlooms[openBlooms.Count - 1].sceneRenderTarget : null;

            // 明るい部分を縮小バッファに抜き出してぼかす
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);
            DrawFullscreenQuad(sceneRenderTarget, BraveFen.renderTarget2, bloomExtractEffect);
            gaussianBlur.Render(BraveFen.renderTarget2, BraveFen.renderTarget2, settings.BlurAmount);

            // 元の絵と合成
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);
            parameters["BaseTexture"].SetValue(sceneRenderTarget);
            DrawFullscreenQuad(BraveFen.renderTarget2, target, bloomCombineEffect);
        }

        // Draws texture over the whole of renderTarget (null: the back buffer) through effect.
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            BraveFen.game.GraphicsDevice.SetRenderTarget(renderTarget);
            Rectangle rect = (renderTarget == null)
                ? new Rectangle(0, 0, BraveFen.presentationParameters.BackBufferWidth, BraveFen.presentationParameters.BackBufferHeight)
                : new Rectangle(0, 0, renderTarget.Width, renderTarget.Height);

            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, effect);
            BraveFen.spriteBatch.Draw(texture, rect, Color.White);
            BraveFen.spriteBatch.End();
        }
    }
}
