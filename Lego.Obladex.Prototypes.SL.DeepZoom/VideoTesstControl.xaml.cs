/*
 * Hosts a video player declared in markup and subscribes to its player state changes, though the
 * handler has no body, so those changes trigger nothing.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    using System.Windows;
    using System.Windows.Controls;
    using NationalInstruments.X3.PluginInterfaces.View;

    public partial class VideoTesstControl : UserControl
    {
        public VideoTesstControl()
        {
            InitializeComponent();

            // The video element exists only after InitializeComponent, so the subscription must
            // come after it.
            video.PlayerStateChanged += video_PlayerStateChanged;
            
        }

        private void video_PlayerStateChanged(object sender, MediaElementStateEventArgs e)
        {

        }
    }
}
