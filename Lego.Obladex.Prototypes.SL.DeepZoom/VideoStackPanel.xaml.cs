/*
 * A user control for one video entry that shows its start and end values and holds its name in
 * Tag. The two-argument constructor loads the XAML and stores the name on both the panel and its
 * delete button. It fills the text boxes from videoPosition, or with "0" when videoPosition is
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Lego.Obladex.Prototypes.SL.DeepZoom;
using NationalInstruments;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    public partial class VideoStackPanel : UserControl
    {
        /// <summary>
        /// This constructor does not call InitializeComponent, so it does not create the named
        /// controls.
        /// </summary>
        public VideoStackPanel()
        {
        }
        public VideoStackPanel(BlockVideoPosition videoPosition, string name)
        {
            InitializeComponent();
            this.Tag = name;
            VideoButton_delete.Tag = name;
            if (videoPosition != null)
            {
                videoStart_text.Text = videoPosition.VideoStart.ToString();
                videoEnd_text.Text = videoPosition.VideoEnd.ToString();
            }
            else
            {
                videoStart_text.Text = "0";
                videoEnd_text.Text = "0";
            }
        }
    }
    
}
