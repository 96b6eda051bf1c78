/*
 * Stores one rectangular hit area for a block as integer position and size, kept in a block
 * element's blockHitArea list.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    /// <summary>
    /// No checks are made, so negative or zero sizes are stored as given.
    /// </summary>
    public class BlockHitArea
    {
        public int blockX { get; set; }
        public int blockY { get; set; }
        public int blockW { get; set; }
        public int blockH { get; set; }

        public BlockHitArea(int _blockX, int _blockY, int _blockW, int _blockH)
        {
            this.blockX = _blockX;
            this.blockY = _blockY;
            this.blockW = _blockW;
            this.blockH = _blockH;
        }
        public BlockHitArea()
        {
        }
    }
}
