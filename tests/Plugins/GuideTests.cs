// The ProgramGuide and ProgramAnimation parts as the editor's guided help loads them.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lego.Obladex.Prototypes.SL.DeepZoom;
using Lego.Obladex.Prototypes.SL.ProgramAnimation;
using Lego.Obladex.Prototypes.SL.ProgramGuide;
using NationalInstruments.GuidedHelpFramework.Interfaces;
using SilverlightStandIn;
using Tests.DeepZoom;
using Xunit;

namespace Tests.Plugins
{
    /// <summary>
    /// Each fact composes a plug-in against a FakeGuide, which serves media bytes by name and
    /// records reads in Reads, and the stage's Editor, which records calls.
    /// </summary>
    public class GuideTests : Stage
    {
        private readonly FakeGuide guide = new FakeGuide();

        /// <summary>
        /// Produces the serialized block list that the lesson XML carries inside its Blocks
        /// element.
        /// </summary>
        private static string Blocks(params BlockElement[] blocks) { return XMLSerializer.Serialize(new ObservableCollection<BlockElement>(blocks)); }

        /// <summary>
        /// A 400×300 picture, slide 2, and one block whose highlight id the palette call later
        /// reports.
        /// </summary>
        private string GuideLesson()
        {
            guide.Files["guide.png"] = FakeGuide.Png(400, 300);
            return "<ProgramGuidePlugin MainImageFileName=\"guide.png\" ZoomLevel=\"1\" SlideNo=\"2\" SlideType=\"Small\" PositionX=\"0\" PositionY=\"0\" ClickTextBlock=\"Click Blocks\"><Blocks>"
                + Blocks(ViewerTests.Block(1, 10, 20, 30, 40, highlightId: "MoveSteering")) + "</Blocks></ProgramGuidePlugin>";
        }

        /// <summary>
        /// Adds a 100-byte video file and a 30×40 glow picture. The block carries the 1.5 that the
        /// click later seeks to.
        /// </summary>
        private string AnimationLesson()
        {
            guide.Files["guide.png"] = FakeGuide.Png(400, 300);
            guide.Files["clip.wmv"] = new byte[100];
            guide.Files["glow.png"] = FakeGuide.Png(30, 40);
            return "<ProgramAnimationPlugin MainImageFileName=\"guide.png\" VideoFileName=\"clip.wmv\" ZoomLevel=\"1\" SlideNo=\"7\" SlideType=\"Large\" PositionX=\"0\" PositionY=\"0\"><Blocks>"
                + Blocks(ViewerTests.Block(1, 10, 20, 30, 40, 1.5, 3, glow: "glow.png")) + "</Blocks></ProgramAnimationPlugin>";
        }

        [Fact]
        public void EachPluginExportsAControlTypeAndADataTypePairedByItsUniqueId()
        {
            // Single fails unless each assembly exports exactly one control type and one data
            // type. Both carry the same UniqueID, and new data reports version "1.0".
            foreach (var (plugin, id, name) in new[] { (typeof(ProgramGuideControl).Assembly, "ProgramGuidePlugin", "Program Guide"), (typeof(ProgramAnimationControl).Assembly, "ProgramAnimationPlugin", "Program Animation") })
            {
                var lesson = new Lesson(plugin, Editor, guide);
                Assert.Equal(id, lesson.ControlType.UniqueID);
                Assert.Equal(id, lesson.DataType.UniqueID);
                Assert.Equal(name, lesson.ControlType.Value.Name);
                var data = lesson.DataType.Value.CreateData();
                Assert.Equal(id, data.UniqueID);
                Assert.Equal("1.0", data.Version);
            }
        }

