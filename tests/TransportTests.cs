/*
 * Runs version queries through each transport: a serial line at StandIn.SerialLine, the USB
 * identifiers USB1 and USB2, and TCP with encryption on port 2102. Each test checks that a frame
 * got through by one field of the IVersionReply. The proxSafePort cases reach the same terminal
 * through the constructor for their connection type. Failures surface as exceptions with fixed
 * messages, one when nothing answers after the retransmits and one when the serial port cannot be
 * opened.
 */
using System;
using System.Diagnostics;
using deBusCommunication;
using terminalCommunication;
using Xunit;

namespace tests
{
    /// <summary>
    /// The serial line: one pseudo-terminal, so these run one after another in one class.
    /// </summary>
    public class SerialLineTests
    {
        [Fact]
        public void ComPortdeBus_CarriesFramesOverTheSerialLine()
        {
            IVersionReply version = new ComPortdeBus(StandIn.SerialLine).DeBusFunction().getVersion(StandIn.Terminal);

            Assert.Equal(0x00210001, version.SerialNumber);
            Assert.Equal("en-de", version.LanguageInformation);
        }

        [Fact]
        public void ComPortdeBus_WithABaudRate_CarriesFramesOverTheSerialLine()
        {
            ComPortdeBus bus = new ComPortdeBus(StandIn.SerialLine, BaudRate.b_038400);

            // BaudRate.b_038400 must read back as 38400 from ComBaudRate.
            Assert.Equal(38400, bus.ComBaudRate);
            Assert.Equal(0x0102, bus.DeBusFunction().getVersion(StandIn.Terminal).DeviceType);
        }

        [Fact]
        public void ComPortdeBus_SendsAgainWhileNoAnswerComes()
        {
            ComPortdeBus bus = new ComPortdeBus(StandIn.SerialLine) { AnswerWaitPeriod = 50, WaitForAnswerPeriods = 10, Retransmit = 2 };
            // A first query to a terminal that answers shows the line works before the failing
            // query is timed.
            Assert.Equal(0x00210001, bus.DeBusFunction().getVersion(StandIn.Terminal).SerialNumber);

            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal("can't sent, no answer", Assert.Throws<Exception>(() => bus.DeBusFunction().getVersion(StandIn.Nobody)).Message);

            // three sends, each waiting its ten periods of 50 ms
            Assert.True(watch.ElapsedMilliseconds >= 3 * 10 * 50, watch.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public void ProxSafePort_OverCom_TestsTheConnection()
        {
            IVersionReply version;

            Assert.True(new proxSafePort(StandIn.SerialLine, proxSafePort.ConnType.COM).testConnection(StandIn.Terminal, out version));
            Assert.Equal(0x00210001, version.SerialNumber);
        }

        [Fact]
        public void APortThatDoesNotExist_GivesConnectionError()
        {
            // Construction does not throw for a missing device; the error comes with the first
            // query.
            IDeBusFunction device = new ComPortdeBus("/tmp/noSuchSerialPort").DeBusFunction();

            Assert.Equal("connection error", Assert.Throws<Exception>(() => device.getVersion(StandIn.Terminal)).Message);
        }
    }

    /// <summary>
    /// The USB radio and SSL transports.
    /// </summary>
    public class TransportTests
    {
        [Fact]
        public void USBdeBus_CarriesFramesThroughTheRadioLibrary()
        {
            IVersionReply version = new USBdeBus("USB1").DeBusFunction().getVersion(StandIn.Terminal);

            Assert.Equal(0x00210001, version.SerialNumber);
            Assert.Equal("1.05", version.SoftwareVersion);
        }

        [Fact]
        public void ProxSafePort_OverUsb_TestsTheConnection()
        {
            IVersionReply version;

            Assert.True(new proxSafePort("USB2", proxSafePort.ConnType.USB).testConnection(StandIn.Terminal, out version));
            Assert.Equal(0x0102, version.DeviceType);
        }

        [Fact]
        public void TCPIPdeBus_WithEncryption_CarriesFramesOverSsl()
        {
            // The third argument 1 selects the encrypted connection, on port 2102 instead of
            // RawPort 2101.
            TCPIPdeBus bus = new TCPIPdeBus("localhost", 2102, 1);

            Assert.Equal(0x00210001, bus.DeBusFunction().getVersion(StandIn.Terminal).SerialNumber);
            // SSLinitialized must be true once a query has gone through.
            Assert.True(bus.SSLinitialized);
        }

        [Fact]
        public void ProxSafePort_OverSsl_TestsTheConnection()
        {
            IVersionReply version;

            // This proxSafePort overload takes host, port and the same encryption argument.
            Assert.True(new proxSafePort("localhost", 2102, 1).testConnection(StandIn.Terminal, out version));
            Assert.Equal("2.04", version.IOControllerVersion);
        }
    }
}
