/*
 * Declares terminal-wide calls: get and set the clock and configuration, read and reset status,
 * and update the firmware.
 */
using System;
using deBusCommunication;


namespace terminalCommunication.proxSafeFunctions
{
    public interface ITerminalConfigurations
    {
        bool setTerminalTime(DateTime time, string terminalBusAddress);
        DateTime getTerminalTime(string terminalBusAddress);
        bool setTerminalConfig(TerminalConfiguration conf, string terminalBusAddress);
        TerminalConfiguration getTerminalConfig(string terminalBusAddress);
        bool resetTerminalStatus(string terminalBusAddress);
        bool resetTerminalStatusIndex(string terminalBusAddress, int userIndex, short alarmIndex, short cabinetIndex, int keyTagIndex);
        TerminalStatus getTerminalStatus(string terminalBusAddress);
        /// <summary>
        /// progress is passed by ref, so an implementation can write the update's progress back
        /// into the caller's variable.
        /// </summary>
        bool updateFirmware(string terminalBusAddress, System.IO.StreamReader firmware, ref int progress);
    }
}
