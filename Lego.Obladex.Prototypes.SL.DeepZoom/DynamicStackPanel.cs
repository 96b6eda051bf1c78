/*
 * Builds and reads lists of editor rows held in a StackPanel, either hit-area rows
 * (BlockStackPanel) or video time rows (VideoStackPanel). Each added row gets a numeric string tag
 * that is also put on its delete button. DeleteChildStackPanel matches rows by that tag, and the
 * Save methods turn the rows' text back into BlockHitArea or BlockVideoPosition lists. A panel
 * must hold only one kind of row, since each method casts every child to the kind it expects.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public class DynamicStackPanel
    {
        /// <summary>
        /// Only the argument matching stackarea is used; any value other than BlockHitArea takes
        /// the video path.
        /// </summary>
        public void AddStackPanel(StackArea stackarea, StackPanel stackpanel, BlockHitArea blockhit, BlockVideoPosition videoposition)
        {
            if (stackarea == StackArea.BlockHitArea)
            {
                this.AddBlockStackPanel(stackpanel, blockhit);
            }
            else
            {
                this.AddVideoStackPanel(stackpanel, videoposition);
            }
        }

        private void AddBlockStackPanel(StackPanel stackPanel, BlockHitArea blockHitArea)
        {
            // The row is named one past the highest tag in use. With rows "1" and "3", the new row
            // is tagged "4", so a tag is never given twice after a delete.
            var nextTag = NextTag(stackPanel);
            var newStackPanel = new BlockStackPanel(blockHitArea, nextTag.ToString());
            stackPanel.Children.Add(newStackPanel);
        }

        private void AddVideoStackPanel(StackPanel stackPanel, BlockVideoPosition videoPosition)
        {
            var nextTag = NextTag(stackPanel);
            var newStackPanel = new VideoStackPanel(videoPosition, nextTag.ToString()); 
            stackPanel.Children.Add(newStackPanel);
        }

        private static int NextTag(StackPanel stackPanel)
        {
            // Tags are parsed back from strings, so every child must carry a numeric tag; an empty
            // panel yields 0 + 1 = 1.
            return stackPanel.Children.Select(row => Convert.ToInt32(((FrameworkElement)row).Tag)).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// Rows are read in panel order, and text that is not an integer makes Convert.ToInt32
        /// throw.
        /// </summary>
        public List<BlockHitArea> SaveBlockStackPanel(StackPanel _stackpanel)
        {
            var blocks = new List<BlockHitArea>();

            foreach (var oneControl in _stackpanel.Children)
            {
                var oneStackPanel = (BlockStackPanel)oneControl;
                int blockX = 0, blockY = 0, blockWidth = 0, blockHeight = 0;
                blockX = Convert.ToInt32(oneStackPanel.blockX_text.Text);
                blockY = Convert.ToInt32(oneStackPanel.blockY_text.Text);
                blockWidth = Convert.ToInt32(oneStackPanel.blockWidth_text.Text);
                blockHeight = Convert.ToInt32(oneStackPanel.blockHeight_text.Text);

                // A negative width or height in any row discards the whole result and returns
                // null, even for rows already read; negative X or Y and zero sizes are kept.
                if (blockWidth < 0 || blockHeight < 0)
                {
                    return null;
                }

                blocks.Add(new BlockHitArea(blockX, blockY, blockWidth, blockHeight));
            }

            return blocks;
        }

        public List<BlockVideoPosition> SaveVideoStackPanel(StackPanel _stackpanel)
        {
            var blockVideos = new List<BlockVideoPosition>();

            foreach (var oneControl in _stackpanel.Children)
            {
                var oneStackPanel = (VideoStackPanel)oneControl;

                double videoStart = -1, videoEnd = -1;
                // Parsing uses the current culture, and nothing checks that the start is at or
                // before the end.
                videoStart = Convert.ToDouble(oneStackPanel.videoStart_text.Text);
                videoEnd = Convert.ToDouble(oneStackPanel.videoEnd_text.Text);

                blockVideos.Add(new BlockVideoPosition(videoStart, videoEnd));
            }

            return blockVideos;
        }

        /// <summary>
        /// Finds the row whose tag equals the clicked button's tag; if none matches, nothing is
        /// removed.
        /// </summary>
        public void DeleteChildStackPanel(StackArea stackArea, HyperlinkButton button, StackPanel stackPanel)
        {
            if (stackArea == StackArea.BlockHitArea)
            {
                foreach (var oneControl in stackPanel.Children)
                {
                    var oneStackPanel = (BlockStackPanel)oneControl;
                    if (oneStackPanel.Tag.ToString() == button.Tag.ToString())
                    {
                        // The break right after the removal stops the loop, so enumeration does
                        // not continue over the collection it just changed.
                        stackPanel.Children.Remove(oneStackPanel);
                        break;
                    }
                }
            }
            else
            {
                foreach (var oneControl in stackPanel.Children)
                {
                    var oneStackPanel = (VideoStackPanel)oneControl;
                    if (oneStackPanel.Tag.ToString() == button.Tag.ToString())
                    {
                        stackPanel.Children.Remove(oneStackPanel);
                        break;
                    }
                }
            }
        }
    }
}
