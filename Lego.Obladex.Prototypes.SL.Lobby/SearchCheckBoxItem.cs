using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lego.Obladex.Prototypes.SL.MenuWheel;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// Search checkbox item
    /// </summary>
    public class SearchCheckBoxItem
    {
        /// <summary>
        /// Checkbox value
        /// </summary>
        public string SearchKey { get; set; }

        /// <summary>
        /// check is the Checkbox selected
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// contentpack name
        /// </summary>
        public string ContentPack { get; set; }

        /// <summary>
        /// initialize the member variables with given value
        /// </summary>
        /// <param name="_key"></param>
        /// <param name="_selected"></param>
        /// <param name="_contentpack"></param>
        public SearchCheckBoxItem(string _key, bool _selected, string _contentpack)
        {
            // Plain holder for one filter checkbox; the content pack name ties the checkbox to its
            // pack.
            this.SearchKey = _key;
            this.Selected = _selected;
            this.ContentPack = _contentpack;
        }
    }

    /// <summary>
    /// store content pack item for project search
    /// </summary>
    public class ContentPackItem
    {
        /// <summary>
        /// get contentpack name
        /// </summary>
        public string ContentPack { get; set; }

        /// <summary>
        /// check contentpack is selected
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// checkbox item list
        /// </summary>
        public List<SearchCheckBoxItem> searchItems { get; set; }

        /// <summary>
        /// initialize value with given value
        /// </summary>
        /// <param name="_cpname"></param>
        /// <param name="_selected"></param>
        /// <param name="_searchitems"></param>
        public ContentPackItem(string _cpname, bool _selected, List<SearchCheckBoxItem> _searchitems)
        {
            ContentPack = _cpname;
            Selected = _selected;
            searchItems = _searchitems;
        }

        /// <summary>
        /// clear the contentpack
        /// </summary>
        /// <param name="_contentPack"></param>
        public void Clear(ContentPackItem _contentPack)
        {
            // Clearing selects the pack itself and unchecks every item in it; the argument is not
            // used, and a null searchItems list would throw here.
            this.Selected = true;
            foreach (var searchitem in this.searchItems)
            {
                searchitem.Selected = false;
            }
        }
    }


    /// <summary>
    /// compares wheel projects by caption
    /// </summary>
    class ItemComparerForWheelProjects : IComparer<WheelProject>
    {
        /// <summary>
        /// compares the captions ignoring case
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        int IComparer<WheelProject>.Compare(WheelProject a, WheelProject b)
        {
            // The comparison depends on the current culture, so sort order can change with the
            // user's locale; a null project would throw here.
            return String.Compare(a.Caption, b.Caption, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase);
        }
    }//ItemComparer Class Ends
}//Namespace ends
