// The DeepZoom part: the program picture viewers (Page2 for the program guide, Page1 for the animation).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lego.Obladex.Prototypes.SL.DeepZoom;
using SilverlightStandIn;
using Xunit;

namespace Tests.DeepZoom
{
    /// <summary>
    /// Checks the two picture viewers: each test sets the static editor, shows a page, calls Init
    /// with a picture, blocks and layout settings, then runs the clock so deferred work finishes
    /// before any input. Clicks and mouse moves go to the program's click canvas. Results are read
    /// back from the highlight event, tooltip, video control output, program canvas children and
    /// scale transform. Page2 reports highlight ids, and Page1 adds a video that each block's range
    /// seeks and plays.
    /// </summary>
    public class ViewerTests : Stage
    {
        /// <summary>A top-level block with one hit area, one video range and a glow rectangle.</summary>
        internal static BlockElement Block(int id, int x, int y, int w, int h, double start = -1, double stop = -1, string highlightId = "", string glow = "")
        {
            // The flag after the glow name is true only when a glow name is given, and the same x,
            // y, w and h become the single hit area, so clicks are tested against the drawn
            // rectangle.
            var block = new BlockElement("Block", id, id, 0, 0, 0, 0, x, y, w, h, "tip " + id, highlightId, glow, 0, glow != "", start, stop);
            block.blockHitArea.Add(new BlockHitArea(x, y, w, h));
            // The default start of -1 means no video range, as the guide blocks use; a block from
            // 1.5 to 3 gets one range.
            if (start >= 0)
                block.videoPosition.Add(new BlockVideoPosition(start, stop));
            return block;
        }

        private static Image Picture(int width, int height) { return new Image { Source = FakeGuide.Bitmap(width, height) }; }

        [Fact]
        public void AClickInsideABlockReportsItsHighlightIdAndTheMouseShowsItsTooltip()
        {
            Page2.editor = Editor;
            var page = Show(new Page2());
            // The first id is padded with spaces, and the expected list holds it trimmed.
            var blocks = new Collection<BlockElement> { Block(1, 10, 20, 30, 40, highlightId: " MoveSteering "), Block(2, 100, 100, 20, 20, highlightId: "Wait") };
            page.Init(PluginType.ProgramGuide, Picture(400, 300), blocks, null, 1.0, 0, 0, "Large", "Click Blocks");
            Clock.Run();
            var ids = new List<string>();
            page.highlightBlock += ids.Add;

            Input.Click(page.program.clickCanvas, 15, 25);
            // Block 1 spans x 10 to 40 and y 20 to 60; the expected list holds one id per block,
            // so this click on its left edge must add nothing.
            Input.Click(page.program.clickCanvas, 10, 25);
            Input.Click(page.program.clickCanvas, 110, 110);
            Assert.Equal(new[] { "MoveSteering", "Wait" }, ids);
            Assert.Equal("Click Blocks", page.program.clickTextBlock.Text);

            // 105,105 lies inside block 2 (100 to 120 on both axes), so its tooltip and a hand
            // cursor show; 300,5 misses every block and collapses the tooltip.
            Input.Move(page.program.clickCanvas, Input.PointOn(page.program.clickCanvas, 105, 105));
            Assert.Equal("tip 2", page.program.tooltipControl.Content);
            Assert.Equal(Visibility.Visible, page.program.tooltipControl.Visibility);
            Assert.Equal(System.Windows.Input.Cursors.Hand, page.program.clickCanvas.Cursor);
            Input.Move(page.program.clickCanvas, Input.PointOn(page.program.clickCanvas, 300, 5));
            Assert.Equal(Visibility.Collapsed, page.program.tooltipControl.Visibility);
        }

