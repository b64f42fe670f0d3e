/*
 * Sends deBus requests over a TCP connection, optionally wrapped in TLS, using the same framing,
 * CRC check and retry rules as the serial transport. openPort starts an asynchronous connect and,
 * when encryption is positive, an asynchronous TLS 1.2 handshake. Their callbacks only set the
 * connected and sslInitialized flags, which openPort and transmitCommand poll with sleeps.
 * transmitCommand reconnects when the client is not connected, waits for the handshake, frames and
 * writes the request to the TLS or plain stream, then collects bytes until searchAnswer finds a
 * reply. Failures close the connection, are logged to the console, and surface as a connection
 * error exception.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;


namespace deBusCommunication
{
    /// <summary>
    /// deBus communication by TCPIP and SSL
    /// </summary>
    public class TCPIPdeBus : Adapter, IComPortdeBus
    {
        /// <summary>
        /// Counts resends already made for the current command. It is raised before each recursive
        /// retry and reset to 0 on success or final failure, so Retransmit = 2 allows at most three
        /// sends.
        /// </summary>
        private int retransmit = 0;
        /// <summary>
        /// With waitForAnswerPeriods this bounds the reply wait; the defaults give five periods of
        /// 250 ms, and on the TLS path each period can also block on reads.
        /// </summary>
        private int answerWaitPeriod = 250;
        private int waitForAnswerPeriods = 5;
        private int actuallyTransmit = 0;
        static Hashtable openPortsHash = new Hashtable();
        private bool messageCounting = false;

        private IDeBusFunction deBusFunction;

        private string hostName = "";
        private int messageNumber = 1;
        private TcpClient client;
        private NetworkStream netStream;
        private SslStream sslStream;
        private int tcpPort;
        /// <summary>
        /// Any value above 0 selects TLS, both for the handshake in openPort and for every read and
        /// write in transmitCommand. A value of 0 or below uses the plain network stream.
        /// </summary>
        private int encryption;
        /// <summary>
        /// Set from the connect callback on another thread and polled by openPort, which resets it
        /// to false before each new connect.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Set from the handshake callback and polled by transmitCommand; openPort resets it before
        /// starting a new handshake.
        /// </summary>
        private bool sslInitialized;

        // Constructor
        public TCPIPdeBus(string hostName, int tcpPort, int encryption)
        {
            this.hostName = hostName;
            this.tcpPort = tcpPort;
            this.encryption = encryption;
            // openPort replaces this client with a fresh TcpClient before every connect attempt,
            // because the client is not yet connected.
            client = new TcpClient();
            actuallyTransmit = 0;
            // Set directly, bypassing the MessageCounter wrap check.
            messageNumber = 249;
        }

        /// <summary>
        /// Runs when the asynchronous handshake has finished and raises the flag transmitCommand
        /// polls. The handshake's outcome is not examined here.
        /// </summary>
        private void initialized(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                sslInitialized = true;
            }
        }

        /// <summary>
        /// Connect completion callback. It raises the flag that openPort polls once per second;
        /// openPort calls EndConnect later, not this method.
        /// </summary>
        private void connectInitialized(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                connected = true;
            }
        }

        //Destructor
        ~TCPIPdeBus()
        {
            // Finalizer: closes the TLS stream, the network stream and the client when the caller
            // never closed them.
            closePort();
            if (sslStream != null)
            {
                sslStream.Close();
            }
            if (netStream != null)
            {
                netStream.Close();
            }
            if (client != null)
            {
                client.Close();
            }
        }

        static string transmitLock = "";
        private static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error makes the handshake fail: an untrusted chain, a name that does not
            // match the host passed to the handshake, or a missing certificate.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            // Do not allow this client to communicate with unauthenticated servers.
            return false;
        }

        #region IComPortdeBus Members

        /// <summary>
        /// TCP has no baud rate. The getter always reports 0 and the setter discards the value, so
        /// IComPortdeBus callers can treat both transports alike.
        /// </summary>
        public int ComBaudRate
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// enable message counting;
        /// </summary>
        public bool MessageCounting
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
        public int Retransmit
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
        public int AnswerWaitPeriod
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
        public int WaitForAnswerPeriods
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

        /// <summary>
        /// the hostname to connect , default: 
        /// </summary>
        public string PortName
        {
            get
            {
                return hostName;
            }
            set
            {
                // Only the field changes. The new host is used at the next connect in openPort,
                // while an open connection stays on the old host.
                hostName = value;
            }
        }

        public bool SSLinitialized
        {
            get
            {
                // True once the handshake callback has run; openPort clears it before each new
                // handshake.
                return sslInitialized;
            }
        }
        /// <summary>
        /// open TCPIP connection
        /// </summary>
        /// <returns>true on success otherwise false</returns>
        public bool openPort()
        {
            try
            {
                // A connected client is kept as it is. Otherwise the old streams and client are
                // closed and a new client is built, since a closed TcpClient cannot be reused.
                if (client == null || client.Client == null || !(client.Connected))
                {
                    closePort();
                    client = new TcpClient();
                    connected = false;
                    IAsyncResult connecting = client.BeginConnect(hostName, tcpPort, new AsyncCallback(connectInitialized), null/*state*/);
                    // Polls once per second for up to 60 seconds. i ends at the remaining count, 0
                    // on timeout, and is printed to the console.
                    int i = 60;
                    for (; i > 0; i--)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (connected)
                            break;
                    }
                    Console.Out.Write(i + "\r\n");
                    // EndConnect is called only after the callback has fired. On timeout,
                    // GetStream below throws on the unconnected client, and the catch turns that
                    // into closePort and a false return.
                    if (connected)
                        client.EndConnect(connecting);
                    netStream = client.GetStream();
                    if (encryption > 0)
                    {
                        sslInitialized = false;
                        // Passing false for leaveInnerStreamOpen means that closing the SslStream
                        // also closes netStream.
                        sslStream = new SslStream(
                            netStream,
                            false,
                            new RemoteCertificateValidationCallback(ValidateServerCertificate),
                            null);
                        // Uses TLS 1.2 only, with no client certificates and no revocation check.
                        // The call returns at once and the end of the handshake is signalled
                        // through initialized, so openPort can return true before the handshake
                        // finishes.
                        sslStream.BeginAuthenticateAsClient(hostName/*targetHost*/, new X509CertificateCollection(), SslProtocols.Tls12, false, new AsyncCallback(initialized), null/*state*/);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Out.Write("ERROR TCPIDdeBus 207" + e.Message + "\r\n");
                closePort();
                return false;
            }
            return true;
        }

        /// <summary>
        /// close the connection
        /// </summary>
        /// <returns></returns>
        public bool closePort()
        {
            try
            {
                // The TLS stream is flushed and closed before the network stream under it, then
                // the client. The fields keep their references; openPort replaces the client and
                // the streams on the next connect.
                if (sslStream != null)
                {
                    sslStream.Flush();
                    sslStream.Close();
                }
                if (netStream != null)
                {
                    netStream.Flush();
                    netStream.Close();
                }
                if (client != null)
                {
                    client.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure while flushing or closing is logged and reported as false. Objects
                // closed before the failure stay closed.
                Console.Out.Write("ERROR TCPIDdeBus 225" + e.Message + "\r\n");
                return false;
            }
        }

        /// <summary>
        /// test if the port is open
        /// </summary>
        /// <returns></returns>
        public bool isOpen()
        {
            // TcpClient.Connected reflects the socket state as of its last operation, so a peer
            // that has gone away may still read as connected until a read or write fails.
            return client.Connected;
        }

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
                    // Same reconnect test as in openPort. A failed reconnect becomes a connection
                    // error through the catch below.
                    if (client == null || client.Client == null || !(client.Connected))
                    {
                        if (!openPort())
                            throw new Exception("connection error");
                    }
                    if (encryption > 0)
                    {
                        if (!sslInitialized)
                        {
                            // Waits up to 50 × 500 ms = 25 s for the handshake callback. If the
                            // callback has not fired by then, the method goes on and the write
                            // below uses the stream in whatever state it is in.
                            for (int i = 50; i > 0; i--)
                            {
                                System.Threading.Thread.Sleep(500);
                                if (sslInitialized)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Out.Write("ERROR TCPIDdeBus 315" + e.Message + "\r\n");
                    closePort();
                    throw new System.Exception("connection error");
                }
                ArrayList commandArrayList = byteArrayToArrayList(command);
                //if message counting is on:
                if (messageCounting)
                {
                    // Requires at least two command bytes, because ArrayList.Insert throws past
                    // the end. The counter is truncated to its low byte.
                    commandArrayList.Insert(2, (byte)0x31);
                    commandArrayList.Insert(3, (byte)MessageCounter);
                }
                //crc:
                commandArrayList.Insert(0, SOC);
                // The CRC covers SOC plus the payload. SOC is removed again so that only the
                // payload and the CRC are escaped.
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
                // Frame markers are added after escaping so they stay literal: DUMMY, DUMMY, SOC,
                // the escaped payload and CRC, then STOP.
                commandArrayList.Add(STOP);
                commandArrayList.Insert(0, SOC);
                commandArrayList.Insert(0, DUMMY);
                commandArrayList.Insert(0, DUMMY);

                try
                {
                    // A failed write closes the connection before the connection error is raised.
                    if (encryption > 0)
                    {
                        sslStream.Write((byte[])commandArrayList.ToArray(typeof(byte)), 0, commandArrayList.Count);
                    }
                    else
                    {
                        netStream.Write((byte[])commandArrayList.ToArray(typeof(byte)), 0, commandArrayList.Count);
                    }
                }
                catch (Exception e)
                {
                    Console.Out.Write("ERROR TCPIDdeBus 341" + e.Message + "\r\n");
                    closePort();
                    throw new System.Exception("connection error");
                }
                // answerBuffer accumulates across wait periods, so a reply split over periods is
                // searched as a whole.
                ArrayList answerBuffer = new ArrayList();
                ArrayList restoredAnswerBuffer = new ArrayList();

                //wait for answer:
                for (int i = 0; i < waitForAnswerPeriods; i++)
                {
                    System.Threading.Thread.Sleep(answerWaitPeriod);
                    if (encryption > 0)
                    {
                        // Each blocking read waits at most 3 s. A timeout throws and is handled
                        // like any other read failure, which closes the connection.
                        sslStream.ReadTimeout = 3000;
                        try
                        {
                            bool isRead = false;
                            // Makes up to ten reads of at most 2048 bytes each. Reading stops
                            // early once a chunk contains STOP or the peer closes the stream, in
                            // which case Read returns 0.
                            for (int k = 10; !isRead && k > 0; k--)
                            {
                                byte[] buffer = new byte[2048];
                                int bytesRead = sslStream.Read(buffer, 0, buffer.Length);
                                if (bytesRead == 0) { break; }

                                // endIndex ends at the last STOP in the chunk, and the bytes after
                                // it are dropped: with 5 bytes read and STOP at index 3, indices 0
                                // to 3 are kept. A value of 0 also stands for no STOP found, so
                                // the whole chunk is then kept; that includes a chunk whose only
                                // STOP is at index 0.
                                int endIndex = 0;
                                for (int ix = 0; ix < bytesRead; ix++)
                                {
                                    if (buffer[ix] == STOP)
                                    {
                                        endIndex = ix;
                                        isRead = true;
                                    }
                                }
                                for (int ix = 0; ix <= endIndex || (endIndex == 0 && ix < bytesRead); ix++)
                                {
                                    answerBuffer.Add(buffer[ix]);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Out.Write("ERROR TCPIDdeBus 382" + e.Message + "\r\n");
                            closePort();
                            throw new System.Exception("connection error");
                        }
                    }
                    else
                    {
                        try
                        {
                            // Without TLS the read does not block. Only bytes already available
                            // are taken, and the next period picks up the rest.
                            while (netStream.DataAvailable)
                            {
                                answerBuffer.Add((byte)netStream.ReadByte());
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Out.Write("ERROR TCPIDdeBus 394" + e.Message + "\r\n");
                            closePort();
                            throw new System.Exception("connection error");
                        }
                    }

                    // Runs for both paths on everything collected so far; a non-empty result ends
                    // the waiting.
                    restoredAnswerBuffer = searchAnswer(answerBuffer);

                    if (restoredAnswerBuffer.Count > 0)
                    {
                        break;
                    }
                }
                if (restoredAnswerBuffer.Count > 1)
                {
                    // This reply check mirrors the send side. Control characters are restored, the
                    // last two bytes are taken as the CRC high and low bytes, and the CRC is
                    // recomputed over SOM plus the payload and compared.
                    restoredAnswerBuffer = restoreControlChars(restoredAnswerBuffer);

                    //crc hat 2 byte bei der Serial schnittstelle ist es anders:
                    byte crcMSB = (byte)restoredAnswerBuffer[restoredAnswerBuffer.Count - 1];
                    byte crcLSB = (byte)restoredAnswerBuffer[restoredAnswerBuffer.Count - 2];
                    
                    restoredAnswerBuffer.RemoveAt(restoredAnswerBuffer.Count - 1);
                    restoredAnswerBuffer.RemoveAt(restoredAnswerBuffer.Count - 1);
                    restoredAnswerBuffer.Insert(0, SOM);
                    crc = createCRC(restoredAnswerBuffer);
                    restoredAnswerBuffer.RemoveAt(0);
                    if (crc.Length > 1)
                    {
                        if (crcLSB == crc[0] && crcMSB == crc[1])
                        {
                            actuallyTransmit = 0;
                            // The counter advances only after a verified reply, so a retry reuses
                            // the same counter value.
                            MessageCounter++;
                            // Called on the verified payload before it is returned; its return
                            // value is not used here.
                            this.isErrorAnswer(restoredAnswerBuffer);
                            return (byte[])restoredAnswerBuffer.ToArray(typeof(byte));
                        }
                        else if (actuallyTransmit < retransmit)
                        {
                            actuallyTransmit++;
                            // The retry re-enters transmitCommand, whose lock is reentrant for the
                            // same thread. It reframes the original command and runs the reconnect
                            // test again.
                            return transmitCommand(command);
                        }
                        else
                        {
                            actuallyTransmit = 0;
                            throw new System.Exception("can't sent, no answer");
                        }
                    }
                }
                // Reached when no answer arrived in time or it was too short; it shares the retry
                // budget with a CRC mismatch.
                if (actuallyTransmit < retransmit)
                {
                    actuallyTransmit++;
                    return transmitCommand(command);
                }
                actuallyTransmit = 0;
                throw new Exception("can't sent, no answer");
            }
        }
        #endregion

        #region IDeBus Members

        /// <summary>
        /// get the IDeBusFunction interface:
        /// </summary>
        /// <returns>IDeBusFunction</returns>    
        public IDeBusFunction DeBusFunction()
        {
            if (deBusFunction == null)
            {
                // Created on first request and reused afterwards; it is given this adapter.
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
            // Boxes each byte so the framing code can insert and remove bytes. A null array throws
            // NullReferenceException.
            ArrayList returnArray = new ArrayList();
            for (int i = 0; i < array.Length; i++)
            {
                returnArray.Add(array[i]);
            }
            return returnArray;
        }
    }
}
