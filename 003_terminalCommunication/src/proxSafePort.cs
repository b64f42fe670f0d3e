/*
 * Wraps one bus connection, chosen at construction as a serial port, a TCP/IP link or a USB
 * device. The connection is exposed both through pass-through IComPortdeBus members and through
 * function objects that are created on first request and handed this port.
 * transmitToProxSafeTerminal is their common send path: it prefixes the bus and host addresses,
 * and the file-typed overload first makes sure the wanted file is open on that terminal, tracking
 * one FileOperations per bus address. testConnection probes a terminal by requesting its version
 * on a worker thread with a timeout, and Language is stored here for the user record code to read.
 */
using System;
using deBusCommunication;
using terminalCommunication.proxSafeFunctions;
using System.Collections;
using System.Threading;

namespace terminalCommunication
{
    public class proxSafePort : IProxSafePort, IComPortdeBus
    {
        public enum ConnType
        { 
            COM = 0,
            TCPIP = 1,
            USB = 2
        }

        /// <summary>
        /// The first constructor leaves this null when connectionType is none of the three enum
        /// values.
        /// </summary>
        private IComPortdeBus communication;
        private ITerminalConfigurations terminalConfig;
        private ITerminalRecordList terminalRecordList;
        /// <summary>
        /// Maps a bus address string, exactly as passed, to the FileOperations that tracks which
        /// file is open on that terminal. Addresses spelled differently get separate entries even
        /// if they parse to the same byte.
        /// </summary>
        private Hashtable allTerminalBusAddressOP;
        /// <summary>
        /// Returned by FileOperation(); it is a separate instance from the per-address entries used
        /// when sending.
        /// </summary>
        private FileOperations fileOperation;
        private IKeyRecordList keyRecords;
        private IKeyGroupList keyTagGroups;
        private ITimeProfileList timeProfile;
        private IUserRecordList userRecord;
        private IUserPropertyList userProperty;
        private IPolling poll;
        private ILocationReportList locationReportList;
        private ITimeRestrictionList timeRestrictionList;
        private ICabinetCommunication cabinetComm;
        private string language = "";

        public proxSafePort(string portName, ConnType connectionType)
        {
            // An empty name is replaced with "emptyName" before it reaches the transport.
            if (portName.Equals(""))
                portName = "emptyName";

            switch (connectionType)
            {
                case ConnType.COM:
                    this.communication = new ComPortdeBus(portName);
                    break;
                case ConnType.TCPIP:
                    // This path always uses TCP port 2101 and encryption 0, whereas the
                    // three-argument constructor takes both as parameters.
                    this.communication = new TCPIPdeBus(portName, 2101, 0);
                    break;
                case ConnType.USB:
                    this.communication = new USBdeBus(portName);
                    break;
                default:
                    break;
            }

            allTerminalBusAddressOP = Hashtable.Synchronized(new Hashtable());
            fileOperation = new FileOperations(this);
        }

        public proxSafePort(String hostName, int tcpPort, int encryption)
        {
            if (hostName.Equals(""))
                hostName = "emptyName";
            communication = new TCPIPdeBus(hostName, tcpPort, encryption);
            allTerminalBusAddressOP = Hashtable.Synchronized(new Hashtable());
            fileOperation = new FileOperations(this);
        }

        public proxSafePort(String portName)
        {
            if (portName.Equals(""))
                portName = "emptyName";
            communication = new ComPortdeBus(portName);
            allTerminalBusAddressOP = Hashtable.Synchronized(new Hashtable());
            fileOperation = new FileOperations(this);
        }

        public proxSafePort(String portName, BaudRate baudRate)
        {
            if (portName.Equals(""))
                portName = "emptyName";
            communication = new ComPortdeBus(portName, baudRate);
            allTerminalBusAddressOP = Hashtable.Synchronized(new Hashtable());
            fileOperation = new FileOperations(this);
        }

        public IFileOperations FileOperation()
        {
            return fileOperation;
        }

        public ITerminalConfigurations TerminalConfigurations()
        {
            // These getters create their object on the first call and return the same one
            // afterwards, so state such as UserRecordList's mapper is fixed by that first call.
            if (terminalConfig == null)
                terminalConfig = new terminalConfigurations(this);
            return terminalConfig;
        }

