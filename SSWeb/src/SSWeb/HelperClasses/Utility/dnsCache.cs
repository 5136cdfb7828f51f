/*
 * Caches reverse DNS lookups in a shared Hashtable keyed by IP text. A filter thread drops entries
 * that have not been read for longer than the configured number of minutes. ResolveList resolves
 * many addresses in parallel, one thread per IP, and waits a bounded time for them. It returns a
 * map from IP to host name, the IP itself, "NOTHING" or a failure text. Each call creates a
 * subClass worker bound to the shared cache. StartFilter must be called once to begin the periodic
 * cleanup.
 */
using System;
using System.Net;
using System.Timers;
using System.Collections;
using System.Threading;
using EvbeDex.Common;

namespace SSWeb.HelperClasses.Utility
{
	public class dnsCache {
		// This filter thread will make sure we don't run out of
		// memory on sites that get huge visits to them and have tons of ips.
		public Thread filterThread;
		public Hashtable ipList = new Hashtable();
		public System.TimeSpan filterFrequency = new System.TimeSpan(0, 0, 30); //every 30 seconds
			
		public dnsCache() {
			// The filter thread is created here but only runs once StartFilter is called.
			filterThread = new Thread(new ThreadStart(FilterThreadSub));
		}

		public void StartFilter() {
			filterThread.Name = "FilterThread";
			filterThread.Start();
		}

		public void FilterThreadSub() {
			while (true) {
				// Waits filterFrequency between passes.
				Thread.Sleep(filterFrequency);
				FilterOldOnes();
			}
		}

		public void FilterOldOnes() {
			//Filter out old ones
			try {
				SmarterStats.Config.ConfigSettings configSettings = SmarterStats.Config.AppConfigFile.Settings;
            
				ArrayList keysToRemove = new ArrayList();
            
				// DefaultLengthToKeepDNSCache is read as minutes.
				TimeSpan np = new TimeSpan(0, configSettings.DefaultLengthToKeepDNSCache, 0);
            
            
				TimeSpan difference;
				lock (ipList.SyncRoot) {
					foreach (string key in ipList.Keys) {
						difference = DateTime.Now.Subtract(((ipAccessInfo)ipList[key]).LastAccessTime);
						if (difference.Ticks > np.Ticks) {
							keysToRemove.Add(key);
						}
					}

					// Keys are collected first and removed afterwards, because removing from a
					// Hashtable while enumerating its keys throws.
					foreach (string key in keysToRemove) {
						ipList.Remove(key);
					}
				}
			}
			catch {
				//abort filter and continue
				filterThread.Abort();
			}
		}

		/// <summary>
		/// ResolveList is handed the shared cache, so its lookups both read and fill it.
		/// </summary>
		public Hashtable ResolveList(IPAddress[] ipList) {
			subClass sbClass = new subClass(this.ipList);
			return sbClass.ResolveList(ipList);
		}
		
		public Hashtable ResolveList(Hashtable IPs, string colName) {
			IPAddress[] a = new IPAddress[IPs.Count];

			int i = 0;
			foreach (string s in IPs.Keys) {
				// Each value must parse as an IP address, and each key must equal that address's
				// text, because the resolved map is indexed by key below.
				a[i] = IPAddress.Parse(IPs[s].ToString());
				i++;
			}

			Hashtable resolvedList = ResolveList(a);

			Hashtable newIPs = new Hashtable();
			foreach (string s in IPs.Keys) {
				string oldName = s;
				string newName = resolvedList[s].ToString();
				if (oldName != newName) {
					newIPs[oldName] = string.Format("[{0}]<br>{1}", oldName, newName);
				}
			}
			return newIPs;
		}

		public IPHostEntry Resolve(string IP) {
			subClass sbClass = new subClass(ipList);
			return sbClass.Resolve(IP);
		}

		public class ipAccessInfo {
			/// <summary>
			/// Reading Name refreshes LastAccessTime, so cache hits keep an entry alive past the
			/// filter.
			/// </summary>
			public string Name {
				get {
					LastAccessTime = DateTime.Now;
					return _Name;
				}
				set {_Name = value;}
			}
			public DateTime LastAccessTime = DateTime.Now;

			public string _Name = "";
			public ipAccessInfo() {
			}

			public ipAccessInfo(string Name) {
				this.Name = Name;
			}
		}

