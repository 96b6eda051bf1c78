// Stand-in for Silverlight panels and simple elements: Panel, Canvas, StackPanel, Grid, Border,
// TextBlock with Run/LineBreak, Image and the shapes, each with a plain measure/arrange.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SilverlightStandIn;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    /// <summary>The children of a panel; adding links the child below the panel.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            owner.AddChild(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            owner.RemoveChild(this[index]);
            owner.AddChild(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.RemoveChild(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                owner.RemoveChild(item);
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);
        private UIElementCollection children;

        public UIElementCollection Children { get { return children ?? (children = new UIElementCollection(this)); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        internal override IEnumerable<UIElement> TreeChildren { get { return children ?? Enumerable.Empty<UIElement>(); } }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }

        protected override Size MeasureOverride(Size availableSize)
        {
            var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (var child in Children)
                child.Measure(infinite);
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in Children)
                child.Arrange(new Rect(GetLeft(child), GetTop(child), child.DesiredSize.Width, child.DesiredSize.Height));
            return finalSize;
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            var slot = horizontal ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity);
            double along = 0, across = 0;
            foreach (var child in Children)
            {
                child.Measure(slot);
                var d = child.DesiredSize;
                along += horizontal ? d.Width : d.Height;
                across = Math.Max(across, horizontal ? d.Height : d.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            double offset = 0;
            foreach (var child in Children)
            {
                var d = child.DesiredSize;
                if (horizontal)
                {
                    child.Arrange(new Rect(offset, 0, d.Width, finalSize.Height));
                    offset += d.Width;
                }
                else
                {
                    child.Arrange(new Rect(0, offset, finalSize.Width, d.Height));
                    offset += d.Height;
                }
            }
            return finalSize;
        }
    }

    public class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        /// <summary>
        /// The grid's sizing never reads MinWidth or MaxWidth in this stub, so they do not clamp a
        /// column as they do in Silverlight, where they are dependency properties that limit the
        /// column's ActualWidth.
        /// </summary>
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double ActualWidth { get; internal set; }
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) { Layout.Invalidate(); }
    }

    public class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        /// <summary>
        /// The grid's sizing never reads MinHeight or MaxHeight in this stub, so they do not clamp
        /// a row as they do in Silverlight, where they are dependency properties that limit the
        /// row's ActualHeight.
        /// </summary>
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public double ActualHeight { get; internal set; }
        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) { Layout.Invalidate(); }
    }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }
    public sealed class RowDefinitionCollection : Collection<RowDefinition> { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        private double[] columnSizes = new double[0], rowSizes = new double[0];

        private static int ClampIndex(int value, int count) { return Math.Max(0, Math.Min(value, count - 1)); }

        /// <summary>Sizes one axis: pixel tracks as given, auto tracks to their largest single-track child, star tracks share the rest
        /// (when measuring, a star track asks only for its content).</summary>
        private static double[] Solve(IList<GridLength> lengths, double available, Func<UIElement, int> index, Func<UIElement, int> span, Func<UIElement, double> desired, IEnumerable<UIElement> children, bool measuring = false)
        {
            // Only children with a span of 1 count towards an auto track or a content-sized star
            // track. A child that spans several tracks adds nothing to their sizes here, whereas
            // Silverlight spreads that child's desired size over the tracks it spans.
            int n = lengths.Count;
            var sizes = new double[n];
            double used = 0, stars = 0;
            for (int i = 0; i < n; i++)
            {
                var l = lengths[i];
                if (l.IsAbsolute)
                    sizes[i] = l.Value;
                else if (l.IsAuto)
                    sizes[i] = children.Where(c => ClampIndex(index(c), n) == i && span(c) == 1).Select(desired).DefaultIfEmpty(0).Max();
                if (!l.IsStar)
                    used += sizes[i];
                else
                    stars += l.Value;
            }
            double rest = double.IsInfinity(available) ? 0 : Math.Max(0, available - used);
            for (int i = 0; i < n; i++)
            {
                if (!lengths[i].IsStar)
                    continue;
                if (double.IsInfinity(available) || measuring)
                    sizes[i] = children.Where(c => ClampIndex(index(c), n) == i && span(c) == 1).Select(desired).DefaultIfEmpty(0).Max();
                else
                    sizes[i] = stars > 0 ? rest * lengths[i].Value / stars : 0;
            }
            return sizes;
        }

        private IList<GridLength> Columns { get { return ColumnDefinitions.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : ColumnDefinitions.Select(c => c.Width).ToArray(); } }
        private IList<GridLength> Rows { get { return RowDefinitions.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : RowDefinitions.Select(r => r.Height).ToArray(); } }

        private static Rect Cell(double[] cols, double[] rows, UIElement child)
        {
            int c = ClampIndex((int)child.GetValue(ColumnProperty), cols.Length), r = ClampIndex((int)child.GetValue(RowProperty), rows.Length);
            int cs = Math.Max(1, Math.Min((int)child.GetValue(ColumnSpanProperty), cols.Length - c));
            int rs = Math.Max(1, Math.Min((int)child.GetValue(RowSpanProperty), rows.Length - r));
            return new Rect(cols.Take(c).Sum(), rows.Take(r).Sum(), cols.Skip(c).Take(cs).Sum(), rows.Skip(r).Take(rs).Sum());
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var cols = Columns;
            var rows = Rows;
            // Children first see the pixel sizes of their tracks (infinite for auto), then the solved sizes.
            foreach (var child in Children)
            {
                int c = ClampIndex((int)child.GetValue(ColumnProperty), cols.Count), r = ClampIndex((int)child.GetValue(RowProperty), rows.Count);
                double w = cols[c].IsAbsolute ? cols[c].Value : cols[c].IsStar && cols.Count == 1 ? availableSize.Width : infinite.Width;
                double h = rows[r].IsAbsolute ? rows[r].Value : rows[r].IsStar && rows.Count == 1 ? availableSize.Height : infinite.Height;
                child.Measure(new Size(w, h));
            }
            columnSizes = Solve(cols, availableSize.Width, ch => (int)ch.GetValue(ColumnProperty), ch => (int)ch.GetValue(ColumnSpanProperty), ch => ch.DesiredSize.Width, Children);
            rowSizes = Solve(rows, availableSize.Height, ch => (int)ch.GetValue(RowProperty), ch => (int)ch.GetValue(RowSpanProperty), ch => ch.DesiredSize.Height, Children);
            foreach (var child in Children)
            {
                var cell = Cell(columnSizes, rowSizes, child);
                child.Measure(new Size(cell.Width, cell.Height));
            }
            var wanted = Solve(cols, availableSize.Width, ch => (int)ch.GetValue(ColumnProperty), ch => (int)ch.GetValue(ColumnSpanProperty), ch => ch.DesiredSize.Width, Children, true);
            var wantedRows = Solve(rows, availableSize.Height, ch => (int)ch.GetValue(RowProperty), ch => (int)ch.GetValue(RowSpanProperty), ch => ch.DesiredSize.Height, Children, true);
            double width = Math.Max(wanted.Sum(), Children.Select(c => c.DesiredSize.Width).DefaultIfEmpty(0).Max());
            double height = Math.Max(wantedRows.Sum(), Children.Select(c => c.DesiredSize.Height).DefaultIfEmpty(0).Max());
            return new Size(Math.Min(width, availableSize.Width), Math.Min(height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            columnSizes = Solve(Columns, finalSize.Width, ch => (int)ch.GetValue(ColumnProperty), ch => (int)ch.GetValue(ColumnSpanProperty), ch => ch.DesiredSize.Width, Children);
            rowSizes = Solve(Rows, finalSize.Height, ch => (int)ch.GetValue(RowProperty), ch => (int)ch.GetValue(RowSpanProperty), ch => ch.DesiredSize.Height, Children);
            for (int i = 0; i < ColumnDefinitions.Count; i++)
                ColumnDefinitions[i].ActualWidth = columnSizes[i];
            for (int i = 0; i < RowDefinitions.Count; i++)
                RowDefinitions[i].ActualHeight = rowSizes[i];
            foreach (var child in Children)
                child.Arrange(Cell(columnSizes, rowSizes, child));
            return finalSize;
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = (Border)d;
            border.RemoveChild(e.OldValue as UIElement);
            border.AddChild(e.NewValue as UIElement);
        }

        internal override IEnumerable<UIElement> TreeChildren { get { if (Child != null) yield return Child; } }

        private Thickness Inset { get { var b = BorderThickness; var p = Padding; return new Thickness(b.Left + p.Left, b.Top + p.Top, b.Right + p.Right, b.Bottom + p.Bottom); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var i = Inset;
            var child = Child;
            if (child == null)
                return new Size(i.Left + i.Right, i.Top + i.Bottom);
            child.Measure(new Size(Math.Max(0, availableSize.Width - i.Left - i.Right), Math.Max(0, availableSize.Height - i.Top - i.Bottom)));
            return new Size(child.DesiredSize.Width + i.Left + i.Right, child.DesiredSize.Height + i.Top + i.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var i = Inset;
            Child?.Arrange(new Rect(i.Left, i.Top, Math.Max(0, finalSize.Width - i.Left - i.Right), Math.Max(0, finalSize.Height - i.Top - i.Bottom)));
            return finalSize;
        }
    }

    /// <summary>Text with metrics from its length: each character is 0.6 em wide, each line 1.2 em high.</summary>
    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", OnTextChanged));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), null);
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextBlock), null);
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), null);

        private InlineCollection inlines;
        private bool syncing;

        public TextBlock() { inlines = new InlineCollection(this); }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public TextDecorationCollection TextDecorations { get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
        public TextTrimming TextTrimming { get { return (TextTrimming)GetValue(TextTrimmingProperty); } set { SetValue(TextTrimmingProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public InlineCollection Inlines { get { return inlines; } }

        /// <summary>Setting Text replaces the inlines with one run; a run that was replaced keeps its own text.</summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tb = (TextBlock)d;
            if (tb.syncing)
                return;
            tb.syncing = true;
            tb.inlines.Clear();
            tb.inlines.Add(new Run { Text = (string)e.NewValue });
            tb.syncing = false;
        }

        internal void InlinesChanged()
        {
            if (syncing)
                return;
            syncing = true;
            Text = string.Concat(inlines.Select(i => i is Run r ? r.Text : i is LineBreak ? "\n" : ""));
            syncing = false;
        }

        /// <summary>
        /// Only the text, the TextBlock's own FontSize and the wrapping reach this method.
        /// FontFamily, FontWeight and FontStyle are ignored, and so is the FontSize of any Run. In
        /// this stub none of them change the measured size, unlike Silverlight, where each of them
        /// changes the glyph metrics.
        /// </summary>
        internal static Size MeasureText(string text, double fontSize, TextWrapping wrapping, double width)
        {
            double charWidth = fontSize * 0.6, lineHeight = fontSize * 1.2;
            if (string.IsNullOrEmpty(text))
                return new Size(0, lineHeight);
            var lines = new List<int>();
            foreach (string paragraph in text.Split('\n'))
            {
                if (wrapping == TextWrapping.NoWrap || double.IsNaN(width) || double.IsInfinity(width))
                {
                    lines.Add(paragraph.Length);
                    continue;
                }
                int perLine = Math.Max(1, (int)Math.Floor(width / charWidth));
                int current = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    int len = word.Length;
                    int needed = current == 0 ? len : current + 1 + len;
                    if (needed <= perLine || current == 0)
                    {
                        current = needed;
                        while (current > perLine)
                        {
                            lines.Add(perLine);
                            current -= perLine;
                        }
                    }
                    else
                    {
                        lines.Add(current);
                        current = len;
                        while (current > perLine)
                        {
                            lines.Add(perLine);
                            current -= perLine;
                        }
                    }
                }
                lines.Add(current);
            }
            return new Size(lines.Max() * charWidth, lines.Count * lineHeight);
        }

        /// <summary>The extent of the text itself: one line when not wrapping, else wrapped at Width (or MaxWidth).</summary>
        internal Size TextExtent(double availableWidth)
        {
            double wrapWidth = !double.IsNaN(Width) ? Width : Math.Min(availableWidth, MaxWidth);
            var p = Padding;
            var size = MeasureText(Text, FontSize, TextWrapping, wrapWidth - p.Left - p.Right);
            return new Size(size.Width + p.Left + p.Right, size.Height + p.Top + p.Bottom);
        }

        internal override Size GetActualSize()
        {
            var size = TextExtent(double.PositiveInfinity);
            if (TextWrapping == TextWrapping.Wrap && !double.IsNaN(Width))
                size.Width = Width;
            if (!double.IsNaN(Height))
                size.Height = Height;
            return size;
        }

        protected override Size MeasureOverride(Size availableSize) { return TextExtent(availableSize.Width); }

        protected override Size ArrangeOverride(Size finalSize) { return finalSize; }

        internal override IEnumerable<UIElement> TreeChildren { get { yield break; } }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(OnSourceChanged));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        /// <summary>Once the new source is readable ImageOpened follows, else ImageFailed, as the plug-in does after a download.</summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            var source = e.NewValue as BitmapSource;
            if (source == null)
                return;
            image.Dispatcher.BeginInvoke(() =>
            {
                if (image.Source != source)
                    return;
                if (source.Loaded)
                    image.ImageOpened?.Invoke(image, new RoutedEventArgs { OriginalSource = image });
                else
                    image.ImageFailed?.Invoke(image, new ExceptionRoutedEventArgs { OriginalSource = image });
            });
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var source = Source;
            double w = source?.Width ?? 0, h = source?.Height ?? 0;
            if (w == 0 || h == 0)
                return new Size(0, 0);
            switch (Stretch)
            {
                case Stretch.None:
                    return new Size(w, h);
                case Stretch.Fill:
                    return new Size(double.IsInfinity(availableSize.Width) ? w : availableSize.Width, double.IsInfinity(availableSize.Height) ? h : availableSize.Height);
                default:
                    double scale = Math.Min(availableSize.Width / w, availableSize.Height / h);
                    if (double.IsInfinity(scale))
                        scale = 1;
                    return new Size(w * scale, h * scale);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var source = Source;
            double w = source?.Width ?? 0, h = source?.Height ?? 0;
            if (w == 0 || h == 0 || Stretch == Stretch.Fill)
                return finalSize;
            if (Stretch == Stretch.None)
                return new Size(w, h);
            double scale = Stretch == Stretch.Uniform ? Math.Min(finalSize.Width / w, finalSize.Height / h) : Math.Max(finalSize.Width / w, finalSize.Height / h);
            return Stretch == Stretch.Uniform ? new Size(w * scale, h * scale) : finalSize;
        }
    }
}

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextElement), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextElement), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextElement), null);
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextElement), null);
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public string Name { get { return (string)GetValue(FrameworkElement.NameProperty); } }
        internal System.Windows.Controls.TextBlock Owner;
    }

    public abstract class Inline : TextElement
    {
        public TextDecorationCollection TextDecorations { get; set; }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(Run), new PropertyMetadata("", (d, e) => ((Run)d).Owner?.InlinesChanged()));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    }

    public sealed class LineBreak : Inline { }

    public sealed class InlineCollection : Collection<Inline>
    {
        private readonly System.Windows.Controls.TextBlock owner;
        internal InlineCollection(System.Windows.Controls.TextBlock owner) { this.owner = owner; }

        protected override void InsertItem(int index, Inline item) { item.Owner = owner; base.InsertItem(index, item); owner.InlinesChanged(); }
        protected override void RemoveItem(int index) { this[index].Owner = null; base.RemoveItem(index); owner.InlinesChanged(); }
        protected override void ClearItems() { foreach (var i in this) i.Owner = null; base.ClearItems(); owner.InlinesChanged(); }
        protected override void SetItem(int index, Inline item) { this[index].Owner = null; item.Owner = owner; base.SetItem(index, item); owner.InlinesChanged(); }
    }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Shape), new PropertyMetadata(1.0));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Shape), null);
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return (double)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        internal virtual Rect GeometryBounds { get { return new Rect(0, 0, 0, 0); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var b = GeometryBounds;
            return new Size(Math.Max(0, b.Right), Math.Max(0, b.Bottom));
        }

        protected override Size ArrangeOverride(Size finalSize) { return finalSize; }
    }

    public sealed class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(Path), null);
        public Geometry Data { get { return (Geometry)GetValue(DataProperty); } set { SetValue(DataProperty, value); } }
        internal override Rect GeometryBounds { get { return Data?.Bounds ?? new Rect(0, 0, 0, 0); } }
    }

    public sealed class Rectangle : Shape
    {
        /// <summary>
        /// RadiusX and RadiusY are plain properties in this stub, not dependency properties as in
        /// Silverlight. They cannot be bound or styled, and setting them raises no property change.
        /// </summary>
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public sealed class Ellipse : Shape { }

    public sealed class Line : Shape
    {
        /// <summary>
        /// X1, Y1, X2 and Y2 are plain properties in this stub, not dependency properties as in
        /// Silverlight. They cannot be bound or styled, and setting them raises no property change.
        /// </summary>
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        internal override Rect GeometryBounds { get { return new Rect(new Point(X1, Y1), new Point(X2, Y2)); } }
    }
}
