namespace Lego.Obladex.Prototypes.SL.Lobby
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using NationalInstruments.X3.PluginInterfaces;
    using NationalInstruments.X3.PluginInterfaces.View;
    using Lego.Obladex.Prototypes.SL.MenuWheel;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// A user control that shows info about the lobby item.
    /// </summary>
    public partial class ContextInfoControl : UserControl
    {
        private const string opencontent = "Open";
        private const string createdcontent = "Created";
        private const string modifiedcontent = "Modified";
        private const string lastopenedcontent = "LastOpened";
        private const string cmpCaptionOpenRecent = "cmpCaption_OpenRecent";
        private const string textToggleColor = "#606060";

        /// <summary>
        /// Initializes a new instance of the ContextInfoControl class.
        /// </summary>
        public ContextInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initiate and load the values for the context information control.
        /// </summary>
        /// <param name="item">The menu item that contains the information.</param>
        /// <param name="index">The index of the menu item to be used.</param>
        /// <param name="toggleColor">The toggle color.</param>
        /// <param name="editor">Current editor.</param>
        public void Load(MenuItem item, int index, string toggleColor, IX3Editor editor)
        {
            // If a localized string lookup returns null or empty, the key itself is used as the
            // text, so the button and the date labels are never blank.
            string iopencontent = LocalizedContentProvider.GetLocalizedValue(opencontent);
            this.open.Content = string.IsNullOrEmpty(iopencontent) ? opencontent : iopencontent;
            string icreatedcontent = LocalizedContentProvider.GetLocalizedValue(createdcontent);
            icreatedcontent = string.IsNullOrEmpty(icreatedcontent) ? createdcontent : icreatedcontent;
            string imodifiedcontent = LocalizedContentProvider.GetLocalizedValue(modifiedcontent);
            imodifiedcontent = string.IsNullOrEmpty(imodifiedcontent) ? modifiedcontent : imodifiedcontent;
            string ilastopenedcontent = LocalizedContentProvider.GetLocalizedValue(lastopenedcontent);
            ilastopenedcontent = string.IsNullOrEmpty(ilastopenedcontent) ? lastopenedcontent : ilastopenedcontent;
            // The same control is reused for every item, so the state a previous item may have
            // changed is reset here before the new item is shown.
            this.contextBg.Visibility = Visibility.Visible;
            this.projectDetails.Visibility = Visibility.Collapsed;
            this.itemDescription.Visibility = Visibility.Visible;
            string itemToggleColor = string.IsNullOrEmpty(toggleColor) ? textToggleColor : toggleColor;
            this.itemCaption.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex(itemToggleColor));

            // index must be within SubEntries. There is no bounds check, so an out-of-range index
            // throws here.
            if (item.Entry.SubEntries[index].Caption != null)
            {
                this.itemCaption.Text = item.Entry.SubEntries[index].Caption.Trim();
            }
            else
            {
                this.itemCaption.Text = string.Empty;
            }

            string description = item.Entry.SubEntries[index].Description;
            if (!string.IsNullOrEmpty(description))
            {
                // A description made only of whitespace trims to empty. The project-details branch
                // below then treats it as having no description.
                this.itemDescription.Text = description.Trim();
            }
            else
            {
                this.itemDescription.Text = string.Empty;
            }

            // Scroll back to the top so a new item's description does not open at the previous
            // item's scroll offset.
            this.descriptionScroll.ScrollToVerticalOffset(0);

            Visibility imageVisibility = Visibility.Collapsed;
            Visibility videoVisibility = Visibility.Collapsed;
            Visibility linkVisibility = Visibility.Visible;
            // The old video is cleared first. Media priority is video, then image, then project
            // dates; only one of these is chosen, and a video whose file is missing is passed over.
            this.itemVideo.ClearOverlayImageAndVideoSource();
            if (item.getVideoPath(index) != null && File.Exists(item.getVideoPath(index)))
            {
                this.LoadVideo(item.getVideoPath(index), item.getVideoImagePath(index));
                videoVisibility = Visibility.Visible;
            }
            else if (item.getImagePath(index) != null)
            {
                this.itemImage.Source = Utilities.CreateImage(item.getImagePath(index));
                imageVisibility = Visibility.Visible;
            }
            else if (string.IsNullOrEmpty(itemDescription.Text) && item.Entry is WheelProject)
            {
                this.projectDetails.Visibility = Visibility.Visible;
                this.itemDescription.Visibility = Visibility.Collapsed;
                string path = ((WheelProject)item.Entry).ProjectPath.Trim().Trim('\uFEFF');
                // Forward slashes are converted to the platform separator before the existence
                // check.
                path = path.Replace('/', Path.DirectorySeparatorChar);
                this.projectDetails.Text = string.Empty;
                if (File.Exists(path))
                {
                    FileInfo info = new FileInfo(path);
                    // The times are local file times formatted with the current culture.
                    string creationTime = info.CreationTime.ToString();
                    string modifiedTime = info.LastWriteTime.ToString();
                    string accessTime = info.LastAccessTime.ToString();
                    // Three lines are produced, each a label, a space and a time: created,
                    // modified, last opened.
                    this.projectDetails.Text = icreatedcontent + " " + creationTime + "\n" +
                        imodifiedcontent + " " + modifiedTime + "\n" + ilastopenedcontent + " " + accessTime;
                }
            }

            // Links are cleared before rebinding so attachments from earlier items do not
            // accumulate.
            this.itemLink.Children.Clear();
            var wa = item.Entry.SubEntries[index].WheelAttachments;
            if (wa != null)
            {
                this.bindAttachment(wa, editor);
            }

            // Link visibility is always Visible here. An empty link panel simply shows nothing.
            this.updateVisibility(this.itemImage, imageVisibility);
            this.updateVisibility(this.itemVideo, videoVisibility);
            this.updateVisibility(this.itemLink, linkVisibility);
        }

        /// <summary>
        /// To setting toggle color to itemCaption when load lobby item without any layout rendering
        /// </summary>
        /// <param name="toggleColor">The toggle color.</param>
        public void SetToggleColorToItemTitleForSearch(string toggleColor)
        {
            // The fallback color is the same as in Load, so search results and normal loads color
            // captions alike.
            string itemToggleColor = string.IsNullOrEmpty(toggleColor) ? textToggleColor : toggleColor;
            this.itemCaption.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex(itemToggleColor));
        }

        /// <summary>
        /// Clear PDF Link.
        /// </summary>
        public void ClearPDFLinks()
        {
            this.itemLink.Children.Clear();
        }

        /// <summary>
        /// Layout Changed.
        /// </summary>
        /// <param name="actualWidth">Actual Width of rendering object.</param>
        public void LayoutChanged(double actualWidth)
        {
            if (this.itemLink.Children.Count <= 0)
            {
                return;
            }

            // Each child is cast to PDFLinkControl, so any other child type in itemLink throws
            // here. Widths of 1024 or less use a 125 text limit; wider layouts use 185.
            foreach (PDFLinkControl item in this.itemLink.Children)
            {
                if (item != null)
                {
                    if (actualWidth <= 1024)
                    {
                        item.TextBlock.MaxWidth = 125;
                    }
                    else
                    {
                        item.TextBlock.MaxWidth = 185;
                    }
                }
            }
        }

        /// <summary>
        /// Update the 'Open' button visiblity as per the state.
        /// </summary>
        /// <param name="state">The state of the given project item.</param>
        public void updateOpenButtonVisibility(LobbyStateMachine state)
        {
            // Only projects get the Open button, and a datalogging project has it both disabled
            // and collapsed.
            MenuItem item = state.GetItem();
            if (item.Entry is WheelProject)
            {
                this.open.Visibility = Visibility.Visible;
                if (item.isDatalogging)
                {
                    this.open.IsEnabled = false;
                    this.open.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.open.IsEnabled = true;
                    this.open.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.open.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Set margin for ContextInfoControl.
        /// </summary>
        /// <param name="left">Left margin.</param>
        /// <param name="top">Top margin.</param>
        /// <param name="right">Right margin.</param>
        /// <param name="bottom">Bottom margin.</param>
        public void SetMargin(double left, double top, double right, double bottom)
        {
            this.Margin = new System.Windows.Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Set margin for ContextInfoControl.
        /// </summary>
        /// <param name="uniformLength">Margin of length.</param>
        public void SetMargin(double uniformLength)
        {
            this.Margin = new System.Windows.Thickness(uniformLength);
        }

        /// <summary>
        /// Set margin for background.
        /// </summary>
        /// <param name="left">Left margin.</param>
        /// <param name="top">Top margin.</param>
        /// <param name="right">Right margin.</param>
        /// <param name="bottom">Bottom margin.</param>
        public void SetBackgroundMargin(double left, double top, double right, double bottom)
        {
            this.contextBg.Margin = new System.Windows.Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Set margin for background.
        /// </summary>
        /// <param name="uniformLength">Margin of length.</param>
        public void SetBackgroundMargin(double uniformLength)
        {
            this.contextBg.Margin = new System.Windows.Thickness(uniformLength);
        }

        /// <summary>
        /// Set visibility for control.
        /// </summary>
        /// <param name="v">Visibility.</param>
        public void SetVisibility(Visibility v)
        {
            this.Visibility = v;
        }

        /// <summary>
        /// Binds attachments to the menu item.
        /// </summary>
        /// <param name="wa">The read only collection of WheelAttachment.</param>
        /// <param name="editor">The X3 editor instance.</param>
        public void bindAttachment(WheelAttachment[] wa, IX3Editor editor)
        {
            if (wa != null)
            {
                // Attachments are shown ordered by Index as a number, not array order. OrderBy keeps
                // array order for equal indexes (and after them those whose Index is no number).
                foreach (var attachment in wa.OrderBy(p => int.TryParse(p.Index, out int n) ? n : int.MaxValue))
                {
                    // Without an editor, file stays empty and the link is created with an empty
                    // path.
                    string file = string.Empty;
                    if (null != editor)
                    {
                        file = attachment.ImagePath;
                    }

                    PDFLinkControl control = new PDFLinkControl(file);
                    control.TextBlock.Text = attachment.Description;
                    control.TextBlock.TextDecorations = System.Windows.TextDecorations.Underline;
                    this.itemLink.Children.Add(control);
                }
            }
        }

        /// <summary>
        /// Loads a video.
        /// </summary>
        /// <param name="videoPath">The path to the video.</param>
        /// <param name="videoImagePath">The path to the image.</param>
        public void LoadVideo(string videoPath, string videoImagePath)
        {
            byte[] data = null;
            byte[] overlayImage = null;

            // Reading local files needs the app to run out of browser. In the browser, or for a
            // missing video file, it returns early, leaving the source Load already cleared.
            if (System.Windows.Application.Current.IsRunningOutOfBrowser)
            {
                if (File.Exists(videoPath))
                {
                    videoPath = videoPath.Replace('/', Path.DirectorySeparatorChar);
                    data = File.ReadAllBytes(videoPath);
                    // The overlay image is optional and is read only when the video file exists.
                    if (File.Exists(videoImagePath))
                    {
                        videoImagePath = videoImagePath.Replace('/', Path.DirectorySeparatorChar);
                        overlayImage = File.ReadAllBytes(videoImagePath);
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            this.itemVideo.SetVideoSource(new MemoryStream(data));

            if (overlayImage != null)
            {
                this.itemVideo.SetImageOverlay(overlayImage);
            }
        }

        private void updateVisibility(UIElement el, Visibility vis)
        {
            // The property is assigned only when the value actually changes.
            if (el.Visibility != vis)
            {
                el.Visibility = vis;
            }
        }

        private void open_MouseEnter(object sender, MouseEventArgs e)
        {
            // The tooltip text is resolved on each hover, with the same fallback to the key as the
            // button content.
            string iopencontent = LocalizedContentProvider.GetLocalizedValue(opencontent);
            this.open.Name = string.IsNullOrEmpty(iopencontent) ? opencontent : iopencontent;
            this.open.Cursor = System.Windows.Input.Cursors.Hand;
            this.openTooltip.Content = this.open.Name;
        }
    }
}
