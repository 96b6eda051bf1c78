// Stand-in for the Silverlight property system: dependency properties with defaults, change
// callbacks, an animation layer over the local value, inherited values and bindings.
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        internal bool HasDefault;
        private object defaultValue;

        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; HasDefault = true; }
        }

        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public struct DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        internal string Name;
        internal Type PropertyType;
        internal Type OwnerType;
        internal PropertyMetadata Metadata;
        internal bool Inherits;
        internal bool AffectsLayout = true;

        /// <summary>Properties that change only how an element is drawn, not its size or place: setting them starts no layout pass.</summary>
        private static readonly HashSet<string> RenderOnly = new HashSet<string>
        {
            "Opacity", "IsHitTestVisible", "RenderTransform", "RenderTransformOrigin", "Effect", "Clip", "Cursor", "Tag",
            "ZIndex", "Foreground", "Background", "BorderBrush", "Fill", "Stroke", "ToolTip", "TextHintingMode",
        };

        private DependencyProperty() { }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(name, propertyType, ownerType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(name, propertyType, ownerType, defaultMetadata);
        }

        internal static DependencyProperty Add(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool inherits = false)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = metadata, Inherits = inherits, AffectsLayout = !RenderOnly.Contains(name) };
            Dictionary<string, DependencyProperty> byName;
            if (!registry.TryGetValue(ownerType, out byName))
                registry[ownerType] = byName = new Dictionary<string, DependencyProperty>();
            // A repeated registration of the same name and owner is tolerated; the first one stays findable by name.
            if (!byName.ContainsKey(name))
                byName[name] = dp;
            return dp;
        }

        /// <summary>Finds a property by name on the type or one of its base types.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                Dictionary<string, DependencyProperty> byName;
                if (registry.TryGetValue(t, out byName) && byName.TryGetValue(name, out var dp))
                    return dp;
            }
            return null;
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.HasDefault)
                    return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> local = new Dictionary<DependencyProperty, object>();
        private Dictionary<DependencyProperty, object> animated;
        internal List<BindingExpression> bindings;

        internal BindingExpression FindBinding(DependencyProperty dp)
        {
            return bindings?.Find(b => b.TargetProperty == dp);
        }

        public Dispatcher Dispatcher { get { return Dispatcher.Main; } }

        /// <summary>
        /// Always true here, unlike Silverlight, which gives false on a thread other than the one
        /// that owns the dispatcher.
        /// </summary>
        public bool CheckAccess() { return true; }

        /// <summary>The element whose values this one inherits (its parent in the tree).</summary>
        internal virtual DependencyObject InheritanceParent { get { return null; } }

        /// <summary>The objects that inherit values from this one.</summary>
        internal virtual IEnumerable<DependencyObject> InheritanceChildren { get { yield break; } }

        /// <summary>
        /// Looks only at animated, local, inherited and default values; Silverlight also ranks
        /// style and template values between the local and inherited ones.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (animated != null && animated.TryGetValue(dp, out value))
                return value;
            if (local.TryGetValue(dp, out value))
                return value;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null)
                    return parent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            var b = FindBinding(dp);
            if (b != null)
                return b;
            return local.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        internal bool HasLocalValue(DependencyProperty dp) { return local.ContainsKey(dp); }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (value is Binding binding && dp.PropertyType != typeof(Binding) && this is FrameworkElement fe)
            {
                fe.SetBinding(dp, binding);
                return;
            }
            BindingExpression expression = FindBinding(dp);
            if (expression != null && !expression.Updating)
            {
                // A local value replaces a one-way binding; a two-way binding stays and carries the value back.
                if (expression.ParentBinding.Mode != BindingMode.TwoWay)
                {
                    bindings.Remove(expression);
                    expression.Detach();
                    expression = null;
                }
            }
            SetLocal(dp, value);
            if (expression != null && !expression.Updating)
                expression.UpdateSource();
        }

        internal void SetLocal(DependencyProperty dp, object value)
        {
            value = Coerce(dp, value);
            object old = GetValue(dp);
            local[dp] = value;
            Notify(dp, old);
        }

        public void ClearValue(DependencyProperty dp)
        {
            var expression = FindBinding(dp);
            if (expression != null)
            {
                bindings.Remove(expression);
                expression.Detach();
            }
            object old = GetValue(dp);
            if (local.Remove(dp))
                Notify(dp, old);
        }

        internal void SetAnimatedValue(DependencyProperty dp, object value)
        {
            value = Coerce(dp, value);
            object old = GetValue(dp);
            if (animated == null)
                animated = new Dictionary<DependencyProperty, object>();
            animated[dp] = value;
            Notify(dp, old);
        }

        internal void ClearAnimatedValue(DependencyProperty dp)
        {
            if (animated == null)
                return;
            object old = GetValue(dp);
            if (animated.Remove(dp))
                Notify(dp, old);
        }

        /// <summary>
        /// Converts a value of the wrong type by primitive conversion or XAML string parsing, and
        /// otherwise stores it as given; Silverlight's SetValue instead throws for a value that is
        /// not of the property's type.
        /// </summary>
        private static object Coerce(DependencyProperty dp, object value)
        {
            if (value == null || dp.PropertyType.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(dp.PropertyType) ?? dp.PropertyType;
            if (value is IConvertible && target.IsPrimitive)
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            if (value is string s)
                return Markup.XamlValues.Convert(s, dp.PropertyType);
            return value;
        }

        private void Notify(DependencyProperty dp, object old)
        {
            object now = GetValue(dp);
            if (Equals(old, now))
                return;
            Changed(dp, old, now);
        }

        internal void Changed(DependencyProperty dp, object old, object now)
        {
            var e = new DependencyPropertyChangedEventArgs(dp, old, now);
            OnPropertyChanged(e);
            dp.Metadata?.PropertyChangedCallback?.Invoke(this, e);
            if (dp.Inherits)
                PushInherited(dp, old, now);
        }

        private void PushInherited(DependencyProperty dp, object old, object now)
        {
            foreach (var child in InheritanceChildren)
            {
                if (child == null || child.local.ContainsKey(dp) || (child.animated != null && child.animated.ContainsKey(dp)))
                    continue;
                child.Changed(dp, old, now);
            }
        }

        /// <summary>Called when the effective value of a property changes, before the property's own callback.</summary>
        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e) { }
    }
}
