/*
 * Fills the drop-down with a "please choose" entry followed by countries read from
 * App_Data/Countries.xml. The XML is parsed once into a static list shared by all instances and
 * requests, under a lock, and later calls reuse that list.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using EvbeDex.Common;

#endregion

namespace EvbeDex.Web.Controls
{
  /// <summary>
  /// Standard CountryDropDown
  /// </summary>
  [ToolboxData("<{0}:CountryDropDown runat=server />")]
  public class CountryDropDown : DropDownList
  {
    /// <summary>
    /// Shared by every control and request; stays empty until GetCountries first succeeds in adding
    /// entries.
    /// </summary>
    private static List<CountryInfo> Countries = new List<CountryInfo>();

    public class CountryInfo
    {
      public string Name;
      public string ID;
    }

    public CountryDropDown()
    {
    }

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      // Only fills the list when it has no items, so items already declared in markup are left
      // alone.
      if (Items.Count == 0)
      {
        // The empty value lets validation tell "nothing chosen" apart from a real country.
        Items.Add(new ListItem("-- Please choose one --", "", true));
        List<CountryInfo> list = GetCountries();
        foreach (CountryInfo ci in list)
          Items.Add(new ListItem(ci.Name, ci.ID, true));
      }
    }

    public static List<CountryInfo> GetCountries()
    {
      // Double-checked locking: the outer test skips the lock once the list is filled, and the
      // inner test stops a second thread that waited on the lock from loading the file again.
      if (Countries.Count == 0)
      {
        lock (Countries)
        {
          if (Countries.Count == 0)
          {
            try
            {
              // Needs HttpContext.Current, so the first call must come during a request.
              string path = HttpContext.Current.Server.MapPath("~/App_Data/Countries.xml");
              FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
              XmlReader reader = XmlReader.Create(fs);
              while (reader.Read())
              {
                if (reader.Name == "Country")
                {
                  CountryInfo ci = new CountryInfo();
                  ci.Name = reader.ReadElementContentAsString();
                  // The value is the lower-cased display text, e.g. "France" gives "france".
                  ci.ID = ci.Name.ToLowerInvariant();
                  Countries.Add(ci);
                }
              }
              reader.Close();
              fs.Close();
            }
            catch { }
          }
        }
      }
      // Returns the shared list itself, not a copy.
      return Countries;
    }
  }
}
