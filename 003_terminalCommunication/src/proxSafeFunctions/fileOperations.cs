using System.Collections;
using terminalCommunication;

namespace terminalCommunication.proxSafeFunctions
{
	/// <summary>
	/// This class provides functions for file handling
	/// </summary>
	public class FileOperations:IFileOperations
	{
		protected proxSafePort proxPort;
		/// <summary>
		/// Holds the file type last opened or cleared through this instance. closeFile uses it to
		/// decide what to close.
		/// </summary>
		private FileType currentOpenfileType;

		public FileOperations(proxSafePort proxPort)
		{
			this.proxPort = proxPort;
		}

        /// <summary>
        /// writes a value to the fault logging
        /// </summary>
        /// <param name="loggingType">the fault code to write</param>
        /// <param name="dataValue">the data to write</param>
        /// <param name="terminalBusAddress">the BUS-address of a terminal</param>
        /// <returns>true if the function was successful, false otherwise</returns>
        public bool setLoggingCodes(LoggingCodeDefinitionType loggingType, BitArray dataValue, string terminalBusAddress)
		{
			try
			{
				// Frame: 0x81, the logging type, then the packed bits. FaultCodes take 125 bytes
				// (1000 bits) and IssueCodes 13 bytes (104 bits). For any other type, or when
				// dataValue is null, only the two header bytes are sent.
				ArrayList command = new ArrayList();
				command.Add((byte)0x81); 
				command.Add((byte)loggingType);
                byte[] arrayData = null;
                switch(loggingType)
                {
                    case LoggingCodeDefinitionType.FaultCodes:
                        arrayData = new byte[125];
                        arrayData[0] |= 0x80; //write message
                        break;
                    case LoggingCodeDefinitionType.IssueCodes:
                        arrayData = new byte[13];
                        break;
                }
                if(dataValue != null && arrayData != null)
				{

					byte mask = 0;
					// Bits are packed most significant first: bit i goes to byte i>>3 under mask
					// 0x80>>(i&7). Example: bit 9 sets 0x40 in byte 1. More bits than the buffer
					// holds throws, and the method returns false.
					for (int i = 0; i < dataValue.Length; i++)
					{
						if((i&0x07) == 0)
						{
							mask = (byte)0x80;
						}

						if(dataValue[i])
						{
							arrayData[i>>3] = (byte)(arrayData[i>>3]|mask);
						}
						else
						{
							arrayData[i>>3] = (byte)(arrayData[i>>3]&(~mask));
						}
						mask = (byte)(mask>>1);
					}
                    command.AddRange(arrayData);  
				}

                proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
				
				

			}
			catch
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// reads the current bit settings of this fault code
        /// </summary>
        /// <param name="loggingType">the Fault code to read</param>
        /// <param name="terminalBusAddress">the BUS-address of a terminal</param>
        /// <returns>the data bits, null if it failed</returns>
        public BitArray getLoggingCodes(LoggingCodeDefinitionType loggingType, string terminalBusAddress)
		{
			try
			{
				ArrayList command = new ArrayList();
				command.Add((byte)0x81); 
                command.Add((byte)loggingType);
                BitArray buffer = null;
                switch(loggingType)
                {
                    case LoggingCodeDefinitionType.FaultCodes:
                        buffer = new BitArray(1000);
                        break;
                    case LoggingCodeDefinitionType.IssueCodes:
                        buffer = new BitArray(104);
                        break;
                }
				
				byte[] dataValue = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
                // The payload starts at reply byte 4. A reply shorter than 4 bytes throws and
                // gives null.
                byte[] arrayData = new byte[dataValue.Length-4];
                for (int i = 4; i < dataValue.Length; i++)
                    arrayData[i-4] = dataValue[i];

                byte mask = 0x00;
                // Bits are unpacked most significant first, the reverse of setLoggingCodes. A
                // reply with more bits than the buffer (1000 or 104) throws on Set. An unlisted
                // logging type leaves buffer null. Both cases end in null.
                for (int i = 0; i < arrayData.Length*8; i++)
                {
                    if((i&0x07) == 0)
                    {
                        mask = (byte)0x80;
                    }

                    if((arrayData[i>>3] & mask)==0x00)
                    {
                        buffer.Set(i, false);
                    }
                    else
                    {
                        buffer.Set(i, true);
                    }

                    mask = (byte)(mask>>1);

                }
                

				return buffer;

			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// gets the actual opened fileType
		/// </summary>
		/// <returns>the opened fileType</returns>
		public FileType getOpenFileType()
		{
			return this.currentOpenfileType;
		}

		/// <summary>
		/// opens a file on a terminal/system
		/// </summary>
		/// <param name="fileType">the filetype</param>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool openFile(FileType fileType,  string terminalBusAddress)
		{
			try
			{
				// Open request: 0x10, Open, the file type, then the fixed database and version
				// values. The type is recorded only after the request went through without an
				// exception.
				ArrayList command = new ArrayList();
				command.Add((byte)0x10); 
				command.Add((byte)FileOperation.Open); 
				command.Add((byte)fileType);
				command.Add((byte)FileOperation.database);
				command.Add((byte)FileOperation.version);

				proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);

				this.currentOpenfileType = fileType;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// closes an opened file on a terminal/system
		/// </summary>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool closeFile( string terminalBusAddress)
		{
			try
			{
				// With no file open, nothing is sent and true is returned. The state goes back to
				// FileClosed only after a successful close.
				if(this.currentOpenfileType != FileType.FileClosed)
				{
					ArrayList command = new ArrayList();
					command.Add((byte)0x10); 
					command.Add((byte)FileOperation.Close); 
					command.Add((byte)this.currentOpenfileType);
					
					proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);

					this.currentOpenfileType = FileType.FileClosed;
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// clears a file on a terminal/system
		/// </summary>
		/// <param name="fileType">the filetype</param>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool clearFile(FileType fileType, string terminalBusAddress)
		{
			try
			{

				ArrayList command = new ArrayList();
				command.Add((byte)0x10); 
				command.Add((byte)FileOperation.Clear); 
				command.Add((byte)fileType);

				proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);

				// Clearing also records the type as the open file, so a later closeFile sends a
				// close for it.
				this.currentOpenfileType = fileType;

			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// formats the eeprom (i.e. clears all records)
		/// </summary>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed properly, false otherwise</returns>
		public bool formatFile( string terminalBusAddress)
		{
			try
			{

				// Unlike clear, format carries no file type.
				ArrayList command = new ArrayList();
				command.Add((byte)0x10); 
				command.Add((byte)FileOperation.Format); 

				proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);

			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// changes the value of a cell in a file
		/// this function is used to change record information
		/// </summary>
		/// <param name="fileType">the filetype</param>
		/// <param name="index">the element id of the record to change</param>
		/// <param name="dataType">the type of the data to write</param>
		/// <param name="dataValue">the value of the data</param>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>the response data from the terminal/system</returns>
		public byte[] modifyLogData(FileType fileType, int index, ModifyDataType dataType, byte[] dataValue,  string terminalBusAddress)
		{
			byte[] data = null;

			try
			{
				// Frame: 0x80, file type, record index as 16-bit little-endian, data type, then
				// dataValue as given. A null dataValue sends only the header.
				ArrayList command = new ArrayList();
				command.Add((byte)0x80); 
				command.Add((byte)fileType); 
				command.Add((byte)index); 
				command.Add((byte)(index>>8));
				command.Add((byte)dataType); 
				if(dataValue != null) 
				{
					for (int i = 0; i < dataValue.Length; i++)
					{
						command.Add(dataValue[i]);
					}
				}
				data = proxPort.transmitToProxSafeTerminal(command, terminalBusAddress);
			}
			catch 
			{
				return null;
			}

			byte[] retData = null;
			// Returns the reply without its first four bytes. Gives null on transport failure or
			// when the reply has no payload.
			if (data.Length > 4)
			{
				retData = new byte[data.Length-4];
				for (int i = 4; i < data.Length; i++)
				{
					retData[i-4] = data[i];
				}

			}

			return retData;
		}


	}
}
