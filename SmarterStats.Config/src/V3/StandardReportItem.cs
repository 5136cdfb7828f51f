/*
 * Reads and writes one standard report entry as element attributes. Missing attributes keep the
 * defaults, and SaveToXml omits flags left at true, so a round trip restores them.
 */
using System;
using System.Xml;

namespace SmarterStats.Config.V3
{
	public class StandardReportItem
	{
		public string ReportItemID="";
		public bool ShowChart=true;
		public bool ShowTable=true;

		public StandardReportItem()
		{
		}

		public void LoadFromXml(XmlTextReader reader) {
			if (reader["reportItemID"]!=null) { this.ReportItemID=reader["reportItemID"]; }
			// Convert.ToBoolean accepts True or False in any case and throws on other text.
			if (reader["showChart"]!=null) { this.ShowChart=Convert.ToBoolean(reader["showChart"]); }
			if (reader["showTable"]!=null) { this.ShowTable=Convert.ToBoolean(reader["showTable"]); }
		}

		public void SaveToXml(XmlTextWriter writer) {
			writer.WriteStartElement("StandardReportItem");
			writer.WriteAttributeString("reportItemID",ReportItemID);
			if (!ShowChart) { writer.WriteAttributeString("showChart",ShowChart.ToString()); }
			if (!ShowTable) { writer.WriteAttributeString("showTable",ShowTable.ToString()); }
			writer.WriteEndElement();
		}
	}
}
