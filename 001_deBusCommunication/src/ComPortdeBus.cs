/*
 * Sends deBus requests over a serial port and returns the verified reply payload. A caller opens
 * the port, or lets transmitCommand open it; each transmitCommand call then frames the request
 * with helpers inherited from Adapter, writes it, polls the port for an answer, checks the
 * answer's CRC and, when configured, resends by calling itself. A static table shared by every
 * instance maps port names to the instance holding that port, so opening a name closes whichever
 * other instance had it. The retry counter and the message counter are per-instance state that
 * transmitCommand advances, so calls on one instance are serialized by locking it.
 */
using System;
using System.IO.Ports;
using System.Collections;
using System.Threading;

namespace deBusCommunication
{
    /// <summary>
    /// deBus communication by ComPort
    /// </summary>
    public class ComPortdeBus : Adapter, IComPortdeBus
    {
        /// <summary>
        /// Counts resends already made for the current command. transmitCommand raises it before
        /// each recursive retry and resets it to 0 on success or final failure, so with Retransmit
        /// = 2 a command is sent at most three times.
        /// </summary>
        private int retransmit = 0;
        /// <summary>
        /// Together with waitForAnswerPeriods this bounds the reply wait: with the defaults, five
        /// sleeps of 250 ms give up to 1250 ms before a try counts as unanswered.
        /// </summary>
        private int answerWaitPeriod = 250;
        private int waitForAnswerPeriods = 5;
        private int actuallyTransmit = 0;
        /// <summary>
        /// Static, so shared by all instances: it maps a port name to the ComPortdeBus that opened
        /// it, is consulted by openPort and is cleared by closePort.
        /// </summary>
        static Hashtable openPortsHash = new Hashtable();
        /// <summary>
        /// When true, transmitCommand inserts 0x31 and the current counter byte after the first two
        /// command bytes.
        /// </summary>
        private bool messageCounting = false;

        private IDeBusFunction deBusFunction;

        private string comPortName = "";
        private int messageNumber = 1;
        private SerialPort serialPort;
        static string transmitLock = "";

        // Constructor
        public ComPortdeBus(string comPortName, BaudRate comPortBaudRate)
        {
            this.comPortName = comPortName;
            serialPort = new SerialPort(comPortName, comPortBaudRate);
            actuallyTransmit = 0;
            // Set directly, bypassing the MessageCounter setter and its wrap check.
            messageNumber = 249;
        }

        public ComPortdeBus(string comPortName)
        {
            this.comPortName = comPortName;
            serialPort = new SerialPort(comPortName, BaudRate.b_038400);
            actuallyTransmit = 0;
            // Goes through the setter, unlike the other constructor, which writes 249 to the field
            // directly.
            MessageCounter = 1;
        }

        #region IComPortdeBus Members

        /// <summary>
        /// baudrate of serial communication
        /// </summary>
        public virtual int ComBaudRate
        {
            get
            {
                return serialPort.BaudRate;
            }
            set
            {
                // Applied to the SerialPort immediately, including while the port is open.
                serialPort.BaudRate = value;
            }
        }

        /// <summary>
        /// enable message counting;
        /// </summary>
        public virtual bool MessageCounting
        {
            get
            {
                return messageCounting;
            }
            set
            {
                messageCounting = value;
            }
        }

        /// <summary>
        /// the numer of retransmit in case of crc error or missing answer, default: 0(no retransmit);
        /// </summary>
        public virtual int Retransmit
        {
            get
            {
                return retransmit;
            }
            set
            {
                retransmit = value;
            }
        }

        /// <summary>
        /// the time in milliseconds to wait for the slave answer, default: 250
        /// </summary>
        public virtual int AnswerWaitPeriod
        {
            get
            {
                return answerWaitPeriod;
            }
            set
            {
                answerWaitPeriod = value;
            }
        }

        /// <summary>
        /// the number of time periods to wait for the slave answer, default: 5
        /// </summary>
        public virtual int WaitForAnswerPeriods
        {
            get
            {
                return waitForAnswerPeriods;
            }
            set
            {
                waitForAnswerPeriods = value;
            }
        }
        public bool SSLinitialized
        {
            get
            {
                throw (new Exception("The method or operation is not implemented."));
            }
        }

        public virtual string PortName
        {
            get
            {
                return serialPort.PortName;
            }
            set
            {
                // SerialPort rejects a name change while the port is open. The name is also the
                // key used in openPortsHash.
                serialPort.PortName = value;
            }
        }

