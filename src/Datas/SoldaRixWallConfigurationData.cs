/*
 * XML form of a wall configuration, written with XmlSerializer under a bimconfig root: a typology
 * with its options, and a list of walls, each with a name, an integer id, two room indexes, a
 * height and a length. Each Serialize overload writes the object to the given writer and returns
 * true. The constructor creates an empty typology, so a Typologie element is written even when the
 * caller never sets one. WallDatas stays null, and no WallData elements are produced, until an
 * array is assigned.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;


namespace SoldaRix.Datas
{
    [XmlRoot( "bimconfig" )]
    public class SoldaRixWallConfigurationData
    {
        [XmlElement("Typologie")]
        public TypologieData Typologie { set; get; }

        /// <summary>
        /// Each wall becomes its own WallData element directly under the root, with no wrapping
        /// element for the array.
        /// </summary>
        [XmlElement("WallData")]
        public WallData[] WallDatas { set; get; }

       

        public class TypologieData
        {
            [XmlElement("typologie")]
            public string Typologie { set; get; }

            /// <summary>
            /// Each option becomes a separate Option element inside the typology, with no wrapping
            /// element.
            /// </summary>
            [XmlElement("Option")]
            public string[ ] Options { set; get; }
        }

        public class WallData
        {
            [XmlElement("Name")]
            public string Name { set; get; }

            [XmlElement("Id")]
            public int Id { set; get; }

            [XmlElement("RoomIndex1")]
            public int RoomIndex1 { set; get; }

            [XmlElement("RoomIndex2")]
            public int RoomIndex2 { set; get; }

            [XmlElement("WallHeight")]
            public double WallHeight { set; get; }

            [XmlElement("WallLength")]
            public double WallLength { set; get; }
        }

        public bool Serialize( System.IO.TextWriter inWriter )
        {
            XmlSerializer serializer = new XmlSerializer( typeof( SoldaRixWallConfigurationData ) );
            serializer.Serialize( inWriter, this );
            return true;
        }

        /// <summary>
        /// StreamWriter derives from TextWriter, so this overload is chosen when a StreamWriter is
        /// passed and gives the same output as the other.
        /// </summary>
        public bool Serialize( System.IO.StreamWriter inWriter )
        {
            XmlSerializer serializer = new XmlSerializer( typeof( SoldaRixWallConfigurationData ) );
            serializer.Serialize( inWriter, this );
            return true;
        }

        public SoldaRixWallConfigurationData()
        {
            Typologie = new TypologieData();
           
        }
    }
}
