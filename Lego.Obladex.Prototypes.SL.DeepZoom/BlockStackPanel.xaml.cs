/*
 * Code-behind for one editable row holding a hit area's X, Y, width and height as text; the row
 * and its delete button share one name tag, so DynamicStackPanel can match a click to its row.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
  using System.Windows.Controls;

  public partial class BlockStackPanel : UserControl
  {
    public BlockStackPanel()
    {
      
    }

    public BlockStackPanel(BlockHitArea blockHitArea, string name)
    {
      this.InitializeComponent();

      this.Tag = name;
      this.delete_button.Tag = name;
      // With no hit area given, all four boxes start at "0", which SaveBlockStackPanel accepts
      // because only negative sizes are rejected.
      if (blockHitArea != null)
      {
        blockX_text.Text = blockHitArea.blockX.ToString();
        blockY_text.Text = blockHitArea.blockY.ToString();
        blockWidth_text.Text = blockHitArea.blockW.ToString();
        blockHeight_text.Text = blockHitArea.blockH.ToString();
      }
      else
      {
        blockX_text.Text = "0";
        blockY_text.Text = "0";
        blockWidth_text.Text = "0";
        blockHeight_text.Text = "0";
      }
    }
  }
}
