/*
 * Builds report and report-item objects from configuration DataSets. Standard definitions come
 * from the shared SSReportConfigFile and SSReportItemConfigFile datasets, and custom ones come
 * from the user's site config file, which must be loaded through AssertLoaded before its dataset
 * is read. GetAllReports lists reports with only layout data per item. GetReport fills in full
 * item detail by calling GetReportItem for each item, and GetReportItem adds the query, filters,
 * graph and table layout. Every name put into a DataTable.Select filter first passes through
 * EscapeFilterValue.
 */
using System;
using System.Data;
using System.Collections;
using SmarterStats.Config;

namespace SmarterStats.Config {
  /// <summary>
  /// A report and the report items it contains
  /// </summary>
  public class ConfigReport
{
    /// <summary>
    /// Is this a custom report? True or false
    /// </summary>
    public bool custom;
    
    /// <summary>
    /// Filename of report
    /// </summary>
    public string subReportName = string.Empty;
    
    /// <summary>
    /// Number of columns on report
    /// </summary>
    public int tableColumns = 1;
    
    /// <summary>
    /// GetReport overwrites this from the RemoveSummaryTopResults column, while GetAllReports
    /// leaves it true.
    /// </summary>
    public bool removeSummaryTopResults = true;
    
    /// <summary>
    /// Array of report items
    /// </summary>
    public ConfigReportItem[] reportItems = new ConfigReportItem[0];
    
    /// <summary>
    /// Constructor
    /// </summary>
    public ConfigReport(){	}

    /// <summary>
    /// Returns standard reports first and then the user's custom reports, skipping sub-reports
    /// named "-". Their items carry only name, size, row count and custom flag, with no query,
    /// graph or table data.
    /// </summary>
    public static ConfigReport[] GetAllReports(ConfigUser user)
    {
        SiteConfigFile sitefile = user.confFile;
        ArrayList rptList = new ArrayList();

        // "Parent." in a Select filter reaches the parent row through the table's parent relation,
        // here the report row whose ReportType must be 'Standard'.
        foreach (System.Data.DataRow row in SSReportConfigFile.ConfigDataSet.Tables["SubReport"].Select("SubReportName <> '-' and Parent.ReportType='Standard'"))
        {
            ArrayList reportItems = new ArrayList();
            ConfigReport rpt = new ConfigReport();
            
            rpt.subReportName = DataHelper.SafeString(row["SubReportName"]);
            rpt.custom = false;

            // Add all the report items
            foreach (System.Data.DataRow row2 in SSReportConfigFile.ConfigDataSet.Tables["ReportItem"].Select(String.Format("Parent.SubReportName='{0}'", EscapeFilterValue(rpt.subReportName))))
            {
                ConfigReportItem rptitem = new ConfigReportItem();
                rptitem.reportItemName = DataHelper.SafeString(row2["ReportItemName"]);
                rptitem.tableHeight = DataHelper.SafeInt(row2["TableHeight"]);
                rptitem.tableWidth = DataHelper.SafeInt(row2["TableWidth"]);
                // A missing or unparsable Rows value becomes -1 rather than 0.
                rptitem.rows = DataHelper.SafeInt(row2["Rows"], -1);
                rptitem.custom = DataHelper.SafeBool(row2["Custom"]);
                reportItems.Add(rptitem);
            }

            rpt.reportItems = (ConfigReportItem[])reportItems.ToArray(typeof(ConfigReportItem));
            rptList.Add(rpt);                        
        }        

        // The site file must be loaded before its ConfigDataSet is queried below.
        sitefile.AssertLoaded(user.SiteID);

        // Custom sub-reports are matched by their parent's Username, so only the requesting user's
        // reports are listed.
        foreach (System.Data.DataRow row in sitefile.ConfigDataSet.Tables["SubReport"].Select(String.Format("SubReportName <> '-' and Parent.Username = '{0}'", EscapeFilterValue(user.UserName))))
        {
            ArrayList reportItems = new ArrayList();
            ConfigReport rpt = new ConfigReport();
            
            rpt.subReportName = DataHelper.SafeString(row["SubReportName"]);
            rpt.custom = true;

            // Add all the report items
            foreach (System.Data.DataRow row2 in sitefile.ConfigDataSet.Tables["ReportItem"].Select(String.Format("Parent.SubReportName='{0}'", EscapeFilterValue(rpt.subReportName))))
            {
                ConfigReportItem rptitem = new ConfigReportItem();
                rptitem.reportItemName = DataHelper.SafeString(row2["ReportItemName"]);
                rptitem.tableHeight = DataHelper.SafeInt(row2["TableHeight"]);
                rptitem.tableWidth = DataHelper.SafeInt(row2["TableWidth"]);
                rptitem.rows = DataHelper.SafeInt(row2["Rows"], -1);
                rptitem.custom = DataHelper.SafeBool(row2["Custom"]);
                reportItems.Add(rptitem);
            }

            rpt.reportItems = (ConfigReportItem[])reportItems.ToArray(typeof(ConfigReportItem));
            rptList.Add(rpt);                        
        }

        return (ConfigReport[])rptList.ToArray(typeof(ConfigReport));
    }

