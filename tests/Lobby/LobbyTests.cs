// The LobbyPlugin and Lobby parts: the lobby as the editor starts it, over content packs and project archives on disk.
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Lego.Obladex.Prototypes.SL.Lobby;
using SilverlightStandIn;
using Xunit;

namespace Tests.Lobby
{
    /// <summary>
    /// Fills an editor resource folder with two content packs and their project archives, starts
    /// the lobby through MEF and drives it with keys, clicks and the clock. The tests read the
    /// wheels, the context panel and the editor's recorded calls. Keys waits 400 ms per key, and
    /// the context panel follows only after a further delay, hence the 650 ms advances. A restart
    /// within one process goes through Reset, which detaches the page and clears the static editor
    /// and cache so the next Start reads packs and cache files afresh.
    /// </summary>
    public class LobbyTests : LobbyStage
    {
        /// <summary>Two packs: the lighter one is written second, so the wheel must sort by weight. A project and a
        /// group come without a preview.</summary>
        private void Fill()
        {
            // Pack A weighs 2 and is written before B, which weighs 1. Its Projects group has a
            // project with the preview removed, and its Experiments group carries a datalogging
            // element.
            string a = PackFolder("A"), b = PackFolder("B");
            Pack("A", "Design Engineering", 2,
                Category("Projects", Project(a, "P4.zip", "Robot Arm", Tags("HW_Hardware_Medium Motor")).Replace("<preview/>", "")) +
                Category("Experiments", Project(a, "P6.zip", "Temperature", Tags("HW_Hardware_Sensor")), "<datalogging/>"),
                Tags("CP_Content Packs_Design Engineering"), color: "#0088FF", background: "bg2.png");
            // In B, Start holds a New.zip without an archive that is tagged with the programming
            // caption, Teachers carries a teacherVersion tag, and Recent has an open-recent
            // caption tag and no preview.
            Pack("B", "Robot Educator", 1,
                Category("Basics", Project(b, "P1.zip", "Straight Move", Tags("HW_Hardware_Large Motor")) + Project(b, "P2.zip", "Stop at Line", Tags("HW_Hardware_Color Sensor"))) +
                Category("Start", Project(b, "New.zip", null, Tags("cmpCaption_Programming"))) +
                Category("Teachers", "", Tags("teacherVersion_true")) +
                Category("Recent", "", Tags("cmpCaption_OpenRecent")).Replace("<preview><title>Recent</title><description>About Recent</description></preview>", ""),
                Tags("CP_Content Packs_Robot Educator"));
        }

        [Fact]
        public void Editor_start_fills_the_wheels_from_packs_and_archives()
        {
            Fill();
            Start();
            Assert.Equal(new[] { "Robot Educator", "Design Engineering" }, Wheel(0));
            // Without the teacher flag, the Teachers group is left out of the group wheel.
            Assert.Equal(new[] { "Basics", "Start", "Recent" }, Wheel(1));
            Assert.Equal(new[] { "Straight Move", "Stop at Line" }, Wheel(2));
            // The count shows the first of the two Basics projects selected.
            Assert.Equal("1/2", Page.wheelsCtl.projectCount.Text);
        }

        [Fact]
        public void Teacher_build_sees_teacher_and_datalogging_groups()
        {
            Fill();
            Editor.Teacher = true;
            Start();
            Assert.Equal(new[] { "Basics", "Start", "Teachers", "Recent" }, Wheel(1));
            // Two lefts go from the project wheel to the pack wheel, Down picks Design
            // Engineering, and Right returns to its groups.
            Keys(Key.Left, Key.Left, Key.Down, Key.Right);
            Assert.Equal(new[] { "Projects", "Experiments" }, Wheel(1));
        }

        [Fact]
        public void Extracted_assets_are_reused_on_the_next_run_and_pruned_with_their_pack()
        {
            Fill();
            Start();
            string lut = File.ReadAllText(Cache + "tempfiles.lut");
            // Each extracted entry is keyed by archive name, three dashes and entry name; a
            // pack.xml without a version element is recorded as 1.0.0.
            Assert.Contains("P4.zip---___ProjectTitle,", lut);
            Assert.Contains("B" + Path.DirectorySeparatorChar + "pack.xml,1.0.0", File.ReadAllText(Cache + "packversion.lut"));
            var assets = Directory.GetFiles(Cache + "AssetsCache").OrderBy(f => f).ToArray();

            Reset();
            Start();
            // An unchanged lut after the restart shows that nothing was extracted again.
            Assert.Equal(lut, File.ReadAllText(Cache + "tempfiles.lut"));
            Assert.Equal(new[] { "Straight Move", "Stop at Line" }, Wheel(2));

            Directory.Delete(PackFolder("A"), true);
            Reset();
            Start();
            Assert.DoesNotContain("P4.zip", File.ReadAllText(Cache + "tempfiles.lut"));
            Assert.DoesNotContain("A" + Path.DirectorySeparatorChar + "pack.xml", File.ReadAllText(Cache + "packversion.lut"));
            // With pack A's folder gone, its lines leave both luts and four fewer asset files
            // remain.
            Assert.Equal(assets.Length - 4, Directory.GetFiles(Cache + "AssetsCache").Length);
        }