        /// <summary>
        /// open serial port
        /// </summary>
        /// <returns>true on success otherwise false</returns>
        public virtual bool openPort()
        {
            try
            {
                // Another instance holding this port name is closed first; its closePort removes
                // its entry from the shared table, so the Add below does not meet a duplicate key.
                if (openPortsHash.ContainsKey(PortName))
                {
                    IComPortdeBus p = (IComPortdeBus)openPortsHash[PortName];
                    if (this != p)
                    {
                        p.closePort();
                    }
                }
                // An already open port is neither reopened nor re-registered. Any exception,
                // including Open failing or Add meeting a key still present, is turned into a
                // false return.
                if (!serialPort.IsOpen)
                {
                    serialPort.Open();
                    openPortsHash.Add(PortName, this);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// close the serial port
        /// </summary>
        /// <returns></returns>
        public virtual bool closePort()
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                    // Only an instance whose port was open removes the table entry, so closing an
                    // already closed instance leaves another instance's registration under the
                    // same name untouched.
                    openPortsHash.Remove(PortName);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// test if the port is open
        /// </summary>
        /// <returns></returns>
        public virtual bool isOpen()
        {
            return serialPort.IsOpen;
        }

        // Destructor
        ~ComPortdeBus()
        {
            // Finalizer: releases the port and its shared-table entry if the caller never called
            // closePort.
            closePort();
        }
        #endregion

        /// <summary>
        /// current message counter;
        /// </summary>
        protected virtual int MessageCounter
        {
            get
            {
                return messageNumber;
            }
            set
            {
                // Wraps so the counter restarts at 1, never 0: incrementing from MAX_COUNTER - 1
                // gives MAX_COUNTER, which is stored as 1.
                if (value >= MAX_COUNTER)
                {
                    value = 1;
                }
                messageNumber = value;
            }
        }

        /// <summary>
        /// common method to send a request and get the answer;
        /// </summary>
        /// <param name="command">the request with BusAdress, Command, SubCommand and more</param>
        /// <returns>the reply(status byte, answer data, Error code)</returns>
        public virtual byte[] transmitCommand(byte[] command)
        {
            //only one access to transmitCommand at the same time is allowed;
            lock (this)
            {
                try
                {
                    // openPort catches its own exceptions and returns false, so a failed open does
                    // not reach this catch; it shows up when the Write below throws and is
                    // reported there as a connection error.
                    if (!serialPort.IsOpen)
                    {
                        openPort();
                    }
                }
                catch (System.Exception)
                {
                    throw new System.Exception("connection error");
                }
                ArrayList commandArrayList = byteArrayToArrayList(command);
                //if message counting is on:
                if (messageCounting)
                {
                    // Requires at least two command bytes, because ArrayList.Insert throws for an
                    // index past the end. The counter is cast to byte, keeping its low eight bits.
                    commandArrayList.Insert(2, (byte)0x31);
                    commandArrayList.Insert(3, (byte)MessageCounter);
                }
                //crc:
                commandArrayList.Insert(0, SOC);
                // The CRC covers SOC followed by the payload, including the counter bytes if they
                // were inserted. SOC is removed again so that only the payload and the two CRC
                // bytes go through control-character replacement.
                byte[] crc = createCRC(commandArrayList);
                if (crc.Length == 2)
                {
                    commandArrayList.Add(crc[0]);
                    commandArrayList.Add(crc[1]);
                }
                else
                {
                    throw new Exception("can't generate crc");
                }
                commandArrayList.RemoveAt(0);
                commandArrayList = replaceControlChars(commandArrayList);
                // STOP, SOC and the two DUMMY bytes are added after replacement so they stay
                // unescaped. The bytes written are DUMMY, DUMMY, SOC, the escaped payload and CRC,
                // then STOP.
                commandArrayList.Add(STOP);
                commandArrayList.Insert(0, SOC);
                commandArrayList.Insert(0, DUMMY);
                commandArrayList.Insert(0, DUMMY);
                try
                {
                    // Stale bytes, such as a late reply to an earlier request, are dropped so they
                    // are not taken as this command's answer.
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();
                    serialPort.Write((byte[])commandArrayList.ToArray(typeof(byte)), 0, commandArrayList.Count);
                }
                catch (System.Exception)
                {
                    closePort();
                    throw new System.Exception("connection error");
                }
                // answerBuffer keeps growing across wait periods, so a reply split over several
                // periods is searched as a whole.
                ArrayList answerBuffer = new ArrayList();
                ArrayList restoredAnswerBuffer = new ArrayList();

                //wait for answer:
                for (int i = 0; i < waitForAnswerPeriods; i++)
                {
                    // Because the sleep comes before each read, even a fast reply is seen only
                    // after one full period.
                    System.Threading.Thread.Sleep(answerWaitPeriod);
                    try
                    {
                        while (serialPort.BytesToRead > 0)
                        {
                            answerBuffer.Add((byte)serialPort.ReadByte());
                        }
                        restoredAnswerBuffer = searchAnswer(answerBuffer);
                    }
                    catch (System.Exception)
                    {
                        closePort();
                        throw new System.Exception("connection error");
                    }

                    if (restoredAnswerBuffer.Count > 0)
                    {
                        break;
                    }
                }
                // A result of one byte or none falls through to the retry path below, as does a
                // CRC that could not be computed.
                if (restoredAnswerBuffer.Count > 1)
                {
                    // Control characters are restored first. Then the last byte is read as the CRC
                    // high byte and the one before it as the low byte, matching the send side,
                    // where crc[0] is appended before crc[1].
                    restoredAnswerBuffer = restoreControlChars(restoredAnswerBuffer);

                    //crc hat 2 byte bei der Serial schnittstelle ist es anders:
                    byte crcMSB = (byte)restoredAnswerBuffer[restoredAnswerBuffer.Count - 1];
                    byte crcLSB = (byte)restoredAnswerBuffer[restoredAnswerBuffer.Count - 2];
                    
                    restoredAnswerBuffer.RemoveAt(restoredAnswerBuffer.Count - 1);
                    restoredAnswerBuffer.RemoveAt(restoredAnswerBuffer.Count - 1);
                    // The reply's CRC is computed over SOM plus the payload, mirroring how SOC is
                    // prepended on send; SOM is removed right after.
                    restoredAnswerBuffer.Insert(0, SOM);
                    crc = createCRC(restoredAnswerBuffer);
                    restoredAnswerBuffer.RemoveAt(0);
                    if (crc.Length > 1)
                    {
                        if (crcLSB == crc[0] && crcMSB == crc[1])
                        {
                            actuallyTransmit = 0;
                            // The counter advances only after a verified reply, so a retried
                            // command is resent with the same counter value.
                            MessageCounter++;
                            // Called on the verified payload before it is returned; its return
                            // value is not used here.
                            this.isErrorAnswer(restoredAnswerBuffer);
                            return (byte[])restoredAnswerBuffer.ToArray(typeof(byte));
                        }
                        else if (actuallyTransmit < retransmit)
                        {
                            actuallyTransmit++;
                            // The retry re-enters transmitCommand from the start. The lock is
                            // reentrant for the same thread, and the original command bytes are
                            // framed again rather than the already framed list.
                            return transmitCommand(command);
                        }
                        else
                        {
                            actuallyTransmit = 0;
                            throw new System.Exception("can't sent, no answer");
                        }
                    }
                }
                // Reached when no answer arrived in time or it was too short. It uses the same
                // retry budget as a CRC mismatch.
                if (actuallyTransmit < retransmit)
                {
                    actuallyTransmit++;
                    return transmitCommand(command);
                }
                actuallyTransmit = 0;
                throw new System.Exception("can't sent, no answer");
            }
        }
        #region IDeBus Members

        /// <summary>
        /// get the IDeBusFunction interface:
        /// </summary>
        /// <returns>IDeBusFunction</returns>    
        public IDeBusFunction DeBusFunction()
        {
            if (deBusFunction == null)
            {
                // Created on the first request and then reused. It is given this adapter.
                deBusFunction = new DeBusFunction(this);
            }
            return deBusFunction;
        }

        #endregion

        /// <summary>
        /// convert byte[] in ArrayList
        /// </summary>
        /// <param name="array">byte[]</param>
        /// <returns>ArrayList</returns>
        public static ArrayList byteArrayToArrayList(byte[] array)
        {
            // Each byte is boxed into the ArrayList so the framing code can insert and remove
            // bytes. A null array throws NullReferenceException.
            ArrayList returnArray = new ArrayList();
            for (int i = 0; i < array.Length; i++)
            {
                returnArray.Add(array[i]);
            }
            return returnArray;
        }
    }
}
