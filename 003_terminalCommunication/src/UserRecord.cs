namespace terminalCommunication
{
	/// <summary>
	/// UserRecord conatins userrelevant data
	/// of the system taken from the userlist
	/// of the system
	/// </summary>
	public class UserRecord
	{
		/// <summary>
		/// index in the userlist
		/// </summary>
		public int elementID		    = 0x00;
		/// <summary>
		/// max index in the userlist
		/// </summary>
		public int maxElementID         = 0x00;
		/// <summary>
		/// the displayname of the user in the userlist
		/// </summary>
		public string userTerminalDisplayName = null;
		/// <summary>
		/// the userlevek of the user,
		/// used to determine the relevant permissions on the system
		/// </summary>
		public int userLevel = 0;
		/// <summary>
		/// length in bytes per first identification
		/// from 0..8 if method is "Keyawit"
		/// from 0..16 if method is "MS / Osk Ident"
		/// </summary>
		public int firstIdenificationLength;
		/// <summary>
		/// identification method of the first object
		/// </summary>
		public byte firstIdentificationMethod;
		/// <summary>
		/// data for the first identification
		/// </summary>
		public string firstIdentificationData;
		/// <summary>
		/// length in bytes for each second identification
		/// from 0..8 if method is "Keyawit"
		/// from 0..16 if method is "MS / Osk Ident"
		/// </summary>
		public int secondIdenificationLength;
		/// <summary>
		/// identification method for the second object
		/// F0 - Keyawit
		/// F1 - MS/OSK Ident
		/// </summary>
		public byte secondIdentificationMethod;
		/// <summary>
		/// data for the second identification
		/// </summary>
		public string secondIdentificationData;
		/// <summary>
		/// index
		/// </summary>
		public int uniqueID;
		/// <summary>
		/// reserved byte, to be extended on the fly for the future
		/// </summary>
		public byte reservedByte;
		/// <summary>
		/// determines the maximum of keytags being able to be out
		/// at the same time
		/// </summary>
		public short keyCap = 0;
		/// <summary>
		/// to determine a global keyout limit if the user has no
		/// individual keyout and releasenotification limitation
		/// </summary>
		public short keyTagHoldLimitReached;
		/// <summary>
		/// local notification based on the time the key is out
		/// </summary>
		public short userNotification;


		/// <summary>
		/// Separator is space then comma; null fields appear empty.
		/// </summary>
		public string toString()
		{
            return elementID + " ," + userTerminalDisplayName + " ," + firstIdentificationData;
        }
	}
}
