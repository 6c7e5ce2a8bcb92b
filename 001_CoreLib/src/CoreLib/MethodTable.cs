/*
 * Holds the settings of one monitored target in plain fields, each exposed through a get/set
 * property so XmlSerializer can read and write the object. Most properties map to XML attributes
 * on the element. IsVisible has no attribute marker, so it is written as a child element, and
 * TimeGraphs is written as a wrapped list. The only behaviour beyond storage is PublishGroup,
 * which derives a string from UniqueID.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CoreLib
{
    public class MethodTable
    {
        private string targetNameField;

        private string iPField;

        private string dnsField;

        private int traceCountField;

        private string focusPeriodField;

        private int traceIntervalField;

        private string uniqueSaveNameField;

        private string configField;

        private string uniqueIDField;

        private bool isVisibleField;

        private bool targetPausedField;

        private string workspaceDataFileField;

        private string targetSpecificAlertsField;

        /// <summary>
        /// Backing list for TimeGraphs. It starts as null, so code that reads TimeGraphs on a newly
        /// constructed instance must allow for a missing list.
        /// </summary>
        private List<WindowDictionary> timeGraphsField;

        /// <summary>
        /// XmlSerializer leaves out string attributes whose value is null, so after a round trip
        /// they come back null rather than empty.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TargetName
        {
            get
            {
                return this.targetNameField;
            }
            set
            {
                this.targetNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IP
        {
            get
            {
                return this.iPField;
            }
            set
            {
                this.iPField = value;
            }
        }

        /// <summary>
        /// The C# property is named Dns, but the name passed here makes the XML attribute read and
        /// written as DNS, so files use that spelling.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("DNS")]
        public string Dns
        {
            get
            {
                return this.dnsField;
            }
            set
            {
                this.dnsField = value;
            }
        }

        /// <summary>
        /// An integer property stays 0 when its attribute is absent from the XML being read,
        /// because the backing field is never set.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TraceCount
        {
            get
            {
                return this.traceCountField;
            }
            set
            {
                this.traceCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FocusPeriod
        {
            get
            {
                return this.focusPeriodField;
            }
            set
            {
                this.focusPeriodField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TraceInterval
        {
            get
            {
                return this.traceIntervalField;
            }
            set
            {
                this.traceIntervalField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UniqueSaveName
        {
            get
            {
                return this.uniqueSaveNameField;
            }
            set
            {
                this.uniqueSaveNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Config
        {
            get
            {
                return this.configField;
            }
            set
            {
                this.configField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UniqueID
        {
            get
            {
                return this.uniqueIDField;
            }
            set
            {
                this.uniqueIDField = value;
            }
        }

        /// <summary>
        /// This public read/write property has no XmlAttribute marker, so XmlSerializer writes it
        /// as a child element named IsVisible rather than as an attribute like its neighbours.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisibleField;
            }
            set
            {
                this.isVisibleField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TargetPaused
        {
            get
            {
                return this.targetPausedField;
            }
            set
            {
                this.targetPausedField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WorkspaceDataFile
        {
            get
            {
                return this.workspaceDataFileField;
            }
            set
            {
                this.workspaceDataFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TargetSpecificAlerts
        {
            get
            {
                return this.targetSpecificAlertsField;
            }
            set
            {
                this.targetSpecificAlertsField = value;
            }
        }

        /// <summary>
        /// Serialized as one TimeGraphs element wrapping a TimeGraph element for each list item.
        /// Renaming either one stops previously saved XML from being read back into this list.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute("TimeGraphs")]
        [System.Xml.Serialization.XmlArrayItemAttribute("TimeGraph")]
        public List<WindowDictionary> TimeGraphs
        {
            get
            {
                return this.timeGraphsField;
            }
            set
            {
                this.timeGraphsField = value;
            }
        }

        /// <summary>
        /// Passes UniqueID to a helper and returns the string form of its result. If UniqueID was
        /// never set, the helper receives null.
        /// </summary>
        public string PublishGroup()
        {
            return Utils.PcitureScopeSymbolDictionary.FindXmlFile(this.UniqueID).ToString();
        }
    }
}
