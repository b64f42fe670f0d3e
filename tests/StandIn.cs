using deBusCommunication;
using terminalCommunication;

namespace tests
{
    /// <summary>
    /// Where the stand-ins of stubs/ listen (stubs/standins starts them) and how a host joins them.
    /// </summary>
    static class StandIn
    {
        public const string Host = "127.0.0.1";
        public const int RawPort = 2101;
        public const string Terminal = "21";
        public const string Nobody = "31";
        public const string SerialLine = "/tmp/ttyStandIn";

        /// <summary>
        /// A fresh bus: each connection to the stand-in is its own terminal.
        /// </summary>
        public static IDeBusFunction Device(out IComPortdeBus bus)
        {
            bus = new TCPIPdeBus(Host, RawPort, 0);
            bus.AnswerWaitPeriod = 50;
            bus.WaitForAnswerPeriods = 10;
            return bus.DeBusFunction();
        }

        public static proxSafePort Port(string language = "")
        {
            proxSafePort port = new proxSafePort(Host, proxSafePort.ConnType.TCPIP);
            port.AnswerWaitPeriod = 50;
            port.WaitForAnswerPeriods = 10;
            port.Language = language;
            return port;
        }
    }
}