    /// <summary>
    /// Builds one fully populated standard item per ReportItemDefinition row. Nothing is caught
    /// here, so an item without a Graph row makes the whole call throw.
    /// </summary>
    public static ConfigReportItem[] GetReportItems(ConfigUser user)
    {        
        ArrayList rptItems = new ArrayList();
        ConfigReportItem rptItem;
        
        foreach (System.Data.DataRow row in SSReportItemConfigFile.ConfigDataSet.Tables["ReportItemDefinition"].Rows)
        {
            rptItem = new ConfigReportItem();
            rptItem.reportItemName = DataHelper.SafeString(row["ReportItemName"]);            
            // GetReportItem fills the object passed by ref and returns that same object.
            rptItem = ConfigReport.GetReportItem(ref rptItem, false, user);
            rptItems.Add(rptItem);
        }

        return (ConfigReportItem[])rptItems.ToArray(typeof(ConfigReportItem));
    }

    /// <summary>
    /// Gets a report item object, refrenced by name
    /// </summary>
    public static ConfigReportItem GetReportItem(ref ConfigReportItem rptItem, bool custom, ConfigUser user)
    {
        // Standard items read the shared item file. Custom items read the user's site file, which
        // is loaded first.
        System.Data.DataSet dSet;
        if(!custom)
        {
            dSet = SSReportItemConfigFile.ConfigDataSet;
        }
        else
        {
            user.confFile.AssertLoaded(user.SiteID);
            dSet = user.confFile.ConfigDataSet;
        }
        
        // Reset the Report Item Collection                
        ConfigReportTable rptTable = new ConfigReportTable();

        System.Data.DataTable tblGraph = dSet.Tables["Graph"];
        System.Data.DataTable tblTableItems = dSet.Tables["TableItems"];

        System.Data.DataTable tblGraphItem = dSet.Tables["GraphItem"];
        System.Data.DataTable tblTableItem = dSet.Tables["TableItem"];
        System.Data.DataTable tblReportItem = dSet.Tables["ReportItemDefinition"];

        // An unknown item name returns null, and GetReport skips null results.
        if (tblReportItem.Select(String.Format("ReportItemName='{0}'", EscapeFilterValue(rptItem.reportItemName))).Length == 0)
            return null;

        //GET REPORT ITEM INFO            
        System.Data.DataRow row = tblReportItem.Select(String.Format("ReportItemName='{0}'", EscapeFilterValue(rptItem.reportItemName)))[0];
        rptItem.query = DataHelper.SafeString(row["Query"]);
        rptItem.reportType = DataHelper.SafeString(row["ReportType"]);

        rptItem.filters = ConfigReport.GetFilters(user, rptItem);
        
        // *** GRAPH INFO            
        //start by getting hte name of the graph                       
        row = tblGraph.Select(String.Format("parent.reportItemName='{0}'", EscapeFilterValue(rptItem.reportItemName)))[0];
        // A Graph row for the item is required, because indexing [0] on an empty Select result
        // throws IndexOutOfRangeException.
        ConfigReportGraph rptGraph = new ConfigReportGraph();
        rptGraph.graphTitle = DataHelper.SafeString(row["GraphTitle"]);
        rptGraph.graphName = DataHelper.SafeString(row["GraphName"]);
        // The default template is used when the column is null or an empty string.
        rptGraph.chartTemplate = DataHelper.SafeString(row["ChartTemplate"], "ChartTemplateDefault.xml");
        //then get the graph item info
        System.Data.DataRow[] rows = tblGraphItem.Select(String.Format("parent.GraphName='{0}'", EscapeFilterValue(rptGraph.graphName)));
        // The array length equals the number of matching GraphItem rows, so a graph with none gets
        // an empty array.
        rptGraph.graphItems = new ConfigReportGraphItem[rows.Length];
        int i;
        for (i = 0; i < rows.Length; i++)
        {
            row = rows[i];
            ConfigReportGraphItem graphItem = new ConfigReportGraphItem();
            graphItem.graphItemName = DataHelper.SafeString(row["GraphItemName"]);            
            graphItem.xCordField = DataHelper.SafeString(row["xCordField"]);
            graphItem.xCordName = DataHelper.SafeString(row["xCordName"]);
            graphItem.yCordField = DataHelper.SafeString(row["yCordField"]);
            graphItem.yCordName = DataHelper.SafeString(row["yCordName"]);
            graphItem.xFormat = DataHelper.SafeString(row["xFormat"]);
            graphItem.yFormat = DataHelper.SafeString(row["yFormat"]);
            graphItem.type = DataHelper.SafeString(row["ChartType"]);            
            rptGraph.graphItems[i] = graphItem;
        }
        rptItem.graphItem = rptGraph;

        // ***** TABLE INFO
        if (tblTableItems.Select(String.Format("parent.reportItemName='{0}'", EscapeFilterValue(rptItem.reportItemName))).Length > 0)
        {
            // The table section is optional; without a TableItems row, the item keeps a new
            // ConfigReportTable with its default field values.
            row = tblTableItems.Select(String.Format("parent.reportItemName='{0}'", EscapeFilterValue(rptItem.reportItemName)))[0];
            rptTable.showRank = DataHelper.SafeBool(row["ShowRank"]);
            rows = tblTableItem.Select(String.Format("parent.reportItemName='{0}'", EscapeFilterValue(rptItem.reportItemName)));
            rptTable.tableItems = new ConfigReportTableItem[rows.Length];
            for (i = 0; i < rows.Length; i++)
            {
                row = rows[i];
                ConfigReportTableItem tableItem = new ConfigReportTableItem();
                tableItem.align = DataHelper.SafeString(row["Align"]);
                tableItem.datafield = DataHelper.SafeString(row["Datafield"]);
                tableItem.expression = DataHelper.SafeString(row["Expression"]);
                tableItem.size = DataHelper.SafeString(row["Size"]);
                tableItem.tableColumnName = DataHelper.SafeString(row["TableColumnName"]);
                tableItem.isFilter = DataHelper.SafeBool(row["isFilter"]);
                tableItem.canSplit = DataHelper.SafeBool(row["canSplit"]);
                tableItem.canResolve = DataHelper.SafeBool(row["canResolve"]);
                tableItem.doTotal = DataHelper.SafeBool(row["doTotal"]);
                tableItem.Clickable= DataHelper.SafeString(row["Clickable"]);
                rptTable.tableItems[i] = tableItem;
            }            
        }
        // Assigned in every case, so callers never see a null tableItem from this method.
        rptItem.tableItem = rptTable;

        return rptItem;
    }    


