/*
 * Routes lobby input to one of two wheel sets, each held by a LobbyWheelControlState: a
 * three-wheel menu of categories, groups and projects, and a single wheel of search results. The
 * constructor styles the second and third menu wheels and collects named storyboards from the
 * resource dictionaries into keyed maps. It then builds both sets and subscribes to each set's
 * item events. After that, every navigation or query call goes to the menu set or the search set,
 * chosen by the current main state. Item change and activation events from both sets are re-raised
 * through the same two handlers. A listener must be attached to WheelItemChanged before InitMenu
 * runs, because InitMenu raises it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lego.Obladex.Prototypes.SL.MenuWheel;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// Sends every request either to the menu wheel set or to the search wheel set, depending on
    /// mainState, and forwards the events of both sets.
    /// </summary>
    public class LobbyStateMachine
    {

        public enum MainState
        {
            State_Menu,
            State_Search,
        }

        public delegate void MainStateChangedEvent(MainState mainState);
        /// <summary>
        /// Same signatures as the LobbyWheelControlState delegates, so the private handlers pass
        /// wheel and item through unchanged.
        /// </summary>
        public delegate void WheelItemChangedEvent(int wheel, MenuItem item);
        public delegate void WheelItemActivatedEvent(int wheel, MenuItem item);
        public event MainStateChangedEvent MainStateChanged;

        private LobbyWheelControlState _menustate;
        private LobbyWheelControlState _searchstate;
        /// <summary>
        /// Kept only so SetWheel2 and SetWheel3 can restyle these wheels; the first menu wheel and
        /// the search wheel are handed straight to their sets.
        /// </summary>
        private StraightWheelMenu _wheel2;
        private StraightWheelMenu _wheel3;

        private MainState _mainState;
        public MainState mainState
        {
            set
            {
                // The event fires only when the value differs; setting the same state again is
                // silent.
                bool changed = !(value == _mainState);
                _mainState = value;
                if (changed)
                {
                    if (MainStateChanged != null)
                    {
                        // Handlers run after _mainState is stored, so reading mainState inside
                        // them returns the new value.
                        MainStateChanged.Invoke(value);
                    }
                }
            }

            get
            {
                return _mainState;
            }
        }

        public event WheelItemChangedEvent WheelItemChanged;
        public event WheelItemActivatedEvent WheelItemActivated;

        /// <summary>
        /// Returns the selected item of whichever wheel is active in the current set, not of a
        /// wheel the caller picks.
        /// </summary>
        public MenuItem GetItem()
        {

            if (_mainState == MainState.State_Menu)
            {
                return _menustate.GetItem();
            }

            return _searchstate.GetItem();

        }

        /// <summary>
        /// In search mode this is always 0: the search set's NextWheel has no further wheel to
        /// reach, and its PrevWheel needs an index above 0.
        /// </summary>
        public int GetWheelIndex()
        {
            if (_mainState == MainState.State_Menu)
            {
                return _menustate.GetWheelIndex();
            }

            return _searchstate.GetWheelIndex();
        }

        public LobbyStateMachine(StraightWheelMenu Wheel1, StraightWheelMenu Wheel2, StraightWheelMenu Wheel3,
            List<ResourceDictionary> WheelResources,
            StraightWheelMenu SearchWheel, ResourceDictionary SearchWheelResources)
        {
            _mainState = MainState.State_Menu;
            // Both fields must be set before SetWheel2 and SetWheel3 run, since those write
            // straight to them.
            _wheel2 = Wheel2;
            _wheel3 = Wheel3;




            SetWheel2();
            SetWheel3();

            int i = 0;

            // Storyboards are matched by their Name property, not their resource key, and a later
            // match with the same name and position overwrites an earlier one. For example,
            // fadeInPanel in entry 1 becomes showPanel2. A key left unfilled makes the
            // LobbyWheelControlState constructor throw KeyNotFoundException.
            Dictionary<string, Storyboard> storyboards = new Dictionary<string, Storyboard>();

            // The position in WheelResources decides the key names: entries 0 to 2 style wheels 1
            // to 3, and entry 3 holds the marker animations. Any other order breaks the keys that
            // LobbyWheelControlState expects.
            foreach (ResourceDictionary resources in WheelResources)
            {
                foreach (DictionaryEntry kvp in resources)
                {
                    if (kvp.Value is Storyboard)
                    {
                        Storyboard storyboard = (Storyboard)kvp.Value;
                        string name = (string)storyboard.GetValue(FrameworkElement.NameProperty);

                        if (name == "fadeInPanel" && i== 0)
                        {
                            storyboards["showPanel1"] = storyboard;

                        }
                        if (name == "fadeOutPanel" && i== 0)
                        {
                            storyboards["hidePanel1"] = storyboard;
                        }
                        if (name == "fadeInPanel" && i == 1)
                        {
                            storyboards["showPanel2"] = storyboard;
                        }
                        if (name == "fadeOutPanel" && i == 1)
                        {
                            storyboards["hidePanel2"] = storyboard;
                        }
                        if (name == "fadeInPanel" && i == 2)
                        {
                            storyboards["showPanel3"] = storyboard;
                        }
                        if (name == "fadeOutPanel" && i == 2)
                        {
                            storyboards["hidePanel3"] = storyboard;
                        }
                        // Each wheel has its own turn animation name, AngleAnim, AngleAnim2 or
                        // AngleAnim3, unlike the shared fade names.
                        if (name == "AngleAnim" && i == 0)
                        {
                            storyboards["turnPanel1"] = storyboard;
                        }
                        if (name == "AngleAnim2" && i == 1)
                        {
                            storyboards["turnPanel2"] = storyboard;
                        }
                        if (name == "AngleAnim3" && i == 2)
                        {
                            storyboards["turnPanel3"] = storyboard;
                        }

                        if (name == "fadeInMarker" && i == 3)
                        {
                            storyboards["showMarker"] = storyboard;
                        }
                        if (name == "fadeOutMarker" && i == 3)
                        {
                            storyboards["hideMarker"] = storyboard;
                        }

                    }
                }

                i++;
            }


            // Events are hooked after construction, and the constructor raises none, so no change
            // is missed.
            _menustate = new LobbyWheelControlState(Wheel1, Wheel2, Wheel3, storyboards);

            _menustate.WheelItemChanged+=new LobbyWheelControlState.WheelItemChangedEvent(_state_WheelItemChanged);
            _menustate.WheelItemActivated+= new LobbyWheelControlState.WheelItemActivatedEvent(_state_WheelItemActivated);



            Dictionary<string, Storyboard> searchStoryboards = new Dictionary<string, Storyboard>();

            // Only the three wheel-one keys are gathered, because the single-wheel constructor
            // reads no marker storyboards.
            foreach (DictionaryEntry kvp in SearchWheelResources)
            {
                if (kvp.Value is Storyboard)
                {
                    Storyboard storyboard = (Storyboard)kvp.Value;
                    string name = (string)storyboard.GetValue(FrameworkElement.NameProperty);

                    if (name == "fadeInPanel" )
                    {
                        searchStoryboards["showPanel1"] = storyboard;

                    }
                    if (name == "fadeOutPanel" )
                    {
                        searchStoryboards["hidePanel1"] = storyboard;
                    }              
                    if (name == "AngleAnim" )
                    {
                        searchStoryboards["turnPanel1"] = storyboard;
                    }
            
                }
            }


            _searchstate = new LobbyWheelControlState(SearchWheel, searchStoryboards);
            _searchstate.WheelItemChanged += new LobbyWheelControlState.WheelItemChangedEvent(_state_WheelItemChanged);
            _searchstate.WheelItemActivated += new LobbyWheelControlState.WheelItemActivatedEvent(_state_WheelItemActivated);
                
            
        }

        /// <summary>
        /// Both sets feed this handler, and it calls Invoke directly, so a subscriber must be
        /// attached before any activation is raised.
        /// </summary>
        void _state_WheelItemActivated(int wheel, MenuItem item)
        {
            WheelItemActivated.Invoke(wheel, item);
        }


        public void SetWheel2()
        {
            // Setting MinWidth and MaxWidth both to 390 pins the width. The size, space and fading
            // lists are cleared and their scale factors set to 0.
            _wheel2.MaxWidth = 390d;
            _wheel2.MinWidth = 390d;
            _wheel2.Offset = -0.57;
            _wheel2.Spacing = 43d;
            _wheel2.ScalePerspective = 0.5;
            _wheel2.FadingScaleFactor = 0d;
            _wheel2.Sizes = null;
            _wheel2.Spaces = null;
            _wheel2.Fadings = null;
            _wheel2.SpacingScaleFactor = 0;
            _wheel2.SizeScaleFactor = 0;



        }

        public void SetWheel3()
        {
            
            // These values match those the search set's constructor gives its wheel, which
            // additionally gets a Height of 760. So the third menu wheel and the search wheel
            // share width, offset, spacing and size lists.
            _wheel3.MaxWidth = 210d;
            _wheel3.Width = 210d;
            _wheel3.Offset = -1.5;
            _wheel3.Spacing = 12d;
            _wheel3.FadingScaleFactor = 0.22;
            _wheel3.Sizes = " 1.0,0.7,0.2,0.1";
            _wheel3.Spaces = "0.1,0.1,0.1,0.07,0.03";
            _wheel3.ScalePerspective = 0d;
        }

      

        /// <summary>
        /// Forwards changes from both sets with the wheel number as given, so wheel 0 can mean the
        /// category wheel or the search wheel. Listeners can read mainState to tell them apart.
        /// </summary>
        void _state_WheelItemChanged(int wheel, MenuItem item)
        {
            WheelItemChanged.Invoke(wheel, item);
        }
        /// <summary>
        /// Order matters: wheel 0 is filled and selected, its first category fills wheel 1, the
        /// first group's projects fill wheel 2, and wheels are shown from left to right to satisfy
        /// UpdateWheelVisibility. NextWheel then moves the focus to the groups. This needs at least
        /// one category that is a WheelCategory with at least one group.
        /// </summary>
        public void InitMenu( Entry[] entries)
        {
            _menustate.UpdateItems(0, entries, false);


            _menustate.UpdateWheelIndex(0, 0);
           
            _menustate.UpdateWheelVisibility(0, true);
    

            // The menu set's active wheel is still 0 here, so GetItem returns the category
            // selected on wheel 0. If it is not a WheelCategory, category is null and reading
            // groups throws.
            MenuItem item = _menustate.GetItem();
            WheelCategory category = _menustate.GetItem().Entry as WheelCategory;
            _menustate.UpdateItems(1, item.Entry, false);

            WheelGroup group = category.groups[0];
             _menustate.UpdateItems(2, group.projects, false);
           

            _menustate.UpdateWheelVisibility(1, true);
            // This first steps the active wheel from 0 to 1 through NextWheel, which refills wheel
            // 2 from the selected group, shows it and raises WheelItemChanged. Showing wheel 2
            // again below passes the visibility check because wheels 0 and 1 are shown. The final
            // NextWheel then moves the active wheel to 2 if wheel 2 has items.
            _menustate.UpdateWheelIndex(1, 0);

            _menustate.UpdateWheelVisibility(2, true);
           

            _menustate.NextWheel();

        
        }

        public void InitSearch(WheelProject[] projects)
        {


            // Only fills the search wheel. Routing still follows mainState, which this does not
            // change.
            _searchstate.UpdateItems(0, projects, true);
        }

        /// <summary>
        /// Passing (-1, null, -1) makes the chosen set report its own current item; any other call
        /// re-raises the given wheel and item as they are.
        /// </summary>
        public void UpdateWheelItemActivated(int Wheel, MenuItem item, int index)
        {

            if (_mainState == MainState.State_Menu)
            {
                _menustate.UpdateWheelItemActivated(Wheel, item, index);
            }
            else
            {
                _searchstate.UpdateWheelItemActivated(Wheel, item, index);
            }
        }

        /// <summary>
        /// Errors such as an out-of-range wheel are swallowed here, so a bad request is ignored.
        /// </summary>
        public void UpdateWheelIndex(int Wheel, int index)
        {

            try
            {
                if (_mainState == MainState.State_Menu)
                {
                    _menustate.UpdateWheelIndex(Wheel, index);
                }
                else
                {
                    _searchstate.UpdateWheelIndex(Wheel, index);
                }
            }
            catch(Exception)
            {
            }
   

        }

        public void UpdateWheelArrowsState(int Wheel, bool show, bool enableTop, bool enableBot)
        {
            if (_mainState == MainState.State_Menu)
            {
                // A new LobbyWheelArrowsState is built on each call. Wheel must be a valid index
                // in the active set, where the search set has only wheel 0. An out-of-range index
                // throws IndexOutOfRangeException from the array access, and nothing here catches
                // it.
                _menustate.UpdateWheelArrowsState(Wheel, new LobbyWheelArrowsState(show, enableTop, enableBot));
            }
            else
            {
                _searchstate.UpdateWheelArrowsState(Wheel, new LobbyWheelArrowsState(show, enableTop, enableBot));
            }
        }

        /// <summary>
        /// In the menu set, moving the selection on wheel 0 or 1 refills the wheel to its right
        /// from the new selection.
        /// </summary>
        public void NextItem()
        {

            if (_mainState == MainState.State_Menu)
            {
                _menustate.NextItem();
            }
            else
            {
                _searchstate.NextItem();

            }


     
        }

        public void PrevItem()
        {

            if (_mainState == MainState.State_Menu)
            {
                _menustate.PrevItem();

            }
            else
            {
                _searchstate.PrevItem();

            }
     

        }


        /// <summary>
        /// Unlike NextItem, this targets a given wheel, and the set first steps its active wheel to
        /// that wheel, so an arrow on another wheel also moves the focus. For example, arrow-next
        /// on wheel 2 while wheel 0 is active calls NextWheel twice, stopping early if a wheel has
        /// no items.
        /// </summary>
        public void ArrowNextItem(int wheel)
        {

            if (_mainState == MainState.State_Menu)
            {
                _menustate.ArrowNextItem(wheel);

            }
            else
            {
                _searchstate.ArrowNextItem(wheel);

            }
        }

        public void ArrowPrevItem(int wheel)
        {

            if (_mainState == MainState.State_Menu)
            {
                _menustate.ArrowPrevItem(wheel);

            }
            else
            {
                _searchstate.ArrowPrevItem(wheel);

            }
        }


        /// <summary>
        /// The search set has one wheel, so wheel moves only apply in menu mode.
        /// </summary>
        public void NextWheel()
        {
            if (_mainState == MainState.State_Menu)
            {
                _menustate.NextWheel();
            }
            
        }

        /// <summary>
        /// Moving back hides the wheel to the right of the active one when there is one, deselects
        /// the active wheel and hides the marker on reaching wheel 0.
        /// </summary>
        public void PrevWheel()
        {
            if (_mainState == MainState.State_Menu)
            {
                _menustate.PrevWheel();
            }          
        }

    }
}
