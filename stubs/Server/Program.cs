// Stand-in for the SoldaRix server (the product's HTTP service, which cannot be had): a small HttpListener
// written from the add-in's requests, answering from its data files (Data/typologies.xml, Data/catalogue.xml).
//   SoldaRixServer.exe BASE [DATA_FOLDER]      e.g. SoldaRixServer.exe http://127.0.0.1:47815/soldarix/
// Prints "listening on BASE" once, then serves until killed (it never reads stdin).
//   GET  {base}typologies -> the typologies file (bimconfig of SoldaRixConfigurationData)
//   POST {base}walls/v1   -> SoldaRixWallAffectationsDatas,   body SoldaRixWallConfigurationData
//   POST {base}walls/v2   -> SoldaRixWallAffectationsDatasV2, same body
// The walls are grouped by their pair of room indexes (either order, -1 = outside); each group is offered the
// catalogue's wall types made for its kind of pair whose maxHeight fits its tallest wall (0.01 mm tolerance).
// A group with no type keeps an empty type list (V2: an error too); a wall whose room index is outside the
// typology is left out (V2: a warning). Unknown typology: an empty answer (V2: an error). Bad body: 400;
// other paths under the base: 404.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SoldaRixServer
{
    static class Program
    {
        const string Outside = "Extérieur";
        static XDocument sTypologies;
        static XElement sCatalogue;
        static string sBasePath;

        class Wall
        {
            public int Id, Room1, Room2;
            public string Name;
            public double Height;
        }

        class Group
        {
            public int A, B;
            public List<Wall> Walls = new List<Wall>();
        }

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage : SoldaRixServer.exe http://127.0.0.1:47815/soldarix/ [dossier de données]");
                return 2;
            }
            string prefix = args[0].EndsWith("/") ? args[0] : args[0] + "/";
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            HttpListener listener = new HttpListener();
            try
            {
                sTypologies = XDocument.Load(Path.Combine(data, "typologies.xml"));
                sCatalogue = XDocument.Load(Path.Combine(data, "catalogue.xml")).Root;
                sBasePath = new Uri(prefix).AbsolutePath;
                listener.Prefixes.Add(prefix);
                listener.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SoldaRixServer : " + e.Message);
                return 1;
            }
            Console.WriteLine("listening on " + prefix);
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("SoldaRixServer : " + e.Message);
                    try { Send(context, 500, null); } catch { }
                }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string route = path.StartsWith(sBasePath, StringComparison.Ordinal) ? path.Substring(sBasePath.Length) : null;
            string method = context.Request.HttpMethod;
            if (route == "typologies")
            {
                Send(context, method == "GET" ? 200 : 405, method == "GET" ? sTypologies : null);
            }
            else if (route == "walls/v1" || route == "walls/v2")
            {
                string typology;
                List<Wall> walls;
                if (method != "POST")
                    Send(context, 405, null);
                else if (!ParseRequest(context.Request.InputStream, out typology, out walls))
                    Send(context, 400, null);
                else
                    Send(context, 200, new XDocument(Answer(typology, walls, route == "walls/v2")));
            }
            else
            {
                Send(context, 404, null);
            }
        }

        // Reads a SoldaRixWallConfigurationData; false when the body is not one.
        static bool ParseRequest(Stream body, out string typology, out List<Wall> walls)
        {
            typology = null;
            walls = new List<Wall>();
            try
            {
                XElement root = XDocument.Load(body).Root;
                if (root.Name != "bimconfig" || root.Element("Typologie") == null)
                    return false;
                typology = (string)root.Element("Typologie").Element("typologie");
                foreach (XElement w in root.Elements("WallData"))
                {
                    walls.Add(new Wall
                    {
                        Id = (int)w.Element("Id"),
                        Name = (string)w.Element("Name"),
                        Room1 = (int)w.Element("RoomIndex1"),
                        Room2 = (int)w.Element("RoomIndex2"),
                        Height = (double)w.Element("WallHeight"),
                    });
                    XmlConvert.ToDouble(w.Element("WallLength").Value);
                }
                return true;
            }
            catch (Exception)
            {
                // Malformed XML, a missing element (null cast) or a number that does not parse.
                return false;
            }
        }

        static XElement Answer(string typology, List<Wall> walls, bool v2)
        {
            XElement answer = new XElement("bimconfig");
            XElement building = sTypologies.Root.Elements("building").FirstOrDefault(b => (string)b.Attribute("name") == typology);
            if (building == null)
            {
                if (v2)
                    answer.Add(Error(walls.Select(w => w.Id), "TYPOLOGIE_INCONNUE", "Typologie inconnue : « " + typology + " »."));
                return answer;
            }
            List<string> rooms = building.Elements("room").Select(r => r.Value).ToList();

            List<Group> groups = new List<Group>();
            List<XElement> warnings = new List<XElement>();
            foreach (Wall wall in walls)
            {
                if (wall.Room1 < -1 || wall.Room1 >= rooms.Count || wall.Room2 < -1 || wall.Room2 >= rooms.Count)
                {
                    warnings.Add(new XElement("warning", string.Format(CultureInfo.InvariantCulture,
                        "Le mur {0} ({1}) a un type de pièce absent de la typologie « {2} » : il n'est pas configuré.",
                        wall.Name, wall.Id, typology)));
                    continue;
                }
                // -1 (outside) goes second, otherwise the smaller index first.
                int a = Math.Min(wall.Room1, wall.Room2), b = Math.Max(wall.Room1, wall.Room2);
                if (a == -1) { a = b; b = -1; }
                Group group = groups.Find(g => g.A == a && g.B == b);
                if (group == null)
                {
                    group = new Group { A = a, B = b };
                    groups.Add(group);
                }
                group.Walls.Add(wall);
            }

            List<XElement> usedTypes = new List<XElement>();
            List<XElement> affectations = new List<XElement>();
            List<XElement> errors = new List<XElement>();
            foreach (Group group in groups)
            {
                string description = (group.A == -1 ? Outside : rooms[group.A]) + " / " + (group.B == -1 ? Outside : rooms[group.B]);
                string use = group.A == -1 ? null : group.B == -1 ? "exterior" : group.A == group.B ? "same" : "different";
                double height = group.Walls.Max(w => w.Height);
                List<XElement> types = sCatalogue.Elements("wallType")
                    .Where(t => (string)t.Attribute("use") == use && (double)t.Attribute("maxHeight") >= height - 0.01).ToList();
                usedTypes.AddRange(types.Where(t => !usedTypes.Contains(t)));
                affectations.Add(new XElement("wallAffectation",
                    new XElement("description", description),
                    new XElement("wall", string.Join(",", group.Walls.Select(w => w.Id))),
                    new XElement(v2 ? "wallType" : "wallTypes", string.Join(",", types.Select(t => (string)t.Attribute("id"))))));
                if (types.Count == 0 && v2)
                {
                    errors.Add(Error(group.Walls.Select(w => w.Id), "AUCUN_TYPE_DE_PAROI", string.Format(CultureInfo.InvariantCulture,
                        use == null ? "Aucun type de paroi pour « {0} » : pas de pièce de part et d'autre."
                            : "Aucun type de paroi du catalogue pour « {0} » avec une hauteur de {1:0} mm.", description, height)));
                }
            }

            // Materials used by the offered types: V1 the first of each layer, V2 all the variants.
            List<string> materialIds = usedTypes.SelectMany(t => t.Elements("layer"))
                .SelectMany(l => v2 ? LayerMaterials(l) : LayerMaterials(l).Take(1)).Distinct().ToList();
            foreach (string id in materialIds)
            {
                XElement material = new XElement(sCatalogue.Elements("material").First(m => (string)m.Attribute("id") == id));
                if (!v2)
                    material.Elements().Where(e => e.Name.LocalName.StartsWith("variant")).Remove();
                answer.Add(material);
            }
            answer.Add(usedTypes.Select(t => WallType(t, v2)));
            answer.Add(affectations, warnings, errors);
            return answer;
        }

        static string[] LayerMaterials(XElement layer)
        {
            return ((string)layer.Attribute("materials")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static XElement WallType(XElement type, bool v2)
        {
            List<XElement> layers = new List<XElement>();
            foreach (XElement l in type.Elements("layer"))
            {
                string[] materials = LayerMaterials(l);
                XElement layer = new XElement("layer", new XAttribute("id", materials[0]), l.Attribute("thickness"));
                if (v2)
                    layer.Add(l.Attribute("structure"), l.Attribute("description"), materials.Select(m => new XElement("material", m)));
                layers.Add(layer);
            }
            return new XElement("wallType", type.Attribute("id"), type.Element("name"), type.Element("description"),
                v2 ? (object)new XElement("layers", layers) : layers, type.Elements("parameter"));
        }

        static XElement Error(IEnumerable<int> wallIds, string code, string description)
        {
            return new XElement("error", new XElement("Id", string.Join(",", wallIds)),
                new XElement("errorCode", code), new XElement("description", description));
        }

        static void Send(HttpListenerContext context, int status, XDocument document)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            if (document != null)
            {
                MemoryStream buffer = new MemoryStream();
                XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
                using (XmlWriter writer = XmlWriter.Create(buffer, settings))
                    document.Save(writer);
                byte[] bytes = buffer.ToArray();
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }
    }
}
