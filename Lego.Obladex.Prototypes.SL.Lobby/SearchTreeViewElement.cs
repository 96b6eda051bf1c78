using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// Bindable tree node that groups search check boxes under a header.
    /// </summary>
    public class SearchTreeViewElement : System.ComponentModel.INotifyPropertyChanged
    {
        
        #region Define INotifyPropertyChanged, has to be put in any dataitem that has observable properties.
        /// <summary>
        /// Define an event handler to user interface if the collection's contents are added, removed, or the entire list is refreshed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handles when properties within the collection changes.
        /// </summary>
        /// <param name="sender">Object the property changed is on.</param>
        /// <param name="propertyName">Name of the property.</param>
        private void onPropertyChanged(object sender, string propertyName)
        {
            //If there are any subscribers to the PropertyChanged, call their OnPropertyChanged method to handle these changes.
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Name of the treeview item.
        /// </summary>
        private string treeviewitemname;
        public string TreeViewItemName
        {
            get { return treeviewitemname; }
            set
            {
                if (value != treeviewitemname)
                {
                    treeviewitemname = value;
                    onPropertyChanged(this, "TreeViewItemName");
                }
            }
        }

        /// <summary>
        /// Name of header.
        /// </summary>
        private string header;
        public string Header
        {
            get { return header; }
            set
            {
                if (value != header)
                {
                    header = value;
                    onPropertyChanged(this, "Header");
                }
            }
        }
        //Children 
        private ObservableCollection<SearchListBoxElement> children;
        public ObservableCollection<SearchListBoxElement> Children
        {
            get { return children; }
            // Unlike the other setters, this one raises PropertyChanged even when the same
            // collection is assigned again.
            set
            {
                children = value;
                onPropertyChanged(this, "Children");
            }
        }
        #endregion
        /// <summary>
        /// Add and Delete work on the current Children collection, so after Children is set to null
        /// they throw NullReferenceException.
        /// </summary>
        public void Add(SearchListBoxElement node)
        {
            children.Add(node);
        }

        public void Delete(SearchListBoxElement node)
        {
            // Removing a node that is not in the collection leaves it unchanged.
            children.Remove(node);
        }

        public SearchTreeViewElement(string _treename, string _header)
        {
            TreeViewItemName = _treename;
            Header = _header;
            Children = new ObservableCollection<SearchListBoxElement>();
        }



    }
}
