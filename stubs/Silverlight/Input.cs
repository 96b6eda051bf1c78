// Stand-in for Silverlight input: mouse and key event arguments, and the host's side that raises the
// user's input on an element (by x:Name or shown text) and routes it up the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point RootPosition;
        public Point GetPosition(UIElement relativeTo)
        {
            return relativeTo == null ? RootPosition : relativeTo.TransformToRoot().Inverse().Transform(RootPosition);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get { return handled; } set { handled = value; } }
        public int ClickCount { get; internal set; } = 1;
    }

    public sealed class MouseWheelEventArgs : MouseEventArgs
    {
        public bool Handled { get { return handled; } set { handled = value; } }
        public int Delta { get; internal set; }
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public bool Handled { get { return handled; } set { handled = value; } }
        public Key Key { get; internal set; }
        public int PlatformKeyCode { get; internal set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8 }

    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get { return ModifierKeys.None; } }
    }

    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 56, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0 = 68, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 78, Add, Subtract, Decimal, Divide,
        Unknown = 255
    }
}

namespace SilverlightStandIn
{
    /// <summary>The user's input, as the host raises it: on an element found by x:Name or by the text it shows.</summary>
    public static class Input
    {
        private static List<UIElement> hovered = new List<UIElement>();

        /// <summary>Every element that is shown, roots first, in tree order.</summary>
        public static IEnumerable<UIElement> ShownElements()
        {
            foreach (var root in Screen.Roots.ToArray())
                foreach (var el in PreOrder(root))
                    yield return el;
        }

        private static IEnumerable<UIElement> PreOrder(UIElement element)
        {
            yield return element;
            foreach (var child in element.TreeChildren.ToArray())
                foreach (var el in PreOrder(child))
                    yield return el;
        }

        /// <summary>The text an element shows: a text block's text, a text box's text, or a content control's text content.</summary>
        public static string ShownText(UIElement element)
        {
            switch (element)
            {
                case TextBlock tb: return tb.Text;
                case TextBox box: return box.Text;
                case ContentControl cc when cc.Content is string s: return s;
                default: return null;
            }
        }

        private static bool IsVisible(UIElement element)
        {
            for (var el = element; el != null; el = el.parent)
                if (el.Visibility != Visibility.Visible)
                    return false;
            return true;
        }

        /// <summary>Finds a shown element by x:Name, else by its text; visible elements come first.</summary>
        public static UIElement Find(string nameOrText)
        {
            var all = ShownElements().ToList();
            var byName = all.Where(e => e is FrameworkElement fe && fe.Name == nameOrText).ToList();
            var found = byName.FirstOrDefault(IsVisible) ?? byName.FirstOrDefault();
            if (found != null)
                return found;
            var byText = all.Where(e => ShownText(e) == nameOrText).Select(e => e is TextBlock && e.parent is ContentControl cc && cc.Content is string ? e.parent : e).ToList();
            return byText.FirstOrDefault(IsVisible) ?? byText.FirstOrDefault();
        }

        private static UIElement Require(string nameOrText)
        {
            var el = Find(nameOrText);
            if (el == null)
                throw new ArgumentException("No shown element is named or shows \"" + nameOrText + "\".");
            return el;
        }

        /// <summary>The point of the element in window coordinates: its centre, or (x, y) within it.</summary>
        public static Point PointOn(UIElement element, double? x = null, double? y = null)
        {
            var size = element.RenderSize;
            return element.TransformToRoot().Transform(new Point(x ?? size.Width / 2, y ?? size.Height / 2));
        }

        /// <summary>Moves the mouse onto the element: MouseLeave and MouseEnter where the hovered chain changes, then MouseMove.</summary>
        public static void Move(UIElement element, Point at)
        {
            var chain = new List<UIElement>();
            for (var el = element; el != null; el = el.parent)
                chain.Add(el);
            foreach (var left in hovered.Where(h => !chain.Contains(h)).ToList())
                Report.Guard(() => left.RaiseEvent(UIElement.MouseLeaveEvent, new MouseEventArgs { RootPosition = at, OriginalSource = left }, false));
            foreach (var entered in Enumerable.Reverse(chain).Where(c => !hovered.Contains(c)).ToList())
                Report.Guard(() => entered.RaiseEvent(UIElement.MouseEnterEvent, new MouseEventArgs { RootPosition = at, OriginalSource = entered }, false));
            hovered = chain;
            Report.Guard(() => element.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs { RootPosition = at, OriginalSource = element }, true));
            Clock.Run();
        }

