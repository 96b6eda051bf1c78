// The MenuWheel part: the content-pack and project tiles, the captions, and the App shell.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using Lego.Obladex.Prototypes.SL.MenuWheel.Common;
using SilverlightStandIn;
using Xunit;

namespace Tests.MenuWheel
{
    /// <summary>
    /// Each fact works on tiles and captions through the stage's Input, Clock, Report and Output.
    /// Show is used wherever mouse input or timed changes must reach the control.
    /// </summary>
    public class TileTests : Stage
    {
        /// <summary>
        /// Long enough for the content-pack tile to cut it. The project facts add more words so
        /// that the wider project tile cuts it too.
        /// </summary>
        private const string LongTitle = "Driving base with two large motors";

        /// <summary>
        /// Builds a category with no sub-entries and no groups, so only the caption varies between
        /// tiles.
        /// </summary>
        private static WheelCategory Pack(string caption)
        {
            return new WheelCategory(null, null, caption, new List<SubEntry>(), new WheelGroup[0], null, "#FF0000", null, 1);
        }

        [Fact]
        public void LongTitlesAreCutWithDotsToTheTileWidth()
        {
            var pack = (ContentPackControl)new ImageItem(Pack(LongTitle), true, "#FF0000", false).Children[0];
            // title keeps the whole caption while TextBlock shows the cut one. With its dots
            // removed, the cut text must be a prefix of the caption and must fit within 116 px.
            Assert.Equal(LongTitle, pack.title.Text);
            Assert.EndsWith("...", pack.TextBlock.Text);
            Assert.True(pack.TextBlock.ActualWidth <= 116);
            Assert.StartsWith(pack.TextBlock.Text.TrimEnd('.'), LongTitle);

            var project = (ProjectItemControl)new ImageItem(WheelsControlTests.Project(LongTitle + " and a gyro sensor"), false, "", false).Children[0];
            Assert.EndsWith("...", project.TextBlock.Text);
            // The project tile cuts against its own, wider limit of 199 px.
            Assert.True(project.TextBlock.ActualWidth <= 199);

            var shortPack = (ContentPackControl)new ImageItem(Pack("Basics"), true, "#FF0000", false).Children[0];
            // A caption that already fits is shown unchanged, with no dots added.
            Assert.Equal("Basics", shortPack.TextBlock.Text);
        }

        [Fact]
        public void HoveringACutTitleShowsItWholeAndLeavingCutsItAgain()
        {
            var item = Show(new ImageItem(Pack(LongTitle), true, "#FF0000", false));
            var pack = (ContentPackControl)item.Children[0];
            // Keep the cut text so the fact can check that leaving restores exactly this string.
            string cut = pack.TextBlock.Text;

            // After the 200 ms step the whole caption shows, wrapping, on a white background,
            // while the height is still changing.
            Input.Move(pack.TextBlock, new Point(1, 1));
            Clock.Advance(200);
            Assert.Equal(LongTitle, pack.TextBlock.Text);
            Assert.Equal(TextWrapping.Wrap, pack.TextBlock.TextWrapping);
            Assert.Equal(Colors.White, ((SolidColorBrush)pack.cpText.Background).Color);
            // After another 500 ms the height has grown to the measured height of the whole
            // caption at scale 1, compared to 6 decimal places.
            Clock.Advance(500);
            Assert.Equal(TextManipulation.MeasurePixels(LongTitle, 1).Value, pack.TextBlock.Height, 6);

            // After leaving and waiting 500 ms, the same cut string returns and wrapping is turned
            // off again.
            Input.Leave();
            Clock.Advance(500);
            Assert.Equal(cut, pack.TextBlock.Text);
            Assert.Equal(TextWrapping.NoWrap, pack.TextBlock.TextWrapping);

            // Project tiles expand their cut caption on hover in the same way.
            var project = (ProjectItemControl)Show(new ImageItem(WheelsControlTests.Project(LongTitle + " and a gyro sensor"), false, "", false)).Children[0];
            Input.Move(project.TextBlock, new Point(1, 1));
            Clock.Advance(200);
            Assert.Equal(LongTitle + " and a gyro sensor", project.TextBlock.Text);
        }

        [Fact]
        public void SelectionFramesTheTileAndSwapsTheDataloggingLock()
        {
            // The last argument true gives a project tile with the datalogging lock, which starts
            // with the normal cover image.
            var item = new ImageItem(WheelsControlTests.Project("Logger"), false, "", true);
            var tile = (ProjectItemControl)item.Children[0];
            Assert.Equal("images/lock_cover_normal.png", ((System.Windows.Media.Imaging.BitmapImage)tile.dataloggingLocked.Source).UriSource.OriginalString);
            // The selected look is checked once CurState is set to Normal after Selected: a frame
            // stroke of thickness 3 and the selected cover image.
            item.Selected = true;
            item.CurState = MenuItem.State.Normal;
            Assert.Equal(ColorHelper.GetColorFromHex("#4eb0d0"), ((SolidColorBrush)tile.frame.Stroke).Color);
            Assert.Equal(3, tile.frame.StrokeThickness);
            Assert.Equal("images/lock_cover_selected.png", ((System.Windows.Media.Imaging.BitmapImage)tile.dataloggingLocked.Source).UriSource.OriginalString);
        }

