/*
 * Bloom: the bright parts of an image are extracted into a half-size target, blurred
 * horizontally and vertically, and combined with the original image. Draw() does this to what
 * has been drawn to the back buffer so far; Draw(source, target) to any image.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.BloomPostprocess
{
    public class BloomComponent : IDisposable
    {
        /// <summary>
        /// The first preset supplies the threshold, blur amount, intensities and saturations for
        /// every bloom pass.
        /// </summary>
        private BloomSettings _settings = BloomSettings.PresetSettings[0];
        private Effect _bloomExtractEffect;
        private Effect _bloomCombineEffect;
        private Effect _gaussianBlurEffect;
        private ResolveTexture2D _resolveTarget;
        private RenderTarget2D _intermediate1;
        private RenderTarget2D _intermediate2;

        public BloomComponent()
        {
            // The effects come from the shared ContentManager, so Dispose leaves them to it.
            ContentManager content = GameMain.Instance.Content;
            _bloomExtractEffect = content.Load<Effect>("Effects/BloomExtract");
            _bloomCombineEffect = content.Load<Effect>("Effects/BloomCombine");
            _gaussianBlurEffect = content.Load<Effect>("Effects/GaussianBlur");
        }

        public void Dispose()
        {
            if (_resolveTarget != null)
            {
                _resolveTarget.Dispose();
                _resolveTarget = null;
            }
            if (_intermediate1 != null)
            {
                _intermediate1.Dispose();
                _intermediate1 = null;
            }
            if (_intermediate2 != null)
            {
                _intermediate2.Dispose();
                _intermediate2 = null;
            }
        }

        /// <summary>
        /// Blooms what has been drawn to the back buffer so far.
        /// </summary>
        public void Draw()
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;
            if (_resolveTarget == null)
            {
                _resolveTarget = new ResolveTexture2D(device,
                                                      device.Viewport.Width,
                                                      device.Viewport.Height,
                                                      1,
                                                      SurfaceFormat.Color);
            }
            device.ResolveBackBuffer(_resolveTarget);
            Draw(_resolveTarget, null);
        }

        /// <summary>
        /// Draws source with bloom into target (null for the back buffer).
        /// </summary>
        public void Draw(Texture2D source, RenderTarget2D target)
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;
            SpriteBatch sprites = GameMain.Instance.SpriteBatch;

            if (_intermediate1 == null)
            {
                _intermediate1 = new RenderTarget2D(device,
                                                    source.Width / 2,
                                                    source.Height / 2,
                                                    1,
                                                    SurfaceFormat.Color);
            }

            // Extract pass: pixels above BloomThreshold are kept while the image is drawn down into
            // the half-size _intermediate1 (2400x900 into 1200x450 for the lotus device).
            _bloomExtractEffect.Parameters["BloomThreshold"].SetValue(_settings.BloomThreshold);
            device.SetRenderTarget(0, _intermediate1);
            sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            _bloomExtractEffect.Begin();
            _bloomExtractEffect.CurrentTechnique.Passes[0].Begin();

            sprites.Draw(source,
                         new Rectangle(0, 0,
                                       _intermediate1.Width,
                                       _intermediate1.Height),
                         Color.White);

            sprites.End();

            _bloomExtractEffect.CurrentTechnique.Passes[0].End();
            _bloomExtractEffect.End();

            if (_intermediate2 == null)
            {
                _intermediate2 = new RenderTarget2D(device,
                                                    source.Width / 2,
                                                    source.Height / 2,
                                                    1,
                                                    SurfaceFormat.Color);
            }
            // Horizontal blur: dx = 1/width is one texel of _intermediate1, and the result goes
            // into _intermediate2.
            SetBlurEffectParameters(1.0f / (float)_intermediate1.Width, 0);

            device.SetRenderTarget(0, _intermediate2);
            sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            _gaussianBlurEffect.Begin();
            _gaussianBlurEffect.CurrentTechnique.Passes[0].Begin();

            sprites.Draw(_intermediate1.GetTexture(),
                         new Rectangle(0, 0,
                                       _intermediate2.Width,
                                       _intermediate2.Height),
                         Color.White);

            sprites.End();

            _gaussianBlurEffect.CurrentTechnique.Passes[0].End();
            _gaussianBlurEffect.End();

            // Vertical blur: dy = 1/height is one texel vertically, written back into _intermediate1.
            // Together the two 1D passes give a 2D blur.
            SetBlurEffectParameters(0, 1.0f / (float)_intermediate1.Height);

            device.SetRenderTarget(0, _intermediate1);
            sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            _gaussianBlurEffect.Begin();
            _gaussianBlurEffect.CurrentTechnique.Passes[0].Begin();

            sprites.Draw(_intermediate2.GetTexture(),
                         new Rectangle(0, 0,
                                       _intermediate1.Width,
                                       _intermediate1.Height),
                         Color.White);

            sprites.End();

            _gaussianBlurEffect.CurrentTechnique.Passes[0].End();
            _gaussianBlurEffect.End();

            // Combine the original rendering with the blurred light.
            Texture2D original = source;

            // Combine: the original image is bound to texture slot 1, and the blurred image is
            // stretched back to full size into the target.
            device.SetRenderTarget(0, target);

            EffectParameterCollection parameters = _bloomCombineEffect.Parameters;

            parameters["BloomIntensity"].SetValue(_settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(_settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(_settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(_settings.BaseSaturation);

            device.Textures[1] = original;

            sprites.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None, Matrix.Identity);
            _bloomCombineEffect.Begin();
            _bloomCombineEffect.CurrentTechnique.Passes[0].Begin();

            sprites.Draw(_intermediate1.GetTexture(),
                         new Rectangle(0, 0,
                                       source.Width,
                                       source.Height),
                         Color.White);

            sprites.End();

            _bloomCombineEffect.CurrentTechnique.Passes[0].End();
            _bloomCombineEffect.End();
        }

        /// <summary>
        /// Builds a 1D Gaussian kernel along the (dx, dy) texel step and uploads it. The kernel
        /// size follows the shader's SampleWeights array length.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = _gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = _gaussianBlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                // For example, with 15 entries, i runs 0–6: index 0 is the centre, entries 1/2
                // hold the first ± pair at 1.5 texels, and the last pair sits at ±13.5 texels.
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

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

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // The constant factor in ComputeGaussian cancels here, so only the relative shape
                // of the curve affects the result.
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Gives the weight for distance n using BlurAmount as theta. For example, with theta 2,
        /// n=1 weighs exp(−1/8) ≈ 0.88 of the centre weight, and n=4 weighs exp(−2) ≈ 0.14.
        /// </summary>
        float ComputeGaussian(float n)
        {
            float theta = _settings.BlurAmount;

            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
