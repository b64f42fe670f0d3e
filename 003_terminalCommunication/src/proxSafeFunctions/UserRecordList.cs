/*
 * Reads and writes user records on a terminal through the proxSafePort. readUserRecord decodes the
 * reply into a 15-byte display name mapped to Unicode by UniCodeMapper, packed key and level
 * nibbles, a first identification block, and then either a second identification block or a unique
 * ID. writeUserRecord builds the same layout in reverse, with addIdentificationsData encoding each
 * identification as a method byte, a bit-length byte and eight data bytes. The list methods either
 * read from record 1 up to the maximum it reports, or write records in order and stop at the first
 * failure.
 */
using System;
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public class UserRecordList : IUserRecordList
    {
        /// <summary>
        /// The mapper is built once from the port's Language when this object is created. Because
        /// proxSafePort.UserRecord() caches this object, a later Language change still reaches the
        /// "zh-pt" check in readUserRecord but not the mapper.
        /// </summary>
        private UniCodeMapper mapper;
        private proxSafePort proxPort;

        public UserRecordList(proxSafePort proxPort)
        {
            this.proxPort = proxPort;
            mapper = new UniCodeMapper(proxPort.Language);
        }

        public UserRecord readUserRecord(int elementID, String busAddress)
        {
            try
            {
                // Request body: 0x10, 0x04, file code 0x08, then the element ID low byte first.
                // The port prepends the bus address and the host address.
                ArrayList command = new ArrayList();
                command.Add((byte)0x10);
                command.Add((byte)FileOperation.Read);
                command.Add((byte)FileType.UserRecordList);
                command.Add((byte)elementID);
                command.Add((byte)(elementID >> 8));
                byte[] resp = proxPort.transmitToProxSafeTerminal(command, busAddress, FileType.UserRecordList);
                UserRecord user = new UserRecord();

                user.elementID = (resp[7] << 8) | resp[6];
                user.maxElementID = (resp[9] << 8) | resp[8];

                // The name occupies reply bytes 10 to 24. Zero bytes are skipped rather than
                // ending the name, so they may appear anywhere in the field.
                for (int i = 0; i < 15; i++)
                {
                    if (resp[10 + i] != 0)
                    {
                        if (proxPort.Language.Equals("zh-pt"))
                        {
                            // For "zh-pt", bytes are grouped the way UTF-8 groups them: a byte
                            // below 0xC0 is mapped alone, a 110xxxxx lead with one 10xxxxxx
                            // continuation as two bytes, and a 1110xxxx lead with two
                            // continuations as three. A group is taken only when it fits inside
                            // the 15-byte field; other languages map every byte alone.
                            if (resp[10 + i] < 0xC0)
                            {
                                user.userTerminalDisplayName += mapper.seltavanJapToUnicode(new byte[] { resp[10 + i] });
                            }
                            else if ((resp[10 + i] & 0xE0) == 0xC0 && i + 1 < 15 && ((resp[(10 + i + 1)] & 0xC0) == 0x80))
                            {
                                user.userTerminalDisplayName += mapper.seltavanJapToUnicode(new byte[] { resp[10 + i], resp[10 + i + 1] });
                                i++;
                            }
                            else if ((resp[10 + i] & 0xF0) == 0xE0 && i + 2 < 15 && ((resp[(10 + i + 1)] & 0xC0) == 0x80) && ((resp[(10 + i + 2)] & 0xC0) == 0x80))
                            {
                                user.userTerminalDisplayName += mapper.seltavanJapToUnicode(new byte[] { resp[10 + i], resp[10 + i + 1], resp[10 + i + 2] });
                                i += 2;
                            }
                            else
                            {
                                // A lead byte without its continuation bytes is turned straight
                                // into the char with that code and does not go through the mapper.
                                user.userTerminalDisplayName += Convert.ToChar(resp[10 + i]);
                            }
                        }
                        else
                        {
                            user.userTerminalDisplayName += mapper.seltavanJapToUnicode(new byte[] { resp[10 + i] });
                        }
                    }
                }

                user.userTerminalDisplayName = user.userTerminalDisplayName.Replace("'", "´");

                // Byte 25 packs keyCap in the low nibble and keyTagHoldLimitReached in the high
                // nibble. Byte 26 carries the user level in bit 0 and the notification in the high
                // nibble; its bits 1 to 3 are not read.
                user.keyCap = (short)(resp[25] & 0x0F);
                user.keyTagHoldLimitReached = (short)((resp[25] & 0xF0) >> 4);
                user.userLevel = resp[26] & 0x01;
                user.userNotification = (short)((resp[26] & 0xF0) >> 4);

                user.firstIdentificationMethod = resp[27];
                user.firstIdenificationLength = resp[28];

                int firstIntLength;
                int j;
                // The number of data bytes is the bit length rounded up to whole bytes and capped
                // at 8: a length of 12 bits reads 2 bytes, and 64 or more reads 8.
                if ((user.firstIdenificationLength % 8) == 0)
                    firstIntLength = user.firstIdenificationLength / 8;
                else
                    firstIntLength = user.firstIdenificationLength / 8 + 1;
                if (firstIntLength > 8)
                    firstIntLength = 8;
                int count = 0;
                for (int i = 0; i < firstIntLength; i++)
                {
                    count++;
                    String tmp = Convert.ToString(resp[29 + i], 16);
                    if (tmp.Length == 1)
                        tmp = "0" + tmp;
                    user.firstIdentificationData = user.firstIdentificationData + tmp;
                }

                // The hex text is expanded to bits and cut to the first firstIdenificationLength
                // bits, which drops the low-order padding. For example, bytes 0xAB 0xCD with
                // length 12 give "abcd", then 101010111100, then "abc". Leading zero digits are
                // not kept.
                if (user.firstIdentificationData != null && !user.firstIdentificationData.Equals(""))
                {
                    String tmp = "";
                    for (j = 0; j < user.firstIdentificationData.Length; j++)
                        tmp = tmp + Convert.ToString(Convert.ToUInt16(user.firstIdentificationData[j].ToString(), 16), 2).PadLeft(4, '0');

                    int allowedLength = user.firstIdenificationLength;
                    if (tmp.Length > allowedLength)
                        tmp = tmp.Substring(0, allowedLength);
                    user.firstIdentificationData = Convert.ToString(Convert.ToInt64(tmp, 2), 16);
                }
                // Method 1 stores the ID as unsigned decimal text, not hex. More than 32
                // significant bits overflow Convert.ToUInt32 and throw.
                if (user.firstIdentificationMethod == 1)
                {
                    uint tempFirstID = Convert.ToUInt32(user.firstIdentificationData, 16);
                    // Continuing the example, method 1 turns "abc" into "2748".
                    user.firstIdentificationData = Convert.ToString(tempFirstID);
                }

                // The first ID data always occupies an 8-byte slot after method and length. The
                // unused padding is skipped when at least a unique ID's three bytes follow it.
                int offset = 28 + count + 1;
                if (resp.Length > (offset + (8 - firstIntLength) + 2) && (8 - firstIntLength) > 0)
                    offset += (8 - firstIntLength);
                int secDataCount = 0;
                // Decoding continues only when bytes remain after the first ID and the reply does
                // not end exactly at the end of that ID's 8-byte slot.
                if (resp.Length > offset && resp.Length != 28 + count + 1 + (8 - firstIntLength))
                {
                    // Only one of the two optional parts is read here: a 0x80 byte introduces a
                    // unique ID, and any other byte is taken as the second identification method.
                    if (resp[offset] != 0x80)
                    {
                        user.secondIdentificationMethod = resp[offset];

                        if (user.secondIdenificationLength == 0 || user.secondIdenificationLength == 1)
                        {
                            ++offset;
                            user.secondIdenificationLength = resp[offset];
                            ++offset;
                            count = 0;
                            if ((user.secondIdenificationLength % 8) == 0)
                                secDataCount = user.secondIdenificationLength / 8;
                            else
                                secDataCount = user.secondIdenificationLength / 8 + 1;
                            if (secDataCount > 8)
                                secDataCount = 8;
                            // Unlike the first ID, the second ID's hex text is not cut to its bit
                            // length before the method 1 decimal conversion.
                            for (int i = 0; i < secDataCount; i++)
                            {
                                String tmp = Convert.ToString(resp[offset + i], 16);
                                if (tmp.Length == 1)
                                    tmp = "0" + tmp;
                                user.secondIdentificationData = user.secondIdentificationData + tmp;
                                count++;
                            }
                            if (user.secondIdentificationMethod == 1)
                            {
                                uint tempSecID = Convert.ToUInt32(user.secondIdentificationData, 16);
                                user.secondIdentificationData = Convert.ToString(tempSecID);
                            }
                        }
                    }
                    else
                    {
                        // The pre-increments skip the 0x80 marker and read resp[offset + 1] and then
                        // resp[offset + 2], since C# evaluates the operands left to right.
                        user.uniqueID = resp[++offset] | (resp[++offset] << 8);
                    }
                    offset += count;
                }

                return user;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public UserRecord[] readUserRecordList(String busAddress)
        {
            try
            {
                ArrayList users = new ArrayList();
                UserRecord temp = readUserRecord(1, busAddress);
                int maxIndex = temp.maxElementID;
                users.Add(temp);
                for (int i = 2; i <= maxIndex; i++)
                {
                    users.Add(readUserRecord(i, busAddress));
                }
                return (UserRecord[])users.ToArray(typeof(UserRecord));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public Boolean writeUserRecord(UserRecord user, String busAddress)
        {
            try
            {
                ArrayList command = new ArrayList();
                command.Add((byte)0x10);
                command.Add((byte)FileOperation.Write);
                command.Add((byte)FileType.UserRecordList);
                command.Add((byte)user.elementID);
                command.Add((byte)(user.elementID >> 8));
                command.Add((byte)user.maxElementID);
                command.Add((byte)(user.maxElementID >> 8));
                // The name field is always 15 bytes. Because a char may map to several bytes,
                // count shrinks by the extra bytes: a 3-byte char in first place leaves count at
                // 13, and the 12 further slots fill the rest. When a char's bytes no longer fit,
                // that char and any after it are dropped and the remaining slots are padded with
                // spaces.
                int count = 15;

                for (int i = 0; i < count; i++)
                {
                    if (user.userTerminalDisplayName != null && user.userTerminalDisplayName.Length > i)
                    {
                        byte[] mapped = mapper.mapToSeltavanJap(user.userTerminalDisplayName[i]);

                        if ((count - i) < mapped.Length)
                        {
                            while (i < count)
                            {
                                command.Add((byte)(' '));
                                i++;
                            }
                            break;
                        }
                        command.AddRange(mapped);
                        count = count - mapped.Length + 1;
                    }
                    else
                    {
                        // Slots past the end of the name, or all slots when the name is null,
                        // become spaces.
                        command.Add((byte)(' '));
                    }
                }

                // Only keyCap's low nibble is written. The high nibble that readUserRecord loads
                // into keyTagHoldLimitReached is sent as zero.
                command.Add((byte)(user.keyCap & 0x0F));

                int userLevel = user.userLevel;
                // A record without a second identification (null or empty) keeps only bit 0 of
                // the user level.
                if (String.IsNullOrEmpty(user.secondIdentificationData))
                {
                    userLevel = userLevel & 0x01;
                }

                // The notification goes into the high nibble, and the byte cast keeps only the low
                // 8 bits of the combined value.
                command.Add((byte)(userLevel | (user.userNotification << 4)));

                // Order matters: the first ID block comes before the second, then the optional
                // unique ID, mirroring the layout readUserRecord parses. An ID that cannot be
                // converted fails the write.
                if (!addIdentificationsData(true, user, command) || !addIdentificationsData(false, user, command))
                    return false;

                // A uniqueID of 0 is treated as absent and sends nothing. Otherwise the 0x80
                // marker and the ID, low byte first, match the unique ID branch of readUserRecord.
                if (user.uniqueID != 0)
                {
                    command.Add((byte)0x80);
                    command.Add((byte)user.uniqueID);
                    command.Add((byte)(user.uniqueID >> 8));
                }


                proxPort.transmitToProxSafeTerminal(command, busAddress, FileType.UserRecordList);

                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    // Each failure appends a timestamped line with the element ID and message to
                    // this file. A failure to log is ignored, so the error handling below still
                    // runs.
                    string myPath = "\\log_userWrite.txt";
                    System.IO.File.AppendAllText(myPath, String.Concat(DateTime.Now.ToLongDateString(), " ", DateTime.Now.ToLongTimeString(), " - UserIndex:", user.elementID, ", ErrorCode:", ex.Message, "\r\n"));
                }
                catch (Exception)
                {
                }

                // As with the time restriction writes, only the three connection-level messages
                // propagate; every other error returns false.
                if (ex.Message.CompareTo("can't sent, no answer") == 0 || ex.Message.CompareTo("connection error") == 0 || ex.Message.CompareTo("can't generate crc") == 0)
                {
                    throw ex;
                }
                return false;
            }
        }

        /// <summary>
        /// Appends one identification block to cmd: a method byte, a bit-length byte and always 8
        /// data bytes, with the value left-aligned in its rounded-up byte count and zero-padded to
        /// 8. When a conversion fails it returns false instead of throwing, which makes
        /// writeUserRecord fail.
        /// </summary>
        private Boolean addIdentificationsData(Boolean first, UserRecord user, ArrayList cmd)
        {
            try
            {
                int bitLength;
                byte method;
                String data;

                if (first)
                {
                    bitLength = user.firstIdenificationLength;
                    method = user.firstIdentificationMethod;
                    data = user.firstIdentificationData;
                }
                else
                {
                    bitLength = user.secondIdenificationLength;
                    method = user.secondIdentificationMethod;
                    data = user.secondIdentificationData;

                    // An empty (or null) second ID adds nothing at all, so the record ends after
                    // the first ID block.
                    if (String.IsNullOrEmpty(user.secondIdentificationData))
                        return true;
                }

                // Text that is not valid hex is replaced by an empty string instead of causing a
                // failure.
                if (data != null && !data.Equals(""))
                {
                    try
                    {
                        Convert.ToUInt64(data, 16);
                    }
                    catch
                    {
                        data = "";
                    }
                }

                int byteCount;
                if ((bitLength % 8) == 0)
                    byteCount = bitLength / 8;
                else
                    byteCount = bitLength / 8 + 1;

                // Lengths above 64 bits are capped so the value fits the 8-byte slot.
                if (bitLength > 64)
                {
                    bitLength = 64;
                    byteCount = 8;
                }

                // Method 1 data is decimal text and is turned into hex here, so "2748" becomes
                // "abc". Unparsable decimal text becomes 0, and empty data sends a zero bit
                // length.
                if (method == 1)
                {
                    if (data.CompareTo("") != 0)
                    {
                        uint idTemp = 0;
                        try
                        {
                            idTemp = Convert.ToUInt32(data, 10);
                        }
                        catch
                        {    
                        }
                        data = Convert.ToString(idTemp, 16);
                    }
                    else
                    {
                        byteCount = 0;
                        bitLength = 0;
                    }
                }

                if (data == null)
                {
                    if (first) data = "";
                }

                if (data.Length > 0)
                {
                    // The value is read as bits with leading zeros removed, then cut to its most
                    // significant bitLength bits or left-padded to bitLength, then padded on the
                    // right to fill whole bytes. For example, "abc" at 12 bits becomes
                    // 1010101111000000 and is sent as 0xAB 0xC0, which readUserRecord cuts back to
                    // "abc".
                    String bits = "";
                    foreach (char digit in data)
                        bits = bits + Convert.ToString(Convert.ToInt64(digit.ToString(), 16), 2).PadLeft(4, '0');

                    bits = bits.TrimStart('0');
                    if (bits.Length > bitLength)
                        bits = bits.Substring(0, bitLength);
                    else
                        bits = bits.PadLeft(bitLength, '0');
                    bits = bits.PadRight(byteCount * 2 * 4, '0');
                    data = Convert.ToString(Convert.ToInt64(bits, 2), 16);
                }

                // Left-pads with zeros to two hex digits per byte, which restores any leading zero
                // digits that the Int64 conversion dropped.
                while (data.Length < (byteCount * 2))
                    data = '0' + data;

                if (data != null)
                {
                    cmd.Add((byte)method);
                    cmd.Add((byte)bitLength);

                    // A zero bit length still sends 8 zero data bytes, so the block keeps the same
                    // size.
                    if (bitLength == 0)
                    {
                        for (int i = 0; i < 8; i++) cmd.Add((byte)0);
                    }
                    else
                    {
                        //vloženi obsahu identifikace
                        data = data.PadRight(2 * byteCount, '0');
                        for (int i = 0; i < byteCount; i++)
                        {
                            cmd.Add(Convert.ToByte(data.Substring(i * 2, 2), 16));
                        }

                        //vlozeni bytu zarovnani
                        for (; byteCount < 8; byteCount++) cmd.Add((byte)0);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stops at the first record that is not stored or throws and returns false.
        /// </summary>
        public bool writeUserRecordList(ArrayList userRecordList, String busAddress)
        {
            try
            {
                // Records are written in list order, and earlier ones stay written when a later
                // one fails.
                for (int i = 0; i < userRecordList.Count; i++)
                {
                    if (!writeUserRecord((UserRecord)userRecordList[i], busAddress))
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
