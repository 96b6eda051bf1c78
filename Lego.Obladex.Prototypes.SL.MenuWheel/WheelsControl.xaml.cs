/*
 * Hosts three stacked menu panels, indexed 0 to 2, and turns item clicks, arrow presses and
 * mouse-wheel turns on any of them into events that carry the panel index. All three panels share
 * one set of handlers, and GetPanelControl works out which panel raised an input. Per-panel hover
 * flags (insidePanel1..3) are updated on mouse move and decide when each panel's up and down
 * arrows are shown. UpdateArrows dims the arrow at either end of a list, and it reads
 * isArrowClick, which is true only while an arrow click is being handled. Other members size the
 * panels from the available height, swap separator and marker images, and fill the count label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
    public partial class WheelsControl : UserControl
    {
        /// <summary>
        /// Six marker images, loaded once in the constructor; UpdateMiddleArrowImage swaps between
        /// the active and not-active sets.
        /// </summary>
        private ImageSource leftOnActiveState; 
        private ImageSource middleOnActiveState; 
        private ImageSource rightOnActiveState; 
        private ImageSource middleOnNotActiveState; 
        private ImageSource leftOnNotActiveState; 
        private ImageSource rightOnNotActiveState;
        /// <summary>
        /// Only the count label gets the editor's font family, built with fallbacks from the
        /// requested base family; a null editor leaves the font unchanged.
        /// </summary>
        public void SetFontFamily(NationalInstruments.X3.PluginInterfaces.IX3Editor editor)
        {
            if (editor != null)
            {
                projectCount.FontFamily = new FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
            }
        }
        public WheelsControl()
        {
            // Must come first: panel1Control..panel3Control and the marker and label fields are
            // created by the XAML load, and every line below dereferences them.
            InitializeComponent();
            leftOnActiveState = new ImageSourceConverter().ConvertFromString("images/left.png") as ImageSource;
            middleOnActiveState = new ImageSourceConverter().ConvertFromString("images/middle_1.png") as ImageSource;
            rightOnActiveState = new ImageSourceConverter().ConvertFromString("images/right.png") as ImageSource;
            leftOnNotActiveState = new ImageSourceConverter().ConvertFromString("images/left_notActive.png") as ImageSource;
            middleOnNotActiveState = new ImageSourceConverter().ConvertFromString("images/middle_1_notActive.png") as ImageSource;
            rightOnNotActiveState = new ImageSourceConverter().ConvertFromString("images/right_notActive.png") as ImageSource;

            // The same handler instance serves every panel, so each handler resolves the source
            // panel itself with GetPanelControl and GetIndex.
            panel1Control.panel.ItemClick += new MouseButtonEventHandler(ItemClick);
            panel2Control.panel.ItemClick += new MouseButtonEventHandler(ItemClick);
            panel3Control.panel.ItemClick += new MouseButtonEventHandler(ItemClick);

            panel1Control.topArrow.MouseLeftButtonDown += new MouseButtonEventHandler(panelArrow_Click);
            panel2Control.topArrow.MouseLeftButtonDown += new MouseButtonEventHandler(panelArrow_Click);
            panel3Control.topArrow.MouseLeftButtonDown += new MouseButtonEventHandler(panelArrow_Click);
            panel1Control.botArrow.MouseLeftButtonDown += new MouseButtonEventHandler(panelArrow_Click);
            panel2Control.botArrow.MouseLeftButtonDown += new MouseButtonEventHandler(panelArrow_Click);
            panel3Control.botArrow.MouseLeftButtonDown += new MouseButtonEventHandler(panelArrow_Click);

            panel1Control.MouseWheel += new MouseWheelEventHandler(Scroll_MouseWheel);
            panel2Control.MouseWheel += new MouseWheelEventHandler(Scroll_MouseWheel);
            panel3Control.MouseWheel += new MouseWheelEventHandler(Scroll_MouseWheel);

            // Hover-status subscriptions for the arrows, kept in a separate method from the click
            // and wheel wiring above.
            InitializeArrowEvents();
        }
        /// <summary>
        /// Maps wheel direction to navigation on the panel under the mouse. A positive Delta (for
        /// example 120) raises WheelItemArrowPrev, and zero or negative raises WheelItemArrowNext.
        /// </summary>
        private void Scroll_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var ctrl = GetPanelControl(sender);
            var wheel = GetIndex(ctrl);
            if (e.Delta > 0)
                OnWheelItemArrowPrev(this, wheel);
            else
                OnWheelItemArrowNext(this, wheel);

            // Marks the wheel event consumed so it does not also bubble to ancestor elements.
            e.Handled = true;
        }

        private void InitializeArrowEvents()
        {
            // All three panels write to the same two flags, so they hold whatever the most
            // recently reporting panel said.
            panel1Control.TopArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_TopArrowChanged);
            panel2Control.TopArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_TopArrowChanged);
            panel3Control.TopArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_TopArrowChanged);
            panel1Control.BotArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_BotArrowChanged);
            panel2Control.BotArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_BotArrowChanged);
            panel3Control.BotArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_BotArrowChanged);
        }
        private void panelControl_BotArrowChanged(bool insideArrow)
        {
            insideBotArrow = insideArrow;
        }
        private void panelControl_TopArrowChanged(bool insideArrow)
        {
            insideTopArrow = insideArrow;
        }
        /// <summary>
        /// Set by the arrow hover notifications; UpdateArrows reads them to decide whether to
        /// highlight an arrow that stays enabled.
        /// </summary>
        bool insideTopArrow = false;
        bool insideBotArrow = false;
        /// <summary>
        /// True only for the duration of panelArrow_Click, so an UpdateArrows call made
        /// synchronously from a subscriber of the arrow events skips the recolouring at its end.
        /// </summary>
        bool isArrowClick = false;
        /// <summary>
        /// Set only for clicks on panel1Control's arrows, and consumed and cleared by the next
        /// UpdateArrowsColor call.
        /// </summary>
        bool isTopArrowUpdated = false;
        bool isBotArrowUpdated = false;
        /// <summary>
        /// Lets each panel recolour its arrows first, then reapplies the pressed colour to
        /// panel1Control's arrows if one was clicked since the last call. The flags are then
        /// cleared, so this happens once per click.
        /// </summary>
        public void UpdateArrowsColor(bool isChange)
        {
            panel1Control.UpdateArrowsColor(isChange);
            panel2Control.UpdateArrowsColor(isChange);
            panel3Control.UpdateArrowsColor(isChange);

            if (isTopArrowUpdated)
                panel1Control.SetArrowsColor(panel1Control.topArrow, "#0086E4", true);
            if (isBotArrowUpdated)
                panel1Control.SetArrowsColor(panel1Control.botArrow, "#0086E4", true);

            isTopArrowUpdated = false;
            isBotArrowUpdated = false;
        }
        public void Init(FlowDirection flowDirection)
        {
            // Mirrors the three marker images and the separator for right-to-left layouts.
            startmarker.FlowDirection = flowDirection;
            middlemarker.FlowDirection = flowDirection;
            endmarker.FlowDirection = flowDirection;
            seperator.Init(flowDirection);
        }
        const string cmpCaptionOpenRecent = "cmpCaption_OpenRecent"; // To be used when comparing the item's Identifier in the Entry to see if it's the Open Recent category
        /// <summary>
        /// Chooses panel heights from the available height; panel2Control is not touched. Example:
        /// wheelHeight 600 falls in the 577 to 703 band, so panel1 gets 535 and panel3 gets 535.
        /// Below 120 the control is only made transparent, so it still takes layout space.
        /// </summary>
        public void Set_LayoutChanged(double wheelHeight)
        {
            if (wheelHeight < 120)
                this.Opacity = 0;
            else
                this.Opacity = 1;

            if (wheelHeight < 501)
            {
                this.panel1Control.MaxHeight = 365;
                this.panel3Control.MaxHeight = 360;
            }
            else if (wheelHeight >= 501 && wheelHeight < 577)
            {
                this.panel1Control.MaxHeight = 460;
                this.panel3Control.MaxHeight = 360;
            }
            else if (wheelHeight >= 577 && wheelHeight < 704)
            {
                this.panel1Control.MaxHeight = 535;
                this.panel3Control.MaxHeight = 535;
            }
            else if (wheelHeight >= 704 && wheelHeight < 798)
            {
                this.panel1Control.MaxHeight = 535;
                this.panel3Control.MaxHeight = 665;
            }
            else if (wheelHeight >= 798)
            {
                this.panel1Control.MaxHeight = 535;
                this.panel3Control.MaxHeight = 760;
            }

        }
        /// <summary>
        /// Picks the light or the normal separator image triple; the images are reloaded on every
        /// call.
        /// </summary>
        public void updateSeparatorImage(bool change)
        {
            if (change)
            {
                seperator.topSeperator.Source = new ImageSourceConverter().ConvertFromString("images/topLight.png") as ImageSource;
                seperator.middleSeperator.Source = new ImageSourceConverter().ConvertFromString("images/middleLight.png") as ImageSource;
                seperator.bottomSeperator.Source = new ImageSourceConverter().ConvertFromString("images/bottomLight.png") as ImageSource;
            }
            else
            {
                seperator.topSeperator.Source = new ImageSourceConverter().ConvertFromString("images/top.png") as ImageSource;
                seperator.middleSeperator.Source = new ImageSourceConverter().ConvertFromString("images/middle.png") as ImageSource;
                seperator.bottomSeperator.Source = new ImageSourceConverter().ConvertFromString("images/bottom.png") as ImageSource;
            }
        }
        /// <summary>
        /// Finds the element named LayoutRoot in the sender's name scope and returns its parent as
        /// a MenuControl. This works for items and arrows because each belongs to a panel whose
        /// LayoutRoot is a direct child of the MenuControl.
        /// </summary>
        private MenuControl GetPanelControl(object child)
        {
            return (((child as FrameworkElement).FindName("LayoutRoot") as FrameworkElement).Parent) as MenuControl;
        }
        /// <summary>
        /// An arrow reacts only when its Opacity is exactly 1. UpdateArrows drops the arrow at a
        /// list end to 0.3, so, for example, clicking the top arrow while the first item is
        /// selected does nothing.
        /// </summary>
        private void panelArrow_Click(object sender, MouseButtonEventArgs e)
        {
            var ctrl = GetPanelControl(sender);
            var wheel = GetIndex(ctrl);
            isArrowClick = true;
            if (sender.Equals(ctrl.topArrow))
            {
                if (ctrl.topArrow.Opacity == 1)
                {
                    ctrl.SetArrowsColor(ctrl.topArrow, "#0086E4", true);
                    if(ctrl == panel1Control)
                        isTopArrowUpdated = true;
                    HandleMouseKeyArrow(UpDownKeys.Arrow_Up, wheel);
                }
            }
            else if (sender.Equals(ctrl.botArrow))
            {
                if (ctrl.botArrow.Opacity == 1)
                {
                    ctrl.SetArrowsColor(ctrl.botArrow, "#0086E4", true);
                    if (ctrl == panel1Control)
                        isBotArrowUpdated = true;
                    HandleMouseKeyArrow(UpDownKeys.Arrow_Down, wheel);
                }
            }
            // Cleared after the event has been raised, so any handler that runs synchronously
            // during the click sees it as true.
            isArrowClick = false;
        }
        /// <summary>
        /// Up raises the previous-item event; any other key raises the next-item event.
        /// </summary>
        private void HandleMouseKeyArrow(UpDownKeys key, int wheel)
        {
            if (key.Equals(UpDownKeys.Arrow_Up))
                OnWheelItemArrowPrev(this, wheel);
            else
                OnWheelItemArrowNext(this, wheel);
        }
        public event WheelItemChosenEvent WheelItemActivated;
        public event WheelArrowEvent WheelItemArrowPrev;
        public event WheelArrowEvent WheelItemArrowNext;

        private void OnWheelItemArrowPrev(object sender, int wheel)
        {
            // Always passes this control as the sender, whatever sender argument was given.
            WheelItemArrowPrev(this, wheel);
        }

        private void OnWheelItemArrowNext(object sender, int wheel)
        {
            WheelItemArrowNext(this, wheel);
        }

        /// <summary>
        /// Returns the inner menu of the panel at index 0, 1 or 2, using GetWheelControl.
        /// </summary>
        public StraightWheelMenu GetWheel(int index)
        {
            return GetWheelControl(index).panel;
        }
        /// <summary>
        /// Index 0 is panel1Control, 1 is panel2Control and 2 is panel3Control; any other index
        /// gives null.
        /// </summary>
        public MenuControl GetWheelControl(int index)
        {
            switch (index)
            {
                case 0:
                    return this.panel1Control;
                case 1:
                    return this.panel2Control;
                case 2:
                    return this.panel3Control;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Inverse of GetWheelControl. It compares references, and throws ArgumentException for
        /// null or any control that is not one of the three panels.
        /// </summary>
        public int GetIndex(MenuControl panelControl)
        {
            if (panelControl == panel1Control) return 0;
            if (panelControl == panel2Control) return 1;
            if (panelControl == panel3Control) return 2;
            throw new ArgumentException();
        }
        /// <summary>
        /// Order is fixed: the pages of panels 0, 1 and 2, then this control's own page.
        /// </summary>
        public List<ResourceDictionary> GetResources()
        {
            var ret = new List<ResourceDictionary>();
            ret.Add(panel1Control.Page.Resources);
            ret.Add(panel2Control.Page.Resources);
            ret.Add(panel3Control.Page.Resources);
            ret.Add(page.Resources);
            return ret;
        }
        public Visibility WheelVisibility()
        {
            return base.Visibility;
        }
        public void SetWheelVisibility(Visibility v)
        {
            base.Visibility = v;
        }
        /// <summary>
        /// Drives the single count label from the panel that changed. Panel 0 hides it. Panel 1
        /// shows the selected group's project count, even when zero for the open-recent entry and
        /// otherwise only when positive. Panel 2 shows the position as "index+1/total", so the
        /// third of five items reads "3/5".
        /// </summary>
        public void updateCounts(int wheel,MenuItem item)
        {
            switch (wheel)
            {
                case 0: projectCount.Opacity = 0; break;
                case 1:
                    // The same Entry is cast to both WheelGroup and WheelEntry, so entries in
                    // panel 1 must be both.
                    var count = ((WheelGroup)item.Entry).projects.Length;
                    if (((WheelEntry)item.Entry).Contains(cmpCaptionOpenRecent))
                    {
                        projectCount.Opacity = 1;
                        projectCount.Text = count.ToString();
                    }
                    else
                    {
                        if (count > 0)
                        {
                            projectCount.Opacity = 1;
                            projectCount.Text = count.ToString();
                        }
                        else
                            projectCount.Opacity = 0;
                    }
                    break;
                case 2:
                    // With a null item or an empty panel 3, the label keeps its previous text and
                    // opacity.
                    if (item != null)
                    {
                        var projectscount = panel3Control.panel.Children.Count;
                        if (projectscount > 0)
                        {
                            projectCount.Opacity = 1;
                            var index = panel3Control.GetItemIndex(item);
                            projectCount.Text = (index + 1).ToString() + "/" + panel3Control.panel.Children.Count.ToString();
                        }
                    } break;
            }
        }
        public event WheelItemChosenEvent WheelItemChosen;
        private void ItemClick(object sender, MouseButtonEventArgs e)
        {
            // Takes focus before raising the event, so keyboard input goes to this control after a
            // click.
            this.Focus();
            var item = sender as MenuItem;
            var ctrl = GetPanelControl(sender);
            // A double click raises WheelItemChosen on the first click and WheelItemActivated on
            // the second, because ClickCount reaches 2 only on the second press.
            if (e.ClickCount > 1)
            {
                WheelItemActivated(this, GetIndex(ctrl), item, ctrl.GetItemIndex(item));
            }
            else
            {
                WheelItemChosen(this, GetIndex(ctrl), item, ctrl.GetItemIndex(item));
            }
        }
        public void UpdateMiddleArrowImage(bool isActive)
        {
            if (isActive)
            {
                startmarker.Source = leftOnActiveState;
                middlemarker.Source = middleOnActiveState;
                endmarker.Source = rightOnActiveState;
            }
            else
            {
                startmarker.Source = leftOnNotActiveState;
                middlemarker.Source = middleOnNotActiveState;
                endmarker.Source = rightOnNotActiveState;
            }
        }
        /// <summary>
        /// Builds the element's bounds from its attached Canvas.Left and Canvas.Top plus its actual
        /// size. It therefore expects a Canvas parent, and the result is in that canvas's
        /// coordinates. Example: left 10, top 20, size 200 by 300 gives (10,20) to (210,320).
        /// </summary>
        private Rect GetControlRect(FrameworkElement fe)
        {
            var ptTopLeftAnchor = new Point((double)fe.GetValue(Canvas.LeftProperty),(double)fe.GetValue(Canvas.TopProperty));
            var ptBottomRightAnchor = new Point((double)fe.GetValue(Canvas.LeftProperty) + fe.ActualWidth, (double)fe.GetValue(Canvas.TopProperty) + fe.ActualHeight);
            return new Rect(ptTopLeftAnchor, ptBottomRightAnchor);
        }
        /// <summary>
        /// Uses strict comparisons, so a point lying exactly on an edge counts as outside. With the
        /// rect above, (10,50) is outside and (11,50) is inside.
        /// </summary>
        public bool within(Rect r, Point p)
        {
            if (p.X > r.Left && p.X < r.Left + r.Width && p.Y > r.Top && p.Y < r.Top + r.Height)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Hover state per panel, read and written by the mouse handlers and by UpdateArrows and
        /// its helpers.
        /// </summary>
        bool insidePanel3 = false;
        bool insidePanel1 = false;
        bool insidePanel2 = false;
        /// <summary>
        /// Returns the new hover flag for one panel. Arrows are shown only on an outside-to-inside
        /// change and only when the panel has more than one item; they are hidden only on an
        /// inside-to-outside change. Panel widths are reset before the hit test, so the test uses
        /// the widened panel2 background.
        /// </summary>
        private bool HandleArrowsDisplayPanel(MouseEventArgs e, MenuControl panelControl, bool insidePanel)
        {
            this.panel3Control.panelBackground.Width = 210; 
            if (panelControl.panel == panel2Control.panel)
                panelControl.panelBackground.Width = panelControl.ActualWidth + 10;
            var rect = GetControlRect(panelControl.panelBackground);
            // The mouse position is taken relative to panelCanvas, the same space as the
            // Canvas.Left and Top offsets used by GetControlRect.
            var mousepos = e.GetPosition(panelControl.panelCanvas);
            var n = panelControl.panel.Children.Count;
            if (within(rect, mousepos))
            {
                if (n > 1 && !insidePanel)
                {
                    panelControl.topArrow.Visibility = Visibility.Visible;
                    panelControl.botArrow.Visibility = Visibility.Visible;
                }
                insidePanel = true;
            }
            else
            {
                if (insidePanel)
                {
                    panelControl.topArrow.Visibility = Visibility.Collapsed;
                    panelControl.botArrow.Visibility = Visibility.Collapsed;
                }
                insidePanel = false;

            }
            return insidePanel;
        }
        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            // Each panel is tested independently, and each result is stored back for the next move
            // event.
            insidePanel1 = HandleArrowsDisplayPanel(e, panel1Control, insidePanel1);
            insidePanel2 = HandleArrowsDisplayPanel(e, panel2Control, insidePanel2);
            insidePanel3 = HandleArrowsDisplayPanel(e, panel3Control, insidePanel3);
        }
        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            HandleArrowsHidePanel(e);
        }
        /// <summary>
        /// Collapses all six arrows but resets only the panel 2 and 3 flags. insidePanel1 keeps its
        /// value, so LayoutRoot_MouseEnter can show panel 1's arrows again right away.
        /// </summary>
        private void HandleArrowsHidePanel(MouseEventArgs e)
        {
            panel1Control.topArrow.Visibility = Visibility.Collapsed;
            panel1Control.botArrow.Visibility = Visibility.Collapsed;
            panel2Control.topArrow.Visibility = Visibility.Collapsed;
            panel2Control.botArrow.Visibility = Visibility.Collapsed;
            panel3Control.topArrow.Visibility = Visibility.Collapsed;
            panel3Control.botArrow.Visibility = Visibility.Collapsed;
            insidePanel2 = false;
            insidePanel3 = false;
        }
        /// <summary>
        /// Restores arrows from the flags left over from before the mouse left. Panels 2 and 3 also
        /// need at least one item.
        /// </summary>
        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            if (insidePanel1)
            {
                panel1Control.topArrow.Visibility = Visibility.Visible;
                panel1Control.botArrow.Visibility = Visibility.Visible;
            }
            if (insidePanel2 && panel2Control.panel.Children.Count != 0)
            {
                panel2Control.topArrow.Visibility = Visibility.Visible;
                panel2Control.botArrow.Visibility = Visibility.Visible;
                insidePanel2 = true;
            }
            if (insidePanel3 && panel3Control.panel.Children.Count != 0)
            {
                panel3Control.topArrow.Visibility = Visibility.Visible;
                panel3Control.botArrow.Visibility = Visibility.Visible;
                insidePanel3 = true;
            }
        }
        /// <summary>
        /// Makes both arrows of a panel fully active, with a hand cursor.
        /// </summary>
        public void SetArrowsOpacity(MenuControl panelControl)
        {
            panelControl.topArrow.Opacity = 1;
            panelControl.botArrow.Opacity = 1;
            panelControl.topArrow.Cursor = Cursors.Hand;
            panelControl.botArrow.Cursor = Cursors.Hand;
        }
        /// <summary>
        /// A count of 0 or 1 hides both arrows; 2 or more shows them.
        /// </summary>
        private void UpdateArrowsVisibility(MenuControl panel, int count)
        {
            if (count <= 1)
            {
                panel.topArrow.Visibility = Visibility.Collapsed;
                panel.botArrow.Visibility = Visibility.Collapsed;
            }
            else
            {
                panel.topArrow.Visibility = Visibility.Visible;
                panel.botArrow.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Runs only while the mouse is over a panel, and recomputes arrow visibility of the panels
        /// below the one whose selection changed. A new panel 1 selection while hovering panel 2
        /// sizes panel 2's arrows by the category's group count. A new panel 2 selection while
        /// hovering panel 3 sizes panel 3's arrows by the group's project count.
        /// </summary>
        private void UpdateArrowsStatus(MenuControl panelControl, MenuItem item)
        {
            if (insidePanel1)
            {
                UpdateArrowsVisibility(panel2Control, 0);
                UpdateArrowsVisibility(panel3Control, 0);
            }
            if (insidePanel2 && panel1Control.panel == panelControl.panel)
            {
                // Assumes panel 1 entries are WheelCategory and panel 2 entries are WheelGroup.
                var groupcount = ((WheelCategory)(item.Entry)).groups.Length;
                UpdateArrowsVisibility(panel2Control, groupcount);
                UpdateArrowsVisibility(panel3Control, 0);
            }
            if (insidePanel3)
            {
                if (panel2Control.panel == panelControl.panel)
                { 
                    var projectscount = ((WheelGroup)(item.Entry)).projects.Length;
                    UpdateArrowsVisibility(panel3Control, projectscount);
                }
                if (panel1Control.panel == panelControl.panel)
                {
                    UpdateArrowsVisibility(panel3Control, 0);
                }
            }
        }
        /// <summary>
        /// Sets the arrow state after a panel's selection changes. A one-item panel hides its
        /// arrows. Otherwise the arrow pointing past either end is dimmed to 0.3 with a normal
        /// cursor: with 4 items, index 3 dims the bottom arrow and index 0 dims the top one. The
        /// panels below are then reset.
        /// </summary>
        public void UpdateArrows(MenuControl panelControl, MenuItem item)
        {
            var panel = panelControl.panel;
            var n = panel.Children.Count;
            var index = panel.getIndex(item);

            // With a single item the panel-reset block below is skipped entirely, but the panel 3
            // visibility step after it still runs.
            if (n == 1)
            {
                panelControl.topArrow.Visibility = Visibility.Collapsed;
                panelControl.botArrow.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (index == n - 1)
                {
                    panelControl.botArrow.Opacity = 0.3;
                    panelControl.topArrow.Opacity = 1;
                    panelControl.topArrow.Cursor = Cursors.Hand;
                    panelControl.botArrow.Cursor = Cursors.Arrow;
                }
                else if (index == 0)
                {
                    panelControl.topArrow.Cursor = Cursors.Arrow;
                    panelControl.botArrow.Cursor = Cursors.Hand;
                    panelControl.topArrow.Opacity = 0.3;
                    panelControl.botArrow.Opacity = 1;
                }
                else
                {
                    panelControl.topArrow.Cursor = Cursors.Hand;
                    panelControl.botArrow.Cursor = Cursors.Hand;
                    panelControl.topArrow.Opacity = 1;
                    panelControl.botArrow.Opacity = 1;
                }
                UpdateArrowsStatus(panelControl, item);
                if (panel == panel1Control.panel)
                {
                    SetArrowsOpacity(panel2Control);
                    SetArrowsOpacity(panel3Control);
                    // A new panel 1 selection clears panel 3's items and hides it, and resets its
                    // hover flag to match.
                    panel3Control.panel.Children.Clear();
                    panel3Control.Visibility = Visibility.Collapsed;
                    insidePanel3 = false;
                }
                if (panel == panel2Control.panel)
                {
                    SetArrowsOpacity(panel3Control);
                }
            }
            // Outside the branch above, so panel 3 becomes visible after any panel 2 selection,
            // even a one-item one.
            if (panel == panel2Control.panel)
            {
                panel3Control.Visibility = Visibility.Visible;
            }

            // Recolouring is skipped during an arrow click, because panelArrow_Click has already
            // applied the pressed colour itself.
            if (!isArrowClick)
            {
                if (index == n - 1)
                    SetArrowsColorOnItemChange(panelControl, panelControl._botArrow, panelControl._topArrow, insideTopArrow);
                else if (index == 0)
                    SetArrowsColorOnItemChange(panelControl, panelControl._topArrow, panelControl._botArrow, insideBotArrow);
                else
                    panelControl.SetColorCodeOnItemChange(insideTopArrow, insideBotArrow);
            }
        }

        /// <summary>
        /// Clears the colour of the arrow that became dimmed. If the mouse is over the arrow that
        /// stays active, that arrow is highlighted through panel1Control's SetArrowsColor.
        /// </summary>
        private void SetArrowsColorOnItemChange(MenuControl panelControl, Path disablearrow, Path enablearrow, bool hasMouse)
        {
            panelControl.SetArrowsColor(disablearrow, "", false);
            if (hasMouse)
            {
                panel1Control.SetArrowsColor(enablearrow, "#42B0FD", true);
            }
        }

        /// <summary>
        /// Hides both arrows of one panel without changing any hover flag.
        /// </summary>
        public void CollapseArrows(MenuControl panelControl)
        {
            panelControl.topArrow.Visibility = Visibility.Collapsed;
            panelControl.botArrow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Direction passed to HandleMouseKeyArrow; Arrow_Up maps to the previous item.
        /// </summary>
        public enum UpDownKeys
        {
            Arrow_Up = 0,
            Arrow_Down = 1,
        }

        public delegate void WheelArrowEvent(object sender, int wheel);
        public delegate void WheelEvent(object sender);
        /// <summary>
        /// Carries the panel index (0 to 2), the item, and its position within that panel.
        /// </summary>
        public delegate void WheelItemChosenEvent(object sender, int Wheel, MenuItem item, int index);
    }
}
