/*
 * Shows a pannable, zoomable picture whose clickable regions come from a BlockElement tree, and
 * draws glow images over those regions either on hover or for a given playback time. Init turns
 * the blocks into a HighlightTree and then applies zoom and offset. Mouse events on the click
 * canvas hit-test that tree in image coordinates to pick the cursor, tooltip and hover glow, and
 * to raise itemClicked and imageMouseDown. HighlightItemFromTime gathers nodes whose time ranges
 * contain a time into the shared ancestor list and puts each node's own image on the canvas;
 * ClearValues takes those images off again. Handlers are attached on Loaded and detached on
 * Unloaded, and the arrow handlers pan the image in steps of 40 units.
 */
#pragma warning disable 1591

namespace Lego.Obladex.Prototypes.SL.DeepZoom {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using System.Windows.Shapes;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Diagnostics;
    
    public class ProgramControl : UserControl {
        
        internal UserControl programcontrol;
        
        internal Storyboard moveXAnim;
        
        internal DoubleAnimation moveX;
        
        internal Storyboard moveYAnim;
        
        internal DoubleAnimation moveY;
        
        internal Storyboard fadeinTop;
        
        internal Storyboard fadeOutTop;
        
        internal Storyboard fadeinBot;
        
        internal Storyboard fadeOutBot;
        
        internal Storyboard fadeinLeft;
        
        internal Storyboard fadeOutLeft;
        
        internal Storyboard fadeinRight;
        
        internal Storyboard fadeOutRight;
        
        internal ColumnDefinition leftColumn;
        
        internal ColumnDefinition programColumn;
        
        internal RowDefinition topRow;
        
        internal RowDefinition programRow;
        
        internal ScrollViewer programClipper;
        
        internal Canvas clickCanvas;
        
        internal Canvas programcanvas;
        
        internal Image highlighter;
        
        internal Image program;
        
        internal Rectangle tooltiprect;
        
        internal Silverlight.Controls.ToolTips.ToolTip tooltipControl;
        
        internal Image customCursor;
        
        internal TextBlock clickTextBlock;
        
        internal System.Windows.Controls.ToolTip clickBlockTooltip;
        
        internal Path topArrow;
        
        internal Path botArrow;
        
        internal Path rightArrow;
        
        internal Path leftArrow;
        
        /// <summary>
        /// Guards InitializeComponent so the markup is loaded and the named elements are looked up
        /// once per instance.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// Dependency property registered for <see cref="ProgramSource"/>.
        /// </summary>
        public static readonly DependencyProperty ProgramSourceProperty = DependencyProperty.Register("ProgramSource", typeof(ImageSource), typeof(ProgramControl), new PropertyMetadata(null));

        /// <summary>
        /// Loads the XAML and binds every named element to its field; each field stays null until
        /// this runs, which is why the constructor calls it before touching the image.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Lego.Obladex.Prototypes.SL.DeepZoom;component/ProgramControl.xaml", System.UriKind.Relative));
            this.programcontrol = ((System.Windows.Controls.UserControl)(this.FindName("programcontrol")));
            this.moveXAnim = ((System.Windows.Media.Animation.Storyboard)(this.FindName("moveXAnim")));
            this.moveX = ((System.Windows.Media.Animation.DoubleAnimation)(this.FindName("moveX")));
            this.moveYAnim = ((System.Windows.Media.Animation.Storyboard)(this.FindName("moveYAnim")));
            this.moveY = ((System.Windows.Media.Animation.DoubleAnimation)(this.FindName("moveY")));
            this.fadeinTop = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeinTop")));
            this.fadeOutTop = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeOutTop")));
            this.fadeinBot = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeinBot")));
            this.fadeOutBot = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeOutBot")));
            this.fadeinLeft = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeinLeft")));
            this.fadeOutLeft = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeOutLeft")));
            this.fadeinRight = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeinRight")));
            this.fadeOutRight = ((System.Windows.Media.Animation.Storyboard)(this.FindName("fadeOutRight")));
            this.leftColumn = ((System.Windows.Controls.ColumnDefinition)(this.FindName("leftColumn")));
            this.programColumn = ((System.Windows.Controls.ColumnDefinition)(this.FindName("programColumn")));
            this.topRow = ((System.Windows.Controls.RowDefinition)(this.FindName("topRow")));
            this.programRow = ((System.Windows.Controls.RowDefinition)(this.FindName("programRow")));
            this.programClipper = ((System.Windows.Controls.ScrollViewer)(this.FindName("programClipper")));
            this.clickCanvas = ((System.Windows.Controls.Canvas)(this.FindName("clickCanvas")));
            this.programcanvas = ((System.Windows.Controls.Canvas)(this.FindName("programcanvas")));
            this.highlighter = ((System.Windows.Controls.Image)(this.FindName("highlighter")));
            this.program = ((System.Windows.Controls.Image)(this.FindName("program")));
            this.tooltiprect = ((System.Windows.Shapes.Rectangle)(this.FindName("tooltiprect")));
            this.tooltipControl = ((Silverlight.Controls.ToolTips.ToolTip)(this.FindName("tooltipControl")));
            this.customCursor = ((System.Windows.Controls.Image)(this.FindName("customCursor")));
            this.clickTextBlock = ((System.Windows.Controls.TextBlock)(this.FindName("clickTextBlock")));
            this.clickBlockTooltip = ((System.Windows.Controls.ToolTip)(this.FindName("clickBlockTooltip")));
            this.topArrow = ((System.Windows.Shapes.Path)(this.FindName("topArrow")));
            this.botArrow = ((System.Windows.Shapes.Path)(this.FindName("botArrow")));
            this.rightArrow = ((System.Windows.Shapes.Path)(this.FindName("rightArrow")));
            this.leftArrow = ((System.Windows.Shapes.Path)(this.FindName("leftArrow")));
        }

