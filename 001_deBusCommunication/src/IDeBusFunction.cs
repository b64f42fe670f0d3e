using System;

namespace deBusCommunication
{
	/// <summary>
	/// Most commands come in pairs. One overload reports the reply's error code through a ref
	/// Nullable&lt;byte&gt;; the other omits that output.
	/// </summary>
	public interface IDeBusFunction
	{
        /// <summary>
        /// reset command with reset destination address
        /// </summary>
        /// <param name="busAddress">bus-address of the slave device</param>
        /// <returns></returns>
        bool reset(string busAddress);
        /// <summary>
        /// Same as reset(busAddress), and also reports the error code through errorCode.
        /// </summary>
        bool reset(string busAddress, ref System.Nullable<byte> errorCode);

        /// <summary>
        /// reset command
        /// </summary>
        /// <param name="busAddress">bus-address of the slave device, broadcast will reset all devices</param>
        /// <param name="data">only first byte: 0x01 will set device in boot mode and stay there until x86 Telegram or deBus reset occurs</param>
        /// <returns></returns>
        bool reset(string busAddress, byte[] data);
        /// <summary>
        /// Same as reset(busAddress, data), with the error code returned through errorCode.
        /// </summary>
        bool reset(string busAddress, byte[] data, ref System.Nullable<byte> errorCode);

        /// <summary>
        /// get the Type and Version of an module
        /// </summary>
        /// <param name="busAddress">bus-address of the slave device</param>
        /// <returns></returns>
        IVersionReply getVersion(string busAddress, ref System.Nullable<byte> errorCode);
        /// <summary>
        /// Overload without the error-code output.
        /// </summary>
        IVersionReply getVersion(string busAddress);

        /// <summary>
        /// estimate the address of one active device
        /// </summary>
        /// <param name="busAddress">the group of single device adresses</param>
        /// <returns></returns>
        IVersionReply getActive(string busAddress);
        /// <summary>
        /// Same as getActive(busAddress), with the error code returned through errorCode.
        /// </summary>
        IVersionReply getActive(string busAddress, ref System.Nullable<byte> errorCode);

        /// <summary>
        /// setting the address, the adapter must be version reply with some getActive
        /// </summary>
        /// <param name="version">IVersionReply</param>
        /// <param name="newBusAddress">the new address</param>
        /// <returns>if success then true otherwise false (the reset command will only use standard baudrate)</returns>
        bool setAdr(IVersionReply version, string newBusAddress, string broadcastAdr);
        /// <summary>
        /// version is expected to come from getActive and identifies the device to be readdressed.
        /// errorCode receives the reply's error code.
        /// </summary>
        bool setAdr(IVersionReply version, string newBusAddress, string broadcastAdr, ref System.Nullable<byte> errorCode);

        /// <summary>
        /// get time data
        /// </summary>
        /// <param name="busAddress">busAddress of the slave device</param>
        /// <returns></returns>
        ITiming getTiming(string busAddress);
        /// <summary>
        /// Same as getTiming(busAddress), with the error code returned through errorCode.
        /// </summary>
        ITiming getTiming(string busAddress, ref System.Nullable<byte> errorCode);

        /// <summary>
        /// set mode command ( some module support this ), without response
        /// </summary>
        /// <param name="modeType">from 1-6 - mode types</param>
        /// <param name="data">mode data</param>
        /// <returns></returns>
        bool mode(byte modeType, byte[] data, string busAddress, ref System.Nullable<byte> errorCode);
        /// <summary>
        /// Overload without the error-code output. modeType is expected in the range 1 to 6.
        /// </summary>
        bool mode(byte modeType, byte[] data, string busAddress);

        /// <summary>
        /// get device status
        /// </summary>
        /// <param name="busAddress">bus address of the slave device</param>
        /// <param name="errorCode">Error code</param>
        /// <returns>null on error otherwise [status, reset cause, error counter, overall, page counter16, program/call stack in overflow, reset register,  CPU SREG, port supply and temperature high/low]</returns>
        byte[] getStatus(string busAddress, ref System.Nullable<byte> errorCode);
        /// <summary>
        /// Overload without the error-code output. It returns null on error.
        /// </summary>
        byte[] getStatus(string busAddress);

        /// <summary>
        /// reset status register
        /// </summary>
        /// <param name="busAddress">bus address of the slave device</param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        bool resetStatus(string busAddress, ref System.Nullable<byte> errorCode);
        /// <summary>
        /// Overload without the error-code output.
        /// </summary>
        bool resetStatus(string busAddress);

        /// <summary>
        /// Set the timeout period for the first and subsequent external outputs. The timeout period is expressed in intervals of 100 milliseconds.
        /// Verify beginning with which column the status of all external outputs should be displayed in the status reply. For the 8 digital outputs represented by one byte, the column index 0x10 corresponds to the byte.
        /// </summary>
        /// <returns></returns>
        bool setOutputs(string busAddress, byte tim, byte os, ref System.Nullable<byte> errorCode);
        /// <summary>
        /// Overload without the error-code output. tim is counted in steps of 100 ms; for example,
        /// 5 means 500 ms.
        /// </summary>
        bool setOutputs(string busAddress, byte tim, byte os);
	}
}
