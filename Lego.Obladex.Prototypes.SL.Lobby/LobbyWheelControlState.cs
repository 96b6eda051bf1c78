/*
 * Coordinates a row of menu wheels, three or a single one, and keeps which wheel has focus in
 * curWheel. Index changes go through that focus. When focus moves right, the wheel two places over
 * (if there is one) is filled from the next wheel's selected entry and shown. When focus moves
 * left, the wheel beyond the current one is hidden. A selection change in one wheel refills the
 * wheel to its right, except that an open-recent entry on wheel 1 starts recentProjectsLoader and
 * defers the notification to its projectsloaded handler. Listeners learn of changes through
 * WheelItemChanged and WheelItemActivated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using Entry = Lego.Obladex.Prototypes.SL.MenuWheel.Entry;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    class LobbyWheelControlState
    {
        /// <summary>
        /// In both delegates, wheel is the zero-based position in WheelStates and item is that
        /// wheel's MenuItem.
        /// </summary>
        public delegate void WheelItemChangedEvent(int wheel, MenuItem item);
        public delegate void WheelItemActivatedEvent(int wheel, MenuItem item);

        private const string cmpCaptionOpen = "cmpCaption_Open";
        private const string cmpCaptionOpenRecent = "cmpCaption_OpenRecent";
        /// <summary>
        /// Length is 3 or 1 depending on the constructor and never changes. Every wheel number
        /// taken by the public methods indexes into this array, leftmost first.
        /// </summary>
        private LobbyWheelState[] WheelStates;
        /// <summary>
        /// Starts at 0 and changes by one step at a time, only in NextWheel and PrevWheel.
        /// </summary>
        private int curWheel;
        private bool showMarker;
        Storyboard ShowMarkerAnim;
        Storyboard HideMarkerAnim;


        /// <summary>
        /// Both constructors attach its projectsloaded event, and the handler writes into wheel 2.
        /// </summary>
        private RecentProjectsLoader recentProjectsLoader = new RecentProjectsLoader();

        /// <summary>
        /// Both events are raised with Invoke and no null check, so handlers must be attached
        /// before any navigation or selection call.
        /// </summary>
        public event WheelItemActivatedEvent WheelItemActivated;
        public event WheelItemChangedEvent WheelItemChanged;

        public int NumWheels
        {
            get
            {
                return WheelStates.Length;
            }
        }

        /// <summary>
        /// The storyboards dictionary must hold showPanelN, hidePanelN and turnPanelN for N from 1
        /// to 3, plus showMarker and hideMarker. A missing key makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public LobbyWheelControlState(StraightWheelMenu Wheel1,
            StraightWheelMenu Wheel2,
            StraightWheelMenu Wheel3,
            Dictionary<string, Storyboard> storyboards)
        {
           
            WheelStates = new LobbyWheelState[3];
            WheelStates[0] = new LobbyWheelState(Wheel1, storyboards["showPanel1"], storyboards["hidePanel1"], storyboards["turnPanel1"]);
            WheelStates[1] = new LobbyWheelState(Wheel2, storyboards["showPanel2"], storyboards["hidePanel2"], storyboards["turnPanel2"]);
            WheelStates[2] = new LobbyWheelState(Wheel3, storyboards["showPanel3"], storyboards["hidePanel3"], storyboards["turnPanel3"]);
            
            ShowMarkerAnim = storyboards["showMarker"];
            HideMarkerAnim = storyboards["hideMarker"];


            recentProjectsLoader.projectsloaded +=new RecentProjectsLoader.ProjectsLoaded(recentProjectsLoader_projectsloaded);
        }



        /// <summary>
        /// Single-wheel layout: it sizes the wheel itself and needs only the panel1 storyboards.
        /// The marker storyboards stay null, but NextWheel never moves focus past the last wheel,
        /// so with one wheel the marker is never animated.
        /// </summary>
        public LobbyWheelControlState(StraightWheelMenu Wheel1,
           Dictionary<string, Storyboard> storyboards)
        {
            Wheel1.MaxWidth = 210d;
            Wheel1.Height = 760d;
            Wheel1.Width = 210d;
            Wheel1.Offset = -1.5;
            Wheel1.Spacing = 12d;
            Wheel1.FadingScaleFactor = 0.22;
            Wheel1.Sizes = " 1.0,0.7,0.2,0.1";
            Wheel1.Spaces = "0.1,0.1,0.1,0.07,0.03";
            Wheel1.ScalePerspective = 0d;
           

            WheelStates = new LobbyWheelState[1];
            WheelStates[0] = new LobbyWheelState(Wheel1, storyboards["showPanel1"], storyboards["hidePanel1"], storyboards["turnPanel1"]);

            recentProjectsLoader.projectsloaded += new RecentProjectsLoader.ProjectsLoaded(recentProjectsLoader_projectsloaded);
        }

        private bool validate(LobbyWheelControlState state)
        {
            return true;
        }

        /// <summary>
        /// Copies each wheel's state from another instance, matched by position. The source must
        /// not have more wheels than this one, or the indexing runs past WheelStates.
        /// </summary>
        public void UpdateState(LobbyWheelControlState state)
        {
            int i = 0;
            foreach (LobbyWheelState wstate in state.WheelStates)
            {
                WheelStates[i].UpdateState(wstate);
                i++;
            }
        }

        public MenuItem GetItem()
        {
            return WheelStates[curWheel].GetItem();
        }

        public int GetWheelIndex()
        {
            return curWheel;
        }

        /// <summary>
        /// Unlike UpdateWheelIndex, this does not move focus, refill the next wheel or raise
        /// WheelItemChanged itself.
        /// </summary>
        public void SetWheelIndex(int Wheel, int index)
        {
            if (Wheel < 0 || Wheel >= WheelStates.Length)
            {
                throw new Exception("bad wheel index");
            }

            
                WheelStates[Wheel].UpdateIndex(index, true, Wheel == 1, true);
            

        }

        /// <summary>
        /// A negative wheel together with a null item and index -1 means activate the item on the
        /// focused wheel. Any other combination is forwarded as given.
        /// </summary>
        public void UpdateWheelItemActivated(int Wheel, MenuItem item, int index)
        {
            if (Wheel < 0 && item == null && index == -1)
            {
                WheelItemActivated.Invoke(curWheel, this.GetItem());
            }
            else
            {
                WheelItemActivated.Invoke(Wheel, item);
            }
        }

        public void UpdateWheelIndex(int Wheel, int index)
        {
            if (index == -1) index = 0;

            if (Wheel < 0 || Wheel >= WheelStates.Length)
            {
                throw new Exception("bad wheel index");

            }

            // Focus moves one wheel at a time so each step hides, shows and notifies as PrevWheel
            // and NextWheel do. If NextWheel refuses because the next wheel is empty, focus stops
            // short, but the index below is still applied to the requested wheel.
            while (curWheel > Wheel)
            {
                PrevWheel();
            }
            while (curWheel < Wheel)
            {
                if (!NextWheel())
                {
                    break;
                }
            }


            // Refilling and notification happen only when UpdateIndex returns true. The last wheel
            // has nothing to its right, so it just raises the change.
            if (WheelStates[Wheel].UpdateIndex(index, false, Wheel == 1, true))
            {

                if (Wheel < (WheelStates.Length - 1))
                {

                    bool showRecentProjects = false;
                    // Wheel 1's selected entry must be a WheelEntry here. If it contains the
                    // open-recent caption, wheel 2 is emptied and filled later by
                    // recentProjectsLoader_projectsloaded.
                    if (Wheel == 1 && (WheelStates[Wheel].GetItem().Entry as WheelEntry).Contains(cmpCaptionOpenRecent))
                    {
                        WheelStates[Wheel + 1].Clear();
                         recentProjectsLoader.Load();
                        showRecentProjects = true;
                    }

                    if (!showRecentProjects)
                    {
                        WheelStates[Wheel + 1].UpdateVisibility(true);
                        WheelStates[Wheel + 1].Clear();
                        // Clearing before refilling from the selected entry means no items from
                        // the previous selection remain in the next wheel.
                        WheelStates[Wheel + 1].UpdateItems(WheelStates[Wheel].GetItem().Entry, true);

                    }

                    else
                    {
                        return; // dont notify anycone about the change it will be done when the items are loaded
                    } 
                }

                WheelItemChanged.Invoke(Wheel, WheelStates[Wheel].GetItem());
            }

            // Even when the index did not change, an unselected item is marked selected and
            // another WheelItemChanged is raised, so one call can raise the event twice.
            MenuItem item = WheelStates[Wheel].GetItem();
            if (!item.Selected)
            {
                item.Selected = true;
                item.CurState = MenuItem.State.Selected;
                WheelItemChanged.Invoke(Wheel, WheelStates[Wheel].GetItem());

            }
           
        }

        /// <summary>
        /// Example: three projects hide wheel 2, load into it, select index 0, and show it again.
        /// An empty array leaves wheel 2 as it was cleared before Load. Either way the array is
        /// stored on wheel 1's selected entry, which must be a WheelGroup, and the notification
        /// deferred by UpdateWheelIndex is raised for wheel 1.
        /// </summary>
        void recentProjectsLoader_projectsloaded(object sender, WheelProject[] projects)
        {
            if (projects.Length > 0)
            {

                WheelStates[2].UpdateVisibility(false);
                WheelStates[2].UpdateItems(projects, false);
                WheelStates[2].UpdateIndex(0, true, false, false);
                WheelStates[2].UpdateVisibility(true);

            }
            (WheelStates[1].GetItem().Entry as WheelGroup).projects = projects;

			WheelItemChanged.Invoke(1, WheelStates[1].GetItem());
        }

        public void UpdateWheelVisibility(int Wheel, bool show)
        {
            if (Wheel < 0 || Wheel >= WheelStates.Length)
            {
                throw new Exception("bad wheel index");
            }

            // Shown wheels must form a run from the left: a wheel can be hidden only while every
            // wheel to its right is hidden, and shown only while every wheel to its left is shown.
            // Since the constructors build one or three wheels, cases 1 and 2 are reached only
            // with three, so index 2 exists there.
            switch (Wheel)
            {
                case 0:
                    if (!show)
                    {
                        // The single search wheel has no wheels to its right.
                        if (WheelStates.Length > 1 && WheelStates[1].Shown)
                        {
                     
                            throw new Exception("cant hide wheel 1 with wheel 2 showing");
                        }
                        if (WheelStates.Length > 2 && WheelStates[2].Shown)
                        {
                            throw new Exception("cant hide wheel 1 with wheel 3 showing");
                        }

                    }
                    break;
                case 1:
                    if (!show)
                    {
                        if (WheelStates[2].Shown)
                        {
                            throw new Exception("cant hide wheel 2 with wheel 3 showing");
                        }
                    }
                    else
                    {
                        if (!WheelStates[0].Shown)
                        {
                            throw new Exception("cant show wheel 2 with wheel 1 hidden");
                        }
                    }
                    break;
                case 2:
                    if (show)
                    {
                        if (!WheelStates[0].Shown)
                        {
                            throw new Exception("cant show wheel 3 with wheel 1 hidden");
                        }
                        if (!WheelStates[1].Shown)
                        {
                            throw new Exception("cant show wheel 3 with wheel 2 hidden");
                        }

                    }
                    break;
            }

            WheelStates[Wheel].UpdateVisibility(show);
        }

        /// <summary>
        /// Unlike UpdateWheelVisibility, there is no range check here, so an out-of-range wheel
        /// fails on the array index.
        /// </summary>
        public void UpdateWheelArrowsState(int Wheel, LobbyWheelArrowsState state)
        {
            WheelStates[Wheel].UpdateArrowsState(state);
        }
        /// <summary>
        /// Same unchecked indexing as UpdateWheelArrowsState.
        /// </summary>
        public void UpdateItems(int Wheel, object entry, bool show)
        {
            WheelStates[Wheel].UpdateItems(entry, show);

        }

        /// <summary>
        /// Any exception from the move, including a bad wheel index, is discarded and the call
        /// returns normally.
        /// </summary>
        public void NextItem()
        {
            try
            {
                UpdateWheelIndex(curWheel, WheelStates[curWheel].Index + 1);
            }
            catch(Exception)
            {
            }

        }

        /// <summary>
        /// Moves the given wheel rather than the focused one, and UpdateWheelIndex moves focus to
        /// that wheel first.
        /// </summary>
        public void ArrowNextItem(int wheel)
        {
            try
            {
                UpdateWheelIndex(wheel, WheelStates[wheel].Index + 1);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// From index 0 this asks for -1, which UpdateWheelIndex turns back into 0, so the first
        /// item is selected again.
        /// </summary>
        public void PrevItem()
        {
            try
            {
                UpdateWheelIndex(curWheel, WheelStates[curWheel].Index - 1);
            }
            catch(Exception)
            {
            }

        }

        public void ArrowPrevItem(int wheel)
        {
            try
            {
                UpdateWheelIndex(wheel, WheelStates[wheel].Index - 1);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Starts a storyboard only when the requested state differs from showMarker, so repeated
        /// calls do not restart the animation.
        /// </summary>
        private void UpdateShowMarker(bool show)
        {
            if (showMarker != show)
            {

                if (show)
                {

                    ShowMarkerAnim.Begin();

                }
                else
                {
                    HideMarkerAnim.Begin();
                }

                showMarker = show;
            }
        }

        /// <summary>
        /// Fills wheel curWheel + 2 from wheel curWheel + 1's selected entry, so it needs three
        /// wheels and focus on wheel 0. Otherwise the index is out of range.
        /// </summary>
        public void ForceLoadProjectsForFirstCategory()
        {
            WheelStates[curWheel + 2].UpdateItems(WheelStates[curWheel + 1].GetItem().Entry, true);
        }

        /// <summary>
        /// Returns false only when the next wheel has no children, and focus then stays where it
        /// is. On the last wheel it returns true without moving.
        /// </summary>
        public bool NextWheel()
        {

            if (curWheel < (WheelStates.Length - 1))
            {
             
                    if (WheelStates[curWheel + 1].numChildren() > 0)
                    {
                           
                            if (curWheel < (WheelStates.Length - 2))
                            {
                                
                                    // Before focus moves from 0 to 1, wheel 2 is filled from wheel
                                    // 1's selected entry and shown. This needs wheels 0 and 1
                                    // already shown, or UpdateWheelVisibility throws.
                                    WheelStates[curWheel + 2].UpdateItems(WheelStates[curWheel + 1].GetItem().Entry, true);

                                UpdateWheelVisibility(curWheel + 2, true);

                            }

                            if (curWheel == 0)
                            {
                                WheelStates[curWheel].DeActivePrevWheelItem();
                            }
                            curWheel++;
                            // Reaching wheel 1 shows the marker, and PrevWheel hides it again on
                            // returning to 0.
                            if (curWheel == 1)
                            {
                                UpdateShowMarker(true);
                            }

               
                            // The newly focused wheel sets up its selection before listeners are
                            // told about its item.
                            WheelStates[curWheel].InitSelected();
            

                            WheelItemChanged.Invoke(curWheel, WheelStates[curWheel].GetItem());

                            
                    }
                
                  else
                  {
                     return false;
                  }
              

                 }
            return true;

        }

        public void PrevWheel()
        {
            if (curWheel > 0)
            {

                // The wheel to the right of the focused one is hidden before focus leaves. The
                // last wheel has none, so going from 2 to 0 hides wheel 2 only on the second step,
                // from 1 to 0.
                if (curWheel < (WheelStates.Length - 1))
                {
                    UpdateWheelVisibility(curWheel + 1, false);
                }

                WheelStates[curWheel].Deselect();

                curWheel--;
                if (curWheel == 0)
                {
                    UpdateShowMarker(false);
                }

                 WheelStates[curWheel].InitSelected();
                       

                WheelItemChanged.Invoke(curWheel, WheelStates[curWheel].GetItem());

            }
        }

    }
}
