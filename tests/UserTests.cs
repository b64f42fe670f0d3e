/*
 * Tests that user records and user property blocks written through a proxSafePort to
 * StandIn.Terminal read back as expected. WriteAndRead pairs a write with a read by element ID,
 * and most record tests chain it: they change the record they read and write it again. The
 * property tests write a property set, read it back as a list of blocks, then delete or overwrite
 * it.
 */
using System.Collections;
using System.Linq;
using terminalCommunication;
using terminalCommunication.proxSafeFunctions;
using Xunit;

namespace tests
{
    /// <summary>
    /// User records and user properties of the port against the terminal stand-in.
    /// </summary>
    public class UserTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with its own port.
        /// </summary>
        private readonly proxSafePort port = StandIn.Port();

        /// <summary>
        /// Asserts that the write succeeded, then returns the record read back under the same
        /// elementID, so callers compare the returned copy rather than the input.
        /// </summary>
        private UserRecord WriteAndRead(UserRecord user)
        {
            Assert.True(port.UserRecord().writeUserRecord(user, StandIn.Terminal));
            return port.UserRecord().readUserRecord(user.elementID, StandIn.Terminal);
        }

        [Fact]
        public void UserRecord_WithADecimalFirstIdentification_RoundTrips()
        {
            // Method 1 is the decimal test case; 1234567 needs 21 bits, so the 26-bit length
            // leaves room.
            UserRecord read = WriteAndRead(new UserRecord
            {
                elementID = 1, maxElementID = 1, userTerminalDisplayName = "O'Brien", keyCap = 3, userLevel = 1, userNotification = 2,
                firstIdentificationMethod = 1, firstIdenificationLength = 26, firstIdentificationData = "1234567"
            });

            Assert.Equal(1, read.elementID);
            // The apostrophe is expected to come back as U+00B4, and names are trimmed because the
            // read value may carry trailing padding.
            Assert.Equal("O\u00B4Brien", read.userTerminalDisplayName.TrimEnd());
            Assert.Equal(3, read.keyCap);
            Assert.Equal(1, read.userLevel);
            Assert.Equal(2, read.userNotification);
            Assert.Equal(1, read.firstIdentificationMethod);
            Assert.Equal(26, read.firstIdenificationLength);
            Assert.Equal("1234567", read.firstIdentificationData);
            // A second identification that was never set reads back as null.
            Assert.Null(read.secondIdentificationData);

            // Writing the record that was read, with one field changed, checks that an existing
            // element ID is updated in place.
            read.keyCap = 4;
            Assert.Equal(4, WriteAndRead(read).keyCap);

            // 4000000000 exceeds the signed 32-bit maximum of 2147483647 but is below 2^32, so it
            // still round-trips at a 32-bit length.
            read.firstIdenificationLength = 32;
            read.firstIdentificationData = "4000000000";
            Assert.Equal("4000000000", WriteAndRead(read).firstIdentificationData);
        }

        [Fact]
        public void UserRecord_WithAHexFirstAndASecondIdentification_RoundTrips()
        {
            // Method 2 is the hex test case; "1abcdef012" has ten hex digits, but its leading 1
            // takes one bit, so 1 + 9 × 4 = 37 bits hold it.
            UserRecord read = WriteAndRead(new UserRecord
            {
                elementID = 2, maxElementID = 2, userTerminalDisplayName = "Smith",
                firstIdentificationMethod = 2, firstIdenificationLength = 37, firstIdentificationData = "1abcdef012",
                secondIdentificationMethod = 1, secondIdenificationLength = 32, secondIdentificationData = "4711"
            });

            Assert.Equal(2, read.firstIdentificationMethod);
            Assert.Equal(37, read.firstIdenificationLength);
            Assert.Equal("1abcdef012", read.firstIdentificationData);
            Assert.Equal(1, read.secondIdentificationMethod);
            Assert.Equal(32, read.secondIdenificationLength);
            Assert.Equal("4711", read.secondIdentificationData);
            // A uniqueID that was never set reads back as 0.
            Assert.Equal(0, read.uniqueID);

            // data without a bit length cannot be converted
            read.firstIdenificationLength = 0;
            Assert.False(port.UserRecord().writeUserRecord(read, StandIn.Terminal));
        }

        [Fact]
        public void UserRecord_WithAUniqueID_RoundTrips()
        {
            UserRecord read = WriteAndRead(new UserRecord
            {
                elementID = 3, maxElementID = 3, userTerminalDisplayName = "Jones",
                firstIdentificationMethod = 2, firstIdenificationLength = 64, firstIdentificationData = "f123456789abcdef", uniqueID = 0x1234
            });

            Assert.Equal("f123456789abcdef", read.firstIdentificationData);
            Assert.Equal(0x1234, read.uniqueID);

            // Ten hex digits × 4 = 40 bits; the check at the end shows that rewriting the
            // identification leaves uniqueID intact.
            read.firstIdenificationLength = 40;
            read.firstIdentificationData = "1234567890";
            read = WriteAndRead(read);
            Assert.Equal("1234567890", read.firstIdentificationData);
            Assert.Equal(0x1234, read.uniqueID);
        }

