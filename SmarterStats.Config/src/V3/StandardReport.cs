namespace SmarterStats.Config.V3
{
	using System;
	using System.Collections;
	using System.Web;
	using System.Web.SessionState;
	using System.Xml;

	///-------------------------------------------------------------
	/// <summary>
	/// 
	/// The standard report config definition
	/// 
	/// </summary>
	///-------------------------------------------------------------
	public class StandardReport
	{
		#region Instance constructor
		///-------------------------------------------------------------
		/// <summary>
		/// constructor
		/// </summary>
		///-------------------------------------------------------------
		public StandardReport()
		{
			
		}
		#endregion

		#region LoadFromXml(XmlReader reader)
		///-------------------------------------------------------------
		/// <summary>
		/// Load from xml
		/// </summary>
		/// <param name="reader">the current xml reader</param>
		///-------------------------------------------------------------
		public void LoadFromXml(XmlTextReader reader)
		{
			// Items are gathered in a list because their count is unknown until the closing tag is
			// reached.
			System.Collections.ArrayList items = new ArrayList();
			// Stores the starting element name so the loop stops at its matching end tag rather
			// than consuming the rest of the document.
			string beginTag = reader.Name;
			string thisTag;

			// Attributes are read before Read() moves the reader off this element; afterwards they
			// are no longer reachable. An attribute that is absent leaves the default empty
			// string.
			if(reader["reportID"] != null)
				this.ReportID = reader["reportID"];

			if(reader["title"] != null)
				this.TitleResourceName = reader["title"];

			while(reader.Read())
			{
				// Stops on an end tag with the same name. A nested element with the report's own
				// tag name would end the loop early.
				if(reader.NodeType == XmlNodeType.EndElement &&
					reader.Name == beginTag)
					break;
				
				if(reader.NodeType == XmlNodeType.Element)
				{
					// Tag matching ignores case, but the end-tag check above is case-sensitive.
					thisTag = reader.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture);

					switch(thisTag)
					{
						case "standardreportitem":
							StandardReportItem i = new StandardReportItem();
							// The child reader consumes its own subtree, so on return the reader
							// sits at that item's end tag.
							i.LoadFromXml(reader);
							items.Add(i);
							break;

					}
				}
			}

			// With no items the result is an empty array, never null, so SaveToXml can iterate
			// without a check.
			this.ReportItems = (StandardReportItem[])items.ToArray(typeof(StandardReportItem));
		}
		#endregion

		#region SaveToXml(XmlTextWriter writer)
		///-------------------------------------------------------------
		/// <summary>
		/// Save to the specified xml textwriter
		/// </summary>
		/// <param name="writer">the xml textwriter object</param>
		///-------------------------------------------------------------
		public void SaveToXml(XmlTextWriter writer)
		{
			// this grabs the standardreport element and all its appropriate attributes,
			// and appends it to the output stream.
			writer.WriteStartElement("StandardReport");
			// Attribute names must match those read in LoadFromXml, or a save and reload loses the
			// ID and title.
			writer.WriteAttributeString("reportID", this.ReportID);
			writer.WriteAttributeString("title", this.TitleResourceName);

			// this goes through each standardreportitem node
			// and appends its information...
			foreach(StandardReportItem r in this.ReportItems)
			{
				r.SaveToXml(writer);
			}
			

			writer.WriteEndElement();
		}
		#endregion


		#region Globals
		///-------------------------------------------------------------
		/// <summary>The standard report id</summary>
		///-------------------------------------------------------------
		public string ReportID = "";
		///-------------------------------------------------------------
		/// <summary>The title of the resource name in resource.xml</summary>
		///-------------------------------------------------------------
		public string TitleResourceName = "";

		///-------------------------------------------------------------
		/// <summary>A collection of standard report items</summary>
		///-------------------------------------------------------------
		public StandardReportItem[] ReportItems = new StandardReportItem[0];
		#endregion
	}
}
