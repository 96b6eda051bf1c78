// Stand-in for editor namespaces that the parts only name in "using" lines; each holds one marker type.
namespace NationalInstruments
{
    internal static class NamespaceMarker { }
}

namespace NationalInstruments.Controls
{
    internal static class NamespaceMarker { }
}

namespace NationalInstruments.Controls.Primitives
{
    internal static class NamespaceMarker { }
}

namespace NationalInstruments.X3.PluginInterfaces.Data
{
    internal static class NamespaceMarker { }
}
