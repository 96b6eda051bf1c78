// The Lobby part's search view, entered from the lobby the editor started.
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lego.Obladex.Prototypes.SL.Lobby;
using SilverlightStandIn;
using Xunit;

namespace Tests.Lobby
{
    /// <summary>
    /// Enters the search view from a lobby started through MEF and checks which tagged projects it
    /// lists and how the pack and tag check boxes narrow them. Results come from the search panel's
    /// wheel, and check boxes are read only when shown and inside the given list. AssertLoadState
    /// is the baseline the view returns to after Clear all: building instructions hidden, untagged
    /// packs and special entries absent, and results in alphabetical order.
    /// </summary>
    public class SearchTests : LobbyStage
    {
        private SearchControl Search { get { return Page.searchoptions; } }

        /// <summary>Two tagged packs, a special entry that is no search result, and a pack without a pack tag.</summary>
        private void Fill(string guide = "<attachments><attachment src=\"docs/guide10.pdf\" desc=\"Guide 10\" index=\"10\"/><attachment src=\"docs/guide2.pdf\" desc=\"Guide 2\" index=\"2\"/></attachments>")
        {
            // P1 carries attachments indexed 10 then 2, P3 is a building instruction, New.zip has
            // no archive and a caption tag, and pack C has no content-pack tag.
            string a = PackFolder("A"), b = PackFolder("B"), c = PackFolder("C");
            Pack("A", "Robot Educator", 1, Category("Basics",
                Project(a, "P1.zip", "Straight Move", Tags("HW_Hardware_Large Motor", "SW_Software_Move Steering"), guide) +
                Project(a, "P2.zip", "Stop at Line", Tags("HW_Hardware_Color Sensor", "HW_Hardware_Large Motor", "SW_Software_Wait")) +
                Project(a, "P3.zip", "Driving Base", Tags("BI_Building Instructions_Driving Base", "HW_Hardware_Large Motor")) +
                Project(a, "New.zip", null, Tags("cmpCaption_Programming"))),
                Tags("CP_Content Packs_Robot Educator"));
            Pack("B", "Design Engineering", 2, Category("Projects",
                Project(b, "P4.zip", "Robot Arm", Tags("HW_Hardware_Medium Motor", "SW_Software_Loop")) +
                Project(b, "P5.zip", "Sorter", Tags("HW_Hardware_Color Sensor", "SW_Software_Switch"))),
                Tags("CP_Content Packs_Design Engineering"));
            Pack("C", "Untagged", 3, Category("Other", Project(c, "P7.zip", "Hidden", Tags("HW_Hardware_Large Motor"))));
        }

        private void Enter()
        {
            Start();
            Input.Click(Page.searchbtn);
            Clock.Run();
        }

        private string[] Results { get { return Captions(Search.searchPanel.Wheel); } }

        private string[] Boxes(ItemsControl list)
        {
            // Keeps the shown check boxes whose FrameworkElement parent chain reaches the list and
            // returns their labels.
            return Input.ShownElements().OfType<CheckBox>().Where(box => IsIn(box, list)).Select(box => (string)box.Content).ToArray();
        }

        private static bool IsIn(UIElement element, UIElement ancestor)
        {
            // The walk ends at the first parent that is not a FrameworkElement.
            for (var e = element as FrameworkElement; e != null; e = e.Parent as FrameworkElement)
                if (e == ancestor)
                    return true;
            return false;
        }

        private void AssertLoadState()
        {
            // Driving Base is absent because building instructions start hidden, and Hidden from
            // pack C and the New entry never appear. Large Motor counts 2, for P1 and P2 but not
            // P3.
            Assert.Equal(new[] { "Robot Arm", "Sorter", "Stop at Line", "Straight Move" }, Results);
            Assert.Equal("4", Search.projectCount.Text);
            Assert.Equal(new[] { "Design Engineering(2)", "Robot Educator(2)" }, Boxes(Search.lstcontentpack));
            Assert.Equal(new[] { "Color Sensor(2)", "Large Motor(2)", "Medium Motor(1)", "Loop(1)", "Move Steering(1)", "Switch(1)", "Wait(1)" }, Boxes(Search.SearchTree));
        }

        [Fact]
        public void The_search_button_swaps_the_wheels_for_every_tagged_project_and_back()
        {
            Fill();
            Enter();
            // The search button hides the wheels and shows the search control, and the view button
            // swaps them back.
            Assert.Equal(Visibility.Collapsed, Page.wheelsCtl.WheelVisibility());
            Assert.Equal(Visibility.Visible, Search.Visibility);
            AssertLoadState();
            Assert.Equal("Building Instructions", Search.BuildingTree.Header);
            Assert.Equal("Content Packs", Search.contentpack.Text);

            Input.Click(Page.viewbtn);
            Assert.Equal(Visibility.Visible, Page.wheelsCtl.WheelVisibility());
            Assert.Equal(Visibility.Collapsed, Search.Visibility);
        }

