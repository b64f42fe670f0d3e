/*
 * Reads and writes a user's property list on a terminal as numbered blocks of 16-bit entries,
 * where the top three bits of each entry's high byte tag its kind and the low 13 bits hold the ID.
 * Reading asks for block 0, 1, 2 and onward until a block comes back null. Writing sorts the key
 * tag entries, then streams key tags, time profiles, user IDs and key tag groups through
 * insertRefIds, which cuts them into blocks of at most 64 entries numbered by one counter shared
 * across the kinds. A record with nothing to assign is deleted instead.
 */
using System;
using System.Collections;
using deBusCommunication;

namespace terminalCommunication
{
	namespace proxSafeFunctions
	{
		public class UserPropertyList : IUserPropertyList
		{
			/// <summary>
			/// Selects which tag the ArrayList overload of insertRefIds ORs into each entry; the
			/// enum values themselves are not sent.
			/// </summary>
			private enum AssignmentType : int
			{
				keyTags = 0, timeRestrictions = 1, timeProfiles = 2, userGroups = 3, keyTagGroups = 4
			}
			
			private proxSafePort proxPort;

			public UserPropertyList(proxSafePort proxPort)
			{
				this.proxPort = proxPort;
			}
						   
			/// <summary>
			/// Orders {keyTag, slot, restriction} triples by slot, falling back to key tag when
			/// either slot is 0. {5,3,-1} against {7,2,-1} compares 3 with 2 and puts the second
			/// first; {5,0,-1} against {7,2,-1} compares 5 with 7.
			/// </summary>
			private class CompareArray : IComparer
			{
				public int Compare(Object obj1, Object obj2)
				{
					int index1 = 1;
					int index2 = 1;					

					uint ID1 = (uint)((int[])obj1)[index1];
					uint ID2 = (uint)((int[])obj2)[index2];
					
					if(ID1 ==0 || ID2 == 0)
					{
						index1 = 0;
						index2 = 0;					
					}
					
					return ((int[])obj1)[index1].CompareTo(((int[])obj2)[index2]);
				}
			}

			
			/// <summary>
			/// Reads one block of a user's property list. objectCounter picks the block. A
			/// transport failure is rethrown; any other failure, including a short reply, returns
			/// null, and readUserPropertyRecordList uses that null to stop reading.
			/// </summary>
			public UserProperty readUserProperty(int elementUserID, byte objectCounter, string busAddress)
			{			
				try
				{
                    ArrayList cmd = new ArrayList();
					cmd.Add((byte)0x10);
					cmd.Add((byte)FileOperation.Read);
					cmd.Add((byte)FileType.UserPropertiesList);					
					cmd.Add((byte)elementUserID);					
					cmd.Add((byte)(elementUserID>>8));
					cmd.Add(objectCounter);

					byte[] rec = proxPort.transmitToProxSafeTerminal(cmd, busAddress, FileType.UserPropertiesList);

					UserProperty property = new UserProperty();
				
					// The user index comes back low byte at offset 6, high byte at offset 7.
					property.userIndex = rec[7]<<8 | rec[6];

					// Number of 16-bit entries, which start at offset 10.
					byte length = rec[9];

					ArrayList keyTags = new ArrayList();
					ArrayList timeProfiles = new ArrayList();
					ArrayList keyTagRestrictions = new ArrayList();
					ArrayList wDRestrictions = new ArrayList();
					ArrayList users = new ArrayList();
					ArrayList keyTagGroups = new ArrayList();

					// Each entry is low byte then high byte; the high byte's top three bits pick
					// the list and its low five bits join the low byte as a 13-bit ID. Bytes 0x05,
					// 0x41 give tag 0x40 and ID 0x105 = 261, a key tag restriction. Entries past
					// the end of the reply are skipped, and tags 0x60 and 0xE0 match no branch and
					// are dropped.
					for(int i=0; i< 2*length; i+=2)
					{
						if(rec.Length>(10+i+1))
						{
							if((rec[10+i+1] & 0xE0)==0)
							{
								keyTags.Add((rec[10+i+1] & 0x1F)<<8 | rec[10+i+0]);
							}
							else if((rec[10+i+1] & 0xE0)==0x80)
							{
								timeProfiles.Add((rec[10+i+1] & 0x1F)<<8 | rec[10+i]);
							}
							else if((rec[10+i+1] & 0xE0)==0x40)
							{
								keyTagRestrictions.Add((rec[10+i+1] & 0x1F)<<8 | rec[10+i]);
							}
							else if((rec[10+i+1] & 0xE0)==0xC0)
							{
								wDRestrictions.Add((rec[10+i+1] & 0x1F)<<8 | rec[10+i]);
							}
							else if((rec[10+i+1] & 0xE0)==0x20)
							{
								users.Add((rec[10+i+1] & 0x1F)<<8 | rec[10+i]);
							}
							else if((rec[10+i+1] & 0xE0)==0xA0)
							{
								keyTagGroups.Add((rec[10+i+1] & 0x1F)<<8 | rec[10+i]);
							}
						}
					}
                    
					// An empty list leaves its property field unassigned; only non-empty lists are
					// stored as arrays.
					if(keyTags.Count>0)
					{
						property.lAssignedKeyTags = (int[])keyTags.ToArray(typeof(int));
					}
					if(timeProfiles.Count>0)
					{
						property.lAssignedTimeProfiles = (int[])timeProfiles.ToArray(typeof(int));
					}
					if(keyTagRestrictions.Count>0)
					{
						property.lAssignedKeyTagRestriction = (int[])keyTagRestrictions.ToArray(typeof(int));
					}
					if(wDRestrictions.Count>0)
					{
						property.lAssignedWDTimeRestriction = (int[])wDRestrictions.ToArray(typeof(int));
					}
					if(users.Count>0)
					{
						property.lAssignedUserID = (int[])users.ToArray(typeof(int));
					}
					if(keyTagGroups.Count>0)
					{
						property.lAssignedKeyTagGroupID = (int[])keyTagGroups.ToArray(typeof(int));
					}
													
					return property;
				}
				catch(Exception ex)
				{					
					// Transport errors are told apart by their exact message text; any other
					// failure, such as a reply too short to index, gives null.
					if(ex.Message.CompareTo("can't sent, no answer") == 0 || ex.Message.CompareTo("connection error") == 0 || ex.Message.CompareTo("can't generate crc") == 0 )
					{
						throw ex;
					}
					return null;
				}
			}
			
