using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SmarterStats.Config;
using ICSharpCode.SharpZipLib.Zip;
using EvbeDex.Web;
using SSWeb.HelperClasses;
using EvbeDex.Web.Controls;
using Telerik.WebControls;

namespace SSWeb.Admin
{
	public class frmViewLogs : CustomPage
	{
		protected ButtonBarIcon btnSearch,btnDownload;
		protected UpdatePanel UpdatePanel1;
		protected HtmlTable tblSelect;
		protected HtmlTableRow trServer;
		protected GlobalizedLabel GlobalizedLabel1;
		protected DropDownList ddlServer;
		protected GlobalizedLabel GlobalizedLabel4;
		protected RadDatePicker dtDate;
		protected GlobalizedLabel GlobalizedLabel2;
		protected DropDownList ddType;
		protected GlobalizedLabel GlobalizedLabel3;
		protected TextBox txtSearchString;
		protected HtmlTable tblResults;
		protected TextBox txtResults;

		/// <summary>
		/// Gets the IP of the selected server
		/// </summary>
		private string ServerIP
		{
			get
			{
				string ip = "";

				if (ddlServer.SelectedIndex == 0)
				{
					ip = "localhost";
				}
				else
				{
					//Lookup the IP address of the server record
					ConfigServer[] servers = ConfigServer.GetAll();
					foreach (ConfigServer server in servers)
						if (ddlServer.SelectedValue == server.Name)
						{
							ip = server.IP;
							break;
						}

				}
				return ip;
			}
		}

		private int ServerID
		{
			get
			{
				int serverid = 0;
			
				if (ddlServer.SelectedIndex == 0)
				{
					serverid = 1;
				}
				else
				{
					//Lookup the ID of the server record
					ConfigServer[] servers = ConfigServer.GetAll();
					foreach (ConfigServer server in servers)
						if (ddlServer.SelectedValue == server.Name)
						{
							serverid = server.ID;
							break;
						}

				}
			
				return serverid;
			}
		}

		override protected void OnInit(EventArgs e)
		{
			btnDownload.Click += new EventHandler(btnDownload_Click);
			btnSearch.Click += new EventHandler(btnSearch_Click);
			ddlServer.SelectedIndexChanged += new EventHandler(ddlServer_SelectedIndexChanged);

			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			HelperClasses.Skinning.RadHelperStats.Setup(dtDate, this);

			if (!IsPostBack)
			{
				FillServerList();
				ServiceCommunication comm = new ServiceCommunication();
				
				dtDate.SelectedDate = DateTime.Today;
				FillLocalList();
			}
		}

		private void FillLocalList()
		{
			ddType.Items.Clear();
			ddType.Items.Add(new ListItem(GlobalString("@General"), "sslog"));
			ddType.Items.Add(new ListItem(GlobalString("@EmailReports"), "emailreports"));
			ddType.Items.Add(new ListItem(GlobalString("@Exceptions"), "ssexceptions"));
			ddType.Items.Add(new ListItem(GlobalString("@ServiceCommunication"), "servicecommunication"));
		}

		private void FillRemoteList()
		{
			ddType.Items.Clear();
			ddType.Items.Add(new ListItem(GlobalString("@SSSvc"), "SSSvc"));
			ddType.Items.Add(new ListItem(GlobalString("@FTPLog"), "FTPLog"));
		}

		private void FillServerList()
		{
			//Get a list of servers
			ConfigServer[] servers = ConfigServer.GetAll();
			
			//Add web interface
			ddlServer.Items.Add(GlobalString("@WebInterfaceLogs"));
			
			foreach(ConfigServer server in servers)
			{
				ddlServer.Items.Add(server.Name);
			}
		}

