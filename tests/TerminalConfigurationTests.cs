/*
 * Tests proxSafePort.testConnection and the ITerminalConfigurations commands against the terminal
 * at StandIn.Terminal and the unanswering address StandIn.Nobody. The configuration tests write a
 * TerminalConfiguration and read it back field by field. They include which of two flags the
 * terminal keeps and how long SyncID may be. The status and firmware tests mix these commands with
 * direct bus calls from port.DeBusFunction(), to set relay outputs or to read the version after an
 * update.
 */
using System;
using System.IO;
using System.Text;
using deBusCommunication;
using terminalCommunication;
using terminalCommunication.proxSafeFunctions;
using Xunit;

namespace tests
{
    /// <summary>
    /// proxSafePort's connection test and TerminalConfigurations against the terminal stand-in.
    /// </summary>
    public class TerminalConfigurationTests
    {
        private readonly proxSafePort port = StandIn.Port();
        private readonly ITerminalConfigurations terminal;

        public TerminalConfigurationTests()
        {
            terminal = port.TerminalConfigurations();
        }

        [Fact]
        public void TestConnection_IsTrueWithTheVersionOnlyWhereATerminalAnswers()
        {
            IVersionReply version;

            Assert.True(port.testConnection(StandIn.Terminal, out version));
            Assert.Equal(0x00210001, version.SerialNumber);
            // The overload without the out parameter must agree with the one that fills version.
            Assert.True(port.testConnection(StandIn.Terminal));

            // With no terminal at this address the result is false and version comes back null.
            Assert.False(port.testConnection(StandIn.Nobody, out version));
            Assert.Null(version);
            Assert.False(port.testConnection(StandIn.Nobody));
        }

        [Fact]
        public void TerminalTime_IsSetAndReadBack()
        {
            DateTime time = new DateTime(2031, 5, 17, 13, 45, 30);

            Assert.True(terminal.setTerminalTime(time, StandIn.Terminal));

            // The read-back may only be later than the set time, by up to five seconds, since the
            // clock keeps running between the two calls; an earlier time fails.
            TimeSpan drift = terminal.getTerminalTime(StandIn.Terminal) - time;
            Assert.InRange(drift.TotalSeconds, 0, 5);
        }

        [Fact]
        public void TerminalConfig_BothBlocksRoundTrip()
        {
            // Most fields get non-default values so each must survive the round trip. autoReturn
            // is false, and remoteAccess, mirrorTerminal, issueCode and winkhaus are left unset so
            // that false values are checked too.
            TerminalConfiguration conf = new TerminalConfiguration
            {
                orderedCabinet = true, quickAccess = true, allMyKeyTags = true, timeOut = 45,
                keyIndex = true, ealController = true, cardnumberSwap = true,
                reservedBit_0_2 = 5, beeper = true, autoReturn = false, powerSaving = 2, releaseMode = true,
                SyncID = "AB", reservedBytesPos9 = 9, firstUse = true, OpenTime = new byte[21],
                fractionStart = 3, fractionSize = 7, alarmsBlocked = new byte[] { 0x12, 0x34 }, duressAlarm = true,
                alarmPulseModeTime = 6, reservedBytesExtPos6to11 = new byte[] { 1, 2, 3, 4, 5, 6 },
                keyOutDurationHour = 2, keyOutDurationMinute = 30
            };
            // Setting the first and last of the 21 OpenTime bytes checks both ends of that array.
            conf.OpenTime[0] = 10;
            conf.OpenTime[20] = 20;

            Assert.True(terminal.setTerminalConfig(conf, StandIn.Terminal));
            TerminalConfiguration read = terminal.getTerminalConfig(StandIn.Terminal);

            Assert.True(read.orderedCabinet && read.quickAccess && read.allMyKeyTags && read.keyIndex && read.releaseMode && read.firstUse);
            Assert.False(read.remoteAccess || read.mirrorTerminal || read.issueCode);
            Assert.Equal(45, read.timeOut);
            Assert.True(read.ealController);
            Assert.False(read.winkhaus);
            Assert.True(read.cardnumberSwap);
            Assert.Equal(5, read.reservedBit_0_2);
            Assert.True(read.beeper);
            Assert.False(read.autoReturn);
            Assert.Equal(2, read.powerSaving);
            Assert.Equal("AB", read.SyncID);
            Assert.Equal(9, read.reservedBytesPos9);
            Assert.Equal(conf.OpenTime, read.OpenTime);
            Assert.Equal(3, read.fractionStart);
            Assert.Equal(7, read.fractionSize);
            Assert.Equal(conf.alarmsBlocked, read.alarmsBlocked);
            Assert.True(read.duressAlarm);
            Assert.Equal(6, read.alarmPulseModeTime);
            Assert.Equal(conf.reservedBytesExtPos6to11, read.reservedBytesExtPos6to11);
            Assert.Equal(2, read.keyOutDurationHour);
            Assert.Equal(30, read.keyOutDurationMinute);
        }

