// Stand-in for the Silverlight application object, deployment, dispatcher, timers, rendering frames,
// message boxes and the browser page; all run on the host's clock (SilverlightStandIn.Clock).
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;
using SilverlightStandIn;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Application
    {
        private UIElement rootVisual;
        private ResourceDictionary resources;

        public Application()
        {
            Current = this;
            System.Windows.Threading.DispatcherSynchronizationContext.Install();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        /// <summary>True for the editor-hosted parts, false for an App started in the browser (set by the host).</summary>
        public bool IsRunningOutOfBrowser { get { return Plugin.OutOfBrowser; } }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                if (rootVisual != null)
                    throw new InvalidOperationException("RootVisual can be set only once.");
                rootVisual = value;
                Screen.Attach(value);
            }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseStartup() { Startup?.Invoke(this, new StartupEventArgs()); }
        internal void RaiseExit() { Exit?.Invoke(this, EventArgs.Empty); }

        internal bool RaiseUnhandledException(Exception ex)
        {
            if (UnhandledException == null)
                return false;
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException(this, e);
            return e.Handled;
        }

        /// <summary>Loads "/Assembly;component/Path.xaml" from the assembly's embedded XAML into the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(ReadComponent(resourceLocator), component);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var name = ComponentName(uriResource, out var assembly);
            var stream = assembly?.GetManifestResourceStream(name);
            // A URI with no ";component/" part always gives null in this stub, because only
            // manifest resources of a named assembly are searched (by name, ignoring case),
            // whereas Silverlight also resolves such URIs from the application package.
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        private static string ComponentName(Uri uri, out Assembly assembly)
        {
            string text = uri.OriginalString.TrimStart('/');
            int split = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            assembly = null;
            if (split < 0)
                return text;
            string assemblyName = text.Substring(0, split);
            assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
            if (assembly == null)
            {
                try { assembly = Assembly.Load(assemblyName); } catch (IOException) { }
            }
            string path = text.Substring(split + ";component/".Length);
            return assembly?.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase)) ?? path;
        }

        internal static string ReadComponent(Uri uri)
        {
            var resource = GetResourceStream(uri);
            if (resource == null)
                throw new IOException("Cannot find the XAML resource " + uri.OriginalString);
            using (var reader = new StreamReader(resource.Stream))
                return reader.ReadToEnd();
        }
    }

    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public static class MessageBox
    {
        internal static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();
        internal static readonly List<string> Shown = new List<string>();

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>Prints the message and answers OK, or the answer a test queued.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Shown.Add(messageBoxText);
            // The button argument does not change the answer in this stub: no dialog is shown and
            // no user choice is awaited, unlike Silverlight's modal message box.
            var answer = Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
            Report.Output("MessageBox: " + messageBoxText + (string.IsNullOrEmpty(caption) ? "" : " [" + caption + "]") + " -> " + answer);
            return answer;
        }

        internal static void Reset()
        {
            Answers.Clear();
            Shown.Clear();
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Uri Source { get { return Plugin.Source; } }
        public Content Content { get; } = new Content();
    }

    public class Content
    {
        public double ActualWidth { get { return Screen.Width; } }
        public double ActualHeight { get { return Screen.Height; } }
        /// <summary>
        /// Only stores the value in this stub, whereas Silverlight actually switches the plug-in to
        /// full screen.
        /// </summary>
        public bool IsFullScreen { get; set; }
        public event EventHandler Resized;
        internal void RaiseResized() { Resized?.Invoke(this, EventArgs.Empty); }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; }
        public string ContentType { get; }
    }
}

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation { }

    public class Dispatcher
    {
        internal static readonly Dispatcher Main = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// Always true in this stub, whereas Silverlight returns false when called from a thread
        /// other than the UI thread.
        /// </summary>
        public bool CheckAccess() { return true; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            // Only queued in this stub and run one at a time when RunOne is called, rather than
            // being run by Silverlight's own message loop.
            queue.Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            queue.Enqueue(() => d.DynamicInvoke(args));
            return new DispatcherOperation();
        }

        internal bool RunOne()
        {
            if (queue.Count == 0)
                return false;
            Report.Guard(queue.Dequeue());
            return true;
        }

        internal void Clear() { queue.Clear(); }
    }

    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();
        internal TimeSpan due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return running.Contains(this); } }
        public event EventHandler Tick;

        public void Start()
        {
            due = Clock.Now + Step;
            if (!running.Contains(this))
                running.Add(this);
        }

        public void Stop() { running.Remove(this); }

        private TimeSpan Step { get { return Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1); } }

        internal void Fire()
        {
            due = Clock.Now + Step;
            Report.Guard(() => Tick?.Invoke(this, EventArgs.Empty));
        }

        internal static DispatcherTimer NextDue()
        {
            DispatcherTimer next = null;
            foreach (var t in running)
                if (next == null || t.due < next.due)
                    next = t;
            return next;
        }

        internal static void StopAll() { running.Clear(); }
    }
}

namespace System.Windows.Media
{
    public static class CompositionTarget
    {
        private static EventHandler rendering;

        /// <summary>Raised on every rendering frame of the host's clock (60 a second) while anyone listens.</summary>
        public static event EventHandler Rendering { add { rendering += value; } remove { rendering -= value; } }

        internal static bool HasSubscribers { get { return rendering != null; } }
        internal static void RaiseRendering() { rendering?.Invoke(null, EventArgs.Empty); }
        internal static void Clear() { rendering = null; }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
        public static bool IsEnabled { get { return !Plugin.OutOfBrowser; } }
    }

    /// <summary>Prints what the page would be asked to do.</summary>
    public class HtmlWindow
    {
        /// <summary>
        /// Always returns null in this stub, whereas Silverlight runs the script in the page and
        /// returns its result.
        /// </summary>
        public object Eval(string code)
        {
            Report.Output("HtmlPage.Window.Eval: " + code);
            return null;
        }

        public void Navigate(Uri navigateToUri) { Report.Output("HtmlPage.Window.Navigate: " + navigateToUri); }

        public void Navigate(Uri navigateToUri, string target) { Report.Output("HtmlPage.Window.Navigate: " + navigateToUri + " (" + target + ")"); }
    }
}

namespace SilverlightStandIn
{
    /// <summary>What the plug-in knows of where it runs: in or out of the browser, and the address it was served from.</summary>
    public static class Plugin
    {
        public static bool OutOfBrowser { get; set; } = true;
        public static Uri Source { get; set; } = new Uri(Path.Combine(AppContext.BaseDirectory, "ClientBin", "app.xap"));

        /// <summary>Raises the application's Startup and runs what it queued.</summary>
        public static void Start(Application app)
        {
            Report.Guard(app.RaiseStartup);
            Clock.Run();
        }

        public static void Exit(Application app)
        {
            Report.Guard(app.RaiseExit);
        }

        public static void Resize(double width, double height)
        {
            Screen.Width = width;
            Screen.Height = height;
            Application.Current?.Host.Content.RaiseResized();
            Layout.Invalidate();
            Clock.Run();
        }

        /// <summary>Messages shown so far, and answers queued for the next message boxes (OK when none).</summary>
        public static List<string> MessagesShown { get { return MessageBox.Shown; } }
        public static Queue<MessageBoxResult> MessageBoxAnswers { get { return MessageBox.Answers; } }
    }
}
