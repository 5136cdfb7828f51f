/*
 * Describes one report definition (query table, where clauses, parameters, default sort, chart
 * settings and table columns) and reads or writes it as XML. LoadFromXml walks a forward-only
 * XmlTextReader from the ReportItem start element to its matching end. It reads attributes, the
 * attributes of a self-closing Chart and the text of simple children, and hands DataTable to
 * LoadFromXml_DataTable, which builds the columns through TableColumn.LoadFromXml. SaveToXml
 * writes the same shape and leaves out values equal to their defaults.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Xml;

namespace SmarterStats.Config.V3
{
	public class ReportItem
	{
		// supported chart render engines
		public const string CHARTRENDERENGINE_DEFAULT = "DEFAULT";
		public const string CHARTRENDERENGINE_GEO_COUNTRY = "GEO_COUNTRY";
		public const string CHARTRENDERENGINE_GEO_REGION = "GEO_REGION";

		// Table Types
		public const int TABLETYPE_DEFAULT = 0;
		public const int TABLETYPE_BYENGINE = 1;
		/// <summary>
		/// Holds TABLETYPE_DEFAULT or TABLETYPE_BYENGINE; it is read from the tableType attribute
		/// and written only when it is not the default.
		/// </summary>
		public int TableType;

		public bool ShowRank;

		/// <summary>
		/// Compares ColumnID and name lowercased under the invariant culture and returns the first
		/// match, or null; a null name throws.
		/// </summary>
		public TableColumn GetColumn(string name)
		{
			foreach (TableColumn c in TableColumns)
			{
				if (c.ColumnID.ToLower(CultureInfo.InvariantCulture) == name.ToLower(CultureInfo.InvariantCulture)) return c;
			}

			return null;
		}

		public string ReportID = "";
		public string TitleResourceName = "";

		public string QueryTable = "";
		public string[] QueryWheres = new string[0];
		public string[] QueryParams = new string[0];
		public string DefaultSort = "";

		public TableColumn[] TableColumns = new TableColumn[0];

		public string ChartXColumn = "";
		public string ChartYColumns = "";
		public string ChartRenderEngine = CHARTRENDERENGINE_DEFAULT;
		public string ChartRenderInfo = "";

		public ReportItem()
		{
		}

		/// <summary>
		/// Expects the reader on the ReportItem start element. It stops on the first end element
		/// with that same name and leaves the reader there.
		/// </summary>
		public void LoadFromXml(XmlTextReader reader)
		{
			string _starterNode = reader.Name;
			string _currentName = "";

			if (reader["reportID"] != null) this.ReportID = reader["reportID"];
			// Convert.ToInt32 throws FormatException for a non-numeric tableType.
			if (reader["tableType"] != null) this.TableType = Convert.ToInt32(reader["tableType"]);
			if (reader["title"] != null) this.TitleResourceName = reader["title"];

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name == _starterNode) break;
					continue;
				}

				// A non-empty element records its lowercased name so that the text node after it
				// knows which field to fill; only DataTable gets its own parsing.
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					_currentName = reader.Name.ToLower(CultureInfo.InvariantCulture);
					switch (_currentName)
					{
						case "datatable":
							LoadFromXml_DataTable(reader);
							break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Element)
				{
					// Self-closing elements carry no text, so this branch reads only Chart's
					// attributes; a Chart with content never reaches it.
					_currentName = reader.Name.ToLower(CultureInfo.InvariantCulture);
					switch (_currentName)
					{
						case "chart":
							if (reader["xColumn"] != null) ChartXColumn = reader["xColumn"];
							if (reader["yColumns"] != null) ChartYColumns = reader["yColumns"];
							if (reader["renderEngine"] != null) ChartRenderEngine = reader["renderEngine"];
							if (reader["renderInfo"] != null) ChartRenderInfo = reader["renderInfo"];
							break;
					}
				}
				else if (reader.NodeType == XmlNodeType.Text)
				{
					// After its text is used, the element name is cleared, so a later text node
					// cannot fill the same field again.
					string[] _newList;

					switch (_currentName)
					{
						case "querytable":
							this.QueryTable = reader.Value;
							break;
						case "querywhere":
							// Each QueryWhere grows the array by one, copying the old items and
							// then appending, so document order is kept; QueryParam works the same
							// way.
							_newList = new string[QueryWheres.Length + 1];
							Array.Copy(QueryWheres, _newList, QueryWheres.Length);
							_newList[_newList.Length - 1] = reader.Value;
							QueryWheres = _newList;
							break;
						case "queryparam":
							_newList = new string[QueryParams.Length + 1];
							Array.Copy(QueryParams, _newList, QueryParams.Length);
							_newList[_newList.Length - 1] = reader.Value;
							QueryParams = _newList;
							break;
						case "defaultsort":
							DefaultSort = reader.Value;
							break;
						case "showrank":
							// Convert.ToBoolean accepts "true" or "false" in any case and throws
							// FormatException on anything else.
							ShowRank = Convert.ToBoolean(reader.Value);
							break;
					}
					_currentName = "";
				}
			}
		}

		/// <summary>
		/// Expects the reader on the DataTable start element and reads until its end. Each Column
		/// element found becomes a TableColumn, and the resulting array replaces TableColumns in
		/// document order.
		/// </summary>
		public void LoadFromXml_DataTable(XmlTextReader reader)
		{
			string _starterNode = reader.Name;
			TableColumn _col;
			ArrayList _colCollection = new ArrayList();

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name == _starterNode) break;
					continue;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					string _currentName = reader.Name.ToLower(CultureInfo.InvariantCulture);
					switch (_currentName)
					{
						case "column":
							_col = new TableColumn();
							_col.LoadFromXml(reader);
							_colCollection.Add(_col);
							break;
					}
				}
			}
			TableColumns = (TableColumn[])_colCollection.ToArray(typeof(TableColumn));
		}

		/// <summary>
		/// Writes the shape LoadFromXml reads. Chart is always written, and a renderEngine that is
		/// empty or DEFAULT is left out, so it reloads as DEFAULT. DataTable is written even with
		/// no columns; it then comes out self-closing, so LoadFromXml skips it and TableColumns
		/// keeps its previous value.
		/// </summary>
		public void SaveToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("ReportItem");

			writer.WriteAttributeString("reportID", this.ReportID);
			if (TableType != TABLETYPE_DEFAULT) writer.WriteAttributeString("tableType", TableType.ToString());
			writer.WriteAttributeString("title", this.TitleResourceName);

			writer.WriteStartElement("Chart");
			if (ChartXColumn != "") writer.WriteAttributeString("xColumn", ChartXColumn);
			if (ChartYColumns != "") writer.WriteAttributeString("yColumns", ChartYColumns);
			if ((ChartRenderEngine != "") && (ChartRenderEngine != CHARTRENDERENGINE_DEFAULT)) writer.WriteAttributeString("renderEngine", ChartRenderEngine);
			if ((ChartRenderInfo != "")) writer.WriteAttributeString("renderInfo", ChartRenderInfo);
			writer.WriteEndElement(); // chart

			writer.WriteElementString("QueryTable", QueryTable);
			// Params are written before wheres; since loading appends each kind as it is met, the
			// order within each list survives a round trip.
			foreach (string i in QueryParams)
			{
				writer.WriteElementString("QueryParam", i);
			}
			foreach (string i in QueryWheres)
			{
				writer.WriteElementString("QueryWhere", i);
			}
			if (DefaultSort != "") writer.WriteElementString("DefaultSort", DefaultSort);

			if (ShowRank) writer.WriteElementString("ShowRank", ShowRank.ToString());

			writer.WriteStartElement("DataTable");
			foreach (TableColumn col in TableColumns)
			{
				col.SaveToXml(writer);
			}
			writer.WriteEndElement(); // datatable

			writer.WriteEndElement(); // ReportItem
		}
	}
}