        [Fact]
        public void ALessonReadsBackWhatItWritesAndTellsOfEachSetting()
        {
            var data = new ProgramGuideSimpleData();
            var changed = 0;
            var names = new System.Collections.Generic.List<string>();
            data.SimpleDataChanged += (s, e) => changed++;
            ((INotifyPropertyChanged)data).PropertyChanged += (s, e) => names.Add(e.PropertyName);
            // The unknown attribute is ignored. Each known attribute, then Blocks, then
            // ControlLoaded raises PropertyChanged in that order, five changes in all, and the
            // reader stops on X's end element.
            var reader = Lesson.Parse(data, "<X Unknown=\"1\" ClickTextBlock=\"Go\" MainImageFileName=\"a.png\" ZoomLevel=\"1.5\">\n  <Blocks><b/></Blocks>\n</X>");
            Assert.Equal(System.Xml.XmlNodeType.EndElement, reader.NodeType);
            Assert.Equal(new[] { "ClickTextBlock", "MainImageFileName", "ZoomLevel", "Blocks", "ControlLoaded" }, names);
            Assert.Equal(5, changed);
            // Blocks keeps the inner XML as it is rewritten, so <b/> becomes <b />.
            Assert.Equal("<b />", data.Blocks);
            // Generate writes every attribute in a fixed order, not the input's order, with unset
            // ones empty and ClickTextBlock last.
            Assert.Equal("<X MainImageFileName=\"a.png\" ZoomLevel=\"1.5\" SlideNo=\"\" SlideType=\"\" PositionX=\"\" PositionY=\"\" ClickTextBlock=\"Go\"><Blocks><b /></Blocks></X>", Lesson.Generate(data, "X"));

            var fresh = new ProgramAnimationControlSimpleData();
            // New animation data writes empty values and a self-closing Blocks.
            Assert.Equal("<Y MainImageFileName=\"\" VideoFileName=\"\" ZoomLevel=\"\" SlideNo=\"\" SlideType=\"\" PositionX=\"\" PositionY=\"\"><Blocks /></Y>", Lesson.Generate(fresh, "Y"));
        }

        [Fact]
        public void TheDataListsItsMediaFilesTheSameOnEveryCall()
        {
            var guideData = new ProgramGuideSimpleData { MainImageFileName = "guide.png" };
            Assert.Equal(new[] { "guide.png" }, ((IUsesMediaDictionary)guideData).GetFileNameList());

            // The list is the main image, the video, then the glow pictures of the blocks,
            // including the nested child. A block without a glow adds nothing, and a second call
            // returns the same four names.
            var parent = ViewerTests.Block(1, 0, 0, 1, 1, glow: "a.png");
            parent.Add(ViewerTests.Block(2, 0, 0, 1, 1, glow: "b.png"));
            var data = new ProgramAnimationControlSimpleData { MainImageFileName = "m.png", VideoFileName = "v.wmv", Blocks = Blocks(parent, ViewerTests.Block(3, 0, 0, 1, 1)) };
            Assert.Equal(new[] { "m.png", "v.wmv", "a.png", "b.png" }, data.GetFileNameList());
            Assert.Equal(new[] { "m.png", "v.wmv", "a.png", "b.png" }, data.GetFileNameList());
        }

        [Fact]
        public void AGuideLessonShowsItsPictureAndAClickedBlockIsMarkedInThePalette()
        {
            // Opening reads guide.png through the guide, and the program takes its width of 400
            // from it.
            var control = new Lesson(typeof(ProgramGuideControl).Assembly, Editor, guide).Open<ProgramGuideControl>(GuideLesson());
            Assert.Contains("guide.png", guide.Reads);
            Assert.Equal(400, control.progGuide.program.ImgWidth);
            Assert.Equal("Click Blocks", control.progGuide.program.clickTextBlock.Text);
            // A click inside the block asks the editor to highlight that block's id in the
            // palette.
            Input.Click(control.progGuide.program.clickCanvas, 25, 35);
            Assert.Equal(new[] { "HighlightBlockInPalette(MoveSteering)" }, Editor.Calls);
        }