        [Fact]
        public void TerminalConfig_WinkhausWinsOverEalAndTheSyncIdIsCutToFive()
        {
            // Both winkhaus and ealController are set here, and the read shows winkhaus kept and
            // ealController cleared; SyncID has seven characters.
            TerminalConfiguration conf = new TerminalConfiguration
            {
                winkhaus = true, ealController = true, beeper = false, autoReturn = true, SyncID = "ABCDEFG",
                alarmsBlocked = new byte[2], reservedBytesExtPos6to11 = new byte[6]
            };

            Assert.True(terminal.setTerminalConfig(conf, StandIn.Terminal));
            TerminalConfiguration read = terminal.getTerminalConfig(StandIn.Terminal);

            Assert.True(read.winkhaus);
            Assert.False(read.ealController);
            // cardnumberSwap was left unset, so it must read false.
            Assert.False(read.cardnumberSwap);
            Assert.False(read.beeper);
            Assert.True(read.autoReturn);
            // Seven characters are cut to the first five, while the two-character AB in the
            // previous test came back unchanged and without padding.
            Assert.Equal("ABCDE", read.SyncID);
        }

        [Fact]
        public void TerminalStatus_ShowsTheRelaysUntilReset()
        {
            // 0x05 is binary 0101, so relay1 and relay3 must be on and relay2 and relay4 off.
            port.DeBusFunction().setOutputs(StandIn.Terminal, 10, 0x05);
            TerminalStatus status = terminal.getTerminalStatus(StandIn.Terminal);
            Assert.Equal(0x01, status.status);
            Assert.True(status.relay1 && status.relay3);
            Assert.False(status.relay2 || status.relay4);

            // After the reset, relay1 must read off again.
            Assert.True(terminal.resetTerminalStatus(StandIn.Terminal));
            Assert.False(terminal.getTerminalStatus(StandIn.Terminal).relay1);

            // 0x08 is bit 3 alone, which is relay4, and the indexed reset must clear it.
            port.DeBusFunction().setOutputs(StandIn.Terminal, 10, 0x08);
            Assert.True(terminal.resetTerminalStatusIndex(StandIn.Terminal, 300, 2, 1, 7));
            Assert.False(terminal.getTerminalStatus(StandIn.Terminal).relay4);
        }

        [Fact]
        public void UpdateFirmware_SendsOnePageALineAndLeavesBootMode()
        {
            // Three lines of address, colon and hex data; progress counts the lines sent, so it
            // must end at 3.
            string firmware = "0000:0102030405\n0001:A0A1A2A3\n0002:FFFEFDFB\n";
            int progress = 0;

            using (StreamReader reader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(firmware))))
                Assert.True(terminal.updateFirmware(StandIn.Terminal, reader, ref progress));

            Assert.Equal(3, progress);
            // errorCode starts at 0xFF, so the assert shows that getVersion wrote 0x00 into it
            // after the update.
            byte? errorCode = 0xFF;
            port.DeBusFunction().getVersion(StandIn.Terminal, ref errorCode);
            Assert.Equal((byte?)0x00, errorCode);
        }

        [Fact]
        public void UpdateFirmware_ThrowsWhereNoTerminalAnswers()
        {
            int progress = 0;

            // Nothing answers at StandIn.Nobody, so the first send throws and progress stays 0.
            using (StreamReader reader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("0000:0102\n"))))
                Assert.Equal("can't sent, no answer", Assert.Throws<Exception>(() => terminal.updateFirmware(StandIn.Nobody, reader, ref progress)).Message);
            Assert.Equal(0, progress);
        }
    }
}
