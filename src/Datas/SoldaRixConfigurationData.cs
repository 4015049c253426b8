/*
 * Maps the XML configuration file to objects with XmlSerializer. A bimconfig root holds building
 * elements, each with a name attribute, a list of room strings and a list of named options. Each
 * option holds value elements whose text is the value and whose default attribute marks one as the
 * default. Serialize and the two Deserialize overloads convert whole documents, and FindConfig
 * picks a building by name.
 */
using System.IO;
using System.Xml.Serialization;

namespace SoldaRix.Datas
{
    [XmlRoot("bimconfig")]
    public class SoldaRixConfigurationData
    {
        /// <summary>
        /// One building element: the name attribute, its room element texts and its option
        /// elements.
        /// </summary>
        public class BuildingConfig
        {
            [XmlElement("room")]
            public string[] RoomConfigurations
            {
                get { return mRoomConfigurations; }
                set { mRoomConfigurations = value; }
            }
            [XmlElement("option")]
            public BuildingOption[] Options
            {
                get { return mOptions; }
                set { mOptions = value; }
            }
            [XmlAttribute("name")]
            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }
            // Written to XML only through Name and RoomConfigurations.
            [XmlIgnore]
            public string mName;
            [XmlIgnore]
            public string[] mRoomConfigurations;
            private BuildingOption[] mOptions;
        }
        public class BuildingOption
        {
            [XmlAttribute("name")]
            public string Name
            {
                get { return mName; }
                set { mName = value; }
            }
            [XmlElement("value")]
            public BuildingOptionValue[] Values
            {
                get { return mValues; }
                set { mValues = value; }
            }
            private string mName;
            private BuildingOptionValue[] mValues;
        }
        /// <summary>
        /// AnonymousType keeps this class from appearing as a separate named type in the generated
        /// XML schema.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class BuildingOptionValue
        {
            /// <summary>
            /// The @ escapes the C# keyword so the XML attribute is named default.
            /// </summary>
            [XmlAttribute]
            public bool @default
            {
                get { return mDefaultField; }
                set { mDefaultField = value; }
            }

            /// <summary>
            /// XmlText makes the value the element's text content rather than a child element.
            /// </summary>
            [XmlText]
            public string Value
            {
                get { return mValueField; }
                set { mValueField = value; }
            }
            private bool mDefaultField;
            private string mValueField;
        }
        private BuildingConfig[] mBuildingConfigs;

        [XmlElement("building")]
        public BuildingConfig[] Building
        {
            get { return mBuildingConfigs; }
            set { mBuildingConfigs = value; }
        }

        /// <summary>
        /// Always returns true; errors from the serializer are not caught and reach the caller.
        /// </summary>
        public bool Serialize(StreamWriter inWriter)
        {
            XmlSerializer xmlser = new XmlSerializer(typeof(SoldaRixConfigurationData));
            xmlser.Serialize(inWriter, this);
            return true;
        }

        public static SoldaRixConfigurationData Deserialize(StreamReader inReader)
        {
            XmlSerializer xmlserializer = new XmlSerializer(typeof(SoldaRixConfigurationData));
            return xmlserializer.Deserialize(inReader) as SoldaRixConfigurationData;
        }

        /// <summary>
        /// Parses XML held in memory, the same way the StreamReader overload reads a stream.
        /// </summary>
        public static SoldaRixConfigurationData Deserialize(string inXmlString)
        {
            XmlSerializer xmlserializer = new XmlSerializer(typeof(SoldaRixConfigurationData));
            TextReader tr = new StringReader(inXmlString);
            return xmlserializer.Deserialize(tr) as SoldaRixConfigurationData;
        }

        //! Return the config with name in SoldaRixConfigurationData
        public BuildingConfig FindConfig(string inConfigName)
        {
            // Linear search that returns the first building whose Name matches exactly, or null;
            // Building must be non-null before this is called.
            for (int  i = 0; i < mBuildingConfigs.Length; ++i)
            {
                if (mBuildingConfigs[i].Name == inConfigName)
                {
                    return mBuildingConfigs[i];
                }
            }
            return null;
        }
    }
}
