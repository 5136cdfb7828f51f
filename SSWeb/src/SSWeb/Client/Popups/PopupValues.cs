/*
 * Copies report and chart popup parameters from an HTTP request into public fields, keeping each
 * field's default when its key is absent.
 */
using System;
using System.Web;

namespace SSWeb.Client.Popups
{
  public class PopupValues
  {
    public PopupValues()
    {
    }

    /// <summary>
    /// ReportType is lower-cased with the invariant culture. StartDate, EndDate and Rows also skip
    /// empty strings, and text that cannot be parsed makes DateTime.Parse or Convert.ToInt32 throw
    /// from this constructor. The other string keys are copied as they are, including empty values.
    /// </summary>
    public PopupValues( HttpRequest req)
    {
      if ( req["ReportType"] != null)
        ReportType = req["ReportType"].ToLower(System.Globalization.CultureInfo.InvariantCulture);
      if ( req["ReportID"] != null)
        ReportID = req["ReportID"];
      if ( req["StartDate"] != null && req["StartDate"] != "")
        StartDate = DateTime.Parse( req["StartDate"]);
      if ( req["EndDate"] != null && req["EndDate"] != "")
        EndDate = DateTime.Parse( req["EndDate"]);
      if ( req["Rows"] != null && req["Rows"] != "")
        Rows = Convert.ToInt32( req["Rows"]);
      if ( req["Sort"] != null)
        Sort = req["Sort"];
      if ( req["ChartType"] != null)
        ChartType = req["ChartType"];
      if ( req["ChartValue1"] != null)
        ChartValue1 = req["ChartValue1"];
      if ( req["ChartValue2"] != null)
        ChartValue2 = req["ChartValue2"];
      if ( req["INTFile"] != null)
        INTFile = req["INTFile"];
      if ( req["FilterSetGuid"] != null)
        FilterSetGuid = req["FilterSetGuid"];
      if (req["Question"] != null)
        Question = req["Question"];
      if (req["SpiderFilter"] != null)
        SpiderFilter = req["SpiderFilter"];
    }

    public string ReportType = "";
    public string ReportID = "";
    /// <summary>
    /// DateTime.MinValue marks a date that the request did not supply.
    /// </summary>
    public DateTime StartDate = DateTime.MinValue;
    public DateTime EndDate = DateTime.MinValue;
    public int Rows = 0;
    public string Sort = "";
    public string ChartType = "";
    public string ChartValue1 = "";
    public string ChartValue2 = "";
    public string INTFile = "";
    public string FilterSetGuid = "";
    public string Question = "";
    public string SpiderFilter = "";
  }
}