        [Fact]
        public void Packs_and_tags_narrow_the_results_and_clear_all_restores_them()
        {
            Fill();
            Enter();
            // Checking a pack removes its projects and its tags, such as Medium Motor; checking it
            // again restores them.
            Input.Check("Design Engineering(2)");
            Assert.Equal(new[] { "Stop at Line", "Straight Move" }, Results);
            Assert.DoesNotContain("Medium Motor(1)", Boxes(Search.SearchTree));
            Input.Check("Design Engineering(2)");

            Input.Check("Large Motor(2)");
            Assert.Equal(new[] { "Stop at Line", "Straight Move" }, Results);
            // The tag boxes now list only tags of the remaining results, while the checked box
            // keeps its label.
            Assert.Equal(new[] { "Color Sensor(1)", "Large Motor(2)", "Move Steering(1)", "Wait(1)" }, Boxes(Search.SearchTree));
            // A second tag narrows further, since only Stop at Line has both.
            Input.Check("Color Sensor(1)");
            Assert.Equal(new[] { "Stop at Line" }, Results);
            Assert.Equal("1", Search.projectCount.Text);

            Input.Click(Search.clearall);
            AssertLoadState();
        }

        [Fact]
        public void Show_lists_only_building_instructions_and_hide_the_others()
        {
            Fill();
            Enter();
            // Show only lists building instructions alone and recounts packs and tags for them;
            // Clear all turns Hide back on and Show off.
            Input.Check("Showonly");
            Assert.Equal(new[] { "Driving Base" }, Results);
            Assert.Equal(new[] { "Design Engineering(0)", "Robot Educator(1)" }, Boxes(Search.lstcontentpack));
            Assert.Equal(new[] { "Large Motor(1)" }, Boxes(Search.SearchTree));
            Input.Click(Search.clearall);
            Assert.Equal(new[] { false, true }, new[] { Search.Showonly.IsChecked.Value, Search.Hideonly.IsChecked.Value });
            AssertLoadState();
        }

        [Fact]
        public void A_chosen_result_shows_its_details_and_links_in_number_order_and_opens_after_its_delay()
        {
            Fill();
            Enter();
            // After four Downs, the last of four results is selected and the bottom arrow dims to
            // 0.3.
            Keys(Key.Down, Key.Down, Key.Down, Key.Down);
            Assert.Equal("4/4", Search.projectCount.Text);
            Assert.Equal(0.3, Search.searchPanel._botArrow.Opacity);
            Clock.Advance(650);
            Assert.Equal("Straight Move", Search.contextPanel.itemCaption.Text);
            Assert.Equal("Straight Move tutorial", Search.contextPanel.itemDescription.Text);
            var links = Search.contextPanel.itemLink.Children.Cast<PDFLinkControl>().ToList();
            // Links are sorted by their index as numbers, 2 before 10, not as text.
            Assert.Equal(new[] { "Guide 2", "Guide 10" }, links.Select(l => l.TextBlock.Text));
            Input.Click(links[0].HyperlinkButton);
            // The pdf path is resolved from the pack folder.
            Assert.Equal(new[] { "OpenPdf(" + Path.Combine(PackFolder("A"), "docs", "guide2.pdf") + ")" }, Editor.Calls);

            Input.Key(Key.Enter);
            Clock.Advance(1000);
            // Straight Move is P1, opened as a template after the 1000 ms delay.
            Assert.Equal("CreateNewProjectFromTemplate(" + Path.Combine(PackFolder("A"), "Projects", "P1.zip") + ")", Editor.Calls.Last());
        }

        [Fact]
        public void Enter_with_no_result_does_nothing()
        {
            Fill();
            Enter();
            // Checking both packs removes every result, so Enter has nothing to open.
            Input.Check("Design Engineering(2)");
            Input.Check("Robot Educator(2)");
            Assert.Empty(Results);
            Input.Key(Key.Enter);
            Clock.Advance(1500);
            Assert.Empty(Editor.Calls);
        }

        [Fact]
        public void Merged_counts_keep_the_digits_of_a_label()
        {
            string a = PackFolder("A"), b = PackFolder("B");
            Pack("A", "Robot Educator", 1, Category("Basics",
                Project(a, "P1.zip", "One", Tags("HW_Hardware_Large Motor", "HW_Hardware_Brick1")) +
                Project(a, "P2.zip", "Two", Tags("HW_Hardware_Brick1"))), Tags("CP_Content Packs_Robot Educator"));
            Pack("B", "Design Engineering", 2, Category("Projects",
                Project(b, "P4.zip", "Four", Tags("HW_Hardware_Large Motor", "HW_Hardware_Brick1"))), Tags("CP_Content Packs_Design Engineering"));
            Enter();
            // Only One and Four keep Large Motor, and both have Brick1, so its label keeps the 1
            // of its name before the count 2.
            Input.Check("Large Motor(2)");
            Assert.Equal(new[] { "Brick1(2)", "Large Motor(2)" }, Boxes(Search.SearchTree));
        }

        [Fact]
        public void A_missing_video_leaves_the_picture_shown()
        {
            string a = PackFolder("A");
            // The archive's ___LinkProjectVideo entry is empty, so the panel keeps the picture and
            // hides the video.
            Archive(Path.Combine(a, "Projects", "V.zip"), "Film", ("___LinkProjectVideo", Text("")));
            Pack("A", "Robot Educator", 1, Category("Basics",
                "<Project><projectPath>Projects/V.zip</projectPath><preview/>" + Tags("HW_Hardware_Large Motor") + "</Project>"), Tags("CP_Content Packs_Robot Educator"));
            Enter();
            Keys(Key.Down);
            Clock.Advance(650);
            Assert.Equal(Visibility.Collapsed, Search.contextPanel.itemVideo.Visibility);
            Assert.Equal(Visibility.Visible, Search.contextPanel.itemImage.Visibility);
        }
    }
}
