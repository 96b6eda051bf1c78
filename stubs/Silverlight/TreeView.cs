// Stand-in for the Silverlight SDK TreeView and TreeViewItem, and the Toolkit's TreeViewExtensions:
// a container per item (nested through HierarchicalDataTemplate), expansion, and one selected item.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using SilverlightStandIn;

namespace System.Windows.Controls
{
    /// <summary>Items with a header shown above them.</summary>
    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), new PropertyMetadata((d, e) => ((HeaderedItemsControl)d).UpdateHeader()));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedItemsControl), new PropertyMetadata((d, e) => ((HeaderedItemsControl)d).UpdateHeader()));

        private readonly ContentHost header;

        public HeaderedItemsControl() { header = new ContentHost(this); }

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public DataTemplate HeaderTemplate { get { return (DataTemplate)GetValue(HeaderTemplateProperty); } set { SetValue(HeaderTemplateProperty, value); } }

        private void UpdateHeader() { header.Update(Header, HeaderTemplate); }

        internal UIElement HeaderVisual { get { return header.Visual; } }

        /// <summary>Whether the items are shown under the header.</summary>
        internal virtual bool ShowsItems { get { return true; } }

        internal override IEnumerable<UIElement> TreeChildren
        {
            get { return header.Children.Concat(ShowsItems ? Containers : Enumerable.Empty<UIElement>()); }
        }

        internal IEnumerable<UIElement> AllContainers { get { return Containers; } }

        protected override Size MeasureOverride(Size availableSize)
        {
            double w = 0, h = 0;
            foreach (var child in TreeChildren)
            {
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                w = Math.Max(w, child.DesiredSize.Width + (child == HeaderVisual ? 0 : 16));
                h += child.DesiredSize.Height;
            }
            return new Size(w, h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double y = 0;
            foreach (var child in TreeChildren)
            {
                double indent = child == HeaderVisual ? 0 : 16;
                child.Arrange(new Rect(indent, y, Math.Max(0, finalSize.Width - indent), child.DesiredSize.Height));
                y += child.DesiredSize.Height;
            }
            return finalSize;
        }
    }

    public class TreeViewItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeViewItem), new PropertyMetadata((d, e) => ((TreeViewItem)d).OnExpandedChanged((bool)e.NewValue)));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TreeViewItem), new PropertyMetadata((d, e) => ((TreeViewItem)d).OnSelectedChanged((bool)e.NewValue)));

        public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        public event RoutedEventHandler Expanded;
        public event RoutedEventHandler Collapsed;
        public event RoutedEventHandler Selected;
        public event RoutedEventHandler Unselected;

        internal override bool ShowsItems { get { return IsExpanded; } }

        internal TreeView ParentTreeView
        {
            get
            {
                for (var el = parent; el != null; el = el.parent)
                    if (el is TreeView view)
                        return view;
                return null;
            }
        }

        private void OnExpandedChanged(bool expanded)
        {
            Tree.Changed();
            (expanded ? Expanded : Collapsed)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        private void OnSelectedChanged(bool selected)
        {
            ParentTreeView?.ContainerSelected(this, selected);
            (selected ? Selected : Unselected)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>A click on the item selects it; a double click also opens or closes it.</summary>
        internal override void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (routedEvent == MouseLeftButtonDownEvent && !e.handled && IsEnabled)
            {
                IsSelected = true;
                if (((Input.MouseButtonEventArgs)e).ClickCount > 1)
                    IsExpanded = !IsExpanded;
                e.handled = true;
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is TreeViewItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new TreeViewItem(); }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            TreeView.Prepare(element, item, ItemTemplate);
        }
    }

    public class TreeView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeView), null);
        private TreeViewItem selected;

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } }
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is TreeViewItem; }
        protected override DependencyObject GetContainerForItemOverride() { return new TreeViewItem(); }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            Prepare(element, item, ItemTemplate);
        }

        /// <summary>The item becomes the header; a hierarchical template also gives the children and their template.</summary>
        internal static void Prepare(DependencyObject element, object item, DataTemplate template)
        {
            var container = (TreeViewItem)element;
            if (container == item)
                return;
            container.DataContext = item;
            container.HeaderTemplate = template;
            container.Header = item;
            if (template is HierarchicalDataTemplate hierarchical)
            {
                container.ItemTemplate = hierarchical.ItemTemplate ?? hierarchical;
                // Only the Path of the template's ItemsSource binding is carried over, always as
                // OneWay, and it replaces any ItemsSource the container already had. Silverlight's
                // HeaderedItemsControl copies the binding's Converter, Source, Mode and other
                // settings, and binds only while the container's ItemsSource is still unset.
                if (hierarchical.ItemsSource != null)
                    container.SetBinding(ItemsSourceProperty, new Binding { Path = hierarchical.ItemsSource.Path, Mode = BindingMode.OneWay });
            }
        }

        internal void ContainerSelected(TreeViewItem item, bool isSelected)
        {
            object old = SelectedItem;
            if (isSelected)
            {
                if (selected == item)
                    return;
                var previous = selected;
                selected = item;
                if (previous != null)
                    previous.IsSelected = false;
            }
            else if (selected == item)
                selected = null;
            else
                return;
            object now = selected == null ? null : ItemOf(selected);
            SetValue(SelectedItemProperty, now);
            SelectedItemChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(old, now) { OriginalSource = this });
        }

        internal static object ItemOf(TreeViewItem container)
        {
            var owner = container.parent as ItemsControl;
            return owner?.ItemContainerGenerator.ItemFromContainer(container) ?? container;
        }

        /// <summary>Every item container of the tree, depth first.</summary>
        internal IEnumerable<TreeViewItem> AllItems()
        {
            var stack = new Stack<TreeViewItem>(Containers.OfType<TreeViewItem>().Reverse());
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                yield return item;
                foreach (var child in item.AllContainers.OfType<TreeViewItem>().Reverse())
                    stack.Push(child);
            }
        }
    }

    /// <summary>The Toolkit's helpers for finding and selecting item containers.</summary>
    public static class TreeViewExtensions
    {
        public static TreeViewItem GetContainerFromItem(this TreeView view, object item)
        {
            return view.AllItems().FirstOrDefault(c => Equals(TreeView.ItemOf(c), item));
        }

        public static object GetItem(this TreeViewItem item) { return TreeView.ItemOf(item); }

        public static TreeViewItem GetParentTreeViewItem(this TreeViewItem item) { return item.parent as TreeViewItem; }

        public static TreeViewItem GetSelectedContainer(this TreeView view) { return view.AllItems().FirstOrDefault(c => c.IsSelected); }

        public static void SetSelectedContainer(this TreeView view, TreeViewItem item)
        {
            if (item == null)
                view.ClearSelection();
            else
                item.IsSelected = true;
        }

        public static void ClearSelection(this TreeView view)
        {
            foreach (var item in view.AllItems().Where(c => c.IsSelected).ToList())
                item.IsSelected = false;
        }

        public static IEnumerable<TreeViewItem> GetContainers(this TreeView view) { return view.AllItems(); }

        public static void ExpandAll(this TreeView view)
        {
            foreach (var item in view.AllItems().ToList())
                item.IsExpanded = true;
        }
    }
}
