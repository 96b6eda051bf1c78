// Stand-in for Silverlight media types: colours and brushes, fonts, transforms and their matrices,
// geometry, images (sized from the PNG/JPEG/GIF/BMP header, nothing is drawn) and effects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using SilverlightStandIn;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
        public override bool Equals(object o) { return o is Color c && c.A == A && c.R == R && c.G == G && c.B == B; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }

        internal static bool TryNamed(string name, out Color color)
        {
            // The lookup ignores case and finds only the colours this stub defines; Silverlight's
            // Colors class also has Brown, Cyan, Magenta and Purple, and its XAML parser accepts
            // many more colour names.
            var p = typeof(Colors).GetProperty(name, Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.IgnoreCase);
            color = p == null ? default(Color) : (Color)p.GetValue(null);
            return p != null;
        }
    }

    public abstract class Brush : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(Brush), new PropertyMetadata(1.0));
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public override string ToString() { return Color.ToString(); }
    }

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped, Individualizing, AcquiringLicense }
    public enum TextHintingMode { Fixed, Animated }

    public static class TextOptions
    {
        public static readonly DependencyProperty TextHintingModeProperty = DependencyProperty.RegisterAttached("TextHintingMode", typeof(TextHintingMode), typeof(TextOptions), null);
        public static void SetTextHintingMode(UIElement element, TextHintingMode value) { element.SetValue(TextHintingModeProperty, value); }
        public static TextHintingMode GetTextHintingMode(UIElement element) { return (TextHintingMode)element.GetValue(TextHintingModeProperty); }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
        public override string ToString() { return Source; }
        public override bool Equals(object o) { return o is FontFamily f && f.Source == Source; }
        public override int GetHashCode() { return Source == null ? 0 : Source.GetHashCode(); }
    }

    /// <summary>A 2-D affine matrix, applied to row vectors: (x, y) * M.</summary>
    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY;
        }
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public static Matrix Identity { get { return new Matrix(1, 0, 0, 1, 0, 0); } }
        internal static Matrix Translation(double x, double y) { return new Matrix(1, 0, 0, 1, x, y); }
        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(
                a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);
        }
        public Point Transform(Point p) { return new Point(p.X * M11 + p.Y * M21 + OffsetX, p.X * M12 + p.Y * M22 + OffsetY); }
        internal Matrix Inverse()
        {
            double det = M11 * M22 - M12 * M21;
            if (det == 0)
                return Identity;
            double i11 = M22 / det, i12 = -M12 / det, i21 = -M21 / det, i22 = M11 / det;
            return new Matrix(i11, i12, i21, i22, -(OffsetX * i11 + OffsetY * i21), -(OffsetX * i12 + OffsetY * i22));
        }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point) { return Value.Transform(point); }
        /// <summary>
        /// A matrix with a zero determinant comes back as the identity here (see Matrix.Inverse),
        /// where Silverlight gives no inverse for a transform that cannot be inverted.
        /// </summary>
        public GeneralTransform Inverse { get { return new MatrixTransform { Matrix = Value.Inverse() }; } }
        internal abstract Matrix Value { get; }
    }

    public abstract class Transform : GeneralTransform { }

    public sealed class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; } = Matrix.Identity;
        internal override Matrix Value { get { return Matrix; } }
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(ScaleTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(ScaleTransform), null);
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        internal override Matrix Value { get { return new Matrix(ScaleX, 0, 0, ScaleY, CenterX - ScaleX * CenterX, CenterY - ScaleY * CenterY); } }
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
        internal override Matrix Value { get { return Matrix.Translation(X, Y); } }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);
        public double Angle { get { return (double)GetValue(AngleProperty); } set { SetValue(AngleProperty, value); } }
        /// <summary>
        /// CenterX and CenterY are plain properties here, not dependency properties as in
        /// Silverlight, so they cannot be bound, styled or animated.
        /// </summary>
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override Matrix Value
        {
            get
            {
                double r = Angle * Math.PI / 180, c = Math.Cos(r), s = Math.Sin(r);
                return Matrix.Translation(-CenterX, -CenterY) * new Matrix(c, s, -s, c, 0, 0) * Matrix.Translation(CenterX, CenterY);
            }
        }
    }

    public sealed class TransformCollection : Collection<Transform> { }

    [Markup.ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register("Children", typeof(TransformCollection), typeof(TransformGroup), null);
        public TransformGroup() { SetValue(ChildrenProperty, new TransformCollection()); }
        public TransformCollection Children { get { return (TransformCollection)GetValue(ChildrenProperty); } set { SetValue(ChildrenProperty, value); } }
        internal override Matrix Value
        {
            get
            {
                var m = Matrix.Identity;
                foreach (var t in Children)
                    m = m * t.Value;
                return m;
            }
        }
    }

    public abstract class Geometry : DependencyObject
    {
        /// <summary>
        /// Geometry bounds are worked out here only as far as each subclass below does; the base
        /// gives a zero-sized rectangle at the origin.
        /// </summary>
        public virtual Rect Bounds { get { return new Rect(0, 0, 0, 0); } }
    }

    public sealed class RectangleGeometry : Geometry
    {
        public static readonly DependencyProperty RectProperty = DependencyProperty.Register("Rect", typeof(Rect), typeof(RectangleGeometry), null);
        public Rect Rect { get { return (Rect)GetValue(RectProperty); } set { SetValue(RectProperty, value); } }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
        public override Rect Bounds { get { return Rect; } }
    }

    public sealed class EllipseGeometry : Geometry
    {
        public Point Center { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
        public override Rect Bounds { get { return new Rect(Center.X - RadiusX, Center.Y - RadiusY, 2 * RadiusX, 2 * RadiusY); } }
    }

    /// <summary>A path given in the path mini-language; only its bounds are kept (the points it names).</summary>
    public sealed class PathGeometry : Geometry
    {
        private Rect bounds;

        /// <summary>
        /// Silverlight computes the real bounds of the figure, but this stub takes every number in
        /// the string as alternating x and y and boxes them; for example "M 0,0 L 10,20" gives x 0
        /// and 10, y 0 and 20, so Rect(0,0,10,20), while arc radii, angles and flags are counted as
        /// points too, and fewer than two numbers leave a zero rectangle.
        /// </summary>
        internal static PathGeometry Parse(string data)
        {
            var numbers = Text.RegularExpressions.Regex.Matches(data, @"-?\d*\.?\d+(?:[eE][-+]?\d+)?")
                .Cast<Text.RegularExpressions.Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToList();
            var g = new PathGeometry();
            if (numbers.Count >= 2)
            {
                var xs = numbers.Where((v, i) => i % 2 == 0).ToList();
                var ys = numbers.Where((v, i) => i % 2 == 1).ToList();
                g.bounds = new Rect(new Point(xs.Min(), ys.Min()), new Point(xs.Max(), ys.Max()));
            }
            return g;
        }

        public override Rect Bounds { get { return bounds; } }
    }

    public abstract class ImageSource : DependencyObject
    {
        internal virtual int Width { get { return 0; } }
        internal virtual int Height { get { return 0; } }
    }

    /// <summary>Turns a path such as "images/x.png" into a BitmapImage with that relative UriSource.</summary>
    public class ImageSourceConverter : ComponentModel.TypeConverter
    {
        public override object ConvertFrom(ComponentModel.ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return ConvertFromString((string)value);
        }

        public new object ConvertFromString(string text)
        {
            if (text == null)
                return null;
            return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
        }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference) { return (reference as UIElement)?.parent; }
        public static int GetChildrenCount(DependencyObject reference) { return (reference as UIElement)?.TreeChildren.Count() ?? 0; }
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { return ((UIElement)reference).TreeChildren.ElementAt(childIndex); }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal int pixelWidth, pixelHeight;
        public int PixelWidth { get { return pixelWidth; } }
        public int PixelHeight { get { return pixelHeight; } }
        internal override int Width { get { return pixelWidth; } }
        internal override int Height { get { return pixelHeight; } }
        internal bool Loaded;

        /// <summary>Reads the pixel size from the image header; the picture itself is not decoded.</summary>
        public void SetSource(Stream streamSource)
        {
            // Only the first 64 KB are read and no pixels are decoded, so a JPEG whose size
            // segment lies past that point is not recognized.
            var header = new byte[64 * 1024];
            int read = 0, n;
            while (read < header.Length && (n = streamSource.Read(header, read, header.Length - read)) > 0)
                read += n;
            if (!ImageHeader.TryRead(header, read, out pixelWidth, out pixelHeight))
                throw new Exception("The image format is not recognized.");
            Loaded = true;
            OnSourceSet();
        }

        internal virtual void OnSourceSet() { }
    }

    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8 }

    public sealed class BitmapImage : BitmapSource
    {
        private Uri uriSource;

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        /// <summary>
        /// CreateOptions is stored but ignored: loading starts as soon as UriSource is set,
        /// whatever the options say.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }

        /// <summary>The address the image was made from; an image read from a stream has none.</summary>
        public Uri UriSource
        {
            get { return uriSource; }
            set
            {
                uriSource = value;
                Loaded = false;
                // Only a file on this machine is opened; a ";component/" resource address or a web
                // address leaves Loaded false and raises ImageFailed, while Silverlight would load
                // both.
                string file = ImageHeader.LocalFile(value);
                if (file != null && File.Exists(file))
                {
                    var bytes = File.ReadAllBytes(file);
                    Loaded = ImageHeader.TryRead(bytes, bytes.Length, out pixelWidth, out pixelHeight);
                }
                OnSourceSet();
            }
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        internal override void OnSourceSet()
        {
            var opened = Loaded;
            // Opened or failed is captured now, and the event fires later on the dispatcher; a
            // failure carries no ErrorException, unlike Silverlight, which fills it in.
            Dispatcher.BeginInvoke(() =>
            {
                if (opened)
                    ImageOpened?.Invoke(this, new RoutedEventArgs());
                else
                    ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs());
            });
        }

        public override string ToString() { return uriSource?.OriginalString ?? "(stream " + PixelWidth + "x" + PixelHeight + ")"; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { this.pixelWidth = pixelWidth; this.pixelHeight = pixelHeight; Pixels = new int[pixelWidth * pixelHeight]; }
        public int[] Pixels { get; }
        /// <summary>
        /// Empty here, since nothing is drawn, so writes to Pixels never show.
        /// </summary>
        public void Invalidate() { }
    }
}

