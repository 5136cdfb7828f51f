/*
 * Checks TXT lookups in two ways. One test starts dnsmasq on a free loopback port with two TXT
 * records for one name and one record for another name, points the static DnsLookup settings at
 * it, and expects only the two texts of the name it asks for. The other test hands a built answer
 * packet straight to DnsAnswer. The static server list and port are put back in finally, so later
 * tests see the defaults again.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvbeDex.DNS.DNSLib;
using SSWeb.HelperClasses.DnsLib;
using Xunit;

namespace Tests.Licensing
{
    /// <summary>
    /// TXTRecordLookup through the DNS library against dnsmasq on 127.0.0.1.
    /// </summary>
    public class TxtRecordLookupTests
    {
        [Fact]
        public void GetTxtRecordsReturnsTheTextOfEachRecordOfTheName()
        {
            // A UDP socket bound to port 0 gets a free port from the system, and it is closed
            // again before dnsmasq binds the same number.
            int port;
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            // With no config file, no resolv and no hosts file, dnsmasq answers only from the
            // three --txt-record entries given here.
            Process dnsmasq = Process.Start(new ProcessStartInfo("/usr/sbin/dnsmasq",
                "--keep-in-foreground --conf-file=/dev/null --pid-file= --user=root --no-resolv --no-hosts" +
                " --listen-address=127.0.0.1 --bind-interfaces --port=" + port +
                " --txt-record=LKKEY.example.test,\"REVOKE-SIGNATURE\" --txt-record=LKKEY.example.test,\"second\"" +
                " --txt-record=other.example.test,\"other\"") { UseShellExecute = false });
            try
            {
                // dnsmasq also listens on TCP at the same port, so a successful TCP connect shows
                // it is ready; a query sent before then would fail.
                WaitUntilListening(port);
                // These statics are read by every lookup in the process, which is why finally
                // resets them to no servers and port 53.
                DnsLookup.dnsServers = new string[] { "127.0.0.1" };
                DnsLookup.dnsPort = port;

                string[] records = TXTRecordLookup.GetTxtRecords("LKKEY.example.test");

                // The test does not rely on the order of records in the answer; ordinal order puts
                // uppercase first, so REVOKE-SIGNATURE sorts before second.
                Array.Sort(records, StringComparer.Ordinal);
                Assert.Equal(new[] { "REVOKE-SIGNATURE", "second" }, records);
            }
            finally
            {
                DnsLookup.dnsServers = new string[0];
                DnsLookup.dnsPort = 53;
                dnsmasq.Kill();
                dnsmasq.WaitForExit();
            }
        }

        [Fact]
        public void GetTxtRecordsReadsEveryStringOfARecord()
        {
            // The answer holds one TXT record whose data is two character strings, and the test
            // expects both in textArr, not only the first.
            byte[] packet = {
                0, 1, 0x81, 0x80, 0, 1, 0, 1, 0, 0, 0, 0,
                1, (byte)'t', 0, 0, 16, 0, 1,
                0xC0, 12, 0, 16, 0, 1, 0, 0, 0, 60, 0, 23,
                10, (byte)'f', (byte)'i', (byte)'r', (byte)'s', (byte)'t', (byte)' ', (byte)'p', (byte)'a', (byte)'r', (byte)'t',
                11, (byte)'s', (byte)'e', (byte)'c', (byte)'o', (byte)'n', (byte)'d', (byte)' ', (byte)'p', (byte)'a', (byte)'r', (byte)'t' };

            TxtRecord[] records = new DnsAnswer(packet).GetTxtRecords();

            Assert.Single(records);
            Assert.Equal(new[] { "first part", "second part" }, records[0].textArr);
        }

        private static void WaitUntilListening(int port)
        {
            // Up to 100 tries 50 ms apart, about five seconds, before giving up with a
            // TimeoutException.
            for (int tries = 0; tries < 100; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            throw new TimeoutException("dnsmasq did not start");
        }
    }
}