    /// <summary>
    /// Gets a report object referenced by name
    /// </summary>
    public static ConfigReport GetReport(string reportName, bool custom, ConfigUser user)
    {
        // For custom reports the sub-report row must match both the name and the owning user. A
        // missing row throws at the [0] index below.
        System.Data.DataSet dSet;
        
        ConfigReport report = null;
        // Add the report type
        report = new ConfigReport();
        report.subReportName = reportName;
        report.custom = custom;        
        if(!custom)
        {
            dSet = SSReportConfigFile.ConfigDataSet;
        }
        else
        {
            user.confFile.AssertLoaded(user.SiteID);
            dSet = user.confFile.ConfigDataSet;
        }

        System.Data.DataRow row;
        if (custom)
        {
            row = dSet.Tables["SubReport"].Select(String.Format("SubReportName='{0}' and Parent.UserName='{1}'", EscapeFilterValue(report.subReportName), EscapeFilterValue(user.UserName)))[0];            
        }
        else
        {
            row = dSet.Tables["SubReport"].Select(String.Format("SubReportName='{0}'", EscapeFilterValue(report.subReportName)))[0];                        
        }

        report.removeSummaryTopResults = DataHelper.SafeBool(row["RemoveSummaryTopResults"]);
        // A missing TableColumns value gives 0 here, replacing the field's default of 1.
        report.tableColumns = DataHelper.SafeInt(row["TableColumns"]);

        // Reads the child rows through the first parent relation of the ReportItem table, which is
        // taken to be its link to SubReport.
        System.Data.DataRow[] items = row.GetChildRows(dSet.Tables["ReportItem"].ParentRelations[0]);
        ArrayList reportItems = new ArrayList();

        foreach (System.Data.DataRow item in items)
        {
            //REPORT ITEM INFO
            ConfigReportItem rptItem = new ConfigReportItem();
            rptItem.reportItemName = DataHelper.SafeString(item["ReportItemName"]);
            rptItem.custom = DataHelper.SafeBool(item["Custom"]);
            rptItem.rows = DataHelper.SafeInt(item["Rows"], -1);
            // Width and height fall back to 300, while GetAllReports uses 0 for the same columns.
            rptItem.tableWidth = DataHelper.SafeInt(item["TableWidth"], 300);
            rptItem.tableHeight = DataHelper.SafeInt(item["TableHeight"], 300);
            
            // Each item is loaded on its own, so an item that throws (for example one lacking a
            // Graph row) is left out and the report keeps the rest.
            try
            {
                // The item's own Custom flag, not the report's, decides which dataset
                // GetReportItem reads.
                rptItem = ConfigReport.GetReportItem(ref rptItem, rptItem.custom, user);
                if (rptItem != null) reportItems.Add(rptItem);
                

            }
            catch (Exception ex)
            { ex.ToString(); } 
        }

        report.reportItems = (ConfigReportItem[])reportItems.ToArray(typeof(ConfigReportItem));                
        return report;

    }

    private static ConfigReportItemFilter[] GetFilters(ConfigUser user, ConfigReportItem rptItem)
    {
                     
        return ConfigReportItemFilter.getReportFilters(rptItem.reportItemName, user);            
    }

    /// <summary>
    /// Doubles single quotes so that names can sit inside quoted Select filter literals, so "Bob's"
    /// becomes "Bob''s". A null value is returned unchanged.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        if (value == null) return null;
        return value.Replace("'", "''");
    }

  }
}