        [Fact]
        public void A_new_pack_version_extracts_again()
        {
            Fill();
            Start();
            string before = File.ReadAllText(Cache + "tempfiles.lut");
            string pack = Path.Combine(PackFolder("B"), "pack.xml");
            // Only B gains a version, so B's P1 line changes while A's P4 line stays as it was.
            File.WriteAllText(pack, File.ReadAllText(pack).Replace("<weight>", "<version>2.0</version><weight>"));
            Reset();
            Start();
            string after = File.ReadAllText(Cache + "tempfiles.lut");
            Assert.NotEqual(before.Split('\n').First(l => l.Contains("P1.zip---___ProjectTitle")), after.Split('\n').First(l => l.Contains("P1.zip---___ProjectTitle")));
            Assert.Equal(before.Split('\n').First(l => l.Contains("P4.zip---___ProjectTitle")), after.Split('\n').First(l => l.Contains("P4.zip---___ProjectTitle")));
        }

        /// <summary>A second start in the same process, as the editor does after a restart.</summary>
        private void Reset()
        {
            // Clears the same two static fields the stage constructor clears, so Start builds a
            // new editor wrapper and cache manager.
            Screen.Detach(Page);
            typeof(X3EditorWrapper).GetField("X3Editor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            typeof(CacheManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void Keys_clicks_and_the_mouse_wheel_move_the_selection_and_the_panel_follows()
        {
            Fill();
            Start();
            Keys(Key.Down);
            // Right after the key, the panel still shows the old item.
            Assert.NotEqual("Stop at Line", Page.contextPanel.itemCaption.Text);
            Clock.Advance(650);
            Assert.Equal("Stop at Line", Page.contextPanel.itemCaption.Text);
            Assert.Equal("Stop at Line tutorial", Page.contextPanel.itemDescription.Text);
            Assert.Equal(Visibility.Visible, Page.contextPanel.open.Visibility);

            // Left moves to the group wheel and Down selects Start; a group shows no open button.
            Keys(Key.Left, Key.Down);
            Clock.Advance(650);
            Assert.Equal("Start", Page.contextPanel.itemCaption.Text);
            Assert.Equal(Visibility.Collapsed, Page.contextPanel.open.Visibility);

            // A group without a preview leaves the panel as it was.
            Keys(Key.Down);
            Clock.Advance(650);
            Assert.Equal("Start", Page.contextPanel.itemCaption.Text);

            // Back on the packs the project wheel fades out; it comes back with the groups.
            Keys(Key.Left);
            Assert.Equal(0, Page.wheelsCtl.GetWheel(2).Opacity);
            Keys(Key.Right);
            Assert.Equal(1, Page.wheelsCtl.GetWheel(2).Opacity);

            // From Recent, two Ups reach Basics and Right returns to its projects; a wheel step of
            // -120 over the project panel moves one item down.
            Keys(Key.Up, Key.Up, Key.Right);
            Input.Click("Straight Move");
            Input.Wheel("panel3Control", -120);
            Clock.Advance(650);
            Assert.Equal("Stop at Line", Page.contextPanel.itemCaption.Text);
            // The project wheels refilled on the way listen for no more frames.
            Assert.False(System.Windows.Media.CompositionTarget.HasSubscribers);
        }

        [Fact]
        public void Enter_asks_the_editor_once_after_its_delay_and_the_page_is_free_again_when_shown_anew()
        {
            Fill();
            Start();
            // P2's archive is deleted after the lobby has loaded, so its entry still shows.
            File.Delete(Path.Combine(PackFolder("B"), "Projects", "P2.zip"));
            Input.Key(Key.Enter);
            // Nothing is called before the delay, and then exactly one call is made, for the
            // selected first project P1.
            Clock.Advance(600);
            Assert.Empty(Editor.Calls);
            Clock.Advance(1000);
            Assert.Equal(new[] { "CreateNewProjectFromTemplate(" + Path.Combine(PackFolder("B"), "Projects", "P1.zip") + ")" }, Editor.Calls);
            Assert.True(Page.indicator.IsBusy);
            Keys(Key.Down);
            // Detaching and showing the page again clears the busy indicator.
            Screen.Detach(Page);
            Clock.Run();
            Show(Page);
            Assert.False(Page.indicator.IsBusy);

            // A project whose file is gone opens nothing, and the lobby takes keys again.
            Keys(Key.Down, Key.Enter);
            Clock.Advance(1500);
            Assert.Single(Editor.Calls);
            Assert.False(Page.indicator.IsBusy);

            // Start's New.zip carries the programming caption tag, so Enter asks for a new
            // programming project instead of a template.
            Keys(Key.Left, Key.Down, Key.Right, Key.Enter);
            Clock.Advance(1500);
            Assert.Equal("CreateNewProgrammingProject()", Editor.Calls.Last());
        }

        [Fact]
        public void The_recent_group_lists_the_recent_files_that_exist_and_opens_them_in_place()
        {
            Fill();
            // The existing archive is listed under its file name up to the first dot, not under
            // its archive title; Gone.zip does not exist and is left out.
            Editor.Recent.Add(Archive(Path.Combine(Temp, "mine", "MyRobot.v2.zip"), "ignored"));
            Editor.Recent.Add(Path.Combine(Temp, "mine", "Gone.zip"));
            Start();
            Keys(Key.Left, Key.Down, Key.Down, Key.Right);
            Assert.Equal(new[] { "MyRobot" }, Wheel(2));
            // recentfiles.lut lists files made for the recent entries; Enter opens the original
            // path, and Editor.Exit deletes each listed file.
            string[] temps = File.ReadAllLines(Cache + "recentfiles.lut");
            Assert.NotEmpty(temps);
            Keys(Key.Enter);
            Clock.Advance(1500);
            Assert.Equal(new[] { "OpenProject(" + Editor.Recent[0] + ")" }, Editor.Calls);

            Editor.Exit();
            Assert.DoesNotContain(temps, File.Exists);
        }

        [Fact]
        public void Teacher_build_without_datalogging_shows_the_curtain_and_opens_nothing_there()
        {
            Fill();
            Editor.Teacher = true;
            Start();
            Assert.Equal(Visibility.Collapsed, Page.dataloggingCurtain.Visibility);
            // Experiments is the group with the datalogging element; selecting it shows the
            // curtain with the FeatureNotSupported text from lobby.xml.
            Keys(Key.Left, Key.Left, Key.Down, Key.Right, Key.Down);
            Clock.Advance(1000);
            Assert.Equal(Visibility.Visible, Page.dataloggingCurtain.Visibility);
            Assert.Equal("Not here", Page.dataloggingCurtain.dropdownText.Text);
            // Enter behind the curtain calls nothing, while its info button opens the UpgradeUrl
            // from lobby.xml.
            Keys(Key.Right, Key.Enter);
            Clock.Advance(1500);
            Assert.Empty(Editor.Calls);
            Input.Click(Page.dataloggingCurtain.info);
            Assert.Equal(new[] { "OpenUrl(http://upgrade.example/)" }, Editor.Calls);

            // Back on Projects, the curtain hides again.
            Keys(Key.Left, Key.Up);
            Clock.Advance(1000);
            Assert.Equal(Visibility.Collapsed, Page.dataloggingCurtain.Visibility);
        }

        [Fact]
        public void Right_to_left_text_turns_the_layout_and_the_keys()
        {
            Fill();
            // RIGHT rewrites lobby.xml before Start, and the keys are mirrored: Right moves to the
            // group wheel and Left moves back to the projects.
            Lobby("RIGHT", "<View>Vue</View>");
            Start();
            Assert.Equal(FlowDirection.RightToLeft, Page.LayoutRoot.FlowDirection);
            Keys(Key.Right);
            Clock.Advance(650);
            Assert.Equal("Basics", Page.contextPanel.itemCaption.Text);
            Keys(Key.Left);
            Clock.Advance(650);
            Assert.Equal("Straight Move", Page.contextPanel.itemCaption.Text);
            Input.Move(Page.viewbtn, new Point(1, 1));
            Assert.Equal("Vue", Page.viewTooltip.Content);
        }

        [Fact]
        public void Moving_between_packs_crossfades_the_background_and_follows_each_toggle_colour()
        {
            Fill();
            // Pack C has an empty toggle colour and the default bg.png, the same background name
            // as pack B.
            Pack("C", "Same Background", 3, Category("Other", ""), color: "");
            Start();
            Keys(Key.Left, Key.Left, Key.Down);
            Clock.Advance(600);
            // After each move, the crossfade has ended with bgimage1 fully opaque, also when
            // returning to a pack shown before.
            Assert.Equal(1.0, Page.bgimage1.Opacity);
            Assert.NotNull(Page.bgimage1.Source);
            Keys(Key.Up);
            Clock.Advance(600);
            Keys(Key.Down);
            Clock.Advance(600);
            Assert.Equal(1.0, Page.bgimage1.Opacity);
            // Pack A's colour gives the light separator, and pack C's empty colour gives the plain
            // one right after the key.
            Assert.Equal("images/topLight.png", ((BitmapImage)Page.wheelsCtl.seperator.topSeperator.Source).UriSource.ToString());
            Keys(Key.Down);
            Assert.Equal("images/top.png", ((BitmapImage)Page.wheelsCtl.seperator.topSeperator.Source).UriSource.ToString());
        }
    }
}
