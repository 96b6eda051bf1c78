/*
 * Hosts the program control inside mainImage in a child window and lets the user zoom it, resize
 * it to a preset frame, and read its start position. The constructor fixes programType and builds
 * zoomLookup from it. Loaded attaches the slider, combo box and button handlers, and Unloaded
 * detaches them, so those handlers run only between the two events. Moving magslider turns its
 * value into a zoom factor for ChangeZoom, while SetZoomLevel goes the other way and sets the
 * slider from a zoom factor. Choosing a slide number or frame type calls SetFrame, which looks the
 * pair up in zoomLookup and resizes the program.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class MainImagePopup : ChildWindow
    {
        /// <summary>
        /// Read once in the constructor to pick a size table; setting it later does not rebuild
        /// zoomLookup.
        /// </summary>
        public PluginType programType { get; set; }
        /// <summary>
        /// Width and height of the last frame SetFrame looked up; SetFrame is the only place that
        /// writes them.
        /// </summary>
        private double slideWidth;
        private double slideHeight;
        /// <summary>
        /// The frame size table for this popup's programType, built in the constructor.
        /// </summary>
        private List<ZoomSizeLookup> zoomLookup;
        /// <summary>
        /// programType must be assigned before GetAllZoomSizes runs, because that method picks its
        /// table from it; the named controls used below exist only after InitializeComponent.
        /// </summary>
        public MainImagePopup(PluginType pType)
        {

            InitializeComponent();
            programType = pType;
            zoomLookup = GetAllZoomSizes();
            Loaded += MainImagePopup_Loaded;
            Unloaded += MainImagePopup_Unloaded;
            // Collapsed hides the program's click text block and also removes the space it would
            // take in the layout.
            mainImage.program.clickTextBlock.Visibility = Visibility.Collapsed;
        }
        private void MainImagePopup_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Each handler added here is removed in MainImagePopup_Unloaded, so the controls stop
            // calling into this window while it is out of the visual tree.
            magslider.ValueChanged += this.magslider_ValueChanged;
            cmbSlideNo.SelectionChanged += cmbSlideNo_SelectionChanged;
            cmbType.SelectionChanged += cmbType_SelectionChanged;
            setzoom.Click += setzoom_Click;
        }
        private void MainImagePopup_Unloaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            magslider.ValueChanged -= this.magslider_ValueChanged;
            cmbSlideNo.SelectionChanged -= cmbSlideNo_SelectionChanged;
            cmbType.SelectionChanged -= cmbType_SelectionChanged;
            setzoom.Click -= setzoom_Click;
        }
        /// <summary>
        /// For ProgramAnimation or ProgramGuide this returns seven slides times four frame types,
        /// which is 28 entries; any other programType gets an empty list. Type names are stored as
        /// strings so SetFrame can match them against the combo box text. Within a slide, Large and
        /// Small share a width and Large and Skinny share a height. For example, slide 1 of
        /// ProgramAnimation is Large 345x326, Small 345x178, Skinny 181x326 and Full 686x509.
        /// </summary>
        private List<ZoomSizeLookup> GetAllZoomSizes()
        {
            List<ZoomSizeLookup> zoomSizes = new List<ZoomSizeLookup>();
            if(programType == PluginType.ProgramAnimation)
            {
                //slide 1
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Large.ToString(), 345, 326));
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Small.ToString(), 345, 178));
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Skinny.ToString(), 181, 326));
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Full.ToString(), 686, 509));
                //slide 2
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Large.ToString(), 221, 326));
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Small.ToString(), 221, 178));
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Skinny.ToString(), 109, 326));
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Full.ToString(), 350, 509));
                //slide 3
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Large.ToString(), 158, 326));
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Small.ToString(), 158, 178));
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Skinny.ToString(), 76, 326));
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Full.ToString(), 254, 509));
                //slide 4
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Large.ToString(), 221, 326));
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Small.ToString(), 221, 178));
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Skinny.ToString(), 109, 326));
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Full.ToString(), 350, 509));
                //slide 5
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Large.ToString(), 345, 223));
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Small.ToString(), 345, 113));
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Skinny.ToString(), 181, 223));
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Full.ToString(), 686, 348));
                //slide 6
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Large.ToString(), 345, 151));
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Small.ToString(), 345, 76));
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Skinny.ToString(), 181, 151));
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Full.ToString(), 686, 236));
                //slide 7
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Large.ToString(), 345, 223));
                // Slide 7 uses the same sizes as slide 5, here and in the ProgramGuide table; each
                // row is separate, so editing one slide leaves the other as it is.
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Small.ToString(), 345, 113));
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Skinny.ToString(), 181, 223));
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Full.ToString(), 686, 348));
            }
            else if (programType == PluginType.ProgramGuide)
            {
                //slide 1
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Large.ToString(), 726, 326));
                // Slide for slide, the heights match the ProgramAnimation table and only the
                // widths are larger; for example, slide 1 Large is 726x326 here against 345x326
                // there.
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Small.ToString(), 726, 178));
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Skinny.ToString(), 398, 326));
                zoomSizes.Add(new ZoomSizeLookup(1, Type.Full.ToString(), 1121, 509));
                //slide 2
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Large.ToString(), 447, 326));
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Small.ToString(), 447, 178));
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Skinny.ToString(), 254, 326));
                zoomSizes.Add(new ZoomSizeLookup(2, Type.Full.ToString(), 736, 509));
                //slide 3
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Large.ToString(), 354, 326));
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Small.ToString(), 354, 178));
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Skinny.ToString(), 187, 326));
                zoomSizes.Add(new ZoomSizeLookup(3, Type.Full.ToString(), 543, 509));
                //slide 4
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Large.ToString(), 477, 326));
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Small.ToString(), 477, 178));
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Skinny.ToString(), 254, 326));
                zoomSizes.Add(new ZoomSizeLookup(4, Type.Full.ToString(), 736, 509));
                //slide 5
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Large.ToString(), 726, 223));
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Small.ToString(), 726, 113));
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Skinny.ToString(), 398, 223));
                zoomSizes.Add(new ZoomSizeLookup(5, Type.Full.ToString(), 1121, 348));
                //slide 6
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Large.ToString(), 726, 151));
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Small.ToString(), 726, 76));
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Skinny.ToString(), 398, 151));
                zoomSizes.Add(new ZoomSizeLookup(6, Type.Full.ToString(), 1121, 236));
                //slide 7
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Large.ToString(), 726, 223));
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Small.ToString(), 726, 113));
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Skinny.ToString(), 398, 223));
                zoomSizes.Add(new ZoomSizeLookup(7, Type.Full.ToString(), 1121, 348));
            }
            return zoomSizes;
        }
        /// <summary>
        /// Sets the slider to 100 minus the zoom as a percentage, so a zoom of 0.75 gives 25, which
        /// GetZoomFromSlider maps back to 0.75. While the Loaded handlers are attached, a change to
        /// magslider.Value raises ValueChanged. magslider_ValueChanged can then update the labels
        /// and call ChangeZoom again with the value taken from the slider.
        /// </summary>
        public void SetZoomLevel(double zoomValue)
        {
            zoomlevel.Text = zoomValue.ToString();
            double sliderValue = 100 - zoomValue * 100;
            magslider.Value = sliderValue;
            this.percentage.Text = Math.Round(100 * zoomValue).ToString() + "%";
            mainImage.program.ChangeZoom(zoomValue);
        }
        /// <summary>
        /// Reverses SetZoomLevel's mapping: slider 25 gives 1 - 0.25 = 0.75, and slider 0 gives 1.
        /// A slider value of exactly 1 is handled on its own and also returns 1, where the formula
        /// would give 0.99.
        /// </summary>
        private double GetZoomFromSlider()
        {
            if (magslider.Value != 1)
            {
                return 1 - magslider.Value / 100; //a linear zoom out
            }
            else
            {
                return 1;
            }
        }
        private void magslider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (txtXcor == null || txtYcor == null)
            {
                return;
            }
            double _offsetX = Convert.ToDouble(txtXcor.Text);
            double _offsetY = Convert.ToDouble(txtYcor.Text);
            if (magslider != null)
            {
                // The raw factor, the rounded percentage and the program's zoom are updated
                // together; for example, slider 40 shows 0.6 and 60%.
                double zoomValue = GetZoomFromSlider();
                this.zoomlevel.Text = zoomValue.ToString();
                this.percentage.Text = Math.Round(100 * zoomValue).ToString() + "%";
                mainImage.program.ChangeZoom(zoomValue);

            }

        }


        private void setzoom_Click(object sender, RoutedEventArgs e)
        {
            double _Left;
            double _Top;
            mainImage.getStartPosition(out _Left, out _Top);
            txtXcor.Text = _Left.ToString();
            txtYcor.Text = _Top.ToString();
        }

        public void setprogram_size(double Width, double Height)
        {
            mainImage.program.Width = Width;
            mainImage.program.Height = Height;
        }

        /// <summary>
        /// Gives all four arrows of the program the same opacity.
        /// </summary>
        public void updateArrow(double opacity)
        {
            mainImage.program.leftArrow.Opacity = opacity;
            mainImage.program.topArrow.Opacity = opacity;
            mainImage.program.rightArrow.Opacity = opacity;
            mainImage.program.botArrow.Opacity = opacity;
        }
        /// <summary>
        /// Passes the offset unchanged to the program's setOffsetXY.
        /// </summary>
        public void setPosition(double left, double top)
        {
            mainImage.program.setOffsetXY(left, top);
        }

        #region zoom
        private void cmbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetFrame();
        }
        /// <summary>
        /// Does nothing while any named control it reads is null. Each selected item must be a
        /// ComboBoxItem. The slide item's content must convert to an int, and the type item's text
        /// must equal one of the stored type names. For example, slide "3" with "Small" gives
        /// 158x178 for ProgramAnimation.
        /// </summary>
        public void SetFrame()
        {
            if (cmbSlideNo == null || cmbType == null || txtXcor == null || txtYcor == null)
            {
                return;
            }
            int slideNo = Convert.ToInt32(((ComboBoxItem)cmbSlideNo.SelectedItem).Content);
            String slideType = ((ComboBoxItem)cmbType.SelectedItem).Content.ToString();
            slideWidth = (from slide in zoomLookup
                          where slide.slide == slideNo && slide.type == slideType
                          select slide).FirstOrDefault().width;
            slideHeight = (from slide in zoomLookup
                           where slide.slide == slideNo && slide.type == slideType
                           select slide).FirstOrDefault().height;
            // The program is resized only when both sizes are non-zero; otherwise it keeps its
            // current size.
            if (slideWidth != 0 && slideHeight != 0)
            {
                setprogram_size(slideWidth, slideHeight);
            }
        }
        private void cmbSlideNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetFrame();
        }
        #endregion
    }
}
