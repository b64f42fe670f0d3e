namespace terminalCommunication
{
	/// <summary>
	/// Summary description for TerminalStatus.
	/// </summary>
	public class TerminalStatus
	{
		/// <summary>
		/// standard
		///  0x01 (Userinterface powered up, no key-tagtransponder detected)
		///  0x02 (Userinterface powered up, key-tagtransponder detected)
		///  0x03 (Reprogramming aktive)
		///  0x04 (Userinterface powered up, access released)
		///  0x05 (supply error)
		///  0x10 (BUS device request)
		/// </summary>
		public byte status = 0x00;
		/// <summary>
		/// Relay states are stored separately from the status code.
		/// </summary>
		public bool relay1 = false;
		public bool relay2 = false;
		public bool relay3 = false;
		public bool relay4 = false;
	}
}