			public UserProperty[] readUserPropertyRecordList(int elementUserID, string busAddress)
			{				
				try
				{					
					ArrayList propertyList=new ArrayList();

					// Reads at most 255 blocks, counters 0 to 254; the first null ends the loop,
					// so no readable block gives an empty array and blocks after the first failing
					// one are not read.
					for(int i=0;i<255;i++)
					{
						UserProperty userRec=readUserProperty(elementUserID, (byte)i, busAddress);
						if(userRec == null)
						{
							break;
						}
						propertyList.Add(userRec);
					}
					return (UserProperty[])propertyList.ToArray(typeof(UserProperty));
				}
				catch(Exception ex)
				{
					// Rewrapping keeps only the message, which is what the message checks in this
					// class compare.
					throw new Exception(ex.Message);
				}
			}

			/// <summary>
			/// Folds blocks into the first element, which is modified and returned. Key tags, time
			/// profiles and user IDs from later elements are appended in order, while the other
			/// lists come only from the first element. An empty list gives null.
			/// </summary>
			public UserProperty createOneFromArrayList(ArrayList propertyList)
			{
				UserProperty oneProperty=null;
				for(int i=0;i<propertyList.Count;i++)
				{
					if(i==0)
					{
						oneProperty = (UserProperty)propertyList[i];
					}
					else
					{
						UserProperty actualProperty=(UserProperty)propertyList[i];

						if(actualProperty.lAssignedKeyTags != null)
						{
							if(oneProperty.lAssignedKeyTags != null)
							{
								oneProperty.lAssignedKeyTags = addTwoArrays(oneProperty.lAssignedKeyTags, actualProperty.lAssignedKeyTags);
							}
							else
							{
								oneProperty.lAssignedKeyTags = actualProperty.lAssignedKeyTags;
							}
						}

						if(actualProperty.lAssignedTimeProfiles != null)
						{
							if(oneProperty.lAssignedTimeProfiles != null)
							{
								oneProperty.lAssignedTimeProfiles = addTwoArrays(oneProperty.lAssignedTimeProfiles, actualProperty.lAssignedTimeProfiles);
							}
							else
							{
								oneProperty.lAssignedTimeProfiles = actualProperty.lAssignedTimeProfiles;
							}
						}

						if(actualProperty.lAssignedUserID != null)
						{
							if(oneProperty.lAssignedUserID != null)
							{
								oneProperty.lAssignedUserID = addTwoArrays(oneProperty.lAssignedUserID, actualProperty.lAssignedUserID);
							}
							else
							{
								oneProperty.lAssignedUserID = actualProperty.lAssignedUserID;
							}
						}
					}
				}
				return oneProperty;
			}
			
