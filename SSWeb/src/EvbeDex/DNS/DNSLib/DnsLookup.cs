/*
 * Sends one DNS query over UDP and parses the reply into a DnsAnswer. The name-and-type overload
 * wraps its arguments in a DnsQuery. The DnsQuery overload stamps the query with the next Id and
 * picks the servers to ask. The byte overload sends the query to port dnsPort and reads the reply.
 * The server list, port and id counter are static, so every instance shares them.
 */
namespace EvbeDex.DNS.DNSLib
{
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;

	public class DnsLookup
	{
		public static string[] dnsServers = new string[0];
		public static int dnsPort = 53;
		public static bool useDnsCache = false;

		private static int id = 100;

		/// <summary>
		/// Returns the counter and then increments it, resetting to 100 once it reaches 65535. So
		/// ids cycle through 100..65534: after 65534 is handed out, the next read sees 65535 and
		/// returns 100.
		/// </summary>
		public static int Id
		{
			get
			{
				if (id >= 65535)
				{
					id = 100;
				}

				return id++;
			}
		}

		public DnsLookup()
		{
		}

		public DnsAnswer QueryDnsServer(string name, QueryType type)
		{
			DnsQuery query = new DnsQuery();
			query.name = name;
			query.type = type;
			return QueryDnsServer(query);
		}
		public DnsAnswer QueryDnsServer(DnsQuery query)
		{
			int id = Id;
			byte[] queryData = query.GetQueryBytes(id);
			// With no server set, the machine's own resolvers (its network interfaces' DNS servers) are asked.
			string[] servers = dnsServers.Length > 0 ? dnsServers : NetworkInterface.GetAllNetworkInterfaces()
				.SelectMany(n => n.GetIPProperties().DnsAddresses).Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray();
			// Only the first server in the chosen list is asked.
			byte[] answerBytes = QueryDnsServer(servers[0], queryData);
			return new DnsAnswer(answerBytes);
		}
		public byte[] QueryDnsServer(string dnsServerIp, byte[] queryData)
		{
			// The buffer is returned even if no reply arrives, so any failure leaves the caller
			// with 512 zero bytes.
			byte[] data = new byte[512];
			try
			{
				EndPoint dnsEp = new IPEndPoint(IPAddress.Parse(dnsServerIp), dnsPort);
				Socket soc = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				soc.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 2000);
				try
				{
					soc.SendTo(queryData, dnsEp);

					soc.ReceiveFrom(data, ref dnsEp);
				}
				catch (SocketException ex)
				{
					// Only a timeout earns the single resend; any other socket error leaves data
					// as it was.
					if (ex.SocketErrorCode == SocketError.TimedOut)
					{
						soc.SendTo(queryData, dnsEp);
						soc.ReceiveFrom(data, ref dnsEp);
					}
				}

			}
			catch { }
			return data;
		}
	}
}
