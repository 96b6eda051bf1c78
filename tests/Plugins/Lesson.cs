// Composes a guided-help plug-in as the editor does: MEF catalog of the plug-in, the editor and the
// guided help exported, control and data paired by UniqueID, imports filled, data handed on.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;
using NationalInstruments.GuidedHelpFramework.Interfaces;
using NationalInstruments.X3.PluginInterfaces;

namespace Tests.Plugins
{
    /// <summary>
    /// Holds one composition container per plug-in assembly. Open fills Data and Control, which
    /// facts read back afterwards.
    /// </summary>
    internal sealed class Lesson
    {
        internal readonly CompositionContainer Container;
        internal AbstractSimpleData Data;
        internal ISimpleControl Control;

        internal Lesson(Assembly plugin, IX3Editor editor, IGuidedHelpAPI guide)
        {
            Container = new CompositionContainer(new AssemblyCatalog(plugin));
            // Registering the editor and guide as exported values lets the plug-in's imports of
            // both be satisfied.
            Container.ComposeExportedValue(editor);
            Container.ComposeExportedValue(guide);
        }

        /// <summary>
        /// Each access runs GetExports afresh and wraps the result. Single fails unless exactly one
        /// export of the type exists.
        /// </summary>
        internal PluginExport<ISimpleControlType> ControlType { get { return new PluginExport<ISimpleControlType>(Container.GetExports<ISimpleControlType, IDictionary<string, object>>().Single()); } }
        internal PluginExport<ISimpleDataType> DataType { get { return new PluginExport<ISimpleDataType>(Container.GetExports<ISimpleDataType, IDictionary<string, object>>().Single()); } }

        /// <summary>Makes the data (read from the lesson XML when given), then the control, and shows it.</summary>
        internal T Open<T>(string xml = null) where T : FrameworkElement
        {
            // The order matters: data first, parsed when XML is given, then the control, its
            // imports, its DataContext, attaching it, and running the clock so loading finishes
            // before the caller inspects it.
            Data = DataType.Value.CreateData();
            if (xml != null)
                Parse(Data, xml);
            Control = ControlType.Value.CreateControl();
            Container.SatisfyImportsOnce(Control);
            ((FrameworkElement)Control).DataContext = Data;
            SilverlightStandIn.Screen.Attach((UIElement)Control);
            SilverlightStandIn.Clock.Run();
            return (T)Control;
        }

        internal static XmlReader Parse(AbstractSimpleData data, string xml)
        {
            // MoveToContent moves to the root element, and TryParse must return true or the fact
            // fails. The reader is returned so callers can check where parsing stopped.
            var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            Xunit.Assert.True(((IParseGenerateRaw)data).TryParse(reader));
            return reader;
        }

        internal static string Generate(AbstractSimpleData data, string element)
        {
            var text = new StringBuilder();
            // The data's output is wrapped in the caller's element name with no XML declaration,
            // so the text compares directly against literals.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement(element);
                ((IParseGenerateRaw)data).Generate(writer);
                writer.WriteEndElement();
            }
            return text.ToString();
        }
    }

    internal sealed class PluginExport<T>
    {
        private readonly System.Lazy<T, IDictionary<string, object>> export;
        internal PluginExport(System.Lazy<T, IDictionary<string, object>> export) { this.export = export; }
        internal T Value { get { return export.Value; } }
        /// <summary>
        /// UniqueID comes from the export's metadata, read without creating the exported value.
        /// </summary>
        internal string UniqueID { get { return (string)export.Metadata["UniqueID"]; } }
    }
}
