/*
 * Hosts a program-guide view whose state lives as strings in a ProgramGuideSimpleData DataContext.
 * Each string is bound to a dependency property of the same name, and that property's change
 * callback parses it into a typed field. Edits flow the other way: DataReader raises update
 * events, the handlers here write formatted strings into the DataContext, and the bindings carry
 * them back into the fields. InitControl passes the fields to progGuide and DataReader. It runs on
 * Loaded and whenever ControlLoaded changes, which Data_Save causes by writing a fresh tick count
 * once an image and at least one block exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Xml.Serialization;

using Lego.Obladex.Prototypes.SL.DeepZoom;
using NationalInstruments.GuidedHelpFramework.Interfaces;
using NationalInstruments.X3.PluginInterfaces;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Browser;

namespace Lego.Obladex.Prototypes.SL.ProgramGuide
{
	public partial class ProgramGuideControl : UserControl, ISimpleControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Bound to the DataContext's ControlLoaded. Its value is never read; a change only
        /// triggers InitControl, so any new string, such as a tick count, rebuilds the view.
        /// </summary>
        public static readonly DependencyProperty ControlLoadedProperty =
            DependencyProperty.Register("ControlLoaded", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(ControlLoaded)));

        /// <summary>
        /// Carries the media dictionary file name of the main image; an empty value is stored as
        /// null.
        /// </summary>
        public static readonly DependencyProperty MainImageFileNameProperty =
            DependencyProperty.Register("MainImageFileName", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(MainImageFileNameChanged)));

        /// <summary>
        /// Carries the block list as an XML string, which is deserialized into the blocks
        /// collection on each change.
        /// </summary>
        public static readonly DependencyProperty BlocksProperty =
            DependencyProperty.Register("Blocks", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(BlocksChanged)));

        /// <summary>
        /// Zoom as an invariant-culture number string; an empty value falls back to 1.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register("ZoomLevel", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(ZoomLevelChanged)));

        /// <summary>
        /// Slide number as an integer string; an empty value falls back to 1.
        /// </summary>
        public static readonly DependencyProperty SlideNoProperty =
            DependencyProperty.Register("SlideNo", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(SlideNoChanged)));

        /// <summary>
        /// Slide type string; an empty value falls back to "Large".
        /// </summary>
        public static readonly DependencyProperty SlideTypeProperty =
            DependencyProperty.Register("SlideType", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(SlideTypeChanged)));

        /// <summary>
        /// X position as an invariant-culture number string; an empty value falls back to 1.
        /// </summary>
        public static readonly DependencyProperty PositionXProperty =
            DependencyProperty.Register("PositionX", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(PositionXChanged)));

        /// <summary>
        /// Y position as an invariant-culture number string; an empty value falls back to 1.
        /// </summary>
        public static readonly DependencyProperty PositionYProperty =
            DependencyProperty.Register("PositionY", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(PositionYChanged)));

        /// <summary>
        /// Click text as a plain string; an empty or null value falls back to "".
        /// </summary>
        public static readonly DependencyProperty ClickTextBlockProperty =
            DependencyProperty.Register("ClickTextBlock", typeof(string), typeof(ProgramGuideControl),
            new PropertyMetadata(new PropertyChangedCallback(ClickTextBlockChanged)));
        
        /// <summary>
        /// Set by composition after the constructor has run, so the constructor itself does not use
        /// it.
        /// </summary>
        [Import]
        public IGuidedHelpAPI ActivityAPI { get; set; }

        /// <summary>
        /// Also imported after construction; InitControl gives it to Page2, highlight requests go
        /// to its palette, and SetMode reads EditableThirdPartyControls.
        /// </summary>
        [Import]
        public IX3Editor X3Editor { get; set; }

        /// <summary>
        /// Parsed copies of the bound strings. The initializers match the fallbacks that the change
        /// callbacks apply to empty values, so an unset property and an empty one behave alike.
        /// </summary>
        private string mainImageFileName;
        /// <summary>
        /// Owned by this control, and the same instance is handed to progGuide and DataReader.
        /// BlocksChanged refills it in place instead of replacing it.
        /// </summary>
        private ObservableCollection<BlockElement> blocks;
        private double zoomLevelValue = 1;
        private int slideNo = 1;
        private string slideType = "Large";
        private double positionX = 1;
        private double positionY = 1;
        private string clickTextBlock = "";

        public ProgramGuideControl()
        {
            // Required to initialize variables
            InitializeComponent();
            // Prepares DataReader for the program-guide plugin before Loaded subscribes to its
            // events.
            DataReader.Init(PluginType.ProgramGuide);
            // Must exist before the Blocks binding is set, because BlocksChanged clears it as soon
            // as a value arrives.
            this.blocks = new ObservableCollection<BlockElement>();
            // Forwards block-highlight requests from the guide to the editor palette.
            this.progGuide.highlightBlock += new Page2.HighlightBlockEvent(Page2_highlightBlock);
            
            // Set bindings on dependency properties defined in this UserControl. The bindings are
            // required to retrieve any data saved with the application.
            this.SetBinding(ProgramGuideControl.MainImageFileNameProperty, new Binding("MainImageFileName"));
            this.SetBinding(ProgramGuideControl.ZoomLevelProperty, new Binding("ZoomLevel"));
            this.SetBinding(ProgramGuideControl.SlideNoProperty, new Binding("SlideNo"));
            this.SetBinding(ProgramGuideControl.SlideTypeProperty, new Binding("SlideType"));
            this.SetBinding(ProgramGuideControl.PositionXProperty, new Binding("PositionX"));
            this.SetBinding(ProgramGuideControl.PositionYProperty, new Binding("PositionY"));
            this.SetBinding(ProgramGuideControl.BlocksProperty, new Binding("Blocks"));
            this.SetBinding(ProgramGuideControl.ClickTextBlockProperty, new Binding("ClickTextBlock"));
            // A later change to the DataContext's ControlLoaded reruns InitControl through the
            // ControlLoaded callback.
            this.SetBinding(ProgramGuideControl.ControlLoadedProperty, new Binding("ControlLoaded"));
            // DataReader subscriptions are tied to Loaded and Unloaded, so they exist only while
            // the control is loaded.
            this.Loaded += new RoutedEventHandler(ProgramGuideControl_Loaded);
            this.Unloaded += new RoutedEventHandler(ProgramGuideControl_Unloaded);
        }

        #region Event Handling

        /// <summary>
        /// Subscribes all seven DataReader update events, hands the editor and API to DataReader,
        /// and only then builds the view.
        /// </summary>
        private void ProgramGuideControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataReader.MainImageUpdated += new ProgramControlDataReader.MainImageUpdatedEvent(MainImage_Update);
            DataReader.SaveData += new ProgramControlDataReader.DataSaveEvent(Data_Save);
            DataReader.BlocksUpdated += new ProgramControlDataReader.BlocksUpdatedEvent(UpdateBlockElements);
            DataReader.ZoomUpdated += new ProgramControlDataReader.ZoomUpdatedEvent(Zoom_Update);
            DataReader.SlideUpdated += new ProgramControlDataReader.SlideUpdatedEvent(Slide_Update);
            DataReader.PositionUpdated += new ProgramControlDataReader.PositonUpdatedEvent(Position_Update);
            DataReader.ClickTextBlockUpdated += new ProgramControlDataReader.ClickTextBlockUpdatedEvent(ClickTextBlock_Update);
            DataReader.InitX3Editor(this.X3Editor, this.ActivityAPI);
            this.InitControl();
        }

        /// <summary>
        /// Removes the same seven handlers. A new delegate with the same target and method equals
        /// the subscribed one, so each removal takes effect; without this, DataReader would keep
        /// calling these handlers after unload.
        /// </summary>
        private void ProgramGuideControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DataReader.MainImageUpdated -= new ProgramControlDataReader.MainImageUpdatedEvent(MainImage_Update);
            DataReader.SaveData -= new ProgramControlDataReader.DataSaveEvent(Data_Save);
            DataReader.BlocksUpdated -= new ProgramControlDataReader.BlocksUpdatedEvent(UpdateBlockElements);
            DataReader.ZoomUpdated -= new ProgramControlDataReader.ZoomUpdatedEvent(Zoom_Update);
            DataReader.SlideUpdated -= new ProgramControlDataReader.SlideUpdatedEvent(Slide_Update);
            DataReader.PositionUpdated -= new ProgramControlDataReader.PositonUpdatedEvent(Position_Update);
            DataReader.ClickTextBlockUpdated -= new ProgramControlDataReader.ClickTextBlockUpdatedEvent(ClickTextBlock_Update);
        }

        /// <summary>
        /// Raised by progGuide with a block name, which is passed unchanged to
        /// HighlightBlockInPalette.
        /// </summary>
        private void Page2_highlightBlock(string blockToHighlight)
        {
            X3Editor.HighlightBlockInPalette(blockToHighlight);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Builds the main image from the media dictionary, initializes progGuide with the current
        /// fields, and registers the same state with DataReader. It runs on Loaded and on every
        /// ControlLoaded change, so it can run many times.
        /// </summary>
        private void InitControl()
        {
            // Extract the image name (key) and data from the dictionary
            byte[] data = null;
            // img and source stay null when no image file name is set, and they are passed on that
            // way.
            Image img = null;
            BitmapImage source = null;

            // See if a media file is associated
            if (!string.IsNullOrEmpty(mainImageFileName))
            {
                data = ActivityAPI.MediaDictionary.GetFileData(mainImageFileName);
                img = new Image();
                // Any failure while decoding the bytes is swallowed. img is then an Image with no
                // source, while source is already a BitmapImage that holds no picture.
                try
                {
                    source = new BitmapImage();
                    source.SetSource(new System.IO.MemoryStream(data));
                    img.Source = source;
                }
                catch
                {
                }
            }

            // Associate X3Editor with Page2
            Page2.editor = this.X3Editor;
            // Initialize Program Guide Choreography
            progGuide.Init(PluginType.ProgramGuide, img, this.blocks, null, this.zoomLevelValue, this.positionX, this.positionY, this.slideType, this.clickTextBlock);
            // Perform any editor run-time initialization
            DataReader.LoadData(mainImageFileName, source, null, null, this.blocks, this.zoomLevelValue, this.slideNo, this.slideType, this.positionX, this.positionY, this.clickTextBlock);
        }

        /// <summary>
        /// Change callback for ControlLoaded; it ignores the value and serves only as a trigger to
        /// rebuild.
        /// </summary>
        private static void ControlLoaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;
            control.InitControl();
        }

        #endregion // Initialization

        #region Serialization / Deserialization
        /// <summary>
        /// Rebuilds the shared blocks collection in place from an XML string. Empty input, or input
        /// that fails to deserialize, leaves the collection empty.
        /// </summary>
        private static void BlocksChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;
            // Cleared first so the new list replaces the old one instead of being appended to it.
            control.blocks.Clear();

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.blocks.Clear();
                return;
            }

            try
            {
                ObservableCollection<BlockElement> blocks = XMLSerializer.Deserialize<ObservableCollection<BlockElement>>(newValue);
                // Items are copied in one by one because progGuide and DataReader hold this very
                // collection instance.
                foreach (BlockElement b in blocks)
                    control.blocks.Add(b);
            }
            catch
            {
                // Drops anything added before the failure.
                control.blocks.Clear();
            }
        }

        /// <summary>
        /// Normalizes empty to null, so InitControl skips the image and Data_Save reports it as
        /// missing.
        /// </summary>
        private static void MainImageFileNameChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.mainImageFileName = null;
                return;
            }

            control.mainImageFileName = newValue;
        }

        private static void ZoomLevelChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.zoomLevelValue = 1;
                return;
            }
            control.zoomLevelValue = Convert.ToDouble(newValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void SlideNoChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.slideNo = 1;
                return;
            }
            // Parsed with the current culture, matching Slide_Update's slideNo.ToString(); for
            // example, "3" becomes 3.
            control.slideNo = Convert.ToInt32(newValue);
        }

        private static void SlideTypeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.slideType = "Large";
                return;
            }
            // Stored as given; only empty input resets it to "Large".
            control.slideType = newValue;
        }

        private static void PositionXChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.positionX = 1;
                return;
            }
            // Uses the same invariant-culture round trip as zoom; for example, "0.25" becomes
            // 0.25.
            control.positionX = Convert.ToDouble(newValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void PositionYChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.positionY = 1;
                return;
            }
            // Y counterpart of PositionXChanged, using the same invariant-culture parse.
            control.positionY = Convert.ToDouble(newValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static void ClickTextBlockChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProgramGuideControl control = (ProgramGuideControl)sender;

            string newValue = e.NewValue as string;
            if (string.IsNullOrEmpty(newValue))
            {
                control.clickTextBlock = "";
                return;
            }

            // Empty and null both become "" above, so clickTextBlock is never null.
            control.clickTextBlock = newValue;
        }
        #endregion // Serialization / Deserialization

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when one of an instance's properties value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for a given property of this instance.
        /// </summary>
        /// <param name="propertyName">The name of the property whose value has changed.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and this check avoids invoking it.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members

        #region IModeContainer members

        /// <summary>
        /// In edit mode, EditMode is shown with transitions only when the editor allows editing
        /// third-party controls; otherwise ViewMode is shown without transitions. In edit mode with
        /// X3Editor null, the visual state is left as it is.
        /// </summary>
        public void SetMode(bool editMode)
        {
            if (editMode)
            {
                if (this.X3Editor != null)
                    if (this.X3Editor.EditableThirdPartyControls)
                        VisualStateManager.GoToState(this, "EditMode", true);
                    else
                        VisualStateManager.GoToState(this, "ViewMode", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "ViewMode", false);
            }
        }

        #endregion

        /// <summary>
        /// Records the new file name in the DataContext, and the binding sends it back through
        /// MainImageFileNameChanged. The bytes are only checked for null here.
        /// </summary>
        private void MainImage_Update(string fileName, byte[] data)
        {
            if (!string.IsNullOrEmpty(fileName) && data != null)
            {
                ((ProgramGuideSimpleData)this.DataContext).MainImageFileName = fileName;
            }
        }

        /// <summary>
        /// Formats with the invariant culture so ZoomLevelChanged can parse the value back; 2.5 is
        /// stored as "2.5".
        /// </summary>
        private void Zoom_Update(double zoomValue)
        {
            string value = Convert.ToString(zoomValue, System.Globalization.CultureInfo.InvariantCulture);
            ((ProgramGuideSimpleData)this.DataContext).ZoomLevel = value;
        }

        /// <summary>
        /// Writes both values, and each assignment raises its own change notification in the
        /// DataContext.
        /// </summary>
        private void Slide_Update(int slideNo, string slideType)
        {
            string value = slideNo.ToString();
            ((ProgramGuideSimpleData)this.DataContext).SlideNo = value;
            ((ProgramGuideSimpleData)this.DataContext).SlideType = slideType;
        }

        /// <summary>
        /// Uses invariant-culture strings so PositionXChanged and PositionYChanged can parse them
        /// back; (0.5, 2) becomes "0.5" and "2".
        /// </summary>
        private void Position_Update(double positionX, double positionY)
        {
            string valueX = Convert.ToString(positionX, System.Globalization.CultureInfo.InvariantCulture);
            string valueY = Convert.ToString(positionY, System.Globalization.CultureInfo.InvariantCulture);
            ((ProgramGuideSimpleData)this.DataContext).PositionX = valueX;
            ((ProgramGuideSimpleData)this.DataContext).PositionY = valueY;
        }

        /// <summary>
        /// Passes the text straight through; a null or empty value comes back as "" through
        /// ClickTextBlockChanged.
        /// </summary>
        private void ClickTextBlock_Update(string clickTextBlock)
        {
            ((ProgramGuideSimpleData)this.DataContext).ClickTextBlock = clickTextBlock;
        }

        /// <summary>
        /// Serializes the collection to an XML string, and the Blocks binding deserializes it back
        /// into the blocks collection through BlocksChanged.
        /// </summary>
        private void UpdateBlockElements(ObservableCollection<BlockElement> blocks)
        {
            ((ProgramGuideSimpleData)this.DataContext).Blocks = XMLSerializer.Serialize(blocks);
        }

        /// <summary>
        /// Data is complete when the image name is non-null and there is at least one block.
        /// Complete data triggers a rebuild. Otherwise the DataContext's ClickTextBlock is set to
        /// null, which reaches the field as "", and the missing parts are reported.
        /// </summary>
        private void Data_Save()
        {
            // Ticks differs on every call, so the string always changes and the ControlLoaded
            // callback always fires, rerunning InitControl.
            if (mainImageFileName != null && this.blocks.Count > 0)
            {
                ((ProgramGuideSimpleData)this.DataContext).ControlLoaded = System.DateTime.Now.Ticks.ToString();
            }
            else
            {
                ((ProgramGuideSimpleData)this.DataContext).ClickTextBlock = null;
                // Starts as null, and appending to null yields just the appended text. With no
                // image and no blocks, the box reads "Data entry incomplete: Main Image - empty
                // Blocks - empty  ".
                string message = null;
                if (this.mainImageFileName == null)
                {
                    message += "Main Image - empty ";
                }
                if (blocks.Count == 0)
                {
                    message += "Blocks - empty  ";
                }
                MessageBox.Show("Data entry incomplete: " + message);
            }
        }
	}
}
