// Stand-in for Silverlight animation: storyboards resolve their targets and property paths when they
// begin, write values into the animation layer as the host's clock moves, hold the end value and
// raise Completed (child animations first) when their duration has passed.
using System.Collections;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using SilverlightStandIn;

namespace System.Windows.Media.Animation
{
    public enum ClockState { Active, Filling, Stopped }
    public enum FillBehavior { HoldEnd, Stop }

    public struct RepeatBehavior
    {
        private readonly int kind; // 0 count, 1 duration, 2 forever
        public RepeatBehavior(double count) { Count = count; Duration = TimeSpan.Zero; kind = 0; }
        public RepeatBehavior(TimeSpan duration) { Count = 0; Duration = duration; kind = 1; }
        private RepeatBehavior(int kind) { Count = 0; Duration = TimeSpan.Zero; this.kind = kind; }
        public static RepeatBehavior Forever { get { return new RepeatBehavior(2); } }
        public double Count { get; }
        public TimeSpan Duration { get; }
        public bool HasCount { get { return kind == 0; } }
        public bool HasDuration { get { return kind == 1; } }
        internal bool IsForever { get { return kind == 2; } }
    }

    public struct KeyTime
    {
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime { TimeSpan = timeSpan }; }
        public TimeSpan TimeSpan { get; private set; }
        public static implicit operator KeyTime(TimeSpan timeSpan) { return FromTimeSpan(timeSpan); }
    }

    public struct KeySpline
    {
        public Point ControlPoint1 { get; set; }
        public Point ControlPoint2 { get; set; }
    }

    public interface IEasingFunction { double Ease(double normalizedTime); }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; } = Duration.Automatic;
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; } = new RepeatBehavior(1.0);
        public FillBehavior FillBehavior { get; set; }
        /// <summary>
        /// SpeedRatio is stored, but neither End nor Progress reads it, so every timeline in this
        /// stub plays at normal speed; in Silverlight, SpeedRatio scales how fast a timeline's time
        /// advances.
        /// </summary>
        public double SpeedRatio { get; set; } = 1;

        public event EventHandler Completed;
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }

        /// <summary>The length of one pass when Duration is Automatic.</summary>
        internal virtual TimeSpan NaturalDuration { get { return TimeSpan.FromSeconds(1); } }

        internal TimeSpan SimpleDuration { get { return Duration.HasTimeSpan ? Duration.TimeSpan : NaturalDuration; } }

        /// <summary>Begin offset plus the active time (one pass, twice when it reverses, times the repeats); null when it never ends.</summary>
        internal TimeSpan? End
        {
            get
            {
                if (RepeatBehavior.IsForever)
                    return null;
                var pass = TimeSpan.FromTicks(SimpleDuration.Ticks * (AutoReverse ? 2 : 1));
                var active = RepeatBehavior.HasDuration ? RepeatBehavior.Duration : TimeSpan.FromTicks((long)(pass.Ticks * RepeatBehavior.Count));
                return (BeginTime ?? TimeSpan.Zero) + active;
            }
        }

        /// <summary>The progress (0..1) of the pass at the given time since the parent began, with reversing and repeats.</summary>
        internal double Progress(TimeSpan local)
        {
            double d = SimpleDuration.Ticks;
            if (d <= 0)
                return AutoReverse ? 0 : 1;
            var end = End;
            if (end.HasValue && local >= end.Value - (BeginTime ?? TimeSpan.Zero))
                local = end.Value - (BeginTime ?? TimeSpan.Zero);
            double passes = local.Ticks / d;
            if (AutoReverse)
            {
                double cycle = passes % 2;
                if (end.HasValue && local.Ticks > 0 && cycle == 0) return 0;
                return cycle <= 1 ? cycle : 2 - cycle;
            }
            double p = passes % 1;
            return p == 0 && local.Ticks > 0 ? 1 : p;
        }
    }

    public sealed class TimelineCollection : Collection<Timeline> { }

    /// <summary>One animation of a storyboard, bound at Begin to its target object and property.</summary>
    internal sealed class AnimationClock
    {
        internal Timeline Timeline;
        internal DependencyObject Target;
        internal DependencyProperty Property;
        internal object StartValue;
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);

        private static readonly List<Storyboard> active = new List<Storyboard>();
        private static readonly Dictionary<(DependencyObject, DependencyProperty), Storyboard> owners = new Dictionary<(DependencyObject, DependencyProperty), Storyboard>();

        private List<AnimationClock> clocks = new List<AnimationClock>();
        private TimeSpan began;
        private TimeSpan pausedAt;
        private bool paused;
        private ClockState state = ClockState.Stopped;

        /// <summary>The element whose name scope resolves TargetName (the element holding the storyboard in its resources).</summary>
        internal FrameworkElement ScopeOwner;

        public TimelineCollection Children { get; } = new TimelineCollection();

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }
        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        internal override TimeSpan NaturalDuration
        {
            get
            {
                var ends = Children.Select(c => c.End).ToList();
                if (ends.Any(e => !e.HasValue))
                    return TimeSpan.MaxValue;
                return ends.Select(e => e.Value).DefaultIfEmpty(TimeSpan.Zero).Max();
            }
        }

        public ClockState GetCurrentState() { return state; }

        public TimeSpan GetCurrentTime() { return state == ClockState.Stopped ? TimeSpan.Zero : (paused ? pausedAt : Clock.Now) - began; }

        /// <summary>Starts (or restarts) the storyboard: targets are resolved now and the first values written at once.</summary>
        public void Begin()
        {
            active.Remove(this);
            clocks = new List<AnimationClock>();
            foreach (var child in Children)
                Bind(child, null, null);
            began = Clock.Now;
            paused = false;
            state = ClockState.Active;
            active.Add(this);
            Apply(TimeSpan.Zero);
        }

        private void Bind(Timeline timeline, DependencyObject inheritedTarget, PropertyPath inheritedPath)
        {
            var target = (DependencyObject)timeline.GetValue(TargetProperty) ?? ResolveName(GetTargetName(timeline)) ?? inheritedTarget;
            var path = GetTargetProperty(timeline) ?? inheritedPath;
            if (timeline is Storyboard nested)
            {
                foreach (var child in nested.Children)
                    Bind(child, target, path);
                return;
            }
            if (target == null)
                throw new InvalidOperationException("Cannot resolve the target of an animation (TargetName " + GetTargetName(timeline) + ").");
            if (path == null)
                throw new InvalidOperationException("An animation has no TargetProperty.");
            var (obj, dp) = PropertyPathResolver.Resolve(target, path);
            clocks.Add(new AnimationClock { Timeline = timeline, Target = obj, Property = dp, StartValue = obj.GetValue(dp) });
        }

        private DependencyObject ResolveName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var found = ScopeOwner?.FindName(name) as DependencyObject;
            if (found == null)
                throw new InvalidOperationException("Cannot resolve TargetName " + name + ".");
            return found;
        }

        private void Apply(TimeSpan elapsed)
        {
            foreach (var c in clocks)
            {
                var local = elapsed - (c.Timeline.BeginTime ?? TimeSpan.Zero);
                if (local < TimeSpan.Zero || c.Timeline.BeginTime == null)
                    continue;
                object value = ((IAnimation)c.Timeline).ValueAt(c.Timeline.Progress(local), c.StartValue, c.Target.HasLocalValue(c.Property) ? c.Target.GetValue(c.Property) : c.StartValue);
                owners[(c.Target, c.Property)] = this;
                c.Target.SetAnimatedValue(c.Property, value);
            }
        }

        /// <summary>
        /// Only the storyboard's own Duration, or the latest end among its children, sets when it
        /// finishes. Its own BeginTime, AutoReverse and RepeatBehavior are ignored here and in
        /// Apply. So a root storyboard set to repeat Forever ends after one run in this stub,
        /// whereas Silverlight repeats it.
        /// </summary>
        private TimeSpan? EndTime
        {
            get
            {
                var end = Duration.HasTimeSpan ? Duration.TimeSpan : NaturalDuration;
                return end == TimeSpan.MaxValue ? (TimeSpan?)null : end;
            }
        }

        /// <summary>Ends the storyboard: the end values stay (HoldEnd), then Completed is raised on the children and on the storyboard.</summary>
        private void Finish()
        {
            Apply(EndTime ?? TimeSpan.Zero);
            active.Remove(this);
            state = ClockState.Filling;
            if (FillBehavior == FillBehavior.Stop)
                Stop();
            foreach (var child in Children)
                Report.Guard(child.RaiseCompleted);
            Report.Guard(RaiseCompleted);
        }

        /// <summary>Stops the storyboard and gives the animated properties their own values back.</summary>
        public void Stop()
        {
            active.Remove(this);
            state = ClockState.Stopped;
            foreach (var c in clocks)
            {
                if (owners.TryGetValue((c.Target, c.Property), out var owner) && owner == this)
                {
                    owners.Remove((c.Target, c.Property));
                    c.Target.ClearAnimatedValue(c.Property);
                }
            }
        }

        public void Pause()
        {
            if (state != ClockState.Active || paused)
                return;
            paused = true;
            pausedAt = Clock.Now;
        }

        public void Resume()
        {
            if (!paused)
                return;
            paused = false;
            began += Clock.Now - pausedAt;
        }

        public void Seek(TimeSpan offset)
        {
            began = Clock.Now - offset;
            Apply(offset);
        }

        public void SkipToFill()
        {
            if (state == ClockState.Active)
                Finish();
        }

        internal static void TickAll()
        {
            foreach (var sb in active.ToList())
            {
                if (sb.paused)
                    continue;
                var elapsed = Clock.Now - sb.began;
                var end = sb.EndTime;
                if (end.HasValue && elapsed >= end.Value)
                    sb.Finish();
                else
                    sb.Apply(elapsed);
            }
        }

        internal static bool CompleteDue()
        {
            var due = active.Where(sb => !sb.paused && sb.EndTime.HasValue && Clock.Now - sb.began >= sb.EndTime.Value).ToList();
            foreach (var sb in due)
                sb.Finish();
            return due.Count > 0;
        }

        internal static TimeSpan? NextEnd()
        {
            TimeSpan? next = null;
            foreach (var sb in active)
            {
                if (sb.paused || !sb.EndTime.HasValue)
                    continue;
                var end = sb.began + sb.EndTime.Value;
                if (next == null || end < next)
                    next = end;
            }
            return next;
        }

        internal static void StopAll()
        {
            active.Clear();
            owners.Clear();
        }
    }

    internal interface IAnimation
    {
        /// <summary>The value at a progress of the pass, from the value at Begin and the property's own value.</summary>
        object ValueAt(double progress, object startValue, object baseValue);
    }

    public sealed class DoubleAnimation : Timeline, IAnimation
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        object IAnimation.ValueAt(double progress, object startValue, object baseValue)
        {
            double from = From ?? Convert.ToDouble(startValue);
            double to = To ?? (By.HasValue ? from + By.Value : Convert.ToDouble(baseValue));
            if (EasingFunction != null)
                progress = EasingFunction.Ease(progress);
            return from + (to - from) * progress;
        }
    }

    /// <summary>
    /// Unlike Silverlight's ColorAnimation, this stub has no By and no EasingFunction. Each channel
    /// always changes linearly from From, or the value at Begin, to To, or the property's own
    /// value.
    /// </summary>
    public sealed class ColorAnimation : Timeline, IAnimation
    {
        public Color? From { get; set; }
        public Color? To { get; set; }

        object IAnimation.ValueAt(double progress, object startValue, object baseValue)
        {
            var from = From ?? (Color)startValue;
            var to = To ?? (Color)baseValue;
            Func<byte, byte, byte> lerp = (a, b) => (byte)Math.Round(a + (b - a) * progress);
            return Color.FromArgb(lerp(from.A, to.A), lerp(from.R, to.R), lerp(from.G, to.G), lerp(from.B, to.B));
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleKeyFrame), null);
        public static readonly DependencyProperty KeyTimeProperty = DependencyProperty.Register("KeyTime", typeof(KeyTime), typeof(DoubleKeyFrame), null);
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public KeyTime KeyTime { get { return (KeyTime)GetValue(KeyTimeProperty); } set { SetValue(KeyTimeProperty, value); } }
        internal virtual double Interpolate(double from, double to, double progress) { return from + (to - from) * progress; }
    }

    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame { }
    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame { internal override double Interpolate(double from, double to, double progress) { return progress < 1 ? from : to; } }
    /// <summary>
    /// KeySpline is stored but never read, so this frame interpolates linearly as in
    /// LinearDoubleKeyFrame; Silverlight shapes the segment with the Bézier curve its two control
    /// points give.
    /// </summary>
    public sealed class SplineDoubleKeyFrame : DoubleKeyFrame { public KeySpline KeySpline { get; set; } }
    /// <summary>
    /// EasingFunction is stored but never read, so this frame interpolates linearly; Silverlight
    /// passes the segment's progress through the easing function.
    /// </summary>
    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame { public IEasingFunction EasingFunction { get; set; } }

    public sealed class DoubleKeyFrameCollection : Collection<DoubleKeyFrame> { }

    /// <summary>Interpolates between key frames; before the first one it starts from the value at Begin.</summary>
    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline, IAnimation
    {
        public DoubleKeyFrameCollection KeyFrames { get; } = new DoubleKeyFrameCollection();

        internal override TimeSpan NaturalDuration { get { return KeyFrames.Select(k => k.KeyTime.TimeSpan).DefaultIfEmpty(TimeSpan.Zero).Max(); } }

        object IAnimation.ValueAt(double progress, object startValue, object baseValue)
        {
            var t = TimeSpan.FromTicks((long)(SimpleDuration.Ticks * progress));
            double prevValue = Convert.ToDouble(startValue);
            TimeSpan prevTime = TimeSpan.Zero;
            foreach (var frame in KeyFrames.OrderBy(k => k.KeyTime.TimeSpan))
            {
                var time = frame.KeyTime.TimeSpan;
                if (t < time)
                {
                    double p = (t - prevTime).Ticks / (double)(time - prevTime).Ticks;
                    return frame.Interpolate(prevValue, frame.Value, p);
                }
                prevValue = frame.Value;
                prevTime = time;
            }
            return prevValue;
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame { }
    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame> { }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline, IAnimation
    {
        public ObjectKeyFrameCollection KeyFrames { get; } = new ObjectKeyFrameCollection();

        internal override TimeSpan NaturalDuration { get { return KeyFrames.Select(k => k.KeyTime.TimeSpan).DefaultIfEmpty(TimeSpan.Zero).Max(); } }

        object IAnimation.ValueAt(double progress, object startValue, object baseValue)
        {
            var t = TimeSpan.FromTicks((long)(SimpleDuration.Ticks * progress));
            object value = startValue;
            foreach (var frame in KeyFrames.OrderBy(k => k.KeyTime.TimeSpan))
                if (frame.KeyTime.TimeSpan <= t)
                    value = frame.Value;
            return value;
        }
    }
}

namespace SilverlightStandIn
{
    /// <summary>Resolves a property path such as "(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)".</summary>
    internal static class PropertyPathResolver
    {
        internal static (DependencyObject, DependencyProperty) Resolve(DependencyObject target, PropertyPath path)
        {
            var steps = Split(path.Path);
            object current = target;
            for (int i = 0; i < steps.Count; i++)
            {
                var (name, index) = steps[i];
                var obj = current as DependencyObject ?? throw new InvalidOperationException("Cannot resolve the property path " + path.Path + ".");
                var dp = FindProperty(obj, name, path);
                if (i == steps.Count - 1 && index == null)
                    return (obj, dp);
                current = obj.GetValue(dp);
                if (index != null)
                    current = ((IList)current)[index.Value];
            }
            throw new InvalidOperationException("Cannot resolve the property path " + path.Path + ".");
        }

        private static DependencyProperty FindProperty(DependencyObject obj, string name, PropertyPath path)
        {
            if (name.StartsWith("(") && name.EndsWith(")"))
            {
                string inner = name.Substring(1, name.Length - 2);
                if (int.TryParse(inner, out int n))
                    return (DependencyProperty)path.PathParameters[n];
                int dot = inner.LastIndexOf('.');
                if (dot > 0)
                {
                    string typeName = inner.Substring(0, dot);
                    int colon = typeName.IndexOf(':');
                    if (colon >= 0)
                        typeName = typeName.Substring(colon + 1);
                    var type = XamlTypes.FindBySimpleName(typeName);
                    var found = type == null ? null : DependencyProperty.Find(type, inner.Substring(dot + 1));
                    if (found != null)
                        return found;
                }
                name = dot > 0 ? inner.Substring(dot + 1) : inner;
            }
            return DependencyProperty.Find(obj.GetType(), name) ?? throw new InvalidOperationException("No property " + name + " on " + obj.GetType().Name + " in path " + path.Path + ".");
        }

        private static List<(string, int?)> Split(string path)
        {
            var steps = new List<(string, int?)>();
            int depth = 0, start = 0;
            for (int i = 0; i <= path.Length; i++)
            {
                char c = i < path.Length ? path[i] : '.';
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == '.' && depth == 0)
                {
                    string step = path.Substring(start, i - start).Trim();
                    int? index = null;
                    int bracket = step.LastIndexOf('[');
                    if (bracket > 0 && step.EndsWith("]"))
                    {
                        index = int.Parse(step.Substring(bracket + 1, step.Length - bracket - 2));
                        step = step.Substring(0, bracket);
                    }
                    if (step.Length > 0)
                        steps.Add((step, index));
                    start = i + 1;
                }
            }
            return steps;
        }
    }
}
