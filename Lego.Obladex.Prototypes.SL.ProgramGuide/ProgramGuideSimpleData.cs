using System;
using System.Collections.Generic;
using System.Xml;
using NationalInstruments.GuidedHelpFramework.Interfaces;

namespace Lego.Obladex.Prototypes.SL.ProgramGuide
{
	/// <summary>
	/// Holds every lesson setting as a string. Numbers arrive from the control already formatted in
	/// invariant culture, and Blocks holds an XML fragment that is written raw inside a child
	/// element.
	/// </summary>
	public class ProgramGuideSimpleData : AbstractSimpleData, IParseGenerateRaw, IUsesMediaDictionary
	{
        public ProgramGuideSimpleData()
        {
            // Must equal the UniqueID in the export metadata of ProgramGuideControlSimpleDataType
            // and ProgramguideControlType.
            this.UniqueID = "ProgramGuidePlugin";
        }

        /// <summary>
        /// Gets the version of the implementation of this SimpleData class. The Version is
        /// stored with the data saved as a revision property in the *.x3 file. 
        /// </summary>
        public override string Version { get { return "1.0"; } }

        /// <summary>
        /// This simple data implementation contains only one file name string property. For each file
        /// that this simple data type uses, a string containing the media dictionary file name
        /// should be added to the IEnumerable returned by this method.
        /// </summary>
        /// <returns>
        /// An enumerable of strings containing the media dictionary file names that this simple data's
        /// data depends.
        /// </returns>
		public IEnumerable<string> GetFileNameList()
		{
            // Only the main image comes from the media dictionary, so the array always has one
            // entry. That entry is null until an image is chosen.
            return new string[] { this.MainImageFileName };
		}
		
        #region Properties

        /// <summary>
        /// These constants double as the XML attribute names in Generate and TryParse. Renaming one
        /// changes the saved format, and lessons saved earlier would no longer load that value.
        /// </summary>
        public const string MainImagePropertyName = "MainImageFileName";
        string mainImageFileName; 
        public string MainImageFileName
        {
            get
            {
                return mainImageFileName;
            }
            set
            {
                mainImageFileName = value;
                
                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                // Both events fire on every assignment, even when the value is unchanged.
                RaisePropertyChanged(MainImagePropertyName);
            }
        }
        
        public const string BlocksPropertyName = "Blocks";
        string blocks;
        public string Blocks
        {
            get
            {
                return blocks;
            }
            set
            {
                // Written by the control as the XML serialization of its block collection.
                blocks = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(BlocksPropertyName);
            }
        }

        public const string ZoomLevelProperty = "ZoomLevel";
        string zoomLevel;
        public string ZoomLevel
        {
            get
            {
                return zoomLevel;
            }
            set
            {
                zoomLevel = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(ZoomLevelProperty);
            }
        }

        public const string SlideNoProperty = "SlideNo";
        string slideNo;
        public string SlideNo
        {
            get
            {
                return slideNo;
            }
            set
            {
                slideNo = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(SlideNoProperty);
            }
        }

        public const string SlideTypeProperty = "SlideType";
        string slideType;
        public string SlideType
        {
            get
            {
                return slideType;
            }
            set
            {
                slideType = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(SlideTypeProperty);
            }
        }

        public const string PositionXProperty = "PositionX";
        string positionx;
        public string PositionX
        {
            get
            {
                return positionx;
            }
            set
            {
                positionx = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(PositionXProperty);
            }
        }

        public const string PositionYProperty = "PositionY";
        string positiony;
        public string PositionY
        {
            get
            {
                return positiony;
            }
            set
            {
                positiony = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(PositionYProperty);
            }
        }

        public const string ClickTextBlockProperty = "ClickTextBlock";
        string clickTextBlock;
        public string ClickTextBlock
        {
            get
            {
                return clickTextBlock;
            }
            set
            {
                clickTextBlock = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(ClickTextBlockProperty);
            }
        }

        string controlLoaded;
        /// <summary>
        /// Carries no lesson data and is never written by Generate. A new value is assigned after
        /// parsing and after a complete save, so the control's binding fires and the control
        /// reinitializes.
        /// </summary>
        public string ControlLoaded
        {
            get
            {
                return controlLoaded;
            }
            set
            {
                controlLoaded = value;

                // A Simple Data must raise the SimpleDataChanged event when one of its properties changes.
                RaiseSimpleDataChanged();
                RaisePropertyChanged(ControlLoadProperty);
            }
        }

