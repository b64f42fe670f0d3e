/*
 * Builds byte command frames for one cabinet on a bus and sends them through the shared
 * proxSafePort, which returns the reply bytes. Every frame starts with 0x32 and the cabinet
 * address parsed as hex. The route variants put a second 0x32 and address pair after the first,
 * which moves where values sit in the reply. Key release reports failure as a returned message
 * string, status reads rethrow, and tag-left checks answer false on any error.
 */
using System;
using System.Collections;
using deBusCommunication;

namespace terminalCommunication
{
	namespace proxSafeFunctions
	{
		public class CabinetCommunication : ICabinetCommunication
		{
			private proxSafePort proxPort;

			public CabinetCommunication(proxSafePort proxPort)
			{
				this.proxPort=proxPort;				
			}

			public string releaseKey(string busAddress, string cabinetAddress, byte status, int pos, int output)
			{
				return releaseKey(busAddress, cabinetAddress, status, pos, output, 0);
			}

			public string releaseKey(string busAddress, string cabinetAddress, byte status, int pos, int output, int userIndex)
			{				
				// A null cmd makes releaseKeyTagArray start a fresh frame; callers with a route
				// prefix pass their own list instead.
				return releaseKeyTagArray(busAddress, cabinetAddress, status, pos, output, null, userIndex);
			}


			/// <summary>
			/// Appends the release fields to cmd and sends it. Returns an empty string on success
			/// or the exception message on any failure, including a cabinetAddress that is not a
			/// hex byte.
			/// </summary>
			private string releaseKeyTagArray(string busAddress, string cabinetAddress, byte status, int pos, int output, ArrayList cmd, int userIndex)
			{				
				try
				{					
					if(cmd==null)
					{
						cmd = new ArrayList();
					}
					cmd.Add((byte)0x32);
					cmd.Add(Convert.ToByte(cabinetAddress,16));

					cmd.Add((byte)0x0F);
					cmd.Add(status);
					
					cmd.Add((byte)output);
					
					// Builds a four-byte mask, high byte first, with only bit (pos - 1) set for a
					// 1-based slot pos. For pos 10, pos/8 is 1 and the remainder 2, so i 1 gets
					// 2^(2-1) = 2 and the bytes are 00 00 02 00. Multiples of 8 take the first
					// branch: pos 8 gives 0x80 at i 0, and at i 1 the second branch yields 2^-1,
					// which casts to 0.
					for(int i=3;i>=0;i--)
					{
						if(pos-(pos/8)*8==0 &&(pos/8)==i+1)
						{
							cmd.Add((byte)Math.Pow(2,7));
						}
						else if((pos/8)==i)
						{
							cmd.Add((byte)Math.Pow(2,(((pos-(pos/8)*8)%9)-1)));
							
						}
						else
						{
							cmd.Add((byte)0x00);
						}
					}


					// The same mask is appended a second time, so the frame carries two identical
					// four-byte groups.
					for(int i=3;i>=0;i--)
					{
						if(pos-(pos/8)*8==0 &&(pos/8)==i+1)
						{
							cmd.Add((byte)Math.Pow(2,7));
						}
						else if((pos/8)==i)
						{
							cmd.Add((byte)Math.Pow(2,(((pos-(pos/8)*8)%9)-1)));
							
						}
						else
						{
							cmd.Add((byte)0x00);
						}
					}
					
					// userIndex goes out low byte first, cut to 16 bits.
					cmd.Add((byte)userIndex);
					cmd.Add((byte)(userIndex>>8));
					

					proxPort.transmitToProxSafeTerminal(cmd, busAddress);
					return "";
				}
				catch(Exception ex)
				{					
					return ex.Message;
				}
			}

			public string releaseKeyDoubleRoute(string busAddress, string cabinetAddress, string RouteAddr, byte status, int pos, int output)
			{
				return releaseKeyDoubleRoute(busAddress, cabinetAddress, RouteAddr, status, pos, output, 0);
			}

