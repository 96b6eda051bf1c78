// The DeepZoom part: the authoring panel (main image, video, blocks, save) and the block tree editor.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lego.Obladex.Prototypes.SL.DeepZoom;
using SilverlightStandIn;
using Xunit;

namespace Tests.DeepZoom
{
    public class AuthoringTests : Stage
    {
        /// <summary>
        /// Holds the files a picker can hand back by name. Tests put bytes into guide.Files before
        /// Editor.Prompt returns that name.
        /// </summary>
        private readonly FakeGuide guide = new FakeGuide();
        /// <summary>
        /// Each handler wired in Reader appends one line with the event name and its arguments. A
        /// test can then compare the whole list and so check both the order and the payload of what
        /// the panel raises.
        /// </summary>
        private readonly List<string> events = new List<string>();

        /// <summary>
        /// Builds the authoring panel for the given plugin type and links it to the shared Editor
        /// and guide. It shows the panel and subscribes a logger to every update event before
        /// returning, so events raised during a test are recorded from the first click.
        /// </summary>
        private ProgramControlDataReader Reader(PluginType type)
        {
            var reader = new ProgramControlDataReader();
            reader.Init(type);
            reader.InitX3Editor(Editor, guide);
            Show(reader);
            reader.MainImageUpdated += (name, bytes) => events.Add("MainImageUpdated " + name + " " + bytes.Length);
            reader.VideoUpdated += (name, bytes) => events.Add("VideoUpdated " + name + " " + bytes.Length);
            reader.SlideUpdated += (slideNo, slideType) => events.Add("SlideUpdated " + slideNo + " " + slideType);
            reader.ZoomUpdated += zoom => events.Add("ZoomUpdated " + zoom);
            reader.PositionUpdated += (x, y) => events.Add("PositionUpdated " + x + " " + y);
            reader.ClickTextBlockUpdated += text => events.Add("ClickTextBlockUpdated " + text);
            reader.BlocksUpdated += blocks => events.Add("BlocksUpdated " + string.Join(",", blocks.Select(b => b.Text)));
            reader.SaveData += () => events.Add("SaveData");
            // The highlight upload hands back the name it got and logs nothing, so it never adds a
            // line to events.
            reader.UploadHighlightImage += (name, bytes) => name;
            return reader;
        }

        [Fact]
        public void SavingHandsOnTheNewImageTheFrameAndTheBlocksInOrder()
        {
            // In the expected list, the slide 2, type "Small" and position 5 6 come from these
            // LoadData arguments. The 33 bytes are the length of FakeGuide.Png(200, 100) that the
            // test places under "new.png".
            var reader = Reader(PluginType.ProgramGuide);
            reader.LoadData("main.png", FakeGuide.Bitmap(400, 300), null, null, null, 1, 2, "Small", 5, 6, "");
            guide.Files["new.png"] = FakeGuide.Png(200, 100);
            Editor.Prompt = () => "new.png";

            Input.Click(reader.main_btn);
            Input.Click("btn_mainimage_change");
            Assert.Equal("new.png", ((TextBlock)Input.Find("text_mainimage_filename")).Text);
            // A zoom that is not a number keeps the popup open, with the picked image, until it is mended.
            var zoom = (TextBox)Input.Find("zoomlevel");
            zoom.Text = "big";
            Input.Click("btn_mainimage_save");
            Assert.Contains(Screen.Shown, r => r is ChildWindow);
            Assert.Equal("Please enter valid numbers for the zoom and the position", Plugin.MessagesShown.Last());
            zoom.Text = "1";
            Input.Click("btn_mainimage_save");
            // Entering 3 and pressing add is expected to give three blocks, Block1 to Block3,
            // which BlocksUpdated reports joined by commas.
            Input.Click(reader.blocks_btn);
            ((TextBox)Input.Find("text_blocks")).Text = "3";
            Input.Click("add_button");
            Input.Click("SaveAll_button");
            Input.Click(reader.Save_btn);

            Assert.Equal(new[]
            {
                "MainImageUpdated new.png 33", "SlideUpdated 2 Small", "ZoomUpdated 1", "PositionUpdated 5 6",
                "ClickTextBlockUpdated Click Blocks", "BlocksUpdated Block1,Block2,Block3", "SaveData",
            }, events);
            // Once the zoom is mended and saved, no ChildWindow may remain on screen.
            Assert.DoesNotContain(Screen.Shown, r => r is ChildWindow);
        }

        [Fact]
        public void TheAnimationPanelOffersTheVideoAndSendsNoClickText()
        {
            // With the animation type, the video button must be visible. Changing only the video
            // and saving must raise just VideoUpdated and SaveData, with no click text and no
            // image, slide, zoom or position events.
            var reader = Reader(PluginType.ProgramAnimation);
            reader.LoadData("main.png", FakeGuide.Bitmap(400, 300), null, null, null, 1, 7, "Full", 0, 0, "");
            Assert.Equal(Visibility.Visible, reader.video_btn.Visibility);
            guide.Files["clip.wmv"] = new byte[50];
            Editor.Prompt = () => "clip.wmv";
            Input.Click(reader.video_btn);
            Input.Click("btn_video_change");
            Input.Click("btn_video_save");
            Input.Click(reader.Save_btn);
            Assert.Equal(new[] { "VideoUpdated clip.wmv 50", "SaveData" }, events);
        }

