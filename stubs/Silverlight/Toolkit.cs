// Stand-in for the Silverlight SDK and Toolkit controls: ChildWindow, Slider, WrapPanel, BusyIndicator.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using SilverlightStandIn;

namespace System.Windows.Controls
{
    /// <summary>A dialog shown over the page: Show adds it to the window, Close removes it and raises Closed.</summary>
    public class ChildWindow : ContentControl
    {
        private bool? dialogResult;

        public string Title { get; set; }
        public bool HasCloseButton { get; set; } = true;
        public bool IsOpen { get { return Screen.Roots.Contains(this); } }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                if (IsOpen)
                    Close();
            }
        }

        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public void Show()
        {
            Screen.Attach(this);
        }

        public void Close()
        {
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel)
                return;
            Screen.Detach(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class Slider : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(Slider), new PropertyMetadata(Orientation.Horizontal));
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public bool IsDirectionReversed { get; set; }
    }

    /// <summary>Places its children in lines, starting a new line where the next child does not fit.</summary>
    public class WrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(WrapPanel), new PropertyMetadata(Orientation.Horizontal));
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double ItemWidth { get; set; } = double.NaN;
        public double ItemHeight { get; set; } = double.NaN;

        private Size Item(UIElement child)
        {
            return new Size(double.IsNaN(ItemWidth) ? child.DesiredSize.Width : ItemWidth, double.IsNaN(ItemHeight) ? child.DesiredSize.Height : ItemHeight);
        }

        private List<Rect> Place(double limit)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            var rects = new List<Rect>();
            double along = 0, lineStart = 0, lineSize = 0;
            foreach (var child in Children)
            {
                var s = Item(child);
                double a = horizontal ? s.Width : s.Height, b = horizontal ? s.Height : s.Width;
                if (along > 0 && along + a > limit)
                {
                    lineStart += lineSize;
                    along = 0;
                    lineSize = 0;
                }
                // Each child keeps its own measured size, or ItemWidth and ItemHeight when set,
                // across the line. The Toolkit WrapPanel instead arranges every child of a line to
                // the line's largest height, or its largest width when vertical.
                rects.Add(horizontal ? new Rect(along, lineStart, s.Width, s.Height) : new Rect(lineStart, along, s.Width, s.Height));
                along += a;
                lineSize = Math.Max(lineSize, b);
            }
            return rects;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var child in Children)
                child.Measure(new Size(double.IsNaN(ItemWidth) ? availableSize.Width : ItemWidth, double.IsNaN(ItemHeight) ? availableSize.Height : ItemHeight));
            var rects = Place(Orientation == Orientation.Horizontal ? availableSize.Width : availableSize.Height);
            return new Size(rects.Select(r => r.Right).DefaultIfEmpty(0).Max(), rects.Select(r => r.Bottom).DefaultIfEmpty(0).Max());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var rects = Place(Orientation == Orientation.Horizontal ? finalSize.Width : finalSize.Height);
            int i = 0;
            foreach (var child in Children)
                child.Arrange(rects[i++]);
            return finalSize;
        }
    }

    /// <summary>Shows its content, and a busy message over it while IsBusy.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), null);
        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
        public object BusyContent { get; set; } = "Please wait...";
        public TimeSpan DisplayAfter { get; set; } = TimeSpan.FromMilliseconds(100);
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).Clamp()));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0, (d, e) => ((RangeBase)d).Clamp()));
        /// <summary>
        /// Only the Value property setter clamps. Calling SetValue(ValueProperty, …) directly
        /// stores an out-of-range value and raises ValueChanged with it. Silverlight's RangeBase
        /// coerces Value into Minimum..Maximum in its own change handling, however the value is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).OnValueChanged((double)e.OldValue, (double)e.NewValue)));

        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }

        /// <summary>The value stays between Minimum and Maximum.</summary>
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); } }
        public double SmallChange { get; set; } = 0.1;
        public double LargeChange { get; set; } = 1;

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        private void Clamp()
        {
            if (Maximum < Minimum)
                Maximum = Minimum;
            if (Value < Minimum || Value > Maximum)
                Value = Value;
        }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
        }
    }
}
