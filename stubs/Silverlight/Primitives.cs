// Stand-in for the Silverlight value types, enums and event argument types of System.Windows.
using System.Globalization;
using System.Linq;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Size
    {
        /// <summary>
        /// Negative widths and heights are stored as given, unlike Silverlight, whose Size
        /// constructor throws ArgumentException for them. Empty and IsEmpty below treat a negative
        /// width as the marker for an empty size.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty { get { return new Size(double.NegativeInfinity, double.NegativeInfinity); } }
        public bool IsEmpty { get { return Width < 0; } }
        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size s && s == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
        public override string ToString() { return Width.ToString(CultureInfo.InvariantCulture) + "," + Height.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Rect
    {
        /// <summary>
        /// Negative widths and heights are kept as given, so Right can fall left of X, unlike
        /// Silverlight, whose Rect constructor throws ArgumentException for a negative width or
        /// height.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point point1, Point point2)
        {
            X = Math.Min(point1.X, point2.X);
            Y = Math.Min(point1.Y, point2.Y);
            Width = Math.Abs(point2.X - point1.X);
            Height = Math.Abs(point2.Y - point1.Y);
        }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public bool Contains(Point p) { return p.X >= X && p.X <= X + Width && p.Y >= Y && p.Y <= Y + Height; }
        public override string ToString() { return string.Join(",", new[] { X, Y, Width, Height }.Select(v => v.ToString(CultureInfo.InvariantCulture))); }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() { return string.Join(",", new[] { Left, Top, Right, Bottom }.Select(v => v.ToString(CultureInfo.InvariantCulture))); }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft) { TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
        public bool IsAbsolute { get { return GridUnitType == GridUnitType.Pixel; } }
    }

    public struct Duration
    {
        private readonly int kind; // 0 time span, 1 automatic, 2 forever
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; kind = 0; }
        private Duration(int kind) { TimeSpan = TimeSpan.Zero; this.kind = kind; }
        public static Duration Automatic { get { return new Duration(1); } }
        public static Duration Forever { get { return new Duration(2); } }
        /// <summary>
        /// For Automatic and Forever this stub gives TimeSpan.Zero, unlike Silverlight, which
        /// throws InvalidOperationException when HasTimeSpan is false, so check HasTimeSpan before
        /// reading it.
        /// </summary>
        public TimeSpan TimeSpan { get; }
        public bool HasTimeSpan { get { return kind == 0; } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
        public override string ToString() { return kind == 1 ? "Automatic" : kind == 2 ? "Forever" : TimeSpan.ToString(); }
    }

    public enum Visibility { Visible, Collapsed }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap = 2, NoWrap = 1 }
    public enum TextTrimming { None, WordEllipsis }
    public enum LineStackingStrategy { MaxHeight, BlockLineHeight }

    public struct FontWeight
    {
        internal int Weight;
        public override string ToString() { return Weight == 700 ? "Bold" : Weight.ToString(); }
        public override bool Equals(object o) { return o is FontWeight w && w.Weight == Weight; }
        public override int GetHashCode() { return Weight; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight SemiBold { get { return new FontWeight { Weight = 600 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }

    public struct FontStyle
    {
        internal int Style;
        public override bool Equals(object o) { return o is FontStyle s && s.Style == Style; }
        public override int GetHashCode() { return Style; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(); } }
        public static FontStyle Italic { get { return new FontStyle { Style = 1 }; } }
    }

    public sealed class TextDecorationCollection { internal string Name; public override string ToString() { return Name; } }

    public static class TextDecorations
    {
        public static readonly TextDecorationCollection Underline = new TextDecorationCollection { Name = "Underline" };
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
            PathParameters = pathParameters ?? new object[0];
        }

        public PropertyPath(object parameter) : this("(0)", parameter) { }

        public string Path { get; }
        internal object[] PathParameters { get; }
        public override string ToString() { return Path; }
    }

    public class RoutedEventArgs : EventArgs
    {
        internal bool handled;
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEvent
    {
        internal RoutedEvent(string name) { Name = name; }
        internal string Name { get; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previous, Size now) { PreviousSize = previous; NewSize = now; }
        public Size PreviousSize { get; }
        public Size NewSize { get; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);


    public sealed class StartupEventArgs : EventArgs
    {
        public System.Collections.Generic.IDictionary<string, string> InitParams { get; } = new System.Collections.Generic.Dictionary<string, string>();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
}
