/*
 * Two-state value for whether building instructions are hidden or shown.
 */
namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public enum BuildingInstructionsStatus
    {
        Hide,
        Show
    }
}
