using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;

namespace TCPIPadapter
{
	/// <summary>
	/// Device discovery by UDP broadcast. All instances share the static search flag and the cache
	/// of found devices.
	/// </summary>
	public class DigiConnect : ITCPIPadapter
	{
		/// <summary>
		/// True while a findDigiConnects thread is running and reset only when that thread ends;
		/// read and set under searchLock.
		/// </summary>
		private static bool searched = false;
		private static readonly object searchLock = new object();
		// MAC Adresses, IP Addresses and ProductNames of all Devices
		private static ArrayList adapterInfos = new ArrayList();
		/// <summary>
		/// Where the discovery request is sent: the UDP broadcast unless the host points it
		/// elsewhere.
		/// </summary>
		public static IPAddress DiscoveryAddress = IPAddress.Broadcast;
			
		public DigiConnect()
		{}
		
		/// <summary>
		/// Returns the IP of a DigiConnect device.
		/// </summary>
		/// <param name="macAddress">MAC address of device</param>
		/// <returns>IP Address</returns>
		public IPAddress getIpAddress(string macAddress)
		{   
			// Set the UDP destination port to number 2362.
			int udp_dest_port = 2362; 

			// A broadcast Discovery Request telegram. This is the request to search for 
			// all your DIGI devices on your LAN. It is always 14 bytes long.
			byte[] packet = new byte[]{
										  0x44, 0x49, 0x47, 0x49, //Protocol Header, always 4 bytes (“DIGI”)
										  0x00, 0x01,             //Protocol Version, always 2 bytes (1.00)
										  0x00,                   //Packet Type, always 1 byte (00 = discovery)
										  0x06,                   //  MAC Length, always 1 byte (06 = 6 bytes)
										  0xff, 0xff, 0xff, 0xff, //MAC Address, xx:xx:xx:xx:xx:xx or ff:ff:ff:ff:ff:ff for all MACs
										  0xff, 0xff
									  };
			
			// 255.255.255.255 ==> UDP Broadcast
			IPEndPoint ep = new IPEndPoint(DiscoveryAddress, udp_dest_port);
			UdpClient uc = null;

			try
			{
				// Create a UDP Client which transmit the packet from own port 2363 to udp_dest_port (2362)
				uc = new UdpClient(2363, AddressFamily.InterNetwork);
				uc.Send(packet, packet.Length, ep);

				// Receive overwrites ep with each reply's sender, which is where the device IP
				// comes from.
				ep = new IPEndPoint(IPAddress.Any, udp_dest_port);
				// Counts polling rounds. Ten rounds with 500 ms sleeps between them gives about
				// 4.5 s before giving up.
				int i = 0;

				while(true)
				{
					i++;
					// Read all packets received so far.
					// Give up after 10 rounds of waiting.
					while (uc.Available > 0)
					{
						byte[] tmprec = uc.Receive(ref ep);

						// Formating MAC String.
						// The source mac begins 
						// @the 10th byte of the package.
						// ... but only if it´s
						// DIGI DEVICE_RESPONSE(0x01)
						string mac = "";
						// Bytes 10 to 15 of the reply are the six MAC octets. A reply shorter than
						// 16 bytes throws here, and the catch returns null.
						for(int j = 10; j < 16; j++)
						{
							mac += Convert.ToString(tmprec[j], 16).PadLeft(2, '0') + ":";
						}
						// Six "xx:" groups make 18 characters. Remove(17) drops the trailing
						// colon.
						mac = mac.Remove(17);

						// The match ignores case, but the caller must pass the same
						// colon-separated, two-digit hex form.
						if(macAddress.ToLower().Equals(mac.ToLower()))
						{
                            return ep.Address;
						}
					}
					if(i == 10)
					{
						// No matching reply within ten rounds.
						return null;
					}
					System.Threading.Thread.Sleep(500);
				}
			}
			catch
			{
				// Any socket error, for example local port 2363 already being bound, also yields
				// null.
				return null;
			}
			finally
			{
				if(uc!=null)
				{
					uc.Close();
				}
			}
		}
			
