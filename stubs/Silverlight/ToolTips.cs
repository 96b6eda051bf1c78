// Stand-in for the third-party Silverlight.Controls.ToolTips.ToolTip: a tool tip that sits in the
// page like any control; its owner shows and hides it and sets its content.
using System;
using System.Windows.Controls;

namespace Silverlight.Controls.ToolTips
{
    public class ToolTip : ContentControl
    {
        /// <summary>How long the pointer rests before the tip shows.</summary>
        public TimeSpan InitialDelay { get; set; }

        /// <summary>How long the tip stays shown.</summary>
        public TimeSpan DisplayTime { get; set; }
    }
}
