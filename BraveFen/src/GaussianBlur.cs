using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
	/// <summary>
	/// ぼかし処理をします。
	/// </summary>
	public class GaussianBlur
	{
		/// <summary>
		/// Cloned in the constructor so each GaussianBlur owns its own effect, and setting blur
		/// parameters on one instance does not change another that was loaded from the same
		/// content.
		/// </summary>
		Effect gaussianBlurEffect;
		float[] sampleWeights;
		Vector2[] sampleOffsets;

		public GaussianBlur ()
		{
			this.gaussianBlurEffect = BraveFen.game.Content.Load<Effect>("Shader/GaussianBlur").Clone ();
		}

		// 描画
		public void Render (RenderTarget2D srcRenderTarget, RenderTarget2D dstRenderTarget, float theta)
		{
			// First pass blurs horizontally into renderTarget1; the offset step is half a texel of
			// that target, so with a width of 640 dx is 0.5/640.
			this.SetBlurEffectParameters (theta, 0.5f / BraveFen.renderTarget1.Width, 0);
			BraveFen.game.GraphicsDevice.SetRenderTarget (BraveFen.renderTarget1);
			BraveFen.spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, this.gaussianBlurEffect);
			BraveFen.spriteBatch.Draw (srcRenderTarget, new Rectangle(0, 0, BraveFen.renderTarget1.Width, BraveFen.renderTarget1.Height), Color.White);
			BraveFen.spriteBatch.End ();

			// Second pass blurs vertically. The step is taken from renderTarget2's height, not
			// from the height of renderTarget1 being sampled or of dstRenderTarget.
			this.SetBlurEffectParameters (theta, 0, 0.5f / BraveFen.renderTarget2.Height);
			BraveFen.game.GraphicsDevice.SetRenderTarget (dstRenderTarget);
			BraveFen.spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, this.gaussianBlurEffect);
			// Reads the horizontal result back from renderTarget1, so renderTarget1 must not be
			// the same target as srcRenderTarget or dstRenderTarget.
			BraveFen.spriteBatch.Draw (BraveFen.renderTarget1, new Rectangle(0, 0, dstRenderTarget.Width, dstRenderTarget.Height), Color.White);
			BraveFen.spriteBatch.End ();
		}

		private void SetBlurEffectParameters (float theta, float dx, float dy)
		{
			EffectParameter weightsParameter,
			                sampleOffsetsParameter;
			
			// Look up the sample weight and offset effect parameters.
			weightsParameter = this.gaussianBlurEffect.Parameters ["SampleWeights"];
			sampleOffsetsParameter = this.gaussianBlurEffect.Parameters ["SampleOffsets"];
			
			// Look up how many samples our gaussian blur effect supports.
			int sampleCount = weightsParameter.Elements.Count;
			
			// Create temporary arrays for computing our filter settings.
			if (this.sampleWeights == null) {
				// Sized once from the shader's SampleWeights element count and reused on every
				// call; this assumes the count never changes and that it is odd, because the loop
				// fills indices up to sampleCount - 1 in pairs.
				this.sampleWeights = new float[sampleCount];
				this.sampleOffsets = new Vector2[sampleCount];
			}
			
			// The first sample always has a zero offset.
			this.sampleWeights [0] = this.ComputeGaussian (theta, 0);
			this.sampleOffsets [0] = new Vector2 (0, 0);
			
			// Maintain a sum of all the weighting values.
			float totalWeights = this.sampleWeights [0];
			
			// Add pairs of additional sample taps, positioned 
			// along a line in both directions from the center.
			for (int i = 0; i < sampleCount / 2; i++) {
				// Store weights for the positive and negative taps.
				float weight = ComputeGaussian (theta, i + 1);
				
				this.sampleWeights [i * 2 + 1] = weight;
				this.sampleWeights [i * 2 + 2] = weight;
				
				totalWeights += weight * 2;
				
				// To get the maximum amount of blurring from a limited number of
				// pixel shader samples, we take advantage of the bilinear filtering
				// hardware inside the texture fetch unit. If we position our texture
				// coordinates exactly halfway between two texels, the filtering unit
				// will average them for us, giving two samples for the price of one.
				// This allows us to step in units of two texels per sample, rather
				// than just one at a time. The 1.5 offset kicks things off by
				// positioning us nicely in between two texels.
				float sampleOffset = i * 2 + 1.5f;
				
				// Only one of dx and dy is nonzero in each pass, so the taps lie on a line along a
				// single axis. With dx = 0.5/640 and i = 0 the offset is 1.5 * 0.5/640.
				Vector2 delta = new Vector2 (dx, dy) * sampleOffset;
				
				// Store texture coordinate offsets for the positive and negative taps.
				this.sampleOffsets [i * 2 + 1] = delta;
				this.sampleOffsets [i * 2 + 2] = -delta;
			}
			
			// Normalize the list of sample weightings, so they will always sum to one.
			for (int i = 0; i < this.sampleWeights.Length; i++) {
				// If theta is zero or negative, the weights become NaN, and Render then draws NaN
				// values.
				this.sampleWeights [i] /= totalWeights;
			}
			
			// Tell the effect about our new filter settings.
			weightsParameter.SetValue (this.sampleWeights);
			sampleOffsetsParameter.SetValue (this.sampleOffsets);
		}	
		
		private float ComputeGaussian (float theta, float n)
		{
			// The normalization in SetBlurEffectParameters cancels the leading factor, so only the
			// exponential falloff matters. The factor uses sqrt(2πθ), not the standard θ·sqrt(2π).
			return (float)((1.0 / Math.Sqrt (2 * Math.PI * theta)) * Math.Exp (-(n * n) / (2 * theta * theta)));
		}	
	}
}
