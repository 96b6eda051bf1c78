/*
 * Runs the lobby screen: it links the wheel menus (wheelsCtl), the search view (searchoptions) and
 * a context panel to a LobbyStateMachine, and opens, creates or browses projects through an
 * IX3Editor. The constructor builds the state machine from the wheels, subscribes to their events
 * and creates a DynamicLoader. Init gives it the editor and loads lobby.xml, and loader_loaded
 * then sorts the categories and fills the menu. A selection change hides the context panel and
 * starts a 650 ms timer whose tick refills it. An activation shows a busy indicator and starts a
 * 700 ms openProjectTimer that calls activateItem. Handlers share chosenItem, itemToActivate,
 * curIndex, count and contextUpdatePending, and several of them read editor, so they expect Init
 * to have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using Lego.Obladex.Prototypes.SL.MenuWheel.Common;
using NationalInstruments.X3.PluginInterfaces;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public partial class MainPage : UserControl
    {
        #region Constants

        /// <summary>
        /// Caption keys tested with WheelEntry.Contains to recognise the special entries: a new
        /// experiment, a new program, the recent list and the open dialog.
        /// </summary>
        private const string cmpCaptionExperiment = "cmpCaption_Experiment";
        private const string cmpCaptionProgramming = "cmpCaption_Programming";
        private const string cmpCaptionOpenRecent = "cmpCaption_OpenRecent";
        private const string cmpCaptionOpen = "cmpCaption_Open";

        /// <summary>
        /// Fallback names for the View and Search buttons, used when LocalizedContentProvider
        /// returns null or empty for these keys.
        /// </summary>
        private const string viewContent = "View";
        private const string searchContent = "Search";
        private const string communityContent = "http://www.community.example/robotics";

        #endregion

        #region Fields
        /// <summary>
        /// Preloaded images for the normal, hover and selected states of each button. The mouse
        /// handlers swap Source between them and compare UriSource strings to find the current
        /// state.
        /// </summary>
        private ImageSource searchMouseOver, searchMouseDown, searchMouseLeave;
        private ImageSource viewMouseOver, viewMouseDown, viewMouseLeave;
        private ImageSource communityMouseOver, communityMouseDown, communityMouseLeave;

        /// <summary>
        /// Raises loaded with the parsed category list, which loader_loaded handles.
        /// </summary>
        private DynamicLoader loader;
        /// <summary>
        /// Unloaded clears both video sources, so these flags record which video was visible and
        /// MainPage_Loaded reloads only that one.
        /// </summary>
        private bool isLobbyVideoVisibleWhenUnloaded;
        private bool isSearchVideoVisibleWhenUnloaded;
        private IX3Editor editor;
        private LobbyStateMachine state;
        private string backgroundPath;
        private CacheManager cache;

        /// <summary>
        /// Item that openProjectTimer_Tick opens. It is set before the timer starts and read when
        /// the timer fires.
        /// </summary>
        private MenuItem itemToActivate;
        /// <summary>
        /// Categories sorted by Weight. This stays null until loader_loaded receives a non-empty
        /// list, and state_MainStateChanged does nothing while it is null.
        /// </summary>
        private IEnumerable<WheelCategory> cps;

        #endregion

        #region Handle Add Selections
        /// <summary>
        /// Sets context panel margins for the wheel whose item changed. Wheels 1 and 2 first get
        /// zero panel and background margins. Wheel 0 either lets the search view place the panel
        /// or shifts the panel 262 px left. Wheel 1 keeps zero margins for the recent list and
        /// shifts left only for a group without projects.
        /// </summary>
        public void contextpanelresize(int wheel, MenuItem item)
        {
            if (wheel != 0)
            {
                contextPanel.SetMargin(0.0);
                contextPanel.SetBackgroundMargin(0.0);
            }

            switch (wheel)
            {
                default:
                    // Wheels other than 0 and 1 keep only the zero margins set above.
                    return;

                case 0:
                    if (state.mainState == LobbyStateMachine.MainState.State_Search)
                        searchoptions.SetContextInfoMargin();
                    else
                        contextPanel.Margin = new Thickness(-262, 0, 0, 0);
                    break;

                case 1:
                    if (((WheelEntry)item.Entry).Contains(cmpCaptionOpenRecent))
                    {
                        contextPanel.Margin = new Thickness(0);
                        contextPanel.contextBg.Margin = new Thickness(0);
                    }
                    else
                    {
                        WheelGroup group = item.Entry as WheelGroup;
                        // A group with no projects gets the same 262 px left shift as wheel 0.
                        // Otherwise the zero margin set above stays.
                        if (group.projects.Length <= 0)
                            contextPanel.Margin = new Thickness(-262, 0, 0, 0);
                    }
                    break;
            }

        }

        #endregion
       
        #region Background functions

        //Update when item change and not hover
        //Fading the background animation resolution start here
        private void updateBackground(MenuItem item)
        {
            // Cross-fades between two stacked background images, so a new picture never replaces
            // the visible one abruptly.
            var wheelCategory = (item.Entry as WheelCategory);

            // The separator and arrows follow each category's toggle colour, also when the
            // background stays.
            updateSeparator(wheelCategory.ToggleColor);
            UpdateArrowsColor(wheelCategory.ToggleColor);

            // backgroundPath is the path of the picture shown last (an image read from a stream
            // has no UriSource to compare).
            var oldBackgroundPath = backgroundPath;
            var newBackgroundPath = wheelCategory.backImagePath;

            // Choosing the same category again, or another category with the same picture, returns
            // here, so the background does not flicker. The colours above are still updated.
            if (oldBackgroundPath == newBackgroundPath)
                return;
            backgroundPath = newBackgroundPath;

            // The visible image fades out while the hidden one gets the new picture and fades in.
            // Example: on the first change bgimage1 is at opacity 0, so it receives the picture
            // and cross1 runs 0 to 1 while cross2 runs 1 to 0. The next change finds bgimage1
            // visible and loads bgimage2 instead.
            if (bgimage1.Opacity > 0)
            {
                bgimage2.Source = Utilities.CreateImage(newBackgroundPath);
                cross1.From = 1;
                cross1.To = 0;
                cross2.From = 0;
                cross2.To = 1;
            }
            else
            {
                bgimage1.Source = Utilities.CreateImage(newBackgroundPath);
                cross1.From = 0;
                cross1.To = 1;
                cross2.From = 1;
                cross2.To = 0;
            }

            crossfadebg.Begin();
        }

        //Update seperator change color when mouse hover object on lobby general and search general wheel
        private void updateSeparator(string toggleColor)
        {
            // The separator image turns on when a toggle colour is set. The arrow update below
            // passes the opposite flag: true when the colour is empty.
            wheelsCtl.updateSeparatorImage(!string.IsNullOrEmpty(toggleColor));

        }

        private void UpdateArrowsColor(string toggleColor)
        {
            wheelsCtl.UpdateArrowsColor(string.IsNullOrEmpty(toggleColor));
            searchoptions.UpdateArrowsColor(string.IsNullOrEmpty(toggleColor));
        }

        #endregion

        #region update context info
        /// <summary>
        /// Refreshes the context panel for an item. When first is false, the panel restarts its
        /// fade from opacity 0. The panel reloads only when the entry has sub-entries, but PDF
        /// links are always cleared and attachments always rebound. The datalogging curtain is
        /// shown or hidden only in the teacher version.
        /// </summary>
        private void updateContextInfo(MenuItem item, bool first)
        {
            var entry = item.Entry as WheelEntry;
            if (editor.TeacherVersion)
            {
                if (entry.isDatalogging)
                    dataloggingCurtain.Show();
                else
                    dataloggingCurtain.Hide();
            }
            if (state.mainState == LobbyStateMachine.MainState.State_Menu)
                contextPanel.Visibility = System.Windows.Visibility.Visible;
            if (!first)
            {
                // The running fade is stopped before the reset so that it restarts from 0 rather
                // than carrying on from a middle value.
                fadeInContext.Stop();
                contextPanel.Opacity = 0;
                fadeInContext.Begin();
            }

            Entry e = item.Entry;
            if (e.SubEntries != null && e.SubEntries.Count > 0)
            {
                contextPanel.Load(item, 0, ToggleColor, editor);
            }

            contextPanel.ClearPDFLinks();

            bindAttachments(item.Entry);
        }
        /// <summary>
        /// Collapses the context panel when the animation this handler is attached to completes.
        /// </summary>
        private void DoubleAnimation_Completed_1(object sender, EventArgs e)
        {
            contextPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Binds the attachments of whichever entry type the item holds. Categories and projects
        /// use their own attachments, and groups follow the rule below.
        /// </summary>
        private void bindAttachments(Entry entry)
        {
            var cat = entry as WheelCategory;
            var grp = entry as WheelGroup;
            var proj = entry as WheelProject;

            if (cat != null)
                contextPanel.bindAttachment(cat.WheelAttachments, editor);

            if (grp != null)
            {
                // A group shows the attachments of its first sub-entry and falls back to its own
                // when those are null or it has no sub-entry.
                WheelAttachment[] attachments = grp.SubEntries.Select(s => s.WheelAttachments).FirstOrDefault();
                if (attachments == null) attachments = grp.WheelAttachments;
                contextPanel.bindAttachment(attachments, editor);
            }

            if (proj != null)
                contextPanel.bindAttachment(proj.WheelAttachments, editor);
        }
        #endregion
        #region mouse up and down events and others

        /// <summary>
        /// Delays opening a project by 700 ms. Its Tick handler is added on each start and removed
        /// on the tick, and the IsEnabled checks keep a second start from adding it twice.
        /// </summary>
        private DispatcherTimer openProjectTimer = new DispatcherTimer();
        /// <summary>
        /// The 650 ms delay between a menu selection change and the context panel refresh. Its Tick
        /// handler is attached in loader_loaded.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Position of the chosen item and the child count of the current wheel, captured in
        /// state_WheelItemChanged and -1 before that. They mark the first and last items as ends
        /// for DisableTimer, timer_Tick and wheelsCtl_WheelItemChosen.
        /// </summary>
        int curIndex = -1;
        int count = -1;
        /// <summary>
        /// Builds the page. It loads the button images and creates the state machine from the three
        /// lobby wheels and the search wheel. It subscribes to wheel, search, Open button and
        /// loader events. Running in the browser, it loads lobbyInBrowser.xml at once; out of the
        /// browser, loading waits for Init.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            searchMouseOver = (ImageSource)new ImageSourceConverter().ConvertFromString("images/search_hOver.png");
            searchMouseDown = (ImageSource)new ImageSourceConverter().ConvertFromString("images/search_selected.png");
            searchMouseLeave = (ImageSource)new ImageSourceConverter().ConvertFromString("images/search_normal.png");
            viewMouseOver = (ImageSource)new ImageSourceConverter().ConvertFromString("images/view_hOver.png");
            viewMouseDown = (ImageSource)new ImageSourceConverter().ConvertFromString("images/view_selected.png");
            viewMouseLeave = (ImageSource)new ImageSourceConverter().ConvertFromString("images/view_normal.png");
            communityMouseOver = (ImageSource)new ImageSourceConverter().ConvertFromString("images/community_Mouseover.png");
            communityMouseLeave = (ImageSource)new ImageSourceConverter().ConvertFromString("images/community.png");
            communityMouseDown = (ImageSource)new ImageSourceConverter().ConvertFromString("images/community_Pressed.png");
            state = new LobbyStateMachine(
                  wheelsCtl.GetWheel(0),
                  wheelsCtl.GetWheel(1),
                  wheelsCtl.GetWheel(2),
                  wheelsCtl.GetResources(),
                 searchoptions.searchPanel.Wheel,
                 searchoptions.searchPanel.Resources
                );
            state.MainStateChanged += state_MainStateChanged;
            state.WheelItemChanged += state_WheelItemChanged;
            state.WheelItemActivated += state_WheelItemActivated;


            wheelsCtl.WheelItemArrowNext += wheelsCtl_WheelItemArrowNext;
            wheelsCtl.WheelItemArrowPrev += wheelsCtl_WheelItemArrowPrev;
            wheelsCtl.WheelItemChosen += wheelsCtl_WheelItemChosen;

            wheelsCtl.WheelItemActivated += wheelsCtl_WheelItemActivated;
            this.LayoutRoot.SizeChanged += new SizeChangedEventHandler(LayoutRoot_SizeChanged);
            searchoptions.WheelItemChosen += searchoptions_WheelItemChange;
            searchoptions.WheelItemActivated += searchoptions_WheelItemActivated;
            contextPanel.open.Click += open_Click;
            searchoptions.contextPanel.open.Click += open_Click;
            searchoptions.SearchContextLoaded += searchoptions_SearchContextLoaded;

            loader = new DynamicLoader();
            loader.loaded += loader_loaded;
            if (!Application.Current.IsRunningOutOfBrowser)//For testing in browser
                loader.Load("lobbyInBrowser.xml");

            // Passing true registers the handler for handled events too, so arrow keys that a
            // child control consumes still reach the lobby.
            AddHandler(KeyDownEvent, new KeyEventHandler(MainPage_KeyDown), true);

            Loaded += MainPage_Loaded;
            Unloaded += MainPage_Unloaded;
        }

        /// <summary>
        /// Restores arrow cursors and clears both video sources, then records which video was
        /// visible so that Loaded can bring back the right one.
        /// </summary>
        void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ShowArrowCursor();
            contextPanel.itemVideo.ClearOverlayImageAndVideoSource();
            searchoptions.contextPanel.itemVideo.ClearOverlayImageAndVideoSource();
            isSearchVideoVisibleWhenUnloaded = (searchoptions.contextPanel.itemVideo.Visibility == System.Windows.Visibility.Visible);
            isLobbyVideoVisibleWhenUnloaded = (contextPanel.itemVideo.Visibility == System.Windows.Visibility.Visible);
        }

        /// <summary>
        /// Resets the cursor on the current item and on both Open buttons, on load and on unload.
        /// </summary>
        private void ShowArrowCursor()
        {
            var item = state.GetItem();
            if (item != null)
            {
                item.Cursor = Cursors.Arrow;
            }
            contextPanel.open.Cursor = Cursors.Arrow;
            searchoptions.contextPanel.open.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Clears the busy indicator and drops it to z-index 0 (ShowWaitCursor raises it to 10). It
        /// then reloads the item's first video if that view had one showing, and focuses the active
        /// view so that keys reach it.
        /// </summary>
        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            ShowArrowCursor();
            indicator.IsBusy = false;
            indicator.SetValue(Canvas.ZIndexProperty, 0);

            var item = state.GetItem();
            if (state.mainState == LobbyStateMachine.MainState.State_Search)
            {
                if (item != null && isSearchVideoVisibleWhenUnloaded)
                {
                    searchoptions.LoadVideo(item.getVideoPath(0), item.getVideoImagePath(0));
                }
                searchoptions.Focus();
            }
            else
            {

                if (item != null && isLobbyVideoVisibleWhenUnloaded)
                {
                    contextPanel.LoadVideo(item.getVideoPath(0), item.getVideoImagePath(0));
                }
                wheelsCtl.Focus();
            }            
        }

        /// <summary>
        /// Connects the lobby to the editor. It sets fonts with Verdana fallbacks, loads lobby.xml
        /// from ResourcesRoot (which raises loader_loaded) and clears previous recent files now and
        /// again on application exit.
        /// </summary>
        public void Init(IX3Editor x3Editor)
        {
            X3EditorWrapper.Initialize(x3Editor);
            editor = X3EditorWrapper.GetInstance();
            if (editor != null)
            {
                viewTooltip.FontFamily = new FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                searchTooltip.FontFamily = new FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                wheelsCtl.SetFontFamily(editor);
            }
            editor.ApplicationExit += editor_ApplicationExit;

            this.DataContext = editor;
            string resroot = editor.ResourcesRoot;

            var filename = "lobby.xml";

            TextManipulation.X3Editor = x3Editor;

            loader.LoadFromDisk(resroot, filename);
            cache = CacheManager.Instance;
            cache.ClearPreviousRecentFiles();
        }
        void editor_ApplicationExit(object sender, EventArgs e)
        {
            cache.ClearPreviousRecentFiles();
        }
        /// <summary>
        /// Handles activation in the search view. The call is ignored while an open is already
        /// scheduled or the item is not selected, and datalogging items only pulse the curtain
        /// text. While the search timer runs, the open is held back until
        /// searchoptions_SearchContextLoaded calls ActivateOpenProjectTimer, which starts it
        /// because the indicator is busy.
        /// </summary>
        void searchoptions_WheelItemActivated(object from, int Wheel, MenuItem item, int index)
        {
            if (openProjectTimer.IsEnabled || !item.Selected)
            {
                return;
            }

            if (item.isDatalogging)
                dataloggingCurtain.PulseTextAnimation();
            else
            {
                itemToActivate = item;
                ShowWaitCursor(item);

                if (searchoptions.IsSearchTimerEnabled())
                    return;

                openProjectTimer.Interval = TimeSpan.FromMilliseconds(700);
                openProjectTimer.Tick += openProjectTimer_Tick;
                openProjectTimer.Start();
            }
        }

        /// <summary>
        /// Switches between the lobby wheels and the search view. Search mode hides the wheels,
        /// shows the search view (loading it with the categories on first use) and marks the search
        /// button selected. Menu mode reverses this, re-lays out wheel 1 and focuses it. In both
        /// modes the current item's first video reloads when it has one.
        /// </summary>
        void state_MainStateChanged(LobbyStateMachine.MainState mainState)
        {
            // Before the categories load there is nothing to show or hand to the search view.
            if (cps == null)
                return;
            var item = state.GetItem();
            if (editor.TeacherVersion)
            {
                if (item != null)
                {
                    if (item.isDatalogging)
                        dataloggingCurtain.ShowWithoutAnimation();
                    else
                        dataloggingCurtain.HideWithoutAnimation();
                }
                else
                    dataloggingCurtain.HideWithoutAnimation();
            }
            if (mainState == LobbyStateMachine.MainState.State_Search)
            {
                if (wheelsCtl.WheelVisibility() == Visibility.Visible)
                {
                    wheelsCtl.SetWheelVisibility(Visibility.Collapsed);
                    contextPanel.SetVisibility(Visibility.Collapsed);
                    searchoptions.Visibility = System.Windows.Visibility.Visible;
                    searchoptions.contextPanel.SetVisibility(Visibility.Visible);
                    // The search view is loaded only once. Later switches reuse it and refresh
                    // only its toggle colour.
                    if (!searchoptions.isLoaded())
                    {
                        searchoptions.Load(cps.ToList(), editor, state, dataloggingCurtain);
                        contextpanelresize(0,searchoptions.GetItem());
                    }
                }
                searchoptions.LoadToggleColor(ToggleColor);
                searchoptions.searchPanel.Focus();
                searchbtn.Source = this.searchMouseDown;
                viewbtn.Source = this.viewMouseLeave;

                if (item != null && item.getVideoPath(0) != null)
                {
                    searchoptions.LoadVideo(item.getVideoPath(0), item.getVideoImagePath(0));
                }
            }
            else
            {
                if (wheelsCtl.WheelVisibility() != Visibility.Visible)
                {
                    wheelsCtl.SetWheelVisibility(Visibility.Visible);
                    contextPanel.SetVisibility(Visibility.Visible);
                    searchoptions.Visibility = System.Windows.Visibility.Collapsed;
                    searchoptions.contextPanel.SetVisibility(Visibility.Collapsed);
                }

                MenuControl ctrl = wheelsCtl.GetWheelControl(1);
                StraightWheelMenu wheel = ctrl.Wheel;
                // Wheel 1 is re-laid out only when visible, so it arranges again after being
                // collapsed during search.
                if (ctrl.Visibility == Visibility.Visible)
                {
                    ctrl.UpdateLayout();
                    wheel.InvalidateArrange();
                }

                ctrl.Focus();

                viewbtn.Source = this.viewMouseDown;
                searchbtn.Source = this.searchMouseLeave;
                if (item != null && item.getVideoPath(0) != null)
                {
                    contextPanel.LoadVideo(item.getVideoPath(0), item.getVideoImagePath(0));
                }
            }
        }

        /// <summary>
        /// Forwards a search wheel selection to the state machine with the wheel and the new index.
        /// </summary>
        void searchoptions_WheelItemChange(object from, int Wheel, MenuItem item, int index)
        {
            state.UpdateWheelIndex(Wheel, index);
        }

        /// <summary>
        /// Ignores its argument. It shows the busy indicator above other content at z-index 10, and
        /// MainPage_KeyDown ignores keys while the indicator is busy.
        /// </summary>
        void ShowWaitCursor(MenuItem Item)
        {
            indicator.IsBusy = true;
            indicator.SetValue(Canvas.ZIndexProperty, 10);
        }

        /// <summary>
        /// Performs the action of a selected, non-datalogging project. Captions are checked in
        /// order: Programming creates a program, Experiment creates a datalogging project and Open
        /// shows the dialog. Any other entry is treated as a file path. After a successful open the
        /// indicator stays busy until MainPage_Loaded clears it.
        /// </summary>
        void activateItem(MenuItem item)
        {
            if (editor != null)
            {
                var isDatalogging = false;
                var project = (WheelProject)item.Entry;
                if (project != null)
                    isDatalogging = project.isDatalogging;

                if (((item.Entry as WheelProject) != null) && ((item.Selected == true) && (isDatalogging== false)))
                {
                    if (project.isDatalogging)
                        return;

                    if (project.Contains(cmpCaptionProgramming))
                    {
                        editor.CreateNewProgrammingProject();
                    }
                    else if (project.Contains(cmpCaptionExperiment))
                    {
                        editor.CreateNewDataloggingProject();
                    }
                    else if (((WheelEntry)item.Entry).Contains(cmpCaptionOpen))
                    {
                        editor.ShowOpenProjectDialog();
                    }
                    else
                    {
                        var wheelProject = item.Entry as WheelProject;
                        // Trims whitespace and a byte order mark, then converts '/' to the
                        // platform separator. Example: with ResourcesRoot R on Windows,
                        // R/ContentPacks/p becomes R\ContentPacks\p, which starts with
                        // R\ContentPacks\ and so is a template.
                        string fileName = wheelProject.ProjectPath.Trim().Trim('\uFEFF');
                        fileName = fileName.Replace('/', Path.DirectorySeparatorChar);

                        var contentPacksRoot = editor.ResourcesRoot + Path.DirectorySeparatorChar + "ContentPacks" + Path.DirectorySeparatorChar;

                        // Files under ResourcesRoot/ContentPacks/ are templates and produce a new
                        // project. Anything else opens in place. A missing file opens nothing and
                        // clears the wait indicator, so the lobby takes keys again.
                        if (fileName.StartsWith(contentPacksRoot))
                        {
                            if (File.Exists(fileName))
                                editor.CreateNewProjectFromTemplate(fileName);
                            else
                                indicator.IsBusy = false;
                        }
                        else
                        {
                            if (File.Exists(fileName))
                                editor.OpenProject(fileName);
                            else
                                indicator.IsBusy = false;
                        }
                    }

                    // After any action, the arrows on wheel 2 and on the search panel are
                    // collapsed.
                    wheelsCtl.CollapseArrows(wheelsCtl.GetWheelControl(2));

                    searchoptions.CollapseArrows(searchoptions.searchPanel);
                }
            }
        }

        /// <summary>
        /// Handles activation from the state machine, but only for wheel 2 in menu mode or any
        /// wheel in search mode. Open entries run at once, without the delay. Datalogging entries
        /// pulse the curtain. Other entries show the busy indicator and start the 700 ms delay.
        /// While a context refresh is pending, timer_Tick starts the delay after the refresh
        /// instead.
        /// </summary>
        void state_WheelItemActivated(int wheel, MenuItem item)
        {
            if ((wheel == 2) || (state.mainState == LobbyStateMachine.MainState.State_Search))
            {
                // An empty wheel has no item to open.
                if (item == null || openProjectTimer.IsEnabled || !item.Selected)
                {
                    return;
                }
                itemToActivate = item;

                var entry = item.Entry as WheelEntry;
                if (entry.Contains(cmpCaptionOpen))
                {
                    activateItem(item);
                    return;
                }
                if (entry.isDatalogging)
                    dataloggingCurtain.PulseTextAnimation();
                else
                {
                    ShowWaitCursor(item);

                    if (timer.IsEnabled == true)
                        return;
                    openProjectTimer.Interval = TimeSpan.FromMilliseconds(700);
                    openProjectTimer.Tick += openProjectTimer_Tick;
                    openProjectTimer.Start();
                }
            }
        }

        /// <summary>
        /// Fires once: it stops the timer and unsubscribes, so the next start adds exactly one
        /// handler.
        /// </summary>
        void openProjectTimer_Tick(object sender, EventArgs e)
        {
            openProjectTimer.Stop();
            openProjectTimer.Tick -= openProjectTimer_Tick;
            activateItem(itemToActivate);
        }

        /// <summary>
        /// Passes the new page height to both wheel views and the width to the context panel.
        /// </summary>
        void LayoutRoot_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            searchoptions.Set_LayoutChanged(this.ActualHeight);
            wheelsCtl.Set_LayoutChanged(this.ActualHeight);
            contextPanel.LayoutChanged(this.ActualWidth);
        }

        /// <summary>
        /// Forwards a mouse activation, with its wheel and index, to the state machine.
        /// </summary>
        void wheelsCtl_WheelItemActivated(object from, int Wheel, MenuItem item, int index)
        {
            state.UpdateWheelItemActivated(Wheel, item, index);
        }

        /// <summary>
        /// Choosing a different item that is not at either end of wheel 2 hides the context panel
        /// until the timer refreshes it. At this point chosenItem still holds the previous
        /// selection.
        /// </summary>
        void wheelsCtl_WheelItemChosen(object from, int Wheel, MenuItem item, int index)
        {
            if ((curIndex != 0 && curIndex != count - 1) && (state.GetWheelIndex() == 2)
                && chosenItem != item)
            {
                contextPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            state.UpdateWheelIndex(Wheel, index);
        }

        /// <summary>
        /// chosenItem is the last item reported by state_WheelItemChanged, and timer_Tick shows it.
        /// contextUpdatePending is true from a selection change until the tick, unless an arrow key
        /// clears it.
        /// </summary>
        private MenuItem chosenItem;
        bool contextUpdatePending = false;
        /// <summary>
        /// Toggle colour of the first sub-entry of the category chosen on wheel 0. It is passed to
        /// the context panel and the search view.
        /// </summary>
        private string ToggleColor
        {
            get;
            set;
        }

        /// <summary>
        /// Acts only in menu mode. It restarts the 650 ms timer, hides the panel and records the
        /// chosen item's index and the current wheel's child count. Example: moving to the third of
        /// five items gives curIndex 2 and count 5, so the item is not an end. Wheel 0 also changes
        /// the background and the toggle colour.
        /// </summary>
        void state_WheelItemChanged(int wheel, MenuItem item)
        {
            if (state.mainState == LobbyStateMachine.MainState.State_Menu)
            {
                //Fading the context animation resolution start here******
                chosenItem = item;
                timer.Stop();
                contextUpdatePending = true;
                contextPanel.Opacity = 0;
                curIndex = wheelsCtl.GetWheel(state.GetWheelIndex()).getIndex(chosenItem);
                count = wheelsCtl.GetWheel(state.GetWheelIndex()).Children.Count;
                timer.Start();

                //Update Background only at change
                if (wheel == 0)
                {
                    updateBackground(item);
                    // SubEntries[0] requires each category to have at least one sub-entry.
                    ToggleColor = item.Entry.SubEntries[0].ToggleColor;
                }

                contextPanel.updateOpenButtonVisibility(state);
                wheelsCtl.updateCounts(wheel, item);
                contextpanelresize(wheel, item);
                wheelsCtl.UpdateArrows(wheelsCtl.GetWheelControl(wheel), item);
                wheelsCtl.UpdateMiddleArrowImage(wheel == 1);
            }
        }

        //Fading the context animation resolution continue here******
        //Second update the context panel when the timer ticks
        void timer_Tick(object sender, EventArgs e)
        {
            // The context panel is refreshed only when the selection settled without an
            // interrupting arrow key (contextUpdatePending still true), or when the item is the first or last on
            // its wheel. At the ends, DisableTimer leaves contextUpdatePending and the timer alone, so an arrow
            // key there still updates the panel.
            if (contextUpdatePending || curIndex == 0 || curIndex == count - 1)
            {
                // The finally block stops the timer even when the refresh throws, so the tick does
                // not repeat.
                try
                {
                    updateContextInfo(chosenItem, false);
                    contextPanel.LayoutChanged(this.ActualWidth);
                }
                finally
                {
                    timer.Stop();
                }
                // An activation that arrived while the refresh was pending starts now.
                ActivateOpenProjectTimer();
            }
        }

        /// <summary>
        /// Starts the open delay only when an activation is waiting, which the busy indicator
        /// shows. Stopping and removing the handler before adding it again leaves one handler and a
        /// full 700 ms.
        /// </summary>
        private void ActivateOpenProjectTimer()
        {
            if (indicator.IsBusy)
            {
                openProjectTimer.Stop();
                openProjectTimer.Tick -= openProjectTimer_Tick;
                openProjectTimer.Interval = TimeSpan.FromMilliseconds(700);
                openProjectTimer.Tick += openProjectTimer_Tick;
                openProjectTimer.Start();
            }
        }

        /// <summary>
        /// When the search context has loaded, a held-back activation continues.
        /// </summary>
        void searchoptions_SearchContextLoaded(object sender, EventArgs e)
        {
            ActivateOpenProjectTimer();
        }

        /// <summary>
        /// Forwards the arrow buttons on the wheels to the state machine.
        /// </summary>
        void wheelsCtl_WheelItemArrowNext(object from, int wheel)
        {
            state.ArrowNextItem(wheel);
        }

        void wheelsCtl_WheelItemArrowPrev(object from, int wheel)
        {
            state.ArrowPrevItem(wheel);
        }

        /// <summary>
        /// Sets FontSize by reflection to 0.7 of the control's height; for example, a height of 20
        /// gives 14. Null controls and controls not yet measured are skipped.
        /// </summary>
        void SetFontSize(Control control)
        {
            if ((control == null) || (control.ActualHeight <= 0))
                return;
            System.Reflection.PropertyInfo propertyInfo;
            propertyInfo = control.GetType().GetProperty("FontSize", typeof(double));

            if (propertyInfo != null)
                propertyInfo.SetValue(control, 0.7 * control.ActualHeight, null);
        }
        #endregion
        #region read from config xml

        /// <summary>
        /// Sets flow direction before checking the list, so layout direction applies even when
        /// there are no categories. An empty list leaves cps null. Categories are sorted by
        /// ascending Weight, and OrderBy keeps file order for equal weights. The curtain is clipped
        /// to 331 by 43.
        /// </summary>
        void loader_loaded(object sender, IEnumerable<WheelCategory> _cps)
        {
            SetFlowDirection();
            if (_cps.Count() <= 0) return;
            cps = _cps.OrderBy(x => x.Weight);

            state.InitMenu(cps.ToArray());
            timer.Interval = TimeSpan.FromMilliseconds(650);
            timer.Tick += timer_Tick;
            dataloggingCurtain.Init(editor);
            RectangleGeometry copyRect = new RectangleGeometry();
            copyRect.Rect = new Rect(0, 0, 331, 43);
            dataloggingCurtain.Clip = copyRect;
        }

        /// <summary>
        /// Applies the text direction's flow to the root, both buttons and the wheels, so
        /// right-to-left languages mirror the layout.
        /// </summary>
        private void SetFlowDirection()
        {
            var flowDirection = TextDirection.GetFlowDirection();
            this.LayoutRoot.FlowDirection = flowDirection;
            viewbtn.FlowDirection = flowDirection;
            searchbtn.FlowDirection = flowDirection;
            wheelsCtl.Init(flowDirection);
        }

        #endregion

        #region Key Handlers
        /// <summary>
        /// Keys are ignored while busy, and a scroll viewer with a visible vertical scroll bar
        /// keeps them. Up and Down cancel a pending refresh and then move. Left and Right swap
        /// under right alignment, so the wheel moves in the pressed screen direction. Enter
        /// activates the current item, like the Open button.
        /// </summary>
        private void MainPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (indicator.IsBusy)
                return;

            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer != null)
            {
                if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    return;
            }

            if (state.mainState == LobbyStateMachine.MainState.State_Search)
                searchoptions.Focus();
            else
                wheelsCtl.Focus();

            if (e.Key == Key.Up)
            {
                DisableTimer(e);
                state.PrevItem();
            }
            if (e.Key == Key.Down)
            {
                DisableTimer(e);
                state.NextItem();
            }
            if (TextDirection.GetTextAlignment() == TextAlignment.Right)
            {
                if (e.Key == Key.Left)
                    state.NextWheel();
                if (e.Key == Key.Right)
                    state.PrevWheel();
            }
            else
            {
                if (e.Key == Key.Left)
                    state.PrevWheel();
                if (e.Key == Key.Right)
                    state.NextWheel();
            }
            if (e.Key == Key.Enter)
                state.UpdateWheelItemActivated(-1, null, -1);
        }

        /// <summary>
        /// In search mode this is delegated. In menu mode, Up away from the first item or Down away
        /// from the last cancels the pending refresh and hides the panel, since the key moves the
        /// selection again. Example: with curIndex 0, Up cancels nothing.
        /// </summary>
        private void DisableTimer(KeyEventArgs e)
        {
            if (state.mainState == LobbyStateMachine.MainState.State_Search)
            {
                searchoptions.DisableTimer(e);
            }
            else
            {
                if (((e.Key == Key.Up) && (curIndex != 0)) ||
                    ((e.Key == Key.Down) && (curIndex != count - 1)))
                {
                    contextUpdatePending = false;
                    timer.Stop();
                    contextPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        #endregion
        /// <summary>
        /// Stops the lobby video and switches to search mode.
        /// </summary>
        private void searchbtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            contextPanel.itemVideo.Stop();
            state.mainState = LobbyStateMachine.MainState.State_Search;
        }

        /// <summary>
        /// Stops the search video and switches back to the wheel menu.
        /// </summary>
        private void viewbtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            searchoptions.contextPanel.itemVideo.Stop();
            state.mainState = LobbyStateMachine.MainState.State_Menu;
        }

        /// <summary>
        /// The Open buttons in both panels act like Enter on the current item.
        /// </summary>
        private void open_Click(object sender, RoutedEventArgs e)
        {
            state.UpdateWheelItemActivated(-1, null, -1);
        }

        /// <summary>
        /// Switches to the hover image only from the normal image, so a selected button keeps its
        /// image. Name and tooltip take the localized Search text or the fallback.
        /// </summary>
        private void searchbtn_MouseEnter(object sender, MouseEventArgs e)
        {
            var uriSource = "images/search_normal.png";

            if (((BitmapImage)this.searchbtn.Source).UriSource.ToString() == uriSource)
                this.searchbtn.Source = this.searchMouseOver;

            var localizedValueForSearch = LocalizedContentProvider.GetLocalizedValue(searchContent);
            this.searchbtn.Name = string.IsNullOrEmpty(localizedValueForSearch) == true ? searchContent : localizedValueForSearch;
            this.searchbtn.Cursor = Cursors.Hand;
            this.searchTooltip.Content = this.searchbtn.Name;
        }

        /// <summary>
        /// Goes back to the normal image only from hover, so a button selected while hovered keeps
        /// its selected image.
        /// </summary>
        private void searchbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            var uriSource = "images/search_hOver.png";

            if (((BitmapImage)this.searchbtn.Source).UriSource.ToString() == uriSource)
                this.searchbtn.Source = this.searchMouseLeave;
        }

        /// <summary>
        /// Same as the Search hover handler, for the View button.
        /// </summary>
        private void viewbtn_MouseEnter(object sender, MouseEventArgs e)
        {
            var uriSource = "images/view_normal.png";

            if (((BitmapImage)this.viewbtn.Source).UriSource.ToString() == uriSource)
                this.viewbtn.Source = this.viewMouseOver;

            var localizedValueForView = LocalizedContentProvider.GetLocalizedValue(viewContent);
            this.viewbtn.Name = string.IsNullOrEmpty(localizedValueForView) == true ? viewContent : localizedValueForView;
            this.viewbtn.Cursor = Cursors.Hand;
            this.viewTooltip.Content = this.viewbtn.Name;
        }

        /// <summary>
        /// Same as the Search leave handler, for the View button.
        /// </summary>
        private void viewbtn_MouseLeave(object sender, MouseEventArgs e)
        {
            var uriSource = "images/view_hOver.png";

            if (((BitmapImage)this.viewbtn.Source).UriSource.ToString() == uriSource)
                this.viewbtn.Source = this.viewMouseLeave;
        }

        /// <summary>
        /// A caption paired with a checked flag.
        /// </summary>
        public class SearchOption
        {
            public string Caption { get; set; }
            public bool IsChecked { get; set; }

        }
    }
}
