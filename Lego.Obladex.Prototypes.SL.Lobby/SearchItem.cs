using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lego.Obladex.Prototypes.SL.MenuWheel;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// search item structure
    /// </summary>
    public class SearchItem
    {
        /// <summary>
        /// get project item
        /// </summary>
        public WheelProject ProjectItem { get; set; }

        /// <summary>
        /// get contentpack name
        /// </summary>
        public string ContentPack { get; set; }

        /// <summary>
        /// store the category key word and item list
        /// </summary>
        public List<CategoryType> CategoryItems { get; set; }

        /// <summary>
        /// initialized with given values
        /// </summary>
        /// <param name="_projectitem"></param>
        /// <param name="_contentpack"></param>
        /// <param name="_categoryitems"></param>
        public SearchItem(WheelProject _projectitem, string _contentpack, List<CategoryType> _categoryitems)
        {
            // The category list is stored as given, so later changes to that list show up in this
            // item.
            this.ProjectItem = _projectitem;
            this.ContentPack = _contentpack;
            this.CategoryItems = _categoryitems;
        }
    }
}//Namespace ends
