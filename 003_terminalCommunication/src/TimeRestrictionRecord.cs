namespace terminalCommunication
{
	/// <summary>
	/// Information about an weekday time restriction
	/// </summary>
	public class TimeRestrictionRecord
	{
		/// <summary>
		/// index in the list of weekday restrictions
		/// </summary>
		public int elementID;
		/// <summary>
		/// amout of the weekday restriction list
		/// </summary>
		public int maxElementID;
		/// <summary>
		/// settings for blocktime and/or blockday
		/// values 0 (off), 1 (on)
		/// </summary>
		/// <status type="new">previous byte0</status>
		public byte flag;
		/// <summary>
		/// hour for blocktime begin
		/// </summary>
		/// <status type="new">previous fromH</status>
		public byte fromH;
		/// <summary>
		/// minutes for blocktime begin
		/// </summary>
		/// <status type="new">previous fromM</status>
		public byte fromM;
		/// <summary>
		/// hour for blocktime begin
		/// </summary>
		/// <status type="new">previous toH</status>
		public byte toH;
		/// <summary>
		/// minutes for blocktime begin
		/// </summary>
		/// <status type="new">previous toM</status>
		public byte toM;
		/// <summary>
		/// hour for blocktime duration
		/// </summary>
		public byte durH;
		/// <summary>
		/// minutes for blocktime duration
		/// </summary>
		public byte durM;
		/// <summary>
		/// weekday for WD_Restriction
		/// numeric mapping as specified in WeekdayCode.
		/// </summary>
		public byte wd;
		/// <summary>
		/// name of the weekday restriction
		/// </summary>
		public string name;
	}
}
