/*
 * Applies a pixel-shader effect whose Saturation value is fed to the compiled shader loaded from
 * the assembly's resources.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace Lego.Obladex.Prototypes.SL.WheelMenu
{
    /// <summary>
    /// Shader for DesaturateEffect
    /// </summary>
    public class DesaturateEffect : ShaderEffect
    {
        /// <summary>
        /// Desaturateeffect
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(DesaturateEffect), 0);

        /// <summary>
        /// Dependency property
        /// </summary>
        public static readonly DependencyProperty SaturationProperty = DependencyProperty.Register("Saturation", typeof(double), typeof(DesaturateEffect), new PropertyMetadata(1.0, PixelShaderConstantCallback(0)));

        /// <summary>
        /// DesaturateEffect constructor
        /// </summary>
        public DesaturateEffect()
        {
            // Loads the compiled pixel shader from this assembly's component resources.
            this.PixelShader = new PixelShader() { UriSource = new Uri(@"/Lego.Obladex.Prototypes.SL.Lobby;component/Shader/shader1.ps", UriKind.Relative) };

            // Pushes the current Input and Saturation values to the new shader. Input is sampler
            // register 0 and Saturation is constant register 0.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(SaturationProperty);

            // Overrides the registered default of 1.0, so each new effect starts half desaturated.
            this.Saturation = 0.5;
        }

        /// <summary>
        /// Saturation
        /// </summary>
        public double Saturation
        {
            get { return (double)this.GetValue(SaturationProperty); }
            // Setting the dependency property also updates shader constant register 0 through the
            // registered callback.
            set { this.SetValue(SaturationProperty, value); }
        }
    } // End DesaturateEffect Class
} // End Lego.Obladex.Prototypes.SL.WheelMenu Namespace