			/// <summary>
			/// Concatenates in order and keeps duplicates.
			/// </summary>
			private int[] addTwoArrays(int[] firstArray, int[] secondArray) 
			{
				int[] combined = new int[firstArray.Length + secondArray.Length];
				
				firstArray.CopyTo(combined, 0);
				secondArray.CopyTo(combined, firstArray.Length);				
				
				return combined;
			}


			public byte[] writeUserProperyRecord(UserProperty userRec, string busAddress)
			{
				byte[] retVal=null;
				
				try
				{
					ArrayList cmd=new ArrayList();
					
                    // Only these five lists choose between writing and deleting;
                    // lAssignedWDTimeRestriction counts only as a partner of
                    // lAssignedKeyTagRestriction.
                    if(userRec.lAssignedKeyTags != null ||
						userRec.lAssignedTimeProfiles != null ||
						userRec.lAssignedKeyTagRestriction != null ||
						userRec.lAssignedUserID != null ||
						userRec.lAssignedKeyTagGroupID!= null)
					{
						
						bool bRightsAssigned=false;
						int objCounter=0;
						
						cmd.Add((byte)0x10);
						cmd.Add((byte)FileOperation.Write);
						cmd.Add((byte)FileType.UserPropertiesList);
						// These five header bytes are shared by every block; sentToTerminal copies
						// them and appends counter, count and entries.
						cmd.Add((byte)userRec.userIndex);					
						cmd.Add((byte)(userRec.userIndex>>8));					

						ArrayList timeCombinations = new ArrayList();
						
						if(userRec.lAssignedKeyTags != null)
						{
							for(int i=0;i<userRec.lAssignedKeyTags.Length;i++)
							{
								int keyTag=userRec.lAssignedKeyTags[i];
								int slotNo=0;
								// A missing or shorter slot array gives slot 0, which makes
								// CompareArray order that entry by key tag. The -1 marks an entry
								// with no restriction.
								if(userRec._lAssignedKeyTagSlots != null && userRec._lAssignedKeyTagSlots.Length >i)
								{
									slotNo=userRec._lAssignedKeyTagSlots[i];
								}

								timeCombinations.Add(new int[]{keyTag, slotNo, -1});
							}
						}
						
						// Restrictions are written only when both arrays exist with equal length;
						// otherwise they are left out of the write entirely.
						if(  userRec.lAssignedKeyTagRestriction != null
						   &&userRec.lAssignedWDTimeRestriction != null
						   && userRec.lAssignedKeyTagRestriction.Length == userRec.lAssignedWDTimeRestriction.Length
						)
						{
							for(int i=0;i<userRec.lAssignedKeyTagRestriction.Length;i++)
							{
								int keyTag=userRec.lAssignedKeyTagRestriction[i];
								int slotNo=0;

								if(userRec._lAssignedKeyTagRestrictionSlots != null && userRec._lAssignedKeyTagRestrictionSlots.Length >i)
								{
									slotNo=userRec._lAssignedKeyTagRestrictionSlots[i];
								}
								timeCombinations.Add(new int[]{keyTag, slotNo, userRec.lAssignedWDTimeRestriction[i]});
							}
						}
						
						// Sorting happens before encoding so the block layout follows the
						// CompareArray order.
						timeCombinations.Sort(new CompareArray());

						if(timeCombinations.Count>0)
						{
							bRightsAssigned=true;
						}						

						// retVal keeps the reply to the last block sent by any kind. Each call
						// advances objCounter, so the next kind's blocks continue the numbering:
						// with 70 key tag entries, blocks 0 and 1 hold them and time profiles
						// start at block 2.
						byte[] assReturn=insertRefIds(timeCombinations, cmd, ref objCounter, busAddress, (int)AssignmentType.keyTags);
						if(assReturn!=null)
						{
							retVal = assReturn;
						}
						
						// An empty array sends nothing, leaves objCounter unchanged and does not
						// set bRightsAssigned.
						if(userRec.lAssignedTimeProfiles != null)
						{
							if(userRec.lAssignedTimeProfiles.Length > 0)
							{
								bRightsAssigned=true;
							}
							
							ArrayList tProfList = new ArrayList();
							tProfList.AddRange(userRec.lAssignedTimeProfiles);
							
							assReturn=insertRefIds(tProfList, cmd, ref objCounter, busAddress, (int)AssignmentType.timeProfiles);
							
							if(assReturn!=null)
							{
								retVal = assReturn;
							}
						}
						
						if(userRec.lAssignedUserID != null)
						{
							if(userRec.lAssignedUserID.Length > 0)
							{
								bRightsAssigned=true;
							}

							ArrayList userList=new ArrayList();
							userList.AddRange(userRec.lAssignedUserID);
							
							assReturn=insertRefIds(userList, cmd, ref objCounter, busAddress, (int)AssignmentType.userGroups);
							
							if(assReturn!=null)
							{
								retVal = assReturn;
							}
						}
						
						if(userRec.lAssignedKeyTagGroupID != null)
						{
							if(userRec.lAssignedKeyTagGroupID.Length > 0)
							{
								bRightsAssigned=true;
							}
							ArrayList keyTagList = new ArrayList();
							keyTagList.AddRange(userRec.lAssignedKeyTagGroupID);
							
							assReturn=insertRefIds(keyTagList, cmd, ref objCounter, busAddress, (int)AssignmentType.keyTagGroups);
							if(assReturn!=null)
							{
								retVal = assReturn;
							}
						}
						

						// Reached when every list that would be written was empty, so no block was
						// sent.
						if(bRightsAssigned == false)
						{
							assReturn=deleteUserProperyRecord(userRec.userIndex, busAddress);
							if(assReturn!=null)
							{
								retVal = assReturn;
							}
						}
					}
					else
					{
						return(deleteUserProperyRecord(userRec.userIndex, busAddress));
					}
				}
				catch(Exception ex)
				{
					// Same message filter as readUserProperty; other failures return null even
					// after some blocks were already sent.
					if(ex.Message.CompareTo("can't sent, no answer") == 0 || ex.Message.CompareTo("connection error") == 0 || ex.Message.CompareTo("can't generate crc") == 0 )
					{
						throw ex;
					}					
					return null;
				}

				return retVal;
			}
			
