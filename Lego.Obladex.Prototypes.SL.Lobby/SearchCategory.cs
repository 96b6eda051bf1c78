/*
 * A search category name paired with an integer weight.
 */
namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public struct SearchCategory
    {
        public string categoryName;
        public int weight;
    }
}
