// The editor's guided help for a plug-in: it pairs the control-type and data-type exports by their
// UniqueID, makes the data (read from the lesson file when one is given), makes the control, fills
// its imports, hands it the data and shows it; "mode edit|view" switches it; at quit the lesson the
// data writes is printed.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;
using NationalInstruments.GuidedHelpFramework.Interfaces;

namespace Host
{
    public class GuideSession : PluginSession
    {
        private readonly string uniqueId;
        private readonly AbstractSimpleData data;
        private readonly ISimpleControl control;

        public GuideSession(Options options, Assembly plugin) : base(options, plugin)
        {
            var controlType = Container.GetExports<ISimpleControlType, IDictionary<string, object>>().Single();
            uniqueId = (string)controlType.Metadata["UniqueID"];
            var dataType = Container.GetExports<ISimpleDataType, IDictionary<string, object>>().Single(d => (string)d.Metadata["UniqueID"] == uniqueId);
            Console.WriteLine("editor: control type \"" + controlType.Value.Name + "\" (" + uniqueId + ")");

            data = dataType.Value.CreateData();
            if (options.Lesson != null)
            {
                using (var reader = XmlReader.Create(options.Lesson))
                {
                    reader.MoveToContent();
                    ((IParseGenerateRaw)data).TryParse(reader);
                }
            }
            control = controlType.Value.CreateControl();
            Container.SatisfyImportsOnce(control);
            ((FrameworkElement)control).DataContext = data;
            Attach((UIElement)control);
        }

        public override bool Execute(List<string> words)
        {
            if (words[0] != "mode")
                return false;
            control.SetMode(words[1] == "edit");
            SilverlightStandIn.Clock.Run();
            return true;
        }

        /// <summary>Prints the lesson: the element the editor opens for the plug-in, with what its data writes.</summary>
        public override void Quit()
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement(uniqueId);
                ((IParseGenerateRaw)data).Generate(writer);
                writer.WriteEndElement();
            }
            Console.WriteLine("editor: lesson");
            Console.WriteLine(text);
            base.Quit();
        }
    }
}
