using System.Collections.Generic;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// Serach category structure
    /// </summary>
    public struct CategoryType
    {
        /// <summary>
        /// Public fields on a struct: copies of a CategoryType share the same categoryItems list.
        /// </summary>
        public string categoryType;
        public List<string> categoryItems;

        /// <summary>
        /// initialized with given values
        /// </summary>
        /// <param name="_categorytype"></param>
        /// <param name="_categoryitems"></param>
        public CategoryType(string _categorytype, List<string> _categoryitems)
        {
            this.categoryType = _categorytype;
            this.categoryItems = _categoryitems;
        }
    }
}//namespace ends