        [Fact]
        public void ATileWhosePictureIsMissingShowsThePlaceholder()
        {
            // The picture path leads to no file, so the tile falls back to the placeholder image
            // held in the Lobby assembly.
            var project = new WheelProject("/no/such/picture.png", "P", new List<SubEntry>(), null, "", null, false);
            var tile = (ProjectItemControl)new ImageItem(project, false, "", false).Children[0];
            Assert.Equal("/Lego.Obladex.Prototypes.SL.Lobby;component/images/context_missing.png", ((System.Windows.Media.Imaging.BitmapImage)tile.backgroundimage.Source).UriSource.OriginalString);
        }

        [Fact]
        public void CaptionsLightUpUnderTheMouseAndTurnWhiteWhenSelected()
        {
            // Until hovered, the caption text uses the colour it was given.
            var caption = new CaptionItem(WheelsControlTests.Group("Basics", 1), "#FF8800", false);
            var menu = Show(new MenuControl());
            var wheel = menu.Wheel;
            // The caption goes onto a shown menu's wheel so that mouse input reaches it.
            wheel.setItems(new List<System.Windows.Controls.Panel> { caption });
            var text = (System.Windows.Controls.TextBlock)caption.Children[0];
            Assert.Equal(ColorHelper.GetColorFromHex("#FF8800"), ((SolidColorBrush)text.Foreground).Color);
            // Hovering changes the text colour and sets the hand cursor. Selecting it and then
            // setting the Normal state turns the text white.
            Input.Move(caption, new Point(1, 1));
            Assert.Equal(ColorHelper.GetColorFromHex("#42b0fd"), ((SolidColorBrush)text.Foreground).Color);
            Assert.Equal(System.Windows.Input.Cursors.Hand, caption.Cursor);
            caption.Selected = true;
            caption.CurState = MenuItem.State.Normal;
            Assert.Equal(Colors.White, ((SolidColorBrush)text.Foreground).Color);

            // Arrows light up too, also on a wheel that no one listens to.
            Input.Move(menu._topArrow, new Point(1, 1));
            // The menu's arrows hover-colour too, and passing over both and leaving must report no
            // errors even though no handler is attached.
            Assert.Equal(ColorHelper.GetColorFromHex("#42b0fd"), ((SolidColorBrush)menu._topArrow.Fill).Color);
            Input.Move(menu._botArrow, new Point(1, 1));
            Input.Leave();
            Assert.Empty(Report.Errors);

            // A colour given as a name instead of a "#" hex string leaves the caption in the
            // fallback colour checked below.
            var bad = new CaptionItem(WheelsControlTests.Group("Other", 1), "red", false);
            Assert.Equal(ColorHelper.GetColorFromHex("#606060"), ((SolidColorBrush)((System.Windows.Controls.TextBlock)bad.Children[0]).Foreground).Color);
        }

        [Fact]
        public void TagsAreSplitOnCommasAndRightToLeftIsOnlyRight()
        {
            // "a" appears twice among three tags, so GetTags holds 2. A group with no tags gives
            // null, not an empty list.
            var group = WheelsControlTests.Group("Recent", 0, "a,cmpCaption_OpenRecent,a");
            Assert.True(group.Contains("cmpCaption_OpenRecent"));
            Assert.Equal(2, group.GetTags().Count);
            Assert.Null(WheelsControlTests.Group("None", 0).GetTags());
            // ImagePath is the first two arguments joined as they stand, with no separator added.
            Assert.Equal("P/guide.pdf", new WheelAttachment("P/", "guide.pdf", "d", "c", "1").ImagePath);

            // "RIGHT" and "right" both give right-to-left flow, yet the text alignment stays Left.
            TextDirection.SetTextDirection("RIGHT");
            Assert.Equal(FlowDirection.RightToLeft, TextDirection.GetFlowDirection());
            TextDirection.SetTextDirection("right");
            Assert.Equal(TextAlignment.Left, TextDirection.GetTextAlignment());
            // Setting the direction back to null keeps this shared static setting from carrying
            // into other facts.
            TextDirection.SetTextDirection(null);
        }

        [Fact]
        public void TheAppShowsItsPageAndReportsErrorsToThePage()
        {
            var app = new App();
            // Starting the app makes a MainPage its root visual.
            Plugin.Start(app);
            Assert.IsType<MainPage>(app.RootVisual);
            // Clock.Run lets the report reach the page as exactly one Eval. In the text, the quote
            // becomes an apostrophe, the CR LF pair becomes the two characters \n, and the
            // backslash is doubled: a"b CR LF c\d gives a'b\nc\\d.
            Report.Unhandled(new Exception("a\"b\r\nc\\d"));
            Clock.Run();
            var eval = Assert.Single(Output, o => o.StartsWith("HtmlPage.Window.Eval:"));
            Assert.Contains("Unhandled Error in Silverlight Application a'b\\nc\\\\d", eval);
        }
    }
}
