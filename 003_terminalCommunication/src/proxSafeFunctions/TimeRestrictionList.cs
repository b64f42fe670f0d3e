/*
 * Reads and writes time restriction records on a terminal through the proxSafePort. Each request
 * is a fixed header plus the element ID, low byte first. The port prefixes the bus address and
 * makes sure the time restriction file is open before sending. Reads decode fixed reply offsets
 * into a TimeRestrictionRecord, and the list read follows the maximum element ID given by record
 * 1. Writes send every field back and turn most failures into false.
 */
using System;
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public class TimeRestrictionList : ITimeRestrictionList
    {
        private proxSafePort proxPort;

        public TimeRestrictionList(proxSafePort proxPort)
        {
            this.proxPort = proxPort;
        }

        public TimeRestrictionRecord readTimeRestrictionRecord(int elementID, String busAddress)
        {
            try
            {
                ArrayList command = new ArrayList();
                command.Add((byte)0x10);
                command.Add((byte)FileOperation.Read);
                command.Add((byte)FileType.TimeRestrictionList);
                command.Add((byte)elementID);
                command.Add((byte)(elementID >> 8));
                byte[] resp = proxPort.transmitToProxSafeTerminal(command, busAddress, FileType.TimeRestrictionList);

                TimeRestrictionRecord timeRec = new TimeRestrictionRecord();

                // Bytes 6-7 and 8-9 hold the element ID and the maximum element ID, low byte
                // first. Bytes 10 to 16 are the flag and then the from, to and duration
                // hour/minute pairs, one byte each.
                timeRec.elementID = (resp[7] << 8) | resp[6];
                timeRec.maxElementID = (resp[9] << 8) | resp[8];
                timeRec.flag = resp[10];
                timeRec.fromH = resp[11];
                timeRec.fromM = resp[12];
                timeRec.toH = resp[13];
                timeRec.toM = resp[14];
                timeRec.durH = resp[15];
                timeRec.durM = resp[16];

                return timeRec;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public TimeRestrictionRecord[] readTimeRestrictionRecordList(String busAddress)
        {
            try
            {
                ArrayList timeRecs = new ArrayList();
                TimeRestrictionRecord timeRec = readTimeRestrictionRecord(1, busAddress);
                // Record 1 must be readable, because its maxElementID sets how many further
                // records are fetched; a maximum below 2 yields a one-element array.
                int maxIndex = timeRec.maxElementID;
                timeRecs.Add(timeRec);
                for (int i = 2; i <= maxIndex; i++)
                {
                    timeRecs.Add(readTimeRestrictionRecord(i, busAddress));
                }
                return (TimeRestrictionRecord[])timeRecs.ToArray(typeof(TimeRestrictionRecord));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool writeTimeRestrictionRecord(TimeRestrictionRecord timeRec, String busAddress)
        {
            try
            {
                ArrayList command = new ArrayList();
                command.Add((byte)0x10);
                command.Add((byte)FileOperation.Write);
                command.Add((byte)FileType.TimeRestrictionList);
                command.Add((byte)timeRec.elementID);
                command.Add((byte)(timeRec.elementID >> 8));
                command.Add((byte)timeRec.maxElementID);
                command.Add((byte)(timeRec.maxElementID >> 8));
                // These fields are added without a cast. The port turns the list into a byte array
                // with ToArray(typeof(byte)), which needs every element to already be a boxed
                // byte.
                command.Add(timeRec.flag);
                command.Add(timeRec.fromH);
                command.Add(timeRec.fromM);
                command.Add(timeRec.toH);
                command.Add(timeRec.toM);
                command.Add(timeRec.durH);
                command.Add(timeRec.durM);

                proxPort.transmitToProxSafeTerminal(command, busAddress, FileType.TimeRestrictionList);

                return true;
            }
            catch (Exception e)
            {
                // Only these three connection-level messages reach the caller. Any other failure,
                // including a file that cannot be opened, returns false.
                if (e.Message.CompareTo("can't sent, no answer") == 0 || e.Message.CompareTo("connection error") == 0 || e.Message.CompareTo("can't generate crc") == 0)
                {
                    throw e;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false at the first record that is not stored or throws.
        /// </summary>
        public bool writeTimeRestrictionRecordList(ArrayList timeRestrictionList, String busAddress)
        {
            try
            {
                // Records go out in list order and nothing is undone, so records before a failing
                // one stay written. Connection errors that writeTimeRestrictionRecord rethrows
                // also end as false here.
                for (int i = 0; i < timeRestrictionList.Count; i++)
                {
                    if (!writeTimeRestrictionRecord((TimeRestrictionRecord)timeRestrictionList[i], busAddress))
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