        /// <summary>
        /// This overload does no file open or close handling and sends the prefixed command as it
        /// is.
        /// </summary>
        public byte[] transmitToProxSafeTerminal(ArrayList command, string busAddress)
        {
            try
            {
                // Mutates the caller's list: it prepends the bus address, parsed as hex, and the
                // host address. Reusing the same list would stack the header twice.
                command.Insert(0, Convert.ToByte(busAddress,16));
                // The host address always follows the terminal's bus address as the second byte.
                command.Insert(1, BusAdresses.HOSTADDRESS);
                return communication.transmitCommand((byte[])command.ToArray(typeof(byte)));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public byte[] transmitToProxSafeTerminal(ArrayList command, string busAddress, FileType fileType)
        {
            try
            {
                // The header is inserted before the file handling, so the caller's list is changed
                // even when opening the file fails.
                command.Insert(0, Convert.ToByte(busAddress, 16));
                command.Insert(1, BusAdresses.HOSTADDRESS);

                FileOperations fo = null;
                // The check and the Add are done under the table's lock, so two first calls for
                // one address share one FileOperations.
                lock (allTerminalBusAddressOP.SyncRoot)
                {
                    if(allTerminalBusAddressOP.ContainsKey(busAddress))
                    {
                        fo = (FileOperations)allTerminalBusAddressOP[busAddress];
                    }
                    else
                    {
                        fo = new FileOperations(this);
                        allTerminalBusAddressOP.Add(busAddress, fo);
                    }
                }

                // If no file is open, the wanted one is opened; if another file is open, it is
                // closed first and then the wanted one is opened. If the same file is already
                // open, the command is sent directly, so repeated reads of one file type cost no
                // extra open.
                if (fo.getOpenFileType() == FileType.FileClosed)
                {
                    // The "can't open file" exception is neither a connection message nor a "49"
                    // message, so the catch block rethrows it.
                    if(!fo.openFile(fileType, busAddress))
                        throw new Exception("can't open file");
                }
                else if (fo.getOpenFileType() != fileType)
                {
                    //zavre sa aktualny a otvori sa novy
                    fo.closeFile(busAddress);
                    if (!fo.openFile(fileType, busAddress))
                        throw new Exception("can't open file");
                }


                return communication.transmitCommand((byte[])command.ToArray(typeof(byte)));
            }
            catch (Exception e)
            {
                // Connection-level failures propagate unchanged, so callers can tell them apart
                // from other errors by their message text.
                if (e.Message.CompareTo("can't sent, no answer") == 0 || e.Message.CompareTo("connection error") == 0 || e.Message.CompareTo("can't generate crc") == 0)
                {
                    throw e;
                }
                // For a message starting with "49", the file is opened again for this address,
                // without closing first or checking the result, and the command is sent once more.
                // The list already carries its header, so nothing is inserted twice, and a second
                // failure escapes to the caller.
                if (e.Message.StartsWith("49"))
                {
                    FileOperations fo = null;
                    if (allTerminalBusAddressOP.ContainsKey(busAddress))
                    {
                        fo = (FileOperations)allTerminalBusAddressOP[busAddress];
                    }
                    else
                    {
                        fo = new FileOperations(this);
                        allTerminalBusAddressOP.Add(busAddress, fo);
                    }
                    fo.openFile(fileType, busAddress);
                    return communication.transmitCommand((byte[])command.ToArray(typeof(byte)));
                }

                throw e;
            }
        }

        public ITerminalRecordList TerminalRecords()
        {
            if (terminalRecordList == null)
                terminalRecordList = new TerminalRecordList(this);
            return terminalRecordList;
        }

        public IKeyRecordList KeyRecords()
        {
            if (keyRecords == null)
                keyRecords = new KeyRecordList(this);
            return keyRecords;
        }

        public IKeyGroupList KeyTagGroups()
        {
            if (keyTagGroups == null)
                keyTagGroups = new KeyGroupList(this);
            return keyTagGroups;
        }

        public ITimeProfileList TimeProfile()
        {
            if (timeProfile == null)
                timeProfile = new TimeProfileList(this);
            return timeProfile;
        }

        public IUserRecordList UserRecord()
        {
            if (userRecord == null)
                userRecord = new UserRecordList(this);
            return userRecord;
        }

        public IUserPropertyList UserProperty()
        {
            if (userProperty == null)
                userProperty = new UserPropertyList(this);
            return userProperty;
        }

        public ILocationReportList LocationReportList()
        {
            if (locationReportList == null)
                locationReportList = new LocationReportList(this);
            return locationReportList;
        }

        public IPolling Poll()
        {
            if (poll == null)
                poll = new Polling(this);
            return poll;
        }

        public ITimeRestrictionList TimeRestriction()
        {
            if (timeRestrictionList == null)
                timeRestrictionList = new TimeRestrictionList(this);
            return timeRestrictionList;
        }

        public ICabinetCommunication CabinetCommunications()
        {
            if (cabinetComm == null)
                cabinetComm = new CabinetCommunication(this);
            return cabinetComm;
        }

        /// <summary>
        /// Transport errors while closing are reported as false instead of being thrown.
        /// </summary>
        public bool closePort()
        {
            try
            {
                return communication.closePort();
            }
            catch
            {
                return false;
            }
        }

        public bool testConnection(String busAddress, out IVersionReply ver)
        {
            try
            {
                // The worker calls getVersion directly on the transport, without the file handling
                // of transmitToProxSafeTerminal.
                testConn test = new testConn(busAddress, communication.DeBusFunction());

                Thread testThread = new Thread(new ThreadStart(test.test));
                testThread.Start();
                // Waits at most 10 seconds and then aborts the worker. If getVersion had not
                // returned by then, connection is still false and the version reply is null, so a
                // slow terminal reads as not connected.
                testThread.Join(10000);
                testThread.Abort();
                ver = test.getVersionReply();
                return test.isConnection();
            }
            catch
            {
                ver = null;
                return false;
            }
        }

        public bool testConnection(String busAddress)
        {
            try
            {
                testConn test = new testConn(busAddress, communication.DeBusFunction());

                Thread testThread = new Thread(new ThreadStart(test.test));
                testThread.Start();
                // Same probe with a 6-second limit and no version reply returned.
                testThread.Join(6000);
                testThread.Abort();

                return test.isConnection();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Carries the probe's results from the worker thread to the waiting caller; its fields are
        /// read only after Join returns or times out.
        /// </summary>
        private class testConn
        {
            private String busAddress;
            private IDeBusFunction deBusFunction;
            private bool connection;
            private IVersionReply verRep;

            public testConn(String busAddress, IDeBusFunction deBusFunction)
            {
                this.busAddress = busAddress;
                this.deBusFunction = deBusFunction;
            }

            public void test()
            {
                try
                {
                    verRep = deBusFunction.getVersion(busAddress);
                    // Set only after getVersion returns; any exception leaves the probe reporting
                    // no connection.
                    connection = true;
                }
                catch
                {
                    connection = false;
                }
            }

            public bool isConnection()
            {
                return this.connection;
            }

            public IVersionReply getVersionReply()
            {
                return this.verRep;
            }
        }

        #region IComPortdeBus Members
        /// <summary>
        /// Pass-through to the underlying transport, so these settings act on the whole connection
        /// and not on a single terminal.
        /// </summary>
        public int ComBaudRate
        {
            get
            {
                return communication.ComBaudRate;
            }
            set
            {
                communication.ComBaudRate = value;
            }
        }

        public bool MessageCounting
        {
            get
            {
                return communication.MessageCounting;
            }
            set
            {
                communication.MessageCounting = value;
            }
        }

        public int Retransmit
        {
            get
            {
                return communication.Retransmit;
            }
            set
            {
                communication.Retransmit = value;
            }
        }

        public int AnswerWaitPeriod
        {
            get
            {
                return communication.AnswerWaitPeriod;
            }
            set
            {
                communication.AnswerWaitPeriod = value;
            }
        }

        public int WaitForAnswerPeriods
        {
            get
            {
                return communication.WaitForAnswerPeriods;
            }
            set
            {
                communication.WaitForAnswerPeriods = value;
            }
        }

        public bool SSLinitialized
        {
            get
            {
                return communication.SSLinitialized;
            }
        }

        public string PortName
        {
            get
            {
                return communication.PortName;
            }
            set
            {
                communication.PortName = value;
            }
        }
        #endregion

        #region IComPortdeBus Members


        public bool openPort()
        {
            return communication.openPort();
        }

        public bool isOpen()
        {
            return communication.isOpen();
        }

        /// <summary>
        /// Sends raw bytes with no address header and no file handling, unlike
        /// transmitToProxSafeTerminal.
        /// </summary>
        public byte[] transmitCommand(byte[] command)
        {
            return communication.transmitCommand(command);
        }
        #endregion

        #region IComPortdeBus Members


        public IDeBusFunction DeBusFunction()
        {
            return communication.DeBusFunction();
        }


        /// <summary>
        /// Empty by default. UserRecordList compares it with "zh-pt" when decoding names and passes
        /// it to its UniCodeMapper.
        /// </summary>
        public string Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
            }
        }
        #endregion
    }
}