			/// <summary>
			/// Clears the record by writing block 0 with an entry count of 0.
			/// </summary>
			public byte[] deleteUserProperyRecord(int userIndex, string busAddress)
			{
				try
				{
					ArrayList cmd=new ArrayList();

					cmd.Add((byte)0x10);
					cmd.Add((byte)FileOperation.Write);
					cmd.Add((byte)FileType.UserPropertiesList);
					cmd.Add((byte)userIndex);					
					cmd.Add((byte)(userIndex>>8));
					cmd.Add((byte)0x00);
					cmd.Add((byte)0x00);

					try
					{
						byte [] rec = proxPort.transmitToProxSafeTerminal(cmd,busAddress,FileType.UserPropertiesList);
						return rec;
					}
					catch(Exception ex)
					{
						throw new Exception(ex.Message);
					}
				}
				catch(Exception ex)
				{
					throw new Exception(ex.Message);
				}						
			}


			/// <summary>
			/// Writes each encoded value back into refList and timeRestriction, so the caller's
			/// arrays come back changed.
			/// </summary>
			private byte [] insertRefIds(
				int[] refList, ArrayList cmd, bool keyTag,
				ref int objCounter, string busAddress, int []timeRestriction, bool userGroups)
			{
				byte[] retVal=null;
				ArrayList list = new ArrayList();

				for(int j=0;j<refList.Length;j++)
				{
					if(list.Count==64)
					{
						retVal = sentToTerminal(cmd, list, busAddress, objCounter);
						objCounter++;	
						list.Clear();	
					}

					if(timeRestriction != null)
					{
						refList[j] = (((byte)(refList[j]>>8)) & 0x1F)<<8 | (byte)refList[j];// MSB 3 Bit löschen
						refList[j] = (((byte)(refList[j]>>8)) | 0x40)<<8 | (byte)refList[j];
						
						list.Add(refList[j]);
						if(list.Count==64)
						{
							retVal = sentToTerminal(cmd, list, busAddress, objCounter);
							objCounter++;	
							list.Clear();	
						}                         

						timeRestriction[j] = (((byte)(timeRestriction[j]>>8)) & 0x1F)<<8 | (byte)timeRestriction[j];// MSB 3 Bit löschen
						timeRestriction[j] = (((byte)(timeRestriction[j]>>8)) | 0xC0)<<8 | (byte)timeRestriction[j];
						list.Add(timeRestriction[j]);
					}
					if(keyTag && timeRestriction == null)
					{
						refList[j] = (((byte)(refList[j]>>8)) & 0x1F)<<8 | (byte)refList[j];// MSB 3 Bit löschen
						list.Add(refList[j]);
					}
					else if(timeRestriction == null && !userGroups)
					{						
						refList[j] = (((byte)(refList[j]>>8)) & 0x1F)<<8 | (byte)refList[j];// MSB 3 Bit löschen
						refList[j] = (((byte)(refList[j]>>8)) | 0x80)<<8 | (byte)refList[j];
						list.Add(refList[j]);
					}
					if(userGroups)
					{
						refList[j] = (((byte)(refList[j]>>8)) & 0x1F)<<8 | (byte)refList[j];// MSB 3 Bit löschen
						refList[j] = (((byte)(refList[j]>>8)) | 0x20)<<8 | (byte)refList[j];
						list.Add(refList[j]);
					}
				}
				if(list.Count>0)
				{
					retVal = sentToTerminal(cmd, list, busAddress, objCounter);
					objCounter++;		
					list.Clear();	
				}
				return retVal;
			}

