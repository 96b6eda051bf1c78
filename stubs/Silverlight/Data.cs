// Stand-in for Silverlight data binding: a path against the inherited DataContext (or an explicit
// Source), updated on PropertyChanged, and carried back to the source in TwoWay mode.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Carries fewer members than Silverlight's Binding, which also has RelativeSource,
    /// StringFormat, TargetNullValue and validation flags; only these members are read here.
    /// </summary>
    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public object Source { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
    }

    public class BindingExpression
    {
        private readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        private readonly HashSet<string> watchedNames = new HashSet<string>();
        private object leafSource;
        private PropertyInfo leafProperty;
        internal bool Updating;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            Target = target;
            TargetProperty = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; }
        public object DataItem { get; private set; }
        internal DependencyObject Target { get; }
        internal DependencyProperty TargetProperty { get; }

        private object ResolveSource()
        {
            if (ParentBinding.Source != null)
                return ParentBinding.Source;
            var fe = Target as FrameworkElement;
            if (ParentBinding.ElementName != null)
                return fe?.FindName(ParentBinding.ElementName);
            return fe?.DataContext;
        }

        /// <summary>Reads the path from the source again and writes the result into the target.</summary>
        internal void Refresh()
        {
            Unwatch();
            object value = DataItem = ResolveSource();
            leafSource = null;
            leafProperty = null;
            string path = ParentBinding.Path?.Path;
            bool ok = value != null || string.IsNullOrEmpty(path);
            if (!string.IsNullOrEmpty(path) && path != ".")
            {
                // Splits the path only on dots, so indexers such as [0] and attached properties
                // such as (Grid.Row) are not resolved here, though Silverlight property paths
                // accept both; such a part is not found and gives the fallback value.
                foreach (string part in path.Split('.'))
                {
                    if (value == null) { ok = false; break; }
                    if (value is INotifyPropertyChanged npc && ParentBinding.Mode != BindingMode.OneTime)
                    {
                        npc.PropertyChanged += Source_PropertyChanged;
                        watched.Add(npc);
                        watchedNames.Add(part);
                    }
                    var pi = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                    if (pi == null) { ok = false; break; }
                    leafSource = value;
                    leafProperty = pi;
                    value = pi.GetValue(value, null);
                }
            }
            if (!ok)
                value = ParentBinding.FallbackValue ?? TargetProperty.DefaultValue;
            else if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.Convert(value, TargetProperty.PropertyType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            value = ConvertTo(value, TargetProperty.PropertyType);
            Updating = true;
            try { Target.SetLocal(TargetProperty, value); }
            finally { Updating = false; }
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || watchedNames.Contains(e.PropertyName))
                Refresh();
        }

        /// <summary>Writes the target's value back to the source property (TwoWay).</summary>
        internal void UpdateSource()
        {
            // Runs on every local set of a TwoWay target, so the source gets the value at once;
            // Silverlight's TextBox.Text waits for lost focus by default instead.
            if (leafProperty == null || !leafProperty.CanWrite)
                return;
            object value = Target.GetValue(TargetProperty);
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.ConvertBack(value, leafProperty.PropertyType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            Updating = true;
            try { leafProperty.SetValue(leafSource, ConvertTo(value, leafProperty.PropertyType), null); }
            finally { Updating = false; }
        }

        internal void Detach()
        {
            Unwatch();
        }

        private void Unwatch()
        {
            foreach (var npc in watched)
                npc.PropertyChanged -= Source_PropertyChanged;
            watched.Clear();
            watchedNames.Clear();
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
                return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is string s)
                return Markup.XamlValues.Convert(s, type);
            if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal)))
                return System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            return value;
        }
    }
}
