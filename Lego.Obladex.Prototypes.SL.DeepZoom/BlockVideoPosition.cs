/*
 * Holds one start and end pair of doubles, collected in a block element's videoPosition list.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    /// <summary>
    /// The values are stored unchecked, so an end before its start is kept as is.
    /// </summary>
    public class BlockVideoPosition
    {
        public double VideoStart { get; set; }
        public double VideoEnd { get; set; }


        public BlockVideoPosition(double _videoStart, double _videoEnd)
        {
            this.VideoStart = _videoStart;
            this.VideoEnd = _videoEnd;
        }
        public BlockVideoPosition()
        {
        }
    }
}
