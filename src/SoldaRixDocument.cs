using System.Collections.Generic;
using Autodesk.Revit.DB;
using SoldaRix.Datas;

namespace SoldaRix
{
    /// <summary>
    /// The SoldaRix data of one Revit document: its typology, options, room types, naming rules,
    /// display flags and the analysis of its rooms and walls.
    /// </summary>
    public class SoldaRixDocument
    {
        public Document RevitDocument { get; private set; }

        public SoldaRixBatimentAnalyser BatimentAnalyser { get; private set; }

        // Stays null until a typology is chosen, so that the first choice asks no question.
        public string CurrentDocumentBuilding { get; set; }

        public List<string> CurrentDocumentOptions { get; set; }

        public List<string> ConfigurationRoomTypes { get; set; }

        public SoldaRixRoomInitializers Initializers { get; set; }

        public bool DisplayRoomsEnabled { get; set; }

        public bool DisplayWallsEnabled { get; set; }

        public SoldaRixDocument(Document document)
        {
            RevitDocument = document;
            CurrentDocumentOptions = new List<string>();
            ConfigurationRoomTypes = new List<string>();
            BatimentAnalyser = new SoldaRixBatimentAnalyser(this);
        }

        /*
        *  Function:  Initialise
        *  --------------------
        *  Stores the chosen typology in the document. Changing the typology removes the room
        *  types already entered.
        *
        *  returns: void
        */
        public void Initialise(string building, List<string> options, List<string> roomTypes)
        {
            using (Transaction t = new Transaction(RevitDocument, "SoldaRix_Initialise"))
            {
                t.Start();

                bool typologyChanged = CurrentDocumentBuilding != null && CurrentDocumentBuilding != building;
                CurrentDocumentBuilding = building;
                CurrentDocumentOptions = options;
                ConfigurationRoomTypes = roomTypes;

                if (typologyChanged)
                {
                    foreach (RoomInfo room in BatimentAnalyser.mRooms)
                    {
                        room.SetRoomKind("");
                    }
                }

                Initializers = SoldaRixRoomInitializers.LoadDefaultInitializers(this);
                SoldaRixSharedParameters.InitialiseDocument(this);
                SoldaRixExtendedStorage.InitialiseDocument(this);

                t.Commit();
            }

            BatimentAnalyser.ReInit();
        }
    }
}
