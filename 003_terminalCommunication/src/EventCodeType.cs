/*
 * Gives names to the numeric event codes, backed by int. The numbering has gaps at 13 to 15 and 21
 * to 23, a negative member, and a block of function-key values from 240 to 247.
 */
namespace terminalCommunication
{
	/// <summary>
	/// This is an enumeration for event codes
	/// </summary>
	public enum EventCodeType:int
	{
		KeyTagTaken = 0,	
		KeyTagReturned = 1,
		KeyTakenRelease = 2,
		KetTagReturnedToIncorrectPosition = 3,
		End_Switch_Fail = 4,
		Released_Key_Not_Taken = 5,
		Key_Return_Position = 6,
		Unknown_Key_Returned = 7,
		Main_Power_Failure = 8,
		Low_Battery = 9,
		Tamper_Alert = 10,
		Tamper_Service_Alert = 11,
		Service_Bay_Alert = 12,
		/// <summary>
		/// No member has the values 13 to 15, so casting such a number to this enum gives a value
		/// without a name.
		/// </summary>
		AssignmentChanged = 16,
		SecondIdentification = 17,
		ThirdIdentification = 18,
		User_Time_Limit_exceeded = 19,
		Key_Time_Limit_exceeded = 20,
		/// <summary>
		/// No member has the values 21 to 23 either.
		/// </summary>
		Shutter_Opened = 24,
		Shutter_Closed = 25,
		Shutter_Jamming = 26,
        NoKeyTransaktion = 27,
		Overdue_key = 28,
        MisuseOfKeypad = 29,
        Shutter_Forced_Open = 30,
        Alarm_Cancelled = 31,
        Fault_Cancelled = 32,
        Fault_Logged = 33,
        Fault_Logged_Part_2 = 34,
        Mileage_Logged = 35,
        Mileage_Logged_Part_2 = 36,
        Issue_Code = 37,
        Duress_Alarm = 38,
		Unknown = 254,
		/// <summary>
		/// This is the only negative member, so a single unsigned byte cast to int can never
		/// produce it.
		/// </summary>
		Nothing = -1,

        /// <summary>
        /// The eight function keys take the consecutive values 240 to 247, directly below Unknown
        /// at 254.
        /// </summary>
        FunctionKey0 = 240,
        FunctionKey1 = 241,
        FunctionKey2 = 242,
        FunctionKey3 = 243,
        FunctionKey4 = 244,
        FunctionKey5 = 245,
        FunctionKey6 = 246,
        FunctionKey7 = 247,

	}
}
