/*
 * Separator made of three parts, top, middle and bottom. Init gives all three the same flow
 * direction so that they mirror together.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
    public partial class WheelSeperatorControl : UserControl
    {
        public WheelSeperatorControl()
        {
            InitializeComponent();
        }

        public void Init(FlowDirection flowdirection)
        {
            topSeperator.FlowDirection = flowdirection;
            middleSeperator.FlowDirection = flowdirection;
            bottomSeperator.FlowDirection = flowdirection;
        }

    }
}
