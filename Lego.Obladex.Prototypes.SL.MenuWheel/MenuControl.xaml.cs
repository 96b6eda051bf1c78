/*
 * Hosts a StraightWheelMenu named panel between two arrow paths. It exposes the wheel's current
 * index, its child count and item index lookup, and it recolors the arrows as the mouse moves over
 * them. Moving over or leaving an arrow raises TopArrowChanged or BotArrowChanged with whether the
 * pointer is inside, so listeners can track hover state. The blue highlight is applied only while
 * an arrow's opacity is exactly 1. Otherwise the arrow falls back to ToggleColor, which
 * UpdateArrowsColor switches between grey and white. Each recolor builds a new SolidColorBrush
 * from a hex string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using NationalInstruments.X3.PluginInterfaces;
using Lego.Obladex.Prototypes.SL.MenuWheel.Common;

namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
    public partial class MenuControl : UserControl
    {

        #region Delegates

        public delegate void ArrowStatusChanged(bool insideArrow);

        #endregion

        #region Public events
        public event ArrowStatusChanged TopArrowChanged;
        public event ArrowStatusChanged BotArrowChanged;

        #endregion

        #region IMenu Members

        public Path _topArrow { get { return topArrow; } }
        public Path _botArrow { get { return botArrow; } }
        /// <summary>
        /// This is the color an arrow returns to when it is not highlighted. It starts grey, and
        /// within this class only UpdateArrowsColor changes it.
        /// </summary>
        private string ToggleColor = "#797979";

        public int curIndex { get { return (int)panel.WheelIndex; } }
        public StraightWheelMenu Wheel { get { return panel; } }

        public int GetItemIndex(MenuItem item)
        {
            return panel.getIndex(item);
        }

        /// <summary>
        /// Returns the resource dictionary of the element named Page, not this control's own. The
        /// property hides the inherited Resources member.
        /// </summary>
        public ResourceDictionary Resources
        {
            get { return Page.Resources; }
        }

        public int Count
        {
            get { return panel.Children.Count; }
        }

        #endregion
       
        #region Constructor
        public MenuControl()
        {
            InitializeComponent();
            panel.SetColumn(panelWidth);
            Loaded += MenuControl_Loaded;
        }

        void MenuControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Arranges the wheel again once the control is in the visual tree and has its real
            // size.
            panel.InvalidateArrange();
        }

        #endregion

        #region Arrow events
        private void topArrow_MouseMove(object sender, MouseEventArgs e)
        {
            // A dimmed arrow, with opacity below 1, keeps its color, but the event below is still
            // raised, so listeners see hover even on a disabled arrow.
            if (_topArrow.Opacity == 1)
                _topArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#42B0FD"));

            // Listeners receive true here and false on mouse leave; the null check skips raising
            // when nobody has subscribed.
            if (TopArrowChanged != null)
                TopArrowChanged(true);
        }

        private void botArrow_MouseMove(object sender, MouseEventArgs e)
        {
            if (_botArrow.Opacity == 1)
                _botArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#42B0FD"));

            if (BotArrowChanged != null)
                BotArrowChanged(true);
        }

        private void topArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            _topArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex(ToggleColor));

            if (TopArrowChanged != null)
                TopArrowChanged(false);
        }

        private void botArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            _botArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex(ToggleColor));

            if (BotArrowChanged != null)
                BotArrowChanged(false);
        }

        /// <summary>
        /// On release, the arrow keeps the highlight if it is fully opaque and otherwise reverts to
        /// ToggleColor.
        /// </summary>
        private void topArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_topArrow.Opacity == 1)
                _topArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#42B0FD"));
            else
                _topArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex(ToggleColor));
        }

        private void botArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_botArrow.Opacity == 1)
                _botArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#42B0FD"));
            else
                _botArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex(ToggleColor));
        }

        /// <summary>
        /// Applies the given color only when MouseDown is true; otherwise the arrow goes back to
        /// the current ToggleColor.
        /// </summary>
        public void SetArrowsColor(Path _arrow, string _color, bool MouseDown)
        {
            if (MouseDown)
                _arrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex(_color));
            else
                _arrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex(ToggleColor));
        }

        /// <summary>
        /// Re-applies the highlight to any arrow the pointer is still inside, for example after the
        /// selected item changes. Unlike the mouse handlers, this ignores opacity, and it leaves
        /// arrows outside the pointer untouched.
        /// </summary>
        public void SetColorCodeOnItemChange(bool insideTopArrow, bool insideBotArrow)
        {
            if (insideTopArrow)
                _topArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#42B0FD"));

            if (insideBotArrow)
                _botArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#42B0FD"));
        }

        /// <summary>
        /// When isChange is true the arrows turn grey, and when it is false they turn white.
        /// ToggleColor is updated to match, so later mouse leave and release events restore the
        /// same color.
        /// </summary>
        public void UpdateArrowsColor(bool isChange)
        {
            if (isChange)
            {
                topArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#797979"));
                botArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#797979"));
                ToggleColor = "#797979";
            }
            else
            {
                topArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#FFFFFF"));
                botArrow.Fill = new SolidColorBrush(ColorHelper.GetColorFromHex("#FFFFFF"));
                ToggleColor = "#FFFFFF";
            }
        }
        #endregion
    }
}
