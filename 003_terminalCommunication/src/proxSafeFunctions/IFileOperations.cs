/*
 * Declares file commands on a terminal: open, close, clear and format files, and read which file
 * is open. It also patches a logged record and gets or sets logging codes as a BitArray for each
 * LoggingCodeDefinitionType.
 */
using System.Collections;

namespace terminalCommunication.proxSafeFunctions
{
    public interface IFileOperations
    {
        FileType getOpenFileType();
        bool openFile(FileType fileType, string terminalBusAddress);
        bool closeFile(string terminalBusAddress);
        bool clearFile(FileType fileType, string terminalBusAddress);
        bool formatFile(string terminalBusAddress);
        /// <summary>
        /// Returns reply bytes rather than a bool.
        /// </summary>
        byte[] modifyLogData(FileType fileType, int index, ModifyDataType dataType, byte[] dataValue, string terminalBusAddress);
        bool setLoggingCodes(LoggingCodeDefinitionType loggingType, System.Collections.BitArray dataValue, string terminalBusAddress);
        System.Collections.BitArray getLoggingCodes(LoggingCodeDefinitionType loggingType, string terminalBusAddress);
    }
}