        [Fact]
        public void AnAnimationLessonPlaysTheClickedBlocksRange()
        {
            var control = new Lesson(typeof(ProgramAnimationControl).Assembly, Editor, guide).Open<ProgramAnimationControl>(AnimationLesson());
            // The click seeks the video to 1.5 s and plays it. After 600 ms a glow image other
            // than the highlighter is visible, and 1000 ms later the video has paused.
            Input.Click(control.Page1.program.clickCanvas, 25, 35);
            Assert.Equal(System.TimeSpan.FromSeconds(1.5), control.Page1.videoControl.Position);
            Assert.Equal(System.Windows.Media.MediaElementState.Playing, control.Page1.videoControl.State);
            Clock.Advance(600);
            Assert.Contains(control.Page1.program.programcanvas.Children.OfType<Image>(), i => i != control.Page1.program.highlighter && i.Source != null && i.Visibility == Visibility.Visible);
            Clock.Advance(1000);
            Assert.Equal(System.Windows.Media.MediaElementState.Paused, control.Page1.videoControl.State);
        }

        [Fact]
        public void EditModeShowsTheAuthoringPanelOnlyWhenTheEditorAllowsIt()
        {
            var lesson = new Lesson(typeof(ProgramGuideControl).Assembly, Editor, guide);
            var control = lesson.Open<ProgramGuideControl>();
            // Clock.Run lets each visual-state change finish. When the editor is not editable,
            // asking for edit mode ends in ViewMode.
            control.SetMode(false);
            Clock.Run();
            Assert.Equal("ViewMode", control.ModeStates.CurrentState.Name);
            Assert.Equal(Visibility.Collapsed, control.editGrid.Visibility);
            control.SetMode(true);
            Clock.Run();
            Assert.Equal("EditMode", control.ModeStates.CurrentState.Name);
            Assert.Equal(Visibility.Visible, control.editGrid.Visibility);
            Editor.Editable = false;
            control.SetMode(true);
            Clock.Run();
            Assert.Equal("ViewMode", control.ModeStates.CurrentState.Name);

            // A control built directly, without imports, enters no state when asked for edit mode.
            var unimported = new ProgramGuideControl();
            Show(unimported);
            unimported.SetMode(true);
            Assert.Null(unimported.ModeStates.CurrentState);
        }

        [Fact]
        public void AuthoringANewImageAndBlocksRebuildsTheLesson()
        {
            var lesson = new Lesson(typeof(ProgramGuideControl).Assembly, Editor, guide);
            var control = lesson.Open<ProgramGuideControl>(GuideLesson());
            guide.Files["new.png"] = FakeGuide.Png(600, 200);
            // The prompt supplies the new picture name. Reads is cleared before the final save, so
            // the later Reads check shows that saving reloaded new.png.
            Editor.Prompt = () => "new.png";
            Input.Click(control.DataReader.main_btn);
            Input.Click("btn_mainimage_change");
            Input.Click("btn_mainimage_save");
            Input.Click(control.DataReader.blocks_btn);
            ((TextBox)Input.Find("text_blocks")).Text = "1";
            Input.Click("add_button");
            Input.Click("SaveAll_button");
            guide.Reads.Clear();
            Input.Click(control.DataReader.Save_btn);

            var data = (ProgramGuideSimpleData)lesson.Data;
            Assert.Equal("new.png", data.MainImageFileName);
            // SlideNo stays "2", and the one new block joins the existing one to make 2.
            Assert.Equal("2", data.SlideNo);
            Assert.Equal(2, XMLSerializer.Deserialize<Collection<BlockElement>>(data.Blocks).Count);
            Assert.Contains("new.png", guide.Reads);
            Assert.Equal(600, control.progGuide.program.ImgWidth);
        }

        [Fact]
        public void SavingWithoutAnImageOrBlocksSaysWhatIsMissing()
        {
            var guideControl = new Lesson(typeof(ProgramGuideControl).Assembly, Editor, guide).Open<ProgramGuideControl>();
            Input.Click(guideControl.DataReader.Save_btn);
            // The first control is detached before the second lesson opens. The two messages must
            // match exactly, trailing spaces included, in the order shown.
            Screen.Detach(guideControl);
            var animation = new Lesson(typeof(ProgramAnimationControl).Assembly, Editor, guide);
            var animationControl = animation.Open<ProgramAnimationControl>();
            Input.Click(animationControl.DataReader.Save_btn);
            Assert.Equal(new[] { "Data entry incomplete: Main Image - empty Blocks - empty  ", "Data entry incomplete: Main Image - empty Video file - empty Blocks - empty  " }, Plugin.MessagesShown);
        }
    }
}