        /// <summary>Moves the mouse off every element it is over.</summary>
        public static void Leave()
        {
            foreach (var left in hovered.ToList())
                Report.Guard(() => left.RaiseEvent(UIElement.MouseLeaveEvent, new MouseEventArgs { OriginalSource = left }, false));
            hovered = new List<UIElement>();
            Clock.Run();
        }

        public static void Click(string nameOrText, double? x = null, double? y = null) { Click(Require(nameOrText), x, y); }

        /// <summary>A left click: the mouse moves onto the element, then the button goes down and up there.</summary>
        public static void Click(UIElement element, double? x = null, double? y = null, int clickCount = 1)
        {
            var at = PointOn(element, x, y);
            Move(element, at);
            Report.Guard(() => element.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs { RootPosition = at, ClickCount = clickCount }, true));
            Clock.Run();
            Report.Guard(() => element.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs { RootPosition = at, ClickCount = clickCount }, true));
            Clock.Run();
        }

        public static void DoubleClick(string nameOrText, double? x = null, double? y = null)
        {
            var element = Require(nameOrText);
            Click(element, x, y, 1);
            Click(element, x, y, 2);
        }

        public static void RightClick(string nameOrText)
        {
            var element = Require(nameOrText);
            var at = PointOn(element);
            Move(element, at);
            Report.Guard(() => element.RaiseEvent(UIElement.MouseRightButtonDownEvent, new MouseButtonEventArgs { RootPosition = at }, true));
            Report.Guard(() => element.RaiseEvent(UIElement.MouseRightButtonUpEvent, new MouseButtonEventArgs { RootPosition = at }, true));
            Clock.Run();
        }

        public static void Wheel(string nameOrText, int delta)
        {
            var element = Require(nameOrText);
            var at = PointOn(element);
            Move(element, at);
            Report.Guard(() => element.RaiseEvent(UIElement.MouseWheelEvent, new MouseWheelEventArgs { RootPosition = at, Delta = delta }, true));
            Clock.Run();
        }

        /// <summary>A key press: KeyDown then KeyUp on the focused control (else the root visual), bubbling up.</summary>
        public static void Key(Key key)
        {
            UIElement target = FocusManager.Focused;
            if (target == null || !Screen.IsLive(target))
                target = Screen.Roots.FirstOrDefault();
            if (target == null)
                return;
            Report.Guard(() => target.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs { Key = key }, true));
            Clock.Run();
            Report.Guard(() => target.RaiseEvent(UIElement.KeyUpEvent, new KeyEventArgs { Key = key }, true));
            Clock.Run();
        }

        /// <summary>Types text into a text box: it takes the focus, gets the text, and sees the last key go up.</summary>
        public static void Type(string nameOrText, string text)
        {
            var box = Require(nameOrText) as TextBox ?? throw new ArgumentException(nameOrText + " is not a text box.");
            box.Focus();
            Report.Guard(() => box.Text = text);
            Report.Guard(() => box.RaiseEvent(UIElement.KeyUpEvent, new KeyEventArgs { Key = System.Windows.Input.Key.Unknown }, true));
            Clock.Run();
        }

        /// <summary>Clicks a check box or radio button, which flips IsChecked before Click.</summary>
        public static void Check(string nameOrText)
        {
            var element = Require(nameOrText);
            if (!(element is ToggleButton))
                element = PreOrder(element).OfType<ToggleButton>().FirstOrDefault() ?? throw new ArgumentException(nameOrText + " is not a check box.");
            Click(element);
        }

        internal static void Reset() { hovered = new List<UIElement>(); FocusManager.Focused = null; }
    }
}
