/*
 * Sends bus command frames over a USB radio link and returns a checked reply. transmitCommand
 * opens the link when needed and adds an optional message counter, the checksum, escaping and
 * framing. It writes the bytes, then polls until a complete reply frame arrives. The reply is
 * unescaped and its checksum compared, and a bad or missing reply is retried by calling
 * transmitCommand again. Calls lock on the instance, and DeBusFunction returns one command layer
 * bound to this transport.
 */
using System;
using System.Collections;
using System.Linq;

namespace deBusCommunication
{
    public class USBdeBus : Adapter, IComPortdeBus
    {
        private static Hashtable openPortsHash = new Hashtable();

        /// <summary>
        /// Extra attempts after the first one; the default 0 gives a single try.
        /// </summary>
        private int retransmit;
        public int Retransmit
        {
            get { return retransmit; }
            set { retransmit = value; }
        }
        /// <summary>
        /// Milliseconds slept per poll; 50 polls of 25 ms let one attempt wait about 1.25 s.
        /// </summary>
        private int answerWaitPeriod = 25;
        public int AnswerWaitPeriod
        {
            get { return answerWaitPeriod; }
            set { answerWaitPeriod = value; }
        }
        private int waitForAnswerPeriods = 50;
        public int WaitForAnswerPeriods
        {
            get { return waitForAnswerPeriods; }
            set { waitForAnswerPeriods = value; }
        }

        /// <summary>
        /// The setter wraps any value of 0xF7 or more to 1, so counted values run 1 to 0xF6, below
        /// every control byte. The constructor writes the field directly with 0xF9. The first
        /// counted message therefore carries 0xF9, and the increment after its reply wraps to 1.
        /// </summary>
        protected int MessageCounter
        {
            get { return messageNumber; }
            set 
            {
                if (value >= MAX_COUNTER)
                    value = 0x01;
                messageNumber = value;
            }
        }
        private int messageNumber = 0x01;

        /// <summary>
        /// Retries used by the current call chain; reset to 0 on success or final failure.
        /// </summary>
        private int actuallyTransmit;

        private int baudRate = 38400;
        public int ComBaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        private string portName;
        /// <summary>
        /// A name longer than three characters supplies usbID from its fourth character on, so
        /// "USB7" gives 7; shorter names keep the old usbID. The constructor parses without that
        /// check and throws on such names.
        /// </summary>
        public string PortName
        {
            get { return portName; }
            set {
                portName = value;
                if (portName.Length > 3)
                    usbID = Convert.ToUInt32(portName.Substring(3));
            }
        }

        private USBConnection usbConnection;
        private bool usbOpen;
      

        private uint usbID;

        public bool SSLinitialized
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        private bool messageCounting;
        public bool MessageCounting
        {
            get { return messageCounting; }
            set { messageCounting = value; }
        }

        private IDeBusFunction deBusFunction;

        public USBdeBus(string portName)
        {
            usbConnection = USBConnection.getInstance();
            this.portName = portName;
            this.usbID = Convert.ToUInt32(portName.Substring(3));
            this.ComBaudRate = 38400;
            actuallyTransmit = 0;
            messageNumber = 0xF9 ;
        }

        /// <summary>
        /// usbOpen is true only when the radio opens and takes the baud rate.
        /// </summary>
        public bool openPort()
        {
            if (!usbOpen)
            {
                try
                {
                    int result = usbConnection.R1kLibOpenRadioId(usbID);
                    if (result == 0)
                        result = usbConnection.R1kLibSetRegisterId(usbID, 1, (uint)baudRate);
                    if (result == 0)
                        usbOpen = true;
                    else
                        usbOpen = false;
                }
                catch (Exception)
                {
                    closePort();
                    return false;
                }
            }
            return usbOpen;
        }

        /// <summary>
        /// usbOpen is cleared only when the library returns 0.
        /// </summary>
        public bool closePort()
        {
            int result = usbConnection.R1kLibCloseRadioId(usbID);
            if (result == 0)
            {
                usbOpen = false;
                return true;
            }
            return false;
        }

        public bool isOpen()
        {
            return usbOpen;
        }

        ~USBdeBus()
        {

        }

