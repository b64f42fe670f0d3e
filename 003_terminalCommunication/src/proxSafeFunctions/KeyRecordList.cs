/*
 * Reads and writes key tag records on a terminal, one element per request, through the shared
 * proxSafePort. Each reply is decoded into a KeyTagRecord, and a record is encoded back into the
 * same fixed layout. A request starts with 0x10, the operation, the file type and the element ID
 * low byte first; a write adds the record body. Names pass through a UniCodeMapper built once from
 * the port's language.
 */
using System;
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
	/// <summary>
	/// Summary description for KeyList.
	/// </summary>
	public class KeyRecordList: IKeyRecordList
	{
		proxSafePort proxPort;

		UniCodeMapper mapper;

		#region contructors
		public KeyRecordList(proxSafePort proxPort)
		{
			this.proxPort	= proxPort;
			this.mapper		= new UniCodeMapper(proxPort.Language);
		}
		#endregion

		#region IKeyRecordList Members

		public KeyTagRecord readKeyTagRecord(int elementID, string busAddress)
		{
			try
			{
				ArrayList datastream = new ArrayList();
				datastream.Add((byte) 0x10);
				datastream.Add((byte) FileOperation.Read);
				datastream.Add((byte) FileType.KeyRecordList);
				datastream.Add((byte) elementID);
				datastream.Add((byte) (elementID >> 8));

				byte[] reply = proxPort.transmitToProxSafeTerminal(datastream, busAddress, FileType.KeyRecordList);


				KeyTagRecord keyRecord = new KeyTagRecord();
				// Reply bytes 6-7 and 8-9 hold the element ID and the last ID, low byte first,
				// e.g. 0x05 0x00 gives 5.
				keyRecord.elementID = (reply[7] << 8) | reply[6];
				keyRecord.maxElementID = (reply[9] << 8) | reply[8];


				// The name fills bytes 10-24. Bytes 0x00 and 0x20 are skipped, so padding and
				// inner spaces vanish, and a name made only of them stays null.
				for(int i=0;i < 15; i++)
				{
					if ((reply[i + 10] != 0x00) && (reply[i + 10] != 0x20)) 
					{
						// Under "zh-pt", a lead byte 110xxxxx with one continuation byte, or
						// 1110xxxx with two, is decoded as one char and i skips the extra bytes. A
						// lead byte whose sequence does not fit inside the 15-byte field becomes
						// the char of the same value.
						if ( proxPort.Language.Equals( "zh-pt" )) {
							if ( reply[i + 10] < 0xC0 ) {
								keyRecord.keyTagTerminalDisplayName += 
									mapper.seltavanJapToUnicode(new byte[1] { reply[i + 10] });
        					
							} else if ( (reply[i + 10] & 0xE0) == 0xC0 && i + 1 < 15 && (reply[i+10+1] & 0xC0) == 0x80) {
        					
								keyRecord.keyTagTerminalDisplayName += 
									mapper.seltavanJapToUnicode(new byte[2] { reply[i + 10], reply[i + 10 + 1 ]});
        						i++;
							} else if ( (reply[i+10] & 0xF0) == 0xE0 && i + 2 < 15
								&& (reply[i+10+1] & 0xC0) == 0x80 && (reply[i+10+2] & 0xC0) == 0x80  ) {
        					
								keyRecord.keyTagTerminalDisplayName += 
									mapper.seltavanJapToUnicode(new byte[3] { reply[i + 10], reply[i + 10 + 1 ], reply[i + 10 +2 ]});
        						i+=2;
							} else 
								keyRecord.keyTagTerminalDisplayName += Convert.ToChar(reply[i + 10]);
						}
						else {
							keyRecord.keyTagTerminalDisplayName +=
								mapper.seltavanJapToUnicode( new byte [1] { reply[i + 10] });
                            
						}
					}
				}
                

				keyRecord.reservedByte		= 0x00;
				// Byte 25 packs bits 0-1 as key level (0-3), bit 2 as department, bit 6 as fault
				// logging and bit 7 as mileage logging; writeKeyTagRecord builds it the same way.
				keyRecord.keyLevel			= (byte) ((reply[25] & 0x03));
				if((reply[25] & 0x04) == 0x04)
				{
					keyRecord.keyDepartmentFlag = 0x01;
				} 
				else 
				{
					keyRecord.keyDepartmentFlag = 0x00;
				}
				if((reply[25] & 0x40) == 0x40)
				{
					keyRecord.faultLogging		= true;
				} 
				else 
				{
					keyRecord.faultLogging		= false;
				}
				if((reply[25] & 0x80) == 0x80)
				{
					keyRecord.mileageLogging	= true;
				} 
				else 
				{
					keyRecord.mileageLogging	= false;
				}
				keyRecord.reservedByte		= reply[25];

				keyRecord.terminalID		= reply[26];
				keyRecord.cabinetID			= reply[27];
				keyRecord.position			= reply[28];
				keyRecord.transponderStatus	= reply[29];
				keyRecord.keyTagLength		= reply[30];

				// Bytes 31-34 become eight lowercase hex digits, each byte padded to two, e.g.
				// 0x0A 0x1B 0x00 0xFF gives "0a1b00ff".
				for(int i=0;i < 4; i++)
				{
					String keyHighByte	= Convert.ToString(reply[31 + i], 16);
					if (keyHighByte.Length == 1) 
					{
						keyHighByte		= "0" + keyHighByte;
					}
					keyRecord.keyTagElectronicNumber += keyHighByte;
				}
				return keyRecord;
			}
			catch(Exception e)
			{
				// Any failure, including a reply too short for these indexes, surfaces as a plain
				// Exception carrying only the message.
				throw new Exception(e.Message);
			}			
		}

		public KeyTagRecord[] readKeyTagRecordList(string busAddress)
		{
			try
			{
				ArrayList returnList = new ArrayList();
				// Element 1 is read first to learn the last ID; IDs 2 through that value follow
				// one request each, and any failed read aborts the whole list.
				KeyTagRecord keyRecord = readKeyTagRecord(1, busAddress);
				int maxElementID = keyRecord.maxElementID;
                
				returnList.Add(keyRecord);

				for(int i=2; i<=maxElementID; i++)
				{
					returnList.Add(readKeyTagRecord(i, busAddress));
				}
				return (KeyTagRecord[]) returnList.ToArray(typeof(KeyTagRecord));
			}
			catch(Exception e)
			{
				throw new Exception(e.Message);
			}

		}

		public bool writeKeyTagRecord(KeyTagRecord keyTagRecord,string busAddress)
		{
			try
			{
				ArrayList datastream = new ArrayList();
				datastream.Add((byte) 0x10);
				datastream.Add((byte) FileOperation.Write);
				datastream.Add((byte) FileType.KeyRecordList);
				datastream.Add((byte) keyTagRecord.elementID);
				datastream.Add((byte) (keyTagRecord.elementID >> 8));
				datastream.Add((byte) keyTagRecord.maxElementID);
				datastream.Add((byte) (keyTagRecord.maxElementID >> 8));

				// count caps the name at 15 bytes. A character taking n bytes lowers count by n-1,
				// so i, which counts characters, stops when the bytes run out. E.g. under "zh-pt",
				// seven 2-byte characters fill 14 bytes, and an eighth that cannot fit becomes one
				// 0x20.
				int count = 15;
				for(int i=0; i < count; i++)
				{
					if (keyTagRecord.keyTagTerminalDisplayName != null &&
						(keyTagRecord.keyTagTerminalDisplayName.Length > i))
					{
						byte[] dispChars = mapper.mapToSeltavanJap(keyTagRecord.keyTagTerminalDisplayName[i]);

						if ( count - i < dispChars.Length ) {
							for(; i < count; i++) {
								datastream.Add((byte) 0x20);
							}
						} else {
							datastream.AddRange(dispChars);
						}
						count = count - dispChars.Length + 1;
					} 
					else 
					{
						datastream.Add((byte) 0x20);
					}
				}

				// Encoding 
				keyTagRecord.reservedByte = 0x00;
				// Rebuilds the flags byte in the layout read from byte 25 and stores it back into
				// the caller's record.
				if(keyTagRecord.keyLevel > 0)
				{
					keyTagRecord.reservedByte = (byte)keyTagRecord.keyLevel;
				}
				if(keyTagRecord.keyDepartmentFlag > 0)
				{
					keyTagRecord.reservedByte = (byte)(keyTagRecord.reservedByte | 0x04);
				}
				if(keyTagRecord.faultLogging)
				{
					keyTagRecord.reservedByte = (byte) (keyTagRecord.reservedByte | 0x40);
				}
				if(keyTagRecord.mileageLogging)
				{
					keyTagRecord.reservedByte = (byte) (keyTagRecord.reservedByte | 0x80);
				}
                
				datastream.Add(keyTagRecord.reservedByte);
				// Each of these fields is cast to one byte, keeping its low eight bits.
				datastream.Add((byte) keyTagRecord.terminalID);
				datastream.Add((byte) keyTagRecord.cabinetID);
				datastream.Add((byte) keyTagRecord.position);
				datastream.Add((byte) keyTagRecord.transponderStatus);
				datastream.Add((byte) keyTagRecord.keyTagLength);
				try
				{
					// Parses the number as hex and sends it high byte first, matching the read
					// order of bytes 31-34. Text that does not parse goes out as four zero bytes.
					int keyValue		= Convert.ToInt32(keyTagRecord.keyTagElectronicNumber, 16);
					datastream.Add((byte) (keyValue >> 24));
					datastream.Add((byte) (keyValue >> 16));
					datastream.Add((byte) (keyValue >> 8));
					datastream.Add((byte) (keyValue));
				} catch
				{
					for (int i=0; i < 4; i++)
					{
						datastream.Add((byte) 0x00);
					}
				}
				// The reply is not inspected, so true only means no exception occurred.
				proxPort.transmitToProxSafeTerminal(datastream, busAddress, FileType.KeyRecordList);
				return true;
			}
			catch(Exception e)
			{
				// Only these three messages reach the caller; any other failure, such as a null
				// record, returns false.
				if (e.Message.CompareTo("can't sent, no answer") == 0 ||
					e.Message.CompareTo("connection error") == 0 ||
					e.Message.CompareTo("can't generate crc") == 0)
				{
					throw e;
				}
				return false;
			}
		}

		/// <summary>
		/// Stops at the first record that is not stored or throws and returns false.
		/// </summary>
		public bool writeKeyTagRecordList(ArrayList list,string busAddress)
		{
			try
			{
				for(int i=0; i < list.Count; i++)
				{
					if (!writeKeyTagRecord((KeyTagRecord) list[i], busAddress))
						return false;
				}
				return true;
			}
			catch
			{
				// Exceptions rethrown by writeKeyTagRecord are caught here too, so every failure
				// ends as false, and records already sent stay written.
				return false;
			}

		}
		#endregion
	}
}
