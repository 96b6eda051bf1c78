/*
 * Holds the Program Animation plugin's saved settings as strings and moves them between the
 * editor, the bound control and XML. Each property setter stores the value and then raises
 * RaiseSimpleDataChanged and RaisePropertyChanged, so a bound ProgramAnimationControl sees each
 * change through its own property callbacks. Generate writes the scalar values as attributes and
 * the block XML as a raw child element, and TryParse reads them back in the same layout. TryParse
 * then writes the current time in ticks to ControlLoaded, which makes the control rebuild itself
 * once every other value is in place. GetFileNameList reports the main image, the video and every
 * block highlight image as the media this data depends on.
 */
#region Using Directives
using System.Collections.Generic;
using System.Xml;
using NationalInstruments.GuidedHelpFramework.Interfaces;
using System;
using Lego.Obladex.Prototypes.SL.DeepZoom;
using System.Collections.ObjectModel;

#endregion

namespace Lego.Obladex.Prototypes.SL.ProgramAnimation
{
    /// <summary>
    /// Defines Storage Mechansim for the Control - Defines the data that is available to be bound to the control
    /// </summary>
    public class ProgramAnimationControlSimpleData : AbstractSimpleData, IParseGenerateRaw, IUsesMediaDictionary
    {
        #region Property Names

        /// <summary>
        /// These names serve as the XML attribute and element names, as the property-change names,
        /// and as the control's binding paths. Renaming one breaks reading of files saved earlier
        /// and also breaks the binding.
        /// </summary>
        public const string MainImagePropertyName = "MainImageFileName";
        public const string ZoomLevelProperty = "ZoomLevel";
        public const string SlideNoProperty = "SlideNo";
        public const string SlideTypeProperty = "SlideType";
        public const string PositionXProperty = "PositionX";
        public const string PositionYProperty = "PositionY";
        public const string VideoPropertyName = "VideoFileName";
        public const string BlocksPropertyName = "Blocks";

        /// <summary>
        /// ControlLoaded is never written by Generate. It is only a change trigger, and TryParse
        /// sets it from the clock instead of reading it from the file.
        /// </summary>
        public const string ControlLoadProperty = "ControlLoaded";
        #endregion

        #region Fields
        private string mainImageFileName;
        private string zoomLevel;
        private string slideNo;
        private string slideType;
        private string positionx;
        private string positiony;
        private string videoFileName;
        private string blocks;
        private string controlLoaded;
        /// <summary>
        /// This is a shared accumulator for AddHighlightImagesFile's recursion. It holds data only
        /// while GetFileNameList runs, because GetFileNameList clears it at the start of each call.
        /// </summary>
        private List<string> highlightImages = new List<string>();
        #endregion

        #region Construction and Destruction

        public ProgramAnimationControlSimpleData()
        {
            // This must equal the "UniqueID" ExportMetadata on ProgramAnimationControlType and
            // ProgramAnimationControlSimpleDataType, so that this data is paired with that control
            // type.
            UniqueID = "ProgramAnimationPlugin";
        }
        #endregion

        #region Properties

        public override string Version
        {
            get
            {
                //1.0 - Works up until saving from LabVIEW is the only option
                return "1.0";
            }
        }

        public string MainImageFileName
        {
            get { return mainImageFileName; }
            set
            {
                mainImageFileName = value;
                // The generic data-changed notice is raised before the named notice, so both fire
                // on every assignment, even when the value is unchanged.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(MainImagePropertyName);
            }
        }

        public string ZoomLevel
        {
            get { return zoomLevel; }
            set
            {
                zoomLevel = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(ZoomLevelProperty);
            }
        }

        public string SlideNo
        {
            get { return slideNo; }
            set
            {
                slideNo = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(SlideNoProperty);
            }
        }

        public string SlideType
        {
            get { return slideType; }
            set
            {
                slideType = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(SlideTypeProperty);
            }
        }

        public string PositionX
        {
            get { return positionx; }
            set
            {
                positionx = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(PositionXProperty);
            }
        }

        public string PositionY
        {
            get { return positiony; }
            set
            {
                positiony = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(PositionYProperty);
            }
        }

        public string VideoFileName
        {
            get { return videoFileName; }
            set
            {
                videoFileName = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(VideoPropertyName);
            }
        }

        public string Blocks
        {
            get { return blocks; }
            set
            {
                blocks = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(BlocksPropertyName);
            }
        }

        public string ControlLoaded
        {
            get { return controlLoaded; }
            set
            {
                controlLoaded = value;
                RaiseSimpleDataChanged();
                RaisePropertyChanged(ControlLoadProperty);
            }
        }

        /// <summary>
        /// Names are not deduplicated. A highlight file used by three blocks appears three times in
        /// the returned list, once per block.
        /// </summary>
        public IEnumerable<string> GetFileNameList()
        {
            List<string> fileNamesList = new List<string>();
            List<string> highlightImagesList = new List<string>();
            // The highlight names are collected afresh on every call.
            this.highlightImages.Clear();
            fileNamesList.Add(MainImageFileName);
            fileNamesList.Add(VideoFileName);
            
            //Add on the Highlight Images
            if (Blocks != null)
            {
                //Deserialize the data passed from the x3 control
                var bs = XMLSerializer.Deserialize<Collection<BlockElement>>(Blocks);
                // The returned list is the highlightImages field itself. Empty names are filtered
                // out here rather than in the recursion, although the recursion already skips
                // them.
                highlightImagesList = AddHighlightImagesFile(bs);
                foreach (string highlightImage in highlightImagesList)
                {
                    if (!string.IsNullOrEmpty(highlightImage))
                    {
                        fileNamesList.Add(highlightImage);
                    }
                }
            }
            return fileNamesList;
        }

