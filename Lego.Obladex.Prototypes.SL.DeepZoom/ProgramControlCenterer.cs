/*
 * Fits a Full-type slide into its container once. An oversized image is scaled to 99 % of the
 * tighter dimension, while an image that fits stays at zoom 1. The image is centred vertically,
 * and the zoom becomes the zoom control's normal level. Other slide types, and calls after the
 * fit, only show the program. While any size is still zero, nothing happens and the program stays
 * hidden.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom {
	public class ProgramControlCenterer {

        private bool isLoaded;

		public void center(ProgramControl program, string slideType, ZoomControl zoom) {
			if (!isLoaded && slideType == Type.Full.ToString()) {
				double p_w = program.ImgWidth;
				double p_h = program.ImgHeight;
				double c_w = program.ContainerWidth;
				double c_h = program.ContainerHeight;

				if (p_w > 0 && p_h > 0 && c_w > 0 && c_h > 0) {
					if (p_w > c_w || p_h > c_h) {
						double zoomValue = 0;
						// For example, a 2000×1000 image in an 800×600 container gives ratios of
						// 2.5 and 1.67. Width wins, so zoom = 800 × 0.99 / 2000 = 0.396. The
						// scaled height is 396, and (600 − 396) / 2 / 0.396 ≈ 257.6 is passed as
						// the y offset.
						if (p_w / c_w > p_h / c_h) {
							zoomValue = c_w * 0.99 / p_w;
						}
						else {
							zoomValue = c_h * 0.99 / p_h;
						}

						program.ChangeZoom(zoomValue);
						program.setOffsetXY(0, (c_h - p_h * zoomValue) / 2.0 / zoomValue);
						zoom.setZoomValue(zoomValue);
						isLoaded = true;
						program.program.Visibility = System.Windows.Visibility.Visible;
					}
					else {
                        isLoaded = true;
						program.ChangeZoom(1);
						program.setOffsetXY(0, (c_h - p_h) / 2.0);
						zoom.setZoomValue(1);
						program.program.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}
            else
            {
                program.program.Visibility = System.Windows.Visibility.Visible;
            }
		}
	}
}
