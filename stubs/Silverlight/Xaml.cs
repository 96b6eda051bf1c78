// Stand-in for the Silverlight XAML parser behind Application.LoadComponent and XamlReader.Load:
// elements of the default xmlns and of clr-namespace xmlns, attributes through plain converters,
// property elements and attached properties, content properties, resources keyed by x:Key or x:Name,
// {StaticResource}, {Binding}, templates kept unparsed, and event attributes wired to the root.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>
    /// Silverlight's XamlParseException carries LineNumber and LinePosition, but this stub has only
    /// a message and an inner exception, so none of the errors raised here tell where in the XAML
    /// they happened.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }

    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            var root = XDocument.Parse(xaml).Root;
            var context = new XamlContext { Scope = new Dictionary<string, object>() };
            var obj = XamlLoader.Create(root, context, new List<object>());
            if (obj is FrameworkElement fe)
                fe.NameScope = context.Scope;
            return obj;
        }
    }

    /// <summary>What a XAML file shares while it loads: the object that gets the event handlers and the name scope.</summary>
    internal sealed class XamlContext
    {
        internal object EventRoot;
        internal Dictionary<string, object> Scope;
        internal List<object> Ancestors = new List<object>();
    }

    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Loads a XAML document into an existing root object (the x:Class instance).</summary>
        internal static void Load(string xaml, object component)
        {
            var root = XDocument.Parse(xaml).Root;
            var context = new XamlContext { EventRoot = component, Scope = new Dictionary<string, object>() };
            if (component is FrameworkElement fe)
                fe.NameScope = context.Scope;
            Fill(component, root, context, new List<object>());
        }

        /// <summary>Makes a new tree from a template's XAML; the tree gets its own name scope.</summary>
        internal static DependencyObject LoadTemplate(XElement xaml, XamlContext outer)
        {
            var context = new XamlContext { EventRoot = outer.EventRoot, Scope = new Dictionary<string, object>() };
            var obj = Create(xaml, context, new List<object>(outer.Ancestors));
            if (obj is FrameworkElement fe)
                fe.NameScope = context.Scope;
            return obj as DependencyObject;
        }

        internal static object Create(XElement element, XamlContext context, List<object> ancestors)
        {
            var type = XamlTypes.Resolve(element.Name, element);
            object obj;
            try { obj = Activator.CreateInstance(type); }
            catch (TargetInvocationException ex) { throw new XamlParseException("Cannot create " + type.Name + ": " + ex.InnerException?.Message, ex.InnerException); }
            Fill(obj, element, context, ancestors);
            return obj;
        }

        private static void Fill(object obj, XElement element, XamlContext context, List<object> ancestors)
        {
            ancestors = new List<object>(ancestors) { obj };
            var name = element.Attribute(X + "Name")?.Value ?? element.Attribute("Name")?.Value;
            if (name != null)
                SetName(obj, name, context);
            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X || attribute.Name.LocalName == "Name" && attribute.Name.Namespace == XNamespace.None)
                    continue;
                SetAttribute(obj, element, attribute, context, ancestors);
            }
            if (obj is DataTemplate template)
            {
                template.Xaml = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.'));
                template.Context = new XamlContext { EventRoot = context.EventRoot, Scope = context.Scope, Ancestors = ancestors };
                foreach (var pe in element.Elements().Where(e => e.Name.LocalName.Contains('.')))
                    SetPropertyElement(obj, pe, context, ancestors);
                return;
            }
            var content = new List<object>();
            foreach (var node in element.Nodes())
            {
                if (node is XElement child)
                {
                    if (child.Name.LocalName.Contains('.'))
                        SetPropertyElement(obj, child, context, ancestors);
                    else
                        content.Add(child);
                }
                else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
                    content.Add(text.Value.Trim());
            }
            if (content.Count > 0)
                SetContent(obj, content, context, ancestors);
        }

        private static void SetName(object obj, string name, XamlContext context)
        {
            // A name already in the scope is ignored here, and the first object keeps it.
            // Silverlight instead throws a XamlParseException when a name repeats within one name
            // scope.
            if (!context.Scope.ContainsKey(name))
                context.Scope[name] = obj;
            if (obj is DependencyObject d)
                d.SetValue(FrameworkElement.NameProperty, name);
        }

        private static void SetContent(object obj, List<object> content, XamlContext context, List<object> ancestors)
        {
            if (obj is ResourceDictionary rd)
            {
                foreach (XElement child in content.OfType<XElement>())
                    AddResource(rd, child, context, ancestors);
                return;
            }
            string property = ContentPropertyOf(obj.GetType());
            if (property == null)
                throw new XamlParseException(obj.GetType().Name + " has no content property.");
            var pi = FindClrProperty(obj.GetType(), property);
            var current = pi?.GetValue(obj, null);
            if (current is IList list && !(current is string))
            {
                foreach (var item in content)
                {
                    object value = item is XElement xe ? Create(xe, context, ancestors) : item;
                    if (value is string s && obj is TextBlock)
                        value = new Documents.Run { Text = s };
                    list.Add(value);
                }
                return;
            }
            object single = content.Count == 1 && content[0] is XElement one ? Create(one, context, ancestors) : content.Count == 1 ? content[0] : string.Concat(content.OfType<string>());
            SetMember(obj, property, single, context);
        }

        private static string ContentPropertyOf(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attr = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).OfType<ContentPropertyAttribute>().FirstOrDefault();
                if (attr != null)
                    return attr.Name;
            }
            return null;
        }

        /// <summary>The most derived public instance property of that name (a "new" member hides the base one).</summary>
        internal static PropertyInfo FindClrProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null && pi.GetIndexParameters().Length == 0)
                    return pi;
            }
            return null;
        }

        private static void AddResource(ResourceDictionary rd, XElement child, XamlContext context, List<object> ancestors)
        {
            var value = Create(child, context, ancestors);
            object key = child.Attribute(X + "Key")?.Value ?? child.Attribute(X + "Name")?.Value ?? (object)(value as Style)?.TargetType;
            if (key == null)
                throw new XamlParseException("A resource needs an x:Key or x:Name.");
            rd.Add(key, value);
        }

        private static void SetPropertyElement(object obj, XElement element, XamlContext context, List<object> ancestors)
        {
            string local = element.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var ownerType = XamlTypes.Resolve(element.Name.Namespace + local.Substring(0, dot), element);
            string property = local.Substring(dot + 1);
            var children = element.Elements().ToList();
            if (ownerType.IsInstanceOfType(obj))
            {
                var pi = FindClrProperty(ownerType, property);
                var current = pi?.GetValue(obj, null);
                if (current is ResourceDictionary rd && !(children.Count == 1 && XamlTypes.Resolve(children[0].Name, children[0]) == typeof(ResourceDictionary)))
                {
                    foreach (var child in children)
                        AddResource(rd, child, context, ancestors);
                    return;
                }
                if (current is IList list && !(children.Count == 1 && pi.PropertyType.IsAssignableFrom(XamlTypes.Resolve(children[0].Name, children[0]))))
                {
                    foreach (var child in children)
                        list.Add(Create(child, context, ancestors));
                    return;
                }
                object value = children.Count == 1 ? Create(children[0], context, ancestors) : element.Value.Trim();
                SetMember(obj, property, value, context, ownerType);
                return;
            }
            // An attached property given as an element, such as ToolTipService.ToolTip or VisualStateManager.VisualStateGroups.
            var dp = DependencyProperty.Find(ownerType, property) ?? throw new XamlParseException("Unknown property " + local + ".");
            var target = (DependencyObject)obj;
            var getter = ownerType.GetMethod("Get" + property, BindingFlags.Public | BindingFlags.Static);
            if (typeof(IList).IsAssignableFrom(dp.PropertyType) && getter != null)
            {
                var list = (IList)getter.Invoke(null, new object[] { target });
                foreach (var child in children)
                    list.Add(Create(child, context, ancestors));
                return;
            }
            target.SetValue(dp, children.Count == 1 ? Create(children[0], context, ancestors) : element.Value.Trim());
        }

        private static void SetAttribute(object obj, XElement element, XAttribute attribute, XamlContext context, List<object> ancestors)
        {
            string local = attribute.Name.LocalName;
            object value = attribute.Value;
            if (attribute.Value.StartsWith("{") && !attribute.Value.StartsWith("{}"))
                value = MarkupExtension(attribute.Value, element, ancestors);
            else if (attribute.Value.StartsWith("{}"))
                value = attribute.Value.Substring(2);
            int dot = local.LastIndexOf('.');
            if (dot > 0)
            {
                XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                var ownerType = XamlTypes.Resolve(ns + local.Substring(0, dot), element);
                string property = local.Substring(dot + 1);
                if (ownerType == typeof(Storyboard) && property == "TargetProperty" && value is string path)
                    value = new PropertyPath(path);
                if (ownerType.IsInstanceOfType(obj) && FindClrProperty(ownerType, property) != null)
                {
                    SetMember(obj, property, value, context, ownerType);
                    return;
                }
                var dp = DependencyProperty.Find(ownerType, property) ?? throw new XamlParseException("Unknown attached property " + local + ".");
                SetDependencyValue((DependencyObject)obj, dp, value);
                return;
            }
            var ev = obj.GetType().GetEvent(local, BindingFlags.Public | BindingFlags.Instance);
            if (ev != null && value is string handler)
            {
                WireEvent(obj, ev, handler, context);
                return;
            }
            SetMember(obj, local, value, context);
        }

        private static void WireEvent(object obj, EventInfo ev, string handler, XamlContext context)
        {
            var root = context.EventRoot ?? throw new XamlParseException("No object to take the handler " + handler + ".");
            MethodInfo method = null;
            for (var t = root.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethod(handler, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (method == null)
                throw new XamlParseException("The handler " + handler + " does not exist on " + root.GetType().Name + ".");
            ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, method));
        }

        private static void SetDependencyValue(DependencyObject target, DependencyProperty dp, object value)
        {
            if (value is Binding binding && dp.PropertyType != typeof(Binding))
            {
                (target as FrameworkElement)?.SetBinding(dp, binding);
                return;
            }
            target.SetValue(dp, value is string s ? XamlValues.Convert(s, dp.PropertyType) : value);
        }

        /// <summary>Sets a property through its CLR setter when it has one (as the parser does), else through the dependency property.</summary>
        internal static void SetMember(object obj, string name, object value, XamlContext context, Type ownerType = null)
        {
            var type = ownerType ?? obj.GetType();
            var pi = FindClrProperty(type, name);
            var dp = DependencyProperty.Find(obj.GetType(), name);
            if (value is Binding binding && dp != null && (pi == null || pi.PropertyType != typeof(Binding)))
            {
                SetDependencyValue((DependencyObject)obj, dp, binding);
                return;
            }
            if (pi != null && pi.CanWrite && pi.SetMethod.IsPublic)
            {
                pi.SetValue(obj, value is string s ? XamlValues.Convert(s, pi.PropertyType, pi) : value, null);
                return;
            }
            if (dp != null)
            {
                SetDependencyValue((DependencyObject)obj, dp, value);
                return;
            }
            if (pi != null && pi.GetValue(obj, null) is IList list)
            {
                list.Add(value);
                return;
            }
            throw new XamlParseException("Cannot set " + name + " on " + obj.GetType().Name + ".");
        }

        /// <summary>{Binding ...}, {StaticResource key}, {x:Null} and {TemplateBinding ...}.</summary>
        private static object MarkupExtension(string text, XElement element, List<object> ancestors)
        {
            string inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOfAny(new[] { ' ', ',' });
            string kind = space < 0 ? inner : inner.Substring(0, space);
            string args = space < 0 ? "" : inner.Substring(space + 1).Trim();
            switch (kind)
            {
                case "Binding":
                    var binding = new Binding();
                    foreach (var part in SplitArgs(args))
                    {
                        int eq = part.IndexOf('=');
                        if (eq < 0) { binding.Path = new PropertyPath(part); continue; }
                        string key = part.Substring(0, eq).Trim(), val = part.Substring(eq + 1).Trim();
                        // Only these six keys are read. Other keys, such as RelativeSource, Source
                        // or StringFormat, fall through the switch and are silently dropped.
                        // Silverlight applies those keys to the binding.
                        switch (key)
                        {
                            case "Path": binding.Path = new PropertyPath(val); break;
                            case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), val); break;
                            case "ElementName": binding.ElementName = val; break;
                            case "Converter": binding.Converter = MarkupExtension(val, element, ancestors) as IValueConverter; break;
                            case "ConverterParameter": binding.ConverterParameter = val; break;
                            case "FallbackValue": binding.FallbackValue = val; break;
                        }
                    }
                    return binding;
                case "StaticResource":
                    return FindResource(args, ancestors) ?? throw new XamlParseException("Cannot find the resource " + args + ".");
                case "x:Null":
                    return null;
                // In Silverlight, {TemplateBinding} links the property to the templated parent. In
                // this stub it gives null, so the property is set to null and never follows the
                // parent.
                case "TemplateBinding":
                    return null;
                default:
                    throw new XamlParseException("Unknown markup extension " + text + ".");
            }
        }

        private static IEnumerable<string> SplitArgs(string args)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= args.Length; i++)
            {
                char c = i < args.Length ? args[i] : ',';
                if (c == '{') depth++;
                else if (c == '}') depth--;
                else if (c == ',' && depth == 0)
                {
                    var part = args.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                        yield return part;
                    start = i + 1;
                }
            }
        }

        private static object FindResource(string key, List<object> ancestors)
        {
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                var res = (ancestors[i] as FrameworkElement)?.Resources ?? ancestors[i] as ResourceDictionary;
                if (res != null && res.Contains(key))
                    return res[key];
            }
            var app = Application.Current?.Resources;
            return app != null && app.Contains(key) ? app[key] : null;
        }
    }

    /// <summary>Finds the CLR type an XML element name stands for.</summary>
    internal static class XamlTypes
    {
        private static readonly string[] Presentation =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
            "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Media.Effects", "System.Windows.Data", "System.Windows.Input",
        };

        private static readonly Dictionary<XName, Type> cache = new Dictionary<XName, Type>();

        internal static Type Resolve(XName name, XElement context)
        {
            if (cache.TryGetValue(name, out var cached))
                return cached;
            string ns = name.NamespaceName;
            Type type = null;
            if (ns.StartsWith("clr-namespace:"))
            {
                string spec = ns.Substring("clr-namespace:".Length);
                string clrNs = spec.Split(';')[0];
                string assemblyName = spec.Contains(";assembly=") ? spec.Substring(spec.IndexOf(";assembly=") + ";assembly=".Length) : null;
                type = FindInNamespaces(new[] { clrNs }, name.LocalName);
                if (type == null && assemblyName != null)
                {
                    try { type = Assembly.Load(assemblyName).GetType(clrNs + "." + name.LocalName); }
                    catch (IO.IOException) { }
                }
            }
            else if (ns.StartsWith("http://schemas.microsoft.com/winfx/2006/xaml/presentation") || ns.StartsWith("http://schemas.microsoft.com/client/2007"))
                type = FindInNamespaces(Presentation, name.LocalName);
            if (type == null)
                throw new XamlParseException("Unknown element type " + name + ".");
            cache[name] = type;
            return type;
        }

        private static Type FindInNamespaces(IEnumerable<string> namespaces, string name)
        {
            foreach (var ns in namespaces)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var t = assembly.GetType(ns + "." + name);
                    if (t != null && t.IsPublic)
                        return t;
                }
            return null;
        }

        /// <summary>A type named in a property path, such as UIElement or Canvas or a part's own control.</summary>
        internal static Type FindBySimpleName(string name)
        {
            return FindInNamespaces(Presentation, name)
                ?? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(SafeTypes).FirstOrDefault(t => t.Name == name && typeof(DependencyObject).IsAssignableFrom(t));
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
        }
    }

    /// <summary>Converts attribute text to a property's type.</summary>
    internal static class XamlValues
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, Inv)).ToArray();
        }

        internal static object Convert(string s, Type type, MemberInfo member = null)
        {
            var converterAttr = member?.GetCustomAttribute<TypeConverterAttribute>();
            if (converterAttr != null)
            {
                var converter = (TypeConverter)Activator.CreateInstance(Type.GetType(converterAttr.ConverterTypeName));
                return converter.ConvertFrom(null, Inv, s);
            }
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return s == "" || s == "{x:Null}" ? null : Convert(s, underlying);
            if (type == typeof(string) || type == typeof(object))
                return s;
            if (type == typeof(double))
            {
                if (s == "Auto" || s == "NaN") return double.NaN;
                if (s == "Infinity") return double.PositiveInfinity;
                return double.Parse(s, Inv);
            }
            if (type == typeof(int)) return int.Parse(s, Inv);
            if (type == typeof(float)) return float.Parse(s, Inv);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), Inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, Inv));
            }
            if (type == typeof(Color)) return ParseColor(s);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush)) return new SolidColorBrush(ParseColor(s));
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(type)) return new ImageSourceConverter().ConvertFromString(s);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (type == typeof(Duration))
                return s == "Automatic" ? Duration.Automatic : s == "Forever" ? Duration.Forever : new Duration(TimeSpan.Parse(s, Inv));
            if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(s, Inv));
            if (type == typeof(RepeatBehavior))
                return s == "Forever" ? RepeatBehavior.Forever : s.EndsWith("x") ? new RepeatBehavior(double.Parse(s.TrimEnd('x'), Inv)) : new RepeatBehavior(TimeSpan.Parse(s, Inv));
            if (type == typeof(Point)) { var n = Numbers(s); return new Point(n[0], n[1]); }
            if (type == typeof(Size)) { var n = Numbers(s); return new Size(n[0], n[1]); }
            if (type == typeof(Rect)) { var n = Numbers(s); return new Rect(n[0], n[1], n[2], n[3]); }
            if (type == typeof(PropertyPath)) return new PropertyPath(s);
            if (typeof(Geometry).IsAssignableFrom(type)) return PathGeometry.Parse(s);
            if (type == typeof(FontFamily)) return new FontFamily(s);
            if (type == typeof(FontWeight)) return typeof(FontWeights).GetProperty(s).GetValue(null);
            if (type == typeof(FontStyle)) return typeof(FontStyles).GetProperty(s).GetValue(null);
            if (type == typeof(TextDecorationCollection)) return s == "Underline" ? TextDecorations.Underline : null;
            if (type == typeof(Cursor)) return typeof(Cursors).GetField(s).GetValue(null);
            if (type == typeof(Type)) return XamlTypes.FindBySimpleName(s.Contains(':') ? s.Substring(s.IndexOf(':') + 1) : s);
            throw new XamlParseException("Cannot convert \"" + s + "\" to " + type.Name + ".");
        }

        private static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                string hex = s.Substring(1);
                if (hex.Length == 6) hex = "FF" + hex;
                if (hex.Length == 3) hex = "FF" + string.Concat(hex.Select(c => new string(c, 2)));
                uint v = uint.Parse(hex, NumberStyles.HexNumber, Inv);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            if (Colors.TryNamed(s, out var named))
                return named;
            throw new XamlParseException("Unknown colour " + s + ".");
        }
    }
}
