using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;

namespace SoldaRix.Datas
{
    /// <summary>
    /// Client of the SoldaRix server: the typologies, and the wall types proposed for the walls of
    /// the active document. XML both ways; the server's address is in the add-in's settings file.
    /// </summary>
    public class SoldaRixServerConnection
    {
        private static string sConfigurationsCopyFileName = "SoldaRixConfigurations.xml";

        /*
        *  Function:  RequestSoldaRixDatas
        *  --------------------
        *  Gets the typologies from the server and keeps a copy of them, read when the server does
        *  not answer.
        *
        *  returns: SoldaRixConfigurationData, empty when neither the server nor a copy has one
        */
        public static SoldaRixConfigurationData RequestSoldaRixDatas()
        {
            string copyPath = Path.Combine(GetSoldaRixFolder(), sConfigurationsCopyFileName);
            string xml = Send("typologies", null);
            if (xml != null)
            {
                SoldaRixConfigurationData configurations = SoldaRixConfigurationData.Deserialize(xml);
                File.WriteAllText(copyPath, xml, Encoding.UTF8);
                return configurations;
            }
            if (File.Exists(copyPath))
            {
                return SoldaRixConfigurationData.Deserialize(File.ReadAllText(copyPath, Encoding.UTF8));
            }
            return new SoldaRixConfigurationData() { Building = new SoldaRixConfigurationData.BuildingConfig[0] };
        }

        public static SoldaRixWallAffectationsDatas RequestSoldaRixWallAffectationsDatasV1(List<WallInfo> walls, bool flag)
        {
            string answer = RequestWallAffectations("walls/v1", walls, flag);
            return answer == null ? null : SoldaRixWallAffectationsDatas.Deserialize(answer);
        }

        public static SoldaRixWallAffectationsDatasV2 RequestSoldaRixWallAffectationsDatasV2(List<WallInfo> walls, bool flag)
        {
            string answer = RequestWallAffectations("walls/v2", walls, flag);
            return answer == null ? null : SoldaRixWallAffectationsDatasV2.Deserialize(answer);
        }

        /*
        *  Function:  RequestWallAffectations
        *  --------------------
        *  Sends the walls of the active document with the room types on each side. With flag set,
        *  the request and the answer are also written to the SoldaRix folder.
        *
        *  returns: the server's answer, or null when the server does not answer
        */
        private static string RequestWallAffectations(string path, List<WallInfo> walls, bool flag)
        {
            SoldaRixDocument document = SoldaRixApplication.App.DocumentMgr.ActiveDocument;

            SoldaRixWallConfigurationData request = new SoldaRixWallConfigurationData();
            request.Typologie.Typologie = document.CurrentDocumentBuilding;
            request.Typologie.Options = document.CurrentDocumentOptions.ToArray();
            // Walls in error (unconfigured rooms, several room types or levels) are left out, as
            // the commands' warnings tell the user.
            request.WallDatas = walls.Where(x => x.mState == WallInfo.EParoiState.KStateOK).Select(x => new SoldaRixWallConfigurationData.WallData()
            {
                Id = x.mWall.Id.IntegerValue,
                Name = x.mWall.Name,
                RoomIndex1 = GetRoomIndex(document, x.mExteriorRooms),
                RoomIndex2 = GetRoomIndex(document, x.mInteriorRooms),
                WallHeight = UnitUtils.ConvertFromInternalUnits(x.mWall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), UnitTypeId.Millimeters),
                WallLength = UnitUtils.ConvertFromInternalUnits(x.mWall.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypeId.Millimeters)
            }).ToArray();

            string xml;
            using (StringWriter writer = new Commands.WallConfiguration.Utf8StringWriter())
            {
                request.Serialize(writer);
                xml = writer.ToString();
            }

            string answer = Send(path, xml);
            if (flag)
            {
                File.WriteAllText(Path.Combine(GetSoldaRixFolder(), "SoldaRixRequest.xml"), xml, Encoding.UTF8);
                File.WriteAllText(Path.Combine(GetSoldaRixFolder(), "SoldaRixAnswer.xml"), answer ?? "", Encoding.UTF8);
            }
            return answer;
        }

        // -1 stands for no room on that side
        internal static int GetRoomIndex(SoldaRixDocument document, List<RoomInfo> rooms)
        {
            return rooms.Count > 0 ? document.ConfigurationRoomTypes.IndexOf(rooms[0].mRoomKind) : -1;
        }

        // GET when there is no body, else POST; null when the server does not answer
        private static string Send(string path, string body)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    string address = GetServerAddress() + path;
                    if (body == null)
                    {
                        return client.DownloadString(address);
                    }
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    return client.UploadString(address, "POST", body);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        private static string GetServerAddress()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            return configuration.AppSettings.Settings["SoldaRixServerAddress"].Value;
        }

        private static string GetSoldaRixFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SoldaRix");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
