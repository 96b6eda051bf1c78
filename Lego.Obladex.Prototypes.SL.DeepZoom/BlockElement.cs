/*
 * Models a tree of blocks for a zoomable image view. Each node holds a block rectangle, a separate
 * highlight rectangle, tooltip text, a highlight id and image name, an offset, a highlight flag, a
 * start and end video value, its child nodes, and lists of extra hit areas and video ranges. Most
 * scalar properties raise PropertyChanged through one shared helper, and only when the new value
 * differs from the stored one, so bindings refresh only on real changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    /// <summary>
    /// Change notification covers the scalar properties and the Children reference, but not items
    /// added to blockHitArea or videoPosition, because those are plain lists.
    /// </summary>
    public class BlockElement : INotifyPropertyChanged
    {

        /// <summary>
        /// Assigns every value through its property, so the change checks run here too. A value
        /// equal to the field default (0, null or false) stores nothing new and raises nothing. A
        /// listener attached only after construction hears none of these assignments.
        /// </summary>
        public BlockElement(string text, int _id, int _parentid, int _blockx, int _blocky, int _blockw, int _blockh,
            int _highlightx, int _highlighty, int _highlightw, int _highlighth, string _tooltip, string _highlightid,string _highlightimage, int _offset,
            bool _ishighlight, double _startvideo, double _endvideo)
        {
            // The id is appended to the given text, so text "Block" with id 7 gives "Block7". A
            // null text gives just "7", because string concatenation treats null as empty.
            this.Text = text + _id.ToString();
            Id = _id;
            Parent_Id = _parentid;
            Blocks_X = _blockx;
            Blocks_Y = _blocky;
            Blocks_Width = _blockw;
            Blocks_Height = _blockh;
            Highlight_X = _highlightx;
            Highlight_Y = _highlighty;
            Highlight_Width = _highlightw;
            Highlight_Height = _highlighth;
            TooltipText = _tooltip;
            HighlightId = _highlightid;
            HighlightImage=_highlightimage;
            Offset = _offset;
            IsHighlight = _ishighlight;
            StartVideoPos = _startvideo;
            EndVideoPos = _endvideo;
            // Only this constructor creates the three collections that Add, Delete and the list
            // properties work on.
            children = new ObservableCollection<BlockElement>();
            blockHitArea = new List<BlockHitArea>();
            videoPosition = new List<BlockVideoPosition>();
        }
        /// <summary>
        /// Leaves Children, blockHitArea and videoPosition null and every scalar at its default, so
        /// a caller of this form must assign the collections itself before using Add or Delete.
        /// </summary>
        public BlockElement()
        {
        }

        private string text;
        /// <summary>
        /// Unlike the other properties, Text stores its value without raising PropertyChanged, so a
        /// binding to it will not see later changes.
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }

        private int id;
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Skipping equal values keeps repeated assignments from firing redundant
                // notifications. For example, setting Id to 5 twice raises the event only once.
                if (value != this.id)
                {
                    this.id = value;
                    onPropertyChanged(this, "Id");
                }
            }
        }

        private int parent_id;
        public int Parent_Id
        {
            get
            {
                return this.parent_id;
            }
            set
            {
                if (value != this.parent_id)
                {
                    this.parent_id = value;
                    onPropertyChanged(this, "Parent_Id");
                }
            }
        }
       
        private int blocks_x;
        public int Blocks_X
        {
            get
            {
                return this.blocks_x;
            }
            set
            {
                if (value != this.blocks_x)
                {
                    this.blocks_x = value;
                    onPropertyChanged(this, "Blocks_X");
                }
            }
        }

        private int blocks_y;
        public int Blocks_Y
        {
            get
            {
                return this.blocks_y;
            }
            set
            {
                if (value != this.blocks_y)
                {
                    this.blocks_y = value;
                    onPropertyChanged(this, "Blocks_Y");
                }
            }
        }

        private int blocks_width;
        public int Blocks_Width
        {
            get
            {
                return this.blocks_width;
            }
            set
            {
                if (value != this.blocks_width)
                {
                    this.blocks_width = value;
                    onPropertyChanged(this, "Blocks_Width");
                }
            }
        }
        private int blocks_height;
        public int Blocks_Height
        {
            get
            {
                return this.blocks_height;
            }
            set
            {
                if (value != this.blocks_height)
                {
                    this.blocks_height = value;
                    onPropertyChanged(this, "Blocks_Height");
                }
            }
        }
        private int highlight_x;
        public int Highlight_X
        {
            get
            {
                return this.highlight_x;
            }
            set
            {
                if (value != this.highlight_x)
                {
                    this.highlight_x = value;
                    onPropertyChanged(this, "Highlight_X");
                }
            }
        }
        private int highlight_y;
        public int Highlight_Y
        {
            get
            {
                return this.highlight_y;
            }
            set
            {
                if (value != this.highlight_y)
                {
                    this.highlight_y = value;
                    onPropertyChanged(this, "Highlight_Y");
                }
            }
        }
        
        private int highlight_width;
        public int Highlight_Width
        {
            get
            {
                return this.highlight_width;
            }
            set
            {
                if (value != this.highlight_width)
                {
                    this.highlight_width = value;
                    onPropertyChanged(this, "Highlight_Width");
                }
            }
        }

        private int highlight_height;
        public int Highlight_Height
        {
            get
            {
                return this.highlight_height;
            }
            set
            {
                if (value != this.highlight_height)
                {
                    this.highlight_height = value;
                    onPropertyChanged(this, "Highlight_Height");
                }
            }
        }
        private string highlightimage;
        public string HighlightImage
        {
            get
            {
                return this.highlightimage;
            }

            set
            {
                // For strings, != compares contents rather than references. Replacing "a" with a
                // different "a" instance raises nothing, while changing between null and "" does
                // raise.
                if (value != this.highlightimage)
                {
                    this.highlightimage = value;
                    onPropertyChanged(this, "HighlightImage");
                }
            }
        }
        private int offset;
        public int Offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                if (value != this.offset)
                {
                    this.offset = value;
                    onPropertyChanged(this, "Offset");
                }
            }
        }
        private string highlightid;
        public string HighlightId
        {
            get
            {
                return this.highlightid;
            }

            set
            {
                if (value != this.highlightid)
                {
                    this.highlightid = value;
                    onPropertyChanged(this, "HighlightId");
                }
            }
        }
       
        private bool ishighlight;
        public bool IsHighlight
        {
            get
            {
                return this.ishighlight;
            }
            set
            {
                if (value != this.ishighlight)
                {
                    this.ishighlight = value;
                    onPropertyChanged(this, "IsHighlight");
                }
            }
        }
        /// <summary>
        /// This is a plain list, so adding or removing hit areas updates nothing bound to this
        /// element.
        /// </summary>
        public List<BlockHitArea> blockHitArea { get; set; }

        private double startvideopos;
        public double StartVideoPos
        {
            get
            {
                return this.startvideopos;
            }
            set
            {
                // Doubles are compared exactly. A NaN value always counts as different from the
                // stored value, so assigning NaN raises the event every time.
                if (value != this.startvideopos)
                {
                    this.startvideopos = value;
                    onPropertyChanged(this, "StartVideoPos");
                }
            }
        }

        private double endvideopos;
        public double EndVideoPos
        {
            get
            {
                return this.endvideopos;
            }

            set
            {
                if (value != this.endvideopos)
                {
                    this.endvideopos = value;
                    onPropertyChanged(this, "EndVideoPos");
                }
            }
        }
        /// <summary>
        /// This is a plain list of extra video ranges, kept apart from the single
        /// StartVideoPos/EndVideoPos pair and not observed for changes.
        /// </summary>
        public List<BlockVideoPosition> videoPosition { get; set; }

        
        private string tooltiptext;
        public string TooltipText
        {
            get
            {
                return this.tooltiptext;
            }

            set
            {
                if (value != this.tooltiptext)
                {
                    this.tooltiptext = value;
                    onPropertyChanged(this, "TooltipText");
                }
            }
        }
        /// <summary>
        /// An observable collection, so a bound tree view sees Add and Delete as they happen.
        /// </summary>
        private ObservableCollection<BlockElement> children;
       
        public ObservableCollection<BlockElement> Children
        {
            get
            {
                return this.children;
            }
            // Unlike the scalar setters, this one raises even when the same collection instance is
            // assigned again.
            set
            {
                this.children = value;
                onPropertyChanged(this, "Children");
            }
        }

        /// <summary>
        /// Appends the node without a duplicate check, so adding the same node twice lists it
        /// twice.
        /// </summary>
        public void Add(BlockElement node)
        {
            this.children.Add(node);
        }

        /// <summary>
        /// Removes the first matching occurrence. A node that is not a child leaves the collection
        /// unchanged and raises no error.
        /// </summary>
        public void Delete(BlockElement node)
        {
            this.children.Remove(node);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler check inline means nothing is raised when no one has subscribed. The
        /// element passes itself as sender.
        /// </summary>
        private void onPropertyChanged(object sender, string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

       
    }
}
