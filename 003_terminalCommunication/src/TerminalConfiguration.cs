using System;

namespace terminalCommunication
{
	/// <summary>
	/// Plain container for terminal settings; fields carry no validation.
	/// </summary>
	public class TerminalConfiguration
	{
		public bool orderedCabinet        = false;
		public bool remoteAccess		  = false;
		public bool mirrorTerminal        = false;
		public bool quickAccess			  = false;
		public bool issueCode             = false;
		public bool allMyKeyTags          = false;
		public int  timeOut;
		public bool keyIndex              = false;
		public bool winkhaus              = false;
		public bool ealController		  = false; //ist e.a.l. Controller installiert
		public bool cardnumberSwap        = false;

		public byte reservedBytePos3;
		public short reservedBit_0_2;
		public bool beeper                = false;
		public bool autoReturn            = false;
		public short powerSaving;
		public bool releaseMode           = false;
		//ab FW Version 1.35
		public string SyncID; // Timesynchronisationmode
		public byte reservedBytesPos9;
		public bool firstUse              = false; //to ensure that some important settings
		//are made in a programm after first use
		public byte[] OpenTime;						//the door remains opened during this
		//time after a removal
		public short fractionStart;                 //Fraction shifted cabinet
		public short fractionSize;
		/// <summary>
		/// Two bits per alarm, as the comment below describes; 15 alarms take 30 bits.
		/// </summary>
		public byte[] alarmsBlocked;				//, 15 alarms can be locked; 1 for unlocked; 0 for locked
		//for (i= 0; i<15; i++)value bits 7...6 ->Alarm i+1 bit 5...4 ->Alarm i+2...
		public bool duressAlarm = false;           // = flagConfigurationPos10to19[15] & 0x01; ob ein Pulsalarm für Einbruch und/oder für Bediener-Hilfe aktiviert ist
		public short alarmPulseModeTime;           // = flagConfigurationPos10to19[17] & 0x0f; Pulslänge bei Einbruch und/oder Bediener-Hilfe
		public byte[] reservedBytesExtPos6to11;
		public short keyOutDurationHour;	  //keyout duration in hours
		public short keyOutDurationMinute;	  //keyout duration in minutes

		/// <summary>
		/// Numeric values are the terminal's codes for the power-saving setting.
		/// </summary>
		public enum PowerSavingMode {
			PowerDown	= 0x00,
			Idle		= 0x01,
			Off			= 0x02
		}
	}
}
