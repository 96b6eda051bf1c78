using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Media.Imaging;
using NationalInstruments.X3.PluginInterfaces;
using System.Collections.ObjectModel;
using System.Windows.Browser;
using NationalInstruments.GuidedHelpFramework.Interfaces;


namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    public partial class ProgramControlDataReader : UserControl
    {
        private MainImagePopup ImagePopup;
        private BlocksTreePopup TreePopup;
        private VideoPopup VideoPopup;

        
        private IX3Editor x3Editor = null;
        private IGuidedHelpAPI guidedHelpInstance=null;

        private PluginType pluginType;

        //Zoom,Pan,Slide values from the plugin
        private double pluginZoomLevel;
        private int pluginSlideNumber;
        private string pluginSlideType;
        private double pluginPosition_X;
        private double pluginPosition_Y;
        private string pluginClickTextBlock;

        /*
         * Data from plugin to save for main image
         */
        private BitmapImage pluginBitmap;
        private string pluginMainImageFileName;

        //Locally stored data from previous save for main image
        private BitmapImage localSavedBitmap;
        private Byte[] localSavedMainImageBytes;
        private string localSavedMainImageFileName;

        //To Preview the newly added image before saving
        private BitmapImage previewMainImageBitmap;
        private string previewMainImageFileName;
        private Byte[] previewMainImageBytes;

        /*
         * Data from plugin to save for video 
         */
        private MemoryStream pluginVideoStream;
        private string pluginVideoFileName;

        //Locally stored data from previous save for video
        private MemoryStream localSavedVideoStream;
        private string localSavedVideoFileName;
        private byte[] localSavedVideoBytes;

        //To Preview the newly added video before saving
        private MemoryStream previewVideoStream;
        private string previewVideoFileName;
        private byte[] previewVideoBytes;

        //Locally saved Zoom,Pan,Slide from the last save
        private double localSavedZoomLevel;
        private double localSavedPosition_X;
        private double localSavedPosition_Y;
        private int localSavedSlideNumber;
        private string localSavedSlideType;

        //Locally saved data from last change
        private ObservableCollection<BlockElement> localsavedata;

        //The data stored in plugin data
        private ObservableCollection<BlockElement> pluginsavedata;

        //To confirm if the image or video data is saved or not
        private bool isImageDataSaved = false;
        private bool isVideoDataSaved = false;

        public ProgramControlDataReader()
        {
           
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ProgramControlDataReader_Loaded);
            this.Unloaded += new RoutedEventHandler(ProgramControlDataReader_Unloaded);
            
        }

        private void ProgramControlDataReader_Loaded(object sender, RoutedEventArgs e)
        {
            // The popups are created in Init, so Init must run before this control is loaded or
            // these lines throw on null popups.
            ImagePopup.btn_mainimage_save.Click += new RoutedEventHandler(btn_mainimage_save_Click);
            ImagePopup.btn_mainimage_change.Click += new RoutedEventHandler(btn_mainimage_change_Click);
            ImagePopup.btn_mainimage_cancel.Click += new RoutedEventHandler(btn_mainimage_cancel_Click);
            ImagePopup.Closed += new EventHandler(ImagePopup_Closed);
            TreePopup.SaveBlocksData += new BlocksTreePopup.BlockSaveEvent(TreePopup_SaveBlocksData);
            TreePopup.UploadImage_button.Click += new RoutedEventHandler(UploadImage_button_Click);
            VideoPopup.btn_video_change.Click += new RoutedEventHandler(btn_video_change_Click);
            VideoPopup.btn_video_save.Click += new RoutedEventHandler(btn_video_save_Click);
            VideoPopup.btn_video_cancel.Click += new RoutedEventHandler(btn_video_cancel_Click);
            VideoPopup.Closed += new EventHandler(VideoPopup_Closed);
            main_btn.Click += new RoutedEventHandler(main_btn_Click);
            video_btn.Click += new RoutedEventHandler(video_btn_Click);
            blocks_btn.Click += new RoutedEventHandler(blocks_btn_Click);
            Save_btn.Click += new RoutedEventHandler(Save_btn_Click);
        }

        /// <summary>
        /// Clean /Dispose The data on Exit from the clean Up Task => Avoiding Memoryleaks 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgramControlDataReader_Unloaded(object sender, RoutedEventArgs e)
        {
            ImagePopup.btn_mainimage_save.Click -= new RoutedEventHandler(btn_mainimage_save_Click);
            ImagePopup.btn_mainimage_change.Click -= new RoutedEventHandler(btn_mainimage_change_Click);
            ImagePopup.btn_mainimage_cancel.Click -= new RoutedEventHandler(btn_mainimage_cancel_Click);
            ImagePopup.Closed -= new EventHandler(ImagePopup_Closed);
            TreePopup.SaveBlocksData -= new BlocksTreePopup.BlockSaveEvent(TreePopup_SaveBlocksData);
            TreePopup.UploadImage_button.Click -= new RoutedEventHandler(UploadImage_button_Click);
            VideoPopup.btn_video_change.Click -= new RoutedEventHandler(btn_video_change_Click);
            VideoPopup.btn_video_save.Click -= new RoutedEventHandler(btn_video_save_Click);
            VideoPopup.btn_video_cancel.Click -= new RoutedEventHandler(btn_video_cancel_Click);
            VideoPopup.Closed -= new EventHandler(VideoPopup_Closed);
            main_btn.Click -= new RoutedEventHandler(main_btn_Click);
            video_btn.Click -= new RoutedEventHandler(video_btn_Click);
            blocks_btn.Click -= new RoutedEventHandler(blocks_btn_Click);
            Save_btn.Click -= new RoutedEventHandler(Save_btn_Click);
            pluginBitmap = null;
            localSavedBitmap = null;
            previewMainImageBitmap = null;
            DisposeVideoStreams();
            pluginVideoStream = null;
            localSavedVideoStream = null;
            previewVideoStream = null;
            pluginsavedata = null;
            localsavedata = null;
            DataContext = null;
        }

        /// <summary>
        /// Dispose a Stream
        /// </summary>
        /// <param name="ms"></param>
        private void DisposeStream(MemoryStream ms)
        {
            // A null stream is skipped, so the fields may be passed whether or not they are set.
            if (ms != null)
            {
                ms.Close();
                ms.Dispose();
            }
        }
        
        /// <summary>
        /// Dispose All memoryStream
        /// </summary>
        private void DisposeVideoStreams() {
            // Errors from closing the streams are swallowed so that unloading still clears the
            // other fields.
            try
            {
                DisposeStream(pluginVideoStream);
                DisposeStream(previewVideoStream);
                DisposeStream(localSavedVideoStream);
            }
            catch {  // do nothing when an exception is thrown
            }
        }
        public void LoadData(string imageFileName,BitmapImage img,string videoFileName,System.IO.MemoryStream vStream,ObservableCollection<BlockElement> blocks,double zoomValue,int slideNo,string slideType,double posX,double posY, string clickTextBlock)
        {
            // Any state from an earlier step is dropped first, so a value saved locally for one
            // step is never carried over to the next step that is loaded.
            ClearLocalSavedData();
            ClearPreviewSavedData();
            
            // Main Image
            pluginBitmap = img;
            pluginMainImageFileName = imageFileName;
            ImagePopup.text_mainimage_filename.Text = pluginMainImageFileName;

            //Zoom,Slide,Pan Values from the plugin
            pluginZoomLevel = zoomValue;
            pluginSlideNumber = slideNo;
            pluginSlideType = slideType;
            pluginPosition_X = posX;
            pluginPosition_Y = posY;
            pluginClickTextBlock = clickTextBlock;
            //Update The UI for Zoom and Slide for Program Guide
            ImagePopup.zoomlevel.Text = pluginZoomLevel.ToString();
            if(pluginSlideNumber < 1 )
                {
                    pluginSlideNumber = 1;
                }
            // cmbSlideNo is indexed from zero while slide numbers start at 1, so slide 3 selects
            // Items[2]; the clamp above keeps 0 or a negative number from becoming a negative
            // index, but a number above the item count still throws here.
            ImagePopup.cmbSlideNo.SelectedItem = ImagePopup.cmbSlideNo.Items[pluginSlideNumber-1];
            // The slide type is matched against each ComboBoxItem's text; when no item matches,
            // FirstOrDefault yields null and the combo is left with no selection.
            ImagePopup.cmbType.SelectedItem = ((from item in ImagePopup.cmbType.Items.ToList() where ((ComboBoxItem)item).Content.ToString() == slideType select item).FirstOrDefault());

          
            //Update the UI for Pan Values
            ImagePopup.txtXcor.Text=pluginPosition_X.ToString();
            ImagePopup.txtYcor.Text=pluginPosition_Y.ToString();

            //Call the setFrame(), therefore the points are set in proper position,instead of (0,0)
            ImagePopup.SetFrame();
            
            //Video Section
            pluginVideoStream = vStream;
            pluginVideoFileName = videoFileName;

            //Tree data block
            pluginsavedata = new ObservableCollection<BlockElement>();
            if (blocks != null && blocks.Count > 0)
            {
                // The blocks are deep-copied so that edits in the tree popup never change the
                // collection the plugin passed in; null or empty input leaves an empty collection.
                pluginsavedata = CreateDeepCopy.DeepCopy(blocks);
            }
           
        }
        /// <summary>
        /// Clear The locally saved data : Optional 
        /// </summary>
        private void ClearLocalSavedData()
        {
            // Zoom,Pan,Slide local saved
            localSavedZoomLevel = -1;
            localSavedPosition_X = -1;
            localSavedPosition_Y = -1;
            localSavedSlideNumber = -1;
            localSavedSlideType = "";

            //Local saved Image Data
            localSavedBitmap = null;
            localSavedMainImageBytes = null;
            localSavedMainImageFileName = null;

            //Local saved Video Data
            DisposeStream(localSavedVideoStream);
            localSavedVideoStream = null;
            localSavedVideoFileName = null;
            localSavedVideoBytes = null;

            //Local saved Tree Data
            localsavedata = null;
        }
        /// <summary>
        /// Clear the saved preview data
        /// </summary>
        private void ClearPreviewSavedData()
        {
            
            previewMainImageBitmap = null;
            previewMainImageFileName = null;
            previewMainImageBytes = null;
           
            
            DisposeStream(previewVideoStream);
            previewVideoStream = null;
            previewVideoFileName = null;
            previewVideoBytes = null;

        }
        //To get the X3-EDIT Instance and Guided Help Instance
        public void InitX3Editor(IX3Editor editor,IGuidedHelpAPI guidedHelper)
        {
            x3Editor = editor;
            guidedHelpInstance = guidedHelper;

        }

        public void Init(PluginType pType)
        {
            pluginType = pType;

            //UI Initialiazation
            pluginZoomLevel = 1;
            pluginSlideNumber = 1;
            pluginSlideType = "Large";
            pluginPosition_X = 1;
            pluginPosition_Y = 1;
            pluginClickTextBlock = "";
            
            localSavedZoomLevel = -1;
            localSavedPosition_X = -1;
            localSavedPosition_Y = -1;
            localSavedSlideNumber = -1;
            localSavedSlideType = "";
          
            // The popups are built here, not in the constructor, because they need the plugin
            // type; LoadData and Loaded both depend on them existing.
            ImagePopup = new MainImagePopup(pType);
            TreePopup = new BlocksTreePopup(pType);
            VideoPopup = new VideoPopup();
            // Only the program animation plugin offers the video button; for the program guide the
            // video path is never reached.
            video_btn.Visibility = (pType == PluginType.ProgramAnimation) ? Visibility.Visible : Visibility.Collapsed;
        }

        //MainImageUpdateEvent
        public event MainImageUpdatedEvent MainImageUpdated;
        public delegate void MainImageUpdatedEvent(string fileName, Byte[] data);
        //ZoomUpdateEvent
        public event ZoomUpdatedEvent ZoomUpdated;
        public delegate void ZoomUpdatedEvent(double zoomValue);
        //SlideUpdateEvent
        public event SlideUpdatedEvent SlideUpdated;
        public delegate void SlideUpdatedEvent(int slideNo, string slideType);
        //UpdatePositionEvent
        public event PositonUpdatedEvent PositionUpdated;
        public delegate void PositonUpdatedEvent(double positionX, double positionY);
        //ClickTextBlockUpdateEvent
        public event ClickTextBlockUpdatedEvent ClickTextBlockUpdated;
        public delegate void ClickTextBlockUpdatedEvent(string clickTextBlock);
        /// <summary>
        /// Update the Main Image to the newly set data 
        /// </summary>
        private void UpdateMainImage()
        {
            // Update the main image popup with the local saved image bitmap if that exists
            if (localSavedBitmap != null && localSavedMainImageFileName != null)
            {
                ImagePopup.mainImage.program.ProgramSource = localSavedBitmap;
                ImagePopup.text_mainimage_filename.Text = localSavedMainImageFileName;
            }
            // else update the main image popup with the Bitmap sent from the plugin data
            else
            {
                ImagePopup.mainImage.program.ProgramSource = pluginBitmap;
                ImagePopup.text_mainimage_filename.Text = pluginMainImageFileName;
            }
        }
        /// <summary>
        /// Update The Image Position to the newly set position 
        /// </summary>
        private void UpdateImagePosition() {
            // Update the main image popup with the local saved pan/position values if they exist
            if (localSavedPosition_X != -1 && localSavedPosition_Y != -1)
            {
                ImagePopup.txtXcor.Text = localSavedPosition_X.ToString();
                ImagePopup.txtYcor.Text = localSavedPosition_Y.ToString();
                ImagePopup.setPosition(localSavedPosition_X, localSavedPosition_Y);
            }
            // else update the main image popup with the pan/position values sent from the plugin data
            else
            {
                ImagePopup.txtXcor.Text = pluginPosition_X.ToString();
                ImagePopup.txtYcor.Text = pluginPosition_Y.ToString();
                ImagePopup.setPosition(pluginPosition_X, pluginPosition_Y);
            }
        }
        /// <summary>
        /// Update The Slide Information to the newly set data 
        /// </summary>
        private void UpdateSlideInfo() {
            int slideNo;
            string slideType;
            // Update the main image popup with the local saved slide No and type if they exist
            if (localSavedSlideNumber != -1 && !string.IsNullOrEmpty(localSavedSlideType))
            {
                slideNo = localSavedSlideNumber;
                slideType = localSavedSlideType;
            }
            // else update the main image popup with the slide No and type sent from the plugin data
            else
            {
                slideNo = pluginSlideNumber;
                slideType = pluginSlideType;
            }
            // Same zero-based index rule as in LoadData; a saved slide number is read from the
            // combo's own text, so it stays in range.
            ImagePopup.cmbSlideNo.SelectedItem = ImagePopup.cmbSlideNo.Items[slideNo-1];
            ImagePopup.cmbType.SelectedItem = ((from item in ImagePopup.cmbType.Items.ToList() where ((ComboBoxItem)item).Content.ToString() == slideType select item).FirstOrDefault());
        }
        /// <summary>
        /// Update The Zoom Value to the newly set value
        /// </summary>
        private void UpdateZoom() {
            double zoomVal;
            // Update the main image popup with zoom value if it exists, else update the popup with the zoom value sent from the plugin data
            if (localSavedZoomLevel != -1)
            {
                zoomVal = localSavedZoomLevel;
            }
            else
            {
                zoomVal = pluginZoomLevel;
            }
            // Set the zoom value
            ImagePopup.SetZoomLevel(zoomVal);
        }
        private void main_btn_Click(object sender, RoutedEventArgs e)
        {
            // Opening the popup counts as saved until a new image is picked, so closing it without
            // a change does not ask about saving.
            isImageDataSaved = true;
            //Update the image to the newly chosen
            UpdateMainImage();
            //Update the Position of the Image to the newly chosen
            UpdateImagePosition();
            //Update the Zoom value to the newly chosen
            UpdateZoom();
            //Update the Slide values to the newly chosen
            UpdateSlideInfo();
            //Update the arrow direction
            ImagePopup.SetFrame();
            ImagePopup.Show();
            ImagePopup.mainImage.Visibility = Visibility.Visible;
            
        }
        
        private void btn_mainimage_change_Click(object sender, RoutedEventArgs e)
        {
                string previewFileName=null;
                byte[] previewFileBytes=null;
                if (x3Editor != null)
                {
                    x3Editor.PromptAndAddFileToMediaDictionary(this,
                        (key) => {
                            if (key != null)
                            {
                                previewFileName = key;
                                IMediaDictionary guidedMedia = guidedHelpInstance.MediaDictionary;
                                previewFileBytes = guidedMedia.GetFileData(previewFileName);
                                if (previewFileName != null && previewFileBytes != null)
                                {
                                    // The arrow is turned to 0.5 once an image exists; cancel sets
                                    // it back to 0 only when there is no image at all.
                                    double arrowOpacity = 0.5;
                                    previewMainImageBytes = previewFileBytes;
                                    previewMainImageBitmap = new BitmapImage();
                                    // The bitmap reads from a stream over the picked bytes; the
                                    // bytes are kept as well, because Save_btn_Click hands the
                                    // bytes, not the bitmap, to the plugin.
                                    previewMainImageBitmap.SetSource(new MemoryStream(previewMainImageBytes));
                                    previewMainImageFileName = previewFileName;

                                    //Update the image and filename in the UI
                                    ImagePopup.mainImage.program.ProgramSource = previewMainImageBitmap;
                                    ImagePopup.text_mainimage_filename.Text = previewMainImageFileName;

                                    //Bring the popup Image back to its visibility
                                    ImagePopup.mainImage.Visibility = Visibility.Visible;

                                    ImagePopup.SetFrame();
                                    ImagePopup.updateArrow(arrowOpacity);

                                    // Picking a new image marks the popup as unsaved, so closing
                                    // it prompts through CheckForSave.
                                    isImageDataSaved = false;
                                }
                            }
                           
                         });
                }
            }

        
        private void btn_mainimage_save_Click(object sender, RoutedEventArgs e)
        {
            SaveImageData();
            // A value that fails to parse leaves the popup open, so the author can correct it.
            if (isImageDataSaved)
                ImagePopup.Close();

        }
        private void SaveImageData()
        {
            try
            {
                // Every text is parsed before any field is set, so a value that fails to parse
                // leaves the saved fields and the preview image as they were.
                double zoomLevel = Convert.ToDouble(ImagePopup.zoomlevel.Text);
                double position_X = Convert.ToDouble(ImagePopup.txtXcor.Text);
                double position_Y = Convert.ToDouble(ImagePopup.txtYcor.Text);
                localSavedSlideNumber = Convert.ToInt32(ImagePopup.cmbSlideNo.SelectionBoxItem.ToString());
                localSavedZoomLevel = zoomLevel;
                localSavedPosition_X = position_X;
                localSavedPosition_Y = position_Y;
                localSavedSlideType = ImagePopup.cmbType.SelectionBoxItem.ToString();

                // A new image is only promoted when one was previewed; otherwise only the zoom,
                // position and slide settings are saved.
                if (previewMainImageFileName != null && previewMainImageBytes != null)
                {
                    localSavedBitmap = previewMainImageBitmap;
                    localSavedMainImageFileName = previewMainImageFileName;
                    localSavedMainImageBytes = previewMainImageBytes;

                    //Clear out preview image from the memory
                    previewMainImageBytes = null;
                    previewMainImageBitmap = null;
                    previewMainImageBytes = null;
                    previewMainImageFileName = null;
                }
                ImagePopup.mainImage.Visibility = Visibility.Visible;
                isImageDataSaved = true;
            }
            catch (Exception)
            {
                isImageDataSaved = false;
                MessageBox.Show("Please enter valid numbers for the zoom and the position");
            }
        }

        private void ImagePopup_Closed(object sender, EventArgs e)
        {
            // Closing runs after Save as well; isImageDataSaved is then true, so CheckForSave
            // returns Cancel and nothing is saved twice.
            MessageBoxResult result = CheckForSave(ImagePopup);
            if (result == MessageBoxResult.OK)
            {
                SaveImageData();
            }
        }
        private void btn_mainimage_cancel_Click(object sender, RoutedEventArgs e)
        {
            previewMainImageBitmap = null;
            previewMainImageFileName = null;
            previewMainImageBytes = null;
            // After a cancel the popup counts as saved, and the views below are reset to the local
            // saved values or else the plugin values.
            isImageDataSaved = true;
            //When there is no image,then update the arrow 
            if ((localSavedBitmap == null) && (pluginBitmap == null))
            {
                double arrowOpacity = 0;
                ImagePopup.updateArrow(arrowOpacity);
            }
            ImagePopup.mainImage.Visibility = Visibility.Visible;
            UpdateMainImage();
            UpdateZoom();
            UpdateImagePosition();
            UpdateSlideInfo();
            
        }
        
            public event VideoUpdatedEvent VideoUpdated;
            public delegate void VideoUpdatedEvent(string fileName, byte[] data);
        /// <summary>
        /// Updated the video step to the locally saved data if it exists else, to the plugin data.
        /// </summary>
        private void UpdateVideo()
            {
                VideoPopup.video.ClearOverlayImageAndVideoSource();
                // Update the video popup with the local saved video stream if that exists
                if (localSavedVideoStream != null && localSavedVideoFileName != null)
                {
                    // The shared stream is rewound before each reuse, as an earlier playback
                    // leaves it at its end.
                    localSavedVideoStream.Position = 0;
                    VideoPopup.video.SetVideoSource(localSavedVideoStream);
                    VideoPopup.text_video_filename.Text = localSavedVideoFileName;
                }

                // else update the video popup with the Stream sent from the plugin data
                else
                {
                    // The plugin may pass no video; the null stream is still handed to
                    // SetVideoSource to leave the player empty.
                    if (pluginVideoStream != null)
                    {
                        pluginVideoStream.Position = 0;
                    }
                    VideoPopup.video.SetVideoSource(pluginVideoStream);
                    VideoPopup.text_video_filename.Text = pluginVideoFileName;
                }
                
            }
        
        private void video_btn_Click(object sender, RoutedEventArgs e)
        {
                VideoPopup.video.Visibility = Visibility.Visible;
                UpdateVideo();
                isVideoDataSaved = true;
                VideoPopup.Show();
                
          }
        /// <summary>
        /// Launches the Guided Help instance and captures the file name of the attached video
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_video_change_Click(object sender, RoutedEventArgs e)
        {
            string previewFileName = null;
            byte[] previewFileBytes = null;
            if (x3Editor != null)
            {
                x3Editor.PromptAndAddFileToMediaDictionary(this,
                    (key) =>
                    {
                        if (key != null)
                        {
                            previewFileName = key;
                            IMediaDictionary guidedMedia = guidedHelpInstance.MediaDictionary;
                            previewFileBytes = guidedMedia.GetFileData(previewFileName);
                            if (previewFileName != null && previewFileBytes != null)
                            {
                                previewVideoBytes = previewFileBytes;
                                // This stream becomes the saved video stream on save, so it is not
                                // disposed on that path; VideoPopup_Closed only disposes it while
                                // it is still the preview.
                                previewVideoStream = new MemoryStream(previewVideoBytes);
                                previewVideoFileName = previewFileName;

                                //Update the video and filename in the UI
                                VideoPopup.video.ClearOverlayImageAndVideoSource();
                                VideoPopup.video.SetVideoSource(previewVideoStream);
                                VideoPopup.text_video_filename.Text = previewVideoFileName;
                                VideoPopup.video.Visibility = Visibility.Visible;

                                isVideoDataSaved = false;
                                
                            }
                        }
                    });
            }
          }

        private void btn_video_save_Click(object sender, RoutedEventArgs e)
        {
            SaveVideoData();
            VideoPopup.Close();
            
        }
        /// <summary>
        /// Save the Video Data only when the change button is clicked
        /// </summary>
        private void SaveVideoData() {
            try
            {
                // Only a picked video is saved; without one, isVideoDataSaved is left as it was.
                if (previewVideoFileName != null && previewVideoBytes != null)
                {
                    localSavedVideoStream = previewVideoStream;
                    localSavedVideoFileName = previewVideoFileName;
                    localSavedVideoBytes = previewVideoBytes;
                    previewVideoFileName = null;
                    previewVideoBytes = null;
                    previewVideoStream = null;
                    isVideoDataSaved = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private void btn_video_cancel_Click(object sender, RoutedEventArgs e)
        {
            previewVideoFileName = null;
            previewVideoBytes = null;
            isVideoDataSaved = true;
            VideoPopup.video.Visibility = Visibility.Visible;
            UpdateVideo();
     
        }

        private void VideoPopup_Closed(object sender, EventArgs e)
        {
            // If the author declines here, the preview stream below is disposed and dropped, so
            // the unsaved video is lost.
            MessageBoxResult result =CheckForSave(VideoPopup);
            if (result == MessageBoxResult.OK)
            {
                SaveVideoData();
            }

            // After a save this field is already null, which keeps the stream now held as the
            // saved video from being disposed.
            if (previewVideoStream != null)
            {
                previewVideoStream.Close();
                previewVideoStream.Dispose();
                previewVideoStream = null;
            }
        }

        public event BlocksUpdatedEvent BlocksUpdated;
        public delegate void BlocksUpdatedEvent(ObservableCollection<BlockElement> blocks);

        private void blocks_btn_Click(object sender, RoutedEventArgs e)
        {
            TreePopup.Show();

            // Update the treeview popup with local saved blocks data if that data exists, else update the popup with the blocks data sent from the plugin data
            if (localsavedata != null && localsavedata.Count > 0)
            {
                TreePopup.Load(localsavedata);
            }
            else {
                TreePopup.Load(pluginsavedata);
            }
            
        }
        private void TreePopup_SaveBlocksData(ObservableCollection<BlockElement> BlocksData) {
            if (BlocksData != null)
            {
                localsavedata = new ObservableCollection<BlockElement>();
                // A copy is kept so that later edits in the popup do not change the saved blocks
                // before Save.
                localsavedata = CreateDeepCopy.DeepCopy(BlocksData);
            }
        }

        public event UploadedHighlightImage UploadHighlightImage;
        public delegate string UploadedHighlightImage(string fileName, Byte[] data);
       
         /// <summary>
         /// To Upload a HighlightImage using Guided Help
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
        private void UploadImage_button_Click(object sender, RoutedEventArgs e)
        {
                string highlightfilename=null;
                byte[] highlightdata=null;
                if (x3Editor != null)
                {
                    x3Editor.PromptAndAddFileToMediaDictionary(this,
                        (key) =>
                        {
                            if (key != null)
                            {
                                highlightfilename = key;
                                IMediaDictionary guidedMedia = guidedHelpInstance.MediaDictionary;
                                highlightdata = guidedMedia.GetFileData(highlightfilename);
                                if (highlightfilename == null || highlightdata == null)
                                {
                                    
                                }
                                else
                                {
                                    // The handler's return value is shown in the popup; a null
                                    // result is shown as empty text. With no subscriber this call
                                    // throws.
                                    string returnval = UploadHighlightImage(highlightfilename, highlightdata);
                                    if (returnval == null)
                                    {
                                        returnval = "";
                                    }
                                    TreePopup.highlightimage_txt.Text = returnval;
                                    TreePopup.isImageSelected = true;
                                }
                            }
                        });
                }
                
                
                    
            }

        
        public event DataSaveEvent SaveData;
        public delegate void DataSaveEvent();
        private void Save_btn_Click(object sender, RoutedEventArgs e)
        {
            if (localSavedMainImageFileName != null && localSavedMainImageBytes != null) {
                // Each event is raised only for values the author saved locally, so the plugin
                // keeps its own data for the rest; every event needs a subscriber or the call
                // throws.
                MainImageUpdated(localSavedMainImageFileName, localSavedMainImageBytes);
            }

            if (localSavedVideoFileName != null && localSavedVideoBytes != null) {
                VideoUpdated(localSavedVideoFileName, localSavedVideoBytes);
            }

            if (localSavedSlideNumber != -1 && !string.IsNullOrEmpty(localSavedSlideType)) {
                SlideUpdated(localSavedSlideNumber, localSavedSlideType);
            }

            if (localSavedZoomLevel != -1)
            {
                ZoomUpdated(localSavedZoomLevel);
            }

            if (localSavedPosition_X != -1 && localSavedPosition_Y != -1)
            {
                PositionUpdated(localSavedPosition_X, localSavedPosition_Y);
            }
            // The click text is always sent for a ProgramGuide plugin, with "Click Blocks" when no
            // text was given.
            if (pluginType == PluginType.ProgramGuide)
            {
                if (string.IsNullOrEmpty(pluginClickTextBlock))
                {
                    pluginClickTextBlock = "Click Blocks";
                }
                ClickTextBlockUpdated(pluginClickTextBlock);
            }
            if (localsavedata != null && localsavedata.Count > 0) {
                BlocksUpdated(localsavedata);
            }
            // SaveData is raised last, after every update event above has been delivered.
            SaveData();
        }
        
        /// <summary>
        /// Check for unsaved data 
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        private MessageBoxResult CheckForSave(System.Windows.Controls.ChildWindow window) {

            // Cancel is returned when no prompt is shown, which callers treat as "do not save".
            MessageBoxResult result = MessageBoxResult.Cancel;
            if (window == ImagePopup)
            {
                if (isImageDataSaved == false)
                {
                    // Any locally saved image setting counts as a change here, so a popup whose
                    // settings were saved earlier still prompts once a new image is picked.
                    if (previewMainImageBytes != null || previewMainImageFileName != null || localSavedPosition_X != -1 || localSavedPosition_Y != -1 || localSavedSlideNumber != -1 || localSavedSlideType != "" || localSavedZoomLevel != -1)
                    {
                        result = MessageBox.Show("Do you want to save the changes??", "Image PopUp Window", MessageBoxButton.OKCancel);
                    }
                }
            }
            else if (window == VideoPopup)
            {
                {
                    
                    if (isVideoDataSaved == false) {
                        // For video, every preview part must be present before the author is
                        // asked.
                        if (previewVideoBytes != null && previewVideoFileName != null && previewVideoStream != null)
                        {
                            result = MessageBox.Show("Do you want to save the changes??", "Video PopUp Window", MessageBoxButton.OKCancel);
                        }
                    }
                    
                }
            }
            return result;
        }
        
    }
 }
