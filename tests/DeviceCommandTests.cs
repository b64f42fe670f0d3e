using System;
using deBusCommunication;
using Xunit;

namespace tests
{
    /// <summary>
    /// DeBusFunction over TCP/IP against the terminal stand-in.
    /// </summary>
    public class DeviceCommandTests
    {
        private IComPortdeBus bus;
        private readonly IDeBusFunction device;

        public DeviceCommandTests()
        {
            device = StandIn.Device(out bus);
        }

        [Fact]
        public void GetVersion_ReadsEveryFieldOfTheLongReply()
        {
            // errorCode starts at 0xFF so that the assertions prove the call overwrote it with the
            // reply status.
            byte? errorCode = 0xFF;
            IVersionReply version = device.getVersion(StandIn.Terminal, ref errorCode);

            Assert.Equal((byte?)0x00, errorCode);
            Assert.Equal(0x00210001, version.SerialNumber);
            Assert.Equal(0x0102, version.DeviceType);
            // DeviceID puts the device type 0x0102 above the 32-bit serial 0x00210001.
            Assert.Equal(0x0000010200210001L, version.DeviceID);
            Assert.Equal("1.05", version.SoftwareVersion);
            Assert.Equal("1.02", version.HardwareVersion);
            Assert.Equal("1.03", version.CoProcessorVersion);
            Assert.Equal("en-de", version.LanguageInformation);
            Assert.Equal("1.01", version.BootloaderVersion);
            Assert.Equal("2.04", version.IOControllerVersion);
            Assert.Equal(7, version.CoProcessorType);
            Assert.Equal(0xFF, version.ProductLevel);
        }

        [Fact]
        public void GetActive_AnswersOnTheGroupAddress()
        {
            IVersionReply version = device.getActive("20");

            Assert.Equal(0x00210001, version.SerialNumber);
            Assert.Equal(0x0102, version.DeviceType);
            Assert.Equal("1.5", version.SoftwareVersion);
            Assert.Equal("1.2", version.HardwareVersion);
            Assert.Null(version.LanguageInformation);
        }

        [Fact]
        public void ResetAndMode_AreAcknowledged()
        {
            byte? errorCode = 0xFF;
            Assert.True(device.reset(StandIn.Terminal, ref errorCode));
            Assert.Equal((byte?)0x00, errorCode);
            // Reset bytes other than BB BB are acknowledged without entering boot mode, and mode
            // accepts null data.
            Assert.True(device.reset(StandIn.Terminal, new byte[] { 0x12, 0x34 }));
            Assert.True(device.mode(0x01, new byte[] { 0x05, 0x06 }, StandIn.Terminal));
            Assert.True(device.mode(0x02, null, StandIn.Terminal));
        }

        [Fact]
        public void ResetWithTheBootCode_PutsTheDeviceInBootModeUntilAPlainReset()
        {
            byte? errorCode = 0xFF;
            Assert.True(device.reset(StandIn.Terminal, new byte[] { 0xBB, 0xBB }));
            device.getVersion(StandIn.Terminal, ref errorCode);
            // After the BB BB reset every reply carries status 0x34; a plain reset leaves boot
            // mode again.
            Assert.Equal((byte?)0x34, errorCode);

            Assert.True(device.reset(StandIn.Terminal));
            device.getVersion(StandIn.Terminal, ref errorCode);
            Assert.Equal((byte?)0x00, errorCode);
        }

        [Fact]
        public void SetAdr_MovesTheDeviceToTheNewAddress()
        {
            IVersionReply version = device.getVersion(StandIn.Terminal);

            // setAdr is sent to the broadcast address 00 with the serial and type from version;
            // only the device that matches them takes address 2A.
            Assert.True(device.setAdr(version, "2A", "00"));

            Assert.Equal(version.SerialNumber, device.getVersion("2A").SerialNumber);
            // The old address 21 is silent afterwards.
            Assert.Equal("can't sent, no answer", Assert.Throws<Exception>(() => device.getVersion(StandIn.Terminal)).Message);
        }

        [Fact]
        public void GetTiming_ReadsTheThreeWords()
        {
            ITiming timing = device.getTiming(StandIn.Terminal);

            Assert.Equal(12, timing.MaxPoll);
            Assert.Equal(5, timing.MinBRK);
            Assert.Equal(300, timing.MaxDLY);
        }

        [Fact]
        public void Status_ShowsTheOutputsUntilReset()
        {
            Assert.Equal(new byte[] { 0x01, 0x00 }, device.getStatus(StandIn.Terminal));

            // The outputs set here show in the second status byte until resetStatus clears them.
            Assert.True(device.setOutputs(StandIn.Terminal, 10, 0x05));
            Assert.Equal(new byte[] { 0x01, 0x05 }, device.getStatus(StandIn.Terminal));

            Assert.True(device.resetStatus(StandIn.Terminal));
            Assert.Equal(new byte[] { 0x01, 0x00 }, device.getStatus(StandIn.Terminal));
        }

        [Fact]
        public void MessageCounting_KeepsTheFramesValid()
        {
            bus.MessageCounting = true;

            Assert.Equal(0x00210001, device.getVersion(StandIn.Terminal).SerialNumber);
            Assert.Equal(12, device.getTiming(StandIn.Terminal).MaxPoll);
        }

        [Fact]
        public void AnAddressNobodyAnswers_ThrowsOrGivesFalse()
        {
            string noAnswer = "can't sent, no answer";
            Assert.Equal(noAnswer, Assert.Throws<Exception>(() => device.getVersion(StandIn.Nobody)).Message);
            // 30 is a group address with no device under it.
            Assert.Equal(noAnswer, Assert.Throws<Exception>(() => device.getActive("30")).Message);
            Assert.Equal(noAnswer, Assert.Throws<Exception>(() => device.getTiming(StandIn.Nobody)).Message);
            Assert.Equal(noAnswer, Assert.Throws<Exception>(() => device.getStatus(StandIn.Nobody)).Message);

            Assert.False(device.reset(StandIn.Nobody));
            Assert.False(device.reset(StandIn.Nobody, new byte[] { 0xBB, 0xBB }));
            Assert.False(device.mode(0x01, null, StandIn.Nobody));
            // The version is real, but the command goes to an address nobody answers.
            Assert.False(device.setAdr(device.getVersion(StandIn.Terminal), "2A", StandIn.Nobody));
            Assert.False(device.resetStatus(StandIn.Nobody));
            Assert.False(device.setOutputs(StandIn.Nobody, 1, 1));
        }

        [Fact]
        public void APortNobodyListensOn_GivesConnectionError()
        {
            IDeBusFunction unreachable = new TCPIPdeBus(StandIn.Host, 2109, 0).DeBusFunction();

            Assert.Equal("connection error", Assert.Throws<Exception>(() => unreachable.getVersion(StandIn.Terminal)).Message);
        }
    }
}
