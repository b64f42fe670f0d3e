using System;
using System.Collections;
using terminalCommunication;
using terminalCommunication.proxSafeFunctions;
using Xunit;

namespace tests
{
    /// <summary>
    /// Cabinets, events and location reports of the port against the terminal stand-in, with key
    /// tag records placing tags in the cabinets.
    /// </summary>
    public class CabinetTests
    {
        private readonly proxSafePort port = StandIn.Port();
        private readonly ICabinetCommunication cabinets;

        public CabinetTests()
        {
            cabinets = port.CabinetCommunications();
            ArrayList tags = new ArrayList();
            // Each row is cabinet, slot and transponder status; the tag in slot 5 has status 1 and
            // so is left out of the key tag status checked below.
            int[,] placed = { { 1, 3, 0 }, { 1, 9, 0 }, { 1, 5, 1 }, { 2, 1, 0 } };
            for (int i = 0; i < placed.GetLength(0); i++)
                tags.Add(new KeyTagRecord { elementID = i + 1, maxElementID = placed.GetLength(0), cabinetID = placed[i, 0], position = placed[i, 1], transponderStatus = placed[i, 2] });
            Assert.True(port.KeyRecords().writeKeyTagRecordList(tags, StandIn.Terminal));
        }

        [Fact]
        public void KeyTagStatus_ShowsTheSlotsThatHoldATag()
        {
            // Slot n is bit n-1: slots 3 and 9 give 1<<2 | 1<<8, while slot 5 is missing because
            // of its transponder status.
            Assert.Equal(1L << 2 | 1L << 8, cabinets.getKeyTagStatus(StandIn.Terminal, "01"));
            Assert.Equal(1L, cabinets.getKeyTagStatus(StandIn.Terminal, "02"));
            Assert.Equal(0x01, cabinets.getStatus(StandIn.Terminal, "01"));
        }

        [Theory]
        [InlineData(9)]
        [InlineData(32)]
        public void ReleaseKey_ReleasesTheSlotThatIsThenLeft(int slot)
        {
            // Before any release the slot is not reported as left; 32 tries the highest slot of
            // the 32-bit mask.
            Assert.False(cabinets.isKeyTagLeft(StandIn.Terminal, "01", slot));

            Assert.Equal("", cabinets.releaseKey(StandIn.Terminal, "01", 0x00, slot, 0));

            Assert.True(cabinets.isKeyTagLeft(StandIn.Terminal, "01", slot));
            // The neighbouring slot stays false, which catches an off-by-one in the slot number.
            Assert.False(cabinets.isKeyTagLeft(StandIn.Terminal, "01", slot - 1));
        }

        [Fact]
        public void ReleaseKeyDoubleRoute_ReachesTheSecondCabinet()
        {
            Assert.Equal("", cabinets.releaseKeyDoubleRoute(StandIn.Terminal, "01", "02", 0x00, 4, 0, 3));

            Assert.True(cabinets.isKeyTagLeftFlexx(StandIn.Terminal, "01", "02", 4));
            Assert.False(cabinets.isKeyTagLeftFlexx(StandIn.Terminal, "01", "02", 5));
            // Cabinet 01 only passed the command on, so slot 4 of cabinet 01 itself was not
            // released.
            Assert.False(cabinets.isKeyTagLeft(StandIn.Terminal, "01", 4));
        }

        [Fact]
        public void AnUnknownCabinet_GivesTheErrorText()
        {
            Assert.Equal("51", cabinets.releaseKey(StandIn.Terminal, "09", 0x00, 1, 0));
            Assert.Equal("51", cabinets.releaseKeyDoubleRoute(StandIn.Terminal, "01", "09", 0x00, 1, 0));
            Assert.False(cabinets.isKeyTagLeft(StandIn.Terminal, "09", 1));
            Assert.Equal("51", Assert.Throws<Exception>(() => cabinets.getStatus(StandIn.Terminal, "09")).Message);
        }

        [Fact]
        public void Poll_ReportsTheReleaseThenNothing()
        {
            DateTime time = new DateTime(2030, 2, 3, 4, 5, 6);
            Assert.True(port.TerminalConfigurations().setTerminalTime(time, StandIn.Terminal));
            Assert.Equal("", cabinets.releaseKey(StandIn.Terminal, "01", 0x00, 9, 0, 12));

            TerminalEvent received = port.Poll().poll(StandIn.Terminal);

            Assert.Equal(EventCodeType.KeyTakenRelease, received.eventType);
            Assert.Equal(12, received.par0);
            Assert.Equal(9, received.par1);
            // The release left one event, so none remain after this poll and the next poll gives
            // Nothing.
            Assert.Equal(0, received.numberOfRemaningRecords);
            // The event time comes from the clock set above, so it lies within a few seconds of
            // that time.
            Assert.InRange((received.eventDateTime - time).TotalSeconds, 0, 5);
            Assert.Equal(EventCodeType.Nothing, port.Poll().poll(StandIn.Terminal).eventType);
        }

        [Fact]
        public void LocationReports_ListTheTerminalAndItsCabinets()
        {
            ArrayList reports = port.LocationReportList().readLocationReportList(StandIn.Terminal);

            Assert.Equal(5, reports.Count);
            LocationReport terminal = (LocationReport)reports[0];
            Assert.Equal(1, terminal.locIndex);
            Assert.Equal(5, terminal.locMax);
            // Addresses 01 to 04 set bits 1 to 4 of word 0 (0x1E); the terminal's 0x21 is 33, bit
            // 1 of word 1 (0x02).
            Assert.Equal(new uint[] { 0x1E, 0x02, 0, 0, 0, 0, 0, 0 }, terminal.locIDS);
            Assert.Equal(0x21, terminal.GID_DIDAddress);
            Assert.Equal("1.05", terminal.fimwareVersion);
            Assert.Equal("1.02", terminal.hardwareVersion);
            Assert.Equal("102", terminal.DeviceID);
            Assert.Equal("0210001", terminal.deviceSNR);
            Assert.Equal(0, terminal.locRoute);

            LocationReport cabinet = port.LocationReportList().readLocationReport(3, StandIn.Terminal);
            Assert.Equal(3, cabinet.locIndex);
            Assert.Equal(0x02, cabinet.GID_DIDAddress);
            // Report 3 is cabinet 02, reached through the terminal at 0x21; the terminal's own
            // report has route 0.
            Assert.Equal(0x21, cabinet.locRoute);
        }
    }
}
