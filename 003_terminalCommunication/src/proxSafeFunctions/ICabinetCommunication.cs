/*
 * Declares the calls that act on one cabinet behind a terminal. Each takes the terminal bus
 * address and a cabinet address, and the DoubleRoute and Flexx variants also take a route address.
 */
namespace terminalCommunication.proxSafeFunctions
{
    public interface ICabinetCommunication
    {
        string releaseKey(string busAddress, string cabinetAddress,byte status, int pos, int output);
        /// <summary>
        /// Same as the overload above, with an added user index.
        /// </summary>
        string releaseKey(string busAddress, string cabinetAddress, byte status, int pos, int output, int userIndex);
        byte getStatus(string busAddress, string cabinetAddress);
        bool isKeyTagLeft(string busAddress, string cabinetAddress, int slotID);
        long getKeyTagStatus(string busAddress, string cabinetAddress);

        string releaseKeyDoubleRoute(string busAddress, string cabinetAddress, string RouteAddr, byte status, int pos, int output);
        string releaseKeyDoubleRoute(string busAddress, string cabinetAddress, string RouteAddr, byte status, int pos, int output, int userIndex);
        bool isKeyTagLeftFlexx(string busAddress, string cabinetAddress, string RouteAddr, int slotID);
    }
}
