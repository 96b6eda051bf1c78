/*
 * Holds the state of one check box in a searchable list (tag, display name, count text and
 * selection) and raises PropertyChanged whenever one of these changes, so bound controls refresh;
 * ItemComparerForCheckBoxes sorts these items using the name and count.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using NationalInstruments.X3.PluginInterfaces;
using System.Windows.Resources;
using System.Windows.Threading;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using System.Windows.Controls.Primitives;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public class SearchListBoxElement : System.ComponentModel.INotifyPropertyChanged
    {
        #region Define INotifyPropertyChanged, has to be put in any dataitem that has observable properties.
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event carries the sender passed in and does nothing when no handler is attached.
        /// </summary>
        private void onPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private string checkboxcount;
        /// <summary>
        /// ItemComparerForCheckBoxes removes the first occurrence of this text from CheckBoxName
        /// before comparing, so the name must contain it; for example, name "Motors (3)" with count
        /// "(3)" sorts as "Motors ".
        /// </summary>
        public string CheckBoxCount
        {
            get { return checkboxcount; }
            set
            {
                // Writing an equal value raises no event; strings compare by content here, not by
                // reference.
                if (value != checkboxcount)
                {
                    checkboxcount = value;
                    onPropertyChanged(this, "CheckBoxCount");
                }
            }
        }


        private string checkboxtag;
        public string CheckBoxTag
        {
            get { return checkboxtag; }
            set
            {
                if (value != checkboxtag)
                {
                    checkboxtag = value;
                    onPropertyChanged(this, "CheckBoxTag");
                }
            }

        }

        private string checkboxname;


        public string CheckBoxName
        {
            get { return checkboxname; }
            set
            {
                if (value != checkboxname)
                {
                    checkboxname = value;
                    onPropertyChanged(this, "CheckBoxName");
                }
            }
        }

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (value != selected)
                {
                    selected = value;
                    onPropertyChanged(this, "Selected");
                }
            }
        }

        /// <summary>
        /// The constructor assigns through the properties, but nothing can have subscribed yet, so
        /// no handler sees these first changes.
        /// </summary>
        public SearchListBoxElement(string _checkboxtag, string _checkboxname, bool _selected,string _checkboxcount)
        {
            CheckBoxTag = _checkboxtag;
            CheckBoxName = _checkboxname;
            Selected = _selected;
            CheckBoxCount = _checkboxcount;
        }

    }
}
