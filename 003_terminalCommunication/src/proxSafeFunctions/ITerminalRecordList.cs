/*
 * Declares reading a terminal record by index and writing one back to a terminal.
 */
namespace terminalCommunication.proxSafeFunctions
{
    public interface ITerminalRecordList
    {
        TerminalRecord readTerminalRecord(int index, string terminalBusAddress);
        bool writeTerminalRecord(TerminalRecord rec, string terminalBusAddress);
    }
}
