namespace terminalCommunication
{
	/// <summary>
	/// Summary description for TimeProfileTableStructure.
	/// </summary>
	public class TimeProfileRecord
	{
		/// <summary>
		/// Not filled by the reads shown here, so it stays 0 unless set by the caller.
		/// </summary>
		public long timeProfileID;
		/// <summary>
		/// index in the timeprofilelist
		/// </summary>
		public int elementID       = 0x0000;
		/// <summary>
		/// maximum of the timeprofilelist
		/// </summary>
		public int maxElementID    = 0x0000;
		/// <summary>
		/// displayname of the profile
		/// </summary>
		public string timeProfileName = null;
		/// <summary>
		/// the bitmask with 672 bits to connect to the various
		/// hours per day and day per week
		/// </summary>
		public string timeProfileBitPattern;

		/// <summary>
		/// Output contains the full 672-character bit pattern.
		/// </summary>
		public string  toString()
		{
			return elementID + "," +
				timeProfileName + "," +
				timeProfileBitPattern;
		}
	}
}
