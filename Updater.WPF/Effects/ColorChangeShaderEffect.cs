/*
 * Tints an element by running a pixel shader over its rendering. The shader is built once from the
 * token table and shared, frozen, by every instance. Each constructor attaches it and sends the
 * two inputs: the element's image to sampler s0 and TintColor to constant register c0. Later
 * TintColor changes reach c0 through the property's callback.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Updater.WPF.Effects
{
    /// <summary>
    /// Multiplies every pixel of the element by TintColor.
    /// </summary>
    internal class ColorChangeShaderEffect : ShaderEffect
    {
        /// <summary>
        /// ps_2_0 bytecode of: texld r0, t0, s0; mul r0, r0, c0; mov oC0, r0.
        /// </summary>
        private static readonly uint[] ShaderTokens =
        {
            0xFFFF0200,
            0x0200001F, 0x80000000, 0xB0030000,
            0x0200001F, 0x90000000, 0xA00F0800,
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,
            0x03000005, 0x800F0000, 0x80E40000, 0xA0E40000,
            0x02000001, 0x800F0800, 0x80E40000,
            0x0000FFFF
        };

        /// <summary>
        /// Static fields initialize in text order, so ShaderTokens must stay above this line, or
        /// CreateShader would read a null array.
        /// </summary>
        private static readonly PixelShader Shader = CreateShader();

        /// <summary>
        /// Sampler s0: the element's own rendering.
        /// </summary>
        private static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(ColorChangeShaderEffect), 0);

        public static readonly DependencyProperty TintColorProperty =
            DependencyProperty.Register(nameof(TintColor), typeof(Color), typeof(ColorChangeShaderEffect), new UIPropertyMetadata(Colors.White, PixelShaderConstantCallback(0)));

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }

        public ColorChangeShaderEffect()
        {
            PixelShader = Shader;
            // Property callbacks fire only on a change, so these calls send the starting values
            // (default White) to s0 and c0.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(TintColorProperty);
        }

        private static PixelShader CreateShader()
        {
            // Four bytes per token: 19 tokens give 76 bytes.
            var bytes = new byte[ShaderTokens.Length * 4];
            Buffer.BlockCopy(ShaderTokens, 0, bytes, 0, bytes.Length);
            var shader = new PixelShader();
            shader.SetStreamSource(new MemoryStream(bytes));
            // Frozen, the one static shader can be shared by all instances and used from any
            // thread.
            shader.Freeze();
            return shader;
        }
    }
}