			/// <summary>
			/// Splits refList into blocks of at most 64 entries, sending each full block before
			/// adding more and the rest at the end. With 65 entries the 65th finds 64 waiting, so
			/// block n goes out with 64 entries and block n+1 with one.
			/// </summary>
			private byte [] insertRefIds(
				ArrayList refList, ArrayList cmd,
				ref int objCounter, string busAddress, int assignmentType)
			{
				byte[] retVal=null;
				ArrayList list = new ArrayList();

				for(int j=0;j<refList.Count;j++)
				{
					if(list.Count==64)
					{
						retVal = sentToTerminal(cmd, list, busAddress, objCounter);
						// Prints the counter of each block flushed inside the loop to the console.
						Console.WriteLine(objCounter.ToString());
						objCounter++;	
						list.Clear();	
					}

					if(assignmentType == (int)AssignmentType.keyTags)
					{
						int[] tempInt = (int[])refList[j];
						
						if(tempInt[2]>-1)
						{
							// A restricted key tag becomes two entries, the tag with 0x40 and the
							// restriction with 0xC0. Key tag 300 (0x012C) with restriction 2 gives
							// 0x412C then 0xC002. The check between them keeps a block at 64
							// entries, so the pair may span two blocks.
							tempInt[0] = (((byte)(tempInt[0]>>8)) & 0x1F)<<8 | (byte)tempInt[0];// MSB 3 Bit löschen
							tempInt[0] = (((byte)(tempInt[0]>>8)) | 0x40)<<8 | (byte)tempInt[0];
						
							list.Add(tempInt[0]);
							
							if(list.Count==64)
							{
								retVal = sentToTerminal(cmd, list, busAddress, objCounter);
								objCounter++;	
								list.Clear();	
							}                         

							tempInt[2] = (((byte)(tempInt[2]>>8)) & 0x1F)<<8 | (byte)tempInt[2];// MSB 3 Bit löschen
							tempInt[2] = (((byte)(tempInt[2]>>8)) | 0xC0)<<8 | (byte)tempInt[2];
	
							list.Add(tempInt[2]);
						}
						else
						{
							// Unrestricted key tags keep a zero tag; only the top three bits are
							// cleared.
							tempInt[0] = (((byte)(tempInt[0]>>8)) & 0x1F)<<8 | (byte)tempInt[0];// MSB 3 Bit löschen								
							list.Add(tempInt[0]);
						}
													
					}
					else if(assignmentType == (int)AssignmentType.timeProfiles)
					{
						int tempInt = (int)refList[j];

						// Clearing the top three high-byte bits keeps a 13-bit ID before the kind
						// tag is ORed in, so time profile 5 becomes 0x8005.
						tempInt = (((byte)(tempInt>>8)) & 0x1F)<<8 | (byte)tempInt;// MSB 3 Bit löschen
						tempInt = (((byte)(tempInt>>8)) | 0x80)<<8 | (byte)tempInt;
						
						list.Add(tempInt);
					}	
					else if(assignmentType == (int)AssignmentType.userGroups)
					{
						int tempInt = (int)refList[j];

						tempInt = (((byte)(tempInt>>8)) & 0x1F)<<8 | (byte)tempInt;// MSB 3 Bit löschen
						tempInt = (((byte)(tempInt>>8)) | 0x20)<<8 | (byte)tempInt;
						list.Add(tempInt);
					}
					else if(assignmentType == (int)AssignmentType.keyTagGroups)
					{
						int tempInt = (int)refList[j];

						tempInt = (((byte)(tempInt>>8)) & 0x1F)<<8 | (byte)tempInt;// MSB 3 Bit löschen
						tempInt = (((byte)(tempInt>>8)) | 0xA0)<<8 | (byte)tempInt;
						
						list.Add(tempInt);
					}
				}
				if(list.Count>0)
				{
					retVal = sentToTerminal(cmd, list, busAddress, objCounter);
					objCounter++;		
					list.Clear();	
				}
				return retVal;
			}


			private byte[] sentToTerminal(ArrayList cmd, ArrayList list, string busAddress, int objCounter)
			{
				try
				{				
					// Cloning leaves the shared header untouched for the next block.
					ArrayList cmdList = (ArrayList)cmd.Clone();
								
					// Block counter and entry count are single bytes, followed by each entry low
					// byte first.
					cmdList.Add((byte)objCounter);
					cmdList.Add((byte)list.Count);

					for(int i=0; i<list.Count; i++)
					{
						cmdList.Add((byte)(int)list[i]);
						cmdList.Add((byte)((int)list[i]>>8));						
					}	

					byte[] rec = proxPort.transmitToProxSafeTerminal(cmdList, busAddress, FileType.UserPropertiesList);

					return rec;
				}
				catch(Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
		}
	}
}
