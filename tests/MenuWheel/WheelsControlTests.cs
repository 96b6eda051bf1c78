// The MenuWheel part: the three-wheel menu as the Lobby part fills and drives it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using SilverlightStandIn;
using Xunit;

namespace Tests.MenuWheel
{
    /// <summary>
    /// Each fact gets a fresh, shown WheelsControl. Its four events are logged as strings in events
    /// so that a fact can compare the whole sequence.
    /// </summary>
    public class WheelsControlTests : Stage
    {
        private readonly List<string> events = new List<string>();
        private readonly WheelsControl wheels;

        /// <summary>
        /// A project with one sub-entry and the path "/p/" plus its caption. TileTests builds its
        /// project tiles with it as well.
        /// </summary>
        internal static WheelProject Project(string caption, string tags = null)
        {
            return new WheelProject(null, caption, new List<SubEntry> { new SubEntry(caption, "about " + caption, null, null, null, true, null, null) }, null, "/p/" + caption, tags, false);
        }

        /// <summary>
        /// Projects are named caption + " project " + i, with i counting from 1. A count of 0 gives
        /// an empty array.
        /// </summary>
        internal static WheelGroup Group(string caption, int projects, string tags = null)
        {
            var list = Enumerable.Range(1, projects).Select(i => Project(caption + " project " + i)).ToArray();
            return new WheelGroup(null, caption, new List<SubEntry>(), list, null, tags, false);
        }

        internal static WheelCategory Category(string caption, params WheelGroup[] groups)
        {
            return new WheelCategory(null, null, caption, new List<SubEntry>(), groups, null, "#FF8800", null, 1);
        }

        public WheelsControlTests()
        {
            wheels = Show(new WheelsControl());
            // Log format: kind, wheel index, caption, item index, for example "chosen 1 Sensors
            // 1".
            wheels.WheelItemChosen += (s, w, item, i) => events.Add("chosen " + w + " " + item.Caption + " " + i);
            wheels.WheelItemActivated += (s, w, item, i) => events.Add("activated " + w + " " + item.Caption + " " + i);
            wheels.WheelItemArrowNext += (s, w) => events.Add("next " + w);
            wheels.WheelItemArrowPrev += (s, w) => events.Add("prev " + w);
        }

        /// <summary>Fills the wheels and gives wheels 2 and 3 the settings the lobby gives them.</summary>
        private void Fill()
        {
            // There are two categories, but only the first one's groups and its first group's four
            // projects are loaded into wheels 1 and 2.
            var categories = new[] { Category("Robot Educator", Group("Basics", 4), Group("Sensors", 2)), Category("Design", Group("Arms", 1)) };
            wheels.GetWheel(0).setItems(categories.Select(c => (System.Windows.Controls.Panel)new ImageItem(c, true, c.ToggleColor, false)).ToList());
            var groups = wheels.GetWheel(1);
            // The group wheel's Offset -0.57 and Spacing 43 are the figures the circle fact checks
            // angles against.
            groups.MaxWidth = 390; groups.MinWidth = 390; groups.Offset = -0.57; groups.Spacing = 43; groups.ScalePerspective = 0.5;
            groups.setItems(categories[0].groups.Select(g => (System.Windows.Controls.Panel)new CaptionItem(g, "#FF8800", false)).ToList());
            var projects = wheels.GetWheel(2);
            projects.MaxWidth = 210; projects.Width = 210; projects.Offset = -1.5; projects.Spacing = 12; projects.FadingScaleFactor = 0.22;
            // Sizes and Spaces are comma-separated factor lists given as strings.
            projects.Sizes = " 1.0,0.7,0.2,0.1"; projects.Spaces = "0.1,0.1,0.1,0.07,0.03";
            projects.setItems(categories[0].groups[0].projects.Select(p => (System.Windows.Controls.Panel)new ImageItem(p, false, string.Empty, false)).ToList());
            // Centres the first project. Clock.Run finishes pending layout before the facts
            // measure.
            projects.WheelIndex = 0;
            Clock.Run();
        }

        /// <summary>
        /// The item's top-left corner, in the wheel's coordinates.
        /// </summary>
        private static Point At(UIElement item, UIElement wheel) { return item.TransformToVisual(wheel).Transform(new Point(0, 0)); }

        [Fact]
        public void ProjectsStackAroundTheCentreItemAndFadeWithDistance()
        {
            Fill();
            var wheel = wheels.GetWheel(2);
            var items = wheel.Children.Cast<MenuItem>().ToList();
            // The centre project sits at y 325 and the next ones follow 121 px apart. Opacity
            // falls to 0.78 one place out, and ZIndex steps down from 1000 to 900.
            Assert.Equal(new Point(0, 325), At(items[0], wheel));
            Assert.Equal(446, At(items[1], wheel).Y, 6);
            Assert.Equal(567, At(items[2], wheel).Y, 6);
            Assert.Equal(1, items[0].Opacity);
            Assert.Equal(0.78, items[1].Opacity, 6);
            Assert.Equal(1000, items[0].GetValue(System.Windows.Controls.Canvas.ZIndexProperty));
            Assert.Equal(900, items[1].GetValue(System.Windows.Controls.Canvas.ZIndexProperty));
        }

