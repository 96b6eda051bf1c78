/*
 * Hosts the program control and lets the user drag its image with the mouse. Load attaches the
 * image, click, mouse and resize handlers, and Unload detaches the same set, so repeated loads do
 * not stack duplicate subscriptions. Image load, layout updates and host resizes all recenter the
 * program through the centerer, using the stored slide type and the zoom control. Init forwards
 * data to the program and then the zoom. Clicked items are re-raised as highlightBlock with their
 * highlight id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;


namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    public partial class Page2 : UserControl
    {
        public delegate void HighlightBlockEvent(string block);

        /// <summary>
        /// LayoutUpdated is attached here rather than on Loaded, so centering also runs on layout
        /// passes before load and after unload.
        /// </summary>
        public Page2()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Page2_Loaded);
            this.Unloaded += new RoutedEventHandler(Page2_Unloaded);
            this.LayoutUpdated += new EventHandler(Page2_LayoutUpdated);
            program.program.Visibility = Visibility.Collapsed;
        }

        // remove the event handlers
        private void Page2_Unloaded(object sender, RoutedEventArgs e)
        {
            program.imageLoaded -= new EventHandler<RoutedEventArgs>(program_imageLoaded);
            program.imageMouseDown -= new MouseButtonEventHandler(program_imageMouseDown);
            program.itemClicked -= new ProgramControl.ItemClicked(program_itemClicked);
            this.MouseMove -= new MouseEventHandler(Page2_MouseMove);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(Page2_MouseLeftButtonUp);
            this.MouseLeave -= new MouseEventHandler(Page2_MouseLeave);
            Application.Current.Host.Content.Resized -= new EventHandler(Content_Resized);
        }

        /// <summary>
        /// This field is replaced on load and on every resize, so each recentering after those
        /// events starts with a fresh centerer.
        /// </summary>
        private ProgramControlCenterer centerer = new ProgramControlCenterer();

        // add the required event handlers
        private void Page2_Loaded(object sender, RoutedEventArgs e)
        {
            centerer = new ProgramControlCenterer();
            program.imageLoaded += new EventHandler<RoutedEventArgs>(program_imageLoaded);
            program.imageMouseDown += new MouseButtonEventHandler(program_imageMouseDown);
            program.itemClicked += new ProgramControl.ItemClicked(program_itemClicked);
            this.MouseMove += new MouseEventHandler(Page2_MouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(Page2_MouseLeftButtonUp);
            this.MouseLeave += new MouseEventHandler(Page2_MouseLeave);
            Application.Current.Host.Content.Resized += new EventHandler(Content_Resized);

        }

        /// <summary>
        /// Recenters using the stored slide type, which is null until Init has run.
        /// </summary>
        private void Content_Resized(object sender, EventArgs e)
        {
            centerer = new ProgramControlCenterer();
           centerer.center(program, _slideType, zoom);
        }
        
        void program_imageLoaded(object sender, RoutedEventArgs e)
        {
            centerer.center(program, _slideType, zoom);
        }

        void Page2_LayoutUpdated(object sender, EventArgs e)
        {
           centerer.center(program, _slideType, zoom);
        }

        double _zoomValue;
        string _slideType;
       
        // forward the initialisation to the program control
        public void Init(PluginType plugintype, Image mainImage, Collection<BlockElement> blocks, 
            Dictionary<string, BitmapImage> highlightImagesLookup, double zoomValue, 
            double positionX, double positionY, string slideType, string clickTextBlock)
        {
            _zoomValue = zoomValue;
            _slideType = slideType;
            // The font family is set only when the static editor has been assigned; otherwise the
            // controls keep their default fonts.
            if (Page2.editor != null)
            {
                program.clickTextBlock.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                program.tooltipControl.FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
            }
            // The program receives the blocks and images first, then the zoom control is
            // initialised with that same program and the zoom value.
            program.Init(plugintype, mainImage, blocks, highlightImagesLookup, zoomValue, positionX, positionY, clickTextBlock);
            zoom.Init(program, zoomValue);
        }

        public ColumnDefinition ProgramColumn()
        {
            return this.programColumn;
        }

        public RowDefinition ProgramRow()
        {
            return this.programRow;
        }

        public event Page2.HighlightBlockEvent highlightBlock;

        // report the highlight id of a clicked block
        private void program_itemClicked(object sender, ProgramControl.HighlightTree item)
        {
            // Only the highlight id of the clicked item is passed on. With no subscribers the
            // click is dropped.
            string id = item.highlightID;
            if (this.highlightBlock != null)
                this.highlightBlock(id);
        }

        /// <summary>
        /// Leaving the page ends any drag, so a button released outside it cannot leave dragging
        /// switched on.
        /// </summary>
        private void Page2_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseDown = false;
        }

        private void Page2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mouseDown = false;
            program.updateHighlightAndCursor(e, mouseDown);

        }

        private void Page2_MouseMove(object sender, MouseEventArgs e)
        {
            double x = program.getOffsetX(e);
            double y = program.getOffsetY(e);
            if(mouseDown)
            {
                // The image follows the pointer while keeping the grab distance captured on mouse
                // down. For example, with the pointer at 100 and the image at 40 when pressed, a
                // move to 130 gives 130 - (100 - 40) = 70, shifting the image by 30.
                startPosX = x - (programOffsetX - imageOffsetX);
                startPosY = y - (programOffsetY - imageOffsetY);
                program.setOffsetXY(x - (programOffsetX - imageOffsetX), y - (programOffsetY - imageOffsetY));
            }
            // The highlight and cursor update on every move, whether or not a drag is in progress.
            program.updateHighlightAndCursor(e, mouseDown);

        }
        double startPosX;
        double startPosY;
        bool mouseDown = false;
        double programOffsetX;
        double programOffsetY;
        double imageOffsetX;
        double imageOffsetY;

        /// <summary>
        /// Returns the program's current image offset rather than a stored start value.
        /// </summary>
        public void getStartPosition(out double x, out double y)
        {
    
            x = program.getImageOffsetX();
            y = program.getImageOffsetY(); 
        }

        /// <summary>
        /// Only a press on the image starts a drag. The pointer and image offsets are recorded
        /// together here so that MouseMove can keep their difference fixed.
        /// </summary>
        void program_imageMouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
            
              programOffsetX = program.getOffsetX(e);
                programOffsetY = program.getOffsetY(e);
                imageOffsetX = program.getImageOffsetX();
                imageOffsetY = program.getImageOffsetY();

              program.updateHighlightAndCursor(e, mouseDown);

            
        }
        /// <summary>
        /// A static field shared by every Page2 instance, read only in Init for font lookup.
        /// </summary>
        public static NationalInstruments.X3.PluginInterfaces.IX3Editor editor;
    }
}
