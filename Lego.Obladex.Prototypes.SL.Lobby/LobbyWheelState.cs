/*
 * Holds the state of one lobby wheel: which child is selected, whether the wheel and its arrows
 * are shown, and the storyboards that move it. LobbyWheelArrowsState keeps three arrow flags under
 * the rule that hidden arrows cannot be enabled. LobbyWheelState wraps a StraightWheelMenu and
 * three storyboards. It moves the selection either at once through SetOffset or by filling the
 * turn storyboard's key frames and starting it. New items go in at once when the wheel is hidden.
 * On a shown wheel they are swapped in from a per-frame rendering callback that stops and replays
 * the show animation around the swap.
 */
using Lego.Obladex.Prototypes.SL.MenuWheel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /* maintain the srate of one wheel */
    internal class LobbyWheelArrowsState
    {
        private bool ShowArrows;
        private bool EnableTopArrow;
        private bool EnableBotArrow;

        /// <summary>
        /// Fails only when the arrows are hidden but one of them is enabled: (false, true, false)
        /// fails, while (false, false, false) and (true, true, false) pass.
        /// </summary>
        private bool validate(bool show, bool top, bool bot)
        {
            if (!show)
            {
                if (bot || top)
                {
                   return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies all three flags from another instance, but only when they pass the check; a
        /// failing state is ignored here, whereas the constructor throws for it.
        /// </summary>
        public void UpdateState(LobbyWheelArrowsState state)
        {
            if (validate(state.ShowArrows, state.EnableTopArrow, state.EnableBotArrow))
            {
                this.ShowArrows = state.ShowArrows;
                this.EnableBotArrow = state.EnableBotArrow;
                this.EnableTopArrow = state.EnableTopArrow;
            }
        }

        /// <summary>
        /// Throws for a hidden-but-enabled combination, so every constructed instance satisfies the
        /// rule.
        /// </summary>
        public LobbyWheelArrowsState(bool show, bool top, bool bot)
        {
            if (!validate(show, top, bot))
            {
                throw new Exception("cant enable hidden arrows");
            }
            this.ShowArrows = show;
            this.EnableTopArrow = top;
            this.EnableBotArrow = bot;
        }
    }

    internal class LobbyWheelState : System.Object
    {
        /// <summary>
        /// Index of the selected child of link; it is set as soon as a turn starts, not when the
        /// turn ends.
        /// </summary>
        private int WheelIndex;
        private bool ShowWheel;
        private LobbyWheelArrowsState WheelArrowsState;

        // STORYBOARDS
        private Storyboard ShowAnim;
        private Storyboard HideAnim;
        private Storyboard TurnAnim;

        // STORYBOARD KEYFRAMES
        private DoubleKeyFrame startFrame;   // scrolling animation
        private DoubleKeyFrame stopFrame;

        private DoubleKeyFrame startAngleFrame;  // rotate x-axis
        private DoubleKeyFrame stopAngleFrame;


        /// <summary>
        /// The wheel panel being driven; its Children are cast to MenuItem throughout, so every
        /// child is expected to be one.
        /// </summary>
        private StraightWheelMenu  link;

        public bool Shown
        {
            get { return ShowWheel; }
        }
        public int Index
        {
            get { return WheelIndex; }
        }
        /// <summary>
        /// The panel's own WheelIndex is a double that the turn storyboard sweeps through
        /// fractional values, so mid-turn 2.7 reads as 2.
        /// </summary>
        public int OffsetIndex
        {
            get { return (int)Math.Floor(link.WheelIndex); }
        }
        public  LobbyWheelArrowsState ArrowsState
        {
             get  { return WheelArrowsState; }
        }

        private bool validate(LobbyWheelState s)
        {
            return false;
        }

        public int numChildren()
        {
            return link.Children.Count;
        }

        public void UpdateState(LobbyWheelState state)
        {
            if (validate(state))
            {
                UpdateIndex(state.WheelIndex, false, false, true);
                UpdateVisibility(state.ShowWheel);
                UpdateArrowsState(state.ArrowsState);
            }
            else
            {
                throw new Exception("bad state");
            }
        }

        /// <summary>
        /// Target child for the next select; Deselect sets it to -1, which makes __SwitchActiveItem
        /// do nothing until UpdateIndex sets a new target.
        /// </summary>
        int __delayedNewIndex;
        /// <summary>
        /// Marks the pending target child as selected or not and resets its visual state to Normal.
        /// </summary>
        void __SwitchActiveItem(bool selected)
        {
            if (__delayedNewIndex >= 0)
            {
                MenuItem item =
                    link.Children[__delayedNewIndex] as MenuItem;
                if(selected)
                    item.Selected = true;
                else
                    item.Selected = false;
                item.CurState = MenuItem.State.Normal;
            }
        }
        /// <summary>
        /// Returns true only when the selection moves. With a single child any index becomes 0, and
        /// out-of-range indexes throw. The old child is cleared first. With force the jump is
        /// instant. Otherwise the key frames are filled from the panel's current index and angle to
        /// the target, and the target's stop angle is the negative of its original angle, so a
        /// child at 0.5 rad turns to 0. With delaySelect the target is selected only when the turn
        /// ends, and then always as selected, ignoring isSelected.
        /// </summary>
        public bool UpdateIndex(int index, bool force, bool delaySelect, bool isSelected)
        {
            if (link.Children.Count ==1)
                index = 0;

            if (index < 0 || index >= link.Children.Count)
            {
                throw new Exception("bad index");
            }
            if (WheelIndex != index)
            {
                MenuItem currentButton =
                    link.Children[WheelIndex] as MenuItem;
                currentButton.Selected = false;
                currentButton.CurState = MenuItem.State.Normal;
                this.__delayedNewIndex = index;
                if (force)
                {
                    __SwitchActiveItem(isSelected);
                    SetOffset(index);

                }
                else
                {
                    // These key-frame fields are found by name in the constructor; the animated
                    // path needs all four.
                    startFrame.Value = link.WheelIndex;
                    stopFrame.Value = index;
                    // animate the rotation of the children
                    double orgAngle = (double)link.Children[index].GetValue(StraightWheelMenu.OrgAngleProperty);
                    startAngleFrame.Value = link.WheelAngle;
                    stopAngleFrame.Value = -orgAngle;

                    // Removing before re-adding keeps at most one subscription, so a turn started
                    // without delaySelect does not fire a select left over from an earlier call.
                    TurnAnim.Completed -= this.TurnAnimCompletedHandler;
                    if (delaySelect)
                    {
                        TurnAnim.Completed += this.TurnAnimCompletedHandler;
                    }
                    else
                    {
                        __SwitchActiveItem(isSelected);
                    }
                    TurnAnim.Begin();
                   

                }
                WheelIndex = index;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears every child first, then selects the pending target, so only that child stays
        /// selected after the turn.
        /// </summary>
        private void TurnAnim_Completed(object sender, EventArgs e)
        {
            this.DeselectCaptionItem();
            __SwitchActiveItem(true);
        }

        /// <summary>
        /// Walks the children from last to first, resetting each to unselected and Normal.
        /// </summary>
        private void DeselectCaptionItem()
        {
            int childIndex = link.Children.Count;

            while (childIndex > 0)
            {
                childIndex--;

                MenuItem currentButton = link.Children[childIndex] as MenuItem;
                currentButton.Selected = false;
                currentButton.CurState = MenuItem.State.Normal;
            }
        }

        /// <summary>
        /// Acts only on a real change. When hiding, the arrows are switched off while ShowWheel is
        /// still true, because UpdateArrowsState throws once the wheel counts as hidden.
        /// </summary>
        public void UpdateVisibility(bool show)
        {
            if (show != ShowWheel)
            {
                if (!show) {
                UpdateArrowsState(new LobbyWheelArrowsState(false, false, false));
                    HideAnim.Begin();
                }
                else
                {
                    ShowAnim.Begin();
                }
                ShowWheel = show;
            }
        }

        /// <summary>
        /// Only a shown wheel may take arrow changes; a failing state is ignored by
        /// LobbyWheelArrowsState.UpdateState.
        /// </summary>
        public void UpdateArrowsState(LobbyWheelArrowsState state)
        {
            if (!ShowWheel)
            {
                throw new Exception("not allowed to set arrow state for hidden wheel");
            }
            WheelArrowsState.UpdateState(state);
        }

        private int calcPanelIndex(StraightWheelMenu panel)
        {
            return 0;
        }

        /// <summary>
        /// One child step is 2π divided by Spacing, negated per index: with Spacing 8, index 2
        /// gives -2 × 0.785 ≈ -1.571.
        /// </summary>
        private double calcPanelOffset(StraightWheelMenu panel, int index)
        {           
            return -index * ((Math.PI * 2.0) / panel.Spacing);

        }

        /// <summary>
        /// Clears the current child and disables any pending select by setting the target to -1.
        /// </summary>
        public void Deselect()
        {
            if (link.Children.Count > 0)
            {
                MenuItem item = link.Children[this.WheelIndex] as MenuItem;
                item.Selected =false;
                item.CurState = MenuItem.State.Normal;
            }
            __delayedNewIndex = -1;
        }

        public void InitSelected()
        {
            if (link.Children.Count > 0)
            {
                MenuItem item = link.Children[this.WheelIndex] as MenuItem;

                item.Selected = true;
                item.CurState = MenuItem.State.Normal;
            }

        }

        public void DeActivePrevWheelItem()
        {
            if (link.Children.Count > 0)
            {
                MenuItem item = link.Children[this.WheelIndex] as MenuItem;
                item.Selected = true;
                item.DeActiveState = MenuItem.State.Normal;
            }
        }

        /// <summary>
        /// Jumps the panel straight to the child's position without animation; it does not change
        /// the WheelIndex field.
        /// </summary>
        public void SetOffset(int index)
        {
            if (index < 0 || index >= link.Children.Count)
            {
                throw new Exception("Bad index");
            }
            link.WheelIndex = index;
            link.Offset = calcPanelOffset(link, index);
        }

        /// <summary>
        /// Plays the same turn as UpdateIndex, but it neither changes the selection nor the
        /// WheelIndex field, and it leaves the Completed subscription as it is.
        /// </summary>
        public void UpdateOffset(int index)
        {
            if (index < 0 || index >= link.Children.Count)
            {
                throw new Exception("Bad index");
            }

            startFrame.Value = link.WheelIndex;
            stopFrame.Value = index;
            // animate the rotation of the children
            double orgAngle = (double)link.Children[index].GetValue(StraightWheelMenu.OrgAngleProperty);
            startAngleFrame.Value = link.WheelAngle;
            stopAngleFrame.Value = -orgAngle;

            TurnAnim.Begin();
        }

        /// <summary>
        /// State shared between UpdateItems and the rendering callback for a deferred item swap.
        /// </summary>
        private DateTime UpdateItemsStart;
        private List<Panel> UpdateItemsItems;
        private bool UpdateItemsItemsSet;
        private bool UpdateItemsStarted;

        /// <summary>
        /// Builds one panel per entry. A category gives caption items, while a group or a project
        /// array gives image items. Any other value is taken as an Entry array. The pending turn is
        /// stopped before the items change.
        /// </summary>
        public void UpdateItems(object entry, bool show)
        {
            UpdateItemsItems = new List<Panel>();

            if (entry is WheelCategory)
            {
                var cat = (WheelCategory)entry;
                foreach (var item in cat.groups)
                {

                    UpdateItemsItems.Add(new CaptionItem(item, cat.ToggleColor, item.isDatalogging));
                }
            }
            else if (entry is WheelGroup)
            {
                foreach (var item in ((WheelGroup)entry).projects)
                {
                    UpdateItemsItems.Add(new ImageItem(item, false, string.Empty,item.isDatalogging));
                }
            }
            else if (entry is WheelProject[])
            {
                foreach (var item in (WheelProject[])entry)
                {
                    UpdateItemsItems.Add(new ImageItem(item, false, string.Empty, item.isDatalogging));
                }
            }
            else
            {
                // Each element of this array must be a WheelCategory, since its toggle colour is
                // read through that cast.
                foreach (var item in (Entry[])entry)
                {
                    string toggleColor = ((WheelCategory)item).ToggleColor;
                    UpdateItemsItems.Add(new ImageItem(item, true, toggleColor, false));
                }
            }
            TurnAnim.Stop();

            if (ShowWheel)
            {
                // Resetting the flags and re-subscribing with -= then += keeps one callback even
                // if this runs again before the swap finishes; UpdateVisibility(true) changes
                // nothing here because the wheel is already shown.
                if (show)
                {
                    UpdateItemsStart = DateTime.Now;
                    UpdateItemsItemsSet = false;
                    UpdateItemsStarted = false;
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                }
                UpdateVisibility(show);
            }
            // A wheel hidden just above takes the new items at once, as does one already hidden.
            if (!ShowWheel)
            {
                link.setItems(UpdateItemsItems);
                // calcPanelIndex returns 0, so new items always start at the first child;
                // SetOffset is skipped for an empty list because it would throw.
                WheelIndex = calcPanelIndex(link);
                if (UpdateItemsItems.Count > 0)
                    SetOffset(WheelIndex);
            }
        }

        /// <summary>
        /// The first frame after subscribing is skipped; later frames stop the show animation until
        /// the delay has passed. The items are then swapped and positioned, and the show animation
        /// starts again.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (!UpdateItemsStarted)
            {
                UpdateItemsStarted = true;
                return;
            }

            if (!UpdateItemsItemsSet)
            {
                ShowAnim.Stop();
                
                // Ticks are 100 ns units, so 500 ticks is only 0.05 ms. The callback unsubscribes
                // once the items are set.
                if (DateTime.Now.Ticks - UpdateItemsStart.Ticks > 500)
                {
                    link.setItems(UpdateItemsItems);
                    WheelIndex = calcPanelIndex(link);
                    if (UpdateItemsItems.Count > 0)
                        SetOffset(WheelIndex);
                    UpdateItemsItemsSet = true;
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    ShowAnim.Begin();
                }
            }
        }
        /// <summary>
        /// Returns the selected child, or null when the wheel has no children.
        /// </summary>
        public MenuItem GetItem()
        {
            if (link.Children.Count > 0)
                return (MenuItem)link.Children[this.WheelIndex];
            else
                return null;
        }

        private EventHandler TurnAnimCompletedHandler;

        /// <summary>
        /// Starts with all arrows off and the wheel counted as hidden, at index 0. The turn
        /// storyboard must hold key-frame animations targeting WheelIndex and WheelAngle. Their
        /// frames must be named with the prefixes startIndex, stopIndex, startAngle and stopAngle,
        /// or the matching fields stay null.
        /// </summary>
        public LobbyWheelState(StraightWheelMenu wheel, Storyboard _ShowAnim, Storyboard _HideAnim, Storyboard _TurnAnim)
        {
            this.link = wheel;
            this.WheelArrowsState = new LobbyWheelArrowsState(false, false, false);

            this.ShowAnim = _ShowAnim;
            this.HideAnim = _HideAnim;
            this.TurnAnim = _TurnAnim;

            // One delegate instance is kept so the exact handler can later be removed from
            // TurnAnim.Completed.
            this.TurnAnimCompletedHandler = new EventHandler(TurnAnim_Completed);

            foreach (Timeline animation in TurnAnim.Children)
            {
                if (animation is DoubleAnimationUsingKeyFrames)
                {
                    DoubleAnimationUsingKeyFrames dkAnim = (DoubleAnimationUsingKeyFrames)animation;
                    string target = Storyboard.GetTargetProperty(dkAnim).Path;
                    if (target == "WheelIndex")
                    {
                        foreach(DoubleKeyFrame kframe in dkAnim.KeyFrames)
                        {
                            string name=(string)kframe.GetValue(FrameworkElement.NameProperty);
                            if (name.StartsWith("startIndex"))
                            {
                                startFrame = kframe;
                            }
                            else if (name.StartsWith("stopIndex"))
                            {
                                stopFrame = kframe;
                            }
                        }
                    }
                    else if (target == "WheelAngle")
                    {
                        foreach(DoubleKeyFrame kframe in dkAnim.KeyFrames)
                        {
                            string name=(string)kframe.GetValue(FrameworkElement.NameProperty);
                            if (name.StartsWith("startAngle"))
                            {
                                startAngleFrame = kframe;
                            }
                            else if (name.StartsWith("stopAngle"))
                            {
                                stopAngleFrame = kframe;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes all children but leaves WheelIndex unchanged.
        /// </summary>
        public void Clear()
        {
            link.Children.Clear();
        }
    }
}
