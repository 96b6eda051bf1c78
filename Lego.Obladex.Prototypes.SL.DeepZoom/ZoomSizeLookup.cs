/*
 * One row of the frame size table that MainImagePopup builds: a slide number, a frame type name, a
 * width and a height, all set in the constructor.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    public class ZoomSizeLookup
    {
        public int slide { get; set; }        
        /// <summary>
        /// SetFrame compares this to the selected combo box text with exact, case-sensitive string
        /// equality.
        /// </summary>
        public string type { get; set; }
        public double width { get; set; }
        public double height { get; set; }

        public ZoomSizeLookup(int _slide, string _type, double _width, double _height)
        {
            this.slide = _slide;
            this.type = _type;
            this.width = _width;
            this.height = _height;
        }
    }
}
