/*
 * Maps room names to room types through an ordered, XML-serializable list of regular-expression
 * rules, kept per building configuration. LoadDefaultInitializers reads the list from a file named
 * after the configuration under the user's application-data folder. It builds defaults from the
 * document's configured room types when there is no file, or when the stored rules name types the
 * configuration no longer has. SaveDefaultInitializers writes the list back to the same file.
 * InitializeRooms applies the document's rules so that the first matching rule sets each analysed
 * room's kind, GetRoomInitializerInfos and GetNbrRooms count matches, and RegExpToUser and
 * UserToRegExp convert between stored patterns and a wildcard form shown to users.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SoldaRix.Datas
{
  [XmlRootAttribute("RoomInitializers")]
  public class SoldaRixRoomInitializers
  {
		/// <summary>
		/// One rule: a pattern tested against room names and the room type given to the rooms it
		/// matches. The parameterless constructor and public setters let XmlSerializer rebuild it
		/// from the RegExp and RoomType elements.
		/// </summary>
		public class RoomInitializer
		{
      public RoomInitializer()
      {
      }
      /// <summary>
      /// The default pattern .* matches any name, so a rule built with only a type catches every
      /// room.
      /// </summary>
      public RoomInitializer(string inRoomType, string inRegExp = ".*")
      {
        mRegExp = inRegExp;
        mRoomType = inRoomType;
      }
      [XmlElementAttribute("RegExp")]
      public string RegExp
      {
        get
        {
          return mRegExp;
        }
        set
        {
          mRegExp = value;
        }
      }
      [XmlElementAttribute("RoomType")]
      public string RoomType
      {
        get
        {
          return mRoomType;
        }
        set
        {
          mRoomType = value;
        }
      }
      /// <summary>
      /// Counts analysed rooms whose name matches this rule, whatever other rules also match;
      /// Regex.IsMatch finds a match anywhere in the name unless the pattern is anchored.
      /// </summary>
      public int GetNbrRooms(SoldaRixDocument doc)
      {
        int rNbr = 0;
        foreach (RoomInfo ri in doc.BatimentAnalyser.mRooms)
        {
          if (Regex.IsMatch(ri.mName, mRegExp)) rNbr++;
        }
        return rNbr;
      }
      /// <summary>
      /// Sets only the room type; RegExp stays null until it is assigned.
      /// </summary>
      public RoomInitializer(string configuration)
      {
        mRoomType = configuration;
      }
      private string mRegExp;
      private string mRoomType;
    }
    /// <summary>
    /// Order matters: InitializeRooms gives a room the type of the first rule that matches.
    /// </summary>
    private List<RoomInitializer> mInitializers;
    [XmlElementAttribute("Initializer")]
    public RoomInitializer[] Initializers
    {
      // Returns a new array on each call, so replacing its slots does not alter the list; GetList
      // exposes the live list instead.
      get
      {
        return mInitializers.ToArray();
      }
      set
      {
        mInitializers = value.ToList<RoomInitializer>();
      }
    }
    
    /// <summary>
    /// Empty constructor
    /// </summary>
    public SoldaRixRoomInitializers()
    {
      mInitializers = new List<RoomInitializer>();
    }

    /// <summary>
    /// Replaces all rules with one per room type, in the given order, each matching names that
    /// start with that type regardless of case. Example: "Living room" escapes to "Living\ room",
    /// turns back into "Living room", and gives "(?i)^Living room.*".
    /// </summary>
    public void InitializeDefault(List<String> inRooms)
    {
      mInitializers = new List<RoomInitializer>();
      for(int i = 0; i < inRooms.Count; i++)
			{
        // Regex characters in the room type are escaped so that they match themselves; spaces need
        // no escape and stay readable in the rules dialog.
        string r = "(?i)^" + Regex.Escape(inRooms[i]).Replace("\\ ", " ") + ".*";
        RoomInitializer ri = new RoomInitializer(inRooms[i], r);
        mInitializers.Add(ri);
      }
    }
    public bool Serialize(TextWriter inWriter)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(SoldaRixRoomInitializers));
      serializer.Serialize(inWriter, this);
      return true;
    }

    public static SoldaRixRoomInitializers Deserialize(TextReader inReader)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(SoldaRixRoomInitializers));
      return serializer.Deserialize(inReader) as SoldaRixRoomInitializers;
    }
    /// <summary>
    /// Strips the case flag and the anchor and turns .* into *, so "(?i)^Kitchen.*" shows as
    /// "Kitchen*".
    /// </summary>
    public static string RegExpToUser(string inRegExp)
    {
      return inRegExp.Replace("(?i)", "").Replace("^", "").Replace(".*", "*");
    }
    /// <summary>
    /// Reverse of RegExpToUser: "Bath*" becomes "(?i)^Bath.*". Other characters pass through
    /// unescaped, so they keep any regex meaning.
    /// </summary>
    public static string UserToRegExp(string inUserExp)
    {
      string rUserExp =("(?i)^" + inUserExp).Replace("*",".*");
      return rUserExp;
    }
    
    public List<RoomInitializer> GetList()
    {
      return mInitializers;
    }

    public void AddInitializer(RoomInitializer inInit)
    {
      mInitializers.Add(inInit);
    }
    /// <summary>
    /// The index must lie within the list; the List indexer throws ArgumentOutOfRangeException
    /// otherwise.
    /// </summary>
    public void Replace(int i, RoomInitializer rInit)
    {
      mInitializers[i] = rInit;
    }
    /// <summary>
    /// Equal when both lists have the same length and the same pattern and type at each position,
    /// so the order of the rules counts.
    /// </summary>
    public override bool Equals(object inOther)
    {
      if (inOther is SoldaRixRoomInitializers other)
      {
        bool rEqual = other.Initializers.Length == this.Initializers.Length;
        if (rEqual)
        {
          for (int i = 0; i < other.Initializers.Length; i++)
          {
            RoomInitializer roomOther = other.Initializers[i];
            RoomInitializer r = this.Initializers[i];
            rEqual = rEqual && roomOther.RegExp == r.RegExp;
						rEqual = rEqual && roomOther.RoomType == r.RoomType;
          }
        }
        return rEqual;
      }
      return false;
    }
    /// <summary>
    /// The file name is the building configuration name plus .xml; an existing file is overwritten.
    /// </summary>
    public static void SaveDefaultInitializers(SoldaRixDocument doc, SoldaRixRoomInitializers initializers)
    {
      string configName = doc.CurrentDocumentBuilding;
      string directoryName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SoldaRix");
      if (!Directory.Exists(directoryName))
      {
        Directory.CreateDirectory(directoryName);
      }
      string fileName = Path.Combine(directoryName, configName + ".xml");
      StringBuilder rSB = new StringBuilder();
      using (TextWriter txtWriter = new StringWriter(rSB))
      {
        initializers.Serialize(txtWriter);
        File.WriteAllText(fileName, rSB.ToString());
      }
    }
    /// <summary>
    /// Deserialized rules are kept only if AreInitializersObsoletes finds every room type still in
    /// the configuration. Otherwise defaults are built and the stale file is removed, so later
    /// loads start from defaults until the rules are saved again.
    /// </summary>
    public static SoldaRixRoomInitializers LoadDefaultInitializers(SoldaRixDocument doc)
    {
      SoldaRixRoomInitializers rInits = new SoldaRixRoomInitializers();
      string configName = doc.CurrentDocumentBuilding;
      string directoryName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SoldaRix");
      string fileName = Path.Combine(directoryName, configName + ".xml");
      if (File.Exists(fileName))
      {
        using (StreamReader reader = new StreamReader(fileName))
        {
          rInits = SoldaRixRoomInitializers.Deserialize(reader);
          // Closes the file before the possible delete below, which needs the handle released.
          reader.Close();
          // is it selected the right one ?
          if (AreInitializersObsoletes(rInits, configName))
					{
            rInits.InitializeDefault(doc.ConfigurationRoomTypes);
            File.Delete(fileName);
          }
        }
      }
      else
      {
        rInits.InitializeDefault(doc.ConfigurationRoomTypes);
        
      }
      return rInits;
    }
    /// <summary>
    /// Checks if all initializers refers to existing RoomConfigurations
    /// </summary>
    /// <param name="inInitialisers"></param>
    /// <param name="inConfigurationName"></param>
    /// <returns></returns>
    public static bool AreInitializersObsoletes(SoldaRixRoomInitializers inInitialisers, string inConfigurationName)
    {
      // Returns true when the configuration is unknown or when any rule names a type it lacks; an
      // empty rule list with a known configuration is not obsolete.
      SoldaRixConfigurationData.BuildingConfig roomConfigs = SoldaRixApplication.App.SoldaRixConfigurations.FindConfig(inConfigurationName);
      if (roomConfigs == null) return true;
      foreach (SoldaRixRoomInitializers.RoomInitializer initializer in inInitialisers.Initializers)
      {
        if (!roomConfigs.RoomConfigurations.Contains(initializer.RoomType)) return true;
      }
      return false;
    }

    /// <summary>
    /// Returns statistics about rooms selection by initializers for analysis->batiments
    /// </summary>
    /// <param name="doc">
    /// SoldaRixDocument project info</param>
    /// <returns>Number of matching rooms per initializer</returns>
    public static IDictionary<RoomInitializer, int> GetRoomInitializerInfos(SoldaRixDocument doc)
    {
      // Keys are rule objects compared by reference, because RoomInitializer does not override
      // Equals. A room that matches two rules counts once for each, and rules that match no room
      // are absent rather than zero.
      Dictionary<RoomInitializer, int> rDicRINbr = new Dictionary<RoomInitializer, int>();
      foreach (RoomInfo ri in doc.BatimentAnalyser.mRooms)
      {
        foreach (RoomInitializer rInit in doc.Initializers.Initializers)
        {
          if (Regex.IsMatch(ri.mName, rInit.RegExp))
          {
            if (rDicRINbr.ContainsKey(rInit))
            {
              rDicRINbr[rInit] = rDicRINbr[rInit] + 1;
            }
            else
            {
              rDicRINbr.Add(rInit, 1);
            }
          }
        }
      }
      return rDicRINbr;
    }

    /// <summary>
    /// Applies RoomInitialiers
    /// </summary>
    /// <param name="doc"></param>
    public static void InitializeRooms(SoldaRixDocument doc)
    {
      // Rules are tried in list order and the inner loop stops at the first match; rooms that
      // match no rule are left unchanged. Matching here uses the Revit room's Name.
      foreach (RoomInfo ri in doc.BatimentAnalyser.mRooms)
      {
        foreach (RoomInitializer rInit in doc.Initializers.Initializers)
        {
          if (Regex.IsMatch(ri.mRoom.Name, rInit.RegExp))
          {
            ri.SetRoomKind(rInit.RoomType);
            break;
          }
        }
      }
    }
  }
}
