/*
 * A child window whose only behavior is loading its XAML content in the constructor.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    using NationalInstruments.X3.PluginInterfaces;
    using NationalInstruments.X3.PluginInterfaces.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class VideoPopup : ChildWindow
    {
        public VideoPopup()
        {
            InitializeComponent();
        }
    }
}
