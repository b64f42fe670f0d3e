using System;
using System.Collections;


namespace terminalCommunication.proxSafeFunctions
{
	/// <summary>
	/// this class provides functions for handling the key group list
	/// </summary>
	public class KeyGroupList: IKeyGroupList
	{
		private UniCodeMapper mapper;
		private proxSafePort proxPort;

		public KeyGroupList(proxSafePort proxPort)
		{
			this.proxPort = proxPort;
			this.mapper = new UniCodeMapper(proxPort.Language);
		}

		/// <summary>
		/// reads a key group of a terminal
		/// </summary>
		/// <param name="elementID">the index of the key group</param>
		/// <param name="busAddress">the BUS-address of a terminal</param>
		/// <returns>the key tag group</returns>
		public KeyTagGroup readKeyTagGroup(int elementID, string busAddress)
		{
			try
			{
				// Read request: 0x10, Read, KeyGroupList, then the element ID as 16-bit
				// little-endian.
				ArrayList command = new ArrayList();
				command.Add((byte)0x10); 
				command.Add((byte)FileOperation.Read); 
				command.Add((byte)FileType.KeyGroupList);
				command.Add((byte)elementID); 
				command.Add((byte)(elementID>>8));

				byte[] data = this.proxPort.transmitToProxSafeTerminal(command,busAddress,FileType.KeyGroupList);

				KeyTagGroup group = new KeyTagGroup();

				// The element ID and the highest element ID come back little-endian in bytes 6-9.
				group.elementID = data[7]<<8 | data[6];
				group.maxElementID = data[9]<<8 | data[8];

				// The name field is 15 bytes at offset 10. Zero and space bytes are skipped
				// wherever they appear, so spaces inside a name are dropped too.
				for (int i = 0; i < 15; i++)
				{
					if(data[10+i] != 0 && data[10+i] != 0x20) 
					{
                        // For zh-pt the bytes are grouped as in UTF-8. A lead byte 110xxxxx takes
                        // one continuation byte and 1110xxxx takes two, each matching 10xxxxxx.
                        // Anything else is taken as a single character.
                        if(proxPort.Language.Equals("zh-pt"))
                        {
                            if(data[10+i] < 192)
                            {
                                group.keyTagGroupName = group.keyTagGroupName + mapper.seltavanJapToUnicode(new byte[]{data[10+i]});
                            }
                            else if((data[10+i] & 224) == 192 && i+1 < 15 && (data[10+i+1] & 192) == 128)
                            {
                                group.keyTagGroupName = group.keyTagGroupName + mapper.seltavanJapToUnicode(new byte[]{data[10+i], data[10+i+1]});
                                i+=1;
                            }
                            else if((data[10+i] & 240) == 224 && i+2 < 15 && (data[10+i+1] & 192) == 128 && (data[10+i+2] & 192) == 128)
                            {
                                group.keyTagGroupName = group.keyTagGroupName + mapper.seltavanJapToUnicode(new byte[]{data[10+i], data[10+i+1], data[10+i+2]});
                                i+=2;
                            }
                            else
                            {
                                group.keyTagGroupName = group.keyTagGroupName + Convert.ToChar(data[10+i]);
                            }
                        }
                        else
                        {
						    group.keyTagGroupName = group.keyTagGroupName + mapper.seltavanJapToUnicode(new byte[]{data[10+i]});
                        }
					}
				}

				group.randomRelease = Convert.ToBoolean(data[25]&0x01);
				group.immediateRelease = Convert.ToBoolean(data[25]&0x02);
				group.expansionOfGroupMembers = Convert.ToBoolean(data[25]&0x04);

				// Byte 26 is the member count. Members follow as 16-bit little-endian IDs from
				// byte 27. Example: count 2 with bytes 05 00 0A 01 gives 5 and 266.
				group.keyTagGroupSize = data[26];

				group.lAssignedKeyTags = new int[group.keyTagGroupSize];
				for (int i = 0; i < group.keyTagGroupSize; i++)
				{
					group.lAssignedKeyTags[i] = data[28+i*2]<<8 | data[27+i*2];
				}

				return group;

			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}

		}

