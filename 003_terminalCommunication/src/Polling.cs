/*
 * Asks one bus terminal for its next event with a single-byte command and unpacks the reply into a
 * TerminalEvent.
 */
using System;
using System.Collections;
using deBusCommunication;

namespace terminalCommunication
{
	namespace proxSafeFunctions
	{
		public class Polling: IPolling
		{
			private proxSafePort proxPort;

			public Polling(proxSafePort proxPort)
			{
				this.proxPort=proxPort;				
			}

			public TerminalEvent poll(string busAddress)
			{				
				ArrayList cmd=new ArrayList();

				cmd.Add((byte)0x0B);
				TerminalEvent received=new TerminalEvent();
				try 
				{					
					byte[] rec= proxPort.transmitToProxSafeTerminal(cmd, busAddress);	
					
					// A reply of four bytes or fewer means no event; longer replies are read at
					// fixed offsets, seconds at 4 up to a two-digit year at 9.
					if(rec.Length > 4)
					{					
						// The century comes from the clock: for 2024, 2024/1000*1000 is 2000 and
						// the second term 2/100*100 is 0, so rec[9] is added to 2000.
						int actual_Year= DateTime.Now.Year/1000*1000;
						actual_Year = DateTime.Now.Year/1000/100*100 +actual_Year;

						received.eventDateTime=new DateTime(actual_Year+rec[9],rec[8],rec[7],rec[6],rec[5],rec[4]);
						// Counts and parameters are 16-bit little-endian.
						received.numberOfRemaningRecords=rec[12]|rec[13]<<8;
						received.eventType=(EventCodeType)rec[14];
						received.par0=rec[15]|rec[16]<<8;
						received.par1=rec[17]|rec[18]<<8;
					}
					else
					{
						received.eventType=EventCodeType.Nothing;
					}
					return received;
				}
				catch (Exception ex)
				{					
					throw new Exception(ex.Message);
				}
			}
		}
	}
}
