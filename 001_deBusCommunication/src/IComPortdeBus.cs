namespace deBusCommunication
{
	/// <summary>
	/// Common contract for the serial and TCP transports, each of which passes itself to
	/// DeBusFunction. Both shown implementations serialize transmitCommand with a per-instance
	/// lock.
	/// </summary>
	public interface IComPortdeBus
    {
        /// <summary>
        /// serial communication baudrate
        /// </summary>
        int ComBaudRate { get;set;}
        /// <summary>
        /// enable message counting;
        /// </summary>
        bool MessageCounting { get;set;}
        /// <summary>
        /// the numer of retransmit in case of crc error or missing answer, default: 0(no retransmit);
        /// </summary>
        int Retransmit { get;set;}
        /// <summary>
        /// the time in milliseconds to wait for the slave answer, default: 250
        /// </summary>
        int AnswerWaitPeriod { get;set;}
        /// <summary>
        /// the port name or host name of the connection
        /// </summary>
        string PortName { get;set;}
        /// <summary>
        /// True once the TLS handshake has completed. The serial implementation throws when this is
        /// read instead of returning false.
        /// </summary>
        bool SSLinitialized { get;}

        /// <summary>
        /// open serial port
        /// </summary>
        /// <returns>true on success otherwise false</returns>
        bool openPort();

        /// <summary>
        /// close the serial port
        /// </summary>
        /// <returns></returns>
        bool closePort();

        /// <summary>
        /// test if the port is open
        /// </summary>
        /// <returns></returns>
        bool isOpen();

        /// <summary>
        /// common method to send a request and get the answer;
        /// </summary>
        /// <param name="command">the request with BusAdress, Command, SubCommand and more</param>
        /// <returns>the reply(status byte, answer data, Error code)</returns>
        byte[] transmitCommand(byte[] command);

        /// <summary>
        /// the number of time periods to wait for the slave answer, default: 5
        /// </summary>
        int WaitForAnswerPeriods
        {
            get;
            set;
        }

        /// <summary>
        /// get the IDeBusFunction interface:
        /// </summary>
        /// <returns>IDeBusFunction</returns>    
        IDeBusFunction DeBusFunction();

    }
}
