/*
 * A WPF pixel-shader effect that wraps a compiled shader loaded as a pack resource from the
 * Shaders assembly. Input is bound to sampler register 0, and Factor and Brightness to shader
 * constant registers 0 and 1. Setting either property sends its new value to the shader through
 * PixelShaderConstantCallback.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace Shaders {
    // ShaderEffect for GrayscaleHspEffect.ps
    public class GrayscaleHspEffect : ShaderEffect {
        /// <summary>
        /// Because this is sampler 0, WPF supplies the element's own rendered content here when the
        /// effect is set as an element's Effect.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleHspEffect), 0);

        public static readonly DependencyProperty FactorProperty =
            DependencyProperty.Register("Factor", typeof(double), typeof(GrayscaleHspEffect),
                new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty BrightnessProperty =
            DependencyProperty.Register("Brightness", typeof(double), typeof(GrayscaleHspEffect),
                new UIPropertyMetadata(0.0, PixelShaderConstantCallback(1)));

        public GrayscaleHspEffect() {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/Shaders;component/Effects/GrayscaleHspEffect.ps",
                UriKind.Relative);
            PixelShader = pixelShader;
            // The callbacks fire only when a value changes, so the current values, including the
            // 0.0 defaults, are pushed once here; otherwise the shader would start without them.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(FactorProperty);
            UpdateShaderValue(BrightnessProperty);
        }

        public Brush Input {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public double Factor {
            get { return (double)GetValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        public double Brightness {
            get { return (double)GetValue(BrightnessProperty); }
            set { SetValue(BrightnessProperty, value); }
        }
    }
}
