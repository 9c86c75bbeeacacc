/*
 * Wraps a compiled pixel shader, loaded from the controls assembly, as a WPF ShaderEffect that
 * pixelates its input. Input is sampler register 0 and is read with nearest-neighbour sampling.
 * BitmapSize feeds shader constant register 0 and Opacity feeds register 1. The constructor pushes
 * all three current values to the shader once, and after that the property callbacks keep the
 * registers in step.
 */
#region Usings

using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Calmeno.Api;
using System.Windows.Media.Effects;

#endregion

namespace Calmeno.Editor.Controls.MarkingControl
{
    /// <summary>
    /// A pixelate effect.
    /// </summary>
    public class PixelateEffect : ShaderEffect
    {
        #region Dependency properties

        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(PixelateEffect), 0, SamplingMode.NearestNeighbor);

        public static readonly DependencyProperty BitmapSizeProperty =
            DependencyProperty.Register("BitmapSize", typeof(Point), typeof(PixelateEffect),
            new PropertyMetadata(new Point(1.0, 1.0), PixelShaderConstantCallback(0)));


        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(PixelateEffect), new PropertyMetadata((double)1, PixelShaderConstantCallback(1)));

        #endregion

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public Point BitmapSize
        {
            get { return (Point)GetValue(BitmapSizeProperty); }
            set { SetValue(BitmapSizeProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public PixelateEffect()
        {
            PixelShader pixelShader = new PixelShader();

            // In design mode no shader source is set, so the designer gets an empty PixelShader
            // and does not load the resource.
            if (!DesignerProperties.GetIsInDesignMode(this))
                pixelShader.UriSource = ApiHelper.ResourceUri.GetUri("Assets/Effects/Pixelate.ps", "Calmeno.Editor.Controls");

            this.PixelShader = pixelShader;

            // Without these calls the shader registers would not get the default values, such as
            // BitmapSize 1,1, until each property first changed.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(BitmapSizeProperty);
            UpdateShaderValue(OpacityProperty);
        }
    }
}
