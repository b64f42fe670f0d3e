/*
 * Writes each record kind through a proxSafePort to the terminal at StandIn.Terminal and reads it
 * back field by field. Key tags, groups, time profiles and time restrictions are first written as
 * a whole list. Then one element is rewritten alone and read by its ID, and finally a list holding
 * a record with element ID 0 must be refused. The KeyTag helper fills every key-tag field, so one
 * round trip checks them all. The name tests repeat the writes through ports set to other
 * languages, whose names pass through the terminal's character sets and are cut to the field.
 */
using System.Collections;
using System.Linq;
using terminalCommunication;
using Xunit;

namespace tests
{
    /// <summary>
    /// The record lists of the port written to the terminal stand-in and read back.
    /// </summary>
    public class RecordTests
    {
        /// <summary>
        /// A new port per test, built by StandIn.Port with an empty language.
        /// </summary>
        private readonly proxSafePort port = StandIn.Port();

        [Fact]
        public void TerminalRecord_RoundTrips()
        {
            // Element 2 of 4 is written alone, without the other three, and the bus address text
            // 2f must come back unchanged.
            TerminalRecord record = new TerminalRecord { elementID = 2, maxElementID = 4, terminalDisplayName = "MainHall", TerminalBUSAddress = "2f" };

            Assert.True(port.TerminalRecords().writeTerminalRecord(record, StandIn.Terminal));
            TerminalRecord read = port.TerminalRecords().readTerminalRecord(2, StandIn.Terminal);

            Assert.Equal(2, read.elementID);
            Assert.Equal(4, read.maxElementID);
            Assert.Equal("MainHall", read.terminalDisplayName);
            Assert.Equal("2f", read.TerminalBUSAddress);
        }

        /// <summary>
        /// Every field is filled so a round trip tests them all. Position follows the ID as
        /// elementID + 4, so element 2 must read back 6; mileageLogging is left false.
        /// </summary>
        private static KeyTagRecord KeyTag(int elementID, int max, string name)
        {
            return new KeyTagRecord
            {
                elementID = elementID, maxElementID = max, keyTagTerminalDisplayName = name, keyLevel = 2, keyDepartmentFlag = 1,
                faultLogging = true, terminalID = 1, cabinetID = 3, position = elementID + 4, transponderStatus = 1,
                keyTagLength = 1, keyTagElectronicNumber = "0aff0010"
            };
        }

        [Fact]
        public void KeyTagRecords_RoundTripOneAndTheWholeList()
        {
            Assert.True(port.KeyRecords().writeKeyTagRecordList(new ArrayList { KeyTag(1, 3, "Van1"), KeyTag(2, 3, "Van2"), KeyTag(3, 3, "Van3") }, StandIn.Terminal));
            // Rewriting element 2 alone replaces Van2 in place, so the list reads Van1, Truck,
            // Van3.
            Assert.True(port.KeyRecords().writeKeyTagRecord(KeyTag(2, 3, "Truck"), StandIn.Terminal));

            KeyTagRecord[] list = port.KeyRecords().readKeyTagRecordList(StandIn.Terminal);

            Assert.Equal(new[] { "Van1", "Truck", "Van3" }, list.Select(k => k.keyTagTerminalDisplayName));
            KeyTagRecord read = list[1];
            Assert.Equal(2, read.elementID);
            Assert.Equal(3, read.maxElementID);
            Assert.Equal(2, read.keyLevel);
            Assert.Equal(1, read.keyDepartmentFlag);
            Assert.True(read.faultLogging);
            // mileageLogging was never set, so it must read back false next to faultLogging true.
            Assert.False(read.mileageLogging);
            Assert.Equal(1, read.terminalID);
            Assert.Equal(3, read.cabinetID);
            Assert.Equal(6, read.position);
            Assert.Equal(1, read.transponderStatus);
            Assert.Equal(1, read.keyTagLength);
            Assert.Equal("0aff0010", read.keyTagElectronicNumber);

            // the terminal has no element 0
            Assert.False(port.KeyRecords().writeKeyTagRecordList(new ArrayList { KeyTag(1, 3, "Van1"), KeyTag(0, 3, "Nowhere") }, StandIn.Terminal));
        }