		/// <summary>
		/// Return list with all DigiConnect device mac addresses
		/// </summary>
        /// <param name="waitSec">Amount of sec that the PC shall wait for response(s) from DIGI module(s)</param>
		/// <returns>All DigiConnect device mac addresses</returns>
		public Hashtable getMacAddresses(int waitSec)
		{   
			// Key is the lowercase MAC string, and the value is string[2] {mac, ip}.
			Hashtable macs = new Hashtable();
			// Set the UDP destination port to number 2362.
			int udp_dest_port = 2362; 

			// A broadcast Discovery Request telegram. This is the request to search for 
			// all your DIGI devices on your LAN. It is always 14 bytes long.
			byte[] packet = new byte[]{
										  0x44, 0x49, 0x47, 0x49, //Protocol Header, always 4 bytes (“DIGI”)
										  0x00, 0x01,             //Protocol Version, always 2 bytes (1.00)
										  0x00,                   //Packet Type, always 1 byte (00 = discovery)
										  0x06,                   //  MAC Length, always 1 byte (06 = 6 bytes)
										  0xff, 0xff, 0xff, 0xff, //MAC Address, xx:xx:xx:xx:xx:xx or ff:ff:ff:ff:ff:ff for all MACs
										  0xff, 0xff
									  };
			
			// 255.255.255.255 ==> UDP Broadcast
			IPEndPoint ep = new IPEndPoint(DiscoveryAddress, udp_dest_port);
			// Create a UDP Client which transmit the packet from own port 2363 to udp_dest_port (2362)
			UdpClient uc = new UdpClient(2363, AddressFamily.InterNetwork);

			try
			{
				uc.Send(packet, packet.Length, ep);

				ep = new IPEndPoint(IPAddress.Any, udp_dest_port);

				// Replies are collected only after the whole wait. For example, waitSec 2 gives a
				// 2050 ms sleep, and then only the datagrams already queued are read.
				System.Threading.Thread.Sleep((1000*waitSec) + 50);	// Wait for response
				while(uc.Available>0)
				{
					byte[] tmprec = uc.Receive(ref ep);

					// Formating MAC String.
					// The source mac begins 
					// @the 10th byte of the package.
					// ... but only if it´s
					// DIGI DEVICE_RESPONSE(0x01)
					string mac = "";
					for(int i = 10; i < 16; i++)
					{
						mac += Convert.ToString(tmprec[i], 16).PadLeft(2, '0') + ":";
					}
					mac = mac.Remove(17).ToLower();
					string ip = ep.Address.ToString();
					// A second reply from one device replaces the first.
					macs[mac] = new string[2] {mac, ip};
				}
				return macs;
			}
			catch
			{
				return null;
			}
			finally
			{
				uc.Close();
			}
		}

		/// <summary>
		/// Since it takes about one second to return all devices
		/// this method should be used instead of getMacAddresses()
		/// because it controls that every device only returns ones and that
		/// also devices responed before the function was called will be returen.
		/// 
		/// The method starts a thread and their own callcack function is called
		/// with the parameters (this.GetType().GetMethod("fillComboBox_CallBack"))
		/// </summary>
		public void getMacAddresses(Delegate fillComboBox_CallBack)
		{
			// The first caller starts a fresh broadcast. Callers that arrive while a search is
			// running replay the cache instead.
			lock(searchLock)
			{
				if(!searched)
				{
					searched = true;

					ParameterizedThreadStart threadSearch = new ParameterizedThreadStart(findDigiConnects);
					new System.Threading.Thread(threadSearch).Start(fillComboBox_CallBack);
				}
				else
				{
					ParameterizedThreadStart threadFill = new ParameterizedThreadStart(searchFoundDigiConnects);
					new System.Threading.Thread(threadFill).Start(fillComboBox_CallBack);
				}
			}
		}
		
