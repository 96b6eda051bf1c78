// What the host started: a part's App in the browser, or a plug-in composed by the editor.
using System;
using System.Collections.Generic;
using System.Windows;
using SilverlightStandIn;

namespace Host
{
    public class Session
    {
        private Application app;

        /// <summary>Starts a part's own App as the browser plug-in does: in the browser, served from the given folder.</summary>
        public static Session InBrowser(Options options, Func<Application> create)
        {
            Plugin.OutOfBrowser = false;
            Plugin.Source = new Uri(System.IO.Path.Combine(options.Source, "ClientBin", "app.xap"));
            var session = new Session { app = create() };
            Plugin.Start(session.app);
            return session;
        }

        public static Session InBrowser(Options options, Application app)
        {
            return InBrowser(options, () => app);
        }

        /// <summary>A command that only this kind of session knows; false when it is not one.</summary>
        public virtual bool Execute(List<string> words) { return false; }

        public virtual void Quit()
        {
            if (app != null)
                Plugin.Exit(app);
        }
    }
}
