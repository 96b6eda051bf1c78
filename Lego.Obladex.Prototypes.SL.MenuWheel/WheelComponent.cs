/*
 * Builds the visual items placed on the wheel from Entry data. MenuItem is a Canvas that holds an
 * entry and a state. Assigning CurState stores the state and calls the subclass's UpdateState to
 * restyle the item. CaptionItem draws only text, colored by selection, highlight or a checked
 * toggle color. ImageItem draws either a ContentPackControl (127×67) or a ProjectItemControl
 * (210×110), loading its image from package resources, from the local file system out of browser,
 * or from an absolute URI. TextDirection holds a static direction string used as the alignment for
 * every trim, and ColorHelper parses "#RRGGBB" strings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Browser;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Lego.Obladex.Prototypes.SL.MenuWheel.Common;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media.Effects;


namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
    public class ColorHelper
    {
        /// <summary>
        /// Reads two hex digits each at offsets 1, 3 and 5, skips character 0, and always uses
        /// alpha 255. For example, "#42b0fd" gives R 66, G 176, B 253. Null, short or non-hex input
        /// throws, and CaptionItem relies on that to check colors.
        /// </summary>
        public static Color GetColorFromHex(string myColor)
        {
            return Color.FromArgb(255, 
                Convert.ToByte(myColor.Substring(1, 2), 16), 
                Convert.ToByte(myColor.Substring(3, 2), 16), 
                Convert.ToByte(myColor.Substring(5, 2), 16));
        }
    }

    public abstract class MenuItem : Canvas
    {
        /// <summary>
        /// UpdateState reads this, but setting it alone does not restyle the item; assign CurState
        /// afterwards.
        /// </summary>
        public bool Selected = false;
        /// <summary>
        /// Size of the area that responds to the pointer, taken from the control each subclass
        /// builds.
        /// </summary>
        public abstract double HitWidth { get; }
        public abstract double HitHeight { get; }

        public enum State { Normal, Highlight, Selected }
        protected State _state = State.Normal;

        protected TextBlock caption;

        protected abstract void UpdateState();
        protected abstract void UpdatePreWheelState();

        protected Entry entry;
        public Entry Entry
        {
            get { return entry; }
        }

        public string Caption { get { return entry.Caption; } }

        /// <summary>
        /// Returns the sub-entry's image path, or null when it has none. The index must be within
        /// SubEntries or this throws.
        /// </summary>
        public string getImagePath(Int32 index)
        {
            if(entry.SubEntries[index].ImagePath == null)
            {
                return null;
            }
            return entry.SubEntries[index].ImagePath;
        }

        public string getVideoPath(Int32 index)
        {
            if (entry.SubEntries[index].VideoPath == null)
            {
                return null;
            }
            return entry.SubEntries[index].VideoPath;
        }
        public string getVideoImagePath(Int32 index)
        {
            if (entry.SubEntries[index].OverlayImagePath == null)
            {
                return null;
            }
            return entry.SubEntries[index].OverlayImagePath;
        }

        public bool isDatalogging = false;

        /// <summary>
        /// Write-only. Assigning the same state again still runs UpdateState.
        /// </summary>
        public State CurState
        {
            set
            {
                this._state = value;
                this.UpdateState();
            }
        }

        /// <summary>
        /// The assigned value is ignored; any assignment only runs UpdatePreWheelState.
        /// </summary>
        public State DeActiveState
        {
            set
            {
                this.UpdatePreWheelState();
            }
        }

        public virtual void SetAvailableWidth(double availWidth) { }
    }

    public class CaptionItem : MenuItem
    {
        /// <summary>
        /// An empty string means no usable toggle color, so the grey default is used.
        /// </summary>
        private string toggleColor;

        public override double HitWidth { get { return caption.Width; } }
        public override double HitHeight { get { return caption.ActualHeight; } }
        public override void SetAvailableWidth(double availWidth)
        {
            // The caption takes half of the width it is offered.
            caption.Width = availWidth / 2.0;
        }

        /// <summary>
        /// Selected wins over Highlight, which wins over the toggle color, which wins over grey.
        /// Highlight changes only the color and keeps the opacity the previous state left.
        /// </summary>
        protected override void UpdateState()
        {
            if (this.Selected)
            {
                caption.Foreground = new SolidColorBrush(Colors.White);
                caption.Opacity = 1.0f;
            }
            else
            {
                if (this._state == State.Highlight)
                {
                    caption.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex("#42b0fd"));
                }
                else
                {
                    if (this.toggleColor != "")
                    {
                        caption.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex(this.toggleColor));
                        caption.Opacity = 0.8;
                    }
                    else
                    {
                        caption.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex("#606060"));
                        caption.Opacity = 0.9;
                    }
                }
            }
        }

        protected override void UpdatePreWheelState() {}

        public CaptionItem(Entry _entry, string _toggleColor, bool _isDatalogging)
        {
            this.entry = _entry;
            this.isDatalogging = _isDatalogging;
            // TextManipulation.X3Editor must be assigned before any CaptionItem is built.
            NationalInstruments.X3.PluginInterfaces.IX3Editor editor = TextManipulation.X3Editor;
            caption = new TextBlock()
            {
                Text = this.entry.Caption,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex("#606060")),
                Width = 109.0,
                FontSize = 8.0,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                FontFamily = new System.Windows.Media.FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana")),
                FontWeight = FontWeights.Bold
            };
            TextOptions.SetTextHintingMode(caption, TextHintingMode.Animated);
            SetLeft(caption, 0.0);
            SetTop(caption, 0.0);
            Children.Add(caption);
            // Trial parse. A valid "#RRGGBB" value is kept, while null, short or non-hex values
            // throw inside GetColorFromHex and fall back to "".
            try
            {
                ColorHelper.GetColorFromHex(_toggleColor);
                this.toggleColor = _toggleColor;
            }
            catch (Exception)
            {
                this.toggleColor = "";
            }
            // Must follow the toggleColor assignment, because UpdateState reads it.
            this.CurState = State.Normal;
        }
    }

    public class ImageItem : MenuItem
    {
        protected ContentPackControl cp;
        protected ProjectItemControl pi;
        protected Border border;
        protected Image image;
        protected System.Windows.Media.Effects.Effect effect;
        /// <summary>
        /// Static caches, created on first use and shared by every ImageItem.
        /// </summary>
        private static BitmapImage dataLoggingSelectedImage;
        private static BitmapImage dataLoggingDeSelectedImage;

        public override double HitWidth
        {
            get
            {
                // The constructor always creates cp or pi; the fixed size is used only when
                // neither exists.
                if (this.cp != null)
                    return cp.Width;
                if (this.pi != null)
                    return pi.Width;
                return 127.0;
            }
        }

        public override double HitHeight
        {
            get
            {
                if (this.cp != null)
                    return cp.Height;
                if (this.pi != null)
                    return pi.Height;
                return 67.0;
            }
        }

        /// <summary>
        /// Selected items get a 3-pixel blue frame; others get a 1-pixel dark grey frame.
        /// Data-logging project items also swap between the selected and normal lock images.
        /// </summary>
        protected override void UpdateState()
        {
            if (this.Selected)
            {
                if (cp != null)
                {
                    cp.frame.Stroke = new SolidColorBrush(ColorHelper.GetColorFromHex("#4eb0d0"));
                    cp.frame.StrokeThickness = 3.0;
                }
                else if (pi != null)
                {
                    pi.frame.Stroke = new SolidColorBrush(ColorHelper.GetColorFromHex("#4eb0d0"));
                    pi.frame.StrokeThickness = 3.0;
                    if (this.isDatalogging) //SELECTED
                    {
                        pi.dataloggingLocked.Source = CreateLockSelectedImage();
                    }
                }
            }
            else
            {
                if (cp != null)
                {
                    cp.frame.Stroke = new SolidColorBrush(ColorHelper.GetColorFromHex("#454545"));
                    cp.frame.StrokeThickness = 1.0;
                }
                else if (pi != null)
                {
                    pi.frame.Stroke = new SolidColorBrush(ColorHelper.GetColorFromHex("#454545"));
                    pi.frame.StrokeThickness = 1.0;
                    if (this.isDatalogging) //UNSELECTED
                    {
                        pi.dataloggingLocked.Source = CreateLockDeSelectedImage();
                    }
                }
            }
        }

        /// <summary>
        /// Affects only selected content packs, which get a light grey 3-pixel frame.
        /// </summary>
        protected override void UpdatePreWheelState()
        {
            if (this.Selected && cp != null)
            {
                    cp.frame.Stroke = new SolidColorBrush(ColorHelper.GetColorFromHex("#AAAAAA"));
                    cp.frame.StrokeThickness = 3.0;
            }
        }

        private BitmapImage CreateDefaultImage(string imgPath)
        {
            // Loads the image from another assembly's component resources through a relative pack
            // URI.
            return new BitmapImage(new Uri("/Lego.Obladex.Prototypes.SL.Lobby;component/"+imgPath, UriKind.Relative));
        }

        private BitmapImage CreateImage(string imgPath)
        {
            BitmapImage result = null;
            // A null path or either placeholder name is loaded from package resources.
            if (imgPath == null || imgPath == "images/context_missing.png" || imgPath == "images/Recent_file_placeholder.png")
            {
                return CreateDefaultImage(imgPath);
            }
            else if (Application.Current.IsRunningOutOfBrowser)
            {
                // Out of browser the path is read from disk with the platform's separators. A
                // missing file shows the missing-content placeholder. The bytes are read fully
                // into memory so the file is not kept open.
                imgPath = imgPath.Replace('/', System.IO.Path.DirectorySeparatorChar);
                if (!File.Exists(imgPath))
                {
                    return CreateDefaultImage("images/context_missing.png");
                }
                byte[] data = File.ReadAllBytes(imgPath);
                using (MemoryStream ms = new MemoryStream(data, 0, data.Length))
                {
                    result = new BitmapImage();
                    result.SetSource(ms);
                }
            }
            else
            {
                // In the browser the path must be an absolute URI, or the Uri constructor throws.
                result = new BitmapImage(new Uri(imgPath, UriKind.Absolute));
            }
            return result;
        }

        private static BitmapImage CreateLockSelectedImage()
        {
            if (dataLoggingSelectedImage == null)
            {
                dataLoggingSelectedImage = new BitmapImage(new Uri("images/lock_cover_selected.png", UriKind.Relative));
            }
            return dataLoggingSelectedImage;
        }

        private static BitmapImage CreateLockDeSelectedImage()
        {
            if (dataLoggingDeSelectedImage == null)
            {
                dataLoggingDeSelectedImage = new BitmapImage(new Uri("images/lock_cover_normal.png", UriKind.Relative));
            }
            return dataLoggingDeSelectedImage;
        }

        public ImageItem(Entry _entry, bool contentPack, string _toggleColor, bool isDataLogging)
        {
            this.entry = _entry;
            this.isDatalogging = isDataLogging;
            effect = new DropShadowEffect() { ShadowDepth = 5, BlurRadius = 5, Opacity = 0.355};
            // The image is loaded before the control type is chosen, so both branches use the same
            // bitmap.
            BitmapImage img = CreateImage(this.entry.ImagePath);
            if (contentPack)
            {
                cp = new ContentPackControl()
                {
                    Width = 127.0,
                    Height = 67.0
                };
                TextOptions.SetTextHintingMode(cp.TextBlock, TextHintingMode.Animated);
               
                if (this.entry.Caption != null)
                {
                    // A non-empty color must be a valid "#RRGGBB" string, since GetColorFromHex
                    // throws otherwise. The same color is used for the full title and the trimmed
                    // text.
                    if (_toggleColor != null && _toggleColor != "")
                    {
                        cp.title.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex(_toggleColor));
                        cp.TextBlock.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex(_toggleColor));
                    }
                    else
                    {
                        cp.title.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex("#606060"));
                        cp.TextBlock.Foreground = new SolidColorBrush(ColorHelper.GetColorFromHex("#606060"));
                    }
                    cp.title.Text = this.entry.Caption.Trim();
                }
                else
                {
                    cp.title.Text = "";
                }
                // 116 matches ContentPackControl's trim width, so trimming again after a collapse
                // gives the same result.
                TextManipulation.TextTrimming(this.entry.Caption, ref cp.TextBlock, 116.0, TextDirection.GetTextAlignment());
                cp.backgroundimage.Source = img;
                cp.Effect = effect;
                Children.Add(cp);
            }
            else
            {
                pi = new ProjectItemControl()
                {
                    Width = 210.0,
                    Height = 110.0
                };
                // Only data-logging projects show the lock image, starting in its normal form.
                if (isDataLogging)
                {
                    pi.dataloggingLocked.Source = CreateLockDeSelectedImage();
                }
                if (this.entry.Caption != null)
                {
                    pi.title.Text = this.entry.Caption.Trim();
                }
                else
                {
                    pi.title.Text = "";
                }
                // 199 matches the wheel 3 width in MeasurePixels.
                TextManipulation.TextTrimming(this.entry.Caption, ref pi.TextBlock, 199.0, TextDirection.GetTextAlignment());
                pi.backgroundimage.Source = img;
                pi.Effect = effect;
                Children.Add(pi);
            }
            // Applies the initial frame and lock styling once the child control exists.
            this.CurState = State.Normal;
        }
    }

    /// <summary>
    /// Holds one direction string for the whole application. Only the exact, case-sensitive "RIGHT"
    /// gives right alignment and right-to-left flow. Any other value, including null before
    /// SetTextDirection is called, gives left.
    /// </summary>
    public static class TextDirection // TextBlock's TextAlignment, FlowDirection
    {
        static string textdirection;
        public static void SetTextDirection(string _textdirection)
        {
            textdirection = _textdirection;
        }
        public static TextAlignment GetTextAlignment()
        {
            if (textdirection == "RIGHT")
                return TextAlignment.Right;
            else
                return TextAlignment.Left;
        }

        public static FlowDirection GetFlowDirection()
        {
            if (textdirection == "RIGHT")
                return FlowDirection.RightToLeft;
            else
                return FlowDirection.LeftToRight;
        }
    }

    /// <summary>
    /// Contract through which MenuItem reads what it displays; WheelEntry and its subclasses
    /// implement it.
    /// </summary>
    public interface Entry
    {
        string Caption { get; }
        string ImagePath { get; }
        List<SubEntry> SubEntries { get; }
        WheelAttachment[] WheelAttachments { get; }
    }
}
