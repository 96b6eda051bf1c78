/*
 * Named values for plugin kinds, the two row editors, and layout sizes numbered from 1.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
  public enum PluginType
  {
    ProgramAnimation,
    ProgramGuide
  }

  public enum StackArea
  {
    BlockHitArea,
    BlockVideo
  }

  public enum Type
  {
    Large = 1,
    Small = 2,
    Skinny = 3,
    Full = 4,
  }
}