        [Fact]
        public void TheFrameOfTheImagePopupFollowsItsOwnPluginTable()
        {
            var guidePopup = new MainImagePopup(PluginType.ProgramGuide);
            // A second popup of another plugin type is built so that the guide popup's frame sizes
            // are checked after it exists. Slide index 0 with type index 1 must still give a 726
            // by 178 frame.
            new MainImagePopup(PluginType.ProgramAnimation);
            guidePopup.cmbSlideNo.SelectedIndex = 0;
            guidePopup.cmbType.SelectedIndex = 1;
            guidePopup.SetFrame();
            Assert.Equal(726, guidePopup.mainImage.program.Width);
            Assert.Equal(178, guidePopup.mainImage.program.Height);
        }

        [Fact]
        public void TheTreeEditorAddsCopiesPastesAndDeletesBlocks()
        {
            var popup = new BlocksTreePopup(PluginType.ProgramAnimation);
            popup.Show();
            Clock.Run();
            popup.Load(new ObservableCollection<BlockElement> { ViewerTests.Block(1, 0, 0, 10, 10), ViewerTests.Block(2, 0, 0, 10, 10) });
            Clock.Run();
            ObservableCollection<BlockElement> saved = null;
            popup.SaveBlocksData += blocks => saved = blocks;

            // Ids are traced as follows. Block1 is 1 and Block2 is 2. The child added under Block1
            // becomes Block3 with id 3. The Block1 copy pasted at the root gets id 4, and its
            // copied child gets id 5 with Parent_Id 4. Block2 is deleted only after the
            // confirmation message.
            Input.Click("Block1");
            Assert.Equal("1", popup.childid_txt.Text);
            Input.RightClick("Block1");
            Input.Click(popup.AddButton);
            Input.RightClick("Block1");
            Input.Click(popup.CopyButton);
            Input.Click("TreeViewMain");
            Input.RightClick("TreeViewMain");
            Input.Click(popup.PasteButton);
            Input.Click("Block2");
            Input.RightClick("Block2");
            Input.Click(popup.DeleteButton);
            Input.Click("SaveAll_button");

            Assert.Equal(new[] { "Block1", "Block1" }, saved.Select(b => b.Text));
            Assert.Equal(new[] { 1, 4 }, saved.Select(b => b.Id));
            Assert.Equal("Block3", saved[0].Children.Single().Text);
            Assert.Equal(5, saved[1].Children.Single().Id);
            Assert.Equal(4, saved[1].Children.Single().Parent_Id);
            Assert.Contains("Are you sure to delete Block2?", Plugin.MessagesShown);
        }

        [Fact]
        public void ARowDeletedAndAddedAgainKeepsEachRowsOwnDeleteButton()
        {
            var popup = new BlocksTreePopup(PluginType.ProgramAnimation);
            popup.Show();
            Clock.Run();
            popup.Load(new ObservableCollection<BlockElement> { ViewerTests.Block(1, 1, 1, 10, 10) });
            Clock.Run();
            // Selecting Block1 shows one row with X "1". Two rows are then added, and the middle
            // row, rows[1], is deleted. A new row is added, given X 7 and deleted through its own
            // button. Only the first row ("1") and the remaining added row ("0") may be left.
            Input.Click("Block1");
            Input.Click(popup.addrows_button);
            Input.Click(popup.addrows_button);
            var rows = popup.BlockChildStackPanel.Children.Cast<BlockStackPanel>().ToList();
            Input.Click(rows[1].delete_button);
            Input.Click(popup.addrows_button);
            var added = popup.BlockChildStackPanel.Children.Cast<BlockStackPanel>().Last();
            added.blockX_text.Text = "7";
            Input.Click(added.delete_button);
            Assert.Equal(new[] { "1", "0" }, popup.BlockChildStackPanel.Children.Cast<BlockStackPanel>().Select(r => r.blockX_text.Text));
        }

        [Fact]
        public void TheBlockListRoundTripsThroughItsXml()
        {
            // The block carries a hit area of 10, 20, 30, 40 and video positions, plus one child.
            // After Serialize and Deserialize, the text, the width 30, the VideoEnd 3 and the
            // child's text must come back. DeepCopy must also return new block objects, not the
            // same instances.
            var blocks = new ObservableCollection<BlockElement> { ViewerTests.Block(1, 10, 20, 30, 40, 1.5, 3, "hid", "glow.png") };
            blocks[0].Add(ViewerTests.Block(2, 1, 2, 3, 4));
            string xml = XMLSerializer.Serialize(blocks);
            var back = XMLSerializer.Deserialize<Collection<BlockElement>>(xml);
            Assert.Equal("Block1", back[0].Text);
            Assert.Equal(30, back[0].blockHitArea[0].blockW);
            Assert.Equal(3, back[0].videoPosition[0].VideoEnd);
            Assert.Equal("Block2", back[0].Children[0].Text);
            Assert.NotSame(blocks[0], CreateDeepCopy.DeepCopy(blocks)[0]);
        }
    }
}