		/// <summary>
		/// Thread function
		/// </summary>
		/// <param name="param">CallBack method</param>
		private void findDigiConnects(object param)
		{   
			// The delegate must accept (string mac, string ip, string productName), because it is
			// called through DynamicInvoke.
			Delegate fillComboBox_CallBack = (Delegate)param;
			UdpClient uc = null;
			try
			{
				// Set the UDP destination port to number 2362.
				int udp_dest_port = 2362; 

				// A broadcast Discovery Request telegram. This is the request to search for 
				// all your DIGI devices on your LAN. It is always 14 bytes long.
				byte[] packet = new byte[]{
											  0x44, 0x49, 0x47, 0x49, //Protocol Header, always 4 bytes (“DIGI”)
											  0x00, 0x01,             //Protocol Version, always 2 bytes (1.00)
											  0x00,                   //Packet Type, always 1 byte (00 = discovery)
											  0x06,                   //  MAC Length, always 1 byte (06 = 6 bytes)
											  0xff, 0xff, 0xff, 0xff, //MAC Address, xx:xx:xx:xx:xx:xx or ff:ff:ff:ff:ff:ff for all MACs
											  0xff, 0xff
										  };
			
				// 255.255.255.255 ==> UDP Broadcast
				IPEndPoint ep = new IPEndPoint(DiscoveryAddress, udp_dest_port);
				// Create a UDP Client which transmit the packet from own port 2363 to udp_dest_port (2362)
				uc = new UdpClient(2363, AddressFamily.InterNetwork);
				uc.Send(packet, packet.Length, ep);

				// Short pause so the first replies can arrive before polling starts.
				System.Threading.Thread.Sleep(50);	// Small delay

				ep = new IPEndPoint(IPAddress.Any, udp_dest_port);
			
				int i = 5; // Amout of loops
				// Five rounds with 1 s sleeps between them, so the search lasts about 5 s.
				while(i-- > 0)
				{   
					while (uc.Available > 0)
					{
						byte[] tmprec = uc.Receive(ref ep);

						// Formating MAC String.
						// The source mac begins @the 10th byte of the package.
						// ... but only if it´s
						// DIGI DEVICE_RESPONSE(0x01) (See DIGI documents for more info).
						string mac = "";
						for(int j = 10; j < 16; j++)
						{
							mac += Convert.ToString(tmprec[j], 16).PadLeft(2, '0') + ":";
						}
						mac = mac.Remove(17).ToLower();

						// The 36th byte is the Product Name, ex. "Wireless Bridge 200000-R02"
						string productName = "";
						// The product name runs from byte 36 up to the first 0x0d or the end of
						// the packet. Each byte becomes one char.
						for(int j = 36; j < tmprec.Length; j++)
						{
							if(tmprec[j] == 0x0d)
							{
								break;
							}
							productName += Convert.ToChar(tmprec[j]);
						}

						string ip = ep.Address.ToString();
						lock(adapterInfos.SyncRoot)
						{
							bool known = false;
							foreach(string[] info in adapterInfos)
							{
								// Only an identical mac, ip and name triple counts as known. A
								// device whose IP changed is stored a second time.
								if(info[0] == mac && info[1] == ip && info[2] == productName)
								{
									known = true;
									break;
								}
							}
							if(!known)
							{
								adapterInfos.Add(new string[3] {mac, ip, productName});
							}
						}
						// Call back function
						fillComboBox_CallBack.DynamicInvoke(mac, ip, productName);						
					}
					System.Threading.Thread.Sleep(1000);
				}
			}
			catch
			{}
			finally
			{
				if(uc!=null)
				{
					uc.Close();
				}
				// Lets the next getMacAddresses(Delegate) call broadcast again, once the port is free.
				lock(searchLock)
				{
					searched = false;
				}
			}
			
		}
		
		/// <summary>
		/// Returns the already searched adapterInfos
		/// </summary>
		/// <param name="param">Call this other method</param>
		private void searchFoundDigiConnects(object param)
		{
			Delegate fillComboBox_CallBack = (Delegate)param;
			
			try
			{
				// Replays for about 5 s so that devices added meanwhile by a running search are
				// also reported.
				int i = 5; // Amout of loops
				Hashtable hash = new Hashtable();
				while(i-- > 0)
				{
					lock(adapterInfos.SyncRoot)
					{
						foreach(string[] info in adapterInfos)
						{
							// Each MAC is reported only once per replay, keyed by the MAC string.
							if(!hash.Contains(info[0]))
							{
								hash.Add(info[0], info);
								// Call back function
								fillComboBox_CallBack.DynamicInvoke(info[0], info[1], info[2]);
							}
						}
					}
					System.Threading.Thread.Sleep(1000);
				}
			}
			catch
			{}
		}
	}
}
