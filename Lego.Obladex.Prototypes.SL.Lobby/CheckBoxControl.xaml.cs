/*
 * User control whose code-behind only builds its XAML-defined content through InitializeComponent
 * when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public partial class CheckboxControl : UserControl
    {
        public CheckboxControl()
        {
            InitializeComponent();
        }
    }
}
