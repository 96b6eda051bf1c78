#region Using Directives

using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.GuidedHelpFramework.Interfaces;
using NationalInstruments.X3.PluginInterfaces;
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using Lego.Obladex.Prototypes.SL.DeepZoom;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Globalization;

#endregion

namespace Lego.Obladex.Prototypes.SL.ProgramAnimation
{
    public partial class ProgramAnimationControl: UserControl, ISimpleControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A reference to the guided help performance API provided by the NI Guided Help Framework 
        /// that allows a control or dialog to respond to interactions with the guided help.
        /// </summary>
        [Import] //IMPORT GUIDED HELP FRAMEWORK INTERFACES
        public IGuidedHelpAPI ActivityAPI { get; set; }

        /// <summary>
        /// Provides editor services and a container for applications and controls that have an editor view. 
        /// Editor views offer different features that help you build and author content, such 
        /// as undo/redo and cut/copy/paste for objects, selection capabilities, play modes for 
        /// simulations of user interfaces, and edit time data binding.
        /// </summary>
        [Import] //IMPORT X3 EDITOR LAYER
        public IX3Editor X3Editor { get; set; }

        /// <summary>
        /// Only a change trigger, and its value is never read. Each new value runs InitControl, so
        /// the data object writes the current time in ticks into it after loading a lesson and
        /// after a successful save.
        /// </summary>
        public static readonly DependencyProperty ControlLoadedProperty = DependencyProperty.Register(
            "ControlLoaded",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(ControlLoaded)));

        /// <summary>
        /// All settings are kept as strings on the data object. The change callbacks below turn
        /// them into typed fields and fall back to the fields' starting values when the string is
        /// empty.
        /// </summary>
        public static readonly DependencyProperty MainImageFileNameProperty = DependencyProperty.Register(
            "MainImageFileName",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(MainImageFileNameChanged)));

        public static readonly DependencyProperty VideoFileNameProperty = DependencyProperty.Register(
            "VideoFileName",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(VideoFileNameChanged)));

        public static readonly DependencyProperty BlocksProperty = DependencyProperty.Register(
            "Blocks",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(BlocksChanged)));

        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            "ZoomLevel",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(ZoomLevelChanged)));

        public static readonly DependencyProperty SlideNoProperty = DependencyProperty.Register(
            "SlideNo",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(SlideNoChanged)));

        public static readonly DependencyProperty SlideTypeProperty = DependencyProperty.Register(
            "SlideType",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(SlideTypeChanged)));

        public static readonly DependencyProperty PositionXProperty = DependencyProperty.Register(
            "PositionX",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(PositionXChanged)));

        public static readonly DependencyProperty PositionYProperty = DependencyProperty.Register(
            "PositionY",
            typeof(string), typeof(ProgramAnimationControl),
            new PropertyMetadata(new PropertyChangedCallback(PositionYChanged)));

        /// <summary>
        /// Typed copies of the bound strings. The starting values here are the ones the change
        /// callbacks restore for an empty string, e.g. zoom 1, slide 1, "Large", position 1 and 1.
        /// </summary>
        private string mainImageFileName;
        private string videoFileName;
        private double zoomLevelValue = 1;
        private int slideNo = 1;
        private string slideType = "Large";
        private double positionX = 1;
        private double positionY = 1;
        private string clickTextBlock = "";
        private ObservableCollection<BlockElement> blocks;
        /// <summary>
        /// Highlight bitmaps keyed by media file name, so blocks that share a highlight image share
        /// one entry.
        /// </summary>
        private Dictionary<string, BitmapImage> highlightImagesLookup;

        public ProgramAnimationControl()
        {
            // InitializeComponent must run first, because it assigns the Page1 and DataReader
            // fields named in the XAML.
            InitializeComponent();
            DataReader.Init(PluginType.ProgramAnimation);
            
            // Created once. BlocksChanged clears and refills this instance rather than replacing
            // it.
            blocks = new ObservableCollection<BlockElement>( );
            highlightImagesLookup = new Dictionary<string, BitmapImage>( );
            
            //Crate Binding for Main Image and Video to save images
            SetBinding(MainImageFileNameProperty, new System.Windows.Data.Binding("MainImageFileName"));
            // Each binding path must match a property name on ProgramAnimationControlSimpleData.
            // These bindings use the default one-way mode, so edits never flow back through them.
            // The handlers below write to the data object directly, and the change returns here
            // through these bindings.
            SetBinding(ZoomLevelProperty, new System.Windows.Data.Binding("ZoomLevel"));
            SetBinding(SlideNoProperty, new System.Windows.Data.Binding("SlideNo"));
            SetBinding(SlideTypeProperty, new System.Windows.Data.Binding("SlideType"));
            SetBinding(PositionXProperty, new System.Windows.Data.Binding("PositionX"));
            SetBinding(PositionYProperty, new System.Windows.Data.Binding("PositionY"));
            SetBinding(VideoFileNameProperty, new System.Windows.Data.Binding("VideoFileName"));
            SetBinding(BlocksProperty, new System.Windows.Data.Binding("Blocks"));
            // Writing ControlLoaded on the data object reaches ControlLoaded here, which calls
            // InitControl.
            SetBinding(ControlLoadedProperty, new System.Windows.Data.Binding("ControlLoaded"));
            
            Loaded += ProgramAnimationControl_Loaded; //Occurs when the control is loaded
            Unloaded += ProgramAnimationControl_Unloaded; //Occurs when the control is destryed
        }


        /// <summary>
        /// When the control is loaded that the x3 Editor interface get setup and the data is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgramAnimationControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached here and detached in Unloaded. Every handler added here needs its matching
            // removal there, or a control that is loaded again would run it more than once.
            DataReader.MainImageUpdated += MainImage_Update;  // Event Handler - Main Image to change
            DataReader.VideoUpdated += Video_Update; // Event Handler - Video to change
            DataReader.SaveData += Data_Save; // Event Handler - Save data
            DataReader.BlocksUpdated += UpdateBlockElements; //Event update blocks
            DataReader.ZoomUpdated += Zoom_Update; //Event Handler - Zoom value to change
            DataReader.SlideUpdated += Slide_Update; //Event Handler - Slide to change
            DataReader.PositionUpdated += Position_Update; //Event Handler - Position Value to change 
            DataReader.UploadHighlightImage += DataReader_UploadHighlightImage; //Event Handler - Upload Highlight Images

            // The editor and API are handed to DataReader before InitControl, which reads
            // ActivityAPI.MediaDictionary and passes X3Editor to Page1. Both are MEF imports, so
            // they must already be satisfied when the control loads.
            DataReader.InitX3Editor(X3Editor, ActivityAPI);
            InitControl();
        }//ProgramAnimationControl_Loaded

        /// <summary>
        /// When the control is destroyed the event handlers get cleared
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgramAnimationControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DataReader.MainImageUpdated -= MainImage_Update;  // Event Handler - Main Image to change
            DataReader.VideoUpdated -= Video_Update; // Event Handler - Video to change
            DataReader.SaveData -= Data_Save; // Event Handler - Save data
            DataReader.BlocksUpdated -= UpdateBlockElements; //Event update blocks
            DataReader.ZoomUpdated -= Zoom_Update; //Event Handler - Zoom value to change
            DataReader.SlideUpdated -= Slide_Update; //Event Handler - Slide to change
            DataReader.PositionUpdated -= Position_Update; //Event Handler - Position Value to change 
            DataReader.UploadHighlightImage -= DataReader_UploadHighlightImage; //Event Handler - Upload Highlight Images
        }//ProgramAnimationControl_Unloaded

        /// <summary>
        /// UpLoad hightlight image to the function.
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="data">file data</param>
        /// <returns></returns>
        private string DataReader_UploadHighlightImage(string fileName, byte[] data)
        {
            // Returns the file name unchanged. The data bytes are not used here.
            return fileName;
        }//UploadHighlightImage

        /// <summary>
        /// Initialize the data and update the Program Animation Control
        /// </summary>
        private void InitControl()
        {
            // Runs on Loaded and again on every ControlLoaded change, so it rebuilds everything
            // from the current fields each time. With no video file, both streams stay null.
            MemoryStream ms = null;
            // Two separate streams over the video data: ms goes to Page1 and msVid to DataReader,
            // so neither consumer moves the other's read position.
            MemoryStream msVid = null;
            byte[] imageBytes = null;
            byte[] videoBytes = null;
            Image mainImage = null;
            BitmapImage videoPoster = null;

            //Video and Poster frame
            if (videoFileName != null)
            {
                //Get the file data from the video file
                videoBytes = ActivityAPI.MediaDictionary.GetFileData(videoFileName);
                //Copy bytes and initialize the proper video file.
                msVid = new MemoryStream(videoBytes);
                //Get the file data from the video file
                videoBytes = ActivityAPI.MediaDictionary.GetFileData(videoFileName);
                //Copy bytes and initialize the proper video file.
                ms = new MemoryStream(videoBytes);
            }

            //Load Highlight Images
            LoadHighlightImages(blocks);

            //Main Image
            if (!string.IsNullOrEmpty(mainImageFileName))
            {
                //Copy bytes and initialize the proper image file.
                imageBytes = ActivityAPI.MediaDictionary.GetFileData(mainImageFileName);
                // The main image bitmap is used twice: as the source of the Image shown by Page1,
                // and as the poster passed to DataReader. With no main image file, both stay null.
                videoPoster = new BitmapImage();
                videoPoster.SetSource(new MemoryStream(imageBytes));
                mainImage = new Image();
                try
                {
                    mainImage.Source = videoPoster;
                }
                catch { }
            }
            //Initialize Program Animation               
            Page1.editor = X3Editor;

            //Initialize Program Animation UI
            Page1.Init(PluginType.ProgramAnimation, mainImage, ms, blocks, highlightImagesLookup, zoomLevelValue, positionX, positionY, slideType);

            //Initialize Data Reader UI
            DataReader.LoadData(mainImageFileName, videoPoster, videoFileName, msVid, blocks, zoomLevelValue, slideNo, slideType, positionX, positionY, clickTextBlock);
        }//InitControl

        /// <summary>
        /// Sees if the control is loaded
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e"></param>
        private static void ControlLoaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fires for every new ControlLoaded value, including the one TryParse sets after
            // reading a lesson, so the control is rebuilt with the parsed settings.
            var programAnimationControl = (ProgramAnimationControl)sender;
            programAnimationControl.InitControl();
        }//ControlLoaded

        /// <summary>
        /// Walks the block tree depth-first, children included, and fills highlightImagesLookup with
        /// one bitmap per distinct highlight file name.
        /// </summary>
        private void LoadHighlightImages(ObservableCollection<BlockElement> blockdata)
        {
            foreach (BlockElement element in blockdata)
            {
                // A failure on any block empties the whole lookup. The loop then carries on, so
                // blocks after it are still added.
                try
                {
                    if (!string.IsNullOrEmpty(element.HighlightImage))
                    {
                        //load the main image and store it locally
                        byte[] blockHighlightImageBytes = ActivityAPI.MediaDictionary.GetFileData(element.HighlightImage);
                        BitmapImage image = new BitmapImage();
                        image.SetSource(new MemoryStream(blockHighlightImageBytes));

                        BitmapImage blockHighlightImage;
                        // Dictionary.Add throws on a duplicate key. A file name already present
                        // keeps its first bitmap, and the one just decoded is dropped.
                        if (!highlightImagesLookup.TryGetValue(element.HighlightImage, out blockHighlightImage))
                        {
                            highlightImagesLookup.Add(element.HighlightImage, image);
                        }
                    }
                    if ((element.Children != null) && (element.Children.Count > 0))
                    {
                        LoadHighlightImages(element.Children);
                    }

                }
                catch (Exception)
                {
                    //Error all ready logged
                    this.highlightImagesLookup.Clear( );
                }
            }//ForEach block in blocks
        }//LoadHighlightImages

        /// <summary>
        /// Method to handle changes to the blocks information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void BlocksChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            // Cleared first, so an empty value or a failed parse leaves no blocks. Only the empty
            // case also clears the highlight lookup.
            control.blocks.Clear();
            string str = e.NewValue as string;

            if (string.IsNullOrEmpty(str))
            {
                control.highlightImagesLookup.Clear();
                return;
            }
            
            //Deserialize the data passed from the x3 control
            try
            {
                // Parsed blocks are copied into the existing collection. On any parse error the
                // catch leaves blocks empty and the highlight lookup unchanged.
                var bs = XMLSerializer.Deserialize<ObservableCollection<BlockElement>>(str);
                foreach (var block in bs)
                {
                    control.blocks.Add(block);
                }
            }
            catch
            {
                control.blocks.Clear();
            }
        }//BlocksChanged

        /// <summary>
        /// MEthod to handle changes to the main image file name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void MainImageFileNameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            string str = e.NewValue as string;

            if (string.IsNullOrEmpty(str))
            {
                // An empty name is stored as null, so Data_Save's null check treats empty and
                // missing alike.
                control.mainImageFileName = null;
                return;
            }
            else
            {
                control.mainImageFileName = str;
            }
        }//MainImageFileNameChanged

        /// <summary>
        /// Method to handle changes to the zoom level value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ZoomLevelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            string zoomLevelVal = e.NewValue as string;
            if (string.IsNullOrEmpty(zoomLevelVal))
            {
                control.zoomLevelValue = 1;
                return;
            }
            else
            {
                // Parsed in invariant culture to match Zoom_Update, so "1.5" reads as 1.5 in any
                // locale. A string that is not a number throws here.
                control.zoomLevelValue = Convert.ToDouble(zoomLevelVal, CultureInfo.InvariantCulture);
            }
        }//ZoomLevelChanged

        /// <summary>
        /// Method to handle changes to the slide number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SlideNoChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            string slideVal = e.NewValue as string;
            if (string.IsNullOrEmpty(slideVal))
            {
                control.slideNo = 1;
                return;
            }
            else
            {
                // Parsed with the current culture, the same way Slide_Update writes it with
                // ToString().
                control.slideNo = Convert.ToInt32(slideVal);
            }
        }//SlideNoChanged

        /// <summary>
        /// Method to handle changes to the slide type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SlideTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            string slideTypeVal = e.NewValue as string;
            if (string.IsNullOrEmpty(slideTypeVal))
            {
                control.slideType = "Large";
                return;
            }
            else
            {
                control.slideType = slideTypeVal;
            }
        }//SlideTypeChanged

        /// <summary>
        /// Method to handle changes to the x axis position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void PositionXChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            string positionVal = e.NewValue as string;
            if (string.IsNullOrEmpty(positionVal))
            {
                control.positionX = 1;
                return;
            }
            else
            {
                // Uses the same invariant-culture rule as the zoom, because Position_Update writes
                // with it and saved positions must read back the same.
                control.positionX = Convert.ToDouble(positionVal, CultureInfo.InvariantCulture);
            }
        }//PositionXChanged

        /// <summary>
        /// Method to handle changes to the y axis position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void PositionYChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            string positionVal = e.NewValue as string;
            if (string.IsNullOrEmpty(positionVal))
            {
                control.positionY = 1;
                return;
            }
            else
            {
                control.positionY = Convert.ToDouble(positionVal, CultureInfo.InvariantCulture);
            }
        }//PositionYChanged

        /// <summary>
        /// Method to handle changes to the video file name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void VideoFileNameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ProgramAnimationControl)sender;

            string str = e.NewValue as string;

            if (string.IsNullOrEmpty(str))
            {
                // An empty name is stored as null, so Data_Save's null check treats empty and
                // missing alike.
                control.videoFileName = null;
                return;
            }
            else
            {
                control.videoFileName = str;
            }
        }//VideoFileNameChanged

        /// <summary>
        /// Event to allow the control to support Notification changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Method set up to manually raise the property change
        /// </summary>
        /// <param name="propertyName"> A string representing the name of the property that changed.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Goes to the edit state only when an editor is imported and it allows editing third-party
        /// controls. In edit mode with no editor, the visual state is left as it is.
        /// </summary>
        public void SetMode(bool editMode)
        {
            if (editMode)
            {
                if (X3Editor != null)
                {
                    if (X3Editor.EditableThirdPartyControls)
                    {
                        VisualStateManager.GoToState(this, "EditMode", true);
                        return;
                    }
                    VisualStateManager.GoToState(this, "ViewMode", false);
                    return;
                }
            }
            else
            {
                VisualStateManager.GoToState(this, "ViewMode", false);
            }
        }//SetMode

        #region Event Listener

        /// <summary>
        /// Allows the change of the maing image when the File gets updated
        /// </summary>
        /// <param name="fileName"> Updated File Name</param>
        /// <param name="data">File Array</param>
        private void MainImage_Update(string fileName, byte[] data)
        {
            // Ignored unless both a name and file bytes arrived. Only the name is stored, and it
            // returns through the MainImageFileName binding. DataContext must be a
            // ProgramAnimationControlSimpleData, because these handlers cast it without a check.
            if (!string.IsNullOrEmpty(fileName) && data != null)
            {
                ProgramAnimationControlSimpleData dataContext =
                   (ProgramAnimationControlSimpleData)this.DataContext;
                dataContext.MainImageFileName = fileName;
            }
        }

        /// <summary>
        /// Allows the change of the zoom Level when the zoom gets updated
        /// </summary>
        /// <param name="zoomValue">Zoom Value</param>
        private void Zoom_Update(double zoomValue)
        {
            //Update the Data Context
            string zoom = Convert.ToString(zoomValue, CultureInfo.InvariantCulture);
            // Written in invariant culture, e.g. 1.5 becomes "1.5" rather than "1,5", so
            // ZoomLevelChanged and a saved lesson read it back in any locale.
            ProgramAnimationControlSimpleData dataContext =
               (ProgramAnimationControlSimpleData)this.DataContext;
            dataContext.ZoomLevel = zoom;
        }

        /// <summary>
        /// Allows the change of the slide background type when the slide gets updated
        /// </summary>
        /// <param name="slideNo">Slide No</param>
        /// <param name="slideType">Slide Type</param>
        private void Slide_Update(int slideNo, string slideType)
        {
            //Update the Data Context
                string slideSelectedNo = slideNo.ToString();
                ProgramAnimationControlSimpleData dataContext =
                    (ProgramAnimationControlSimpleData)this.DataContext;
                dataContext.SlideNo = slideSelectedNo;
                dataContext.SlideType = slideType;
        }

        /// <summary>
        /// Allows the change of the position when the position gets updated
        /// </summary>
        /// <param name="positionX">Position X value</param>
        /// <param name="positionY">Position Y value</param>
        private void Position_Update(double positionX, double positionY)
        {
            //Update the Data Context
            string pX = Convert.ToString(positionX, CultureInfo.InvariantCulture);
            // Invariant culture for the same reason as the zoom; PositionXChanged and
            // PositionYChanged parse with it.
            string pY = Convert.ToString(positionY, CultureInfo.InvariantCulture);
            ProgramAnimationControlSimpleData dataContext =
                (ProgramAnimationControlSimpleData)this.DataContext;
            dataContext.PositionX = pX;
            dataContext.PositionY = pY;
        }

        /// <summary>
        /// Allows the change of the video when the File gets updated
        /// </summary>
        /// <param name="fileName">Updated File Name</param>
        /// <param name="data">File Array</param>
        private void Video_Update(string fileName, byte[] data)
        {
            if ((!string.IsNullOrEmpty(fileName)) && (data != null))
            {
                ProgramAnimationControlSimpleData dataContext =
                    (ProgramAnimationControlSimpleData)this.DataContext;
                dataContext.VideoFileName = fileName;
            }
        }

        /// <summary>
        /// Allows the data to be saved if all the neccessary data is entered
        /// </summary>
        private void Data_Save()
        {
            // Save triggers a rebuild only when there are a main image, a video and at least one
            // block. The trigger is the current time in ticks written to ControlLoaded.
            if ((mainImageFileName != null) && (videoFileName != null) && (blocks.Count > 0))
            {
                ProgramAnimationControlSimpleData dataContext =
                     (ProgramAnimationControlSimpleData)this.DataContext;
                dataContext.ControlLoaded = DateTime.Now.Ticks.ToString();
            }
            else
            {
                // Lists each missing part; e.g. no video and no blocks gives "Data entry
                // incomplete: Video file - empty Blocks - empty  ".
                string missingData = null;
                if (mainImageFileName == null)
                {
                    missingData = missingData + "Main Image - empty ";
                }
                if (videoFileName == null)
                {
                    missingData = missingData + "Video file - empty ";
                }
                if (blocks.Count == 0)
                {
                    missingData = missingData + "Blocks - empty  ";
                }
                MessageBox.Show("Data entry incomplete: " + missingData);
            }
        }

        /// <summary>
        /// Allows the update of the Block Elements
        /// </summary>
        /// <param name="blocks"></param>
        private void UpdateBlockElements(ObservableCollection<BlockElement> blocks)
        {
            // Cleared so the next InitControl decodes the highlight images for the new block set.
            // The serialized XML goes to the data object and returns through the Blocks binding to
            // BlocksChanged, which refills the blocks field. The parameter here hides that field.
            highlightImagesLookup.Clear();
            //Create the Serlialize XML for updating the Data Context
            ProgramAnimationControlSimpleData dataContext =
                (ProgramAnimationControlSimpleData)this.DataContext;
            dataContext.Blocks = XMLSerializer.Serialize<ObservableCollection<BlockElement>>(blocks);
        }
        #endregion
    }//ProgramAnimationControl

}