			public string releaseKeyDoubleRoute(string busAddress, string cabinetAddress, string RouteAddr, byte status, int pos, int output, int userIndex)
			{
				try
				{
					// Writes the outer cabinet prefix here, then hands RouteAddr to
					// releaseKeyTagArray as its cabinet address, so the frame reads 0x32, cabinet,
					// 0x32, route, then the release fields.
					ArrayList cmd=new ArrayList();

					cmd.Add((byte)0x32);
					cmd.Add(Convert.ToByte(cabinetAddress,16));

					return releaseKeyTagArray(busAddress, RouteAddr, status, pos, output, cmd, userIndex);					
					
				}
				catch(Exception ex)
				{					
					return ex.Message;
				}


			}

			public byte getStatus(string busAddress, string cabinetAddress)
			{
				try
				{
					ArrayList cmd=new ArrayList();
					cmd.Add((byte)0x32);				
					cmd.Add(Convert.ToByte(cabinetAddress,16));					
					cmd.Add((byte)0x0D);
					byte[] rec=proxPort.transmitToProxSafeTerminal(cmd, busAddress);				
					
					// Only the byte at offset 7 of the reply is returned; a shorter reply throws
					// and the exception is rethrown.
					return rec[7];
				}
				catch(Exception ex)
				{
					throw ex;
				}
			}			

			public long getKeyTagStatus(string busAddress, string cabinetAddress)
			{
				try
				{
					ArrayList cmd=new ArrayList();
					cmd.Add((byte)0x32);				
					cmd.Add(Convert.ToByte(cabinetAddress,16));					
					cmd.Add((byte)0x0D);
					byte[] rec=proxPort.transmitToProxSafeTerminal(cmd, busAddress);				
				
					// The key tag presence mask is bytes 8 to 11 of the same reply, high byte
					// first, taken unsigned.
					return (long)rec[8]<<24 | rec[9] <<16 | rec[10]<<8 | rec[11];
				}
				catch(Exception ex)
				{
					throw ex;
				}
			}

			public bool isKeyTagLeft(string busAddress, string cabinetAddress, int slotID)
			{
				return isKeyTagLeftRoute(busAddress, cabinetAddress, slotID, null);
			}

			private bool isKeyTagLeftRoute(string busAddress, string cabinetAddress, int slotID, ArrayList cmd)
			{
				try
				{				
					// routeActive records whether the caller supplied a route prefix, because that
					// prefix moves the wanted reply byte from offset 7 to offset 10.
					bool routeActive=true;
					
					if(cmd==null)
					{
						routeActive=false;
						cmd=new ArrayList();
					}

					cmd.Add((byte)0x32);				
					cmd.Add(Convert.ToByte(cabinetAddress,16));					
					cmd.Add((byte)0x0B);				
				
					byte[] rec=proxPort.transmitToProxSafeTerminal(cmd, busAddress);								
					byte bKey=0;

					if(routeActive)
					{
						bKey = rec[10];
					}
					else
					{
						bKey=rec[7];
					}

					// The upper five bits of the reply byte hold a 0-based slot number: 0x48 is
					// 72, 72 >> 3 is 9, so the check is true for slotID 10.
					if((bKey>>3)+1 == slotID)
					{
						// tag still in slot
						return true;						
					}
					else
					{
						return false;
					}					
				}
				catch(Exception)
				{
					// Any failure, transport or parsing, reads as false, the same answer as a slot
					// mismatch.
					return false;
				}
			}

			public bool isKeyTagLeftFlexx(string busAddress, string cabinetAddress, string RouteAddr, int slotID)
			{
				try
				{				
					// Same prefix layout as releaseKeyDoubleRoute: the outer cabinet goes first
					// and RouteAddr becomes the inner address.
					ArrayList cmd=new ArrayList();
					cmd.Add((byte)0x32);				
					cmd.Add(Convert.ToByte(cabinetAddress,16));					
					
					return isKeyTagLeftRoute(busAddress, RouteAddr, slotID, cmd);
				}
				catch
				{
					return false;
				}
			}
		}
	}
}
