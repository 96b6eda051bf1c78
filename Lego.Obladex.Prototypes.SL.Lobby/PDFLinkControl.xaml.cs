using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// PDF control for Search attachements
    /// </summary>
    public partial class PDFLinkControl : UserControl
    {
        #region private members

        private string attachmentPath;

        #endregion 

        #region constructors

        /// <summary>
        /// intialize compoenent with attachmentpath value
        /// </summary>
        /// <param name="path">attachment path</param>
        public PDFLinkControl(string path)
        {
            InitializeComponent();

            // The constructor throws when path is null, since Replace is called on it directly.
            this.attachmentPath = path.Replace('/', Path.DirectorySeparatorChar);
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// Event handler for the PDF link button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.attachmentPath))
            {
                // A failure while opening the PDF is shown to the user.
                try
                {
                    var editor = X3EditorWrapper.GetInstance();

                    if (editor != null)
                    {
                        editor.OpenPdf(this.attachmentPath);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        #endregion methods
    }
}
