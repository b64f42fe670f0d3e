/*
 * Declares lookups that map a MAC to an IP, or list adapter MACs after waiting or through a
 * callback.
 */
using System;
using System.Net;
using System.Collections;

namespace TCPIPadapter
{
	public interface ITCPIPadapter
	{
		IPAddress getIpAddress(string macAddress);
		Hashtable getMacAddresses(int waitSec);
		/// <summary>
		/// DigiConnect invokes this delegate from a worker thread with MAC, IP and product name
		/// strings.
		/// </summary>
		void getMacAddresses(Delegate fillComboBox_CallBack);
	}
}
