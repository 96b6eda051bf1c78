// Stand-in for Silverlight's UIElement and FrameworkElement: the element tree with name scopes,
// Loaded/Unloaded, routed input events, a plain measure/arrange layout pass and transforms.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SilverlightStandIn;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Effect), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);

        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown");
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp");
        public static readonly RoutedEvent MouseRightButtonDownEvent = new RoutedEvent("MouseRightButtonDown");
        public static readonly RoutedEvent MouseRightButtonUpEvent = new RoutedEvent("MouseRightButtonUp");
        public static readonly RoutedEvent MouseMoveEvent = new RoutedEvent("MouseMove");
        public static readonly RoutedEvent MouseEnterEvent = new RoutedEvent("MouseEnter");
        public static readonly RoutedEvent MouseLeaveEvent = new RoutedEvent("MouseLeave");
        public static readonly RoutedEvent MouseWheelEvent = new RoutedEvent("MouseWheel");
        public static readonly RoutedEvent KeyDownEvent = new RoutedEvent("KeyDown");
        public static readonly RoutedEvent KeyUpEvent = new RoutedEvent("KeyUp");
        public static readonly RoutedEvent GotFocusEvent = new RoutedEvent("GotFocus");
        public static readonly RoutedEvent LostFocusEvent = new RoutedEvent("LostFocus");

        private Dictionary<RoutedEvent, List<(Delegate handler, bool handledToo)>> handlers;
        internal UIElement parent;
        internal Size desiredSize;
        internal Size renderSize;
        internal Point visualOffset;
        internal int measuredPass = -1;

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }
        public Effect Effect { get { return (Effect)GetValue(EffectProperty); } set { SetValue(EffectProperty, value); } }
        public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }

        public Size DesiredSize { get { return desiredSize; } }
        public Size RenderSize { get { return renderSize; } }

        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddHandler(MouseLeftButtonDownEvent, value, false); } remove { RemoveHandler(MouseLeftButtonDownEvent, value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddHandler(MouseLeftButtonUpEvent, value, false); } remove { RemoveHandler(MouseLeftButtonUpEvent, value); } }
        public event MouseButtonEventHandler MouseRightButtonDown { add { AddHandler(MouseRightButtonDownEvent, value, false); } remove { RemoveHandler(MouseRightButtonDownEvent, value); } }
        public event MouseButtonEventHandler MouseRightButtonUp { add { AddHandler(MouseRightButtonUpEvent, value, false); } remove { RemoveHandler(MouseRightButtonUpEvent, value); } }
        public event MouseEventHandler MouseMove { add { AddHandler(MouseMoveEvent, value, false); } remove { RemoveHandler(MouseMoveEvent, value); } }
        public event MouseEventHandler MouseEnter { add { AddHandler(MouseEnterEvent, value, false); } remove { RemoveHandler(MouseEnterEvent, value); } }
        public event MouseEventHandler MouseLeave { add { AddHandler(MouseLeaveEvent, value, false); } remove { RemoveHandler(MouseLeaveEvent, value); } }
        public event MouseWheelEventHandler MouseWheel { add { AddHandler(MouseWheelEvent, value, false); } remove { RemoveHandler(MouseWheelEvent, value); } }
        public event KeyEventHandler KeyDown { add { AddHandler(KeyDownEvent, value, false); } remove { RemoveHandler(KeyDownEvent, value); } }
        public event KeyEventHandler KeyUp { add { AddHandler(KeyUpEvent, value, false); } remove { RemoveHandler(KeyUpEvent, value); } }
        public event RoutedEventHandler GotFocus { add { AddHandler(GotFocusEvent, value, false); } remove { RemoveHandler(GotFocusEvent, value); } }
        public event RoutedEventHandler LostFocus { add { AddHandler(LostFocusEvent, value, false); } remove { RemoveHandler(LostFocusEvent, value); } }

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            if (handler == null)
                return;
            if (handlers == null)
                handlers = new Dictionary<RoutedEvent, List<(Delegate, bool)>>();
            if (!handlers.TryGetValue(routedEvent, out var list))
                handlers[routedEvent] = list = new List<(Delegate, bool)>();
            list.Add((handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            if (handlers != null && handlers.TryGetValue(routedEvent, out var list))
            {
                int i = list.FindLastIndex(h => Equals(h.handler, handler));
                if (i >= 0)
                    list.RemoveAt(i);
            }
        }

        /// <summary>Calls this element's handlers of the event; a handled event reaches only handlers added with handledEventsToo.</summary>
        internal void InvokeHandlers(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (handlers == null || !handlers.TryGetValue(routedEvent, out var list))
                return;
            foreach (var (handler, handledToo) in list.ToArray())
            {
                if (e.handled && !handledToo)
                    continue;
                // Handlers run through DynamicInvoke here, so an exception thrown inside a handler
                // reaches the caller wrapped in a TargetInvocationException, unlike Silverlight,
                // where the handler is called directly and its exception propagates as thrown.
                handler.DynamicInvoke(this, e);
            }
        }

        /// <summary>Raises the event on this element and, when it bubbles, on each parent up to the root.</summary>
        internal void RaiseEvent(RoutedEvent routedEvent, RoutedEventArgs e, bool bubble)
        {
            if (e.OriginalSource == null)
                e.OriginalSource = this;
            for (UIElement el = this; el != null; el = bubble ? el.parent : null)
            {
                el.OnRoutedEvent(routedEvent, e);
                el.InvokeHandlers(routedEvent, e);
            }
        }

        /// <summary>The control's own handling of an input event, before the handlers added to it (a button takes its clicks).</summary>
        internal virtual void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e) { }

        /// <summary>The elements below this one in the tree.</summary>
        internal virtual IEnumerable<UIElement> TreeChildren { get { yield break; } }

        internal override DependencyObject InheritanceParent { get { return parent; } }
        internal override IEnumerable<DependencyObject> InheritanceChildren { get { return TreeChildren; } }

        /// <summary>Links a child below this element, or unlinks it when it is removed.</summary>
        internal void AddChild(UIElement child)
        {
            if (child == null)
                return;
            if (child.parent != null && child.parent != this)
                throw new InvalidOperationException("Element is already the child of another element.");
            var inherited = Tree.InheritedProperties.Select(dp => child.GetValue(dp)).ToArray();
            child.parent = this;
            Tree.PushInherited(child, inherited);
            Tree.Changed();
        }

        internal void RemoveChild(UIElement child)
        {
            if (child == null || child.parent != this)
                return;
            var inherited = Tree.InheritedProperties.Select(dp => child.GetValue(dp)).ToArray();
            child.parent = null;
            Tree.PushInherited(child, inherited);
            Tree.Changed();
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.AffectsLayout)
                InvalidateMeasure();
        }

        /// <summary>As in the plug-in, a request made while the element itself is being measured or arranged is dropped.</summary>
        public void InvalidateMeasure() { if (!inLayout) Layout.Invalidate(); }
        public void InvalidateArrange() { if (!inLayout) Layout.Invalidate(); }
        public void UpdateLayout() { Layout.Run(); }

        private bool inLayout;

        public void Measure(Size availableSize)
        {
            measuredPass = Layout.Pass;
            inLayout = true;
            try { desiredSize = Visibility == Visibility.Collapsed ? new Size(0, 0) : MeasureCore(availableSize); }
            finally { inLayout = false; }
        }

        public void Arrange(Rect finalRect)
        {
            if (measuredPass != Layout.Pass)
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (Visibility == Visibility.Collapsed)
            {
                renderSize = new Size(0, 0);
                visualOffset = new Point(finalRect.X, finalRect.Y);
                return;
            }
            inLayout = true;
            try { ArrangeCore(finalRect); }
            finally { inLayout = false; }
        }

        internal virtual Size MeasureCore(Size availableSize) { return new Size(0, 0); }

        internal virtual void ArrangeCore(Rect finalRect)
        {
            renderSize = new Size(finalRect.Width, finalRect.Height);
            visualOffset = new Point(finalRect.X, finalRect.Y);
        }

        /// <summary>The transform from this element's coordinates into its parent's.</summary>
        internal virtual Matrix LocalTransform
        {
            get
            {
                var m = Matrix.Identity;
                var rt = RenderTransform;
                if (rt != null)
                {
                    var origin = RenderTransformOrigin;
                    double ox = origin.X * renderSize.Width, oy = origin.Y * renderSize.Height;
                    m = Matrix.Translation(-ox, -oy) * rt.Value * Matrix.Translation(ox, oy);
                }
                return m * Matrix.Translation(visualOffset.X, visualOffset.Y);
            }
        }

        /// <summary>The transform from this element's coordinates into the host's root coordinates.</summary>
        internal Matrix TransformToRoot()
        {
            var m = Matrix.Identity;
            for (UIElement el = this; el != null; el = el.parent)
                m = m * el.LocalTransform;
            return m;
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var m = TransformToRoot();
            if (visual != null)
                m = m * visual.TransformToRoot().Inverse();
            return new MatrixTransform { Matrix = m };
        }
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Add("DataContext", typeof(object), typeof(FrameworkElement), null, inherits: true);
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Add("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null, inherits: true);
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), null);

        private ResourceDictionary resources;
        internal Dictionary<string, object> NameScope;
        internal bool IsLoaded;

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public FlowDirection FlowDirection { get { return (FlowDirection)GetValue(FlowDirectionProperty); } set { SetValue(FlowDirectionProperty, value); } }
        public Cursor Cursor { get { return (Cursor)GetValue(CursorProperty); } set { SetValue(CursorProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }

        public double ActualWidth { get { return GetActualSize().Width; } }
        public double ActualHeight { get { return GetActualSize().Height; } }

        /// <summary>The size after the last layout pass; a text element measures itself at once.</summary>
        internal virtual Size GetActualSize() { return renderSize; }

        public DependencyObject Parent { get { return parent; } }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary { Owner = this }); }
            set { resources = value; if (value != null) value.Owner = this; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        internal void RaiseLoaded() { IsLoaded = true; Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseUnloaded() { IsLoaded = false; Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseSizeChanged(Size previous) { SizeChanged?.Invoke(this, new SizeChangedEventArgs(previous, renderSize) { OriginalSource = this }); }
        internal bool RaiseLayoutUpdated() { if (LayoutUpdated == null) return false; LayoutUpdated(this, EventArgs.Empty); return true; }

        /// <summary>Finds a named object in the name scope this element belongs to.</summary>
        public object FindName(string name)
        {
            for (UIElement el = this; el != null; el = el.parent)
            {
                var scope = (el as FrameworkElement)?.NameScope;
                if (scope != null)
                    return scope.TryGetValue(name, out var found) ? found : null;
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            var old = FindBinding(dp);
            if (old != null)
            {
                bindings.Remove(old);
                old.Detach();
            }
            var expression = new BindingExpression(this, dp, binding);
            (bindings ?? (bindings = new List<BindingExpression>())).Add(expression);
            expression.Refresh();
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp) { return FindBinding(dp); }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty && bindings != null)
                foreach (var b in bindings.ToArray())
                    if (b.ParentBinding.Source == null)
                        b.Refresh();
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            var size = new Size(0, 0);
            foreach (var child in TreeChildren)
            {
                child.Measure(availableSize);
                size = new Size(Math.Max(size.Width, child.DesiredSize.Width), Math.Max(size.Height, child.DesiredSize.Height));
            }
            return size;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in TreeChildren)
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        private static double Clamp(double value, double min, double max) { return Math.Max(min, Math.Min(max, value)); }

        internal override Size MeasureCore(Size availableSize)
        {
            var m = Margin;
            double w = Math.Max(0, availableSize.Width - m.Left - m.Right);
            double h = Math.Max(0, availableSize.Height - m.Top - m.Bottom);
            if (!double.IsNaN(Width)) w = Width;
            if (!double.IsNaN(Height)) h = Height;
            w = Clamp(w, MinWidth, MaxWidth);
            h = Clamp(h, MinHeight, MaxHeight);
            var desired = MeasureOverride(new Size(w, h));
            double dw = double.IsNaN(Width) ? desired.Width : Width;
            double dh = double.IsNaN(Height) ? desired.Height : Height;
            dw = Clamp(dw, MinWidth, MaxWidth);
            dh = Clamp(dh, MinHeight, MaxHeight);
            dw += m.Left + m.Right;
            dh += m.Top + m.Bottom;
            return new Size(Math.Min(dw, availableSize.Width), Math.Min(dh, availableSize.Height));
        }

        internal override void ArrangeCore(Rect finalRect)
        {
            var m = Margin;
            double slotW = Math.Max(0, finalRect.Width - m.Left - m.Right);
            double slotH = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double unclippedW = Math.Max(0, desiredSize.Width - m.Left - m.Right);
            double unclippedH = Math.Max(0, desiredSize.Height - m.Top - m.Bottom);
            double w = HorizontalAlignment == HorizontalAlignment.Stretch ? slotW : Math.Min(slotW, unclippedW);
            double h = VerticalAlignment == VerticalAlignment.Stretch ? slotH : Math.Min(slotH, unclippedH);
            if (!double.IsNaN(Width)) w = Width;
            if (!double.IsNaN(Height)) h = Height;
            w = Clamp(w, MinWidth, MaxWidth);
            h = Clamp(h, MinHeight, MaxHeight);
            var size = ArrangeOverride(new Size(w, h));
            double x = finalRect.X + m.Left, y = finalRect.Y + m.Top;
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Center: case HorizontalAlignment.Stretch: x += (slotW - size.Width) / 2 > 0 ? (slotW - size.Width) / 2 : 0; break;
                case HorizontalAlignment.Right: x += slotW - size.Width; break;
            }
            switch (VerticalAlignment)
            {
                case VerticalAlignment.Center: case VerticalAlignment.Stretch: y += (slotH - size.Height) / 2 > 0 ? (slotH - size.Height) / 2 : 0; break;
                case VerticalAlignment.Bottom: y += slotH - size.Height; break;
            }
            renderSize = size;
            visualOffset = new Point(x, y);
        }
    }

    /// <summary>
    /// This stub's Style carries only TargetType, with no Setters or BasedOn, so assigning it to an
    /// element changes none of that element's property values, unlike Silverlight, where setting
    /// Style applies the style's setters to the element.
    /// </summary>
    public class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
    }
}
