/*
 * Reads and writes time profile records on a terminal through the shared proxSafePort, using the
 * same request framing and name decoding as key records. Here the name is 10 bytes at reply bytes
 * 10-19, followed by an 84-byte pattern at bytes 20-103. The record holds that pattern as a
 * 672-character '0'/'1' string, converted with GlobalFunctions in both directions.
 */
using System;
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
	/// <summary>
	/// Summary description for TimeList.
	/// </summary>
	public class TimeProfileList: ITimeProfileList
	{
		proxSafePort proxPort;
		UniCodeMapper mapper;

		#region constructors
		public TimeProfileList(proxSafePort proxPort)
		{
			this.proxPort = proxPort;
			this.mapper   = new UniCodeMapper(proxPort.Language);
		}
		#endregion

		#region ITimeProfileList Members
		public TimeProfileRecord readTimeProfileRecord(int elementID,string busAddress)
		{
			try
			{
				ArrayList datastream = new ArrayList();
				datastream.Add((byte) 0x10);
				datastream.Add((byte) FileOperation.Read);
				datastream.Add((byte) FileType.TimeProfileList);
				datastream.Add((byte) elementID);
				datastream.Add((byte) (elementID >> 8));

				byte[] reply = proxPort.transmitToProxSafeTerminal(datastream, busAddress, FileType.TimeProfileList);

				TimeProfileRecord timeRecord = new TimeProfileRecord();
				timeRecord.elementID				= (reply[7] << 8) | reply[6];
				timeRecord.maxElementID				= (reply[9] << 8) | reply[8];
				// A name made only of 0x00 and 0x20 bytes leaves timeProfileName null. Under
				// "zh-pt", a UTF-8 sequence must end inside the 10-byte field to be decoded as one
				// char.
				for (int i=0; i < 10; i++)
				{
					if ((reply[i + 10] != 0x00) && (reply[i + 10] != 0x20))
					{
						if ( proxPort.Language.Equals("zh-pt")) {
							if ( reply[i + 10] < 0xC0 ) {
								timeRecord.timeProfileName += mapper.seltavanJapToUnicode(new byte[1]
									{ reply[i + 10] } );
							
							} else if ( (reply[i + 10] & 0xE0) == 0xC0 && i + 1 < 10
								&& (reply[i+10+1] & 0xC0) == 0x80) {
        					
								timeRecord.timeProfileName += mapper.seltavanJapToUnicode(new byte[2] { reply[i + 10], reply[i + 10 + 1 ]});
								i++;
							} else if ( (reply[i+10] & 0xF0) == 0xE0 && i + 2 < 10
								&& (reply[i+10+1] & 0xC0) == 0x80 && (reply[i+10+2] & 0xC0) == 0x80  ) {
								timeRecord.timeProfileName += mapper.seltavanJapToUnicode(new byte[3] { reply[i + 10], reply[i + 10 + 1 ], reply[i + 10 +2 ]});
								i+=2;
							} else 
								timeRecord.timeProfileName += Convert.ToChar(reply[i + 10]);
						} else
							timeRecord.timeProfileName += mapper.seltavanJapToUnicode(new byte[1]
								{ reply[i+10]});
                        
					}
				}

				// converts BitPattern from Byte to String.
				for(int i=0; i < 84; i++)
				{
					// Each byte adds eight characters, most significant bit first, e.g. 0x81 adds
					// "10000001", so a full read yields 672 characters.
					timeRecord.timeProfileBitPattern += GlobalFunctions.ByteToString(reply[i + 20]);
				}
				return timeRecord;
			}
			catch(Exception e)
			{
				throw new Exception(e.Message);
			}	
		}

		public TimeProfileRecord[] readTimeProfileRecordList(string busAddress)
		{
			try
			{
				ArrayList returnList = new ArrayList();
				TimeProfileRecord timeRecord = readTimeProfileRecord(1, busAddress);
				returnList.Add(timeRecord);
                

				int maxElementID = timeRecord.maxElementID;
                
				// Record 1 supplies the last ID; IDs 2 to that value are read one request each,
				// and any failure aborts the list.
				for(int i=2; i <= maxElementID; i++)
				{
					returnList.Add(readTimeProfileRecord(i, busAddress));
				}

				return (TimeProfileRecord[]) returnList.ToArray(typeof(TimeProfileRecord));
			}
			catch(Exception e)
			{
				throw new Exception(e.Message);
			}
		}

		public bool writeTimeProfileRecord(TimeProfileRecord timeRec,string busAddress)
		{
			try
			{
				ArrayList datastream = new ArrayList();
				datastream.Add((byte) 0x10);
				datastream.Add((byte) FileOperation.Write);
				datastream.Add((byte) FileType.TimeProfileList);
				datastream.Add((byte) timeRec.elementID);
				datastream.Add((byte) (timeRec.elementID >> 8));
				datastream.Add((byte) (timeRec.maxElementID));
				datastream.Add((byte) (timeRec.maxElementID >> 8));

				// count caps the name at 10 bytes: a character taking n bytes lowers it by n-1,
				// and a character that no longer fits is padded out with spaces. E.g. under
				// "zh-pt", three 3-byte characters fill 9 bytes, and a fourth becomes one 0x20.
				int count = 10;

				for(int i=0; i < count; i++)
				{
					if (timeRec.timeProfileName != null && timeRec.timeProfileName.Length > i)
					{
						byte[] dispChars = mapper.mapToSeltavanJap(timeRec.timeProfileName[i]);

						if ( count-i < dispChars.Length) {
							for(; i < count; i++) {
								datastream.Add((byte) 0x20);
							}
						} else {
							datastream.AddRange( dispChars );
						}
						count = count - dispChars.Length + 1;
					} 
					else 
					{
						datastream.Add((byte) 0x20);
					}
				}

				for (int i=0; i<84; i++)
				{
					// Each 8-character slice becomes one byte; a missing or incomplete slice is
					// sent as 0x00. E.g. a 670-character pattern fills bytes 0-82 and sends byte
					// 83 as 0.
					if (timeRec.timeProfileBitPattern != null && timeRec.timeProfileBitPattern.Length >= (i * 8)+8)
					{
						datastream.Add(GlobalFunctions.StringToByte(timeRec.timeProfileBitPattern.Substring(i * 8, 8)));
					} 
					else 
					{
						datastream.Add((byte) 0x00);
					}
				}
				proxPort.transmitToProxSafeTerminal(datastream, busAddress, FileType.TimeProfileList);
				return true;
			}
			catch(Exception e)
			{
				// Only these three messages reach the caller; other failures, such as a null
				// record, return false.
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
		/// Returns false at the first record that is not stored or throws.
		/// </summary>
		public bool writeTimeProfileRecordList(ArrayList list,string busAddress)
		{
			try
			{
				for(int i=0; i < list.Count; i++)
				{
					if (!writeTimeProfileRecord((TimeProfileRecord) list[i], busAddress))
						return false;
				}
				return true;
			}
			catch
			{
				// Exceptions rethrown by writeTimeProfileRecord are swallowed here, so failures
				// end as false, and records already sent stay written.
				return false;
			}
		}
		#endregion
	}
}