        /// <summary>
        /// The recursion appends to the same highlightImages field, so the nested calls' return
        /// values need not be collected.
        /// </summary>
        private List<string> AddHighlightImagesFile(Collection<BlockElement> blocks)
        {
            // The walk is depth-first, with a parent before its children. For example, block A
            // (a.png) with child B (b.png), followed by sibling C (c.png), yields a.png, b.png,
            // c.png.
            foreach (BlockElement block in blocks)
            {
                if (!string.IsNullOrEmpty(block.HighlightImage))
                {
                    this.highlightImages.Add(block.HighlightImage);
                }
                if (block.Children.Count > 0)
                {
                    this.AddHighlightImagesFile(block.Children);
                }
            }
            return this.highlightImages;
        }

        #endregion

        #region IParseGenerateRaw Implementation

        void IParseGenerateRaw.Generate(XmlWriter xmlWriter)
        {
            // XmlWriter only accepts attributes while a start tag is open. So the caller must have
            // begun the element, and every attribute has to be written before the Blocks child
            // element starts.
            xmlWriter.WriteAttributeString(MainImagePropertyName, MainImageFileName);
            xmlWriter.WriteAttributeString(VideoPropertyName, VideoFileName);
            xmlWriter.WriteAttributeString(ZoomLevelProperty, ZoomLevel);
            xmlWriter.WriteAttributeString(SlideNoProperty, SlideNo);
            xmlWriter.WriteAttributeString(SlideTypeProperty, SlideType);
            xmlWriter.WriteAttributeString(PositionXProperty, PositionX);
            xmlWriter.WriteAttributeString(PositionYProperty, PositionY);

            xmlWriter.WriteStartElement(BlocksPropertyName);
            if (blocks != null)
            {
                // WriteRaw emits the stored block XML unescaped, so it stays real child markup.
                // TryParse's ReadInnerXml then returns that markup as one string.
                xmlWriter.WriteRaw(blocks);
            }
            xmlWriter.WriteEndElement();
        }

        bool IParseGenerateRaw.TryParse(XmlReader xmlReader)
        {
            //gets the value of attributes
            if (xmlReader.MoveToFirstAttribute())
            {
                // Each matching attribute goes through its property setter, so parsing raises a
                // change notice per value. Attributes with any other name are ignored, and a
                // missing attribute leaves its property at its earlier value.
                do
                {
                    //If node type is end element
                    if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }

                    //Put data in the appropriate fields
                    if (xmlReader.LocalName == MainImagePropertyName)
                    {
                        this.MainImageFileName = xmlReader.Value;
                    }
                    else if (xmlReader.LocalName == VideoPropertyName)
                    {
                        this.VideoFileName = xmlReader.Value;
                    }
                    else if (xmlReader.LocalName == ZoomLevelProperty)
                    {
                        // The ToString call on the attribute value returns the same string, so
                        // these branches store the raw text exactly as the first two do.
                        this.ZoomLevel = xmlReader.Value.ToString();
                    }
                    else if (xmlReader.LocalName == SlideNoProperty)
                    {
                        this.SlideNo = xmlReader.Value.ToString();
                    }
                    else if (xmlReader.LocalName == SlideTypeProperty)
                    {
                        this.SlideType = xmlReader.Value.ToString();
                    }
                    else if (xmlReader.LocalName == PositionXProperty)
                    {
                        this.PositionX = xmlReader.Value.ToString();
                    }
                    else if (xmlReader.LocalName == PositionYProperty)
                    {
                        this.PositionY = xmlReader.Value.ToString();
                    }
                } while (xmlReader.MoveToNextAttribute());
            }//goes throug all the attribues

            //Makes sure reader is on the element node, not attribute node
            xmlReader.MoveToElement();

            //Reads the xml
            xmlReader.Read();

            //if reader is on whitespace, read the next node
            if (xmlReader.NodeType == XmlNodeType.Whitespace)
            {
                xmlReader.Read();
            }

            // Read has moved the reader onto the Blocks element. With content, ReadInnerXml stores
            // the inner markup and moves past the end tag. For an empty <Blocks/>, Read only steps
            // over it, and Blocks keeps any earlier value.
            if (!xmlReader.IsEmptyElement)
            {
                //Read the string between start and end element node 
                Blocks = xmlReader.ReadInnerXml();
            }
            else
            {
                xmlReader.Read();
            }

            //if reader is on whitespace, read the next node
            if (xmlReader.NodeType == XmlNodeType.Whitespace)
            {
                xmlReader.Read();
            }

            // The value is set last so that the control's InitControl runs with all parsed values
            // already applied. Because a dependency property's callback runs only when its value
            // changes, using fresh ticks makes each parse trigger a rebuild.
            ControlLoaded = DateTime.Now.Ticks.ToString();

            // The result is true on every path, whatever the XML contained.
            return true;
        }
        #endregion
    }
}