        public virtual byte[] transmitCommand(byte[] command)
        {
            // Monitor locks are reentrant, so the recursive retries below run inside this same
            // lock.
            lock (this)
            {
                try
                {
                    if (!openPort())
                        throw new Exception("connection error");
                }
                catch (Exception)
                {
                    closePort();
                    throw new Exception("connection error");
                }
                ArrayList cmd = byteArrayToArrayList(command);
                if (messageCounting)
                {
                    // The counter pair goes after the two address bytes and before the command
                    // code: 1A 11 01 with counter 5 becomes 1A 11 31 05 01.
                    cmd.Insert(2, (byte)0x31);
                    cmd.Insert(3, (byte)MessageCounter);
                }
                // The checksum covers SOC plus the frame. SOC is removed again before escaping, so
                // the checksum bytes get escaped while SOC itself does not.
                cmd.Insert(0, SOC);
                byte[] crc = createCRC(cmd);
                if (crc.Length == 2)
                {
                    cmd.Add(crc[0]);
                    cmd.Add(crc[1]);
                }
                else
                    throw new Exception("can't generate crc");
                cmd.RemoveAt(0);
                cmd = replaceControlChars(cmd);
                // Bytes on the wire are FF FF FD, the escaped frame and checksum, then FE.
                cmd.Add(STOP);
                cmd.Insert(0, SOC);
                cmd.Insert(0, DUMMY);
                cmd.Insert(0, DUMMY);
                try
                {
                    byte[] data = (byte[])cmd.ToArray(typeof(byte));
                    if (usbConnection.R1kLibSendDataId(usbID, data, (uint)data.Length) != 0)
                        throw new Exception("connection error");
                }
                catch (Exception)
                {
                    closePort();
                    throw new Exception("connection error");
                }
                ArrayList toRead = new ArrayList();
                ArrayList searchedAnswer = new ArrayList();
                // Bytes build up across polls, so a reply split over several reads is joined
                // before searchAnswer looks for a frame. An exception from isErrorAnswer leaves
                // this method without a retry.
                for (int i = 0; i < waitForAnswerPeriods; i++)
                {
                    System.Threading.Thread.Sleep(answerWaitPeriod);
                    try
                    {
                        uint pending = 0;
                        usbConnection.R1kLibNewDataAvailableId(usbID, ref pending);
                        if (pending > 0)
                        {
                            // The buffer holds exactly the pending bytes that are copied out.
                            byte[] packet = new byte[pending];
                            usbConnection.R1kLibReceiveDataId(usbID, packet, pending);

                            for (int j = 0; j < pending; j++)
                            {
                                toRead.Add(packet[j]);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        closePort();
                        throw new Exception("connection error");
                    }
                    searchedAnswer = searchAnswer(toRead);
                    if (searchedAnswer.Count > 0)
                    {
                        isErrorAnswer(searchedAnswer);
                        break;
                    }
                }
                // A frame of zero or one byte skips the checksum compare and falls through to the
                // retry path.
                if (searchedAnswer.Count > 1)
                {
                    searchedAnswer = restoreControlChars(searchedAnswer);
                    // The last two bytes are the checksum, low byte first, as it was appended on
                    // send. It is recomputed over SOM plus the payload.
                    byte crcMSB = (byte)searchedAnswer[searchedAnswer.Count - 1];
                    byte crcLSB = (byte)searchedAnswer[searchedAnswer.Count - 2];
                    searchedAnswer.RemoveAt(searchedAnswer.Count - 1);
                    searchedAnswer.RemoveAt(searchedAnswer.Count - 1);
                    searchedAnswer.Insert(0, SOM);
                    crc = createCRC(searchedAnswer);
                    searchedAnswer.RemoveAt(0);
                    if (crc.Length > 1)
                    {
                        if ((crcLSB == crc[0]) && (crcMSB == crc[1]))
                        {
                            actuallyTransmit = 0;
                            MessageCounter++;
                            // Returns the payload without SOM, STOP and checksum.
                            return (byte[])searchedAnswer.ToArray(typeof(byte));
                        }
                        else if (actuallyTransmit < retransmit)
                        {
                            actuallyTransmit++;
                            return transmitCommand(command);
                        }
                        else
                        {
                            actuallyTransmit = 0;
                            throw new Exception("can't sent, no answer");
                        }
                    }
                }
                if (actuallyTransmit < retransmit)
                {
                    actuallyTransmit++;
                    return transmitCommand(command);
                }
                actuallyTransmit = 0;
                throw new Exception("can't sent, no answer");
            }
        }
        
        /// <summary>
        /// Creates the command layer on first use and returns that same instance afterwards.
        /// </summary>
        public IDeBusFunction DeBusFunction()
        {
            if (deBusFunction == null)
                deBusFunction = new DeBusFunction(this);
            return deBusFunction;
        }

        /// <summary>
        /// Boxes each byte into a new list so frames can be edited with Insert and RemoveAt.
        /// </summary>
        public static ArrayList byteArrayToArrayList(byte[] array)
        {
            ArrayList arrList = new ArrayList();
            for (int i = 0; i < array.Length; i++)
            {
                arrList.Add(array[i]);
            }
            return arrList;
        }
    }
}