		/// <summary>
		/// reads the key group list of a terminal
		/// </summary>
		/// <param name="busAddress">the BUS-address of a terminal</param>
		/// <returns>the key tag group list</returns>
		public KeyTagGroup[] readKeyTagGroupList(string busAddress)
		{

			try
			{


				ArrayList gList = new ArrayList();
				// Element 1 is read first because its reply carries maxElementID. Any failed read
				// aborts the whole list with an exception.
				KeyTagGroup group = readKeyTagGroup(1, busAddress);
				
				int maxElementID = group.maxElementID;
				gList.Add(group);

				for (int i = 2; i <= maxElementID; i++)
				{
					gList.Add(readKeyTagGroup(i, busAddress));
				}


				return (KeyTagGroup[])gList.ToArray(typeof(KeyTagGroup));

			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// oerwrite a key tag group
		/// </summary>
		/// <param name="keyTagGroup">the key tag group to oerwrite</param>
		/// <param name="busAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was successful, false otherwise</returns>
		public bool writeKeyTagGroup(KeyTagGroup keyTagGroup, string busAddress)
		{
			try
			{	
				ArrayList command = new ArrayList();
				command.Add((byte)0x10); 
				command.Add((byte)FileOperation.Write); 
				command.Add((byte)FileType.KeyGroupList);
				command.Add((byte)keyTagGroup.elementID); 
				command.Add((byte)(keyTagGroup.elementID>>8));
				command.Add((byte)keyTagGroup.maxElementID);
				command.Add((byte)(keyTagGroup.maxElementID>>8));
                // The name field is always exactly 15 bytes. max shrinks by one for each extra
                // byte a character maps to, so max - i is the room left. A 3-byte character at the
                // start leaves max at 13 with i at 1, i.e. 12 bytes. A character that no longer
                // fits ends the name, and the rest is padded with spaces.
                for(int max = 15, i = 0; i < max; i++)
				{
					if(keyTagGroup.keyTagGroupName!=null && keyTagGroup.keyTagGroupName.Length > i)
					{
                        byte[] mapper_return = mapper.mapToSeltavanJap(keyTagGroup.keyTagGroupName[i]);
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
				command.Add((byte)(Convert.ToByte(keyTagGroup.randomRelease)|Convert.ToByte(keyTagGroup.immediateRelease)<<1|Convert.ToByte(keyTagGroup.expansionOfGroupMembers)<<2));
				// The count byte and the member list are written independently, so callers keep
				// keyTagGroupSize equal to the list length.
				command.Add((byte)keyTagGroup.keyTagGroupSize);
				if(keyTagGroup.lAssignedKeyTags != null)
				{
					for (int i = 0; i < keyTagGroup.lAssignedKeyTags.Length; i++)
					{
						command.Add((byte)keyTagGroup.lAssignedKeyTags[i]);
						command.Add((byte)(keyTagGroup.lAssignedKeyTags[i]>>8));
					}
				}

				proxPort.transmitToProxSafeTerminal(command, busAddress, FileType.KeyGroupList);

				return true;

			}
            catch (Exception e)
            {
                // These three transport errors are rethrown. Any other failure returns false.
                if (e.Message.CompareTo("can't sent, no answer") == 0
                    || e.Message.CompareTo("connection error") == 0
                    || e.Message.CompareTo("can't generate crc") == 0)
                {
                    throw e;
                }
                return false;
            }

        }

		/// <summary>
		/// writes a key tag group list to the terminal
		/// </summary>
		/// <param name="list">the key tag group list</param>
		/// <param name="busAddress">the BUS-address of a terminal</param>
		/// <returns>true if the function was successful, false otherwise</returns>
		public bool writeKeyTagGroupList(ArrayList list, string busAddress)
		{
			try
			{
				// The first rejected group stops the loop and gives false, and so does an
				// exception, such as a rethrown transport error or an element that is not a
				// KeyTagGroup.
				for (int i = 0; i < list.Count; i++)
				{
					if (!writeKeyTagGroup(((KeyTagGroup)list[i]), busAddress))
						return false;
				}

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
