using System;

namespace terminalCommunication
{
	/// <summary>
	/// Contains the data of one event entry
	/// in the 5 byte long record of an event
	/// in the event list
	/// </summary>
	public class TerminalEvent
	{
		/// <summary>
		/// indexnumber of the last entry in the eventlist
		/// </summary>
		public int numberOfRemaningRecords	= 0x00;
		/// <summary>
		/// datetime stamp of the last entry in the eventlist
		/// </summary>
		public DateTime eventDateTime		= new DateTime();
		/// <summary>
		/// event identifier of the last entry in the eventlist
		/// </summary>
		/// <status type="new">new in version 1.36.</status>
		public EventCodeType eventType;
		/// <summary>
		/// first event parameter
		/// </summary>
		/// <status type="new">previous parID</status>
		public int par0						= 0x00;
		/// <summary>
		/// second event parameter
		/// </summary>
		/// <status type="new">previous parLocation</status>
		public int par1						= 0x00;
	}
}
