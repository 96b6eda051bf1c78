// Stand-in for the Silverlight controls: Control, ContentControl, UserControl, buttons, check boxes,
// text box, items controls (ListBox, ComboBox) with generated item containers, scroll viewer, tool
// tips, popups, templates and the visual state manager.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SilverlightStandIn;

namespace System.Windows.Controls
{
    public class ControlTemplate : DependencyObject
    {
        public Type TargetType { get; set; }
    }

    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), null);
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, (d, e) => ((Control)d).IsEnabledChanged?.Invoke(d, e)));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);

        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
        public int TabIndex { get { return (int)GetValue(TabIndexProperty); } set { SetValue(TabIndexProperty, value); } }
        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        /// <summary>Takes the keyboard focus: key input goes to this control and bubbles up from it.</summary>
        public bool Focus()
        {
            // In this stub only IsEnabled and Visibility are checked and no focus events are
            // raised here, whereas Silverlight also refuses focus when IsTabStop is false.
            if (!IsEnabled || Visibility != Visibility.Visible)
                return false;
            FocusManager.Focused = this;
            return true;
        }

        public virtual void OnApplyTemplate() { }
        /// <summary>
        /// Always false in this stub, and no visual tree is built from Template, whereas
        /// Silverlight builds the template's tree and returns true when it creates one.
        /// </summary>
        protected bool ApplyTemplate() { return false; }
        /// <summary>
        /// Looks the name up with FindName in the element's own name scope, since this stub builds
        /// no template tree to search as Silverlight does.
        /// </summary>
        protected DependencyObject GetTemplateChild(string childName) { return FindName(childName) as DependencyObject; }
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public static class FocusManager
    {
        internal static Control Focused;
        public static object GetFocusedElement() { return Focused; }
    }

    /// <summary>Shows its content: an element as it is, other content through ContentTemplate, or as text.</summary>
    internal sealed class ContentHost
    {
        private readonly FrameworkElement owner;
        internal UIElement Visual;

        internal ContentHost(FrameworkElement owner) { this.owner = owner; }

        internal void Update(object content, DataTemplate template)
        {
            if (Visual != null)
            {
                owner.RemoveChild(Visual);
                Visual = null;
            }
            if (content is UIElement element)
                Visual = element;
            else if (template != null)
            {
                var root = template.LoadContent() as FrameworkElement;
                if (root != null)
                    root.DataContext = content;
                Visual = root;
            }
            else if (content != null)
                Visual = new TextBlock { Text = Convert.ToString(content, Globalization.CultureInfo.CurrentCulture) };
            owner.AddChild(Visual);
        }

        internal IEnumerable<UIElement> Children { get { if (Visual != null) yield return Visual; } }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata((d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata((d, e) => ((ContentControl)d).host.Update(((ContentControl)d).Content, (DataTemplate)e.NewValue)));

        /// <summary>
        /// In this stub the content is added straight as a child of the control, with no template
        /// or ContentPresenter between them as Silverlight's default template would place.
        /// </summary>
        private readonly ContentHost host;

        public ContentControl() { host = new ContentHost(this); }

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        protected virtual void OnContentChanged(object oldContent, object newContent) { host.Update(newContent, ContentTemplate); }

        internal UIElement ContentVisual { get { return host.Visual; } }
        internal override IEnumerable<UIElement> TreeChildren { get { return host.Children; } }
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata((d, e) => ((ContentPresenter)d).Refresh()));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata((d, e) => ((ContentPresenter)d).Refresh()));

        private readonly ContentHost host;

        public ContentPresenter() { host = new ContentHost(this); }

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        private void Refresh() { host.Update(Content, ContentTemplate); }

        internal override IEnumerable<UIElement> TreeChildren { get { return host.Children; } }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(OnContentChanged));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = (UserControl)d;
            uc.RemoveChild(e.OldValue as UIElement);
            uc.AddChild(e.NewValue as UIElement);
        }

        internal override IEnumerable<UIElement> TreeChildren { get { if (Content != null) yield return Content; } }
    }

    public enum ClickMode { Release, Press, Hover }

    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), null);
        private bool pressed;

        public ClickMode ClickMode { get { return (ClickMode)GetValue(ClickModeProperty); } set { SetValue(ClickModeProperty, value); } }
        public bool IsPressed { get { return pressed; } }
        public event RoutedEventHandler Click;

        /// <summary>A button takes the left button: the press and the release are handled here, and the release clicks.</summary>
        internal override void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (!IsEnabled || e.handled)
                return;
            // In this stub only the left mouse button press and release can click, so
            // ClickMode.Hover never clicks and Space or Enter do nothing, whereas Silverlight
            // clicks on mouse enter for Hover and on those keys for a focused button.
            if (routedEvent == MouseLeftButtonDownEvent)
            {
                e.handled = true;
                pressed = true;
                if (ClickMode == ClickMode.Press)
                    OnClick();
            }
            else if (routedEvent == MouseLeftButtonUpEvent && pressed)
            {
                e.handled = true;
                pressed = false;
                if (ClickMode == ClickMode.Release)
                    OnClick();
            }
        }

        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
                Browser.HtmlPage.Window.Navigate(NavigateUri, TargetName);
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) => ((TextBox)d).TextChanged?.Invoke(d, new TextChangedEventArgs { OriginalSource = d })));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBox), new PropertyMetadata(TextAlignment.Left));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value ?? ""); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public bool AcceptsReturn { get; set; }
        public int MaxLength { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public string SelectedText { get { return Text.Substring(Math.Min(SelectionStart, Text.Length), Math.Min(SelectionLength, Math.Max(0, Text.Length - SelectionStart))); } }
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        public void SelectAll() { Select(0, Text.Length); }

        public event TextChangedEventHandler TextChanged;

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = TextBlock.MeasureText(Text, FontSize, TextWrapping, availableSize.Width);
            // In this stub a fixed 8 by 6 allowance stands in for the template's border and
            // padding; Padding and BorderThickness are not read, as they would be through
            // Silverlight's template.
            return new Size(size.Width + 8, size.Height + 6);
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }

        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// In this stub the viewport is the whole render size, with no room taken by scroll bars,
        /// whereas Silverlight's viewport excludes a visible bar.
        /// </summary>
        public double ViewportWidth { get { return RenderSize.Width; } }
        public double ViewportHeight { get { return RenderSize.Height; } }
        public double ExtentWidth { get { return ContentVisual?.DesiredSize.Width ?? 0; } }
        public double ExtentHeight { get { return ContentVisual?.DesiredSize.Height ?? 0; } }
        public double ScrollableWidth { get { return Math.Max(0, ExtentWidth - ViewportWidth); } }
        public double ScrollableHeight { get { return Math.Max(0, ExtentHeight - ViewportHeight); } }

        public Visibility ComputedHorizontalScrollBarVisibility { get { return Computed(HorizontalScrollBarVisibility, ScrollableWidth); } }
        public Visibility ComputedVerticalScrollBarVisibility { get { return Computed(VerticalScrollBarVisibility, ScrollableHeight); } }

        private static Visibility Computed(ScrollBarVisibility v, double scrollable)
        {
            return v == ScrollBarVisibility.Visible || (v == ScrollBarVisibility.Auto && scrollable > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ScrollToVerticalOffset(double offset) { VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight)); Layout.Invalidate(); }
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = Math.Max(0, Math.Min(offset, ScrollableWidth)); Layout.Invalidate(); }

        protected override Size MeasureOverride(Size availableSize)
        {
            var content = ContentVisual;
            if (content == null)
                return new Size(0, 0);
            double w = HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Width : double.PositiveInfinity;
            double h = VerticalScrollBarVisibility == ScrollBarVisibility.Disabled ? availableSize.Height : double.PositiveInfinity;
            content.Measure(new Size(w, h));
            return new Size(Math.Min(content.DesiredSize.Width, availableSize.Width), Math.Min(content.DesiredSize.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var content = ContentVisual;
            if (content != null)
            {
                var d = content.DesiredSize;
                content.Arrange(new Rect(-HorizontalOffset, -VerticalOffset, Math.Max(d.Width, finalSize.Width), Math.Max(d.Height, finalSize.Height)));
            }
            return finalSize;
        }
    }

    public enum PlacementMode { Bottom, Right, Mouse, Left, Top }

    /// <summary>A tool tip: it is not part of the tree; ToolTipService ties it to its owner.</summary>
    public class ToolTip : ContentControl
    {
        /// <summary>
        /// In this stub nothing opens the tip on mouse hover; IsOpen changes only when code sets
        /// it, unlike Silverlight, which opens tool tips by itself after a hover delay.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ToolTip), null);
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public PlacementMode Placement { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        internal FrameworkElement Owner;

        internal override DependencyObject InheritanceParent { get { return Owner; } }
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), new PropertyMetadata(OnToolTipChanged));
        public static readonly DependencyProperty PlacementProperty = DependencyProperty.RegisterAttached("Placement", typeof(PlacementMode), typeof(ToolTipService), null);

        public static object GetToolTip(DependencyObject element) { return element.GetValue(ToolTipProperty); }
        public static void SetToolTip(DependencyObject element, object value) { element.SetValue(ToolTipProperty, value); }
        public static PlacementMode GetPlacement(DependencyObject element) { return (PlacementMode)element.GetValue(PlacementProperty); }
        public static void SetPlacement(DependencyObject element, PlacementMode value) { element.SetValue(PlacementProperty, value); }

        private static void OnToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ToolTip tip)
                tip.Owner = d as FrameworkElement;
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public sealed class ItemCollection : ObservableCollection<object> { }

    public class ItemContainerGenerator
    {
        private readonly ItemsControl owner;
        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        public DependencyObject ContainerFromItem(object item)
        {
            int i = owner.ItemList.IndexOf(item);
            return i < 0 || i >= owner.Containers.Count ? null : owner.Containers[i];
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int i = owner.Containers.IndexOf(container as UIElement);
            return i < 0 ? null : owner.ItemList[i];
        }

        public DependencyObject ContainerFromIndex(int index) { return index >= 0 && index < owner.Containers.Count ? owner.Containers[index] : null; }
        public int IndexFromContainer(DependencyObject container) { return owner.Containers.IndexOf(container as UIElement); }
    }

    /// <summary>Shows Items (or ItemsSource) through one container per item, stacked as a StackPanel does.</summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata((d, e) => ((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata((d, e) => ((ItemsControl)d).Regenerate()));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);

        internal readonly List<UIElement> Containers = new List<UIElement>();
        internal List<object> ItemList = new List<object>();

        public ItemsControl()
        {
            Items = new ItemCollection();
            // While ItemsSource is set, changes to Items are silently ignored in this stub,
            // whereas Silverlight throws InvalidOperationException when Items is changed while
            // ItemsSource is in use.
            Items.CollectionChanged += (s, e) => { if (ItemsSource == null) Regenerate(); };
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }
        public ItemContainerGenerator ItemContainerGenerator { get; }
        /// <summary>
        /// Not a Silverlight property: it picks the stacking direction in this stub in place of an
        /// ItemsPanel.
        /// </summary>
        public Orientation ItemsOrientation { get; set; }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldNcc)
                oldNcc.CollectionChanged -= Source_CollectionChanged;
            if (newValue is INotifyCollectionChanged ncc)
                ncc.CollectionChanged += Source_CollectionChanged;
            Regenerate();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { Regenerate(); }

        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }
        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item)
                return;
            var template = ItemTemplate;
            object content = item;
            if (template == null && !string.IsNullOrEmpty(DisplayMemberPath) && item != null)
                content = item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item, null);
            if (element is FrameworkElement fe)
                fe.DataContext = item;
            if (element is ContentPresenter cp)
            {
                cp.ContentTemplate = template;
                cp.Content = content;
            }
            else if (element is ContentControl cc)
            {
                cc.ContentTemplate = template;
                cc.Content = content;
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        /// <summary>Builds the containers again for the current items.</summary>
        internal void Regenerate()
        {
            for (int i = 0; i < Containers.Count; i++)
            {
                ClearContainerForItemOverride(Containers[i], ItemList[i]);
                RemoveChild(Containers[i]);
            }
            Containers.Clear();
            ItemList = (ItemsSource ?? Items).Cast<object>().ToList();
            foreach (var item in ItemList)
            {
                var container = (UIElement)(IsItemItsOwnContainerOverride(item) ? item : GetContainerForItemOverride());
                Containers.Add(container);
                AddChild(container);
                PrepareContainerForItemOverride(container, item);
            }
            // In this stub every change rebuilds all containers and reports a Reset, whereas
            // Silverlight reports Add, Remove and Replace changes and keeps existing containers.
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        internal override IEnumerable<UIElement> TreeChildren { get { return Containers; } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = ItemsOrientation == Orientation.Horizontal;
            double along = 0, across = 0;
            foreach (var c in Containers)
            {
                c.Measure(horizontal ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity));
                along += horizontal ? c.DesiredSize.Width : c.DesiredSize.Height;
                across = Math.Max(across, horizontal ? c.DesiredSize.Height : c.DesiredSize.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = ItemsOrientation == Orientation.Horizontal;
            double offset = 0;
            foreach (var c in Containers)
            {
                if (horizontal)
                {
                    c.Arrange(new Rect(offset, 0, c.DesiredSize.Width, finalSize.Height));
                    offset += c.DesiredSize.Width;
                }
                else
                {
                    c.Arrange(new Rect(0, offset, finalSize.Width, c.DesiredSize.Height));
                    offset += c.DesiredSize.Height;
                }
            }
            return finalSize;
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), null);
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        internal Selector Owner { get { return parent as Selector; } }

        /// <summary>A click on an item selects it in its list.</summary>
        internal override void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (routedEvent == MouseLeftButtonDownEvent && !e.handled && IsEnabled && Owner != null)
            {
                Owner.SelectContainer(this);
                e.handled = true;
            }
        }
    }

    public class ComboBoxItem : ListBoxItem { }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata((d, e) => ((Selector)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1));
        private int pendingIndex = -1;
        private bool changing;

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }

        /// <summary>An index past the items (as when XAML sets it before the items) is kept until the items arrive.</summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                if (value >= 0 && value >= ItemList.Count)
                {
                    pendingIndex = value;
                    return;
                }
                SelectedItem = value < 0 ? null : ItemList[value];
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal void SelectContainer(ListBoxItem container)
        {
            SelectedItem = ItemContainerGenerator.ItemFromContainer(container);
        }

        private void OnSelectedItemChanged(object oldItem, object newItem)
        {
            if (changing)
                return;
            changing = true;
            MarkSelected();
            changing = false;
            OnSelectionChanged(oldItem, newItem);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldItem == null ? new object[0] : new[] { oldItem }, newItem == null ? new object[0] : new[] { newItem }) { OriginalSource = this });
        }

        internal virtual void OnSelectionChanged(object oldItem, object newItem) { }

        protected override void OnItemsChanged(Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (pendingIndex >= 0 && pendingIndex < ItemList.Count)
            {
                int index = pendingIndex;
                pendingIndex = -1;
                SelectedIndex = index;
            }
            else if (SelectedItem != null && !ItemList.Contains(SelectedItem))
                SelectedItem = null;
            else if (SelectedItem != null)
                MarkSelected();
        }

        /// <summary>Gives the selected item's container IsSelected (the others lose it) and sets SelectedIndex.</summary>
        private void MarkSelected()
        {
            for (int i = 0; i < Containers.Count; i++)
                if (Containers[i] is ListBoxItem item)
                    item.IsSelected = Equals(ItemList[i], SelectedItem);
            SetValue(SelectedIndexProperty, ItemList.IndexOf(SelectedItem));
        }
    }

    /// <summary>Shows its child over the page while open; the child's parent stays the popup.</summary>
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } set { SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } set { SetValue(VerticalOffsetProperty, value); } }

        public event EventHandler Opened;
        public event EventHandler Closed;

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            popup.RemoveChild(e.OldValue as UIElement);
            popup.AddChild(e.NewValue as UIElement);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            bool open = (bool)e.NewValue;
            if (popup.parent == null)
            {
                if (open) Screen.Attach(popup);
                else Screen.Detach(popup);
            }
            Tree.Changed();
            if (open) popup.Opened?.Invoke(popup, EventArgs.Empty);
            else popup.Closed?.Invoke(popup, EventArgs.Empty);
        }

        internal override IEnumerable<UIElement> TreeChildren { get { if (IsOpen && Child != null) yield return Child; } }

        protected override Size MeasureOverride(Size availableSize)
        {
            Child?.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var child = Child;
            child?.Arrange(new Rect(HorizontalOffset, VerticalOffset, child.DesiredSize.Width, child.DesiredSize.Height));
            return finalSize;
        }
    }

    public abstract class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).OnIsCheckedChanged((bool?)e.NewValue)));
        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public bool IsThreeState { get; set; }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        internal virtual void OnIsCheckedChanged(bool? value)
        {
            // In this stub setting IsChecked to null raises no event, whereas Silverlight raises
            // Indeterminate.
            if (value == true) Checked?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            else if (value == false) Unchecked?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>The check state flips before Click is raised.</summary>
        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle()
        {
            IsChecked = IsChecked == true ? (IsThreeState ? (bool?)null : false) : IsChecked == null ? false : true;
        }
    }
}

