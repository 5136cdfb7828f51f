// Stand-in for the back-end statistics service: a console program (run by Mono) that
// registers the remoting objects SiteList (ISiteList) and SSQuery (IQuery, ITask) on a
// TCP channel bound to 127.0.0.1.
//   mono StatsService.exe [port] [service key | path of the web app's AppConfig.xml] [settings file]
// The settings that the web interface saves on the service (config_server) are kept in the
// settings file (ServiceSettings.txt beside the program by default) and read at its start.
// The key is the ServiceKey of the server record the web interface sends as AuthString.
// Given a file, the service reads the ServiceKey of its server record with IP 127.0.0.1
// (the local host the config store creates) at each check, so the file may appear later,
// and the spider names of the Spiders.xml beside it (the web app's App_Data/Config).
// The web app's paths hold backslashes (a local folder here is entered as \srv\logs\site1\):
// the service reads them in this host's form and answers paths in theirs.
namespace StatsService
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Linq;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;
	using System.Runtime.Serialization.Formatters;
	using System.Threading;
	using System.Xml;

	public class Program
	{
		private static string key = "";
		private static string keyFile;
		private static MarshalByRefObject siteList, query;

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 50003;
			Start(port, args.Length > 1 ? args[1] : "");
			SSQuery.LoadConfig(args.Length > 2 && args[2] != "" ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceSettings.txt"));
			Console.WriteLine("Statistics service stand-in listening on 127.0.0.1:" + port);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Registers the channel and the two objects, as a new instance that knows no site yet;
		/// unregister the channel returned to stop.
		/// </summary>
		public static TcpServerChannel Start(int port, string keyOrFile)
		{
			if (siteList != null)
			{
				RemotingServices.Disconnect(siteList);
				RemotingServices.Disconnect(query);
			}
			lock (SiteList.Sites) SiteList.Sites.Clear();
			keyFile = File.Exists(keyOrFile) || keyOrFile.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? keyOrFile : null;
			key = keyOrFile;
			Hashtable props = new Hashtable();
			props["name"] = "StatsService" + port;
			props["port"] = port;
			props["bindTo"] = "127.0.0.1";
			BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
			provider.TypeFilterLevel = TypeFilterLevel.Full;
			TcpServerChannel channel = new TcpServerChannel(props, provider);
			ChannelServices.RegisterChannel(channel, false);
			RemotingServices.Marshal(siteList = new SiteList(), "SiteList");
			RemotingServices.Marshal(query = new SSQuery(), "SSQuery");
			return channel;
		}

		/// <summary>the service key the web interface must send</summary>
		public static string ServiceKey()
		{
			if (keyFile == null) return key;
			if (!File.Exists(keyFile)) return null;
			XmlDocument doc = new XmlDocument();
			doc.Load(keyFile);
			XmlNode n = doc.SelectSingleNode("//*[local-name()='RemoteServer'][*[local-name()='IP']='127.0.0.1']/*[local-name()='ServiceKey']");
			return n == null ? null : n.InnerText;
		}

		/// <summary>the Name of each Spider element of the Spiders.xml beside the AppConfig.xml (none without it)</summary>
		public static string[] Spiders()
		{
			string file = keyFile == null ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(keyFile)), "Spiders.xml");
			if (file == null || !File.Exists(file)) return new string[0];
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc.SelectNodes("//*[local-name()='Spider']/@Name").Cast<XmlNode>().Select(n => n.Value).Where(n => n.Length > 0).ToArray();
		}

		/// <summary>throws "not authorized" unless the key is the service key</summary>
		public static void CheckKey(string AuthString)
		{
			if (AuthString != ServiceKey()) throw new Exception("not authorized");
		}

		/// <summary>a path in the web app's form (\srv\logs\) in this host's form (/srv/logs/)</summary>
		public static string Local(string path)
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>a path of this host in the web app's form, with backslashes</summary>
		public static string Web(string path)
		{
			return path.Replace(Path.DirectorySeparatorChar, '\\');
		}

		/// <summary>the folder of the service's own log files (remote_log)</summary>
		public static string LogFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"); }
		}

		/// <summary>adds a line to today's service log, Logs/sssvc_yyyyMMdd.log</summary>
		public static void Log(string text)
		{
			lock (typeof(Program))
			{
				Directory.CreateDirectory(LogFolder);
				File.AppendAllText(Path.Combine(LogFolder, "sssvc_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
					DateTime.Now.ToString("HH:mm:ss") + " " + text + "\r\n");
			}
		}
	}
}