        [Fact]
        public void UserRecordList_RoundTrips()
        {
            ArrayList users = new ArrayList();
            for (int i = 1; i <= 3; i++)
                users.Add(new UserRecord { elementID = i, maxElementID = 3, userTerminalDisplayName = "User" + i, firstIdentificationMethod = 1, firstIdenificationLength = 16, firstIdentificationData = (1000 + i).ToString() });

            // The whole list is written in one call and read back in element order.
            Assert.True(port.UserRecord().writeUserRecordList(users, StandIn.Terminal));
            UserRecord[] read = port.UserRecord().readUserRecordList(StandIn.Terminal);

            Assert.Equal(new[] { "User1", "User2", "User3" }, read.Select(u => u.userTerminalDisplayName.TrimEnd()));
            Assert.Equal(new[] { "1001", "1002", "1003" }, read.Select(u => u.firstIdentificationData));

            // Inserting a record with no element ID or identification data makes the list of four
            // fail as a whole, reported as false rather than thrown.
            users.Insert(1, new UserRecord { maxElementID = 3 });
            Assert.False(port.UserRecord().writeUserRecordList(users, StandIn.Terminal));
        }

        [Fact]
        public void UserName_RoundTripsInTheTerminalsCharacterSet()
        {
            // This port is built with the "en-pl" argument; the name mixes U+00F3 from Latin-1
            // with U+0141 and U+017A from outside it.
            proxSafePort polish = StandIn.Port("en-pl");
            UserRecord user = new UserRecord { elementID = 1, maxElementID = 1, userTerminalDisplayName = "\u0141\u00F3d\u017A", firstIdentificationMethod = 1, firstIdenificationLength = 8, firstIdentificationData = "7" };

            Assert.True(polish.UserRecord().writeUserRecord(user, StandIn.Terminal));

            Assert.Equal("\u0141\u00F3d\u017A", polish.UserRecord().readUserRecord(1, StandIn.Terminal).userTerminalDisplayName.TrimEnd());
        }

        [Fact]
        public void UserProperties_AreWrittenInBlocksOf64ReadBackAndDeleted()
        {
            IUserPropertyList properties = port.UserProperty();
            // Seventy key tags exceed one 64-entry block, and each other list is short enough for
            // a single block.
            UserProperty property = new UserProperty
            {
                userIndex = 7,
                lAssignedKeyTags = Enumerable.Range(1, 70).ToArray(),
                lAssignedKeyTagRestriction = new[] { 100 },
                lAssignedWDTimeRestriction = new[] { 4 },
                lAssignedTimeProfiles = new[] { 1, 2, 261 },
                lAssignedUserID = new[] { 3 },
                lAssignedKeyTagGroupID = new[] { 8, 9 }
            };

            Assert.NotNull(properties.writeUserProperyRecord(property, StandIn.Terminal));
            UserProperty[] blocks = properties.readUserPropertyRecordList(7, StandIn.Terminal);

            // Five blocks: block 0 holds tags 1 to 64, and tags 65 to 70 land in a later block;
            // the next line checks only that the tag-bearing blocks together keep the order 1 to
            // 70.
            Assert.Equal(5, blocks.Length);
            Assert.Equal(64, blocks[0].lAssignedKeyTags.Length);
            Assert.Equal(Enumerable.Range(1, 70), blocks.Where(b => b.lAssignedKeyTags != null).SelectMany(b => b.lAssignedKeyTags));
            Assert.Equal(new[] { 100 }, blocks[1].lAssignedKeyTagRestriction);
            Assert.Equal(new[] { 4 }, blocks[1].lAssignedWDTimeRestriction);
            // The time profiles, including 261, come back unchanged in a block of their own.
            Assert.Equal(new[] { 1, 2, 261 }, blocks[2].lAssignedTimeProfiles);
            Assert.Equal(new[] { 3 }, blocks[3].lAssignedUserID);
            Assert.Equal(new[] { 8, 9 }, blocks[4].lAssignedKeyTagGroupID);
            // Every block carries the owning user's index.
            Assert.All(blocks, b => Assert.Equal(7, b.userIndex));

            Assert.NotNull(properties.deleteUserProperyRecord(7, StandIn.Terminal));
            // After deletion, one block with empty lists remains for the user.
            UserProperty deleted = Assert.Single(properties.readUserPropertyRecordList(7, StandIn.Terminal));
            Assert.Null(deleted.lAssignedKeyTags);
            Assert.Null(deleted.lAssignedTimeProfiles);
        }

        [Fact]
        public void UserPropertiesWithNoRights_DeleteTheUsersBlocks()
        {
            IUserPropertyList properties = port.UserProperty();
            // User 9 first gets a single time profile.
            Assert.NotNull(properties.writeUserProperyRecord(new UserProperty { userIndex = 9, lAssignedTimeProfiles = new[] { 1 } }, StandIn.Terminal));

            // Writing a property with no lists replaces the user's earlier blocks, leaving one
            // empty block.
            Assert.NotNull(properties.writeUserProperyRecord(new UserProperty { userIndex = 9 }, StandIn.Terminal));

            Assert.Null(Assert.Single(properties.readUserPropertyRecordList(9, StandIn.Terminal)).lAssignedTimeProfiles);
        }
    }
}