namespace System.Windows.Controls
{
    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        protected override void OnToggle()
        {
            if (IsChecked != true)
                IsChecked = true;
        }

        /// <summary>Checking a radio button, by a click or in code, unchecks the others of its group (by GroupName, else by parent).</summary>
        internal override void OnIsCheckedChanged(bool? value)
        {
            base.OnIsCheckedChanged(value);
            if (value != true)
                return;
            var scope = GroupName == null ? parent?.TreeChildren : Tree.LiveElements();
            foreach (var other in (scope ?? Enumerable.Empty<UIElement>()).OfType<RadioButton>())
                if (other != this && other.GroupName == GroupName && (GroupName != null || other.parent == parent))
                    other.IsChecked = false;
        }
    }

    public class ListBox : Selector
    {
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }
        /// <summary>
        /// Does nothing in this stub, whereas Silverlight scrolls the list so that the item is in
        /// view.
        /// </summary>
        public void ScrollIntoView(object item) { }
    }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox), null);
        /// <summary>
        /// Only a stored flag in this stub: setting it shows no drop-down and nothing here opens it
        /// on a click, whereas in Silverlight it opens the list. A selection change sets it to
        /// false.
        /// </summary>
        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }

        /// <summary>What the closed box shows: the content of the selected item's container.</summary>
        public object SelectionBoxItem
        {
            get
            {
                var item = SelectedItem;
                return item is ContentControl cc ? cc.Content : item;
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ComboBoxItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new ComboBoxItem(); }

        internal override void OnSelectionChanged(object oldItem, object newItem) { IsDropDownOpen = false; }
    }

}

