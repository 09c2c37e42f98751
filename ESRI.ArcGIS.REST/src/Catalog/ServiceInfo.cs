/*
 * Holds a catalog service's name, type and description, which are set only in the constructor, and
 * checks whether a type string is one of the known service types.
 */
using System;

namespace ESRI.ArcGIS.REST.Catalog
{
  class ServiceInfo
  {
    private string name;
    private string type;
    private string description;

    public ServiceInfo(string name, string type, string description)
    {
      this.name = name;
      this.type = type;
      this.description = description;
    }

    public string Name
    {
      get { return name; }
    }

    public string Type
    {
      get { return type; }
    }

    public string Description
    {
      get { return description; }
    }

    /// <summary>
    /// Only the name and type are joined, with a comma: name "Maps" and type "MapServer" give
    /// "Maps,MapServer". The description is left out.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0},{1}", name, type);
    }

    public static bool IsSupportedType(string type, bool ignoreCase)
    {
      // Returns true at the first entry that compares equal. The comparison is culture-sensitive
      // and respects ignoreCase, and an empty list gives false.
      foreach (string t in Constants.ServiceTypes)
      {
        if (String.Compare(t, type, ignoreCase) == 0)
          return true;
      }
      return false;
    }
  }
}
