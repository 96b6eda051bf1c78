/*
 * Provides zoom-out, zoom-in and reset buttons for a ProgramControl. Each press of zoom-out or
 * zoom-in changes the zoom by a fixed step. The reset button restores the normal level set by Init
 * or setZoomValue. Each button swaps among three images for idle, hover and pressed. Until Init
 * binds a control, and after Unloaded clears it, the presses only change images and never alter
 * the zoom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lego.Obladex.Prototypes.SL.DeepZoom {
    public partial class ZoomControl : UserControl {
        /// <summary>
        /// With this step, one zoom-out press turns 0.396 into 0.386.
        /// </summary>
        private const double zoom_step = 0.01;
        /// <summary>
        /// This is the level the reset button returns to. Init and setZoomValue both overwrite it,
        /// and the latter is used after a fit.
        /// </summary>
        private double normal_scale_factor;
        private ProgramControl pc;
        /// <summary>
        /// This is the current zoom as tracked here. The step buttons build on it, so outside zoom
        /// changes must be reported through setZoomValue or setZoomLevel.
        /// </summary>
        private double value;
        private ImageSource zoomOutMouseOver;
        private ImageSource zoomOutMouseLeave;
        private ImageSource zoomOutMouseDown;
        private ImageSource zoomInMouseOver;
        private ImageSource zoomInMouseLeave;
        private ImageSource zoomInMouseDown;
        private ImageSource zoomNormalMouseOver;
        private ImageSource zoomNormalMouseLeave;
        private ImageSource zoomNormalMouseDown;

		public ZoomControl() {
			this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.ZoomControl_Loaded);
            this.Unloaded += new RoutedEventHandler(this.ZoomControl_Unloaded);

            // Each image is converted once from a relative path, so the hover and press handlers
            // only swap references.
            this.zoomOutMouseOver = new ImageSourceConverter().ConvertFromString("images/zoomOut_MouseOver.png") as ImageSource;
            this.zoomOutMouseLeave = new ImageSourceConverter().ConvertFromString("images/zoomOut.png") as ImageSource;
            this.zoomOutMouseDown = new ImageSourceConverter().ConvertFromString("images/zoomOut_Pressed.png") as ImageSource;
            this.zoomInMouseOver = new ImageSourceConverter().ConvertFromString("images/zoomIn_mouseover.png") as ImageSource;
            this.zoomInMouseLeave = new ImageSourceConverter().ConvertFromString("images/zoomIn.png") as ImageSource;
            this.zoomInMouseDown = new ImageSourceConverter().ConvertFromString("images/zoomIn_pressed.png") as ImageSource;
            this.zoomNormalMouseOver = new ImageSourceConverter().ConvertFromString("images/Zoom_mouseover.png") as ImageSource;
            this.zoomNormalMouseLeave = new ImageSourceConverter().ConvertFromString("images/zoomNormal.png") as ImageSource;
            this.zoomNormalMouseDown = new ImageSourceConverter().ConvertFromString("images/Zoom_pressed.png") as ImageSource;
		}

        private void ZoomControl_Loaded(object sender, RoutedEventArgs e) {

        }
         
        private void ZoomControl_Unloaded(object sender, RoutedEventArgs e) {
            this.pc = null;
        }

        public void Init(ProgramControl p, double zoomValue) {
            this.pc = p;
            // Without a program source, the buttons keep their XAML visibility, and the current
            // and normal levels keep their previous values.
            if (this.pc.ProgramSource != null) {
                zoomOutbtn.Visibility = Visibility.Visible;
                zoomInbtn.Visibility = Visibility.Visible;
                zoomNormalbtn.Visibility = Visibility.Visible;
                this.value = zoomValue;
                this.normal_scale_factor = zoomValue;
            }
        }

        /// <summary>
        /// Only the zoom is applied, and the zoom buttons step on from it; the positions are ignored.
        /// </summary>
        public void setZoomLevel(double zoomValue, double positionX, double positionY) {
            this.value = zoomValue;
			this.pc.ChangeZoom(zoomValue);
        }

        public void setZoomValue(double _value) {
            // Setting both values makes the passed zoom the new reset target as well as the
            // current zoom.
            this.value = _value;
            this.normal_scale_factor = this.value;
        }

        private void zoomOutbtn_MouseEnter(object sender, MouseEventArgs e) {
            this.zoomOutbtn.Source = this.zoomOutMouseOver;
        }

        private void zoomOutbtn_MouseLeave(object sender, MouseEventArgs e) {
            this.zoomOutbtn.Source = this.zoomOutMouseLeave;
        }

        private void zoomOutbtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.zoomOutbtn.Source = this.zoomOutMouseDown;
            // The guard keeps the zoom above zero. At 0.008, for example, a press is ignored
            // because 0.008 − 0.01 is negative.
            if (this.pc != null && this.value - zoom_step > 0) {
                this.value = this.value - zoom_step;
                this.pc.ChangeZoom(this.value);
            }
        }

        private void zoomOutbtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The pointer is still over the button on release, so the hover image is shown rather
            // than the idle one.
            this.zoomOutbtn.Source = this.zoomOutMouseOver;
        }

        private void zoomInbtn_MouseEnter(object sender, MouseEventArgs e) {
            this.zoomInbtn.Source = this.zoomInMouseOver;
        }

        private void zoomInbtn_MouseLeave(object sender, MouseEventArgs e) {
            this.zoomInbtn.Source = this.zoomInMouseLeave;
        }

        private void zoomInbtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.zoomInbtn.Source = this.zoomInMouseDown;
            if (this.pc != null && this.value + zoom_step > 0) {
                this.value = this.value + zoom_step;
                this.pc.ChangeZoom(this.value);
            }
        }

        private void zoomInbtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.zoomInbtn.Source = this.zoomInMouseOver;
        }

        private void zoomNormalbtn_MouseEnter(object sender, MouseEventArgs e) {
            this.zoomNormalbtn.Source = this.zoomNormalMouseOver;
        }

        private void zoomNormalbtn_MouseLeave(object sender, MouseEventArgs e) {
            this.zoomNormalbtn.Source = this.zoomNormalMouseLeave;
        }

        private void zoomNormalbtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.zoomNormalbtn.Source = this.zoomNormalMouseDown;
            if (this.pc != null) {
                // Reset restores the level from the last Init or setZoomValue, for example the
                // 0.396 fit, rather than a fixed 1.
                this.value = this.normal_scale_factor;
                this.pc.ChangeZoom(this.value);
            }
        }

        private void zoomNormalbtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.zoomNormalbtn.Source = this.zoomNormalMouseOver;
        }
	}
}
