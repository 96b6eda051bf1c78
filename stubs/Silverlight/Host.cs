// Stand-in for what the browser plug-in does around the Silverlight code: the clock that drives the
// dispatcher, timers, storyboards and rendering frames; the window with its roots (the root visual,
// open popups and child windows); the layout pass; Loaded/Unloaded; and the report of errors that
// no handler caught. The host program and the tests drive it through these classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SilverlightStandIn
{
    /// <summary>The host's clock. Nothing moves on its own: the host and the tests advance it.</summary>
    public static class Clock
    {
        private const double FrameMs = 1000.0 / 60;
        private static TimeSpan nextFrame;

        public static TimeSpan Now { get; private set; }

        /// <summary>Runs what is due now: queued dispatcher work, finished storyboards, Loaded/Unloaded and layout.</summary>
        public static void Run()
        {
            for (int guard = 0; guard < 10000; guard++)
            {
                if (Dispatcher.Main.RunOne())
                    continue;
                if (DispatcherSynchronizationContext.RunOne())
                    continue;
                if (Storyboard.CompleteDue())
                    continue;
                if (Tree.SweepIfPending())
                    continue;
                if (Layout.RunIfDirty())
                    continue;
                return;
            }
        }

        public static void Advance(int milliseconds) { Advance(TimeSpan.FromMilliseconds(milliseconds)); }

        /// <summary>Moves the clock forward, firing timers, rendering frames and storyboard steps in time order.</summary>
        public static void Advance(TimeSpan span)
        {
            TimeSpan target = Now + span;
            Run();
            while (true)
            {
                TimeSpan next = target;
                var timer = DispatcherTimer.NextDue();
                if (timer != null && timer.due < next)
                    next = timer.due;
                var storyboardEnd = Storyboard.NextEnd();
                if (storyboardEnd.HasValue && storyboardEnd.Value < next)
                    next = storyboardEnd.Value;
                bool rendering = CompositionTarget.HasSubscribers;
                if (rendering)
                {
                    if (nextFrame <= Now)
                        nextFrame = Now + TimeSpan.FromMilliseconds(FrameMs);
                    if (nextFrame < next)
                        next = nextFrame;
                }
                Now = next;
                Storyboard.TickAll();
                if (rendering && nextFrame <= Now)
                {
                    nextFrame = Now + TimeSpan.FromMilliseconds(FrameMs);
                    Report.Guard(CompositionTarget.RaiseRendering);
                }
                timer = DispatcherTimer.NextDue();
                if (timer != null && timer.due <= Now)
                    timer.Fire();
                Run();
                if (Now >= target)
                    break;
            }
        }

        /// <summary>Puts the clock, the queue, the timers, the storyboards and the window back to their start.</summary>
        public static void Reset()
        {
            Now = TimeSpan.Zero;
            nextFrame = TimeSpan.Zero;
            Dispatcher.Main.Clear();
            DispatcherTimer.StopAll();
            Storyboard.StopAll();
            CompositionTarget.Clear();
            Screen.Clear();
            Report.Errors.Clear();
            MessageBox.Reset();
            Input.Reset();
        }
    }

    /// <summary>Errors that reached no handler: Application.UnhandledException gets them first, as in the plug-in.</summary>
    public static class Report
    {
        public static readonly List<Exception> Errors = new List<Exception>();
        public static Action<string> Output = text => Console.WriteLine(text);

        public static void Guard(Action action)
        {
            try { action(); }
            catch (Exception ex) { Unhandled(ex); }
        }

        public static void Unhandled(Exception ex)
        {
            while (ex is System.Reflection.TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            var app = Application.Current;
            if (app != null && app.RaiseUnhandledException(ex))
                return;
            Errors.Add(ex);
            Output("Unhandled exception: " + ex);
        }
    }

    /// <summary>The plug-in area: its size and the roots that are shown (root visual, open popups, child windows).</summary>
    public static class Screen
    {
        internal static readonly List<UIElement> Roots = new List<UIElement>();

        public static double Width { get; set; } = 1024;
        public static double Height { get; set; } = 768;

        public static IReadOnlyList<UIElement> Shown { get { return Roots; } }

        /// <summary>Shows an element as a root of the window, as the plug-in shows the root visual.</summary>
        public static void Attach(UIElement root)
        {
            if (!Roots.Contains(root))
                Roots.Add(root);
            Tree.Changed();
        }

        public static void Detach(UIElement root)
        {
            if (Roots.Remove(root))
                Tree.Changed();
        }

        internal static void Clear()
        {
            Roots.Clear();
            Tree.Clear();
        }

        internal static bool IsLive(UIElement element)
        {
            UIElement el = element;
            for (; el.parent != null; el = el.parent)
                if (el.parent is System.Windows.Controls.Primitives.Popup popup && !popup.IsOpen)
                    return false;
            return Roots.Contains(el);
        }
    }

    internal static class Tree
    {
        private static bool pending;
        private static readonly HashSet<FrameworkElement> loaded = new HashSet<FrameworkElement>();

        internal static DependencyProperty[] InheritedProperties
        {
            get { return new[] { FrameworkElement.DataContextProperty, FrameworkElement.FlowDirectionProperty }; }
        }

        /// <summary>After a move in the tree, tells the moved element of each inherited value that changed.</summary>
        internal static void PushInherited(UIElement element, object[] before)
        {
            var properties = InheritedProperties;
            for (int i = 0; i < properties.Length; i++)
            {
                var dp = properties[i];
                if (element.HasLocalValue(dp))
                    continue;
                object now = element.GetValue(dp);
                if (!Equals(before[i], now))
                    element.Changed(dp, before[i], now);
            }
        }

        internal static void Changed()
        {
            pending = true;
            Layout.Invalidate();
        }

        internal static void Clear()
        {
            loaded.Clear();
            pending = false;
        }

        internal static IEnumerable<UIElement> PostOrder(UIElement element)
        {
            foreach (var child in element.TreeChildren.ToArray())
                foreach (var el in PostOrder(child))
                    yield return el;
            yield return element;
        }

        internal static List<UIElement> LiveElements()
        {
            var all = new List<UIElement>();
            foreach (var root in Screen.Roots.ToArray())
                all.AddRange(PostOrder(root));
            return all;
        }

        /// <summary>Raises Unloaded for elements that left the window and Loaded (children first) for those that joined it.</summary>
        internal static bool SweepIfPending()
        {
            if (!pending)
                return false;
            pending = false;
            var live = LiveElements().OfType<FrameworkElement>().ToList();
            var liveSet = new HashSet<FrameworkElement>(live);
            foreach (var fe in loaded.Where(fe => !liveSet.Contains(fe)).ToList())
            {
                loaded.Remove(fe);
                Report.Guard(fe.RaiseUnloaded);
            }
            foreach (var fe in live)
            {
                if (fe.IsLoaded || !Screen.IsLive(fe))
                    continue;
                loaded.Add(fe);
                Report.Guard(fe.RaiseLoaded);
            }
            return true;
        }
    }

    /// <summary>The layout pass: measure and arrange of every root, then SizeChanged and LayoutUpdated.</summary>
    internal static class Layout
    {
        private static bool dirty;
        private static int passesSinceIdle;
        private static readonly Dictionary<FrameworkElement, Size> reported = new Dictionary<FrameworkElement, Size>();
        internal static int Pass;

        internal static void Invalidate() { dirty = true; }

        internal static bool RunIfDirty()
        {
            if (!dirty || passesSinceIdle > 50)
            {
                passesSinceIdle = 0;
                return false;
            }
            passesSinceIdle++;
            Run();
            return true;
        }

        internal static void Run()
        {
            dirty = false;
            Pass++;
            var window = new Size(Screen.Width, Screen.Height);
            foreach (var root in Screen.Roots.ToArray())
            {
                if (root.parent != null)
                    continue;
                bool overlay = root is System.Windows.Controls.ChildWindow || root is System.Windows.Controls.Primitives.Popup;
                var available = overlay ? new Size(double.PositiveInfinity, double.PositiveInfinity) : window;
                Report.Guard(() => root.Measure(available));
                var size = overlay ? root.DesiredSize : window;
                double x = 0, y = 0;
                if (root is System.Windows.Controls.ChildWindow)
                {
                    x = Math.Max(0, (window.Width - size.Width) / 2);
                    y = Math.Max(0, (window.Height - size.Height) / 2);
                }
                Report.Guard(() => root.Arrange(new Rect(x, y, size.Width, size.Height)));
            }
            var live = Tree.LiveElements().OfType<FrameworkElement>().ToList();
            foreach (var fe in live)
            {
                Size before;
                if (!reported.TryGetValue(fe, out before))
                    before = new Size(0, 0);
                if (before != fe.RenderSize)
                {
                    reported[fe] = fe.RenderSize;
                    Report.Guard(() => fe.RaiseSizeChanged(before));
                }
            }
            foreach (var fe in live)
                Report.Guard(() => fe.RaiseLayoutUpdated());
        }
    }
}