        [Fact]
        public void KeyTagGroups_RoundTripOneAndTheWholeList()
        {
            // Member ID 266 is above 255, so reading it back shows that member IDs wider than one
            // byte survive.
            KeyTagGroup first = new KeyTagGroup { elementID = 1, maxElementID = 2, keyTagGroupName = "Vans", randomRelease = true, keyTagGroupSize = 2, lAssignedKeyTags = new[] { 5, 266 } };
            // keyTagGroupSize is 0 with no lAssignedKeyTags given, and that must read back as an
            // empty array, since Assert.Empty fails on null.
            KeyTagGroup second = new KeyTagGroup { elementID = 2, maxElementID = 2, keyTagGroupName = "Trucks", immediateRelease = true, expansionOfGroupMembers = true, keyTagGroupSize = 0 };

            Assert.True(port.KeyTagGroups().writeKeyTagGroupList(new ArrayList { first, second }, StandIn.Terminal));
            KeyTagGroup[] list = port.KeyTagGroups().readKeyTagGroupList(StandIn.Terminal);

            Assert.Equal(2, list.Length);
            Assert.Equal("Vans", list[0].keyTagGroupName);
            Assert.True(list[0].randomRelease);
            // Only randomRelease was set on the first group, so the other two flags must stay
            // false.
            Assert.False(list[0].immediateRelease || list[0].expansionOfGroupMembers);
            Assert.Equal(new[] { 5, 266 }, list[0].lAssignedKeyTags);
            Assert.Equal("Trucks", list[1].keyTagGroupName);
            Assert.True(list[1].immediateRelease && list[1].expansionOfGroupMembers);
            Assert.Empty(list[1].lAssignedKeyTags);

            // Changing the name and writing just this group must overwrite element 1 in place.
            first.keyTagGroupName = "Cars";
            Assert.True(port.KeyTagGroups().writeKeyTagGroup(first, StandIn.Terminal));
            Assert.Equal("Cars", port.KeyTagGroups().readKeyTagGroup(1, StandIn.Terminal).keyTagGroupName);

            // The second group leaves elementID at its default 0, so the whole list write is
            // expected to fail.
            Assert.False(port.KeyTagGroups().writeKeyTagGroupList(new ArrayList { first, new KeyTagGroup { maxElementID = 2 } }, StandIn.Terminal));
        }

        [Fact]
        public void TimeProfiles_RoundTripOneAndTheWholeList()
        {
            // 42 repeats of 16 characters give the full 672-character pattern, one character per
            // bit.
            string pattern = string.Concat(Enumerable.Repeat("0000000011111111", 42));
            TimeProfileRecord first = new TimeProfileRecord { elementID = 1, maxElementID = 2, timeProfileName = "Weekdays", timeProfileBitPattern = pattern };
            TimeProfileRecord second = new TimeProfileRecord { elementID = 2, maxElementID = 2, timeProfileName = "Never" };

            Assert.True(port.TimeProfile().writeTimeProfileRecordList(new ArrayList { first, second }, StandIn.Terminal));
            TimeProfileRecord[] list = port.TimeProfile().readTimeProfileRecordList(StandIn.Terminal);

            Assert.Equal(new[] { "Weekdays", "Never" }, list.Select(t => t.timeProfileName));
            Assert.Equal(pattern, list[0].timeProfileBitPattern);
            // A profile written without a pattern reads back as 672 zeros.
            Assert.Equal(new string('0', 672), list[1].timeProfileBitPattern);

            second.timeProfileBitPattern = "1010101011";
            Assert.True(port.TimeProfile().writeTimeProfileRecord(second, StandIn.Terminal));
            // Only ten characters were given, and the read keeps just the first eight, 10101010,
            // followed by 672 - 8 = 664 zeros. The two trailing 1s are lost.
            Assert.Equal("10101010" + new string('0', 664), port.TimeProfile().readTimeProfileRecord(2, StandIn.Terminal).timeProfileBitPattern);

            Assert.False(port.TimeProfile().writeTimeProfileRecordList(new ArrayList { first, new TimeProfileRecord { maxElementID = 2 } }, StandIn.Terminal));
        }

