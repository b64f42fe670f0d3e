/*
 * Configures a terminal through proxSafePort: clock, configuration flags, status reset and query,
 * and firmware update. Every method fills an ArrayList with command bytes, sends it with
 * transmitToProxSafeTerminal, and decodes any reply by fixed byte offsets. Setters turn failures
 * into false, while getters rethrow a new Exception that carries only the message. The
 * configuration travels as two commands (0x09 0x02 and 0x09 0x81); the second one is best effort
 * when writing and when reading. updateFirmware resets the terminal through DeBusFunction, checks
 * a version code, and then streams hex lines one command per line.
 */
using System;
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
	/// <summary>
	/// this class provides functions to configure the terminal/system
	/// </summary>
	public class terminalConfigurations: ITerminalConfigurations
	{
		/// <summary>
		/// The port is the only state, so the methods do not depend on each other's call order.
		/// </summary>
		private proxSafePort proxPort;

		public terminalConfigurations(proxSafePort proxPort)
		{
			this.proxPort = proxPort;
		}

		/// <summary>
		/// sets a new terminal time
		/// </summary>
		/// <param name="time">the new terminal time</param>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool setTerminalTime(DateTime time, string terminalBusAddress)
		{
			ArrayList command = new ArrayList();
			// The set-time command 0x09 0x01 0x18 is followed by seconds, minutes, hours, day,
			// month and a two-digit year.
			command.Add((byte)0x09); 
			command.Add((byte)0x01);
			command.Add((byte)0x18); 
			command.Add((byte)time.Second);
			command.Add((byte)time.Minute);
			command.Add((byte)time.Hour);
			command.Add((byte)time.Day);
			command.Add((byte)time.Month);
			// Taking %1000 and then %100 keeps the last two digits, so a year ending in 87 is sent
			// as 87.
			command.Add((byte)(time.Year%1000%100));

			try
			{
				// The reply is ignored; only an exception makes the method return false.
				proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
			}
			catch (Exception )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// reads the actual time of the terminal
		/// </summary>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>the terminal time</returns>
		public DateTime getTerminalTime(string terminalBusAddress)
		{
			ArrayList command = new ArrayList();
			command.Add((byte)0x09); 
			command.Add((byte)0x01);
			command.Add((byte)0x40); 
			
			try
			{
				byte[] tmpBytes = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
				// The base year is the current year truncated to whole thousands. For any
				// four-digit year, the second term, Year/1000/100*100, is 0. The result is that
				// base plus the reply's year byte.
				int tmpYear = DateTime.Now.Year/1000*1000;
				tmpYear = DateTime.Now.Year/1000/100*100+tmpYear;
				// Reply bytes 5–10 hold seconds up to year, in the same order that setTerminalTime
				// sends them. Out-of-range values make the DateTime constructor throw, and the
				// catch below rethrows that.
				return new DateTime(tmpYear+tmpBytes[10],tmpBytes[9],tmpBytes[8],tmpBytes[7],tmpBytes[6],tmpBytes[5]);
			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// sets the configuration of the terminal
		/// </summary>
		/// <param name="conf">the terminal configurations</param>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool setTerminalConfig(TerminalConfiguration conf, string terminalBusAddress)
		{
            try{
                ArrayList command = new ArrayList();
                command.Add((byte)0x09); 
                command.Add((byte)0x02);
                command.Add((byte)0x38); 
                // Byte 6 packs orderedCabinet through allMyKeyTags into bits 0–5, in that order;
                // bits 6–7 stay zero.
                command.Add((byte)(Convert.ToByte(conf.orderedCabinet) 
                    | Convert.ToByte(conf.remoteAccess)<<1
                    | Convert.ToByte(conf.mirrorTerminal)<<2 
                    | Convert.ToByte(conf.quickAccess)<<3 
                    | Convert.ToByte(conf.issueCode)<<4 
                    | Convert.ToByte(conf.allMyKeyTags)<<5)); //Byte 6

                // Convert.ToByte throws OverflowException for a timeOut outside 0–255, and the
                // method then returns false.
                command.Add(Convert.ToByte(conf.timeOut)); //Byte 7
                
                // Byte 8 holds keyIndex in bit 0 and cardnumberSwap in bit 7. winkhaus sets bit 1
                // and ealController sets bit 2, and winkhaus wins when both are true.
                // getTerminalConfig reads the value 1 in bits 1–2 as winkhaus and 2 as
                // ealController.
                if(conf.winkhaus)
                {
                     command.Add((byte)(Convert.ToByte(conf.keyIndex) 
                    | Convert.ToByte(conf.winkhaus) << 1 
                    | Convert.ToByte(conf.cardnumberSwap) << 7));
                }
                else if(conf.ealController)
                {
                     command.Add((byte)(Convert.ToByte(conf.keyIndex) 
                    | Convert.ToByte(conf.ealController) << 2 
                    | Convert.ToByte(conf.cardnumberSwap) << 7));
                }
                else
                {
                    command.Add((byte)(Convert.ToByte(conf.keyIndex) 
                    | Convert.ToByte(conf.cardnumberSwap) << 7)); //Byte 8
                }               
                   
                // beeper and autoReturn are sent inverted, so a set bit means off. powerSaving is
                // shifted into bits 5–6, and the reader masks only bits 0–2 and 5–6. So only
                // reservedBit_0_2 values 0–7 and powerSaving values 0–3 come back unchanged.
                command.Add((byte)(
                    Convert.ToByte(conf.reservedBit_0_2) 
                    | Convert.ToByte(!conf.beeper)<<3 
                    | Convert.ToByte(!conf.autoReturn)<<4 
                    | Convert.ToByte(conf.powerSaving)<<5
                    | Convert.ToByte(conf.releaseMode)<<7)); //Byte 9
                // Only the first five SyncID characters are sent, each cut to its low byte.
                // Shorter IDs are padded with zero bytes.
                if(conf.SyncID != null)
                {
                    for(int i = 0; i < 5; i++) //Bytes 10 - 14
                    {
                        command.Add(i < conf.SyncID.Length ? (byte)conf.SyncID[i] : (byte)0);
                    }
                }
                else
                {
                    for(int i = 0; i < 5; i++) //Bytes 10 - 14
                    {
                        command.Add((byte)0);
                    }
                }
                command.Add(conf.reservedBytesPos9); //Byte 15
                command.Add(Convert.ToByte(conf.firstUse)); //Byte 16

                // OpenTime is copied at whatever length it has, but a null OpenTime becomes 21
                // zero bytes, the count that getTerminalConfig reads back.
                if(conf.OpenTime != null)
                {
                    for(int i = 0; i < conf.OpenTime.Length; i++) //Bytes 17 - 37
                    {
                        command.Add(conf.OpenTime[i]);
                    }
                }
                else
                {
                    for(int i = 0; i < 21; i++) //Bytes 17 - 37
                    {
                        command.Add((byte)0);
                    }
                }

                // The first command must succeed; if it throws, the method returns false before
                // the second command is built.
                proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
                // Errors in the extended block are swallowed. If alarmsBlocked is null or has
                // fewer than two entries, or the second transmit fails, the method still returns
                // true.
                try
                {
                    command.Clear();
                    command.Add((byte)0x09); 
                    command.Add((byte)0x81);
                    command.Add((byte)0x38); 
                    command.Add((byte)conf.fractionStart);
                    command.Add((byte)conf.fractionSize);
                    command.Add(conf.alarmsBlocked[0]);
                    command.Add(conf.alarmsBlocked[1]);
                    command.Add(Convert.ToByte(conf.duressAlarm));
                    command.Add((byte)conf.alarmPulseModeTime);
                    // All of reservedBytesExtPos6to11 is appended; the reader takes six bytes.
                    foreach (byte pos in conf.reservedBytesExtPos6to11)
                    {
                        command.Add(pos);
                    }
                    command.Add((byte)conf.keyOutDurationHour);
                    command.Add((byte)conf.keyOutDurationMinute);
                    proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
                }
                catch (Exception)
                {
                }
            }
			catch
			{
				return false;
			}
            return true;
		}

		/// <summary>
		/// reads the configurations of the terminal
		/// </summary>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>the terminal configurations</returns>
		public TerminalConfiguration getTerminalConfig(string terminalBusAddress)
		{
			ArrayList command = new ArrayList();
			command.Add((byte)0x09); 
			command.Add((byte)0x02);
			// The read command uses 0x41 in the third byte where the write uses 0x38; the second
			// part below follows the same pattern.
			command.Add((byte)0x41); 

			try
			{
				byte[] data = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
				// The reply's third byte must equal the command byte 0x09; otherwise the exception
				// reaches the outer catch and is rethrown.
				if(data[2] != 0x09)
					throw new Exception(); //falsche Console ID

				TerminalConfiguration tcTemp = new TerminalConfiguration();

				tcTemp.orderedCabinet = Convert.ToBoolean(data[5]&0x01);
				tcTemp.remoteAccess = Convert.ToBoolean(data[5]&0x02);
				tcTemp.mirrorTerminal = Convert.ToBoolean(data[5]&0x04);
				tcTemp.quickAccess = Convert.ToBoolean(data[5]&0x08);
				tcTemp.issueCode = Convert.ToBoolean(data[5]&0x10);
				tcTemp.allMyKeyTags = Convert.ToBoolean(data[5]&0x20);
				tcTemp.timeOut = Convert.ToInt16(data[6]);
				tcTemp.keyIndex = Convert.ToBoolean(data[7]&0x01);
				tcTemp.cardnumberSwap = Convert.ToBoolean(data[7]&0x80);
				// Bits 1–2 are read as a two-bit value: 1 sets winkhaus, 2 sets ealController, and
				// 0 or 3 leave both false.
				int helpvalue = data[7]&0x06;
                switch(helpvalue >> 1)
                {
                    case 1:
				        tcTemp.winkhaus = true;
                        break;
                    case 2:
				        tcTemp.ealController = true;
                        break;
                }
				tcTemp.reservedBit_0_2 = (short)(data[8]&0x07);
				// The beeper and autoReturn bits are inverted back, so a clear bit reads as true.
				tcTemp.beeper = !Convert.ToBoolean(data[8]&0x08);
				tcTemp.autoReturn = !Convert.ToBoolean(data[8]&0x10);
				tcTemp.powerSaving = (short)((data[8]&0x60)>>5);
				tcTemp.releaseMode = Convert.ToBoolean(data[8]&0x80);
				// SyncID starts empty and skips zero bytes at any of the five positions. Each
				// remaining byte becomes the char with the same code.
				tcTemp.SyncID = "";
				for(int i = 0; i < 5; i++)
				{
					if(data[9+i] != 0)
						tcTemp.SyncID = tcTemp.SyncID + Convert.ToChar(data[9+i]);
				}
				tcTemp.reservedBytesPos9 = data[14];
				tcTemp.firstUse = Convert.ToBoolean(data[15]);
				// OpenTime is always 21 bytes, taken from reply bytes 16–36.
				tcTemp.OpenTime = new byte[21];
				for(int i = 0; i < 21; i++)
				{
					tcTemp.OpenTime[i] = data[16+i];
				}
                // This block is best effort. If the reply is short or has the wrong ID, the fields
                // assigned before the failure keep their values, the rest stay as
                // TerminalConfiguration left them, and the first part is still returned.
                try
                {
                    command.Clear();
					command.Add((byte)0x09); 
					command.Add((byte)0x81);
					command.Add((byte)0x41); 
                    data = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);

                    if(data[2] != 0x09)
						throw new Exception(); //wrong console id

                    // The extended reply fields sit at bytes 5–18, in the order setTerminalConfig
                    // sends them.
                    tcTemp.fractionStart = data[5];
                    tcTemp.fractionSize = data[6];
                    tcTemp.alarmsBlocked = new byte[2];
                    tcTemp.alarmsBlocked[0] = data[7];
                    tcTemp.alarmsBlocked[1] = data[8];
                    tcTemp.duressAlarm = Convert.ToBoolean(data[9]&0x01);
                    tcTemp.alarmPulseModeTime = data[10];
                    tcTemp.reservedBytesExtPos6to11 = new byte[6];
                    for(int i = 0; i < 6; i++)
                    {
                        tcTemp.reservedBytesExtPos6to11[i] = data[i+11];
                    }
                    tcTemp.keyOutDurationHour = data[17];
                    tcTemp.keyOutDurationMinute = data[18];
                }
                catch(Exception )
                {
                }

				return tcTemp;

			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		///resets the status of a terminal 
		/// </summary>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool resetTerminalStatus(string terminalBusAddress)
		{
			try
			{
				ArrayList command = new ArrayList();
				// This is the bare 0x0E command with no arguments; resetTerminalStatusIndex adds
				// index bytes after the same command byte.
				command.Add((byte)0x0E);

				proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);

				return true;

			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// resets the status of a terminal up to the given indexes
		/// </summary>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <param name="userIndex"></param>
		/// <param name="alarmIndex"></param>
		/// <param name="cabinetIndex"></param>
		/// <param name="keyTagIndex"></param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool resetTerminalStatusIndex(string terminalBusAddress, int userIndex, short alarmIndex, short cabinetIndex, int keyTagIndex)
		{
			try
			{
				ArrayList command = new ArrayList();
				command.Add((byte)0x0E);
				// userIndex and keyTagIndex take two bytes each, low byte first. alarmIndex and
				// cabinetIndex take one byte each, so cabinetIndex 260 is sent as 4.
				command.Add((byte)userIndex); 
				command.Add((byte)(userIndex>>8)); 
				command.Add((byte)alarmIndex); 
				command.Add((byte)cabinetIndex);
				command.Add((byte)keyTagIndex); 
				command.Add((byte)(keyTagIndex>>8)); 

				proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);

				return true;

			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// reads the status of the relays and the last selected code of a terminal
		/// </summary>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>the terminal status</returns>
		public TerminalStatus getTerminalStatus(string terminalBusAddress)
		{

			try
			{
				ArrayList command = new ArrayList();
				command.Add((byte)0x0D);

				byte[] data = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
				TerminalStatus term = new TerminalStatus();
				// Reply byte 4 is the status code, and bits 0–3 of byte 5 map to relays 1–4.
				term.status = data[4];
				term.relay1 = Convert.ToBoolean(data[5]&0x01);
				term.relay2 = Convert.ToBoolean(data[5]&0x02);
				term.relay3 = Convert.ToBoolean(data[5]&0x04);
				term.relay4 = Convert.ToBoolean(data[5]&0x08);
				return term;
			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
		}

        /// <summary>
        /// updates  terminal
        /// </summary>
        /// <param name="terminalBusAddress">the BUS-address of a terminal</param>
        /// <param name="firmware">the parsed hex-data of the displaycontroller</param>
        /// <param name="progress">the progress of the update</param>
        /// <returns>true if update was successed false otherwise</returns>
        public bool updateFirmware(string terminalBusAddress, System.IO.StreamReader firmware, ref int progress)
        {
            try
            {
                // The first reset carries the payload 0xBB, 0xBB, while the final reset after the
                // loop sends none.
                proxPort.DeBusFunction().reset(terminalBusAddress, new byte[] { 0xBB, 0xBB });
                byte? errorCode = 0;
                proxPort.DeBusFunction().getVersion(terminalBusAddress, ref errorCode);
                // getVersion reports through errorCode; any value other than 0x34 stops the update
                // before a line is sent.
                if(errorCode != 0x34)
                {
                    return false;
                }
                ArrayList command = null;
                byte[] answer = null;
                string line = "";
                int index = 0;
                // The loop ends at end of stream, at a blank line, or at a line of five characters
                // or fewer. The length is checked before trimming, so surrounding whitespace
                // counts toward it.
                while((line = firmware.ReadLine()) != null && !line.Trim().Equals("") && line.Length > 5)
                {
                    command = new ArrayList();
                    line = line.Trim();
                    // The character at index 4 is removed and the rest is parsed as hex pairs. For
                    // example, "0102:A0B1" becomes 01 02 A0 B1. An odd number of hex digits makes
                    // Substring throw.
                    line = line.Substring(0,4)+line.Substring(5);
                    for (int i = 0; i < line.Length; i+=2)
                        command.Add(Convert.ToByte(line.Substring(i,2),16));
                    
                    answer = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
                    int pageIndex = 0;
                    // The page index is little-endian in reply bytes 4–5 and stays 0 when the
                    // reply has five bytes or fewer.
                    if(answer.Length > 5)
                        pageIndex = (answer[4]|answer[5]<<8);
                    // A page index that differs from the line count aborts the update with false,
                    // unless bit 7 of reply byte 3 is set. In that case the final reset is not
                    // sent.
                    if(pageIndex != index && (answer[3] & 0x80) == 0)
                    {
                        return false;
                    }
                    Console.WriteLine(""+index);


                    index++;
                    // progress counts lines sent, written through the caller's ref variable.
                    progress++;
                }
                // The closing reset runs only after every line has been accepted.
                proxPort.DeBusFunction().reset(terminalBusAddress);
            }
            catch (Exception e)
            {
                // The message is kept, but the exception type is lost, so callers cannot tell a
                // transport error from a parse error.
                throw new Exception(e.Message);
            }
            return true;
        }
    }
}
