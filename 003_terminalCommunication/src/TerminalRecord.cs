namespace terminalCommunication
{
	/// <summary>
	/// Terminalrecord in the terminalliste
	/// which keeps the information of terminals
	/// and cabinets integrated in this system
	/// </summary>
	public class TerminalRecord
	{
		/// <summary>
		/// index in the terminallist from 1 to 
		/// MaxElementID
		/// </summary>
		public int elementID		  = 0x00;
		/// <summary>
		/// last element index in this list
		/// </summary>
		public int maxElementID		  = 0x00;
		/// <summary>
		/// the name of this element
		/// </summary>
		public string terminalDisplayName = null;
		/// <summary>
		/// the busaddress of this element
		/// </summary>
		public string TerminalBUSAddress;
	}
}