		private class subClass {
			/// <summary>
			/// These counters are static, so MaxThreadsToResolveAtOnce caps lookups across all
			/// concurrent ResolveList calls.
			/// </summary>
			public static int intThreadCount = 0;
			public static int intClosedThreadCount = 0;
			public Hashtable ipList;
			public Hashtable results = new Hashtable();

			public subClass(Hashtable ipList) {
				this.ipList = ipList;
			}

			public Hashtable ResolveList(IPAddress[] ipList) {
				SmarterStats.Config.ConfigSettings configSettings = SmarterStats.Config.AppConfigFile.Settings;
				ArrayList threads = new ArrayList();
				DateTime outerStartTime = DateTime.Now;

				foreach (IPAddress ip in ipList) {
					Thread t = new Thread(new ThreadStart(this.doWork));
					// The thread name carries the IP to doWork.
					t.Name = ip.ToString();

					// Waits for a free slot, but after 120 seconds from the start of the call it
					// stops waiting and starts the thread anyway.
					while (intThreadCount >= configSettings.MaxThreadsToResolveAtOnce) {
						System.Threading.Thread.Sleep(10);
						DateTime endDt = DateTime.Now;
						TimeSpan difference = endDt.Subtract(outerStartTime);
						//if we have already used up 2 minutes of time here, then 
						//bail out
						if (difference.TotalSeconds > 120) {
							break;
						}
					}
					System.Threading.Interlocked.Increment(ref intThreadCount);

					t.Start();
					threads.Add(t);
				}

				// Wait till all threads are done.
				bool done = false;
				while (!done) {
					//if we have already used up 2 minutes of time here, then 
					//bail out
					if (DateTime.Now.Subtract(outerStartTime).TotalSeconds > 150) {
						//abort all threads so we don't get any more joy from them.
						foreach (Thread t in threads) {
							if (t.IsAlive) {
								t.Abort();
							}
						}
						break;
					}

					done = true;
					foreach (Thread t in threads) {
						if (t.IsAlive) {
							done = false;
							System.Threading.Thread.Sleep(10);
							break;
						}
					}
				}

				// Create the remapped hashtable to return
				Hashtable htables = new Hashtable();
				foreach (IPAddress ip in ipList) {
					if (results[ip.ToString()] == null) {
						htables.Add(ip.ToString(), "NOTHING");
					}
					else {
						try {
							// Entries that hold an exception map to the failure text. For a host
							// entry the cast throws, and the catch branch uses its host name, or
							// the IP when the name equals the IP.
							Exception ex = (Exception)results[ip.ToString()];
							ex = ex;
							htables.Add(ip.ToString(), "Failed while trying to resolve");
						}
						catch {
							string thename = ((IPHostEntry)results[ip.ToString()]).HostName;
							if (thename == ip.ToString()) {
								htables[ip.ToString()] = ip.ToString();
							}
							else {
								htables[ip.ToString()] = ((IPHostEntry)results[ip.ToString()]).HostName;
							}
						}
					}
				}

				// Return it
				return htables;
			}

			protected void doWork() {
				string ip = Thread.CurrentThread.Name;
				lock (results.SyncRoot) {
					try {
						results[ip] = Resolve(ip);
					}
					catch (Exception e) {
						results.Add(ip, e);
					}
					finally {
						System.Threading.Interlocked.Decrement(ref intThreadCount);
						System.Threading.Interlocked.Increment(ref intClosedThreadCount);
					}
				}
			}

			public IPHostEntry Resolve(string IP) {
				// On a cache hit, an entry is built from the cached name and the parsed IP without
				// a DNS query.
				if (ipList[IP] == null) {
					return OuterResolve(IP);
				}
				else {
					IPHostEntry h = new IPHostEntry();
					h.HostName = ((ipAccessInfo)ipList[IP]).Name;
					h.AddressList = new IPAddress[] { System.Net.IPAddress.Parse(IP) };
					return h;
				}
			}

			public IPHostEntry OuterResolve(string IP) {
				// Resolve it
				IPHostEntry h = Dns.Resolve(IP);

				// Save it
				lock (ipList.SyncRoot) {
					ipList[IP] = new dnsCache.ipAccessInfo(h.HostName);
				}

				// Return it
				return h;
			}
		}
	}
}
