/*
 * Declares a poll of one terminal that yields a TerminalEvent.
 */
namespace terminalCommunication.proxSafeFunctions
{
    public interface IPolling
    {
        TerminalEvent poll(string busAddress);
    }
}
