using System;
using System.Collections.Generic;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// Helper class to sort check box elements by their name without the count.
    /// </summary>
    public class ItemComparerForCheckBoxes : IComparer<SearchListBoxElement>
    {

        int IComparer<SearchListBoxElement>.Compare(SearchListBoxElement a, SearchListBoxElement b)
        {
            // Removes the first occurrence of the count from the name. For example, name "Sensors
            // 12" with count "12" becomes "Sensors ". A name that does not contain its count makes
            // Remove throw.
            string aCheckBoxName = a.CheckBoxName.Remove(a.CheckBoxName.IndexOf(a.CheckBoxCount), a.CheckBoxCount.Length);
            string bCheckBoxName = b.CheckBoxName.Remove(b.CheckBoxName.IndexOf(b.CheckBoxCount), b.CheckBoxCount.Length);
            // Case is ignored, so "motors" and "Motors" compare equal.
            return string.Compare(aCheckBoxName, bCheckBoxName, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase);
        }
    }
}
