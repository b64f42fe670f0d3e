namespace terminalCommunication
{
	/// <summary>
	/// keytagrecord is an data element in the keytaglist
	/// which keeps information of an keytag belonging to the
	/// system
	/// </summary>
	public class KeyTagRecord
	{
		/// <summary>
		/// index in the list
		/// </summary>
		public int elementID               = 0x00;
		/// <summary>
		/// max index of the list
		/// </summary>
		public int maxElementID            = 0x00;
		/// <summary>
		/// display name of the keytag
		/// </summary>
		public string keyTagTerminalDisplayName = null;
		/// <summary>
		/// holding terminalID at key tag restriction table
		/// </summary>
		public int terminalID              = 0x00;
		/// <summary>
		/// holding cabinetID at key tag restriction table
		/// </summary>
		public int cabinetID               = 0x00;
		/// <summary>
		/// position in cabinetlist
		/// 1 indicates that it was not 
		/// previously released.
		/// value greater 1 indicates beeing
		/// released previously.
		/// </summary>
		public int position                = 0x00;
		/// <summary>
		/// indicator if the transponder/keytag is out
		/// or still in the cabinet
		/// 0 - available on the system
		/// 1 - released from the system
		/// </summary>
		public int transponderStatus       = 0x00;
		/// <summary>
		/// length of the key
		/// 0 = long
		/// 1 = short key
		/// </summary>
		public int keyTagLength            = 0x00;
		/// <summary>
		/// number of the key
		/// </summary>
		public string keyTagElectronicNumber    = null;
		/// <summary>
		/// reservedByte, reserved for future usage
		/// </summary>
		public byte reservedByte           = 0x00;
		/// <summary>
		/// ID of the encoding station this keytag was layed in
		/// </summary>
		public int cabinetDBID             = 0x00;
		/// <summary>
		/// keytaglevel, to determine an higher level security
		/// eg 3 levels, level 2+3 
		/// </summary>
		public short keyLevel = 0;
		/// <summary>
		/// department or not
		/// </summary>
		/// <status type="new">previous byte12</status>
		public byte  keyDepartmentFlag;
		/// <summary>
		/// error counter used to indicated a keytag is errorous
		/// keytaglevel, to determine an higher level security
		/// eg 3 levels, level 2+3 
		/// </summary>
		public bool faultLogging;
		/// <summary>
		/// mileage counter used to indicate a keytag needs maintenance
		/// eg 3 levels, level 2+3 
		/// </summary>
		public bool mileageLogging;
		/// <summary>
		/// determines wether a keytag can be used by several users
		/// </summary>
		public bool oneUserAssignment;


		/// <summary>
		/// Comma-joined form for logging; null fields appear as empty text.
		/// </summary>
		public string toString()
		{
			return elementID + ","
				+ keyTagTerminalDisplayName + ","
				+ keyTagElectronicNumber;
		}

		/// <summary>
		/// Display name is used for list display and may be null.
		/// </summary>
		public override string ToString()
		{
			return keyTagTerminalDisplayName;
		}
	}
}
