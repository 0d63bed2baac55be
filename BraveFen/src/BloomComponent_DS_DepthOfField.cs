/*
 * Depth-of-field bloom for the deferred shading path. Create loads and clones the deferred
 * bloom-combine shader, selects its depth-of-field technique, keeps the given depth-of-field
 * render target and pushes the current depth-of-field values into the new effect. End binds that
 * target as DofTexture and then runs the base End. ReduceColor is an extra shader value that
 * SetDepthOfField forwards to the effect.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    public class BloomComponent_DS_DepthOfField : BloomComponent_DepthOfField
    {
        /// <summary>
        /// Sent to the shader parameter ReduceColor each time SetDepthOfField is called.
        /// </summary>
        public float ReduceColor;

        /// <summary>
        /// Canvas for the depth of field effect.
        /// </summary>
        protected RenderTarget2D dofRT;

        /// <summary>
        /// Create from setting name.
        /// </summary>
        /// <param name="settingName"></param>
        public BloomComponent_DS_DepthOfField(string settingName, RenderTarget2D dofRT)
            : base(settingName)
        {
            // Finds the preset whose Name matches; if none matches, settingIndex ends equal to
            // PresetSettings.Length and is passed on unchanged.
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
        public BloomComponent_DS_DepthOfField(int settingIndex, RenderTarget2D dofRT)
            : base(settingIndex)
        {
            Create(settingIndex, dofRT);
        }

        /// <summary>
        /// ・shaderの読み込み
        /// </summary>
        protected virtual void Create(int settingIndex, RenderTarget2D dofRT)
        {
            base.Create(settingIndex);

            //エフェクト読み込み
            bloomCombineEffect = BraveFen.game.Content.Load<Effect>(@"Shader/DeferredShading/DS_BloomCombine").Clone();
            //エフェクトの切り替え
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_DepthOfFiled"];

            this.dofRT = dofRT;
            // The newly loaded effect carries none of the values set earlier, so the current blur,
            // focal values and ReduceColor are written into it here.
            SetDepthOfField(blurConst, focalDistance, HyperFocalDistance, ReduceColor);
        }

        /// <summary>
        /// End bloom effect and draw the result.
        /// </summary>
        public override void End()
        {
            // Bound just before base.End, which draws the combine pass that reads it.
            bloomCombineEffect.Parameters["DofTexture"].SetValue(dofRT);

            base.End();
        }

        public void SetDepthOfField(float blur, float focal, float focaldistance, float reduceColor)
        {
            SetDepthOfField(blur, focal, focaldistance);

            ReduceColor = reduceColor;
            // ReduceColor is stored first and then sent to the effect, so the field and the shader
            // value always match.
            bloomCombineEffect.Parameters["ReduceColor"].SetValue(ReduceColor);
        }
    }
}
