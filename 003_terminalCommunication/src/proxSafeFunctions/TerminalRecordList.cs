/*
 * Reads and writes terminal records by building byte commands for
 * proxSafePort.transmitToProxSafeTerminal. Each command starts with 0x10, a file operation and the
 * TerminalRecordList file type, followed by the element index in little-endian order. Reading
 * decodes a 20-byte name field starting at reply byte 10 and a bus-address byte at offset 30.
 * Writing encodes the name through UniCodeMapper into exactly 20 bytes padded with spaces, then
 * appends the address byte. Read errors are rethrown, while write errors become false.
 */
using System;
using System.Collections;
using terminalCommunication;


namespace terminalCommunication.proxSafeFunctions
{
	/// <summary>
	/// this class provides functions for handling the terminal record list
	/// </summary>
	public class TerminalRecordList:FileOperations,ITerminalRecordList
	{
		/// <summary>
		/// The mapper gets the language once, at construction, but readTerminalRecord checks
		/// proxPort.Language again on every call.
		/// </summary>
		private UniCodeMapper mapper;

		/// <summary>
		/// The base constructor stores the port in the protected proxPort field that both methods
		/// use.
		/// </summary>
		public TerminalRecordList(proxSafePort proxPort):base(proxPort)
		{	
			this.mapper = new UniCodeMapper(proxPort.Language);
		}

		/// <summary>
		/// reads a terminal record of a system
		/// </summary>
		/// <param name="index">the element id of the terminal record</param>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>the terminal record</returns>
		public TerminalRecord readTerminalRecord(int index,  string terminalBusAddress)
		{
				try
				{
					ArrayList command = new ArrayList();
					command.Add((byte)0x10); 
					command.Add((byte)FileOperation.Read); 
					command.Add((byte)FileType.TerminalRecordList);
					// The index is sent low byte first, so index 300 (0x12C) goes out as 0x2C,
					// 0x01. Bits above 16 are dropped.
					command.Add((byte)(index)); 
					command.Add((byte)(index>>8));

					byte[] data = proxPort.transmitToProxSafeTerminal(command,terminalBusAddress, FileType.TerminalRecordList);

					TerminalRecord rec = new TerminalRecord();
					// The reply holds elementID in bytes 6–7 and maxElementID in bytes 8–9, both
					// little-endian.
					rec.elementID= data[7]<<8 | data[6];
					rec.maxElementID= data[9]<<8 | data[8];

					for (int i = 0; i < 20; i++)
					{
						// NUL and space bytes are skipped anywhere in the field, not only at the
						// end, so "A B" reads back as "AB".
						if(data[10+i] != 0 && data[10+i] != 0x20) 
						{
                            if(proxPort.Language.Equals("zh-pt"))
                            {
                                // For "zh-pt", a lead byte of the form 110xxxxx followed by one
                                // 10xxxxxx byte, or 1110xxxx followed by two such bytes, is
                                // decoded as one sequence. Bytes below 192 are decoded alone.
                                if(data[10+i] < 192)
                                {
                                    rec.terminalDisplayName = rec.terminalDisplayName + mapper.seltavanJapToUnicode(new byte[]{data[10+i]});
                                }
                                else if((data[10+i] & 224) == 192 && i+1 < 20 && (data[10+i+1] & 192) == 128)
                                {
                                    rec.terminalDisplayName = rec.terminalDisplayName + mapper.seltavanJapToUnicode(new byte[]{data[10+i], data[10+i+1]});
                                    // Advancing i skips the continuation byte that was just
                                    // consumed.
                                    i+=1;
                                }
                                else if((data[10+i] & 240) == 224 && i+2 < 20 && (data[10+i+1] & 192) == 128 && (data[10+i+2] & 192) == 128)
                                {
                                    rec.terminalDisplayName = rec.terminalDisplayName + mapper.seltavanJapToUnicode(new byte[]{data[10+i], data[10+i+1], data[10+i+2]});
                                    i+=2;
                                }
                                else
                                {
                                    // A lead byte whose sequence would run past byte 20 or has a
                                    // bad continuation, and any byte of 240 or above, becomes the
                                    // char with the same code.
                                    rec.terminalDisplayName = rec.terminalDisplayName + Convert.ToChar(data[10+i]);
                                }
                            }
                            else
                            {
							    // In every other language, each byte is mapped on its own.
							    rec.terminalDisplayName = rec.terminalDisplayName + mapper.seltavanJapToUnicode(new byte[]{data[10+i]});
                            }
						}
					}

					// The address is formatted as lowercase hex without padding: 0x0A gives "a"
					// and 0x1F gives "1f".
					rec.TerminalBUSAddress = Convert.ToString(data[30],16);

					return rec;
				}
			catch (Exception e)
			{
				// Only the message survives; the original exception type and stack trace are lost.
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		///  writes a new terminal record
		/// </summary>
		/// <param name="rec">the terminal record to write</param>
		/// <param name="terminalBusAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was performed successful, false otherwise</returns>
		public bool writeTerminalRecord(TerminalRecord rec, string terminalBusAddress)
		{
			try
			{

				ArrayList command = new ArrayList();
				
				command.Add((byte)0x10); 
				command.Add((byte)FileOperation.Write); 
				command.Add((byte)FileType.TerminalRecordList);
				// The write header matches the read header, but after elementID it adds
				// maxElementID, also little-endian.
				command.Add((byte)rec.elementID); 
				command.Add((byte)(rec.elementID>>8));
				command.Add((byte)rec.maxElementID);
				command.Add((byte)(rec.maxElementID>>8));
                // Here i indexes characters, while max shrinks by (bytes−1) for each multi-byte
                // character, so the field always totals 20 bytes. For example, a 3-byte character
                // first sets max to 18, and the loop then adds 17 more bytes.
                for(int max = 20, i = 0; i < max; i++)
				{
					if(rec.terminalDisplayName!=null && rec.terminalDisplayName.Length > i)
					{
                        byte[] mapper_return = mapper.mapToSeltavanJap(rec.terminalDisplayName[i]);
                        // A character whose encoding no longer fits is not split. The remaining
                        // max−i slots are filled with spaces and the rest of the name is dropped.
                        if(max-i < mapper_return.Length)
                        {
                            for(; i < max; i++)
                            {
                                command.Add((byte)0x20);     //space
                            }
                            break;
                        }
						command.AddRange(mapper_return);
                        max = max-mapper_return.Length+1;
					}
                    else
                    {
                        command.Add((byte)0x20);     //space
                    }
				}
				if(rec.TerminalBUSAddress != null)
				{
					// The address string is parsed as hex ("1f" gives 0x1F). A non-hex string, or
					// a value above 0xFF, throws and makes the method return false.
					command.Add(Convert.ToByte(rec.TerminalBUSAddress, 16));
				}
				else
				{
					command.Add((byte)0x00);
				}
				// The reply is not inspected; any call that does not throw counts as success.
				proxPort.transmitToProxSafeTerminal(command, terminalBusAddress, FileType.TerminalRecordList);

			}
			catch
			{
				return false;
			}

			return true;

		}

	}
}
