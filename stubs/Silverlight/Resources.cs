// Stand-in for Silverlight's ResourceDictionary, the namespaces the parts name only in "using" lines,
// and the text view of the window that the host prints for "show".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace System.Windows
{
    /// <summary>Resources by key, in the order they were added; enumerated as DictionaryEntry.</summary>
    public class ResourceDictionary : DependencyObject, IDictionary
    {
        private readonly List<object> keys = new List<object>();
        private readonly Dictionary<object, object> values = new Dictionary<object, object>();
        internal FrameworkElement Owner;

        public object this[object key]
        {
            get { return values.TryGetValue(key, out var v) ? v : null; }
            set { if (!values.ContainsKey(key)) keys.Add(key); values[key] = value; Adopt(value); }
        }

        public void Add(object key, object value)
        {
            if (values.ContainsKey(key))
                throw new ArgumentException("The resource key " + key + " is already used.");
            keys.Add(key);
            values[key] = value;
            Adopt(value);
        }

        private void Adopt(object value)
        {
            if (value is Storyboard sb && sb.ScopeOwner == null)
                sb.ScopeOwner = Owner;
        }

        public bool Contains(object key) { return values.ContainsKey(key); }
        public void Remove(object key) { if (values.Remove(key)) keys.Remove(key); }
        public void Clear() { keys.Clear(); values.Clear(); }
        public int Count { get { return keys.Count; } }
        public ICollection Keys { get { return keys.ToArray(); } }
        public ICollection Values { get { return keys.Select(k => values[k]).ToArray(); } }
        public bool IsFixedSize { get { return false; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }
        public void CopyTo(Array array, int index) { foreach (DictionaryEntry e in this) array.SetValue(e, index++); }

        public IDictionaryEnumerator GetEnumerator()
        {
            return keys.Select(k => new DictionaryEntry(k, values[k])).ToList().AsDictionaryEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal static class DictionaryEnumeratorExtensions
    {
        private sealed class Enumerator : IDictionaryEnumerator
        {
            private readonly List<DictionaryEntry> entries;
            private int i = -1;
            internal Enumerator(List<DictionaryEntry> entries) { this.entries = entries; }
            public DictionaryEntry Entry { get { return entries[i]; } }
            public object Key { get { return Entry.Key; } }
            public object Value { get { return Entry.Value; } }
            public object Current { get { return Entry; } }
            public bool MoveNext() { return ++i < entries.Count; }
            public void Reset() { i = -1; }
        }

        internal static IDictionaryEnumerator AsDictionaryEnumerator(this List<DictionaryEntry> entries) { return new Enumerator(entries); }
    }
}

namespace System.Windows.Ink
{
    public class Stroke : DependencyObject { }
}

namespace System.Windows.Automation.Peers
{
    public abstract class AutomationPeer : DependencyObject { }
}

namespace System.Runtime.InteropServices.Automation
{
    public static class AutomationFactory
    {
        /// <summary>
        /// This stub always gives false, so code that checks it never takes the COM automation
        /// path. Silverlight reports true for elevated-trust out-of-browser applications where COM
        /// automation is supported.
        /// </summary>
        public static bool IsAvailable { get { return false; } }
    }
}

namespace SilverlightStandIn
{
    /// <summary>The text view of the window: one line per visible element, indented by depth.</summary>
    public static class Printer
    {
        private static string N(double v) { return double.IsNaN(v) ? "NaN" : Math.Round(v, 1).ToString(CultureInfo.InvariantCulture); }

        public static string Describe()
        {
            var sb = new StringBuilder();
            foreach (var root in Screen.Roots.ToArray())
                Describe(root, 0, sb);
            return sb.ToString();
        }

        private static void Describe(UIElement element, int depth, StringBuilder sb)
        {
            if (element.Visibility != Visibility.Visible)
                return;
            // The text a content control shows is printed on the control's own line.
            if (element is TextBlock && element.parent is ContentControl owner && owner.Content is string)
                return;
            sb.Append(new string(' ', depth * 2)).Append(Line(element)).Append('\n');
            foreach (var child in element.TreeChildren.ToArray())
                Describe(child, depth + 1, sb);
        }

        /// <summary>Type, x:Name, what it shows, then position in the window and size.</summary>
        public static string Line(UIElement element)
        {
            var parts = new List<string> { element.GetType().Name };
            if (element is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name))
                parts.Add("#" + fe.Name);
            string text = Input.ShownText(element);
            if (text != null)
                parts.Add("\"" + text.Replace("\n", "\\n") + "\"");
            switch (element)
            {
                case Image image when image.Source != null:
                    parts.Add("source=" + image.Source);
                    break;
                case ToggleButton toggle:
                    parts.Add("checked=" + (toggle.IsChecked?.ToString() ?? "null"));
                    break;
                case Selector selector when selector.SelectedItem != null:
                    parts.Add("selected=" + (selector.SelectedItem is ContentControl cc ? cc.Content : selector.SelectedItem));
                    break;
            }
            if (element.Opacity < 1)
                parts.Add("opacity=" + N(element.Opacity));
            if (element is FrameworkElement f && ToolTipService.GetToolTip(f) is ToolTip tip && tip.Content != null)
                parts.Add("tooltip=\"" + tip.Content + "\"");
            var m = element.TransformToRoot();
            var topLeft = m.Transform(new Point(0, 0));
            var bottomRight = m.Transform(new Point(element.RenderSize.Width, element.RenderSize.Height));
            parts.Add("at " + N(topLeft.X) + "," + N(topLeft.Y) + " size " + N(bottomRight.X - topLeft.X) + "x" + N(bottomRight.Y - topLeft.Y));
            return string.Join(" ", parts);
        }
    }
}