		private void ddlServer_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ddlServer.SelectedIndex == 0)
			{
				FillLocalList();
			}
			else
			{
				FillRemoteList();
			}
		}

		private void btnDownload_Click(object sender, EventArgs e)
		{
			if(CheckServerStatus(ServerID))
			{
				string type = ddType.SelectedValue;
				byte[] data;
				string errorText = "";

				if(TryGetLogData(type, out data, out errorText))
				{
					// Build the zip file name
					string zipFileName = string.Format("{0}.zip", type);

					//Write to the response stream
					Context.Response.BufferOutput = false;
					Context.Response.Clear();
					Context.Response.ClearContent();
					Context.Response.ClearHeaders();
					Context.Response.ContentType = "application/octet-stream";
					Context.Response.AddHeader("content-disposition", string.Format("attachment; filename=\"{0}\"", zipFileName));
				
					//Write the binary data to the response stream
					Context.Response.BinaryWrite(data);
					Context.Response.Flush();
					Context.Response.Close();
				}
				else
				{
					txtResults.Text = "";
					ResultFailure = errorText;
				}
			}
		}

		/// <summary>
		/// Abstracts the retrieval of log data in both available cases, web or remote logs
		/// </summary>
		/// <param name="type">Type of log to get, either web or remote specific</param>
		/// <param name="data">The zipped log file downloaded</param>
		/// <param name="errorText">Any errors that may have occurred</param>
		/// <returns>true if the log file data retrieval was successful.  False if there was a error or filenotfound</returns>
		private bool TryGetLogData(string type, out byte[] data, out string errorText)
		{
			data = new byte[0];
			errorText = "";

			try
			{
				if (ddlServer.SelectedIndex == 0)
				{
					return GetWebLogFile(DateTime.MinValue, type, txtSearchString.Text, out data, out errorText);
				}
				else
				{
					return GetRemoteFile(DateTime.MinValue, type, txtSearchString.Text, out data, out errorText);
				}
			}
			catch (Exception ex)
			{
				errorText = ex.Message;
				return false;
			}
			
		}

		private void btnSearch_Click(object sender, EventArgs e)
		{
			if(CheckServerStatus(ServerID))
			{
				//Gather the search information
				DateTime searchDate = dtDate.SelectedDate.HasValue ? dtDate.SelectedDate.Value : DateTime.Today;
				string type = ddType.SelectedValue;
				string searchString = txtSearchString.Text;
				string results = "";

				//Determine whether local or remote search type
				if (ddlServer.SelectedIndex == 0)
				{
					//Local Server
					results = SearchWebLogFile(type, searchDate, searchString);
				}
				else
				{
					//Remote Server
					results = SearchRemoteLogFile(type, searchDate, searchString);
				}

				Session["LogSearchResults"] = results;

				//Determine whether the result was a filenotfound or a blank result
				if (results == "filenotfound")
				{
					txtResults.Text = "";
					ResultFailure = PageString("NoFileFound");
				}
				else if (string.IsNullOrEmpty(results))
				{
					txtResults.Text = "";
					ResultFailure = PageString("NoResults");
				}
				else
				{
					//We got back something, so write the results
					txtResults.Text = results;
					tblResults.Visible = true;

					//Determine if the amount of data returned was at the limit and notify the user
					if (results.Length == 1048576) //1mb limit
					{
						ResultFailure = PageString("LimitedTo1MB");
					}
				}
			}
		}

		/// <summary>
		/// Make sure that the associated server is still online before trying to send any requests.
		/// </summary>
		/// <param name="serverID"></param>
		/// <returns></returns>
		private bool CheckServerStatus(int serverID)
		{
			try
			{
				ConfigServer confServer = ConfigServer.GetOne(serverID);
				string query = "select * from config_server";
				DataTable dtTest = ServiceCommunication.ExecuteQuery(confServer.IP, query, new string[] { }, XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;

				return true;
			}
			catch
			{
				ResultFailure = GlobalString("@ServerNotOnline");
				return false;
			}
		}

		/// <summary>
		/// Retrieves web cached log file based on date and zips up the contents, returning a zipped byte stream
		/// </summary>
		/// <param name="searchDate">Date to search</param>
		/// <param name="type">Type of log to retrieve</param>
		/// <param name="data">zipped byte data of the log file</param>
		/// <param name="errorText">Any errors that may have occurred</param>
		/// <returns></returns>
		private bool GetWebLogFile(DateTime searchDate, string type, string searchString, out byte[] data, out string errorText)
		{
			data = new byte[0];
			errorText = "";

			//Call the general web log folder search method
			string results = SearchWebLogFile(type, searchDate, searchString);

			//Determine whether the result was a filenotfound and handle it
			if (results == "filenotfound")
			{
				errorText = PageString("NoFileFound");
				return false;
			}

			//Get an origin path
			string origFolder = Path.Combine(WebPath.PhysicalAppPath, "App_Data\\temp");

			//Build the file name
			string addDateText = searchDate == DateTime.MinValue ? "" : searchDate.ToString().Replace('/', '_').Replace(':', '_') + "_";
			string filename = string.Format("{0}{1}.log", addDateText, type);
			string origPath = Path.Combine(origFolder, filename);

			//Write the logfile to a single text file
			using (StreamWriter sw = new StreamWriter(origPath))
				sw.Write(results);

			//Zip up the text file logs contents
			data = ZipFile(origPath);

			return true;
		}

		/// <summary>
		/// Retrieves remote log file (either sssvc or ftplog
		/// query syntax is remote_log('[DATE OPTIONAL! Format M/D/YYYY]', '[SearchString OPTIONAL!]', '[type OPTIONAL sssvc or ftplog])
		/// Examples: 
		///   remote_log('1/1/1900') //will find the most recent log without searching contents
		///   remote_log('1/1/1900', '1.2.3.4') //will search for '1.2.3.4' in logfile for '1/1/1900'
		///   remote_log('1/1/1900', '1.2.3.4', 'ftplog') //will search for '1.2.3.4' in logfile for '1/1/1900' of specific ftplog file
		///   remote_log('1/1/1900', '', 'ftplog') //will find the specific ftplog file
		/// </summary>
		/// <param name="searchDate">Date to search</param>
		/// <param name="type">Type of log to retrieve</param>
		/// <param name="data">zipped byte data of the log file</param>
		/// <param name="errorText">Any errors that may have occurred</param>
		/// <returns></returns>
		private bool GetRemoteFile(DateTime searchDate, string type, string searchString, out byte[] data, out string errorText)
		{
			data = new byte[0];
			errorText = "";

			//Call the remote log search method
			string results = SearchRemoteLogFile(type, searchDate, searchString);

			//Determine whether the result was a filenotfound and handle it
			if (results == "filenotfound")
			{
				errorText = PageString("NoFileFound");
				return false;
			}

			//Get an origin path
			string origFolder = Path.Combine(WebPath.PhysicalAppPath, "App_Data\\temp");

			//Build the file name
			string addDateText = searchDate == DateTime.MinValue ? "" : searchDate.ToString().Replace('/', '_').Replace(':', '_') + "_";
			string filename = string.Format("{0}{1}.log", addDateText, type);
			string origPath = Path.Combine(origFolder, filename);

			//Write the logfile to a single text file
			using (StreamWriter sw = new StreamWriter(origPath))
				sw.Write(results);

			//Zip up the text file logs contents
			data = ZipFile(origPath);

			return true;
		}

		/// <summary>
		/// Pulls a time from a log line in the format of 5/5/2011 4:20:24 PM]
		/// </summary>
		/// <param name="logLine">Log line text, most common seen here is service_logger or email_electronic</param>
		/// <returns>Time of the log entry if found else DateTime.MinValue</returns>
		private DateTime GetLogLineDate(string logLine)
		{
			DateTime retVal = DateTime.MinValue;
			try
			{
				string line = logLine.Trim();
				int index = line.IndexOf(']');
				if (index > 0)
				{
					line = line.Substring(0, index);
				}
				string[] parts = line.Split(' ');
				int len = parts.Length;
				// The writer's "G" format has no AM/PM part in a 24-hour culture: date and time are then the last two parts.
				if (len >= 2)
				{
					string dt = string.Format("{0} {1} {2}", len >= 3 ? parts[len - 3] : "", parts[len - 2], parts[len - 1]);
					if (!DateTime.TryParse(dt, out retVal) && !DateTime.TryParse(parts[len - 2] + " " + parts[len - 1], out retVal))
					{
						retVal = DateTime.MinValue;
					}
				}
			}
			catch { }
			return retVal;
		}

		/// <summary>
		/// Searchs a web cached log file for certain information based on date.  Returns an empty string if the result set is empty.
		/// </summary>
		/// <param name="type">Type of log to search</param>
		/// <param name="searchDate">Date to to search</param>
		/// <param name="searchString">What to search for</param>
		/// <returns>Search results string</returns>
		private string SearchWebLogFile(string type, DateTime searchDate, string searchString)
		{
			//Get the Log file path
			string origFolder = Path.Combine(WebPath.PhysicalAppPath, "App_Data\\Logs");
			string filename = string.Format("{0}.log", type);
			// The log writer names its files SSLog.log, SSExceptions.Log and so on: matched without regard to case.
			string origPath = Array.Find(Directory.GetFiles(origFolder), f => string.Equals(Path.GetFileName(f), filename, StringComparison.OrdinalIgnoreCase)) ?? Path.Combine(origFolder, filename);
			StringBuilder resultBuilder = new StringBuilder();

			//Check for existence of the log file and return error if missing
			string searchStringLower = searchString.ToLowerInvariant();
			if (!File.Exists(origPath))
			{
				return "filenotfound";
			}

			bool isDateSearch = searchDate != DateTime.MinValue;
			bool dateFound = false;
			
			try
			{
				//Pull out lines by matching the date and search string
				using (StreamReader sr = new StreamReader(origPath))
				{
					//Read a line from the cached file
					string currLine = sr.ReadLine();
					while (currLine!=null)
					{
						bool append = false;
						//Determine if the cached file contains a date identifier and if so then check to see if the date of the line matches the searchdate
						if (isDateSearch)
						{
							DateTime logLineDate = GetLogLineDate(currLine);
							if (logLineDate != DateTime.MinValue)
							{
								if (logLineDate.Date == searchDate.Date)
								{
									dateFound = true;
								}
								else if (dateFound)
								{
									break;
								}
							}
							append = dateFound;
							if (append)
							{
								append = currLine.ToLowerInvariant().Contains(searchStringLower);
							}
						}
						else
						{
							//Add the filter result approval regardless of the date identifier
							append = true;
						}
						if (append)
						{
							resultBuilder.AppendLine(currLine);
						}

						currLine = sr.ReadLine();
					}
				}

			}
			catch { }
			return resultBuilder.ToString();
		}

		/// <summary>
		/// Searchs a remote log file for certain information based on date.  Returns an empty string if the result set is empty.
		/// </summary>
		/// <param name="type">Type of log to search</param>
		/// <param name="searchDate">Date to to search</param>
		/// <param name="searchString">What to search for</param>
		/// <returns>Search results string</returns>
		private string SearchRemoteLogFile(string type, DateTime searchDate, string searchString)
		{
			string results = "";

			try
			{
				string searchDateString = searchDate == DateTime.MinValue ? "" : searchDate.ToShortDateString();
				string safeSearchString = searchString == null ? "" : searchString.Replace("'", "''");
				string query = string.Format("select * from remote_log('{0}', '{1}', '{2}')", searchDateString, safeSearchString, type);
				DataTable dt = ServiceCommunication.ExecuteQuery(ServerIP, query, new string[] { }, XmlAppSettings.QueryTimeoutSeconds * 100000, true).TableData;
				foreach (DataRow row in dt.Rows)
				{
					foreach (DataColumn dc in dt.Columns)
					{
						results += row[dc];
					}
				}
			}
			catch { }
			return results;
		}

		/// <summary>
		/// Zips up a file and returns the zipped binary data as a byte array
		/// </summary>
		/// <param name="path">Full path to the file</param>
		/// <returns>byte array representation of the Zipped file</returns>
		private byte[] ZipFile(string path)
		{
			try
			{
				//Do a quick existence check
				if (!File.Exists(path)) return new byte[0];

				//Open our two streams, one input and one output
				MemoryStream ms = new MemoryStream();
				using (ZipOutputStream zs = new ZipOutputStream(ms))
				{
					zs.SetLevel(9);
					zs.PutNextEntry(new ZipEntry(Path.GetFileName(path)));
					//Read the file in buffer-sized chunks and add it to the zip file stream
					byte[] buffer;
					using (BinaryReader br = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
					{
						do
						{
							buffer = br.ReadBytes(65536);
							zs.Write(buffer, 0, buffer.Length);
						}
						while (buffer.Length >= 65536);
						//Keep reading and writing so long as we have a full buffer already. Not until the final chunk is hit
						//will the loop exit. We're done with reading the file now.
					}

					//Finalize the zip file
					zs.Finish();
					zs.Flush();

					//Read the memory stream and convert it to a byte array
					ms.Seek(0, System.IO.SeekOrigin.Begin);

					//Return our buffer
					byte[] outbuffer = new byte[ms.Length]; //create our array the correct size
					ms.Read(outbuffer, 0, (int)ms.Length); //read the binary data into the array
					return outbuffer; //return the zipfile's contents
				}
			}
			catch { return new byte[0]; }
		}
	}
}