        [Fact]
        public void AClickedBlockPlaysItsVideoRangeWithItsGlowAndPausesAtItsEnd()
        {
            Page1.editor = Editor;
            var page = Show(new Page1());
            var glow = FakeGuide.Bitmap(30, 40);
            var blocks = new Collection<BlockElement> { Block(1, 10, 20, 30, 40, 1.5, 3, glow: "glow.png") };
            // The glow dictionary is keyed by the block's glow name; the 100-byte stream is passed
            // as the video.
            page.Init(PluginType.ProgramAnimation, Picture(400, 300), new MemoryStream(new byte[100]), blocks, new Dictionary<string, System.Windows.Media.Imaging.BitmapImage> { ["glow.png"] = glow }, 1, 0, 0, "Large");
            Clock.Run();
            // Clearing after Init leaves only the calls the click makes.
            Output.Clear();

            Input.Click(page.program.clickCanvas, 20, 30);
            // The order matters: pause, seek to the block's 1.5 s start, then play from there.
            Assert.Equal(new[] { "VideoControl #videoControl: Pause() at 0 s", "VideoControl #videoControl: Position = 1.5 s", "VideoControl #videoControl: Play() at 1.5 s" }, Output);
            Clock.Advance(500);
            // The highlighter may show the same bitmap, so it is excluded; the overlay sits at the
            // block's 10,20 corner.
            var overlay = page.program.programcanvas.Children.OfType<Image>().Single(i => i.Source == glow && i != page.program.highlighter);
            Assert.Equal(10, Canvas.GetLeft(overlay));
            Assert.Equal(20, Canvas.GetTop(overlay));
            // 500 + 1100 = 1600 ms of play from 1.5 s reaches at most 3.1 s, past the 3 s stop, so
            // the video must have paused at its end within that tenth.
            Clock.Advance(1100);
            Assert.Equal(MediaElementState.Paused, page.videoControl.State);
            Assert.InRange(page.videoControl.Position.TotalSeconds, 3.0, 3.1);
            Assert.True(page.program.doHighlighting);

            // A later lesson with a glow per block shows each block's own glow.
            var own = FakeGuide.Bitmap(20, 20);
            blocks = new Collection<BlockElement> { Block(1, 10, 20, 30, 40, 1.5, 3, glow: "a.png"), Block(2, 100, 100, 20, 20, 4, 5, glow: "b.png") };
            page.Init(PluginType.ProgramAnimation, Picture(400, 300), new MemoryStream(new byte[100]), blocks, new Dictionary<string, System.Windows.Media.Imaging.BitmapImage> { ["a.png"] = glow, ["b.png"] = own }, 1, 0, 0, "Large");
            Clock.Run();
            // 110,110 hits block 2, whose b.png bitmap differs from block 1's, so the glow is
            // looked up per block.
            Input.Click(page.program.clickCanvas, 110, 110);
            Clock.Advance(500);
            Assert.Contains(page.program.programcanvas.Children.OfType<Image>(), i => i.Source == own);
        }

        [Fact]
        public void AFullSlideIsFittedIntoItsAreaAndTheZoomButtonsStepFromThere()
        {
            Page2.editor = Editor;
            Screen.Width = 400;
            Screen.Height = 300;
            var page = Show(new Page2());
            page.Init(PluginType.ProgramGuide, Picture(800, 600), new Collection<BlockElement>(), null, 1.0, 0, 0, "Full", "");
            Clock.Run();
            var scale = (ScaleTransform)page.program.programcanvas.RenderTransform;
            // The picture overflows its 400 px width by more pixels than its height, but its height by
            // the larger ratio, so the height decides and the whole picture fits.
            Assert.Equal(400, page.program.ContainerWidth);
            Assert.True(page.program.ContainerHeight < 300);
            // The fitted scale is 99 % of the container height over the picture's 600 px height.
            Assert.Equal(page.program.ContainerHeight * 0.99 / 600, scale.ScaleX, 6);
            Assert.True(page.program.getImageOffsetY() >= 0);
            Assert.Equal(Visibility.Visible, page.zoom.zoomInbtn.Visibility);

            // Each zoom in adds 0.01 and each zoom out takes 0.01 off, so two ins and one out
            // leave fitted + 0.01; the normal button returns to the fitted scale, not to 1.
            double fitted = scale.ScaleX;
            Input.Click(page.zoom.zoomInbtn);
            Input.Click(page.zoom.zoomInbtn);
            Assert.Equal(fitted + 0.02, ((ScaleTransform)page.program.programcanvas.RenderTransform).ScaleX, 6);
            Input.Click(page.zoom.zoomOutbtn);
            Assert.Equal(fitted + 0.01, ((ScaleTransform)page.program.programcanvas.RenderTransform).ScaleX, 6);
            Input.Click(page.zoom.zoomNormalbtn);
            Assert.Equal(fitted, ((ScaleTransform)page.program.programcanvas.RenderTransform).ScaleX, 6);

            // A page that leaves the window no longer listens for resizes.
            var content = Application.Current.Host.Content;
            // Resized is read by reflection as a private field of the host content; null after
            // Detach and a clock run means no handler is left on it.
            var resized = content.GetType().GetField("Resized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Screen.Detach(page);
            Clock.Run();
            Assert.Null(resized.GetValue(content));
        }

        [Fact]
        public void TheAppShowsAnEmptyAnimationViewerFillingThePage()
        {
            // Started without Init, the app's root is a ContentControl holding Page1 as wide as
            // the screen, with no program source.
            var app = new App();
            Plugin.Start(app);
            var root = Assert.IsType<ContentControl>(app.RootVisual);
            var page = Assert.IsType<Page1>(root.Content);
            Assert.Equal(Screen.Width, page.ActualWidth);
            Assert.Null(page.program.ProgramSource);
        }
    }
}
