/*
 * Runs a search panel that filters projects by their tags. Load reads the tags of wheel categories
 * and their projects, builds a master list of searchable projects keyed by content pack, and fills
 * a pack check-box list and a tree of tag check boxes grouped by tag prefix. Checking a pack, a
 * tag or the Show/Hide radio buttons recomputes the matching projects into UpdateWheelItems and
 * hands them to the LobbyStateMachine through InitSearch. The tag lists and their counts are then
 * rebuilt from that result, so these rebuilds run in a fixed order. The check-box states live in
 * contentPackItems and are shared by every rebuild, while Bistatus chooses tutorial or
 * building-instruction content. Wheel moves update the counter and arrows at once and start a
 * timer whose tick refreshes the context panel.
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
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using System.Collections.ObjectModel;
using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public partial class SearchControl : UserControl
    {
        /// <summary>
        /// Keys passed to LocalizedContentProvider; each key is also the text shown when the lookup
        /// returns null or an empty string.
        /// </summary>
        const string narrowbycontent = "NarrowBy";
        const string clearallcontent = "ClearAll";
        const string showheader = "Show";
        const string hideheader = "Hide";

        #region Fields
        /// <summary>
        /// Delays the context refresh after a wheel move. searchstate_WheelItemChanged restarts it,
        /// and the tick, StopTimer and DisableTimer stop it.
        /// </summary>
        private DispatcherTimer searchtimer = new DispatcherTimer();
        /// <summary>
        /// Position of the chosen item and the wheel size, stored on each wheel change in search
        /// state; both stay -1 until the first change. They decide the "first or last item" cases
        /// in Wheel_ItemClick, DisableTimer and searchtimer_Tick.
        /// </summary>
        private int curIndex = -1;
        private int count = -1;
        /// <summary>
        /// One entry per content pack, holding the pack's selection and its tag check boxes. It
        /// stays null until CreateContentPackItemsList first runs, and the rebuild methods
        /// enumerate it without a null check.
        /// </summary>
        private List<ContentPackItem> contentPackItems;
        /// <summary>
        /// One SearchItem per project that has at least one search tag. Each holds the third '_'
        /// part of the pack tag and the project's tags grouped by prefix. All project queries run
        /// against this list.
        /// </summary>
        private List<SearchItem> SearchItemsMasterList = new List<SearchItem>();
        /// <summary>
        /// Distinct "PREFIX_Name" category keys with a sort weight; CreateAllCategory replaces it
        /// with the sorted copy.
        /// </summary>
        private List<SearchCategory> allCategoryTypes = new List<SearchCategory>();
        /// <summary>
        /// One entry per tag occurrence on a project, with duplicates kept. Counting entries with a
        /// given key in a pack therefore gives the number of tagged projects, which
        /// GetSearchItemCount relies on.
        /// </summary>
        private List<SearchCheckBoxItem> TutorialSearchItems = new List<SearchCheckBoxItem>();
        private List<SearchCheckBoxItem> BISearchItems = new List<SearchCheckBoxItem>();
        /// <summary>
        /// One entry per distinct tag key and pack pair; these are the source lists for each pack's
        /// check boxes.
        /// </summary>
        private List<SearchCheckBoxItem> SearchUniqueItemForTutorials = new List<SearchCheckBoxItem>();
        private List<SearchCheckBoxItem> SearchUniqueItemForBI = new List<SearchCheckBoxItem>();
        /// <summary>
        /// Full "CP_" tag strings in first-seen order, without duplicates; every content pack item
        /// is created from one of them.
        /// </summary>
        private List<string> contentPacks = new List<string>();
        /// <summary>
        /// Maps a tag prefix such as "HW_" to the tag check boxes shown under that tree node. It is
        /// rebuilt on every filter change.
        /// </summary>
        private Dictionary<string, List<SearchCheckBoxItem>> UniqueTagDict = new Dictionary<string, List<SearchCheckBoxItem>>();
        private ImageSource refreshMouseOver;
        private ImageSource refreshMouseLeave;
        private ImageSource refreshMouseDown;
        public LobbyStateMachine state;
        private bool loaded = false;
        private IX3Editor Editor;
        /// <summary>
        /// Set by the panel's arrow enter and leave notifications; UpdateArrows uses them to decide
        /// which arrow gets the hover colour.
        /// </summary>
        private bool insideTopArrow = false;
        private bool insideBotArrow = false;
        /// <summary>
        /// True only while SearchPanel_ArrowClick runs, so that arrow's pressed colour is not
        /// replaced by hover colouring.
        /// </summary>
        private bool isArrowClick = false;
        ObservableCollection<SearchTreeViewElement> TreeItems;
        ObservableCollection<SearchListBoxElement> ContentPackItemsList;
        private FlowDirection flowDirection;
        private string ToggleColor { get; set; }
        private DataloggingCurtain curtain;
        #endregion fields

        public SearchControl()
        {
            // The collections are bound to the tree and list box once here. Later rebuilds only
            // clear and refill them, so the bindings stay valid.
            InitializeComponent();
            TreeItems = new ObservableCollection<SearchTreeViewElement>();
            ContentPackItemsList = new ObservableCollection<SearchListBoxElement>();
            SearchTree.ItemsSource = TreeItems;
            lstcontentpack.ItemsSource = ContentPackItemsList;
            // Handlers that call state are attached here although state is set only in Load, so
            // the panel must not be scrolled or clicked before Load.
            searchPanel._topArrow.MouseLeftButtonDown += new MouseButtonEventHandler(SearchPanel_ArrowClick);
            searchPanel._botArrow.MouseLeftButtonDown += new MouseButtonEventHandler(SearchPanel_ArrowClick);
            this.searchPanel.MouseWheel += this.searchPanel_MouseWheel;
            searchPanel.TopArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_TopArrowChanged);
            searchPanel.BotArrowChanged += new MenuControl.ArrowStatusChanged(panelControl_BotArrowChanged);
            searchPanel.Wheel.ItemClick += new MouseButtonEventHandler(Wheel_ItemClick);
            // The images are loaded once from relative paths and swapped on the clear-all icon by
            // its mouse handlers.
            refreshMouseOver = new ImageSourceConverter().ConvertFromString("images/refresh_Mouseover.png") as ImageSource;
            refreshMouseLeave = new ImageSourceConverter().ConvertFromString("images/refresh.png") as ImageSource;
            refreshMouseDown = new ImageSourceConverter().ConvertFromString("images/refresh_Pressed.png") as ImageSource;
            searchtimer.Interval = TimeSpan.FromMilliseconds(650);
            searchtimer.Tick += new EventHandler(searchtimer_Tick);
        }

        private void searchPanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta, meaning the wheel is turned away from the user, moves to the
            // previous item; a zero or negative delta moves to the next one.
            if (e.Delta > 0)
            {
                state.ArrowPrevItem(0);
            }
            else
            {
                state.ArrowNextItem(0);
            }
            // Handled so the wheel event does not also reach elements further up the tree.
            e.Handled = true;
        }

        public void UpdateArrowsColor(bool isChange)
        {
            searchPanel.UpdateArrowsColor(isChange);
        }

        void panelControl_BotArrowChanged(bool insideArrow)
        {
            // The MenuControl reports whether the pointer is inside each arrow; the value is only
            // stored for UpdateArrows.
            insideBotArrow = insideArrow;
        }

        void panelControl_TopArrowChanged(bool insideArrow)
        {
            insideTopArrow = insideArrow;
        }

        public bool isLoaded() 
        {
            return this.loaded;
        }

        public void Load(List<WheelCategory> wheelCategory, IX3Editor editor, LobbyStateMachine statemachine, DataloggingCurtain dataloggingCurtain)
        {
            // Every later step reads the stored curtain, editor and state machine, so they are
            // assigned before anything is built.
            curtain = dataloggingCurtain;
            this.Editor = editor;
            // Only the fonts depend on this check. CreateContentPackCheckBox,
            // CreateCheckBoxForCategory and updateContextInfo read Editor members without it once
            // there are packs or a chosen item.
            if (this.Editor != null)
            {
                // Each text element gets a family string built by the editor from "Verdana" with
                // fallbacks.
                contentpack.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                this.lstcontentpack.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                narrowby.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                colon.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                this.SearchTree.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                BuildingTree.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                projectCount.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                Showonly.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                Hideonly.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                clearallTooltip.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
            }
            // loadSearch ends by calling ShowWheel, which passes the projects to state.InitSearch,
            // so state must be set before it.
            this.state = statemachine;
            // Read before loadLocalizedContents because SetFlowDirection applies this value.
            flowDirection = TextDirection.GetFlowDirection();
            loadLocalizedContents();
            loadSearch(wheelCategory);
            // Wheel-change events are subscribed only after loadSearch has filled the wheel.
            // updateContextInfo then shows whatever item the state machine reports as current.
            bindWheelEvents();
            bindControlEvents();
            updateContextInfo(state.GetItem(), this.Editor);
            // Marks completion for isLoaded; it is not set when any earlier step throws.
            loaded = true;
        }

        public void LoadToggleColor(string togglecolor)
        {
            // Kept so later contextPanel.Load calls in updateContextInfo use the same colour.
            ToggleColor = togglecolor;
            contextPanel.SetToggleColorToItemTitleForSearch(ToggleColor);
        }

        private void loadLocalizedContents()
        {
            SetFlowDirection();
            string localizedValue = LocalizedContentProvider.GetLocalizedValue(narrowbycontent);
            narrowby.Text = string.IsNullOrEmpty(localizedValue) ? narrowbycontent : localizedValue;
        }

        private void SetFlowDirection()
        {
            clearall.FlowDirection = flowDirection;
            // The separator and the clear-all icon are mirrored for right-to-left layouts.
            seperator.Init(flowDirection);
        }

        private void bindWheelEvents()
        {
            state.WheelItemChanged += new LobbyStateMachine.WheelItemChangedEvent(searchstate_WheelItemChanged);
            // Shows the plain total first; updateCounts later replaces it with "position/total".
            projectCount.Text = searchPanel.Count.ToString();
        }

        private void bindControlEvents()
        {
            // These handlers show the arrows only while the pointer is over a panel with more than
            // one item.
            this.searchPanel.MouseEnter += new MouseEventHandler(searchPanel_MouseEnter);
            this.searchPanel.MouseLeave += new MouseEventHandler(searchPanel_MouseLeave);
            this.searchPanel.MouseMove += new MouseEventHandler(searchPanel_MouseMove);
        }

        public void SetContextInfoMargin()
        {
            // Fixed offsets for the context panel and its background.
            contextPanel.SetMargin(0, 0, 0, -40);
            contextPanel.SetBackgroundMargin(0, 0, 0, 0);
        }

        #region open product page/lab zoomin

        /// <summary>
        /// Callers from this control always pass 0 as the wheel number.
        /// </summary>
        public delegate void WheelItemChosenEvent(object sender, int Wheel, MenuItem item, int index);
        /// <summary>
        /// Both events are invoked without a null check in Wheel_ItemClick, so handlers must be
        /// attached before the wheel can be clicked.
        /// </summary>
        public event WheelItemChosenEvent WheelItemChosen;
        public event WheelItemChosenEvent WheelItemActivated;
        /// <summary>
        /// The item from the last wheel change; a click on this same item keeps the context panel
        /// visible.
        /// </summary>
        private MenuItem chosenItem = null;
        /// <summary>
        /// Set on each wheel change and cleared by DisableTimer; the timer tick reloads the context
        /// when it is set.
        /// </summary>
        private bool contextUpdatePending = false;

        private void Wheel_ItemClick(object sender, MouseButtonEventArgs e)
        {
            // Focus moves to this control so arrow keys go to the search view after a click.
            this.Focus();
            MenuItem item = sender as MenuItem;

            // A double click raises only WheelItemActivated, not WheelItemChosen, so the two
            // events are not both raised for the same click.
            if (e.ClickCount > 1)
            {
                WheelItemActivated(this, 0, item, searchPanel.GetItemIndex(item));
                return;
            }

            // if item is not first or last, hide search context for smooth transition
            if ((curIndex != 0 && curIndex != count - 1) && (chosenItem != item))
            {
                contextPanel.Visibility = Visibility.Collapsed;
            }
            // The index is read from the panel at click time, so it is the clicked item's
            // position, not curIndex.
            WheelItemChosen(this, 0, item, searchPanel.GetItemIndex(item));
        }

        #endregion

        #region MenuControl

        public MenuItem GetItem()
        {
            return state.GetItem();
        }
        public void LoadVideo(string videoPath, string videoImagePath)
        {
            contextPanel.LoadVideo(videoPath, videoImagePath);
        }
        public void updateContextInfo(MenuItem item, IX3Editor editor)
        {
            // The panel is made visible again because clicks and DisableTimer may have collapsed
            // it. Opacity 0 keeps it hidden until fadeInContext runs, and for unselected or null
            // items it stays at 0.
            contextPanel.Visibility = System.Windows.Visibility.Visible;
            fadeInContext.Stop();
            contextPanel.Opacity = 0;

            if (item != null)
            {
                // The entry is cast directly, so every item handed here must carry a WheelEntry.
                WheelEntry entry = (WheelEntry)item.Entry;
                                
                // Show/Hide the Datalogging curtain
                if (editor.TeacherVersion)
                {
                    if (entry.isDatalogging) 
                        curtain.Show();
                    else
                        curtain.Hide();
                }

                if (item.Selected)
                {
                    fadeInContext.Begin();

                    Entry e = item.Entry;
                    // Only entries with sub-entries are loaded into the panel. Attachments below
                    // are bound for every selected item either way.
                    if ((e.SubEntries != null) && (e.SubEntries.Count > 0))
                    {
                        contextPanel.Load(item, 0, ToggleColor, editor);
                    }

                    // The old links are cleared before bindAttachments adds those of this entry.
                    contextPanel.ClearPDFLinks();
                    bindAttachments(item.Entry, editor);
                }
            }
        }

        private void bindAttachments(Entry entry, IX3Editor editor)
        {
            // Each as-cast yields null for the other kinds, so an entry gets attachments from
            // whichever of the three types it is.
            WheelCategory wheelCategoryItem = entry as WheelCategory;
            WheelGroup wheelGroupItem = entry as WheelGroup;
            WheelProject wheelProjectItem = entry as WheelProject;
            if (wheelCategoryItem != null)
                contextPanel.bindAttachment(wheelCategoryItem.WheelAttachments, editor);
            if (wheelGroupItem != null)
            {
                // Groups take the attachments of their first project and fall back to their own.
                // Throws if the group has no sub-entries.
                WheelAttachment[] _attachments = wheelGroupItem.SubEntries.FirstOrDefault().WheelAttachments;
                if (_attachments == null)
                    _attachments = entry.WheelAttachments;
                contextPanel.bindAttachment(_attachments, editor);
            }
            if (wheelProjectItem != null)
                contextPanel.bindAttachment(wheelProjectItem.WheelAttachments, editor);
        }

        #endregion

        private void clearall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the pressed image; the button-up and mouse-leave handlers restore the others.
            clearall.Source = refreshMouseDown;

            // Clears every pack's selections before rebuilding. The rebuild order below is the
            // same as in loadSearch.
            foreach (var pack in contentPackItems)
            {
                pack.Clear(pack);
            }
            #region Clear Teacher Mode Lab status also
            // The mode goes back to Hide first because CreateContentPackItemsList picks the tag
            // list by Bistatus.
            Bistatus = BuildingInstructionsStatus.Hide;
            Hideonly.IsChecked = true;
            #endregion
            // CreateAllCategory is not repeated, so the tree nodes built at load time stay and
            // only their check boxes are refilled.
            CreateContentPackItemsList();
            CreateCategorySearchTagsMapping();
            CreateContentPackCheckBox();
            CreateCheckBoxForCategory();
            UpdateItemsForWheelProjects();
            ShowWheel();
            MenuItem item = GetItem();
            updateContextInfo(item, Editor);
            // Both arrows return to the enabled look (opacity 1 and hand cursor), as
            // UpdateControls also does.
            searchPanel._botArrow.Opacity = 1;
            searchPanel._topArrow.Opacity = 1;
            searchPanel._topArrow.Cursor = Cursors.Hand;
            searchPanel._botArrow.Cursor = Cursors.Hand;
            contextPanel.open.Visibility = Visibility.Collapsed;
            // The filter list scrolls back to the top after everything is rebuilt.
            this.SearchScroll.ScrollToVerticalOffset(0);
        }

        public void Set_LayoutChanged(double wheelHeight) 
        {
            // Breakpoints on the available height; below 4 the max height is left unchanged.
            if (wheelHeight >= 4 && wheelHeight < 577)
            {
                this.searchPanel.MaxHeight = 360;
            }
            else if (wheelHeight >= 577 && wheelHeight < 704)
            {
                this.searchPanel.MaxHeight = 535;
            }
            else if (wheelHeight >= 704 && wheelHeight < 798)
            {
                this.searchPanel.MaxHeight = 665;
            }
            else if (wheelHeight >= 798)
            {
                this.searchPanel.MaxHeight = 760;
            }
        }

        public void UpdateArrows(MenuControl panelControl, MenuItem item)
        {
            // This local count shadows the field of the same name and is read from the wheel's
            // children at call time.
            StraightWheelMenu wheel = panelControl.Wheel;
            int count = wheel.Children.Count;
            int index = panelControl.GetItemIndex(item);

            // With a single item both arrows are hidden. Index 0 is then also the last index, so
            // the colour step below takes the "last item" path.
            if (count == 1)
            {
                panelControl._topArrow.Visibility = Visibility.Collapsed;
                panelControl._botArrow.Visibility = Visibility.Collapsed;
            }
            else if (index == count - 1)
            {
                panelControl._botArrow.Opacity = .3;
                panelControl._topArrow.Opacity = 1;
                panelControl._topArrow.Cursor = Cursors.Hand;
                panelControl._botArrow.Cursor = Cursors.Arrow;
            }
            else if (index == 0)
            {
                panelControl._topArrow.Cursor = Cursors.Arrow;
                panelControl._botArrow.Cursor = Cursors.Hand;
                panelControl._topArrow.Opacity = .3;
                panelControl._botArrow.Opacity = 1;
            }
            else
            {
                panelControl._topArrow.Cursor = Cursors.Hand;
                panelControl._botArrow.Cursor = Cursors.Hand;
                panelControl._topArrow.Opacity = 1;
                panelControl._botArrow.Opacity = 1;
            }

            // During an arrow click the clicked arrow keeps its pressed colour; otherwise hover
            // colours follow the pointer.
            if (!isArrowClick)
            {
                // On the last item the bottom arrow loses its colour, and the top arrow is
                // highlighted only when insideTopArrow says the pointer is on it.
                if (index == count - 1)
                {
                    SetArrowsColorOnItemChange(panelControl._botArrow, panelControl._topArrow, insideTopArrow);
                    return;
                }
                if (index == 0)
                {
                    SetArrowsColorOnItemChange(panelControl._topArrow, panelControl._botArrow, insideBotArrow);
                    return;
                }
                // For middle items the panel colours both arrows from the two pointer flags.
                panelControl.SetColorCodeOnItemChange(insideTopArrow, insideBotArrow);
            }
        }

        private void SetArrowsColorOnItemChange(Path disablearrow, Path enablearrow, bool hasMouse)
        {
            // At an end, the disabled arrow loses its colour and the other one is highlighted only
            // if the pointer is over it.
            searchPanel.SetArrowsColor(disablearrow, "", false);
            if (hasMouse)
                searchPanel.SetArrowsColor(enablearrow, "#42B0FD", true);
        }

        public void CollapseArrows(MenuControl panelControl)
        {
            panelControl._topArrow.Visibility = Visibility.Collapsed;
            panelControl._botArrow.Visibility = Visibility.Collapsed;
        }

        private void SearchPanel_ArrowClick(object sender, MouseButtonEventArgs e)
        {
            // Resolves the MenuControl that owns the clicked arrow, which for the handlers
            // attached in the constructor is searchPanel.
            MenuControl panelControl = GetPanelControl(sender);
            isArrowClick = true;

            if (sender.Equals(panelControl._topArrow))
            {
                // An arrow dimmed to .3 sits at an end of the list, so clicks on it do nothing.
                if (panelControl._topArrow.Opacity == 1)
                {
                    // The arrow shows a fixed pressed colour before the state machine moves the
                    // wheel.
                    panelControl.SetArrowsColor(panelControl._topArrow, "#0086E4", true);
                    state.ArrowPrevItem(0);
                }
            }
            else if (sender.Equals(panelControl._botArrow) && panelControl._botArrow.Opacity == 1)
            {
                panelControl.SetArrowsColor(panelControl._botArrow, "#0086E4", true);
                state.ArrowNextItem(0);
            }

            // Reset after the move, so only UpdateArrows calls made while this handler runs skip
            // the hover colouring.
            isArrowClick = false;
        }

        private MenuControl GetPanelControl(object child)
        {
            FrameworkElement elem = child as FrameworkElement;
            // FindName searches the arrow's name scope for the "LayoutRoot" element. Its Parent is
            // cast directly to MenuControl, and the cast throws if the parent is any other type.
            FrameworkElement panelControl = elem.FindName("LayoutRoot") as FrameworkElement;
            MenuControl parent = (MenuControl)panelControl.Parent;

            return parent;
        }

        void searchPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Arrows appear on hover only when there is something to scroll to. A single-item
            // panel keeps the state UpdateArrows gave it.
            if (searchPanel.Count > 1)
            {
                this.searchPanel._topArrow.Visibility = Visibility.Visible;
                this.searchPanel._botArrow.Visibility = Visibility.Visible;
            }
        }

        void searchPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (searchPanel.Count > 1)
            {
                this.searchPanel._topArrow.Visibility = Visibility.Collapsed;
                this.searchPanel._botArrow.Visibility = Visibility.Collapsed;
            }
        }
        void searchPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (searchPanel.Count > 1)
            {
                this.searchPanel._topArrow.Visibility = Visibility.Visible;
                this.searchPanel._botArrow.Visibility = Visibility.Visible;
            }
        }

        private void updateCounts(MenuItem item)
        {
            if (searchPanel.Count > 0)
            {
                // GetItemIndex is zero-based, so 1 is added. Example: the third of twelve items
                // shows "3/12".
                int index = searchPanel.GetItemIndex(item) + 1;
                int count = searchPanel.Count;
                // Three-digit positions wrap onto two lines to fit, e.g. "100\n/120".
                if (index >= 100)
                    projectCount.Text = index + "\n/" + count;
                else
                    projectCount.Text = index + "/" + count;
            }
        }

        #region Search
        private void searchstate_WheelItemChanged(int wheel, MenuItem item)
        {
            // Restarts the 650 ms timer on every change, so details load only after the wheel
            // settles.
            if (state.mainState == LobbyStateMachine.MainState.State_Search)
            {
                // Stopping before restarting makes the interval count from the latest change.
                // Several quick changes therefore produce one reload.
                searchtimer.Stop();
                chosenItem = item;
                contextUpdatePending = true;
                contextPanel.Opacity = 0;
                // curIndex and count are stored for the later end-of-list checks in the click, key
                // and tick handlers.
                curIndex = searchPanel.GetItemIndex(chosenItem);
                count = searchPanel.Count;
                updateCounts(item);
                // The counter and arrows update at once, while the details panel waits for the
                // timer.
                UpdateArrows(this.searchPanel, item);
                contextPanel.updateOpenButtonVisibility(this.state);
                searchtimer.Start();
            }
        }

        public void StopTimer()
        {
            searchtimer.Stop();
        }

        public void DisableTimer(KeyEventArgs e)
        {
            // Arrow keys that will move the wheel cancel the pending context reload. At the ends
            // they do nothing.
            if ((e.Key == Key.Up && curIndex != 0) || (e.Key == Key.Down && curIndex != (count - 1)))
            {
                contextUpdatePending = false;
                searchtimer.Stop();
                // The panel is collapsed so stale details are not shown while the wheel moves;
                // updateContextInfo makes it visible again.
                contextPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Raised after each context refresh done by the timer, not after refreshes from Load or
        /// the rebuilds.
        /// </summary>
        public event EventHandler SearchContextLoaded;
        private void searchtimer_Tick(object sender, EventArgs e)
        {
            // The ends of the list reload even after DisableTimer cleared contextUpdatePending, because the
            // key press there does not move the wheel.
            if (contextUpdatePending == true || (curIndex == 0 || curIndex == count - 1))
            {
                updateContextInfo(chosenItem, Editor);
                // The tick stops the timer after a reload, so it fires once per burst of wheel
                // moves.
                searchtimer.Stop();
                if (SearchContextLoaded != null)
                    SearchContextLoaded(this, new EventArgs());
            }
        }

        public bool IsSearchTimerEnabled()
        {
            return searchtimer.IsEnabled;
        }

        #endregion

        #region Search Information

        /// <summary>
        /// The pack label shown in the contentpack text block: the second '_' part of the last pack
        /// tag that loadSearch reads.
        /// </summary>
        private string _contentPack
        {
            get;
            set;
        }
        private void loadSearch(List<WheelCategory> categories)
        {
            // On null or empty input nothing is built and contentPackItems stays null.
            if (categories == null || categories.Count() <= 0)
                return;
            // Holds the third '_' part of the pack tag, stored on each SearchItem as its
            // ContentPack and compared with pack names by the project queries.
            string cptag = null;
            foreach (WheelCategory wheelCategory in categories)
            {
                // Categories with no groups are skipped without reading their tags.
                if (wheelCategory.groups != null && wheelCategory.groups.Count() > 0)
                {
                    string ContentPack = null;
                    List<string> tags = wheelCategory.GetTags();
                    // A category with null tags is skipped along with all of its groups.
                    if (tags != null)
                    {
                        foreach (string item in tags)
                        {
                            // Example: the tag "CP_A_B" sets the label to "A" and later gives the
                            // pack key "B"; a pack tag with fewer than three parts makes that
                            // later split throw.
                            if (item.StartsWith("CP_"))
                            {
                                ContentPack = item;
                                // The label shown is the second part of the last pack tag seen.
                                // Only the first "CP_" tag on a category is used.
                                _contentPack = ContentPack.Split('_')[1];
                                if (!contentPacks.Contains(ContentPack))
                                    contentPacks.Add(ContentPack);
                                break;
                            }
                        }
                        // A pack without a "CP_" tag has no check box, so its projects are not searched.
                        if (ContentPack == null)
                            continue;

                        List<WheelGroup> category_lessons = wheelCategory.groups.ToList();
                        foreach (WheelGroup group in category_lessons)
                        {
                            if (group.projects != null && group.projects.Count() > 0)
                            {
                                List<WheelProject> WheelItemProjects = group.projects.ToList();
                                // These lists are created once per group, but categoriesType is
                                // recreated and the other two are cleared for every project.
                                List<CategoryType> categoriesType = new List<CategoryType>();
                                List<string> wheelitemtags = new List<string>();
                                List<string> projectSearchTags = new List<string>();
                                foreach (var item in WheelItemProjects)
                                {
                                    List<string> uniqueTaglist = null;
                                    List<string> processedTags = item.GetTags();
                                    if (processedTags != null)
                                    {
                                        // A working copy of the project's tags; projects whose
                                        // GetTags returns null add nothing.
                                        uniqueTaglist = new List<string>();
                                        foreach (var processedEntity in processedTags)
                                        {
                                            uniqueTaglist.Add(processedEntity);
                                        }
                                        if (!(string.IsNullOrEmpty(ContentPack)) && uniqueTaglist != null)
                                        {
                                            // isBuildingItems matches "BI_" anywhere in a tag. The
                                            // "BI" category type that GetProjectsList tests comes
                                            // from the tag's first '_' part, so only tags starting
                                            // with "BI" produce it.
                                            bool isBuildingItems = false;
                                            foreach (string value in uniqueTaglist)
                                            {
                                                // Any tag containing "BI_" puts all of the project's
                                                // tags in the building-instruction lists instead of
                                                // the tutorial lists.
                                                if (value.Contains("BI_"))
                                                {
                                                    isBuildingItems = true;
                                                    break;
                                                }
                                            }

                                            foreach (var uniquevalue in uniqueTaglist)
                                            {
                                                // Only "TYPE_Category_Value" tags are search tags.
                                                if (!uniquevalue.Contains("CP_") && uniquevalue.Split('_').Length > 2)
                                                {
                                                    if (isBuildingItems)
                                                    {
                                                        // The project's tag is recorded once per occurrence
                                                        // here and once per key and pack in the unique lists
                                                        // below.
                                                        BISearchItems.Add(new SearchCheckBoxItem(uniquevalue, false, ContentPack));

                                                    }
                                                    else
                                                    {
                                                        TutorialSearchItems.Add(new SearchCheckBoxItem(uniquevalue, false, ContentPack));
                                                    }

                                                    CreateUniqueSearchTagList(uniquevalue, ContentPack, isBuildingItems);
                                                    // projectSearchTags collects this project's full
                                                    // tags and wheelitemtags its distinct "PREFIX_Name"
                                                    // keys; both feed the CategoryType grouping below.
                                                    projectSearchTags.Add(uniquevalue);
                                                    // Example: "HW_Motor_Large" gives the prefix "HW"
                                                    // and the category key "HW_Motor".
                                                    string tagMainType = uniquevalue.Split('_')[0];
                                                    // Category key is "PREFIX_Name". Tags need at least
                                                    // two '_'-separated parts, and the checkbox label
                                                    // later needs a third.
                                                    string itemtags = tagMainType + "_" + uniquevalue.Split('_')[1];
                                                    // Contains, not Equals, so a new key that is a
                                                    // substring of an existing name, e.g. "HW_Mot"
                                                    // inside "HW_Motor", is not added.
                                                    if (!(allCategoryTypes.Any(p => p.categoryName.Contains(itemtags))))
                                                    {
                                                        // Sort weight: HW first, SW second, everything else
                                                        // after, in first-seen order because OrderBy is
                                                        // stable.
                                                        int weight = int.MaxValue;

                                                        // Example: "HW_Motor" gets weight 0, "SW_Block"
                                                        // weight 1, and "BI_Model" int.MaxValue.
                                                        if (itemtags.StartsWith("HW_"))
                                                        {
                                                            weight = 0;
                                                        }
                                                        else if (itemtags.StartsWith("SW_"))
                                                        {
                                                            weight = 1;
                                                        }

                                                        allCategoryTypes.Add(new SearchCategory { categoryName = itemtags, weight = weight });
                                                    }

                                                    if (!(wheelitemtags.Contains(itemtags)))
                                                        wheelitemtags.Add(itemtags);
                                                }
                                            }
                                        }

                                        // Taken from the category's pack tag, so it is the same
                                        // for every project of the category.
                                        cptag = ContentPack.Split('_')[2];
                                        categoriesType = new List<CategoryType>();
                                        // Groups the project's tags by prefix. Example: tags
                                        // "HW_Motor_Large" and "SW_Block_Move" give ("HW",
                                        // ["HW_Motor_Large"]) and ("SW", ["SW_Block_Move"]). Two
                                        // keys with the same prefix, such as "HW_Motor" and
                                        // "HW_Sensor", give two "HW" entries with the same list.
                                        foreach (string tag in wheelitemtags)
                                        {

                                            List<string> categoryItems = new List<string>();
                                            string tagvalue = tag.Split('_')[0];
                                            foreach (string itemvalue in projectSearchTags)
                                            {
                                                string itemTag = itemvalue.Split('_')[0];
                                                if (tagvalue.Equals(itemTag))
                                                    categoryItems.Add(itemvalue);
                                            }

                                            categoriesType.Add(new CategoryType(tagvalue, categoryItems));
                                        }

                                        // A project with no search tag is left out, as one with no tags at all.
                                        if (categoriesType.Count > 0)
                                            SearchItemsMasterList.Add(new SearchItem(item, cptag, categoriesType));
                                        // These lists are cleared per project so each SearchItem
                                        // only gets its own categories.
                                        projectSearchTags.Clear();
                                        wheelitemtags.Clear();
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // Order matters. Pack items must exist before the tag mapping, and the tree must be
            // built before its checkboxes are filled. Hideonly is checked to match the default
            // Hide status.
            CreateContentPackItemsList();
            // Checked before the rebuild, to match the default Hide value of Bistatus.
            Hideonly.IsChecked = true;
            CreateCategorySearchTagsMapping();
            CreateContentPackCheckBox();
            // Only load time builds the tree nodes; the other steps are repeated by clearall, the
            // check boxes and the radio buttons.
            CreateAllCategory();
            CreateCheckBoxForCategory();
            UpdateItemsForWheelProjects();
            ShowWheel();
            LoadLocalizeContentForRadioButton();
            // Shows the label of the last pack tag found.
            this.contentpack.Text = _contentPack;
        }

        private void LoadLocalizeContentForRadioButton()
        {
            // The radio button captions fall back to "Show" and "Hide" when no localized text
            // exists.
            string localizedValue = LocalizedContentProvider.GetLocalizedValue(showheader);
            Showonly.Content = string.IsNullOrEmpty(localizedValue) ? showheader : localizedValue;
            string localizedValueHide = LocalizedContentProvider.GetLocalizedValue(hideheader);
            Hideonly.Content = string.IsNullOrEmpty(localizedValueHide) ? hideheader : localizedValueHide;
        }

        private void CreateContentPackItemsList()
        {
            // On first build every pack is selected. On rebuild, existing entries are kept so
            // checked states survive a Show/Hide switch, and newly appearing tags start unchecked.
            List<SearchCheckBoxItem> searchUniqueItemList = Bistatus == BuildingInstructionsStatus.Show ? SearchUniqueItemForBI : SearchUniqueItemForTutorials;
            if (contentPackItems == null || contentPackItems.Count == 0)
            {
                contentPackItems = new List<ContentPackItem>();
                foreach (var cpname in contentPacks)
                {
                    // The pack's list holds the same objects as the unique list, so changing
                    // Selected on one is seen through both lists.
                    var items = searchUniqueItemList.Where(p => p.ContentPack.Equals(cpname)).ToList();
                    // On the first build every pack starts selected, so the wheel starts with
                    // every project of the current mode.
                    contentPackItems.Add(new ContentPackItem(cpname, true, items));
                }
            }
            else
            {
                foreach (var item in contentPackItems)
                {
                    var items = searchUniqueItemList.Where(p => p.ContentPack.Equals(item.ContentPack)).ToList();
                    List<SearchCheckBoxItem> uniqueItemList = new List<SearchCheckBoxItem>();
                    foreach (var searchItem in items)
                    {
                        // IsAbsentFrom returns true when the item is absent.
                        // Present items are reused and absent ones are added fresh.
                        if (!IsAbsentFrom(searchItem, item.searchItems))
                            uniqueItemList.Add(item.searchItems.Where(existitem => existitem.ContentPack.Equals(searchItem.ContentPack) && existitem.SearchKey.Equals(searchItem.SearchKey)).First());
                        else
                        {
                            searchItem.Selected = false;
                            uniqueItemList.Add(searchItem);
                        }
                    }
                    item.searchItems.Clear();
                    item.searchItems = uniqueItemList;
                    // A selected pack takes the checked state of equal keys checked in other
                    // packs.
                    if (item.Selected)
                        UpdateDuplicateSearchItem(item.searchItems);
                }
            }
        }

        private void CreateUniqueSearchTagList(string Searchtag, string Cpname, bool isBuildingItems)
        {
            // This item is only used for the lookup; a separate item with the same values is
            // added.
            SearchCheckBoxItem item = new SearchCheckBoxItem(Searchtag, false, Cpname);
            if (isBuildingItems)
            {
                if (IsAbsentFrom(item, SearchUniqueItemForBI))
                    SearchUniqueItemForBI.Add(new SearchCheckBoxItem(Searchtag, false, Cpname));
            }
            else
            {
                if (IsAbsentFrom(item, SearchUniqueItemForTutorials))
                    SearchUniqueItemForTutorials.Add(new SearchCheckBoxItem(Searchtag, false, Cpname));
            }
        }

        /// <summary>
        /// Returns true when no matching key+pack is in the list, meaning "safe to add".
        /// </summary>
        private bool IsAbsentFrom(SearchCheckBoxItem _item, List<SearchCheckBoxItem> uniqueSearchList)
        {
            // Matches on both SearchKey and ContentPack, so the same key in two packs counts as
            // two distinct items.
            int counts = uniqueSearchList.Where(items => items.SearchKey.Equals(_item.SearchKey) && items.ContentPack.Equals(_item.ContentPack)).Count();
            if (counts > 0)
                return false;
            return true;
        }

        /// <summary>
        /// Rebuilds the tag lists for each category prefix (e.g. "HW_"). With no pack selected
        /// every prefix maps to an empty list. Every category type must get a key here, because
        /// CreateCheckBoxForCategory indexes UniqueTagDict without checking.
        /// </summary>
        private void CreateCategorySearchTagsMapping()
        {
            // The dictionary is emptied first so each prefix is added once per rebuild.
            UniqueTagDict.Clear();
            List<SearchCheckBoxItem> itemValue;
            foreach (var item in allCategoryTypes)
            {
                // Categories can share a prefix such as "HW_"; Dictionary.Add throws on the second
                // one, so allCategoryTypes is assumed to hold one entry per prefix.
                string key = item.categoryName.Split('_')[0] + "_";
                itemValue = new List<SearchCheckBoxItem>();
                // With no pack selected every tree node is empty, so its check boxes disappear
                // until a pack is checked again.
                if (!isAnyContentPackSelected())
                {
                    UniqueTagDict.Add(key, itemValue);
                    continue;
                }
                foreach (ContentPackItem pitem in contentPackItems)
                {
                    // Contains matches the prefix anywhere in the key. Example: the key "HW_"
                    // selects "HW_Motor_Large" from a pack's tags.
                    var values = pitem.searchItems.Where(items => items.SearchKey.Contains(key)).ToList();
                    foreach (SearchCheckBoxItem pvalue in values)
                    {
                        // Only selected packs contribute tags, so tags from unchecked packs are
                        // not shown.
                        if (pitem.Selected)
                        {
                            // While no tag is checked, every tag of a selected pack is shown
                            // whether or not it matches the wheel.
                            if (isAnyCategorySubItemsSelected())
                            {
                                IEnumerable<WheelProject> project;
                                string cpname = pitem.ContentPack.Split('_')[2];
                                project = GetCurrentItemProject(pvalue, cpname);
                                // Keeps a tag only if it still matches something on the current
                                // wheel. When the wheel is empty, the tag is kept but unchecked so
                                // the user can still see it and change it.
                                project = project.Intersect(UpdateWheelItems);
                                if (project.Count() > 0)
                                {
                                    itemValue.Add(pvalue);
                                }
                                else if (UpdateWheelItems.Count() == 0)
                                {
                                    // This changes the shared check-box item, so the tag stays
                                    // unchecked in later rebuilds as well.
                                    pvalue.Selected = false;
                                    itemValue.Add(pvalue);
                                }
                            }
                            else
                            {
                                itemValue.Add(pvalue);
                            }
                        }
                    }
                }
                UniqueTagDict.Add(key, itemValue);
            }
        }

        /// <summary>
        /// Reads Bistatus at call time, so the result changes with the Show/Hide mode.
        /// </summary>
        private List<WheelProject> GetCurrentItemProject(SearchCheckBoxItem item, string contentpackname)
        {
            // Projects of the given pack whose tag lists contain the exact SearchKey, narrowed by
            // the same Show/Hide building-instructions rule as GetProjectsList.
            return SearchItemsMasterList.Where(items => ((items.ContentPack.Equals(contentpackname)) && (items.CategoryItems.Any(p => p.categoryItems.Any(t => t.Equals(item.SearchKey))))) && ((Bistatus != BuildingInstructionsStatus.Show) ? (!items.CategoryItems.Any(p => p.categoryType.Contains("BI"))) : (items.CategoryItems.Any(p => p.categoryType.Contains("BI"))))).Select(items => items.ProjectItem).ToList();
        }

        private void CreateContentPackCheckBox()
        {
            // The list is refilled from contentPackItems each time; the checked state comes from
            // each item's Selected.
            ContentPackItemsList.Clear();
            List<SearchListBoxElement> sortlist = new List<SearchListBoxElement>();
            foreach (var item in contentPackItems)
            {
                string cpname = item.ContentPack.Split('_')[2];
                projectCounts(cpname);
                // The count is the number of projects of the pack for the current mode, regardless
                // of which tags are checked. chk_Click does not call this method, so the pack
                // counts change only with the mode.
                string count = "(" + projectCounts(cpname).ToString() + ")";

                string text;
                // Arabic puts the count before the name to suit right-to-left display.
                if (!Editor.LanguageString.ToLower().Equals("ar"))
                    text = cpname + count;
                else
                    text = count + cpname;

                // The full "CP_" tag is kept as the element key so chk_Click can match it to its
                // ContentPackItem.
                sortlist.Add(new SearchListBoxElement(item.ContentPack, text, item.Selected, count));
            }

            sortlist.Sort(new ItemComparerForCheckBoxes());

            foreach (var item in sortlist)
            {
                ContentPackItemsList.Add(item);
            }
        }

        private void CreateAllCategory()
        {
            TreeItems.Clear();
            // OrderBy is stable, so categories with equal weight keep the order loadSearch found
            // them in.
            allCategoryTypes = allCategoryTypes.OrderBy(t => t.weight).Select(items => items).ToList();
            foreach (var item in allCategoryTypes)
            {
                string value = item.categoryName.Split('_')[0] + "_";
                string catname = item.categoryName.Split('_')[1];
                // A "BI_" category gets no tree node; its name becomes the header of the separate
                // building tree, and the last one seen sets it.
                if (item.categoryName.StartsWith("BI_"))
                {
                    BuildingTree.Header = catname;
                }
                else
                {
                    // Each node is keyed by its prefix such as "HW_", which must match a key in
                    // UniqueTagDict.
                    SearchTreeViewElement tvelement = new SearchTreeViewElement(value, catname);
                    TreeItems.Add(tvelement);
                }
            }
        }

        private void CreateCheckBoxForCategory()
        {
            foreach (var item in TreeItems)
            {
                string treeViewItemName = item.TreeViewItemName;
                // Children are cleared and refilled, so the nodes keep their identity and
                // expansion across rebuilds.
                item.Children.Clear();
                List<SearchListBoxElement> listItem = new List<SearchListBoxElement>();
                foreach (var tagvalue in UniqueTagDict[treeViewItemName])
                {
                    // Lists the selected packs that offer this key; it matters only when no tag is
                    // checked.
                    List<string> contentPacklist = GetParentList(tagvalue.SearchKey);
                    int count;

                    if (tagvalue.Selected)
                        count = Convert.ToInt32(projectCount.Text);
                    else
                        count = GetSearchItemCount(tagvalue, contentPacklist);

                    string displayCount = "(" + count.ToString() + ")";

                    string itemName;
                    if (!Editor.LanguageString.ToLower().Equals("ar"))
                        itemName = tagvalue.SearchKey.Split('_')[2] + displayCount;
                    else
                        itemName = displayCount + tagvalue.SearchKey.Split('_')[2];

                    // Counts how often this key appears under the node, once per selected pack
                    // that has it.
                    int itemcount = UniqueTagDict[treeViewItemName].Where(items => items.SearchKey.Equals(tagvalue.SearchKey)).Count();
                    // The same tag key appears once per selected pack. While tags are filtering,
                    // unchecked duplicates are merged into one row whose count is the sum.
                    // Example: (3) in one pack plus (2) in another gives one row showing (5).
                    if (itemcount > 1)
                    {
                        if (isAnyCategorySubItemsSelected() && (!tagvalue.Selected))
                        {
                            string searchitemname = tagvalue.SearchKey.Split('_')[2];
                            bool existsItem = false;
                            foreach (var value in listItem)
                            {
                                // Strips the "(n)" suffix to get the bare display name. This only
                                // works for the non-Arabic name+count layout.
                                string eItemName = value.CheckBoxName.Remove(value.CheckBoxName.IndexOf(value.CheckBoxCount), value.CheckBoxCount.Length);
                                if (eItemName.Equals(searchitemname))
                                {
                                    existsItem = true;
                                    int _itemcount = ExtractNumber(value.CheckBoxCount);
                                    count = count + _itemcount;
                                    // Replaces the "(n)" part, so digits in the name stay.
                                    value.CheckBoxName = value.CheckBoxName.Replace(value.CheckBoxCount, "(" + count.ToString() + ")");
                                    value.CheckBoxCount = "(" + count.ToString() + ")";
                                    break;
                                }
                            }

                            if (!existsItem)
                            {
                                listItem.Add(new SearchListBoxElement(tagvalue.SearchKey, itemName, tagvalue.Selected, displayCount));
                            }
                        }
                        else
                        {
                            // With duplicates but no merging, only the first row with a given
                            // label and count is kept. A copy with a different count becomes a
                            // second row.
                            var dupItems = listItem.Where(elements => elements.CheckBoxName.Equals(itemName)).Count();
                            if (dupItems == 0)
                                listItem.Add(new SearchListBoxElement(tagvalue.SearchKey, itemName, tagvalue.Selected, displayCount));
                        }
                    }
                    else
                        listItem.Add(new SearchListBoxElement(tagvalue.SearchKey, itemName, tagvalue.Selected, displayCount));
                }
                // The rows are sorted by ItemComparerForCheckBoxes before they are added to the
                // node.
                listItem.Sort(new ItemComparerForCheckBoxes());
                foreach (var itemvalue in listItem)
                {
                    item.Add(itemvalue);
                }
            }
        }

        private int ExtractNumber(string input)
        {
            // Keeps only the digits, so "(12)" becomes 12. Throws if the input has no digits.
            return Convert.ToInt32(Regex.Replace(input, "[^0-9]+", string.Empty));
        }

        private List<string> GetParentList(string itemname)
        {
            // The result is empty both when no pack is selected and when no selected pack has the
            // key; both cases make GetSearchItemCount count across every pack.
            if (isAnyContentPackSelected())
            {
                List<string> contentlist = contentPackItems.Where(items => items.Selected && items.searchItems.Any(p => p.SearchKey.Equals(itemname))).
                                           Select(items => items.ContentPack).ToList();
                return contentlist;
            }
            return new List<string>();
        }

        private int GetSearchItemCount(SearchCheckBoxItem categoryItem, List<string> contentPackList)
        {
            int itemcount = 0;
            // While tags filter the wheel, the count is how many of this pack's matching projects
            // are on the wheel now.
            if (isAnyCategorySubItemsSelected())
            {
                // Tag keys and pack names split on '_' and use index 2, so pack names need at
                // least three '_'-separated parts. Index 1 gives the label shown in contentpack.
                string cpname = categoryItem.ContentPack.Split('_')[2];
                IEnumerable<WheelProject> project;
                project = GetCurrentItemProject(categoryItem, cpname);
                project = project.Intersect(UpdateWheelItems);
                itemcount = project.Count();
                return itemcount;
            }

            // Without checked tags, it counts tag occurrences. Example: the key in two selected
            // packs, once with 3 entries and once with 2, gives 5.
            List<SearchCheckBoxItem> searchItems = Bistatus == BuildingInstructionsStatus.Show ? BISearchItems : TutorialSearchItems;
            if (contentPackList.Count > 0)
            {
                foreach (string cpname in contentPackList)
                {
                    var count = searchItems.Where(items => items.ContentPack.Equals(cpname) && items.SearchKey.Equals(categoryItem.SearchKey)).Count();
                    itemcount = itemcount + count;
                }
                return itemcount;
            }
            // Reached when no selected pack offers the key, so the key is counted across every
            // pack.
            itemcount = searchItems.Where(items => items.SearchKey.Equals(categoryItem.SearchKey)).Count();
            return itemcount;
        }

        private void ShowWheel()
        {
            // Sorting with the project comparer and Distinct removes projects added twice, for
            // example by the same tag selected in two packs.
            WheelProject[] project = UpdateWheelItems.OrderBy(t => t, new ItemComparerForWheelProjects()).Distinct().ToArray();
            // The state machine gets a fresh array, and the total is shown as plain text until the
            // next wheel change.
            this.state.InitSearch(project);
            projectCount.Text = searchPanel.Count.ToString();
        }

        /// <summary>
        /// Rebuilds UpdateWheelItems. A selected pack with no selected tag anywhere contributes all
        /// its projects. Otherwise each selected tag's projects are pooled per SearchKey across
        /// packs, and the pools are intersected, so tags combine with AND and the same tag in
        /// several packs combines with OR.
        /// </summary>
        private void UpdateItemsForWheelProjects()
        {
            // UpdateWheelItems is replaced at the start, so each call computes the result from the
            // current check-box states.
            UpdateWheelItems = new List<WheelProject>();
            List<WheelProject> items = new List<WheelProject>();
            IEnumerable<IEnumerable<WheelProject>> tagItemValue = new List<List<WheelProject>>();
            Dictionary<string, IEnumerable<IEnumerable<WheelProject>>> updatedvalue = new Dictionary<string, IEnumerable<IEnumerable<WheelProject>>>();
            string tagvalue = null;
            foreach (ContentPackItem value in contentPackItems)
            {
                tagvalue = value.ContentPack.Split('_')[2];
                // isAnyCategorySubItemsSelected looks at every pack. Once any tag is checked
                // anywhere, no selected pack adds its whole project list.
                if (value.Selected && !isAnyCategorySubItemsSelected())
                {
                    // All projects of the pack for the current mode are added, and projects shared
                    // by packs are removed later in ShowWheel.
                    items = GetProjectsList(tagvalue);
                    UpdateWheelItems = UpdateWheelItems.Concat(items);
                }
                else
                {
                    foreach (SearchCheckBoxItem skeyvalue in value.searchItems)
                    {
                        if (skeyvalue.Selected)
                        {
                            string cpname = skeyvalue.ContentPack.Split('_')[2];
                            items = GetCurrentItemProject(skeyvalue, cpname);
                            List<IEnumerable<WheelProject>> listvalue = new List<IEnumerable<WheelProject>>();
                            // The same SearchKey can be selected in several packs; the earlier
                            // pack's list is copied and extended instead of adding a second
                            // dictionary entry, which would throw on the duplicate key.
                            if (updatedvalue.ContainsKey(skeyvalue.SearchKey))
                            {
                                IEnumerable<WheelProject> listitems;
                                // Each dictionary value holds exactly one list, the pooled
                                // projects for the key, so element 0 is that list.
                                listitems = updatedvalue[skeyvalue.SearchKey].ElementAt(0).ToList();
                                listitems = listitems.Concat(items);
                                listvalue.Add(listitems);
                                updatedvalue.Remove(skeyvalue.SearchKey);
                                updatedvalue.Add(skeyvalue.SearchKey, listvalue);
                            }
                            else
                            {
                                // A first occurrence that matches no projects is not stored, so it
                                // does not empty the intersection below. A later pack's empty
                                // result for the same key is still appended.
                                if (items.Count() > 0)
                                {
                                    listvalue.Add(items);
                                    updatedvalue.Add(skeyvalue.SearchKey, listvalue);
                                }
                            }
                        }
                    }
                }
            }


            if (updatedvalue.Count() > 0)
            {
                // Flattens the per-key pools into one sequence of lists for the intersection.
                foreach (var item in updatedvalue.Values)
                {
                    tagItemValue = tagItemValue.Concat(item);
                }
                // Empty lists are dropped before Aggregate. Aggregate throws on an empty sequence,
                // and that is reached here only if every stored list is empty.
                IEnumerable<IEnumerable<WheelProject>> listItem = tagItemValue.Where(c => c != null && c.Any());
                // Example: tag A gives {p1,p2,p3} and tag B gives {p2,p3,p4}, so the wheel shows
                // {p2,p3}. ToList fixes the result so it is not re-evaluated lazily.
                IEnumerable<WheelProject> itemvalue = listItem.Aggregate((c1, c2) => c1.Intersect(c2)).ToList();
                if (itemvalue.Count() == 0)
                {
                    // Replaces the earlier Concat too, so an empty intersection empties the wheel
                    // even if a selected pack added projects above.
                    UpdateWheelItems = new List<WheelProject>();
                    return;
                }
                // updatedvalue fills only when some tag is checked, and then no pack added its
                // whole list above. UpdateWheelItems was still empty, so it becomes the
                // intersection. When checked tags match nothing, updatedvalue stays empty and the
                // wheel stays empty.
                UpdateWheelItems = UpdateWheelItems.Concat(itemvalue);
            }
        }

        private List<WheelProject> GetProjectsList(string cpName)
        {
            // Projects of one content pack, filtered by the Show/Hide building-instructions mode:
            // in Hide only projects with no category type containing "BI", in Show only projects
            // that have one.
            return SearchItemsMasterList.Where(projectitem =>
                (projectitem.ContentPack.Equals(cpName)) &&
                ((Bistatus != BuildingInstructionsStatus.Show) ? (!projectitem.CategoryItems.Any(p => p.categoryType.Contains("BI"))) : (projectitem.CategoryItems.Any(p => p.categoryType.Contains("BI"))))).
                Select(projectitem => projectitem.ProjectItem).ToList();
        }

        private void chk_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            // The Tag holds either a full "CP_" pack tag or a tag key, and the prefix test below
            // tells them apart.
            string tagname = chk.Tag.ToString();
            // The cast needs IsChecked to be non-null, so these check boxes must be two-state.
            bool isChecked = (bool)chk.IsChecked;

            // Unchecking a pack clears its tags. Checking a pack copies the checked state of
            // matching tags from other packs. Packs left unselected are also cleared.
            if (tagname.StartsWith("CP_"))
            {
                foreach (var item in contentPackItems)
                {
                    if (item.ContentPack.Equals(tagname))
                    {
                        // Only the pack whose tag matches the clicked box changes its own
                        // selection.
                        item.Selected = isChecked;
                        if (!isChecked)
                        {
                            foreach (SearchCheckBoxItem searchItem in item.searchItems)
                            {
                                searchItem.Selected = isChecked;
                            }
                        }
                        else
                        {
                            // When a pack is checked again, its tags take the checked state of the
                            // same keys in other packs.
                            UpdateDuplicateSearchItem(item.searchItems);
                        }
                    }
                    else
                    {
                        if (!item.Selected)
                        {
                            foreach (SearchCheckBoxItem searchItem in item.searchItems)
                            {
                                searchItem.Selected = item.Selected;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var item in contentPackItems)
                {
                    // With no pack selected, a tag toggles in every pack; otherwise only in the
                    // selected packs.
                    if (!isAnyContentPackSelected() || item.Selected)
                    {
                        foreach (SearchCheckBoxItem searchItem in item.searchItems)
                        {
                            if (searchItem.SearchKey.Equals(tagname))
                                searchItem.Selected = isChecked;
                        }
                    }
                }
            }

            // The wheel is rebuilt before the tag mapping because the mapping and counts read
            // UpdateWheelItems.
            UpdateItemsForWheelProjects();
            // CreateContentPackCheckBox is not called, so the pack list and its counts stay as
            // they are.
            ShowWheel();
            CreateCategorySearchTagsMapping();
            CreateCheckBoxForCategory();
            // The context panel is refreshed for the new current item, and both arrows get the
            // enabled look.
            UpdateControls();
            // Focus returns to the wheel so arrow keys keep moving it after a check-box click.
            this.searchPanel.Focus();
        }

        /// <summary>
        /// Marks an item checked if any pack has the same key checked, including itself.
        /// </summary>
        private void UpdateDuplicateSearchItem(List<SearchCheckBoxItem> searchList)
        {
            // This only sets Selected to true and never clears it. Its work grows with the list
            // length times every pack's tag count.
            foreach (SearchCheckBoxItem searchElement in searchList)
            {
                foreach (ContentPackItem item in contentPackItems)
                {
                    foreach (SearchCheckBoxItem v in item.searchItems)
                    {
                        if (v.SearchKey == searchElement.SearchKey && v.Selected)
                        {
                            searchElement.Selected = true;
                        }
                    }
                }
            }
        }

        private int projectCounts(string key)
        {
            // Unlike GetProjectsList this matches the category type with Equals("BI"), not
            // Contains, so a type such as "BIX" counts differently here than on the wheel.
            return SearchItemsMasterList.Where(items => (items.ContentPack.Equals(key)) && ((Bistatus != BuildingInstructionsStatus.Show) ? (!items.CategoryItems.Any(p => p.categoryType.Equals("BI"))) : (items.CategoryItems.Any(p => p.categoryType.Equals("BI"))))).Count();
        }

        private bool isAnyContentPackSelected()
        {
            int count = contentPackItems.Where(items => items.Selected).Count();
            if (count <= 0)
                return false;
            return true;
        }

        private bool isAnySearchItemSelected()
        {
            return (isAnyContentPackSelected() || isAnyCategorySubItemsSelected());
        }

        private bool isAnyCategorySubItemsSelected()
        {
            // Counts the packs that have any checked tag, whether the pack itself is selected or
            // not.
            int count = contentPackItems.Where(items => items.searchItems.Any(p => p.Selected)).Count();
            if (count <= 0)
                return false;
            return true;
        }

        private void Radiobutton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton == null)
                return;
            string buttonName = radioButton.Name;
            // Clicking the already active mode returns at once, so nothing is rebuilt.
            if (buttonName.Equals("Showonly"))
            {
                if (Bistatus == BuildingInstructionsStatus.Show)
                    return;
                Bistatus = BuildingInstructionsStatus.Show;
            }
            else if (buttonName.Equals("Hideonly"))
            {
                if (Bistatus == BuildingInstructionsStatus.Hide)
                    return;
                Bistatus = BuildingInstructionsStatus.Hide;
            }
            // The pack tag lists are swapped to the new mode first, because the wheel and the
            // mapping read them.
            CreateContentPackItemsList();
            UpdateItemsForWheelProjects();
            ShowWheel();
            CreateCategorySearchTagsMapping();
            // The pack counts are refreshed here because they depend only on the mode.
            CreateContentPackCheckBox();
            CreateCheckBoxForCategory();

            // Runs the rebuild again when the mode switch leaves the wheel empty while a pack is
            // selected, because CreateCategorySearchTagsMapping may have unchecked tags in the
            // meantime.
            if ((UpdateWheelItems.Count() == 0) && isAnyContentPackSelected())
            {
                UpdateItemsForWheelProjects();
                ShowWheel();
            }

            // The filter list returns to the top, and the context panel stays transparent until
            // the next update shows it.
            this.SearchScroll.ScrollToVerticalOffset(0);
            this.contextPanel.Opacity = 0;
        }

        private void UpdateControls()
        {
            // Shows the details of whatever item the state machine now reports as current.
            MenuItem item = GetItem();
            this.updateContextInfo(item, Editor);
            // Both arrows get the enabled look regardless of position. UpdateArrows sets the end
            // states again on the next wheel change in search state.
            this.searchPanel._botArrow.Opacity = 1;
            this.searchPanel._topArrow.Opacity = 1;
            this.searchPanel._topArrow.Cursor = Cursors.Hand;
            this.searchPanel._botArrow.Cursor = Cursors.Hand;
            this.contextPanel.open.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region Teacher Mode

        #region Fields
        /// <summary>
        /// Null until the first UpdateItemsForWheelProjects call. After that it is a Concat chain
        /// over lists, read by ShowWheel, the tag mapping and the counts.
        /// </summary>
        private IEnumerable<WheelProject> UpdateWheelItems;
        /// <summary>
        /// Starts in Hide mode, which matches Hideonly being checked in loadSearch.
        /// </summary>
        private BuildingInstructionsStatus Bistatus = BuildingInstructionsStatus.Hide;
        #endregion

        #region ToolTipFunction
        private void clearall_MouseEnter(object sender, MouseEventArgs e)
        {
            // The lookup runs on every hover, so a changed localization shows up on the next
            // pointer entry.
            string localizedValue = LocalizedContentProvider.GetLocalizedValue(clearallcontent);
            // The localized text is written to Name, which the tooltip then reads.
            clearall.Name = string.IsNullOrEmpty(localizedValue) ? clearallcontent : localizedValue;
            clearall.Cursor = Cursors.Hand;
            clearallTooltip.Content = clearall.Name;
            clearall.Source = refreshMouseOver;
        }

        private void clearall_MouseLeave(object sender, MouseEventArgs e)
        {
            clearall.Source = refreshMouseLeave;
        }

        private void clearall_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The pointer is still over the icon when the button is released, so the hover image
            // returns.
            clearall.Source = refreshMouseOver;
        }
        #endregion

        #region TVMouseClickFunction
        private void Tree_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the click does not bubble and toggle a parent tree item as well.
            e.Handled = true;
            TreeViewItem item = sender as TreeViewItem;
            // A click toggles the node's expansion either way.
            if (item.IsExpanded)
                item.IsExpanded = false;
            else
                item.IsExpanded = true;
        }

        private void ListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Swallows the click so it does not bubble on to enclosing elements such as a tree
            // item.
            e.Handled = true;
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Swallows the click here for the same reason as the list box handler.
            e.Handled = true;
        }
        #endregion
        #endregion
    }
}
