/*
 * Holds the data model for a menu wheel. Categories hold groups, groups hold projects, and each
 * level is a WheelEntry with an icon path, a caption, a list of SubEntry records and optional
 * WheelAttachment items. All values are set in constructors and read through properties. The
 * exceptions are the public caption, groups, projects, backImagePath and chosen fields, which
 * other code can reassign. WheelEntry takes Description and BigImagePath from the first sub-entry,
 * so its SubEntries list must be non-null and non-empty before either is read. Tags arrive as one
 * comma-separated string, which is split into a dictionary used only for membership tests and key
 * listing.
 */
using System.Collections.Generic;

namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
    /// <summary>
    /// One attachment listed under an entry; its final image path is worked out once, in the
    /// constructor.
    /// </summary>
    public class WheelAttachment
    {
        private string _caption;
        private string _description;
        private string _imagepath;
        private string _index;

        public string Caption { get { return this._caption; } }
        public string Description { get { return this._description; } }
        public string ImagePath { get { return this._imagepath; } }
        public string Index { get { return this._index; } }

        public WheelAttachment(string pathPrefix, string imagepath, string description, string caption, string index)
        {
            // A path ending in the guide file name is kept exactly as given. Every other path is
            // joined to pathPrefix by plain concatenation with no separator added, so "root/" plus
            // "a.png" gives "root/a.png". A null imagepath throws here.
            if (imagepath.EndsWith("ev3_user_guide.pdf"))
            {
                this._imagepath = imagepath;
            }
            else
            {
                this._imagepath = pathPrefix + imagepath;
            }
            this._caption = caption;
            this._description = description;
            this._index = index;
        }
    }

    /// <summary>
    /// One page of content for an entry: caption, description, column image, video and overlay
    /// image, a preview flag, a toggle color and its own attachments. It cannot be changed after
    /// construction.
    /// </summary>
    public class SubEntry
    {
        private string _caption;
        private string _toggleColor;
        private string _description;
        private string _imagepath;
        private string _videoPath;
        private string _overlayImagePath;
        private bool _ispreview;
        private WheelAttachment[] _wheelAttachments;

        public string Caption { get { return this._caption; } }
        public string ToggleColor { get { return this._toggleColor; } }
        public string Description { get { return this._description; } }
        public string ImagePath { get { return this._imagepath; } }
        public string VideoPath { get { return this._videoPath; } }
        public string OverlayImagePath { get { return this._overlayImagePath; } }
        public bool IsPreview { get { return this._ispreview; } }
        public WheelAttachment[] WheelAttachments { get { return this._wheelAttachments; } }

        public SubEntry(string caption, //sub entry caption for displaying
            string description, //sub entry description for calling guide functions
            string imagepath, //---> big image(column image)
            string videoPath,
            string overlayimagepath, //video overlay image
            bool ispreview,
            string togglecolor,
            WheelAttachment[] _WheelAttachments)
        {
            this._caption = caption;
            this._description = description;
            this._imagepath = imagepath;
            this._videoPath = videoPath;
            this._overlayImagePath=overlayimagepath;
            this._ispreview = ispreview;
            this._toggleColor = togglecolor;
            this._wheelAttachments = _WheelAttachments;
        }
    }

    /// <summary>
    /// Shared base for categories, groups and projects; it implements Entry so MenuItem can display
    /// any of them.
    /// </summary>
    public class WheelEntry : Entry
    {
        protected string imagePath;
        /// <summary>
        /// Public field that the Caption property reads, so reassigning it changes what Caption
        /// returns.
        /// </summary>
        public string caption;

        private List<SubEntry> subEntries;
        private WheelAttachment[] wheelAttachments;
        /// <summary>
        /// Each tag maps to itself, so the dictionary acts as a set. It stays null when the
        /// constructor got a null tag string.
        /// </summary>
        private Dictionary<string, string> tags;

        public bool Contains(string tagValue)
        {
            // Returns false when no tag string was loaded, rather than throwing.
            return tags != null && tags.ContainsKey(tagValue);
        }

        /// <summary>
        /// Returns null, not an empty list, when tags were never loaded, so callers must check for
        /// null. Otherwise it returns one key per distinct tag.
        /// </summary>
        public List<string> GetTags()
        {
            List<string> list = null;
            if (tags != null)
            {
                if (tags.Count > 0)
                {
                    list = new List<string>();
                    foreach (KeyValuePair<string, string> keyValuePair in tags)
                    {
                        list.Add(keyValuePair.Key);
                    }
                }
            }
            return list;
        }

        public List<SubEntry> SubEntries
        {
            get
            {
                return subEntries;
            }
        }

        public WheelAttachment[] WheelAttachments { get { return this.wheelAttachments; } }

        public string Caption { get { return this.caption; } }

        public string Description
        {
            get
            {
                // Reads index 0, so this throws when the sub-entry list is null or empty.
                return this.subEntries[0].Description;
            }
        }

        public string ImagePath
        {
            get
            {
                return this.imagePath;
            }
        }

        public string BigImagePath
        {
            get
            {
                return this.subEntries[0].ImagePath;
            }
        }

        /// <summary>
        /// Splits on commas only and trims nothing, so "a, b" yields "a" and " b". An empty string
        /// yields a single empty tag. Repeated tags are skipped by the ContainsKey check, which
        /// keeps Add from throwing on duplicates.
        /// </summary>
        private void LoadTags(string tagValues)
        {
            if (tagValues != null)
            {
                this.tags = new Dictionary<string, string>();
                string[] splits = tagValues.Split(new char[]{','});
                foreach (var tag in splits)
                {
                    if (!this.tags.ContainsKey(tag))
                    {
                        this.tags.Add(tag, tag);
                    }
                }
            }
        }

        /// <summary>
        /// Set only by the constructor; MenuItem subclasses receive the same value through their
        /// own constructor argument.
        /// </summary>
        public bool isDatalogging { get; private set; } 

        public WheelEntry(string _imagePath, //main category image(ikon)
            string _caption, //main category caption
            List<SubEntry> _subEntries, //caption, description, bigimage
            WheelAttachment[] _wheelAttachments,
            string _tagValues,
            bool _isDatalogging)
        {
            this.subEntries = _subEntries;
            this.imagePath = _imagePath;
            this.caption = _caption;
            this.wheelAttachments = _wheelAttachments;
            this.LoadTags(_tagValues);
            this.isDatalogging = _isDatalogging;
        }
    }

    /// <summary>
    /// Leaf entry on the wheel; it adds only the path of the project it stands for.
    /// </summary>
    public class WheelProject : WheelEntry
    {
        private string projectPath;

        public string ProjectPath
        {
            get
            {
                return this.projectPath;
            }
        }

        public WheelProject(string _imagePath, //ikon
            string _caption, //main category caption
            List<SubEntry> subEntries,
            WheelAttachment[] _attachments,
            string _projectPath, //path
            string _tags,
            bool _isDatalogging)
            : base(_imagePath, _caption, subEntries, _attachments, _tags, _isDatalogging)
        {
            this.projectPath = _projectPath;
        }
    }

    public class WheelGroup : WheelEntry
    {
        public WheelProject[] projects;
        /// <summary>
        /// Starts as null; this class never sets it, so it holds whatever other code assigns.
        /// </summary>
        public WheelProject chosen;

        public WheelGroup(string _imagePath, //ikon
            string _caption, //main category caption
            List<SubEntry> subEntries,
            WheelProject[] _projects,
            WheelAttachment[] _attachments,
            string _tags,
            bool _isDatalogging) 
            : base(_imagePath, _caption, subEntries, _attachments, _tags, _isDatalogging)
        {
            this.projects = _projects;
        }
    }

    /// <summary>
    /// Top-level entry. It always passes false for the data-logging flag and adds a background
    /// image, a toggle color and a numeric weight.
    /// </summary>
    public class WheelCategory : WheelEntry
    {
        public WheelGroup[] groups;
        public string backImagePath;
        private string toggleColor;
        private double weight;
        /// <summary>
        /// Starts as null and is assigned by other code.
        /// </summary>
        public WheelGroup chosen;
        public double Weight { get { return this.weight; } }
        public string ToggleColor { get { return this.toggleColor; } }

        public WheelCategory(string _imagePath, //ikon
            string _backImagePath, //showcase background image
            string _caption, //main category caption
            List<SubEntry> subEntries,
            WheelGroup[] _groups,
            WheelAttachment[] _attachments,
            string _toggleColor,
            string _tags,
            double _weight) :
            base(_imagePath, _caption, subEntries, _attachments, _tags, false)
        {
            this.groups = _groups;
            this.backImagePath = _backImagePath;
            this.toggleColor = _toggleColor;
            this.weight = _weight;
        }
    }
}
