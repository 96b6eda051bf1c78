// The editor's side of a plug-in start: an out-of-browser application, the editor stand-in exported
// to MEF, and a catalog of the plug-in's assemblies.
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Windows;
using NationalInstruments.GuidedHelpFramework.Interfaces;
using NationalInstruments.X3.PluginInterfaces;
using SilverlightStandIn;

namespace Host
{
    public class PluginSession : Session
    {
        protected readonly Editor Editor;
        protected readonly CompositionContainer Container;

        public PluginSession(Options options, params Assembly[] plugins)
        {
            Plugin.OutOfBrowser = true;
            new Application();
            Editor = new Editor(options);
            Container = new CompositionContainer(new AggregateCatalog(plugins.Select(a => new AssemblyCatalog(a))));
            Container.ComposeExportedValue<IX3Editor>(Editor);
            Container.ComposeExportedValue<IGuidedHelpAPI>(Editor);
        }

        /// <summary>Shows the plug-in's view in the editor's window.</summary>
        protected void Attach(UIElement view)
        {
            Screen.Attach(view);
            Clock.Run();
        }

        public override void Quit()
        {
            Report.Guard(Editor.Exit);
            Clock.Run();
        }
    }
}
