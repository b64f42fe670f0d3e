/*
 * Drives the file commands of a proxSafePort's IFileOperations against the terminal at
 * StandIn.Terminal. Key-tag and time-restriction records are written through the same port to see
 * what clearing and formatting remove. The constructor gives each test a fresh port and files
 * object. A deleted record shows up as the read throwing an Exception whose message is "51". Log
 * cells and logging-code bit sets are written and read back through the same files object.
 */
using System;
using System.Collections;
using terminalCommunication;
using terminalCommunication.proxSafeFunctions;
using Xunit;

namespace tests
{
    /// <summary>
    /// FileOperation() of the port: files, log cells and logging codes on the terminal stand-in.
    /// </summary>
    public class FileTests
    {
        private readonly proxSafePort port = StandIn.Port();
        private readonly IFileOperations files;

        public FileTests()
        {
            files = port.FileOperation();
        }

        /// <summary>
        /// Writes one key tag as a one-element list, named Key plus its ID, and fails the test at
        /// once if the terminal refuses it.
        /// </summary>
        private void WriteKeyTag(int elementID)
        {
            Assert.True(port.KeyRecords().writeKeyTagRecord(new KeyTagRecord { elementID = elementID, maxElementID = 1, keyTagTerminalDisplayName = "Key" + elementID }, StandIn.Terminal));
        }

        [Fact]
        public void OpenAndClose_TrackTheOpenFile()
        {
            // A fresh port reports no open file before any command is sent.
            Assert.Equal(FileType.FileClosed, files.getOpenFileType());
            Assert.True(files.openFile(FileType.TimeProfileList, StandIn.Terminal));
            Assert.Equal(FileType.TimeProfileList, files.getOpenFileType());
            Assert.True(files.closeFile(StandIn.Terminal));
            Assert.Equal(FileType.FileClosed, files.getOpenFileType());
            // Closing again when nothing is open still reports success.
            Assert.True(files.closeFile(StandIn.Terminal));
        }

        [Fact]
        public void ARecordOfAFileThatIsNotOpen_IsReadAfterTheFileIsReopened()
        {
            WriteKeyTag(1);
            // Opening another file here means the key-tag read below must reopen the key record
            // file by itself.
            Assert.True(files.openFile(FileType.TimeProfileList, StandIn.Terminal));

            Assert.Equal("Key1", port.KeyRecords().readKeyTagRecord(1, StandIn.Terminal).keyTagTerminalDisplayName);
        }

        [Fact]
        public void ClearFile_DeletesTheRecordsOfThatFile()
        {
            WriteKeyTag(1);

            Assert.True(files.clearFile(FileType.KeyRecordList, StandIn.Terminal));

            // Clearing leaves the cleared file open, so the open type becomes KeyRecordList.
            Assert.Equal(FileType.KeyRecordList, files.getOpenFileType());
            Assert.Equal("51", Assert.Throws<Exception>(() => port.KeyRecords().readKeyTagRecord(1, StandIn.Terminal)).Message);
        }

        [Fact]
        public void FormatFile_DeletesTheRecordsOfEveryFile()
        {
            WriteKeyTag(1);
            Assert.True(port.TimeRestriction().writeTimeRestrictionRecord(new TimeRestrictionRecord { elementID = 1, maxElementID = 1 }, StandIn.Terminal));

            Assert.True(files.formatFile(StandIn.Terminal));

            Assert.Equal("51", Assert.Throws<Exception>(() => port.KeyRecords().readKeyTagRecord(1, StandIn.Terminal)).Message);
            // Both record kinds must be gone after a single format call.
            Assert.Equal("51", Assert.Throws<Exception>(() => port.TimeRestriction().readTimeRestrictionRecord(1, StandIn.Terminal)).Message);
        }

        [Fact]
        public void ModifyLogData_AnswersTheCellsValue()
        {
            // Passing null reads the cell, and cell 300 for Fault data is expected to start empty.
            Assert.Null(files.modifyLogData(FileType.KeyRecordList, 300, ModifyDataType.Fault, null, StandIn.Terminal));

            // Passing bytes writes them, and the answer echoes the stored value.
            Assert.Equal(new byte[] { 0x07, 0x01 }, files.modifyLogData(FileType.KeyRecordList, 300, ModifyDataType.Fault, new byte[] { 0x07, 0x01 }, StandIn.Terminal));
            Assert.Equal(new byte[] { 0x07, 0x01 }, files.modifyLogData(FileType.KeyRecordList, 300, ModifyDataType.Fault, null, StandIn.Terminal));
            // The same cell number with another data type is a separate cell that is still empty.
            Assert.Null(files.modifyLogData(FileType.KeyRecordList, 300, ModifyDataType.Mileage, null, StandIn.Terminal));
        }

        [Theory]
        [InlineData(LoggingCodeDefinitionType.FaultCodes, 1000)]
        [InlineData(LoggingCodeDefinitionType.IssueCodes, 104)]
        public void LoggingCodes_RoundTrip(LoggingCodeDefinitionType type, int bits)
        {
            // Bits 0 and 9 lie in the first and second byte, and bits - 1 is the last bit.
            // Together they check both ends and a byte boundary: 1000 bits for fault codes and 104
            // for issue codes.
            BitArray codes = new BitArray(bits);
            codes[0] = true;
            codes[9] = true;
            codes[bits - 1] = true;

            Assert.True(files.setLoggingCodes(type, codes, StandIn.Terminal));

            Assert.Equal(codes, files.getLoggingCodes(type, StandIn.Terminal));
        }

        [Fact]
        public void LoggingCodes_MoreBitsThanTheTypeHolds_AreRefused()
        {
            // 105 is one bit more than the 104 issue codes hold, so the set is refused. The Unused
            // type has no codes to read and gives null.
            Assert.False(files.setLoggingCodes(LoggingCodeDefinitionType.IssueCodes, new BitArray(105), StandIn.Terminal));
            Assert.Null(files.getLoggingCodes(LoggingCodeDefinitionType.Unused, StandIn.Terminal));
        }
    }
}
