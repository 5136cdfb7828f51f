/*
 * Holds report item and standard report definitions keyed by report ID, and reads or writes them
 * as one ReportConfig XML document. Load replaces the current contents. Save writes report items
 * in sorted key order, followed by the standard reports.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;

namespace SmarterStats.Config.V3
{
	public class ReportConfigFile
	{
		public Hashtable ReportItems=new Hashtable();
		public Hashtable StandardReports=new Hashtable();
		public string[] StandardReportIDs=new string[0];

		public ReportConfigFile()
		{
		}

		public ReportItem GetReportItem(string id) {
			return (ReportItem)ReportItems[id];
		}

		public StandardReport GetStandardReport(string id) {
			return (StandardReport)StandardReports[id];
		}

		private void Clear() {
			ReportItems.Clear();
			StandardReports.Clear();
		}

		public void Save(string filename,bool saveDetailedRecord) {
			XmlTextWriter writer=null;
			try {
				writer = new XmlTextWriter(filename,Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement("ReportConfig");
				
				// Sort the report item names.
				string[] sortNames=new String[ReportItems.Keys.Count];
				int ii=0;
				foreach (string name in ReportItems.Keys) {sortNames[ii++]=name;}
				// Array.Sort on strings compares them using the current culture.
				System.Array.Sort(sortNames);

				foreach (string name in sortNames) {
					ReportItem ri=(ReportItem)ReportItems[name];
					ri.SaveToXml(writer);
				}
							// Hashtable enumeration order is unspecified, so standard reports may
							// be written in a different order from one save to the next.
							foreach (StandardReport sr in StandardReports.Values) {
								sr.SaveToXml(writer);
							}
							
				writer.WriteEndElement();
				writer.WriteEndDocument();
			} finally {
				if (writer!=null) { writer.Close(); }
			}
		}

		public void Save(string filename) {
			Save(filename,false);
		}

		/// <summary>
		/// Clears both tables first, then hands each non-empty reportitem, standardreport or
		/// standardreportitem element, with names matched case-insensitively, to the matching
		/// LoadFromXml; self-closing elements are skipped. A repeated ID replaces the earlier table
		/// entry but appears twice in StandardReportIDs, which keeps file order.
		/// </summary>
		public void Load(string filename) {
			ArrayList standardReportIds=new ArrayList();
			XmlTextReader reader=null;
			Clear();
			try {
				reader=new XmlTextReader(filename);
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
						switch (reader.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture)) {
							case "reportitem":
								ReportItem ri=new ReportItem();
								ri.LoadFromXml(reader);
								ReportItems[ri.ReportID]=ri;
								break;
								case "standardreport":
								case "standardreportitem":
								StandardReport sr=new StandardReport();
								sr.LoadFromXml(reader);
								StandardReports[sr.ReportID]=sr;
								standardReportIds.Add(sr.ReportID);
								break;
						}
					}
				}
			} finally {
				if (reader!=null) { reader.Close(); }
			}
			StandardReportIDs=(string[])standardReportIds.ToArray(typeof(string));
		}
	}
}