        public string ControlLoadProperty = "ControlLoaded";
        #endregion // Properties

        #region Serialization
        /// <summary>
        /// All attributes must be written before the Blocks child element, because XmlWriter cannot
        /// add attributes once element content has started.
        /// </summary>
        void IParseGenerateRaw.Generate(XmlWriter xmlWriter)
        {
            xmlWriter.WriteAttributeString(ProgramGuideSimpleData.MainImagePropertyName, this.MainImageFileName);
            xmlWriter.WriteAttributeString(ProgramGuideSimpleData.ZoomLevelProperty, this.ZoomLevel);
            xmlWriter.WriteAttributeString(ProgramGuideSimpleData.SlideNoProperty, this.SlideNo);
            xmlWriter.WriteAttributeString(ProgramGuideSimpleData.SlideTypeProperty, this.SlideType);
            xmlWriter.WriteAttributeString(ProgramGuideSimpleData.PositionXProperty, this.PositionX);
            xmlWriter.WriteAttributeString(ProgramGuideSimpleData.PositionYProperty, this.PositionY);
            xmlWriter.WriteAttributeString(ProgramGuideSimpleData.ClickTextBlockProperty, this.ClickTextBlock);

            // The Blocks element is always written, so TryParse can rely on it being there. It is
            // empty when blocks is null, and any raw content must already be well-formed XML.
            xmlWriter.WriteStartElement(BlocksPropertyName);
            if (blocks != null)
            {
                xmlWriter.WriteRaw(blocks);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on this plugin's element. Attributes may come in any order, unknown
        /// ones are skipped, and a missing attribute leaves its property unchanged.
        /// </summary>
        bool IParseGenerateRaw.TryParse(XmlReader xmlReader)
        {
            if (xmlReader.MoveToFirstAttribute())
            {
                do
                {
                    if (xmlReader.NodeType == XmlNodeType.EndElement)
                        break;

                    if (xmlReader.LocalName == MainImagePropertyName)
                    {
                        this.MainImageFileName = xmlReader.Value;
                    }

                    if (xmlReader.LocalName == ZoomLevelProperty)
                    {
                        this.ZoomLevel = xmlReader.Value.ToString();
                    }

                    if (xmlReader.LocalName == SlideNoProperty)
                    {
                        this.SlideNo = xmlReader.Value.ToString();
                    }

                    if (xmlReader.LocalName == SlideTypeProperty)
                    {
                        this.SlideType = xmlReader.Value.ToString();
                    }

                    if (xmlReader.LocalName == PositionXProperty)
                    {
                        this.PositionX = xmlReader.Value.ToString();
                    }

                    if (xmlReader.LocalName == PositionYProperty)
                    {
                        this.PositionY = xmlReader.Value.ToString();
                    }

                    if (xmlReader.LocalName == ClickTextBlockProperty)
                    {
                        this.ClickTextBlock = xmlReader.Value.ToString();
                    }
                }
                while (xmlReader.MoveToNextAttribute());
            }

            // Leaves the attribute list so the next Read moves into the element's content, which
            // is the Blocks element.
            xmlReader.MoveToElement();
            xmlReader.Read();

            // Whitespace between elements appears only when the reader keeps it, so it is skipped
            // at most once here.
            if (xmlReader.NodeType == XmlNodeType.Whitespace)
            {
                xmlReader.Read();
            }

            // ReadInnerXml returns the content without the Blocks tags and moves past its end tag.
            // An empty Blocks element is just stepped over, and Blocks keeps its previous value.
            if (!xmlReader.IsEmptyElement)
                // SimpleData types get Inner XML without the show of the Element, which is handled by the ParseGenerateHandler
                this.Blocks = xmlReader.ReadInnerXml();
            else
                xmlReader.Read();

            // Leaves the reader after the Blocks element for the caller.
            if (xmlReader.NodeType == XmlNodeType.Whitespace)
            {
                xmlReader.Read();
            }

            // Set after all other properties so that the control's ControlLoaded callback runs
            // InitControl with the freshly loaded values.
            ControlLoaded = System.DateTime.Now.Ticks.ToString();

            // Always reports success.
            return true;
        }

        #endregion // Serialization
	}
}
