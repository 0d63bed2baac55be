/*
 * Adds motion blur to the deferred depth-of-field bloom. Create runs the base setup, then switches
 * to the motion-blur technique and sends the blur spacing to the shader. The caller owns the
 * velocity render targets and passes the current and previous frame's targets to End, which binds
 * them before the base End draws.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    public class BloomComponent_DS_DepthOfField_MotionBlur : BloomComponent_DS_DepthOfField
    {
        /// <summary>
        /// Spacing used to stretch the blur; Create sends it to MotionBlurCount.
        /// </summary>
        float motionBlurConst = 4;

        /// <summary>
        /// Create from setting name.
        /// </summary>
        /// <param name="settingName"></param>
        public BloomComponent_DS_DepthOfField_MotionBlur(string settingName, RenderTarget2D dofRT)
            : base(settingName, dofRT)
        {
            // Same preset name lookup as the base class; an unknown name yields
            // PresetSettings.Length.
            int settingIndex = 0;
            for (; settingIndex < BloomSettings.PresetSettings.Length; settingIndex++)
            {
                if (settingName == BloomSettings.PresetSettings[settingIndex].Name)
                {
                    break;
                }
            }

            Create(settingIndex, dofRT);
        }

        /// <summary>
        /// Create from setting number.
        /// </summary>
        /// <param name="settingIndex"></param>
        public BloomComponent_DS_DepthOfField_MotionBlur(int settingIndex, RenderTarget2D dofRT)
            : base(settingIndex, dofRT)
        {
            Create(settingIndex, dofRT);
        }

        /// <summary>
        /// ・shaderの読み込み
        /// </summary>
        protected override void Create(int settingIndex, RenderTarget2D dofRT)
        {
            // The base Create loads the effect and selects the depth-of-field technique; the
            // technique must be replaced after that call, or the base choice would win.
            base.Create(settingIndex, dofRT);

            //エフェクトの切り替え
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_DepthOfFiled_MotionBlur"];

            SetMotionBlur(motionBlurConst);
        }

        /// <summary>
        /// End bloom effect and draw the result.
        /// </summary>
        public void End(RenderTarget2D current, RenderTarget2D last)
        {
            // The caller must swap which target counts as current and which as last from one frame
            // to the next.
            bloomCombineEffect.Parameters["CurFrameVelocityTexture"].SetValue(current);
            bloomCombineEffect.Parameters["LastFrameVelocityTexture"].SetValue(last);

            base.End();
        }

        /// <summary>
        /// MotionBlurのセット
        /// </summary>
        /// <param name="blurconst">描画を伸ばす間隔</param>
        public void SetMotionBlur(float blurconst)
        {
            motionBlurConst = blurconst;
            // The stored field and the shader parameter are updated together, so a later Create
            // sends the same value again.
            bloomCombineEffect.Parameters["MotionBlurCount"].SetValue(motionBlurConst);
        }
    }
}