        [Fact]
        public void GroupsSitOnACircleAndItemsPastAQuarterTurnHide()
        {
            Fill();
            var wheel = wheels.GetWheel(1);
            var items = wheel.Children.Cast<MenuItem>().ToList();
            // Spacing 43 and offset -0.57: item 0 sits at -0.57 rad, item 1 at -0.57 + 2π/43.
            Assert.Equal(-0.57, (double)items[0].GetValue(StraightWheelMenu.AngleProperty), 6);
            Assert.Equal(-0.57 + 2 * System.Math.PI / 43, (double)items[1].GetValue(StraightWheelMenu.AngleProperty), 6);
            var scale = (ScaleTransform)items[0].RenderTransform;
            // Scale is 1 / (0.49·|sin angle| + 0.5). At -0.57 rad, sin ≈ -0.540, giving 1 / 0.764
            // ≈ 1.31.
            Assert.Equal(1 / (0.49 * System.Math.Abs(System.Math.Sin(-0.57)) + 0.5), scale.ScaleX, 6);
            Assert.True(items[0].IsHitTestVisible);
            // The caption takes half of the 390 px column.
            Assert.Equal(195, items[0].HitWidth);

            // Item 0's angle becomes -0.57 - 2.0 = -2.57 rad, past -π/2 ≈ -1.57. It fades to 0 and
            // stops taking hits, while OrgAngle keeps its placement angle.
            wheel.WheelAngle = -2.0;
            Clock.Run();
            Assert.Equal(0, items[0].Opacity);
            Assert.False(items[0].IsHitTestVisible);
            Assert.Equal(-0.57, (double)items[0].GetValue(StraightWheelMenu.OrgAngleProperty), 6);

            // A wheel left at its declared Spacing (10) and Offset (-1.5) places its items by them.
            var plain = new StraightWheelMenu();
            plain.setItems(new List<System.Windows.Controls.Panel> { new CaptionItem(Group("A", 1), "#FF8800", false), new CaptionItem(Group("B", 1), "#FF8800", false) });
            plain.WheelAngle = 0.5;
            // The angle adds WheelAngle to the placement angle: -1.5 + 2π/10 + 0.5 ≈ -0.372.
            Assert.Equal(-1.5 + 2 * System.Math.PI / 10 + 0.5, (double)plain.Children[1].GetValue(StraightWheelMenu.AngleProperty), 6);
        }

        [Fact]
        public void ClicksDoubleClicksArrowsAndTheMouseWheelBecomeWheelEvents()
        {
            Fill();
            var group = (MenuItem)wheels.GetWheel(1).Children[1];
            // A single click chooses and a double click activates. Both report wheel 1 and index
            // 1, the Sensors group.
            Input.Click(group, clickCount: 1);
            Input.Click(group, clickCount: 2);
            Assert.Equal(new[] { "chosen 1 Sensors 1", "activated 1 Sensors 1" }, events);

            events.Clear();
            var packs = wheels.GetWheelControl(0);
            // The top arrow gives prev and the bottom arrow gives next. Once the bottom arrow is
            // dimmed to 0.3, its click adds no event.
            Input.Click(packs._topArrow);
            Input.Click(packs._botArrow);
            packs._botArrow.Opacity = 0.3;
            Input.Click(packs._botArrow);
            // Wheel deltas on panel3Control become prev (positive) or next (negative) for wheel 2.
            Input.Wheel("panel3Control", 120);
            Input.Wheel("panel3Control", -120);
            Assert.Equal(new[] { "prev 0", "next 0", "prev 2", "next 2" }, events);
        }

        [Fact]
        public void CountsArrowsAndHeightFollowTheChosenItem()
        {
            Fill();
            var group = (MenuItem)wheels.GetWheel(1).Children[0];
            // A chosen group shows its project count. A chosen project shows its 1-based place
            // over the total, so index 2 of 4 gives "3/4".
            wheels.updateCounts(1, group);
            Assert.Equal("4", wheels.projectCount.Text);
            var third = (MenuItem)wheels.GetWheel(2).Children[2];
            wheels.updateCounts(2, third);
            Assert.Equal("3/4", wheels.projectCount.Text);

            // With the first group chosen, the top arrow is dimmed to 0.3 and the project wheel
            // stays visible.
            wheels.UpdateArrows(wheels.GetWheelControl(1), group);
            Assert.Equal(0.3, wheels.GetWheelControl(1)._topArrow.Opacity);
            Assert.Equal(Visibility.Visible, wheels.GetWheelControl(2).Visibility);
            // Choosing the second category empties the project wheel and collapses its control.
            wheels.UpdateArrows(wheels.GetWheelControl(0), (MenuItem)wheels.GetWheel(0).Children[1]);
            Assert.Empty(wheels.GetWheel(2).Children);
            Assert.Equal(Visibility.Collapsed, wheels.GetWheelControl(2).Visibility);

            // A height of 600 gives wheels 0 and 2 a MaxHeight of 535, and 100 hides the whole
            // control by setting its opacity to 0.
            wheels.Set_LayoutChanged(600);
            Assert.Equal(535, wheels.GetWheelControl(0).MaxHeight);
            Assert.Equal(535, wheels.GetWheelControl(2).MaxHeight);
            wheels.Set_LayoutChanged(100);
            Assert.Equal(0, wheels.Opacity);
        }

        [Fact]
        public void EachWheelHoldsTheStoryboardsTheLobbyLooksUp()
        {
            // The first three resource sets belong to the wheels. The fourth holds the marker's
            // fade.
            var resources = wheels.GetResources();
            foreach (var wheel in resources.Take(3))
                foreach (var name in new[] { "fadeInPanel", "fadeOutPanel", "AngleAnim", "AngleAnim2", "AngleAnim3" })
                    Assert.True(wheel.Contains(name), name);
            Assert.True(resources[3].Contains("fadeInMarker"));
        }
    }
}
