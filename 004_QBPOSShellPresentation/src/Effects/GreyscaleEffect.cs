/*
 * Wraps a pixel shader, loaded once from a component resource of this assembly and frozen, as a
 * WPF effect whose only input is the sampler at register 0, exposed as Input. Every instance
 * shares that one shader object.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace QBPOSShell.Presentation.Effects
{
    public class GreyscaleEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty;

        private static readonly PixelShader _pixelShader;

        static GreyscaleEffect()
        {
            InputProperty = RegisterPixelShaderSamplerProperty(
                "Input",
                typeof(GreyscaleEffect),
                0);

            _pixelShader = new PixelShader
            {
                UriSource = new Uri(
                    "/QBPOSShell.Presentation;Component/Shaders/Greyscale.ps",
                    UriKind.Relative)
            };
            _pixelShader.Freeze();
        }

        public GreyscaleEffect()
        {
            PixelShader = _pixelShader;

            // Sends Input's initial value to the shader, since only later changes are pushed
            // automatically.
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get
            {
                return (Brush)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }
    }
}