        /// <summary>
        /// Allows retrieval or setting the <see 
        /// cref="ImageSource"/> of the program image.
        /// </summary>
        /// <value>
        /// Type: <see cref="ImageSource"/>.
        /// </value>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ProgramSource {
            // Reads and writes the image element's Source directly, so the value is null until
            // Init or a caller sets a source.
            get {
                return program.Source;
            }
            set {
                program.Source = value;
            }
        }
        /// <summary>
        /// Raised from program_ImageOpened after the arrows have been re-evaluated, with the image
        /// element as sender.
        /// </summary>
        public event EventHandler<RoutedEventArgs> imageLoaded;

        /// <summary>
        /// Arrow visibility needs the image's ActualWidth and ActualHeight, which are only
        /// meaningful once the image has opened.
        /// </summary>
        private void program_ImageOpened(object sender, RoutedEventArgs e) {
            UpdateArrowVisibility();
            if (imageLoaded != null) {
                imageLoaded(sender, e);
            }
        }
        /// <summary>
        /// Unscaled rendered size of the image; the zoom on the canvas transform is not included.
        /// </summary>
        public double ImgWidth {
            get {
                return program.ActualWidth;
            }
        }
        public double ImgHeight {
            get {
                return program.ActualHeight;
            }
        }
        /// <summary>
        /// Size of the click canvas, which UpdateArrowVisibility treats as the visible container.
        /// </summary>
        public double ContainerWidth {
            get {
                return clickCanvas.ActualWidth;
            }
        }
        public double ContainerHeight {
            get {
                return clickCanvas.ActualHeight;
            }
        }
        /// <summary>
        /// Shows an arrow on each side where the zoomed image extends past the container, using the
        /// image's Canvas.Left/Top scaled by zoomValue; it runs after load, layout, size changes,
        /// zoom, offset changes and pan animations.
        /// </summary>
        private void UpdateArrowVisibility() {
            // With no source there is nothing to scroll, so all four arrows are hidden and the
            // size checks are skipped.
            if (ProgramSource == null) {
                leftArrow.Visibility = Visibility.Collapsed;
                rightArrow.Visibility = Visibility.Collapsed;
                topArrow.Visibility = Visibility.Collapsed;
                botArrow.Visibility = Visibility.Collapsed;
                return;
            }

            double programzoomX = zoomValue;
            double programzoomY = zoomValue;
            double programx = (double)program.GetValue(Canvas.LeftProperty);
            double programy = (double)program.GetValue(Canvas.TopProperty);
            double imgWidth = program.ActualWidth;
            double imgHeight = program.ActualHeight;
            double containerWidth = clickCanvas.ActualWidth;
            double containerHeight = clickCanvas.ActualHeight;
            // The canvas transform scales the image's size by the zoom, so the extent is compared
            // in zoomed units.
            imgWidth *= programzoomX;
            imgHeight *= programzoomY;
            // A negative Left means part of the image lies left of the container's origin.
            if (programx < 0) {
                leftArrow.Visibility = Visibility.Visible;
            }
            else {
                leftArrow.Visibility = Visibility.Collapsed;
            }
            // Example: zoom 2, Left -10, width 300 gives -20 + 600 = 580, which exceeds a 500-wide
            // container, so the right arrow shows. The left arrow shows too, because Left is
            // negative.
            if ((programx * zoomValue) + imgWidth > containerWidth) {
                rightArrow.Visibility = Visibility.Visible;
            }
            else {
                rightArrow.Visibility = Visibility.Collapsed;
            }
            if (programy < 0) {
                topArrow.Visibility = Visibility.Visible;
            }
            else {
                topArrow.Visibility = Visibility.Collapsed;
            }
            if ((programy * zoomValue) + imgHeight > containerHeight) {
                botArrow.Visibility = Visibility.Visible;
            }
            else {
                botArrow.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaced by ChangeZoom with a new transform on the program canvas; the instance set on
        /// the image in the constructor keeps its default scale of 1.
        /// </summary>
        private ScaleTransform tutScale = new ScaleTransform();
        /// <summary>
        /// Relative centre used as the canvas RenderTransformOrigin.
        /// </summary>
        private System.Windows.Point tutOrigin = new System.Windows.Point(0.5, 0.5);
        /// <summary>
        /// Root of the hit-test tree. It has id 0, no hit areas and no times, and only its Children
        /// are ever searched.
        /// </summary>
        private HighlightTree highlights = new HighlightTree(0, 0, null, null, null, null, null, null, null);
        /// <summary>
        /// Current scale factor, read by UpdateArrowVisibility to convert offsets and sizes into
        /// zoomed units.
        /// </summary>
        private double zoomValue = 1;

        /// <summary>
        /// When true, hovering shows the shared highlighter image. When false, mouse moves redraw
        /// the time-based highlights instead.
        /// </summary>
        public bool doHighlighting = true;
        private string commonGlowImage;
        private PluginType PluginType;
        /// <summary>
        /// Last tooltip rectangle position; -1 means unset.
        /// </summary>
        private double tooltipLeft;
        private double tooltipTop;
        /// <summary>
        /// InitializeComponent must run first because the following lines use elements it looks up.
        /// </summary>
        public ProgramControl() {
            this.InitializeComponent();
            program.RenderTransform = tutScale;
            this.Loaded += new RoutedEventHandler(ProgramControl_Loaded);
            this.Unloaded += new RoutedEventHandler(ProgramControl_Unloaded);
		}

        /// <summary>
        /// Maps glow-image keys from HighlightTree.glowImage to loaded bitmaps; both SetHighlight
        /// and SetHighlightItem draw nothing while it is null.
        /// </summary>
        private Dictionary<string, BitmapImage> highlightImagesLookup;

        /// <summary>
        /// Order matters: the highlight image lookup and commonGlowImage must be set before
        /// CreateTreeStructure, because node creation reads commonGlowImage; each Init with a lookup
        /// sets it anew, so a later Init with several images drops the earlier shared key.
        /// </summary>
        public void Init(PluginType plugintype,Image mainImage, Collection<BlockElement> blocks, Dictionary<string, BitmapImage> highlightImages, double zoomValue, double posX, double posY, string clickText) {
            this.PluginType = plugintype;
            // A null dictionary keeps the previous lookup and shared key unchanged.
            if (highlightImages != null) {
                highlightImagesLookup = highlightImages;
                commonGlowImage = null;
                // With one image every highlighted node uses its key; with none or several, each
                // node uses its block's own HighlightImage key.
                if(highlightImages.Count==1){
                    commonGlowImage = highlightImages.Keys.ElementAt(0);
                }
            }
            clickTextBlock.Text = clickText;
            clickTextBlock.Cursor = Cursors.Hand;
            clickBlockTooltip.Content = clickText;
            // A null mainImage clears the source, which also collapses all arrows.
            if (mainImage != null) {
                ProgramSource = mainImage.Source;
            }
            else {
                ProgramSource = null;
            }
            // Rebuilds the tree from scratch so repeated Init calls do not merge regions from
            // earlier blocks.
            highlights.Children.Clear();
            CreateTreeStructure(blocks, highlights);
            // Zoom is applied before the offset, and both call UpdateArrowVisibility, so the
            // arrows reflect the final position.
            ChangeZoom(zoomValue);

            setOffsetXY(posX, posY);
        }

        /// <summary>
        /// Recursively mirrors the BlockElement hierarchy, adding a node for each block under the
        /// given parent, depth first.
        /// </summary>
        private void CreateTreeStructure(Collection<BlockElement> treeDataBlocks,HighlightTree highlightTree) {

            foreach (var block in treeDataBlocks) {
                var node = CreateHighlightTreeNode(block);
                highlightTree.AddChild(node);
                if (block.Children.Count > 0) {
                    CreateTreeStructure(block.Children, node);
                }
            }
        }
        /// <summary>
        /// Converts one block into a node: hit rectangles, parallel start/stop time lists, an
        /// optional glow image key and area, and a trimmed tooltip and id.
        /// </summary>
        private HighlightTree CreateHighlightTreeNode(BlockElement block) {
            

            bool highlight = block.IsHighlight;
            string imgsrc = null;
            Rect? rect_highlight;
            rect_highlight = new Rect?();
            var mousearealist = new List<System.Windows.Rect>();
            var startTime = new List<double>();
            var stopTime = new List<double>(); 
            int offset = block.Offset;
            
            // Each hit area becomes one rectangle in image coordinates; a block without hit areas
            // cannot be found by findItem.
            if (block.blockHitArea != null) {
                foreach (var hitArea in block.blockHitArea) {
                    mousearealist.Add(new Rect(
                        hitArea.blockX, hitArea.blockY,
                            hitArea.blockW, hitArea.blockH
                        ));
                }
            }

            // Either one start/stop pair per video position or the block's single pair, so both
            // lists always have equal length.
            if (block.videoPosition != null) {
                foreach (var videoPosition in block.videoPosition) {
                    startTime.Add(videoPosition.VideoStart);
                    stopTime.Add(videoPosition.VideoEnd);
                }
            } else {
                startTime.Add(block.StartVideoPos);
                stopTime.Add(block.EndVideoPos);
                
            }
            
            var childId = block.Id;
            var parentId = block.Parent_Id;

            if (highlight) {
                // A single shared glow image takes precedence over the block's own image key.
                if (commonGlowImage != null) {
                    imgsrc = commonGlowImage;
                } else {
                    imgsrc = block.HighlightImage;
                }

                // Example with offset 5 and first hit area at (100, 40, 30, 20): the glow goes at
                // (95, 35) with size 30 by 20.
                if (offset == 0) {
                    rect_highlight = new Rect(
                    block.Highlight_X, block.Highlight_Y,
                    block.Highlight_Width, block.Highlight_Height);
                } else {
                    // With a nonzero offset but no hit areas, rect_highlight stays an empty
                    // nullable and the block is drawn without a glow.
                    if (block.blockHitArea != null && block.blockHitArea.Count > 0) {
                        rect_highlight = new Rect(
                        (block.blockHitArea[0].blockX - offset), (block.blockHitArea[0].blockY - offset),
                        block.blockHitArea[0].blockW, block.blockHitArea[0].blockH);
                    }
                }
            } else {
                // Non-highlighted blocks get no glow image and a null area, so neither highlight
                // method draws them.
                imgsrc = null;
                rect_highlight = null;
            }
            
            // Null id and tooltip text become empty strings, so later code can use them without
            // null checks.
            string highlightID="";
            if(block.HighlightId!=null){
                highlightID = block.HighlightId.Trim();
            }
            string tooltipText = "";
            if(block.TooltipText!=null){
                tooltipText = block.TooltipText.Trim();
            }
            return new HighlightTree(childId, parentId,mousearealist,imgsrc,rect_highlight,startTime,stopTime,  tooltipText,highlightID);
        }

        /// <summary>
        /// Detaches every handler attached in ProgramControl_Loaded; removing a new delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        void ProgramControl_Unloaded(object sender, RoutedEventArgs e) {
            clickCanvas.MouseLeftButtonUp -= new MouseButtonEventHandler(Image_MouseLeftButtonUp);
            clickCanvas.MouseLeftButtonDown -= new MouseButtonEventHandler(Image_MouseLeftButtonDown);
            clickCanvas.MouseLeave -= new MouseEventHandler(Image_MouseLeave);
            clickCanvas.MouseMove -= new MouseEventHandler(Image_MouseMove);

            
            program.ImageOpened -= new EventHandler<RoutedEventArgs>(program_ImageOpened);
            this.LayoutUpdated -= new EventHandler(ProgramControl_LayoutUpdated);
            programClipper.SizeChanged -= new SizeChangedEventHandler(programClipper_SizeChanged);
            // Clearing the source and timed highlights means a later Loaded starts from an empty
            // picture until Init or ProgramSource sets one.
            ProgramSource = null;
            ClearValues();
        }
        void ProgramControl_LayoutUpdated(object sender, EventArgs e) {
            UpdateArrowVisibility();
		}
        /// <summary>
        /// Handlers are attached here rather than in the constructor so that Loaded/Unloaded cycles
        /// stay balanced.
        /// </summary>
        void ProgramControl_Loaded(object sender, RoutedEventArgs e) {
            
            programClipper.SizeChanged += new SizeChangedEventHandler(programClipper_SizeChanged);
            this.LayoutUpdated += new EventHandler(ProgramControl_LayoutUpdated);
            program.ImageOpened += new EventHandler<RoutedEventArgs>(program_ImageOpened);
            clickCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(Image_MouseLeftButtonUp);
            clickCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(Image_MouseLeftButtonDown);
            clickCanvas.MouseLeave += new MouseEventHandler(Image_MouseLeave);
            clickCanvas.MouseMove += new MouseEventHandler(Image_MouseMove);
            
            UpdateArrowVisibility();
        }

        void programClipper_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateArrowVisibility();
        }
        /// <summary>
        /// Shows the program canvas and image sizes, the canvas transform origin and, when present,
        /// its scale values and centre in a message box.
        /// </summary>
        void showState(string header) {
            string msg = header + Environment.NewLine;
            msg += "programCanvas.ActualWidth=" + programcanvas.ActualWidth + Environment.NewLine;
            msg += "programCanvas.ActualHeight=" + programcanvas.ActualHeight + Environment.NewLine;
            msg += "program.ActualWidth=" + program.ActualWidth + Environment.NewLine;
            msg += "program.ActualHeight=" + program.ActualHeight + Environment.NewLine;
            msg += "programcanvas offset x = " + programcanvas.RenderTransformOrigin.X+Environment.NewLine;
            msg += "programcanvas offset y = " + programcanvas.RenderTransformOrigin.Y + Environment.NewLine;
            if (programcanvas.RenderTransform is ScaleTransform) {
                msg += "programcanvas scale x = " + ((ScaleTransform)programcanvas.RenderTransform).ScaleX + Environment.NewLine;
                msg += "programcanvas scale y = " + ((ScaleTransform)programcanvas.RenderTransform).ScaleY + Environment.NewLine;
                msg += "programcanvas center x = " + ((ScaleTransform)programcanvas.RenderTransform).CenterX + Environment.NewLine;
                msg += "programcanvas center y = " + ((ScaleTransform)programcanvas.RenderTransform).CenterY + Environment.NewLine;
            }
            MessageBox.Show(msg);
        }
        /// <summary>
        /// Creates a new uniform ScaleTransform for the program canvas and stores the factor for
        /// arrow calculations.
        /// </summary>
        public void ChangeZoom(double val) {

            tutScale = new ScaleTransform();
            tutScale.ScaleX = val;
            tutScale.ScaleY = val;
            zoomValue = val;

            // With a zero-sized canvas, the relative origin (0.5, 0.5) falls on its top-left
            // corner, so offsets grow with the zoom; that is why arrow checks multiply Left and
            // Top by zoomValue.
            programcanvas.Width = 0;
            programcanvas.Height = 0;
            programcanvas.RenderTransformOrigin = tutOrigin;
            programcanvas.RenderTransform = tutScale;

            UpdateArrowVisibility();
        }


        /// <summary>
        /// Places the image in unscaled canvas units; the canvas transform then scales that
        /// position.
        /// </summary>
        public void setOffsetXY(double x, double y) {
            program.SetValue(Canvas.LeftProperty, x);
            program.SetValue(Canvas.TopProperty, y);

            UpdateArrowVisibility();

        }

        /// <summary>
        /// Removes the per-node glow images of the current ancestor list from the canvas and
        /// forgets both lists; the shared hover highlighter is not touched.
        /// </summary>
        public void ClearValues() {
            if (ancestor != null) {
                foreach (var item in ancestor) {
                    if (item != null) {
                        if (programcanvas.Children.Contains(item.highlightImage)) {
                            programcanvas.Children.Remove(item.highlightImage);
                        }
                    }
                }
            }
            ancestor = null;
            curTimeHighlight = null;
        }
        
        /// <summary>
        /// Nodes currently highlighted for a time, filled by HighlightItemFromTime and redrawn by
        /// UpdateHighlightImage.
        /// </summary>
        public List<HighlightTree> ancestor;
        /// <summary>
        /// Direct children of the root that are active at the last searched time; ClearValues
        /// resets it to null.
        /// </summary>
        private List<HighlightTree> curTimeHighlight;

        /// <summary>
        /// With curItem, highlights that node and its in-time descendants; without it, highlights
        /// each active top-level node and its in-time descendants. Earlier timed glows are removed
        /// first.
        /// </summary>
        public bool HighlightItemFromTime(TimeSpan time,HighlightTree curItem) {
            ClearValues();

            ancestor = new List<HighlightTree>();
            // The hover glow is hidden so only timed glows remain visible.
            highlighter.Visibility = Visibility.Collapsed;
            try {
                if (curItem != null) {
                    // A negative first start or stop time marks the item as untimed; nothing is
                    // drawn and the method returns true.
                    if (curItem.startTime.ElementAt(0) >= 0 && curItem.stopTime.ElementAt(0) >= 0) {
                       
                        // A lightweight copy carrying only the id, glow area and times, used
                        // solely for the duplicate check.
                        var root = new HighlightTree(curItem.childId,0,null, null, curItem.glowArea, curItem.startTime, curItem.stopTime, null, null);
                        
                        var check = CheckForExistingItem(root, time);
                        if (!check) {
                            ancestor.Add(curItem);
                        }
                        GetHighlightedChildren(curItem, time);
                        // Only the first interval's end decides whether the glows are drawn; past
                        // it, the list is built but nothing is added to the canvas.
                        var stoptime = TimeSpan.FromSeconds(curItem.stopTime.ElementAt(0));

                        if (time <= stoptime) {
                            foreach (var ancestorItem in ancestor) {
                                SetHighlightItem(ancestorItem);
                            }
                        }
                    } else {
                        return true;
                    }
                } else {
                    // Searches only the root's direct children; descendants are reached through
                    // GetHighlightedChildren.
                    curTimeHighlight = highlights.HighlightItemFromTime(time);
                    if (curTimeHighlight == null || curTimeHighlight.Count==0) {
                        return true;
                    } else {
                        foreach (var activeItem in curTimeHighlight) {

                            var root = new HighlightTree(activeItem.childId, 0, null, null, activeItem.glowArea, activeItem.startTime, activeItem.stopTime, null, null);

                            var check = CheckForExistingItem(root, time);
                            if (!check) {
                                ancestor.Add(activeItem);
                            }
                            GetHighlightedChildren(activeItem, time);

                            // Every accumulated entry is re-applied on each outer pass;
                            // SetHighlightItem skips images already on the canvas, so nothing is
                            // added twice.
                            foreach (var ancestorItem in ancestor) {
                                SetHighlightItem(ancestorItem);
                            }
                        }
                    }
                }
            } catch (Exception) {
            }
            // In the curItem path curTimeHighlight stays null after ClearValues, so a normal run
            // returns false there. In the search path it returns true.
            return curTimeHighlight != null;
        }

        /// <summary>
        /// Returns true when some ancestor entry has the same in-time state at curtime and an equal
        /// glow area, so different nodes sharing one glow region are drawn once.
        /// </summary>
        private bool CheckForExistingItem(HighlightTree curitem, TimeSpan curtime) {
            foreach (var item in ancestor) {
                var curitemInTime = GetHighlightItemsInTime(curitem, curtime);
                var itemInTime = GetHighlightItemsInTime(item, curtime);
                if (curitemInTime==itemInTime) {
                    // A nullable Rect with no value equals only another empty one, so two nodes
                    // without glow areas count as duplicates.
                    if (curitem.glowArea.Equals(item.glowArea)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Walks all descendants and adds those active at the time that are not duplicates.
        /// </summary>
        private void GetHighlightedChildren(HighlightTree highlightItem, TimeSpan time) {
            foreach (var child in highlightItem.Children) {
                bool inTime = GetHighlightItemsInTime(child, time);
                    if (inTime) {
                        
                        var curitem = new HighlightTree(child.childId, 0, null, null, child.glowArea, child.startTime, child.stopTime, null, null);
                        
                        var check = CheckForExistingItem(curitem, time);
                        
                        if (!check) {
                            ancestor.Add(child);
                        }
                    }
                // Recursion continues below an inactive child, so an active grandchild is still
                // found.
                if (child.Children.Count > 0) {
                    GetHighlightedChildren(child, time);
                }
            }
        }

        /// <summary>
        /// Treats the parallel lists as closed intervals in seconds; for example, start 2 and stop
        /// 5 match at 2 s and at 5 s but not at 5.1 s.
        /// </summary>
        private bool GetHighlightItemsInTime(HighlightTree item, TimeSpan time) {
            for (var i = 0; i < item.startTime.Count; i++) {
                var start = TimeSpan.FromSeconds(item.startTime.ElementAt(i));
                var stop = TimeSpan.FromSeconds(item.stopTime.ElementAt(i));
                if (start <= time && time <= stop){
                     return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hit-tests in image coordinates, below any zoom and offset applied to the image.
        /// </summary>
        private HighlightTree findItem(Point p) {
            return highlights.findItem(p);
        }
        
        /// <summary>
        /// Chooses the cursor from the mouse state and the region under the pointer, then updates
        /// either the hover glow or the timed glows.
        /// </summary>
        public void updateHighlightAndCursor(MouseEventArgs e, bool mouseDown) {
            var imagePoint = e.GetPosition(program);
            var canvasPoint = e.GetPosition(clickCanvas);
            // A pointer left of or above the click canvas gets the normal arrow, and highlighting
            // is skipped.
            if (canvasPoint.X < 0 || canvasPoint.Y < 0) {
                setCursor(CursorType.Cursor_Normal, canvasPoint);
                return;
            }

            HighlightTree curItem = findItem(imagePoint);
            
            // Pressed shows the fist. Over a region in animation mode, the finger shows if the
            // region has a glow and the hand if not; in guide mode the finger shows. Elsewhere the
            // hand shows. Other plugin types over a region leave the cursor unchanged.
            if (mouseDown) {
                setCursor(CursorType.Cursor_Fist, canvasPoint);
            } else if (curItem != null) {
                if (PluginType == PluginType.ProgramAnimation) {
                    if (curItem.glowImage != null) {
                        setCursor(CursorType.Cursor_Finger, canvasPoint);
                    } else {
                        setCursor(CursorType.Cursor_Hand, canvasPoint);
                    }
                } else if (PluginType == PluginType.ProgramGuide) {
                    setCursor(CursorType.Cursor_Finger, canvasPoint);
                }
            } else {
                setCursor(CursorType.Cursor_Hand, canvasPoint);
            }
           
            // With hover highlighting off, the timed glows are redrawn so they follow the image's
            // current offset.
            if (doHighlighting) {
                if (curItem != null) {
                    SetHighlight(curItem);
                } else {
                    highlighter.Visibility = Visibility.Collapsed;
                }
            } else {
                UpdateHighlightImage();
            }
        }

        /// <summary>
        /// Removes and re-adds the timed glow images so SetHighlightItem places them against the
        /// current Canvas.Left/Top.
        /// </summary>
        private void UpdateHighlightImage(){
            if (ancestor != null && ancestor.Count > 0) {
                // The list reference is kept because ClearValues nulls the field; the field is
                // restored afterwards, while curTimeHighlight stays null.
                var tempAncestor = ancestor;
                ClearValues();
                foreach (var item in tempAncestor) {
                    SetHighlightItem(item);
                }
                ancestor = tempAncestor;
            }
        }

        /// <summary>
        /// Signature for itemClicked, which receives the node found under the released button.
        /// </summary>
        public delegate void ItemClicked(object sender, HighlightTree item);
        public event ItemClicked itemClicked;

        /// <summary>
        /// Fires only when the release point lies inside some region; findItem decides which node
        /// is reported.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Point imagePoint = e.GetPosition(program);
            HighlightTree curItem = findItem(imagePoint);
            if(curItem!=null){
                if (itemClicked != null)
                {
                    itemClicked(this, curItem);
                }
            }
        }

        /// <summary>
        /// Image offset in unscaled canvas units, as set by setOffsetXY or the pan animations.
        /// </summary>
        public double getImageOffsetX() {
            return (double)program.GetValue(Canvas.LeftProperty);
        }

        /// <summary>
        /// Pointer position relative to the image's parent, which must be a Canvas or the cast
        /// throws.
        /// </summary>
        public double getOffsetX(MouseEventArgs e) {
            Canvas pCanvas = (Canvas)program.Parent;
            return e.GetPosition(pCanvas).X;
        }

        public double getImageOffsetY() {
            return (double)program.GetValue(Canvas.TopProperty);
        }

        public double getOffsetY(MouseEventArgs e) {
            Canvas pCanvas = (Canvas)program.Parent;
            return e.GetPosition(pCanvas).Y;
        }

        /// <summary>
        /// Forwards left-button presses on the click canvas with this control as sender.
        /// </summary>
        public event MouseButtonEventHandler imageMouseDown;
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (imageMouseDown != null)
            {
                imageMouseDown(this, e);
            }
        }
       
        private void Image_MouseLeave(object sender, MouseEventArgs e) {
        }

        /// <summary>
        /// Moves the single shared highlighter onto the node's glow area; a key missing from the
        /// lookup leaves the highlighter as it was.
        /// </summary>
        public void SetHighlight(HighlightTree item) {
            if (item != null) {
                if (item.glowImage != null && item.glowArea.HasValue) {
                    if (highlightImagesLookup != null) {
                        BitmapImage resHighlightImage;
                        bool found = highlightImagesLookup.TryGetValue(item.glowImage, out resHighlightImage);
                        if (found) {
                            highlighter.Source = resHighlightImage;
                            // Example: image at Left -40, Top 10 and glow area at (100, 50) put
                            // the highlighter at Left 60, Top 60.
                            highlighter.SetValue(Canvas.TopProperty, (double)program.GetValue(Canvas.TopProperty) + item.glowArea.Value.Top);
                            highlighter.SetValue(Canvas.LeftProperty, (double)program.GetValue(Canvas.LeftProperty) + item.glowArea.Value.Left);
                            highlighter.Visibility = Visibility.Visible;
                        }
                    }
                } else {
                    highlighter.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Puts the node's own image on the program canvas; several nodes can glow at once, unlike
        /// SetHighlight. A node without a glow only hides the shared highlighter.
        /// </summary>
        public void SetHighlightItem(HighlightTree item) {

            if (item.glowImage != null && item.glowArea.HasValue) {
                if (highlightImagesLookup != null) {
                    BitmapImage resHighlightImage;
                    // A missing key leaves the out value null, so the node's image is added
                    // without content.
                    highlightImagesLookup.TryGetValue(item.glowImage, out resHighlightImage);

                    item.highlightImage.Source = resHighlightImage;
                    // Position is set only when the image is first added, so an image already on
                    // the canvas keeps its old place until ClearValues removes it.
                    if (!programcanvas.Children.Contains(item.highlightImage)) {
                        programcanvas.Children.Add(item.highlightImage);
                        item.highlightImage.SetValue(Canvas.TopProperty, (double)program.GetValue(Canvas.TopProperty) + item.glowArea.Value.Top);
                        item.highlightImage.SetValue(Canvas.LeftProperty, (double)program.GetValue(Canvas.LeftProperty) + item.glowArea.Value.Left);
                        item.highlightImage.Visibility = Visibility.Visible;
                    }
                }
            } else {
                highlighter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Cursor styles used by setCursor: the open hand and fist are drawn as an image, while
        /// finger and normal use system cursors.
        /// </summary>
        public enum CursorType { Cursor_Hand, Cursor_Fist, Cursor_Finger, Cursor_Normal };
        
        /// <summary>
        /// Moves the custom cursor image to the pointer first, then either shows it with the system
        /// cursor hidden or hides it for system cursors.
        /// </summary>
        public void setCursor(CursorType cursor, System.Windows.Point coords) {
            customCursor.SetValue(Canvas.LeftProperty, coords.X);
            customCursor.SetValue(Canvas.TopProperty, coords.Y);

            switch (cursor) {
                case CursorType.Cursor_Fist:
                    // The image is loaded from a relative path on each call.
                    customCursor.Source = new ImageSourceConverter().ConvertFromString("closehand.png") as ImageSource;
                    clickCanvas.Cursor = Cursors.None;
                    customCursor.Visibility = Visibility.Visible;
                    // Dragging hides the tooltip control.
                    tooltipControl.Visibility = Visibility.Collapsed;
                    break;
                case CursorType.Cursor_Hand:
                    customCursor.Source = new ImageSourceConverter().ConvertFromString("openhand.png") as ImageSource;
                    clickCanvas.Cursor = Cursors.None;
                    customCursor.Visibility = Visibility.Visible;
                    break;
                // Finger uses the system hand cursor, so the custom image is hidden.
                case CursorType.Cursor_Finger:
                    clickCanvas.Cursor = Cursors.Hand;
                    customCursor.Visibility = Visibility.Collapsed;
                    break;

                case CursorType.Cursor_Normal:
                    clickCanvas.Cursor = Cursors.Arrow;
                    customCursor.Visibility = Visibility.Collapsed;
                    break;

                // Values outside the enum leave cursor and visibility as they were, apart from the
                // position already set.
                default:
                    return;
            }
        }
        /// <summary>
        /// Node of the hit-test tree: hit rectangles, glow key and area, parallel time lists,
        /// tooltip text and a private Image used for timed glows.
        /// </summary>
        public class HighlightTree {

            public List<HighlightTree> Children { get; set; }

            /// <summary>
            /// Start and stop seconds at matching indexes form one interval; a negative value marks
            /// an untimed entry for the root search and HighlightItemFromTime's curItem path.
            /// </summary>
            public List<double> startTime; 
            public List<double> stopTime;
            public int childId;
            public int parentId;
            public Rect? mouseArea;
            public string glowImage;
            public Rect? glowArea;
            public string tooltipText;
            public string highlightID;

            public void AddChild(HighlightTree child) {
                Children.Add(child);
            }
            /// <summary>
            /// Created once per node, so the same element is added to and removed from the canvas
            /// across timed highlights.
            /// </summary>
            public Image highlightImage {
                get;
                set;
            }
            /// <summary>
            /// Rectangles in image coordinates. It is null for the root and for the temporary
            /// copies, which are never hit-tested.
            /// </summary>
            public List<System.Windows.Rect> mousearea = new List<System.Windows.Rect>();
            public HighlightTree(int _childId, int _parentId, List<System.Windows.Rect> _mouseArea, string _glowImage, Rect? _glowArea,
                        List<double> _startTime,List<double> _stopTime, string _tooltipText, string _highlightID) {
                childId = (_childId);
                parentId = (_parentId);
                mousearea = (_mouseArea);
                glowImage = _glowImage;
                glowArea = _glowArea;
                startTime = _startTime;
                stopTime = _stopTime;
                tooltipText = (_tooltipText);
                highlightID = _highlightID;
                highlightImage = new Image();
                Children = new List<HighlightTree>();
            }

            /// <summary>
            /// Returns direct children with at least one non-negative interval containing time;
            /// each child is added once, at its first match.
            /// </summary>
            public List<HighlightTree> HighlightItemFromTime(TimeSpan time) {
                var searchlist = new List<HighlightTree>();
                foreach (var child in this.Children) {
                    var cStartTime = child.startTime.Count;
                    for (var i = 0; i < cStartTime; i++)
                    {
                        if (child.startTime.ElementAt(i) >= 0 && child.stopTime.ElementAt(i) >= 0)
                        {
                            TimeSpan start = TimeSpan.FromSeconds(child.startTime.ElementAt(i));
                            TimeSpan stop = TimeSpan.FromSeconds(child.stopTime.ElementAt(i));
                            if (start <= time && time <= stop)
                            {
                                searchlist.Add(child);
                                break;
                            }
                        }
                    }
                }
                return searchlist;
            }
            /// <summary>
            /// Strict comparisons exclude edges: for a rectangle from (10, 10) to (30, 30), the
            /// point (10, 15) misses and (11, 15) hits.
            /// </summary>
            public bool within(Point p) {
                foreach (var m in mousearea) {
                    if (p.X > m.Left && p.X < m.Right && p.Y > m.Top && p.Y < m.Bottom) {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Depth-first search that returns the last match in traversal order; a matching
            /// descendant replaces its parent, and a later sibling replaces an earlier one.
            /// </summary>
            public HighlightTree findItem(Point p) {
                HighlightTree item = null;
                foreach (var child in this.Children) {
                    if (child.within(p)) {
                        item = child;
                    }
                    var item2 = child.findItem(p);
                    if (item2 != null) {
                        item = item2;
                    }
                }
                return item;
            }
        }

        /// <summary>
        /// Places the tooltip rectangle over the hit rectangle under the pointer and shows the
        /// node's tooltip text, or hides both when no region is hit.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e) {
            Point imagePoint = e.GetPosition(program);


            HighlightTree item = findItem(imagePoint);

            int selectedRect = -1;
            int index = 0;

            // tooltipLeft and tooltipTop are reset on every move, so the guard below always passes
            // except when the new position equals -1.
            tooltipLeft = -1;
            tooltipTop = -1;
            tooltipControl.InitialDelay = TimeSpan.FromSeconds(.5);
            tooltipControl.DisplayTime = TimeSpan.FromSeconds(5);
            if (item != null) {
                // findItem only returns a node whose rectangle passed the same strict test, so a
                // non-null item normally yields an index.
                foreach (var m in item.mousearea) {
                    if (imagePoint.X > m.Left && imagePoint.X < m.Right && imagePoint.Y > m.Top && imagePoint.Y < m.Bottom) {
                        selectedRect = index;
                        break;
                    }
                    index++;
                }

                double left = (double)program.GetValue(Canvas.LeftProperty);
                double top = (double)program.GetValue(Canvas.TopProperty);
                
                double tmpx, tmpy;
                // The rectangle is placed in canvas units as image offset plus the hit rectangle's
                // corner, matching the highlight placement.
                if (selectedRect >= 0) {
                    tmpy = top + item.mousearea[selectedRect].Top;
                    tmpx = left + item.mousearea[selectedRect].Left;
                    if (tmpy != tooltipTop && tmpx != tooltipLeft) {
                        tooltiprect.Width = item.mousearea[selectedRect].Width;
                        tooltiprect.Height = item.mousearea[selectedRect].Height;

                        tooltiprect.SetValue(Canvas.TopProperty, tmpy);
                        tooltiprect.SetValue(Canvas.LeftProperty, tmpx);
                        tooltipTop = tmpy;
                        tooltipLeft = tmpx;
                    }
                }
                // The tooltip is shown even if no rectangle index was found, keeping the previous
                // rectangle's placement.
                tooltiprect.Visibility = Visibility.Visible;
                tooltipControl.Content = item.tooltipText;
                tooltipControl.Visibility = Visibility.Visible;
               
            } else {
                // Zero display time and empty content stop a pending tooltip from appearing after
                // the pointer leaves a region.
                tooltipControl.DisplayTime = TimeSpan.FromSeconds(0);
                
                tooltipControl.Content = "";
                tooltipControl.Visibility = Visibility.Collapsed;
                tooltiprect.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Animates Top from its current value 40 units down, bringing more of the image's top into
        /// view; the hover glow is hidden because it would not follow the move.
        /// </summary>
        private void topArrow_MouseClick(object sender, MouseEventArgs e) {
            UpdateArrowVisibility();
            highlighter.Visibility = Visibility.Collapsed;
            moveY.From = (double)program.GetValue(Canvas.TopProperty);
            // From is read on each click, so repeated clicks add up; for example, Top -100
            // animates to -60.
            moveY.To = moveY.From + 40;
            moveYAnim.Begin();
        }

        private void botArrow_MouseClick(object sender, MouseEventArgs e) {
            UpdateArrowVisibility();
            highlighter.Visibility = Visibility.Collapsed;
            moveY.From = (double)program.GetValue(Canvas.TopProperty);
            moveY.To = moveY.From - 40;
            moveYAnim.Begin();
        }

        /// <summary>
        /// Moves the image 40 units right to reveal its left side; the right arrow does the
        /// opposite.
        /// </summary>
        private void leftArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            UpdateArrowVisibility();
            highlighter.Visibility = Visibility.Collapsed;
            moveX.From = (double)program.GetValue(Canvas.LeftProperty);
            moveX.To = moveX.From + 40;
            moveXAnim.Begin();
        }

        private void rightArrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            UpdateArrowVisibility();
            highlighter.Visibility = Visibility.Collapsed;
            moveX.From = (double)program.GetValue(Canvas.LeftProperty);
            moveX.To = moveX.From - 40;
            moveXAnim.Begin();
        }

        private void topArrow_MouseEnter(object sender, MouseEventArgs e) {
            fadeinTop.Begin();
        }

        private void topArrow_MouseLeave(object sender, MouseEventArgs e) {
            fadeOutTop.Begin();
        }

        private void botArrow_MouseEnter(object sender, MouseEventArgs e) {
            fadeinBot.Begin();
        }

        private void botArrow_MouseLeave(object sender, MouseEventArgs e) {
            fadeOutBot.Begin();
        }

        private void leftArrow_MouseEnter(object sender, MouseEventArgs e) {
            fadeinLeft.Begin();
        }

        private void leftArrow_MouseLeave(object sender, MouseEventArgs e) {
            fadeOutLeft.Begin();
        }

        private void rightArrow_MouseEnter(object sender, MouseEventArgs e) {
            fadeinRight.Begin();
        }

        private void rightArrow_MouseLeave(object sender, MouseEventArgs e) {
            fadeOutRight.Begin();
        }

        /// <summary>
        /// Arrows are re-evaluated once the pan animation has finished, because the checks before
        /// Begin still see the old offset.
        /// </summary>
        private void moveX_Completed(object sender, EventArgs e) {
            UpdateArrowVisibility();
        }

        private void moveY_Completed(object sender, EventArgs e) {
            UpdateArrowVisibility();
        }
    }
}

#pragma warning restore 1591