        [Fact]
        public void TimeRestrictions_RoundTripOneAndTheWholeList()
        {
            // Every byte field gets a distinct value, so two swapped fields would be caught.
            TimeRestrictionRecord first = new TimeRestrictionRecord { elementID = 1, maxElementID = 2, flag = 1, fromH = 8, fromM = 15, toH = 17, toM = 45, durH = 9, durM = 30 };
            TimeRestrictionRecord second = new TimeRestrictionRecord { elementID = 2, maxElementID = 2, toH = 23 };

            Assert.True(port.TimeRestriction().writeTimeRestrictionRecordList(new ArrayList { first, second }, StandIn.Terminal));
            TimeRestrictionRecord[] list = port.TimeRestriction().readTimeRestrictionRecordList(StandIn.Terminal);

            Assert.Equal(2, list.Length);
            TimeRestrictionRecord read = list[0];
            // The fields are bytes, compared in the order flag, from, to, duration.
            Assert.Equal(new byte[] { 1, 8, 15, 17, 45, 9, 30 }, new[] { read.flag, read.fromH, read.fromM, read.toH, read.toM, read.durH, read.durM });
            // The second record set only toH, so its other fields default to 0.
            Assert.Equal(23, list[1].toH);

            second.durM = 5;
            Assert.True(port.TimeRestriction().writeTimeRestrictionRecord(second, StandIn.Terminal));
            Assert.Equal(5, port.TimeRestriction().readTimeRestrictionRecord(2, StandIn.Terminal).durM);

            // elementID defaults to 0 in the second record, so this list write must be refused.
            Assert.False(port.TimeRestriction().writeTimeRestrictionRecordList(new ArrayList { first, new TimeRestrictionRecord { maxElementID = 2 } }, StandIn.Terminal));
        }

        [Theory]
        [InlineData("en-pl", "\u0141\u00F3d\u017A")]
        [InlineData("en-ru", "\u0418\u0432\u0430\u043D")]
        [InlineData("zh-pt", "\u4E2D\u6587\uFF21")]
        [InlineData("en-jp", "\uFF76\uFF77")]
        public void Names_RoundTripInTheTerminalsCharacterSet(string language, string name)
        {
            // Each case builds a port with its own language, so names go through that language's
            // mapping both ways.
            proxSafePort localized = StandIn.Port(language);

            // The same name is stored and read in all four record kinds that carry a name.
            Assert.True(localized.KeyRecords().writeKeyTagRecord(KeyTag(1, 1, name), StandIn.Terminal));
            Assert.Equal(name, localized.KeyRecords().readKeyTagRecord(1, StandIn.Terminal).keyTagTerminalDisplayName);
            Assert.True(localized.KeyTagGroups().writeKeyTagGroup(new KeyTagGroup { elementID = 1, maxElementID = 1, keyTagGroupName = name }, StandIn.Terminal));
            Assert.Equal(name, localized.KeyTagGroups().readKeyTagGroup(1, StandIn.Terminal).keyTagGroupName);
            Assert.True(localized.TimeProfile().writeTimeProfileRecord(new TimeProfileRecord { elementID = 1, maxElementID = 1, timeProfileName = name }, StandIn.Terminal));
            Assert.Equal(name, localized.TimeProfile().readTimeProfileRecord(1, StandIn.Terminal).timeProfileName);
            Assert.True(localized.TerminalRecords().writeTerminalRecord(new TerminalRecord { elementID = 1, maxElementID = 1, terminalDisplayName = name }, StandIn.Terminal));
            Assert.Equal(name, localized.TerminalRecords().readTerminalRecord(1, StandIn.Terminal).terminalDisplayName);
        }

        [Fact]
        public void ANameLongerThanItsField_IsCutToIt()
        {
            // Twenty letters come back as the first fifteen.
            Assert.True(port.KeyRecords().writeKeyTagRecord(KeyTag(1, 1, "ABCDEFGHIJKLMNOPQRST"), StandIn.Terminal));
            Assert.Equal("ABCDEFGHIJKLMNO", port.KeyRecords().readKeyTagRecord(1, StandIn.Terminal).keyTagTerminalDisplayName);

            proxSafePort chinese = StandIn.Port("zh-pt");
            // Six of these characters come back as five. Since zh-pt sends each as three UTF-8
            // bytes, five make 15 bytes and six would make 18, which is consistent with a 15-byte
            // field.
            Assert.True(chinese.KeyRecords().writeKeyTagRecord(KeyTag(1, 1, "\u4E2D\u4E2D\u4E2D\u4E2D\u4E2D\u4E2D"), StandIn.Terminal));
            Assert.Equal("\u4E2D\u4E2D\u4E2D\u4E2D\u4E2D", chinese.KeyRecords().readKeyTagRecord(1, StandIn.Terminal).keyTagTerminalDisplayName);
        }
    }
}