namespace System.Windows
{
    /// <summary>A XAML fragment kept unparsed until LoadContent makes a new tree from it, with its own name scope.</summary>
    [ContentProperty("Template")]
    public class DataTemplate : DependencyObject
    {
        internal XElement Xaml;
        internal XamlContext Context;

        public Type DataType { get; set; }

        public DependencyObject LoadContent()
        {
            return Xaml == null ? null : XamlLoader.LoadTemplate(Xaml, Context);
        }
    }

    public class HierarchicalDataTemplate : DataTemplate
    {
        public Binding ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get { return (string)GetValue(FrameworkElement.NameProperty); } }
        public Collections.IList States { get; } = new List<VisualState>();
        public VisualState CurrentState { get; internal set; }
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;
        internal void RaiseChanged(VisualState old, VisualState now) { CurrentStateChanged?.Invoke(this, new VisualStateChangedEventArgs { OldState = old, NewState = now }); }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get { return (string)GetValue(FrameworkElement.NameProperty); } }
        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState OldState { get; internal set; }
        public VisualState NewState { get; internal set; }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(Collections.IList), typeof(VisualStateManager), null);

        public static Collections.IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (Collections.IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
                obj.SetValue(VisualStateGroupsProperty, groups = new List<VisualStateGroup>());
            return groups;
        }

        /// <summary>Moves the group that holds the named state to it, starting the state's storyboard; the groups sit on the control's root element.</summary>
        public static bool GoToState(Controls.Control control, string stateName, bool useTransitions)
        {
            var root = control is Controls.UserControl uc ? uc.Content as FrameworkElement : control;
            if (root == null)
                return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name != stateName)
                        continue;
                    var old = group.CurrentState;
                    if (old == state)
                        return true;
                    // useTransitions is ignored in this stub: the old storyboard stops and the new
                    // one begins at once, whereas Silverlight plays the group's VisualTransitions
                    // between states.
                    old?.Storyboard?.Stop();
                    group.CurrentState = state;
                    if (state.Storyboard != null)
                    {
                        if (state.Storyboard.ScopeOwner == null)
                            state.Storyboard.ScopeOwner = root;
                        state.Storyboard.Begin();
                    }
                    group.RaiseChanged(old, state);
                    return true;
                }
            }
            return false;
        }
    }
}

namespace System.Windows.Input
{
    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }
        internal string Name { get; }
        public override string ToString() { return Name; }
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor Hand = new Cursor("Hand");
        public static readonly Cursor None = new Cursor("None");
        public static readonly Cursor IBeam = new Cursor("IBeam");
        public static readonly Cursor Wait = new Cursor("Wait");
        public static readonly Cursor SizeNS = new Cursor("SizeNS");
        public static readonly Cursor SizeWE = new Cursor("SizeWE");
        public static readonly Cursor Stylus = new Cursor("Stylus");
        public static readonly Cursor Eraser = new Cursor("Eraser");
    }
}