namespace System.Windows
{
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }
}

namespace SilverlightStandIn
{
    internal static class ImageHeader
    {
        /// <summary>The local file an image address names: a file address, or a path under the folder the host serves.</summary>
        internal static string LocalFile(Uri uri)
        {
            if (uri == null)
                return null;
            if (uri.IsAbsoluteUri)
                return uri.IsFile ? uri.LocalPath : null;
            string text = uri.OriginalString;
            if (text.Contains(";component/"))
                return null;
            var source = Plugin.Source;
            if (source == null || !source.IsFile)
                return null;
            return Path.Combine(Path.GetDirectoryName(source.LocalPath), text.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// GIF and BMP headers are accepted here, although Silverlight decodes only PNG and JPEG; a
        /// JPEG's size comes from the first frame marker found by skipping segment by segment,
        /// where a length field that points past the buffer ends the search with false.
        /// </summary>
        internal static bool TryRead(byte[] b, int n, out int width, out int height)
        {
            width = height = 0;
            if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return true;
            }
            if (n >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                width = b[6] | (b[7] << 8);
                height = b[8] | (b[9] << 8);
                return true;
            }
            if (n >= 26 && b[0] == 'B' && b[1] == 'M')
            {
                width = BitConverter.ToInt32(b, 18);
                height = Math.Abs(BitConverter.ToInt32(b, 22));
                return true;
            }
            if (n >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < n)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    byte marker = b[i + 1];
                    int length = (b[i + 2] << 8) | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (b[i + 5] << 8) | b[i + 6];
                        width = (b[i + 7] << 8) | b[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }
}

namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject { }

    public sealed class DropShadowEffect : Effect
    {
        public double ShadowDepth { get; set; } = 5;
        public double BlurRadius { get; set; } = 5;
        public double Opacity { get; set; } = 1;
        public double Direction { get; set; } = 315;
        public Color Color { get; set; } = Colors.Black;
    }

    public sealed class BlurEffect : Effect
    {
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(BlurEffect), new PropertyMetadata(5.0));
        public double Radius { get { return (double)GetValue(RadiusProperty); } set { SetValue(RadiusProperty, value); } }
    }

    public sealed class PixelShader : DependencyObject
    {
        public Uri UriSource { get; set; }
    }

    /// <summary>Keeps the shader and its inputs; nothing is drawn, so nothing runs the shader.</summary>
    public abstract class ShaderEffect : Effect
    {
        protected PixelShader PixelShader { get; set; }

        /// <summary>
        /// The sampler is registered as a plain Brush property with no metadata, so nothing is
        /// bound to a sampler register.
        /// </summary>
        protected static DependencyProperty RegisterPixelShaderSamplerProperty(string dpName, Type ownerType, int samplerRegisterIndex)
        {
            return DependencyProperty.Register(dpName, typeof(Brush), ownerType, null);
        }

        protected static PropertyChangedCallback PixelShaderConstantCallback(int floatRegisterIndex)
        {
            // The callback does nothing, so changing a constant property never reaches a shader
            // register as it would in Silverlight.
            return (d, e) => { };
        }

        /// <summary>
        /// The value is only read and then dropped; no shader constant is updated.
        /// </summary>
        protected void UpdateShaderValue(DependencyProperty dp) { GetValue(dp); }
    }
}
