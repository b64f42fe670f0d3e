namespace terminalCommunication
{
	/// <summary>
	/// LocationReport contains informations based
	/// on a small class B network
	/// </summary>
	public class LocationReport
	{
		/// <summary>
		/// counter index for datasets in the LocationReport
		/// </summary>
		public int locIndex;
		/// <summary>
		/// max index in the locationreport
		/// </summary>
		public int locMax;
		/// <summary>
		/// ID specifing active network ids.
		/// max 992. Each bit specifies 32 entries.
		/// </summary>
		public uint[] locIDS;
		/// <summary>
		/// Only this and the IDs appear in toString; version and device fields are left out.
		/// </summary>
		public byte locBitPattern;
		public int  GID_DIDAddress;
		public string fimwareVersion;
		public string hardwareVersion;
		public string DeviceID;
		public string deviceSNR;
		public byte locRoute = 0x00;

		/// <summary>
		/// Null locIDS yields just index, max and bit pattern.
		/// </summary>
		public string toString()
		{
			string returnStr = "";
			returnStr = returnStr + locIndex + "," + locMax;
			if (locIDS != null)
			{
				for(int i=0; i < locIDS.Length; i++)
				{
					returnStr += "," + locIDS[i];
				}
			}
			returnStr += "," + locBitPattern;
			return returnStr;
		}

	}
}
